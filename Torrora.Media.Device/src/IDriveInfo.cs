using System;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Attributes;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Device
{
    public interface IDriveInfo
    {
        // DriveInfoChanged events can come from the Capacity or other properties as 
        // persisted settings are retrieved or the free space is updated
        event EventHandler DriveInfoChanged;

        IDriveSpaceInfo Space { get; }

        /// <summary>
        /// This is the free space in bytes as of the last update, not a live reading.
        /// </summary>
        long FreeSpace { get; }
        long Capacity { get; }
        long ReservedSpace { get; }

        IMediaPaths MediaPaths { get; }

        IFolderPath RootFolderPathForMedia { get; }

        bool IsReady { get; }
        
        void UpdateDriveInfo(SpaceNotifyPolicy policy);

        /// <summary>
        /// Implementations must guard this with _driveSpaceWatcherLock, as the attribute states.
        /// </summary>
        [ThreadSafe(SynchronizedBy = "_driveSpaceWatcherLock")]
        void EnableDriveSpaceWatcher(bool isEnable);
    }
}
