/*
 * Presents a secondary network volume, optionally paired with a primary one, as a single network
 * volume. Readiness requires every configured side to be ready, drive space is the sum of both
 * sides' freshly reloaded figures, and the drive-space watcher is built lazily once and then
 * shared. A null primary disables the primary side throughout.
 */
namespace Torrora.Common.Filesystem
{
    using System.Collections.Generic;
    using IO;

    public class UnifiedFileVolume : FileVolume
    {
        private readonly NetworkFileVolume _primaryVolume;
        private readonly NetworkFileVolume _secondaryVolume;

        /// <summary>
        /// Each method that uses _primaryVolume guards against null, either through this flag or
        /// through a direct null check.
        /// </summary>
        private readonly bool _isPrimaryVolumeDisabled;

        private UnifiedDriveSpaceWatcher  _driveSpaceWatcher;
        private readonly object           _driveSpaceWatcherLock = new object();

        public UnifiedFileVolume(IFolderPath rootPath, NetworkFileVolume secondaryVolume, NetworkFileVolume primaryVolume = null) : base(rootPath)
        {
            _primaryVolume          = primaryVolume;
            _secondaryVolume        = secondaryVolume;
            _isPrimaryVolumeDisabled = primaryVolume == null;
        }

        public override bool IsPartOfVolume(IFullPath path)
        {
            // A path belongs to the volume if it starts with the unified root or with either
            // backing volume's root folder.
            return StartsWithRootFolder(path, _root) || (_primaryVolume   != null && StartsWithRootFolder(path, _primaryVolume  .RootFolder)) ||
                                                       (_secondaryVolume != null && StartsWithRootFolder(path, _secondaryVolume.RootFolder));
        }

        public override bool IsFixed()
        {
            return false;
        }

        public override ISystemDriveInfo GetDriveInfo(DriveRefreshPolicy driveRefreshPolicy)
        {
            return null;
        }

        public override bool IsReady()
        {
            return (_isPrimaryVolumeDisabled || _primaryVolume.IsReady()) && _secondaryVolume.IsReady();
        }

        public override bool IsCdRom()
        {
            return false;
        }

        public override bool IsNetworkVolume()
        {
            return true;
        }

        protected override IFileSystemDriveSpace GetDriveSpace()
        {
            // Both sides are reloaded on every call, and Combine rejects reports whose cluster
            // sizes or maximum file sizes differ.
            var secondaryVolumeDriveSpace = _secondaryVolume.GetDriveSpace(DriveRefreshPolicy.Reload);
            
            return _isPrimaryVolumeDisabled ? secondaryVolumeDriveSpace 
                                            : _primaryVolume.GetDriveSpace(DriveRefreshPolicy.Reload).Combine(secondaryVolumeDriveSpace);
        }

        public UnifiedDriveSpaceWatcher WatchDriveSpace()
        {
            lock(_driveSpaceWatcherLock)
            {
                // The lock and null check create the watcher only once, so every caller shares one
                // instance and one set of subscriptions.
                if(_driveSpaceWatcher == null)
                {
                    var watchers = new List<NetworkDriveSpaceWatcher> { _secondaryVolume.WatchDriveSpace() };
                    if(!_isPrimaryVolumeDisabled)
                    {
                        watchers.Add(_primaryVolume.WatchDriveSpace());
                    }

                    _driveSpaceWatcher = new UnifiedDriveSpaceWatcher(watchers);
                }
                return _driveSpaceWatcher;
            }
        }
    }
}
