using Torrora.Media.Sync.MobileMediaSync;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Represents a sync service that syncs media to a mobile device, meaning any type that uses
    /// the GarbageCollector or Comparator classes that plugs into TransferListMerger.
    /// </summary>
    public interface IMobileMediaSyncService : ISyncService
    {
        /// <summary>
        /// Gets the mobile change handler.
        /// </summary>
        /// <value>The mobile change handler.</value>
        MobileChangeHandler MobileChangeHandler { get; }

        /// <summary>
        /// With writeOnly set, the sync only writes to the device.
        /// </summary>
        void SyncCurrentDeviceWithDesktopForRemoteMusic(bool writeOnly);

        /// <summary>
        /// True when the device library matches the current desktop selection.
        /// </summary>
        bool DoesDeviceLibraryMatchCurrent();

        /// <summary>
        /// Reports the track count through the out parameter even when the library fits.
        /// </summary>
        bool IsLibraryTooLarge(out int libraryTrackCount);
    }
}
