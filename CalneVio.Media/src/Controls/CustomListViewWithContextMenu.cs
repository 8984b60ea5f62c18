using CalneVio.Common.Controls;

namespace CalneVio.Media.Controls
{
    /// <summary>
    /// Generic ListView that includes context menu items from the interface
    /// </summary>
    public class CustomListViewWithContextMenu : CustomListView, IContextMenuItemsControl
    {
    }
}
