/*
 * Finds music files on the device that match library tracks by file name and size and whose
 * assigned location is still free, then later moves them there. LoadDiscoveredTracks runs
 * discovery on the thread pool. Discovery rebuilds the shared track collection under
 * _discoveryLock and publishes TracksDiscoveredEvent when anything was found.
 * ManageDiscoveredTracks then moves the queued files under the same lock, records each move in the
 * transaction data, writes the discovered-tracks file, passes the path changes to the M3U fixer
 * and empties the collection. CancelDiscoveredTrackManagement stops the move loop before its next
 * track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Filesystem.SymanticExtensions;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Events;
using CalneVio.Services.Tasks;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;
using Torrora.Media.Format.M3U;
using Torrora.Media.Images.Utilities;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.Sync
{
    public class TrackDiscoverer : DisposableBase
    {
        /// <summary>
        /// Serialises discovery and management, since both use _trackCollection.
        /// </summary>
        private readonly object _discoveryLock = new object();
        
        private readonly IDestinationAssignedPaths _assignedPaths;
        private readonly IUnityContainer _container;
        private readonly DeviceCapability _deviceCapability;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMusicLibrary _library;
        private readonly DeviceMediaContent _mediaContent;
        
        /// <summary>
        /// Read by the move loop without the lock, and reset to false at the start of every
        /// discovery.
        /// </summary>
        private bool _managementCancelled;
        private Task _loadDiscoveredTracksTask;
        private DiscoveredTrackCollection _trackCollection;

        public TrackDiscoverer(IUnityContainer container, IMusicLibrary library, DeviceCapability deviceCapability, DeviceMediaContent mediaContent, IDestinationAssignedPaths assignedPaths)
        {
            _container = container;
            _library = library;
            _deviceCapability = deviceCapability;
            _mediaContent = mediaContent;
            _assignedPaths = assignedPaths;
            // Starts empty, so calling ManageDiscoveredTracks before any discovery finds nothing
            // to move.
            _trackCollection = new DiscoveredTrackCollection();
            _eventAggregator = _container.Resolve<IEventAggregator>();
        }

        public event EventHandler<DiscoveredFileStatusArg> DiscoveredTracksLoadProgress;

        public void CancelDiscoveredTrackManagement()
        {
            _managementCancelled = true;
        }

        public void LoadDiscoveredTracks()
        {
            // This Task comes from CalneVio.Services.Tasks. Its handle is kept so that Dispose can
            // stop it.
            _loadDiscoveredTracksTask = new Task("DiscoverThirdPartyTracks", LogManager.Logger);
            _loadDiscoveredTracksTask.AddOperation(DiscoverTracks);
            _loadDiscoveredTracksTask.ExceptionDelegate = OnDiscoveredTracksLoadException;
            _loadDiscoveredTracksTask.RunOnThreadPool();
        }

        private bool OnDiscoveredTracksLoadException(Exception exception)
        {
            LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            return false;
        }

        private void DiscoverTracks()
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "DiscoverTracks: started");
            IFolderPath musicFolder;
            IList<IFilePath> discoveredTrackFilePaths;

            lock (_discoveryLock)
            {
                // Each run discards earlier results and clears any earlier cancel request.
                _trackCollection = new DiscoveredTrackCollection();
                _managementCancelled = false;
                _trackCollection.Playlist = GenerateDiscoveredTracksPlaylist();
                musicFolder = _mediaContent.DriveInfo.MediaPaths.HomeFolderPath;
                // Scans the root of the device's music home folder, including subfolders, for
                // supported track extensions, and drops any path under the music/Media Sync
                // folder.
                discoveredTrackFilePaths = GetFilesInFolderExcludeMediaSync(musicFolder.RootFolderPath, true, _deviceCapability.SupportedTrackExtensions);

                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, string.Format("Discovered {0} unmanaged tracks on {1}", discoveredTrackFilePaths.Count, musicFolder));

                // Compares every found file with every library track, so the cost grows with files
                // times tracks.
                DiscoverTracks(discoveredTrackFilePaths);

                if (_trackCollection.Count > 0)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, string.Format("Discovered {0} managed tracks on {1}", _trackCollection.Count, musicFolder));
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, string.Format("first managed track: {0}", _trackCollection[0].ExistingPath));
                }
            }

            // Published after the lock is released, and only when at least one track was queued.
            if (_trackCollection.Count > 0)
            {
                _eventAggregator.GetEvent<TracksDiscoveredEvent>().Publish(VoidType.Instance);
            }
        }

        private void DiscoverTracks(IEnumerable<IFilePath> filePaths)
        {
            foreach (var filePath in filePaths)
            {
                // Stops at the first library track whose file matches, even when that match queues
                // nothing because the assigned path is already taken.
                foreach (var track in _library.Tracks)
                {
                    if (FindTrackMatch(track, filePath))
                    {
                        break;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops the background discovery task when the object is disposed explicitly.
                Task.Stop(_loadDiscoveredTracksTask);
            }

            base.Dispose(disposing);
        }

        public void ManageDiscoveredTracks()
        {
            lock (_discoveryLock)
            {
                MoveDiscoveredTracksAndM3U(_mediaContent, _trackCollection);
                // Cleared after moving, so a second call without a new discovery does nothing.
                _trackCollection.Clear();
            }
        }

        private void RaiseDiscoveredTracksCopyProgress(string fileName, int currentTransferFileCount, int max)
        {
            var arg = new DiscoveredFileStatusArg(fileName, currentTransferFileCount, max);

            Eventer.Raise(this, DiscoveredTracksLoadProgress, arg);
        }

        private void MoveDiscoveredTracksAndM3U(DeviceMediaContent deviceMediaContent, DiscoveredTrackCollection trackCollection)
        {
            // With nothing queued, no connection, checksum, discovered-tracks file or M3U work
            // happens.
            if (trackCollection.Count > 0)
            {
                var connectionManager = new DataTransportConnectionManager();
                var checksum = new FileChecksum();

                MoveDiscoveredTracks(trackCollection, connectionManager, trackCollection.Playlist, checksum);

                // Runs after the move loop, including when the loop stopped early because of a
                // cancel.
                deviceMediaContent.WriteDiscoveredTracksFile(trackCollection.Playlist.TrackIds);

                var m3UWriter = new M3UWriter();
                // Passes old-to-new pairs only for tracks whose move succeeded, together with the
                // music home root.
                m3UWriter.FixBrokenM3UFiles(GetMovedFilePaths(trackCollection), connectionManager, _mediaContent.DriveInfo.MediaPaths.HomeFolderPath.RootFolderPath);

                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, string.Format("MoveDiscoveredTracksAndM3U: Loaded {0} playlist with {1} tracks", trackCollection.Playlist.Name, trackCollection.Count));
            }
        }

        public IDictionary<string, string> GetMovedFilePaths(DiscoveredTrackCollection trackCollection)
        {
            // The cast requires the concrete GallaViaDriveInfo; any other IGallaViaDriveInfo
            // implementation throws InvalidCastException.
            var driveInfo = (GallaViaDriveInfo)_mediaContent.DriveInfo;

            var isInternal = driveInfo.Internal;
            // Keys are compared with M3ULineComparer. Add throws ArgumentException if two moved
            // tracks give keys that this comparer treats as equal.
            IDictionary<string, string> dictionary = new Dictionary<string, string>(new M3ULineComparer());

            foreach (DiscoveredTrack track in trackCollection)
            {
                // Tracks whose move failed, or was skipped by a cancel, are left out.
                if (track.Moved)
                {
                    var oldPath = M3UBuilder.GetFilePathInM3UFormat(track.ExistingPath, isInternal);
                    var newPath = M3UBuilder.GetFilePathInM3UFormat(track.AssignedPath, isInternal);

                    dictionary.Add(oldPath, newPath);
                }
            }

            return dictionary;
        }

        private void MoveDiscoveredTracks(DiscoveredTrackCollection trackCollection, DataTransportConnectionManager connectionManager, MusicPlaylist playlist, FileChecksum checksum)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, string.Format("MoveDiscoveredTracks: Starting to move {0} tracks", trackCollection.Count));

            int currentTransferFileCount = 0;
            long filesize;

            foreach (var track in trackCollection)
            {
                // Checked before each track, so a move that has already started is completed
                // first.
                if (_managementCancelled)
                {
                    break;
                }

                // Size and checksum are read from the existing path before the move, while the
                // file is still there.
                track.ExistingPath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.Force, out filesize);
                // Recorded only when the move succeeds.
                var trackChecksum = checksum.GetChecksum(track.ExistingPath, FileInfoRefreshPolicy.Force);
                // Counts every attempted track, failed ones included, so progress reports the
                // position in the collection.
                currentTransferFileCount++;
                using (var command = new MoveCommand(new FileLocation(track.ExistingPath), new FileLocation(track.AssignedPath), track.TrackId, connectionManager, true))
                {
                    var status = command.Execute();
                    if (status.IsStatusOk())
                    {
                        // Records the track under its new path, with the size and checksum read
                        // before the move.
                        _mediaContent.TransactionData.Add(typeof(IntegerTrackId), track.TrackId, track.AssignedPath, filesize, 0L, trackChecksum);
                        trackCollection.TrackMoved(track);
                        RaiseDiscoveredTracksCopyProgress(track.AssignedPath.FileName, currentTransferFileCount, trackCollection.Count);
                    }
                }
                // Committed after every track, whether or not its move succeeded.
                _mediaContent.TransactionData.Commit();
            }

            // The final report uses the playlist name and the full count, even after a cancel.
            RaiseDiscoveredTracksCopyProgress(playlist.Name, trackCollection.Count, trackCollection.Count);
        }

        private MusicPlaylist GenerateDiscoveredTracksPlaylist()
        {
            // Uses the fixed discovered-playlist id and a localized name. A new playlist object is
            // made for each discovery.
            var playlist = new MusicPlaylist(_library, DeviceMediaContent.DiscoveredPlaylistId, LocalizedResources.Instance.Strings.DiscoveredTracksPlaylistName, false, false);
            return playlist;
        }

        private bool FindTrackMatch(IMusicTrack track, IFilePath filePath)
        {
            if (FilesMatch(filePath, track.Location.AsFilePath()))
            {
                var assignedPath = _assignedPaths.GetAssignedPathForMediaItem(track) as IFilePath;

                // Queued only when the track has an assigned file path and no file is there yet.
                // Otherwise nothing is queued, but the match still counts.
                if (assignedPath != null && assignedPath.Exists == false)
                {
                    _trackCollection.Add(new DiscoveredTrack(filePath, track.Id, assignedPath));
                }

                return true;
            }
            return false;
        }

        private IList<IFilePath> GetFilesInFolderExcludeMediaSync(IFolderPath folder, bool includeSubfolders, IEnumerable<string> supportedExtensions)
        {
            IEnumerable<IFilePath> filesInFolder = folder.GetChildFilesWithExtensionsFilterSystemFiles(includeSubfolders, supportedExtensions);
            // String.Contains is ordinal and case-sensitive, and Path.Combine joins with the
            // platform separator, so only that exact spelling is excluded.
            return filesInFolder.Where(filePath => !filePath.OriginalPath.Contains(System.IO.Path.Combine("music", "Media Sync"))).ToList();
        }

        private bool FilesMatch(IFilePath firstPath, IFilePath secondPath)
        {
            // Example: two files with the same name that are both 4,200,000 bytes match, while the
            // same name with sizes of 4,200,000 and 4,100,000 bytes does not.
            if (firstPath.FileNamesAreSame(secondPath))
            {
                long filesize1;
                firstPath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.Force, out filesize1);
                long fileSize2;
                secondPath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.Force, out fileSize2);
                return filesize1 == fileSize2;
            }

            return false;
        }
    }

    /// <summary>
    /// Immutable event data: the loaded track count, sync status and media source, all fixed by the
    /// constructor.
    /// </summary>
    public class DiscoveredTracksLoadEventArgs : EventArgs
    {
        private readonly int _loadedTrackCount;
        private readonly MediaSource _mediaSource;
        private readonly SyncResultStatus _syncStatus;

        public DiscoveredTracksLoadEventArgs(int loadedTrackCount, SyncResultStatus syncStatus, MediaSource mediaSource)
        {
            _loadedTrackCount = loadedTrackCount;
            _syncStatus = syncStatus;
            _mediaSource = mediaSource;
        }

        public int LoadedTrackCount
        {
            get
            {
                return _loadedTrackCount;
            }
        }

        public SyncResultStatus SyncStatus
        {
            get
            {
                return _syncStatus;
            }
        }

        public MediaSource MediaSource
        {
            get
            {
                return _mediaSource;
            }
        }
    }
}
