/*
 * Tree view that wraps its items in TreeListViewItem containers, so each row can report its
 * nesting level. Items that already are TreeListViewItem are used as their own containers.
 */
using System.Windows.Controls;
using System.Windows;

namespace CalneVio.AppManagement.ViewModel
{
    public class TreeListView : TreeView
    {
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
