/*
 * Turns a batch of node work items into work descriptions, each pairing an item with a transport
 * command: copies, deletes, cleanups, notifications, folder assignments, m3u playlist writes and
 * device playlist imports. GenerateCommands is the entry point; it clears and refills the three
 * exposed lists and calls GenerateWorkDescriptions once per item. That method hands playlists to
 * GetPlaylistWorkDescription when the desktop is the source and to
 * GetDevicePlaylistWorkDescriptions otherwise. The main list ends with the deferred playlist
 * descriptions, followed by folder cleanups queued from deletes. Within one call, all copy
 * commands share a single folder existence cache and destination profile.
 */
namespace Torrora.Media.Sync.SyncEngine {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Torrora.Application.Logging;
    using Torrora.Application.Utilities;
    using Torrora.Application.Utilities.Constants;
    using Torrora.Common.Filesystem;
    using Torrora.Common.Filesystem.Stream;
    using Torrora.Common.Filesystem.StreamBuilders;
    using Torrora.Common.Utilities;
    using Torrora.Common.Utilities.Notification;
    using Torrora.Media.Device;
    using Torrora.Media.Device.PathAssignment;
    using Torrora.Media.Format;
    using Torrora.Media.Format.M3U;
    using Torrora.Media.Music;
    using Torrora.Media.Source;
    using Torrora.Media.Sync.SyncNodes;
    using Torrora.Media.Transport;
    using Torrora.Media.Transport.Commands;
    using Torrora.Media.Transport.ConnectionCommands;
    using Torrora.Media.Videos;
    using IPathAssigner = Torrora.Media.Device.PathAssignment.IPathAssigner;
    using Constants = Torrora.Application.Utilities.Constants;

    public class ScheduledWork {
        /// <summary>
        /// Byte size given to each media-file CopyCommandEx as SmallFileCopyThreshold. It starts at
        /// 5 × 1024 × 1024 = 5,242,880 and is overwritten whenever GenerateCommands receives a
        /// device, so the last device's value carries into later calls made with a null device.
        /// </summary>
        private long _smallFileCopyThreshold = 5L * 1024 * 1024;
        /// <summary>
        /// Main ordered output: per-item descriptions in work item order, then the deferred
        /// playlist descriptions, then the cleanup descriptions.
        /// </summary>
        private List<WorkDescription> _workDescriptions = new List<WorkDescription>();
        /// <summary>
        /// Folder assignments, kept out of the main list and marked to suppress notifications.
        /// </summary>
        private List<WorkDescription> _assignmentWorkDescriptions = new List<WorkDescription>();
        /// <summary>
        /// Destination paths of album-art copies, read from each flagged command's LocationB.
        /// </summary>
        private List<IFilePath> _copyHintPriorityFiles = new List<IFilePath>();

        /// <summary>
        /// SyncContext may be left null only when no work item is a copy, sync, update or rename of
        /// a playlist other than the all-media list, because that branch reads SyncContext. A fresh
        /// NotificationCollector is created here, and NotificationTarget is stored on it.
        /// </summary>
        public ScheduledWork(MediaSource mediaSource, IEnumerable<NodeWorkItem> workItems, IMediaPaths mediaPaths, WorkOrigin workOrigin, SyncContext syncContext = null) {
            this.MediaSource = mediaSource;
            this.WorkItems = workItems;
            this.MediaPaths = mediaPaths;
            this.WorkOrigin = workOrigin;
            this.SyncContext = syncContext;
            this.Notifier = new NotificationCollector();
        }

        /// <summary>
        /// Gets or sets the target whose Id will be specified as the SenderId
        /// for any notification which does not have an id specified.
        /// </summary>
        public object NotificationTarget {
            // The target lives on Notifier, so assigning a new Notifier also replaces the target
            // seen here.
            get { return this.Notifier.Target; }
            set { this.Notifier.Target = value; }
        }

        public MediaSource MediaSource { get; private set; }

        public IEnumerable<NodeWorkItem> WorkItems { get; private set; }

        public IMediaPaths MediaPaths { get; set; }

        public WorkOrigin WorkOrigin { get; set; }

        public SyncContext SyncContext { get; set; }

        public NotificationCollector Notifier { get; set; }

        /// <summary>
        /// These getters expose the live lists; GenerateCommands clears and refills the same
        /// instances, so an enumeration obtained earlier reflects the latest call.
        /// </summary>
        public IEnumerable<WorkDescription> WorkDescriptions {
            get { return this._workDescriptions; }
        }

        public IEnumerable<WorkDescription> AssignmentWorkDescriptions {
            get { return this._assignmentWorkDescriptions; }
        }

        public IEnumerable<IFilePath> CopyHintPriorityFiles {
            get { return this._copyHintPriorityFiles; }
        }

        /// <summary>
        /// Rebuilds all three lists from WorkItems. A null device keeps the current small-file
        /// threshold and yields a profile with no SD card. A description with a null command is
        /// still sorted into a list, but no notifier is attached to it.
        /// </summary>
        public void GenerateCommands(IPathAssigner pathAssigner, DataTransportConnectionManager connectionManager, IGallaViaInfo device) {
            IList<WorkDescription> playlistWorkDescriptions = new List<WorkDescription>();
            // Clearing instead of reallocating makes repeated calls replace earlier output; the
            // playlist list is local because it only lives until it is appended.
            this._workDescriptions.Clear();
            this._assignmentWorkDescriptions.Clear();
            this._copyHintPriorityFiles.Clear();

            // Only a DesktopPathAssigner is told the current media paths; any other assigner is
            // used unchanged.
            var desktopPathAssigner = pathAssigner as DesktopPathAssigner;
            if (desktopPathAssigner != null) {
                desktopPathAssigner.SetCurrentMediaPaths(this.MediaPaths);
            }

            if(device != null) {
                this._smallFileCopyThreshold = device.SmallFileCopyThreshold;
            }
            IDestinationProfile deviceDestinationProfile = this.GetDestinationProfile(device);

            // One cache for the whole call, shared by every copy command built during it.
            var folderExistenceCache = new FolderExistenceCache();

            // A set, so several deleted tracks in the same folder queue only one cleanup of that
            // folder.
            var foldersToCleanup = new HashSet<IFolderPath>();
            foreach(NodeWorkItem workItem in this.WorkItems) {
                // A null result means the item produces nothing, as with the all-media playlist;
                // such items are also skipped by the delete cleanup below.
                IEnumerable<WorkDescription> workDescriptions =
                    this.GenerateWorkDescriptions(pathAssigner, workItem, folderExistenceCache, connectionManager, deviceDestinationProfile);

                if(workDescriptions != null) {
                    foreach(WorkDescription workDescription in workDescriptions) {
                        if(workDescription != null) {
                            if(workDescription.Command != null) {
                                // Attaching the shared notifier and target routes each command's
                                // notices through this instance's collector.
                                workDescription.Command.Notifier = this.Notifier;
                                workDescription.Command.Target = this.NotificationTarget;

                                if(workDescription.IsCopyHintPriority) {
                                    // LocationB is the copy destination; it is recorded only when
                                    // its full path is a file path.
                                    var stream = workDescription.Command.LocationB.FullPath as IFilePath;
                                    if(stream != null) {
                                        this._copyHintPriorityFiles.Add(stream);
                                    }
                                }
                            }

                            // Assignment descriptions keep the OriginalNodeWorkItem set when they
                            // were built and never enter the main list.
                            if(workDescription.WorkType == WorkType.Assignment) {
                                workDescription.SuppressNotifications = true;
                                this._assignmentWorkDescriptions.Add(workDescription);
                            } else {
                                workDescription.OriginalNodeWorkItem = workItem;
                                if(workItem.SourceMediaItem is IMediaItemProvider) {
                                    //Playlist stuff must be pushed to end of list so that the full pipeline executes on tracks before importing to device playlist
                                    playlistWorkDescriptions.Add(workDescription);
                                } else {
                                    this._workDescriptions.Add(workDescription);
                                }
                            }
                        }
                    }

                    // Delete items also schedule cleanup of the folders they leave behind.
                    if(workItem.WorkType == WorkType.Delete) {
                        if(workItem.SourceMediaItem is IMusicTrack) {
                            IFolderPath parent = workItem.SourceMediaItem.Location.FullPath.Parent;

                            // When the track's parent passes the IsAncestor check against the
                            // music folder, its grandparent is queued, or the parent itself if it
                            // has no parent. A parent that fails the check is queued directly.
                            if(parent != null && FolderPath.IsAncestor(parent, this.MediaPaths.MusicFolderPath)) {
                                IFolderPath grandParent = parent.Parent;

                                // Delete Music folders that have become empty after emptying trash (except root music folders themselves)
                                if(grandParent != null) {
                                    foldersToCleanup.Add(grandParent);
                                } else {
                                    foldersToCleanup.Add(parent);
                                }
                            } else if(parent != null) {
                                foldersToCleanup.Add(parent);
                            }
                        }
                        IMusicPlaylist musicPlaylist = workItem.SourceMediaItem as IMusicPlaylist;
                        // Deleted playlists other than the all-media list queue the folder that
                        // held the playlist file.
                        if(musicPlaylist != null && !musicPlaylist.IsAllMediaList) {
                            IFolderPath playlistParent = workItem.SourceMediaItem.Location.FullPath.Parent;
                            if(playlistParent != null) {
                                foldersToCleanup.Add(playlistParent);
                            }
                        }
                    }
                }
            }
            // Deferred playlist descriptions go after every other item description but ahead of
            // the cleanups, in the order their items appeared.
            this._workDescriptions.AddRange(playlistWorkDescriptions);

            // One cleanup command per distinct folder, always placed last and built with the music
            // trash file names; these commands get no notifier.
            foreach(IFolderPath folder in foldersToCleanup) {
                this._workDescriptions.Add(
                    new WorkDescription(
                        WorkType.Cleanup,
                        new CleanupCommand(new FolderLocation(folder), Constants.ConstantFileNames.MusicTrashFiles, false, connectionManager), MediaSource));
            }
        }

        /// <summary>
        /// Maps one work item to its descriptions, or to null when nothing should happen. A
        /// path-too-long failure during path assignment becomes a single error Notify description
        /// instead of a command.
        /// </summary>
        private IEnumerable<WorkDescription> GenerateWorkDescriptions(IPathAssigner pathAssigner, NodeWorkItem workItem, FolderExistenceCache folderExistenceCache, DataTransportConnectionManager connectionManager, IDestinationProfile destinationProfile) {
            switch(workItem.WorkType) {
                case WorkType.Copy:
                case WorkType.Sync:
                case WorkType.Update:
                case WorkType.Rename:
                    // Playlists are handled first, and each playlist case returns before the file
                    // and folder logic runs.
                    var playlist = workItem.SourceMediaItem as IMusicPlaylist;
                    if(playlist != null) {
                        // The all-media list is never written.
                        if(playlist.IsAllMediaList) {
                            return null;
                        }

                        // With a desktop source, an m3u file is written to the device; otherwise
                        // the playlist is imported on the desktop from its tracks.
                        if(this.SyncContext.IsSourceDesktop) {
                            WorkDescription playlistWorkDescription;
                            try {
                                playlistWorkDescription = this.GetPlaylistWorkDescription(pathAssigner, connectionManager, folderExistenceCache, workItem, destinationProfile);
                            } catch(PathTooLongException) {
                                // path too long - notify user
                                var notifyCommand = new NotificationCommand(workItem.SourceMediaItem, connectionManager);
                                notifyCommand.Notification = new MediaItemNotificationMessage {
                                                                                                  Id = NotificationId.SyncSourceFullPathTooLong,
                                                                                                  Severity = NotificationSeverity.Error,
                                                                                                  MediaItem = workItem.SourceMediaItem,
                                                                                                  Target = this.NotificationTarget
                                                                                              };
                                return new[] { new WorkDescription(WorkType.Notify, notifyCommand, this.MediaSource) };
                            }

                            // Null here means no file path could be assigned, and control falls
                            // through to return null.
                            if(playlistWorkDescription != null) {
                                return new[] { playlistWorkDescription };
                            }
                        } else {
                            // Playlist *tracks* cannot be identified until, after all required tracks are copied
                            return this.GetDevicePlaylistWorkDescriptions(
                                this.SyncContext.DesktopNode,
                                workItem.SourceMediaItem as IMusicPlaylist,
                                workItem.AssignedPath as IFilePath,
                                pathAssigner,
                                connectionManager);
                        }

                        return null;
                    }

                    IFullPath renamePath;
                    try {
                        // An already assigned path wins; the path assigner is consulted only when
                        // none is set, and it receives the item's preferred parent folder.
                        renamePath = workItem.AssignedPath ?? pathAssigner.GetPathOnDevice(workItem.SourceMediaItem, true, workItem.PreferredParentFolder);
                    } catch(PathTooLongException) {
                        // path too long - notify user
                        var command = new NotificationCommand(workItem.SourceMediaItem, connectionManager);
                        command.Notification = new MediaItemNotificationMessage {
                                                                                    Id = NotificationId.SyncSourceFullPathTooLong,
                                                                                    Severity = NotificationSeverity.Error,
                                                                                    MediaItem = workItem.SourceMediaItem,
                                                                                    Target = this.NotificationTarget
                                                                                };
                        return new[] { new WorkDescription(WorkType.Notify, command, this.MediaSource) };
                    }

                    // file path or folder?
                    IFilePath fileRenamePath = renamePath as IFilePath;
                    // A file path means the item's file is copied to it.
                    if(fileRenamePath != null) {

                        // Every item reaching this point must be an IDiscreteMediaItem; otherwise
                        // the cast throws InvalidCastException.
                        IDiscreteMediaItem discreteItem = (IDiscreteMediaItem)workItem.SourceMediaItem;
                        bool isAlbumArt = discreteItem is IMusicAlbumArt;
                        // The skip applies only to album art in the Music source when the sync
                        // engine originated the work; other origins still get a copy command even
                        // when the source file is missing.
                        if(isAlbumArt && this.MediaSource == MediaSource.Music && this.WorkOrigin == WorkOrigin.SyncEngine &&
                            !discreteItem.FilePath.Exists) {
                            // Album art syncs based on track file name.
                            // This might be album art from the media library.
                            // Since it doesn't exist we can't sync it.
                            return null;
                        }
                        // Copies from the item's file to the assigned path, passing the target
                        // item, the shared cache and profile, and the current small-file
                        // threshold.
                        var copyCommand = new CopyCommandEx(new FileLocation(discreteItem.FilePath), new FileLocation(fileRenamePath),
                            workItem.SourceMediaItem, connectionManager, folderExistenceCache, destinationProfile, workItem.TargetMediaItem) {
                            SmallFileCopyThreshold = this._smallFileCopyThreshold
                        };

                        return new[] {
                                         new WorkDescription(workItem.WorkType, copyCommand, this.MediaSource) {
                                                                                                                   // Album art is flagged so that GenerateCommands
                                                                                                                   // lists its destination in CopyHintPriorityFiles.
                                                                                                                   // File copies take WorkOrigin from this instance,
                                                                                                                   // while folder assignments, deletes and
                                                                                                                   // notifications take it from the work item.
                                                                                                                   IsCopyHintPriority = isAlbumArt,
                                                                                                                   AssignedPath = fileRenamePath,
                                                                                                                   WorkOrigin = this.WorkOrigin
                                                                                                               },
                                     };
                    }

                    IFolderPath folderRenamePath = renamePath as IFolderPath;
                    // A folder path only records the assignment through a NullCommand. The
                    // description sets OriginalNodeWorkItem itself because GenerateCommands does
                    // not set it for assignments.
                    if(folderRenamePath != null) {
                        return new[] {
                                         new WorkDescription(WorkType.Assignment, new NullCommand(workItem.SourceMediaItem, connectionManager), this.MediaSource) {
                                                                                                                                                                     AssignedPath = folderRenamePath,
                                                                                                                                                                     OriginalNodeWorkItem = workItem,
                                                                                                                                                                     WorkOrigin = workItem.WorkOrigin
                                                                                                                                                                 },
                                     };
                    }
                    // A path that is neither a file nor a folder leaves the switch and yields
                    // null.
                    break;

                case WorkType.Delete:
                    // Delete targets the item's current location and id; no path assignment is
                    // involved.
                    return new[] { new WorkDescription(workItem.WorkType,
                                                    new DeleteCommand(workItem.SourceMediaItem.Location, workItem.SourceMediaItem.Id, connectionManager), MediaSource) {
                                                                                                                                                                      WorkOrigin = workItem.WorkOrigin
                                                                                                                                                                  } };

                case WorkType.Cleanup:
                    // Cleanup items must carry a FolderLocation, or the cast throws. No file names
                    // are passed, unlike the cleanups queued after deletes.
                    FolderLocation folderLocation = (FolderLocation)workItem.SourceMediaItem.Location;
                    return new[] { new WorkDescription(workItem.WorkType,
                                                       new CleanupCommand(folderLocation, ReadOnlyList<string>.Empty, false, connectionManager), MediaSource) };

                case WorkType.Notify:
                    // Notify items must be NotifyWorkItem instances; their prepared message is
                    // attached as is.
                    return new[] { new WorkDescription(workItem.WorkType,
                                                       new NotificationCommand(workItem.SourceMediaItem, connectionManager) {
                                                                                                                                Notification = ((NotifyWorkItem)workItem).Message
                                                                                                                            }, MediaSource) { WorkOrigin = workItem.WorkOrigin } };
            }

            // Any other work type produces no description.
            return null;
        }

        /// <summary>
        /// Builds the import of a device playlist into the desktop. Each track is matched first in
        /// the desktop's active music library, then in the other of Music and MusicApp, and
        /// otherwise placed at a newly assigned device path. Tracks whose path is too long are left
        /// out and reported through Notify descriptions, which come before the final import
        /// description.
        /// </summary>
        private IEnumerable<WorkDescription> GetDevicePlaylistWorkDescriptions(IDesktopNode desktopNode, IMusicPlaylist musicPlaylist, IFilePath existingPlaylistPath, IPathAssigner pathAssigner, DataTransportConnectionManager connectionManager) {
            var playlistWorkDescriptions = new List<WorkDescription>();

            var sourceDataSource = desktopNode.ActiveMusicSource;
            // The alternate source is the other music source: an active Music yields MusicApp, and
            // any other active source yields Music.
            var targetDeviceSource = sourceDataSource == MediaSource.Music ? MediaSource.MusicApp : MediaSource.Music;

            var sourceMusicSource = desktopNode.GetDataSource<IDataSource>(sourceDataSource);
            var associatedMusicSource = desktopNode.GetDataSource<IDataSource>(targetDeviceSource);

            DeviceImportedPlaylist playlist = new DeviceImportedPlaylist();
            playlist.Name = musicPlaylist.Name.Trim();
            // The playlist keeps the source playlist's name without surrounding whitespace, and
            // its id as an Int64.
            playlist.Id = musicPlaylist.Id.AsInt64;

            IMediaItem matchedPlaylist;
            // When the playlist already has a path that the active library knows, that library
            // item's id becomes NativePlaylistId; otherwise it stays unset.
            if(existingPlaylistPath != null && sourceMusicSource.Library.TryGetMediaItemByPath(existingPlaylistPath, out matchedPlaylist)) {
                playlist.NativePlaylistId = matchedPlaylist.Id.AsInt64;
            }

            foreach(IMusicTrack track in musicPlaylist.Tracks) {
                // Find track w/ matching name, album, artist, etc
                MusicTrack matchedTrack = sourceMusicSource.Library.FindMatchingMediaItem(track) as MusicTrack;

                // The second library is searched only if it exists and the first one gave no
                // match.
                if(matchedTrack == null && associatedMusicSource != null && associatedMusicSource.Library != null) {
                    // Didn't find matched track in first source, but there is a second source to search
                    matchedTrack = associatedMusicSource.Library.FindMatchingMediaItem(track) as MusicTrack;
                }

                if(matchedTrack == null) {
                    // Didn't find matched track, so create one
                    try {
                        // An unmatched track is copied into a new MusicTrack placed where the path
                        // assigner would put it.
                        IFilePath trackPath = pathAssigner.GetPathOnDevice(track, true, null) as IFilePath;
                        matchedTrack = new MusicTrack(track);
                        matchedTrack.SetLocation(trackPath);
                    } catch(PathTooLongException) {
                        // path too long. Log the fullpath and notify the user
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_FULLPATH_PATH_TOO_LONG,
                            String.Format("Desktop path was too long for music track with original path {0}", track.FilePath.OriginalPath));

                        var command = new NotificationCommand(track, connectionManager);
                        command.Notification = new MediaItemNotificationMessage {
                                                                                    Id = NotificationId.SyncSourceFullPathTooLong,
                                                                                    Severity = NotificationSeverity.Error,
                                                                                    MediaItem = track,
                                                                                    Target = this.NotificationTarget
                                                                                };
                        // The notice is queued ahead of the import, and the track is skipped
                        // because matchedTrack stays null.
                        playlistWorkDescriptions.Add(new WorkDescription(WorkType.Notify, command, this.MediaSource));
                    }
                }

                if(matchedTrack != null) {
                    // Tracks are stored in playlist order, in their serializable form.
                    playlist.Tracks.Add(SerializationHelper.ToSerializableMusicTrack(matchedTrack));
                }
            }

            // The import description is always added last, even when no track matched.
            playlistWorkDescriptions.Add(new WorkDescription(WorkType.DevicePlaylistImport, new PlaylistImportCommand(playlist, musicPlaylist, connectionManager), MediaSource));
            return playlistWorkDescriptions;
        }

        private IDestinationProfile GetDestinationProfile(IGallaViaInfo device) {
            // A null device counts as having no SD card.
            var hasSdCard = device != null && device.IsSdCardPresent;
            return new DefaultDestinationProfile(hasSdCard);
        }

        /// <summary>
        /// Writes the playlist as an m3u file on the device. Each track found in the target library
        /// contributes its existing path, and every other track contributes the path the assigner
        /// would give it. A rename deletes the previous file and writes the new one within one
        /// command. Returns null when the playlist gets no file path.
        /// </summary>
        private WorkDescription GetPlaylistWorkDescription(IPathAssigner pathAssigner, DataTransportConnectionManager connectionManager, FolderExistenceCache folderExistenceCache, NodeWorkItem workItem, IDestinationProfile destinationProfile) {
            IMusicPlaylist musicPlaylist = (IMusicPlaylist)workItem.SourceMediaItem;
            IFullPath assignedPath = workItem.AssignedPath;
            WorkType workType = workItem.WorkType;
            IMediaItem targetDeviceMediaItem = workItem.TargetMediaItem;

            TrackComparer trackComparer = new TrackComparer();

            IList<IFilePath> m3uLines = new List<IFilePath>();

            // The assigned path is used when it is a file path; otherwise the assigner is asked,
            // and a result that is not a file path ends with null.
            var playlistPathOnDevice = assignedPath as IFilePath ?? pathAssigner.GetPathOnDevice(musicPlaylist, true, null) as IFilePath;
            if(playlistPathOnDevice == null) {
                return null;
            }

            // The target node's library tells which tracks already have a device path.
            IDataSource dataSource = this.SyncContext.TargetNode.GetDataSource<IDataSource>(this.SyncContext.TargetMediaSource);

            foreach(IMusicTrack musicTrack in musicPlaylist.Items) {
                MusicTrack matchedTrack = dataSource.Library.FindMatchingMediaItem(musicTrack) as MusicTrack;
                IFilePath pathOnDevice;
                if(matchedTrack == null) {
                    try {
                        pathOnDevice = pathAssigner.GetPathOnDevice(musicTrack, true, null) as IFilePath;
                    } catch(PathTooLongException) {
                        // A track whose path is too long gets its notice from its own work item
                        // and is left out of the playlist.
                        continue;
                    }
                } else {
                    pathOnDevice = matchedTrack.FilePath;
                }
                // Lines follow the playlist's item order.
                m3uLines.Add(pathOnDevice);
            }
            
            StreamBuilder m3uBuilder = M3UBuilder.GetM3UStream(m3uLines, true, new List<string>(), false);
            // The m3u content is a built stream, paired with the destination path and the
            // comparer's MediaItemsAreIdentical.
            StreamLocation m3uStreamLocation = new StreamLocation(m3uBuilder, "m3u", playlistPathOnDevice, trackComparer.MediaItemsAreIdentical);
            CopyCommandEx copyCommand = new CopyCommandEx(m3uStreamLocation, new FileLocation(playlistPathOnDevice), musicPlaylist, connectionManager, folderExistenceCache, destinationProfile, targetDeviceMediaItem);
            // A rename requires a RenameWorkItem; the old file at PreviouslyAssignedPath is
            // deleted and the new one is copied, both within one RenamePlaylistCommand.
            if(workType == WorkType.Rename) {
                IFilePath previousPlaylistPath = ((RenameWorkItem)workItem).PreviouslyAssignedPath;
                DeleteCommand deleteCommand = new DeleteCommand(new FileLocation(previousPlaylistPath), musicPlaylist.Id, connectionManager);
                RenamePlaylistCommand renamePlaylistCommand = new RenamePlaylistCommand(musicPlaylist, connectionManager, deleteCommand, copyCommand);
                return new WorkDescription(workType, renamePlaylistCommand, MediaSource) { AssignedPath = playlistPathOnDevice, WorkOrigin = this.WorkOrigin };
            }
            return new WorkDescription(workType, copyCommand, MediaSource) { AssignedPath = playlistPathOnDevice, WorkOrigin = this.WorkOrigin };
        }
    }
}
