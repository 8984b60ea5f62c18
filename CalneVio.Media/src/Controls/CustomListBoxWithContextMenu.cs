/*
 * A list box built on the shared custom list box that also carries the context-menu items control
 * interface.
 */
namespace CalneVio.Media.Controls
{
    public class CustomListBoxWithContextMenu : CalneVio.Common.Controls.CustomListBox, CalneVio.Common.Controls.IContextMenuItemsControl
    {
        public CustomListBoxWithContextMenu()
        {
        }
    }
}
