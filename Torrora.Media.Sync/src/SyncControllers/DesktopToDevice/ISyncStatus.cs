using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.Format;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
  /// <summary>
  /// The per-item decision a sync makes; the existing comments give each state.
  /// </summary>
  public enum ItemSyncStatus
  {
    New,            // the file doesn't exist on the device (it's probably been deleted)
    Update,         // the file has been updated since it's last sync
    NoChange,       // the file was managed the last sync, didn't change, but still exist on the device
    NoChangeDelete, // the file wasn't managed the last sync, didn't change, but still exists on the device (it should be deleted)

    AlbumArtChange, // This is only a change (go to position 3) when the filter is on. Otherwise it forces an art update. AlbumArtSyncStatus = 4
  }

  public interface ISyncStatus
  {
    /// <summary>
    /// sourceSignature is an out value returned along with the status.
    /// </summary>
    ItemSyncStatus GetSyncStatus( IMediaItem item, IFilePath assignedPath, TransformRequired transformRequired, out string sourceSignature );
  }
}
