/*
 * A WPF tree view that also carries the context-menu items control interface.
 */
namespace CalneVio.Media.Controls
{
    public class TreeViewWithContextMenu : System.Windows.Controls.TreeView, CalneVio.Common.Controls.IContextMenuItemsControl
    {
        public TreeViewWithContextMenu()
        {
        }
    }
}
