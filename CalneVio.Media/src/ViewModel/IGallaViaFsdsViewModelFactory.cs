/*
 * Builds a VisualMediaViewModel from either a desktop node or a device node.
 */
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel
{
    public interface IGallaViaFsdsViewModelFactory
    {
        VisualMedia.VisualMediaViewModel CreateNewViewModel(DesktopNode desktopNode);
        VisualMedia.VisualMediaViewModel CreateNewViewModel(DeviceNode desktopNode);
    }
}
