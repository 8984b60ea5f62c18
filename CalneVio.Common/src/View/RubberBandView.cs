using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CalneVio.Common.Controls;
using CalneVio.Common.Extensions;
using CalneVio.Common.Handlers;
using CalneVio.Common.Utils;
using Task = System.Threading.Tasks.Task;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Base of the item views: a press on empty list space starts a rubber band selection, a press
    /// on a selected item or on item content starts a click or drag. The list's items wire their
    /// preview mouse events to the handlers here.
    /// </summary>
    public abstract class RubberBandView : ViewBase
    {
        private bool _isDragEnabled;
        private FrameworkElement _pressedItemSource;

        protected RubberBandView()
        {
            RubberBandHandler = new ListBoxRubberBandHandler(GetListBox, GetItemArea);
            Loaded += OnViewLoaded;
            Unloaded += OnViewUnloaded;
        }

        public RubberBandHandler RubberBandHandler { get; protected set; }

        protected abstract ListBox GetListBox();

        /// <summary>The area of an item that a rubber band must cover (the item's own bounds by default).</summary>
        protected virtual Rect GetItemArea(Rect itemRect)
        {
            return itemRect;
        }

        /// <summary>The drag source asks this whether a drag may start.</summary>
        protected bool GetIsDragEnabled()
        {
            return _isDragEnabled;
        }

        protected virtual void OnItemPreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            var listBoxItem = sender as ListBoxItem ?? ((DependencyObject)args.OriginalSource).GetAncestor<ListBoxItem>();
            bool isOnItem = false;
            if (listBoxItem != null)
            {
                var customItem = listBoxItem as CustomListBoxItem;
                var customViewItem = listBoxItem as CustomListViewItem;
                var source = args.OriginalSource as DependencyObject;
                isOnItem = listBoxItem.IsSelected
                           || (customItem != null && customItem.GetIsItemContent(source))
                           || (customViewItem != null && customViewItem.GetIsItemContent(source));
            }
            RubberBandHandler.IsRubberBandEnabled = !isOnItem;
            _pressedItemSource = isOnItem ? args.OriginalSource as FrameworkElement : null;
            SetIsDragEnabledOnItemPreviewMouseDown(listBoxItem as ICustomListBoxItem);
        }

        protected virtual void OnItemPreviewMouseUp(object sender, MouseButtonEventArgs args)
        {
            FrameworkElement pressed = _pressedItemSource;
            _pressedItemSource = null;
            _isDragEnabled = false;
            RubberBandHandler.IsRubberBandEnabled = true;

            // A press and release on the same item with no drag in between and no modifier key
            // makes that item the only selected one.
            if (pressed != null && IsSelectableItem(pressed) && Keyboard.Modifiers == ModifierKeys.None)
            {
                DeferredMultiSelectCleanup(pressed);
            }
        }

        protected virtual void OnListBoxPreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            var listBox = sender as ListBox;
            var source = args.OriginalSource as DependencyObject;
            if (listBox == null || source == null || source.GetAncestor<ListBoxItem>() != null)
            {
                return;
            }
            // A press on the empty space of the list starts a rubber band, never a drag.
            if (IsMouseWithinItemsPresenter(listBox, args))
            {
                RubberBandHandler.IsRubberBandEnabled = true;
                _isDragEnabled = false;
                _pressedItemSource = null;
            }
        }

        protected virtual void OnListBoxMouseEnter(object sender, MouseEventArgs e)
        {
            // A drag or press that ended outside the list leaves nothing enabled.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _isDragEnabled = false;
                _pressedItemSource = null;
            }
        }

        /// <summary>A drag started: no rubber band and no selection cleanup on release.</summary>
        protected void OnDragSourceAttached(object sender, EventArgs e)
        {
            RubberBandHandler.IsRubberBandEnabled = false;
            _pressedItemSource = null;
        }

        /// <summary>Whether the press lies on the list's items area (not its scroll bars or header).</summary>
        protected bool IsMouseWithinItemsPresenter(ListBox listBox, MouseButtonEventArgs args)
        {
            var source = args.OriginalSource as DependencyObject;
            if (source != null && (source is ScrollBar || source.GetAncestor<ScrollBar>() != null))
            {
                return false;
            }
            var presenter = listBox.GetFirstChild<ItemsPresenter>();
            if (presenter == null)
            {
                return false;
            }
            Point position = args.GetPosition(presenter);
            return position.X >= 0 && position.Y >= 0 && position.X < presenter.ActualWidth && position.Y < presenter.ActualHeight;
        }

        /// <summary>An item press that is no rubber band enables dragging the item.</summary>
        protected void SetIsDragEnabledOnItemPreviewMouseDown(ICustomListBoxItem item)
        {
            _isDragEnabled = item != null && !RubberBandHandler.IsRubberBandEnabled;
            if (item != null)
            {
                item.IsRubberBandEnabled = RubberBandHandler.IsRubberBandEnabled;
                item.IsDragEnabled = _isDragEnabled;
            }
        }

        /// <summary>The work that mirrors a selection change of the list into the view models; null for none.</summary>
        protected virtual Task GetReselectionTask(SelectionChangedEventArgs e)
        {
            return null;
        }

        /// <summary>Leaves only the item of the source selected.</summary>
        protected virtual void DeferredMultiSelectCleanup(FrameworkElement source)
        {
            var listBox = GetListBox();
            var item = source as ListBoxItem ?? source.GetAncestor<ListBoxItem>();
            if (listBox == null || item == null || listBox.SelectionMode == SelectionMode.Single)
            {
                return;
            }
            listBox.SelectedItems.Clear();
            item.IsSelected = true;
        }

        protected virtual bool IsSelectableItem(FrameworkElement frameworkElement)
        {
            return frameworkElement != null && (frameworkElement is ListBoxItem || frameworkElement.GetAncestor<ListBoxItem>() != null);
        }

        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            var listBox = GetListBox();
            if (listBox != null)
            {
                listBox.SelectionChanged -= OnListSelectionChanged;
                listBox.SelectionChanged += OnListSelectionChanged;
            }
        }

        private void OnViewUnloaded(object sender, RoutedEventArgs e)
        {
            var listBox = GetListBox();
            if (listBox != null)
            {
                listBox.SelectionChanged -= OnListSelectionChanged;
            }
        }

        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != sender)
            {
                return;
            }
            Task task = GetReselectionTask(e);
            if (task != null)
            {
                task.Start();
            }
        }
    }
}
