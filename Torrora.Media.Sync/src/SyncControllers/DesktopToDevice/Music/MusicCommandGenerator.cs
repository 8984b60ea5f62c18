/*
 * Builds the ordered command queue for a desktop-to-device music sync. GenerateCommands runs fixed
 * steps in order: autofill shrinking, playlist and transaction entries, track copies, album art,
 * thumbnails, cleanup, the transaction file and the fenretoDeleted file. The shrinking step must
 * run first because it may replace _syncSetOfQueuedItems and fill _selectedSubsetOfMediaItems and
 * _deselectedSubsetOfMediaItems. The playlist-path, album-art and thumbnail steps read that state
 * afterwards. GetSyncStatus decides per track whether a copy is new, an update, an album-art
 * change or nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Format;
using Torrora.Media.Format.M3U;
using Torrora.Media.Music;
using Torrora.Media.Sync.MobileMediaSync;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Desktop.Source.Music;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncSets;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.Music
{
    internal sealed class MusicCommandGenerator : CommandGenerator
    {
        #region Fields

        /// <summary>
        /// One comparer is shared by every QueueMediaItemCommands call; the playlist step makes its
        /// own.
        /// </summary>
        private TrackComparer trackComparer;

        #endregion

        #region constructor

        internal MusicCommandGenerator(ISyncSourceProvider sourceProvider, ISyncDestinationProvider destinationProvider,
            IFileChecksum fileChecksum, SyncCommands syncCommands, SyncEventManager syncEventManager)
            : base(
                sourceProvider, destinationProvider, fileChecksum, syncCommands,
                new ProgressDataEventManager(5, 0,
                    syncEventManager))
        {
            trackComparer = new TrackComparer();
        }

        #endregion

        #region methods

        internal override void GenerateCommands(SyncInfo info, SyncResult result, bool selectionFits,
            IMemoryInformation memInfo, ISyncSet syncSet)
        {
            // This set is the default; ShrinkMediaSelectionIfOverflow replaces it with the
            // autofill set when the selection overflows.
            _syncSetOfQueuedItems = syncSet;

            ShrinkMediaSelectionIfOverflow(selectionFits, memInfo, result);
            QueueMediaProviderCommands();
            QueueMediaItemCommands<IMusicTrack>(result, trackComparer);
            QueueAlbumArtCommands();
            QueueBbThumbCommands();
            QueueCleanupCommands();
            QueueTransactionFileCommand();
            QueueFenretoDeleteFileCommand();
        }

        protected override void QueueTransactionFileCommand()
        {
            base.QueueTransactionFileCommand();

            // Only MusicSelectorCollections selectors that are not MusicSelectorAllMusic get a
            // per-library copy of the transaction file in the settings folder.
            var selector = Selector as MusicSelectorCollections;
            if (selector != null && !(selector is MusicSelectorAllMusic))
            {
                var libraryId = ((IReadOnlyLibrarySimple)Selector.Source.Library).Id;
                var path = LibraryFilePathHelper.GetLibraryFilePath(libraryId,
                    _destinationProvider.Drive.MediaPaths.SettingsPath);

                // The base transaction file command's LocationA is cast to StreamLocation, so a
                // different location type throws InvalidCastException here.
                var copy = new CopyCommand((StreamLocation)_transactionFile.GetTransactionFileCommand().LocationA,
                    new FileLocation(path), libraryId, _connectionManager);
                _syncCommands.QueuePreparationCommand(copy);
            }
        }
        
        /// <summary>
        /// Queues a generated "fenretoDeleted" file named after the library id into the device
        /// settings folder.
        /// </summary>
        private void QueueFenretoDeleteFileCommand()
        {
            var libraryId = ((IReadOnlyLibrarySimple)Selector.Source.Library).Id;
            // The file name is the library id's file-name string with the extension
            // fenretoDeleted, so each library gets its own file in the settings folder.
            var path = _destinationProvider.Drive.MediaPaths.SettingsPath.ChildFileWithExtension(
                libraryId.ToFileNameString(), "fenretoDeleted");

            var streamBuilder = new StreamBuilder();
            // The same path serves as the stream location's path and as the copy target.
            var from = new StreamLocation(streamBuilder, "fenretoDeleted", path, null, null);

            var copy = new CopyCommand(from, new FileLocation(path), libraryId, _connectionManager,
                CopyEventArgs.CopyType.DataTransfer);
            _syncCommands.QueuePreparationCommand(copy);
        }

        private void QueueCleanupCommands()
        {
            // Unselected providers go first, then unselected tracks, then folder cleanup, and
            // finally the special playlists.
            QueueDeletionForUnselectedMediaProviders();
            QueueDeletionForUnselectedMedia();
            QueueFolderCleanupCommands();
            QueueDeletionForSpecialMedia();
        }

        private void QueueDeletionForSpecialMedia()
        {
            var selector = Selector as MusicSelector;
            var content = _destinationProvider.Content as DeviceMediaContent;
            // Nothing is queued unless the selector is a MusicSelector and the destination content
            // is DeviceMediaContent.
            if (selector != null && content != null)
            {
                foreach (var special in selector.SpecialPlaylists.Values)
                {
                    if (!selector.IsSelected(special))
                    {
                        var path = content.GetPathForSpecialId(special.Id);
                        // A special playlist with no known path on the device has nothing to
                        // remove.
                        if (path != null)
                        {
                            // The device-selected playlist file is truncated rather than deleted,
                            // so the file itself stays on the device; other unselected special
                            // playlists are deleted.
                            if ((IntegerMediaId)special.Id == (IntegerMediaId)DeviceMediaContent.DeviceSelectedPlaylistId)
                            {
                                _syncCommands.QueueCleanupCommand(new TruncateCommand(new FileLocation(path),
                                    ((IMediaItem)selector.Source.Library).Id, _connectionManager));
                            }
                            else
                            {
                                _syncCommands.QueueCleanupCommand(new DeleteCommand(new FileLocation(path),
                                    ((IMediaItem)selector.Source.Library).Id, _connectionManager));
                            }
                        }
                    }
                }
            }
        }

        protected override void QueueFolderCleanupCommands()
        {
            // One CleanupCommand over the device music folder, using the MusicTrashFiles names.
            var finalizeCommand = new CleanupCommand(new FolderLocation(
                _destinationProvider.Drive.MediaPaths.MusicFolderPath), ConstantFileNames.MusicTrashFiles, false,
                _connectionManager);
            _syncCommands.QueueCleanupCommand(finalizeCommand);
            // The same command instance is queued in both the cleanup and the finish stages.
            _syncCommands.QueueFinishCommand(finalizeCommand);
        }
        
        protected override void ShrinkMediaSelectionIfOverflow(bool selectionFits, IMemoryInformation memInfo,
            SyncResult syncResult)
        {
            var selectedMusicTracks = Selector.GetSelectedMediaItems<IMusicTrack>().ToList();
            int maxTracks = MobileMediaSyncTrackCountHelper.GetMaximumAllowedTrackCount(_destinationProvider.Device);

            // Autofill runs when memory does not fit or when the track count exceeds the device
            // limit. Example: 1200 selected tracks with a limit of 1000 triggers shrinking even
            // when space is enough.
            if (!selectionFits || selectedMusicTracks.Count() > maxTracks)
            {
                // The capacity manager receives an empty set, and that same set becomes the queued
                // sync set below, instead of the active sync set.
                var destinationSet = _destinationProvider.ActiveSyncSet.GetEmptySet();
                IAutofillCapacityManager<IMusicTrack> autofillCapacityManager =
                    new SyncAutofillCapacityManager<IMusicTrack>(destinationSet,
                        memInfo, selectedMusicTracks.Count, maxTracks);

                var reducedMediaSelection = AutofillSelectionStrategy.AutofillSelection(
                    (IAutofillChooser<IMusicTrack>)new TrackChooser(), autofillCapacityManager,
                    _destinationProvider.Compatibility, selectedMusicTracks, Selector.Source.Library);

                _syncSetOfQueuedItems = destinationSet;

                // Fresh dictionaries mark that a subset is in use; the playlist, thumbnail and
                // album-art steps read them instead of the full selection.
                _selectedSubsetOfMediaItems = new Dictionary<IMediaRef, IMediaItem>();
                _deselectedSubsetOfMediaItems =
                    new Dictionary<IFolderPath, IDictionary<IMediaRef, IFilePath>>();
                foreach (var track in reducedMediaSelection.Values)
                {
                    _selectedSubsetOfMediaItems[track.Id] = track;
                }

                // Only when the pool was the selection itself can selected tracks be left out.
                // Those already on the device are then deleted.
                if (autofillCapacityManager.AutofillSelectionType == AutofillSelectionType.AutofillSelectedItems)
                {
                    var deviceContent = DeviceContent;
                    foreach (var track in selectedMusicTracks)
                    {
                        // A track is deleted only if the device has it and autofill did not keep
                        // it; tracks that were never copied need no delete.
                        if (deviceContent.IsMediaItemPresent(track.Id) &&
                            !_selectedSubsetOfMediaItems.ContainsKey(track.Id))
                        {
                            IFilePath path = AssignedPaths.GetAssignedPathForMediaItem(track) as IFilePath;
                            FileLocation file = new FileLocation(path);
                            _syncCommands.QueueCleanupCommand(new DeleteCommand(file, track.Id, _connectionManager));
                            // Deselected tracks are grouped by parent folder so the thumbnail step
                            // can regenerate those folders. Without a file path, no folder is
                            // recorded.
                            if (path != null)
                            {
                                IDictionary<IMediaRef, IFilePath> subset;
                                if (!_deselectedSubsetOfMediaItems.TryGetValue(path.Parent, out subset))
                                {
                                    subset = new Dictionary<IMediaRef, IFilePath>();
                                    _deselectedSubsetOfMediaItems[path.Parent] = subset;
                                }
                                _deselectedSubsetOfMediaItems[path.Parent][track.Id] = path;
                            }
                        }
                    }
                }
            }
        }

        public override ItemSyncStatus GetSyncStatus(IMediaItem item, IFilePath assignedPath,
            TransformRequired transformRequired, out string sourceSignature)
        {
            ItemSyncStatus syncStatus = ItemSyncStatus.NoChange;
            // The out signature is always computed from the source file, whatever status is
            // returned.
            sourceSignature = GetSourceSignature(item.Location.AsFilePath());

            ISyncedItem syncedItem;
            // New means the device has no synced record and no file at the assigned path.
            if (!_destinationProvider.Content.TryGetSyncedItem(item.Id, out syncedItem) && !assignedPath.Exists)
            {
                syncStatus = ItemSyncStatus.New;
            }
            else if (syncedItem != null)
            {
                string destinationSourceSignature = syncedItem.SourceSignature;
                // With a record, a changed source signature, or no plain or device-encrypted file
                // at the assigned path, forces an Update.
                if (AreSourceSignaturesDifferent(destinationSourceSignature, sourceSignature)
                    || (!assignedPath.Exists && !assignedPath.DeviceEncryptedFilePath().Exists))
                {
                    syncStatus = ItemSyncStatus.Update;
                }
                else if (HasNewAlbumArtBeenCached(item))
                {
                    syncStatus = ItemSyncStatus.AlbumArtChange;
                }
            }
            else if (AreSourceSignaturesDifferent(GetSourceSignature(assignedPath), sourceSignature))
            {
                syncStatus = ItemSyncStatus.Update;
            }
            return syncStatus;
        }

        protected override void QueueMediaProviderCommands()
        {
            foreach (var playlist in Selector.GetSelectedMediaItems<IMusicPlaylist>(false))
            {
                QueueM3UFileForPlaylist(playlist);
            }

            // No remove command queued for artists, albums, genres since they are not a real media drive artifact. Simply 
            // adding to transaction file should be enough for driving UI update (and nothing should be done on device at 
            // all for music sync even after the commit to save point).
            foreach (var artist in Selector.GetSelectedMediaItems<IMusicArtist>())
            {
                _transactionFile.Add(typeof(IMusicArtist), artist.Id, null, 0, 0, "");
            }
            foreach (var album in Selector.GetSelectedMediaItems<IMusicAlbum>())
            {
                _transactionFile.Add(typeof(IMusicAlbum), album.Id, null, 0, 0, "");
            }
            foreach (var genre in Selector.GetSelectedMediaItems<IMusicGenre>())
            {
                _transactionFile.Add(typeof(IMusicGenre), genre.Id, null, 0, 0, "");
            }
        }

        private void QueueM3UFileForPlaylist(IMusicPlaylist playlist)
        {
            var comparer = new TrackComparer();
            IList<IFilePath> paths = GetTrackPathsForPlaylist(playlist);
            // The rename-aware path is used so a renamed playlist writes to its current file. With
            // no path, neither a transaction entry nor a command is queued.
            IFilePath destPath = AssignedPaths.GetAssignedPathWithCheckForRenames(playlist) as IFilePath;
            if (destPath != null)
            {
                _transactionFile.Add(typeof(IMusicPlaylist), playlist.Id, destPath, 0, 0, "");
                // A playlist with no track paths gets its M3U file deleted instead of written.
                // This also happens when autofill kept none of its tracks.
                if (paths.Count > 0)
                {
                    IGallaViaInfo bbInfo = (_destinationProvider as DestinationProvider).Device;
                    IGallaViaDriveInfo driveInfo = (IGallaViaDriveInfo) DeviceContent.DriveInfo;
                    // M3U content is encrypted only when the drive has media encryption on and the
                    // device's JavaAppsVersion is at least 6.0.
                    bool encrypt = driveInfo.IsMediaEncryptionOn && bbInfo.JavaAppsVersion >= new VersionInfo("6.0");
                    var contentBuilder = M3UBuilder.GetM3UStream(paths, driveInfo.Internal,
                        new string[0], encrypt);
                    var from = new StreamLocation(contentBuilder, "m3u", destPath, comparer.MediaItemsAreIdentical);
                    var copy = new CopyCommand(from, new FileLocation(destPath),
                        playlist.Id, _connectionManager);

                    _syncCommands.QueuePreparationCommand(copy);
                    // The same copy is registered as a preparation command and as a cancel
                    // command.
                    _syncCommands.QueueCancelCommand(copy);
                }
                else
                {
                    var delete = new DeleteCommand(new FileLocation(destPath), playlist.Id, _connectionManager, false);
                    _syncCommands.QueueCleanupCommand(delete);
                }
            }
        }
        
        private IList<IFilePath> GetTrackPathsForPlaylist(IMusicPlaylist playlist)
        {
            IList<IFilePath> paths = new List<IFilePath>();

            // Assigned paths will be different for autofill so need the reference to IDestinationAssignedPaths to use GetAssignedPathForMediaItem
            IDestinationAssignedPaths destPaths = this.AssignedPaths;
            IContentCompatibility compatibility = this._destinationProvider.Compatibility;
            foreach (IMusicTrack track in playlist.Items)
            {
                // Under autofill, only tracks kept in _selectedSubsetOfMediaItems are listed.
                // Example: a 3-track playlist with 2 tracks kept yields a 2-entry M3U. Otherwise
                // every compatible track is listed.
                if (this.IsSubsetOfMediaSelectedForAutofill())
                {
                    if (_selectedSubsetOfMediaItems.ContainsKey(track.Id))
                    {
                        paths.Add(destPaths.GetAssignedPathForMediaItem(track) as IFilePath);
                    }
                }
                else if (compatibility.IsCompatible(track))
                {
                    paths.Add(destPaths.GetAssignedPathForMediaItem(track) as IFilePath);
                }
            }

            return paths;
        }

        private void QueueAlbumArtCommands()
        {
            IDestinationAssignedPaths destPaths = this.AssignedPaths;
            // Only tracks the queued sync set reports as needing additional metadata get their art
            // copied.
            foreach (IMusicTrack track in SyncSetOfQueuedItems.GetAdditionalMetaDataItems<IMusicTrack>())
            {
                var targetDest = destPaths.GetAssignedPathForMediaItem(track) as IFilePath;
                if (targetDest != null)
                {
                    var item = new AlbumArtFileItem(track.ArtFilePath, track.ArtSizeInBytes);
                    // Art goes to folder.jpg beside the track. If a device-encrypted folder.jpg
                    // already exists there, that file is targeted instead.
                    var path = targetDest.Parent.Combine<IFilePath>("folder.jpg");
                    if (path.DeviceEncryptedFilePath().Exists)
                    {
                        path = path.DeviceEncryptedFilePath();
                    }
                    // Art copies are queued as finish commands, after the track copies.
                    _syncCommands.QueueFinishCommand(new CopyCommand(item.SourcePath, new FileLocation(path, true),
                        null, _connectionManager, CopyEventArgs.CopyType.DataTransfer));
                }
            }
        }

        protected override void QueueBbThumbCommands()
        {
            DestinationProvider mediaDestProvider = this._destinationProvider as DestinationProvider;
            IGallaViaInfo deviceInfo = mediaDestProvider.Device;
            IDriveInfo drive = mediaDestProvider.Drive;
            // Thumbnails are skipped when the device lacks music thumbnail support or the media
            // root uses the PTP path type.
            if (!deviceInfo.Capability.IsBbThumbsSupportedForMusic ||
                drive.RootFolderPathForMedia.PathType == PathType.PTP)
            {
                return;
            }

            BbThumbsHelper bbThumbsHelper = new BbThumbsHelper(_deselectedSubsetOfMediaItems,
                _selectedSubsetOfMediaItems, this._destinationProvider,
                this._sourceProvider, this.SyncSetOfQueuedItems);

            IDictionary<IFolderPath, IDictionary<IMediaItem, IFilePath>> selectedItemsByFolder;
            IDictionary<IFolderPath, IDictionary<IMediaRef, IFilePath>> deselectedItemsByFolder;
            // Under autofill the reduced subsets are used. Otherwise the whole selection is
            // grouped by folder, and the helper works out the deselected tracks.
            if (this.IsSubsetOfMediaSelectedForAutofill())
            {
                selectedItemsByFolder = bbThumbsHelper.GetItemsByFolder(_selectedSubsetOfMediaItems.Values);
                deselectedItemsByFolder = _deselectedSubsetOfMediaItems;
            }
            else
            {
                selectedItemsByFolder =
                    bbThumbsHelper.GetItemsByFolder(
                        ConvertGeneric<IMusicTrack>.ToEnumerable<IMediaItem>(Selector.GetSelectedMediaItems<IMusicTrack>()));
                deselectedItemsByFolder = bbThumbsHelper.GetDeselectedMedia<IntegerTrackId>();
            }

            IntegerLibraryId libId = ((IReadOnlyLibrarySimple)Selector.Source.Library).Id;
            foreach (IFolderPath folder in bbThumbsHelper.GetDistinctBbThumbsFolders(selectedItemsByFolder,
                deselectedItemsByFolder))
            {
                IDictionary<IMediaItem, IFilePath> selectedItems;
                IDictionary<IMediaRef, IFilePath> deselectedItems;
                // A folder needs a thumbnail command when it has selected or deselected items.
                bool thumbRequired = selectedItemsByFolder.TryGetValue(folder, out selectedItems);
                // Missing sides become empty dictionaries so the command always receives both.
                selectedItems = selectedItems ?? new Dictionary<IMediaItem, IFilePath>();

                // TryGetValue comes before the || so the lookup always runs and deselectedItems is
                // always assigned; reversing the operands would skip it once thumbRequired is
                // true.
                thumbRequired = deselectedItemsByFolder.TryGetValue(folder, out deselectedItems) || thumbRequired;
                deselectedItems = deselectedItems ?? new Dictionary<IMediaRef, IFilePath>();

                if (thumbRequired)
                {
                    var command = new BbThumbGenerationCommandForMusic(
                        folder,
                        deviceInfo.CurrentDrive.RequiresBbThumbsTimeZoneOffset,
                        libId,
                        selectedItems,
                        deselectedItems,
                        _connectionManager,
                        CopyEventArgs.CopyType.DataTransfer);
                    _syncCommands.QueueFinishCommand(command);
                }
            }
        }
        #endregion

        #region Properties

        private DeviceMediaContent DeviceContent
        {
            // Null when the destination content is not DeviceMediaContent.
            get { return _destinationProvider.Content as DeviceMediaContent; }
        }

        #endregion
    }
}
