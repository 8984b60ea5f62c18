/*
 * UpdateExistenceStatus is the single entry point: on first sight of an item's root folder it
 * classifies that drive through AddRootFolderPath, then hands music tracks and file items to two
 * near-identical updaters that set LastKnownExistenceStatus. The drive sets that AddRootFolderPath
 * fills are shared state read by every later call, so a drive's first probe result holds for the
 * lifetime of the instance. A drive-level Unavailable or Missing result wins over any per-file
 * check. Only items on drives in neither failure set reach CheckExists, where the update type
 * decides how thoroughly the file is checked.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Music;

namespace Torrora.Media.Sync {
    /// <summary>
    /// Caches per-drive reachability so each root folder is probed once per instance, then stamps
    /// existence status on tracks and file items.
    /// </summary>
    class MediaItemStatusUpdater {
        /// <summary>
        /// Every root folder already classified; membership alone means AddRootFolderPath has run
        /// for it, whatever the outcome.
        /// </summary>
        private readonly HashSet<IFolderPath> _allDrives = new HashSet<IFolderPath>();
        /// <summary>
        /// Roots that were absent, were on a network, and whose volume was not ready.
        /// </summary>
        private readonly HashSet<IFolderPath> _unavailableDrives = new HashSet<IFolderPath>();
        /// <summary>
        /// Absent roots that did not qualify as unavailable.
        /// </summary>
        private readonly HashSet<IFolderPath> _missingDrives = new HashSet<IFolderPath>();
        /// <summary>
        /// Roots that existed and were detected as network paths; only the OptimisticAll case of
        /// CheckExists reads this set.
        /// </summary>
        private readonly HashSet<IFolderPath> _reachableNetworkDrives = new HashSet<IFolderPath>();

        public MediaItemStatusUpdater() {
            // Not needed on fresh sets. _reachableNetworkDrives is not cleared here.
            _allDrives.Clear();
            _unavailableDrives.Clear();
            _missingDrives.Clear();
        }

        public void UpdateExistenceStatus(IMediaItem mediaItem, ExistsStatusUpdateType updateType) {
            // The first item seen on a drive decides that drive's status for every later item.
            if (!_allDrives.Contains(mediaItem.Location.RootFolderPath))
                AddRootFolderPath(mediaItem.Location.RootFolderPath);

            // An item that is neither a track nor a file item still gets its drive classified, but
            // its status is left unchanged.
            var track = mediaItem as IMusicTrack;
            if (track != null) {
                UpdateTrackStatus(track, updateType);
                return;
            }

            var fileItem = mediaItem as IFsdsFileItem;
            if (fileItem != null) {
                UpdateFsdsFileStatus(fileItem, updateType);
                return;
            }
        }

        private void UpdateTrackStatus(IMusicTrack track, ExistsStatusUpdateType updateType) {
            // The built-in unset track has no real file to check.
            if (track.TrackType == TrackType.TrackBuilder) {
                return; // ignore the built in track (unset track)
            }

            var filePath = track.Location.AsFilePath();
            var rootFolderPath = filePath.RootFolderPath;
            // Drive-level sets are checked first, so files on a failed drive are never probed.
            // With NotFoundOnMissingDrives, items on healthy drives keep their previous status
            // untouched.
            if (_unavailableDrives.Contains(rootFolderPath))
                track.LastKnownExistenceStatus = MediaItemStatusExistence.Unavailable;
            else if (_missingDrives.Contains(rootFolderPath))
                track.LastKnownExistenceStatus = MediaItemStatusExistence.Missing;
            else if (updateType != ExistsStatusUpdateType.NotFoundOnMissingDrives)
                track.LastKnownExistenceStatus = CheckExists(rootFolderPath, filePath, updateType);
        }

        /// <summary>
        /// Same precedence as UpdateTrackStatus, without the exemption for the built-in track.
        /// </summary>
        private void UpdateFsdsFileStatus(IFsdsFileItem fileItem, ExistsStatusUpdateType updateType) {
            var filePath = fileItem.Location.AsFilePath();
            var rootFolderPath = filePath.RootFolderPath;
            if (_unavailableDrives.Contains(rootFolderPath))
                fileItem.LastKnownExistenceStatus = MediaItemStatusExistence.Unavailable;
            else if (_missingDrives.Contains(rootFolderPath))
                fileItem.LastKnownExistenceStatus = MediaItemStatusExistence.Missing;
            else if (updateType != ExistsStatusUpdateType.NotFoundOnMissingDrives)
                fileItem.LastKnownExistenceStatus = CheckExists(rootFolderPath, filePath, updateType);
        }

        private void AddRootFolderPath(IFolderPath folderPath) {
            _allDrives.Add(folderPath);
            // An existing local root is added to no set other than _allDrives, so its files are
            // checked one by one in CheckExists.
            if (folderPath.Exists) {
                if (IsPathOnNetwork(folderPath)) {
                    _reachableNetworkDrives.Add(folderPath);
                }
            }
            else {
                // An absent network path whose volume is not ready counts as unavailable; any
                // other absent root counts as missing.
                if (IsPathOnNetwork(folderPath) && !folderPath.Volume.IsReady()) {
                    _unavailableDrives.Add(folderPath);
                }
                else {
                    _missingDrives.Add(folderPath);
                }
            }
        }

        /// <summary>
        /// Reached only for drives in neither failure set. For example, with AllAndIDontMindWaiting
        /// a missing file on a network path returns Unavailable, while a missing local file returns
        /// Missing.
        /// </summary>
        private MediaItemStatusExistence CheckExists(IFolderPath rootFolderPath, IFilePath filePath, ExistsStatusUpdateType updateType) {
            switch (updateType) {
                case ExistsStatusUpdateType.AllAndIDontMindWaiting:
                    if (!filePath.Exists)
                        return filePath.PathType == PathType.Network ?
                            MediaItemStatusExistence.Unavailable :
                            MediaItemStatusExistence.Missing;
                    return MediaItemStatusExistence.Present;
                case ExistsStatusUpdateType.OptimisticAll:
                    // Skips per-file checks on network drives found reachable, to avoid slow
                    // network probes.
                    if (_reachableNetworkDrives.Contains(rootFolderPath)) {
                        return MediaItemStatusExistence.Present;
                    }
                    return filePath.Exists ? MediaItemStatusExistence.Present : MediaItemStatusExistence.Missing;
                default:
                    // Both callers filter out NotFoundOnMissingDrives before calling, so only
                    // other unlisted values would land here and throw.
                    throw new ArgumentOutOfRangeException("updateType");
            }
        }
        
        #region Private methods
        /// <summary>
        /// A path counts as network if either its own path type or its volume reports a network.
        /// </summary>
        private bool IsPathOnNetwork(IFullPath fullPath) {
            return fullPath.PathType == PathType.Network || fullPath.Volume.IsNetworkVolume();
        }
        #endregion

    }
}
