/*
 * Tree view item that also generates TreeListViewItem children, so every level of the hierarchy
 * can compute a Level for indentation.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalneVio.AppManagement.ViewModel
{
    public class TreeListViewItem : TreeViewItem
    {
        private int _level = -1;

        public int Level
        {
            get
            {
                // -1 marks a level not yet computed. The level is read from the parent chain once
                // and then cached. A top-level item's parent is the TreeListView, not a
                // TreeListViewItem, so it gets 0, its children get 1, and so on.
                if (_level == -1)
                {
                    TreeListViewItem parent =
                        ItemsControlFromItemContainer(this) as TreeListViewItem;
                    _level = (parent != null) ? parent.Level + 1 : 0;
                }
                return _level;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }
}
