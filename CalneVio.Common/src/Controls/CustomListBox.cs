using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalneVio.Common.Extensions;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// Marks an items control that supplies the items of its own context menu.
    /// </summary>
    public interface IContextMenuItemsControl
    {
    }

    /// <summary>
    /// A list box whose items know whether a press on them starts a rubber band or a drag.
    /// </summary>
    public class CustomListBox : ListBox
    {
        /// <summary>Whether the items' names are read-only (the icon view's editors bind it).</summary>
        public bool LockIconEditing { get; set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CustomListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CustomListBoxItem;
        }
    }

    /// <summary>
    /// A list view whose items know whether a press on them starts a rubber band or a drag.
    /// </summary>
    public class CustomListView : ListView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CustomListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CustomListViewItem;
        }
    }

    public class CustomListBoxItem : ListBoxItem, ICustomListBoxItem
    {
        public bool IsRubberBandEnabled { get; set; }

        public bool IsDragEnabled { get; set; }

        /// <summary>Whether the element lies on the item's content rather than its empty area.</summary>
        public bool GetIsItemContent(DependencyObject source)
        {
            return CustomItemContent.IsItemContent(this, source);
        }
    }

    public class CustomListViewItem : ListViewItem, ICustomListBoxItem
    {
        public bool IsRubberBandEnabled { get; set; }

        public bool IsDragEnabled { get; set; }

        /// <summary>Whether the element lies on the item's content rather than its empty area.</summary>
        public bool GetIsItemContent(DependencyObject source)
        {
            return CustomItemContent.IsItemContent(this, source);
        }
    }

    internal static class CustomItemContent
    {
        /// <summary>
        /// True when the source is inside a presenter of the item's content (a content or row
        /// presenter whose nearest item is this one).
        /// </summary>
        internal static bool IsItemContent(ListBoxItem item, DependencyObject source)
        {
            if (source == null || source == item)
            {
                return false;
            }
            DependencyObject presenter = source is ContentPresenter || source is GridViewRowPresenter
                ? source
                : (DependencyObject)source.GetAncestor<ContentPresenter>() ?? source.GetAncestor<GridViewRowPresenter>();
            if (presenter == null || presenter == source)
            {
                return false;
            }
            return presenter.GetAncestor<ListBoxItem>() == item;
        }
    }
}
