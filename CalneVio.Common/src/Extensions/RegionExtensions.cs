using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Regions;

namespace CalneVio.Common.Extensions
{
    /// <summary>
    /// Adds views to a region in menu order: a view's place among the items of its host (a menu) follows its
    /// Sequence.Priority (the *MenuSequence / *MenuPriorities constants).
    /// </summary>
    public static class RegionExtensions
    {
        public static void Add(this IRegion region, object view, int priority)
        {
            var element = view as DependencyObject;
            if (element != null)
            {
                Sequence.SetPriority(element, priority);
            }
            Add(region, view);
        }

        /// <summary>Adds the view and places it by the priority it already has (set in XAML, or none: last).</summary>
        public static void Add(this IRegion region, object view)
        {
            region.Add(view);
            Sequence.Arrange(view);
        }
    }

    /// <summary>
    /// The order of an item among the items of its ItemsControl: lower priorities first; an item without a priority
    /// goes last. Changing the priority of an item that is already shown moves it.
    /// </summary>
    public static class Sequence
    {
        public static readonly DependencyProperty PriorityProperty =
            DependencyProperty.RegisterAttached("Priority", typeof(int), typeof(Sequence), new PropertyMetadata(int.MaxValue, OnPriorityChanged));

        public static int GetPriority(DependencyObject element)
        {
            return (int)element.GetValue(PriorityProperty);
        }

        public static void SetPriority(DependencyObject element, int priority)
        {
            element.SetValue(PriorityProperty, priority);
        }

        private static void OnPriorityChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            Arrange(element);
        }

        /// <summary>Moves the item to its place in the ItemsControl that holds it, if any.</summary>
        internal static void Arrange(object item)
        {
            var element = item as DependencyObject;
            var owner = element != null ? LogicalTreeHelper.GetParent(element) as ItemsControl : null;
            if (owner == null || !owner.Items.Contains(item))
            {
                return;
            }

            int priority = GetPriority(element);
            owner.Items.Remove(item);
            int index = 0;
            while (index < owner.Items.Count && PriorityOf(owner.Items[index]) <= priority)
            {
                index++;
            }
            owner.Items.Insert(index, item);
        }

        private static int PriorityOf(object item)
        {
            var element = item as DependencyObject;
            return element != null ? GetPriority(element) : int.MaxValue;
        }
    }
}
