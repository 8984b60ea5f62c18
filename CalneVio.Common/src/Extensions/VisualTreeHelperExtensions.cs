using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace CalneVio.Common.Extensions
{
    /// <summary>
    /// Walks of the visual tree: ancestors and descendants of a type, adorners of an element and
    /// scroll offsets.
    /// </summary>
    public static class VisualTreeHelperExtensions
    {
        /// <summary>The nearest ancestor (parent first) that is of the type, or null.</summary>
        public static DependencyObject GetAncestor(this DependencyObject element, Type ancestorType)
        {
            DependencyObject current = GetParent(element);
            while (current != null && !ancestorType.IsInstanceOfType(current))
            {
                current = GetParent(current);
            }
            return current;
        }

        public static T GetAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            return (T)GetAncestor(element, typeof(T));
        }

        /// <summary>The first descendant of the type, depth first, or null.</summary>
        public static T GetChild<T>(this DependencyObject element) where T : DependencyObject
        {
            return GetChild<T>(element, null);
        }

        /// <summary>The first descendant of the type with the name (null: any name), depth first.</summary>
        public static T GetChild<T>(this DependencyObject element, string name) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                var match = child as T;
                if (match != null && (name == null || (child is FrameworkElement && ((FrameworkElement)child).Name == name)))
                {
                    return match;
                }
                T descendant = GetChild<T>(child, name);
                if (descendant != null)
                {
                    return descendant;
                }
            }
            return null;
        }

        /// <summary>The nearest descendant of the type, level by level, or null.</summary>
        public static T GetFirstChild<T>(this DependencyObject element) where T : DependencyObject
        {
            var level = new Queue<DependencyObject>();
            level.Enqueue(element);
            while (level.Count > 0)
            {
                DependencyObject current = level.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    var match = child as T;
                    if (match != null)
                    {
                        return match;
                    }
                    level.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>Every descendant of the type, depth first.</summary>
        public static IEnumerable<T> GetChildren<T>(this DependencyObject element) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                var match = child as T;
                if (match != null)
                {
                    yield return match;
                }
                foreach (T descendant in GetChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>Whether the mouse event came from (inside) a control of the type.</summary>
        public static bool IsMouseWithinControl<T>(this MouseEventArgs args) where T : DependencyObject
        {
            var source = args.OriginalSource as DependencyObject;
            return source != null && (source is T || source.GetAncestor<T>() != null);
        }

        /// <summary>
        /// The vertical offset in pixels; a panel that scrolls by items reports its offset in
        /// items, which is turned into pixels by the height of an item.
        /// </summary>
        public static double GetVerticalOffSetInPixels(this ScrollViewer scrollViewer)
        {
            if (!scrollViewer.CanContentScroll || scrollViewer.ViewportHeight <= 0)
            {
                return scrollViewer.VerticalOffset;
            }
            var panel = scrollViewer.GetFirstChild<VirtualizingStackPanel>();
            if (panel != null && VirtualizingStackPanelExtensions.GetIsPixelBasedScrolling(panel))
            {
                return scrollViewer.VerticalOffset;
            }
            var scrollContent = scrollViewer.GetFirstChild<ScrollContentPresenter>();
            double viewportPixels = scrollContent != null ? scrollContent.ActualHeight : scrollViewer.ActualHeight;
            return scrollViewer.VerticalOffset * viewportPixels / scrollViewer.ViewportHeight;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            }
            var content = element as FrameworkContentElement;
            return content != null ? content.Parent : null;
        }
    }
}
