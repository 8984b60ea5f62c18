using System;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using CalneVio.Common.DeviceCategories;
using CalneVio.Services.Device.Interfaces;
using CalneVio.Services.FileSystem;
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Provides drive informational properties for the device mounted on the host mounting point for this device screen.
    /// </summary>
    public class DesktopDriveInfo : IDesktopDriveInfo
    {
        /// <summary>
        /// The path to the root folder on the device
        /// </summary>
        private readonly IFolderPath _rootFolderPath;
        private readonly IMediaPaths _mediaPaths;

        private DriveSpaceInfo _space;

        /// <summary>
        /// Subscriptions are accepted and dropped, so DriveInfoChanged is never raised by this
        /// class and handlers never run.
        /// </summary>
        event EventHandler IDriveInfo.DriveInfoChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Initializes a new instance of the DesktopDriveInfo class
        /// </summary>
        /// <param name="mediaPaths">Paths to folder on the device, where libraries are stored </param>
        public DesktopDriveInfo(IMediaPaths mediaPaths)
        {
            _rootFolderPath = mediaPaths.MediaVolumeRootPath;
            _mediaPaths = mediaPaths;
            // Space is measured once here and never refreshed; if measuring fails, _space stays
            // null.
            DetermineDriveCapacity();
        }

        public virtual DriveSettings Settings
        {
            // No drive settings exist for this volume, so callers must handle a null result.
            get { return null; }
        }

        /// <summary>
        /// Toggles the use of the drive space watcher thread.
        /// Drive space information should only be updated periodically
        /// if the Library Manager is on the Update and Sync Media screens.
        /// </summary>
        /// <param name="isEnable">True to enable the watcher thread. False to disable.</param>
        [ThreadSafe(SynchronizedBy = "_driveSpaceWatcherLock")]
        public void EnableDriveSpaceWatcher(bool isEnable)
        {
        }

        /// <summary>
        /// Sets the free space percent state.
        /// </summary>
        /// <param name="spaceNotifyPolicy"> </param>
        public void UpdateDriveInfo(SpaceNotifyPolicy spaceNotifyPolicy)
        {
        }

        /// <summary>
        /// The current space statistics for the device volume.
        /// </summary>
        public IDriveSpaceInfo Space
        {
            // Null when DetermineDriveCapacity caught an exception in the constructor.
            get { return _space; }
        }

        /// <summary>
        /// The current space remaining on the device volume.
        /// </summary>
        public long FreeSpace
        {
            // Returns 0 when the capacity lookup failed at construction,
            // because _space is then null.
            get { return _space != null ? _space.Free : 0; }
        }

        /// <summary>
        /// The capacity of the device volume.
        /// </summary>
        public long Capacity
        {
            // Same as FreeSpace: returns 0 without a successful capacity lookup in the constructor.
            get { return _space != null ? _space.Capacity : 0; }
        }

        /// <summary>
        /// The amount of data blocks reserved for data unrelated to media storage.
        /// </summary>
        public long ReservedSpace
        {
            // Fixed at 200 MiB, which is 200 * 1024 * 1024 = 209715200 bytes, whatever the volume
            // size.
            get { return 209715200L; }
        }

        /// <summary>
        /// References a MediaPaths instance that allows mapping from source media root to destination device folder paths.
        /// </summary>
        public IMediaPaths MediaPaths
        {
            get { return _mediaPaths; }
        }

        /// <summary>
        /// Gets the path to the root folder for storing media.
        /// </summary>
        public IFolderPath RootFolderPathForMedia
        {
            get { return _rootFolderPath; }
        }

        /// <summary>
        /// Gets a value indicating whether drive is ready to be used.
        /// </summary>
        public bool IsReady
        {
            get { return _rootFolderPath.Volume.IsReady(); }
        }

        /// <summary>
        /// Only the three listed exceptions are logged and swallowed; any other exception escapes
        /// the constructor.
        /// </summary>
        private void DetermineDriveCapacity()
        {
            try
            {
                // The second argument passed to DriveSpaceInfo is 0.
                _space = new DriveSpaceInfo(_rootFolderPath.Volume, 0);
            }
            catch (DriveSpaceAccessException spaceAccessException) 
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(spaceAccessException, LogConstants.LOG_ID_DRIVE_UPDATE_ERROR);
            }
            catch (System.IO.DirectoryNotFoundException directoryNotFoundException)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(directoryNotFoundException, LogConstants.LOG_ID_DRIVE_UPDATE_ERROR);
            }
            catch (DriveNotReadyException driveNotReadyException)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(driveNotReadyException, LogConstants.LOG_ID_DRIVE_UPDATE_ERROR);                
            }
        }
    }
}
