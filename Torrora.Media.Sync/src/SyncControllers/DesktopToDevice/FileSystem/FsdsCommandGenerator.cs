namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem
{
    using System.Collections.Generic;
    using Torrora.Common.Filesystem;
    using Torrora.Common.Filesystem.StreamBuilders;
    using Torrora.Common.Utilities;
    using CalneVio.Services.Device;
    using Torrora.Media.Common;
    using Torrora.Media.CommandRunner;
    using Torrora.Media.DataAccess.Accessors;
    using Torrora.Media.Device;
    using Torrora.Media.Format;
    using Torrora.Media.Images.Utilities;
    using Torrora.Media.Sync.SyncProviders;
    using Torrora.Media.Sync.SyncProviders.Desktop.Source;
    using Torrora.Media.Sync.SyncSets;
    using Torrora.Media.Transport;
    using Torrora.Media.Transport.Commands;

    /// <summary>
    /// Defines the command generator for file system data store.
    /// </summary>
    internal class FsdsCommandGenerator : CommandGenerator
    {
        private readonly IMediaItemComparer _fileItemComparer;
        private readonly IFsdsCommandGeneratorHelper _helper;
        private readonly bool _isDesktopSource;
        private readonly IFolderPath _destinationRootFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="FsdsCommandGenerator"/> class.
        /// </summary>
        public FsdsCommandGenerator(
            ISyncSourceProvider sourceProvider,
            ISyncDestinationProvider destinationProvider,
            MediaSource mediaSource,
            IFileChecksum fileChecksum,
            IMediaItemComparer fileItemComparer,
            IFsdsCommandGeneratorHelper helper,
            SyncCommands syncCommands,
            ProgressDataEventManager progressDataEventManager)
            : base(sourceProvider, destinationProvider, fileChecksum, syncCommands, progressDataEventManager)
        {
            // Any other media source throws InvalidOperationException before any field of this
            // class is set.
            Validate.AssertIsTrue<System.InvalidOperationException>(
                mediaSource == MediaSource.Pictures ||
                mediaSource == MediaSource.Videos ||
                mediaSource == MediaSource.PicturesDesktopOnly ||
                mediaSource == MediaSource.VideosDesktopOnly);

            _fileItemComparer = fileItemComparer;
            _helper = helper;

            // Only desktop sources delete deselected items and clean up folders; the DesktopOnly
            // variants skip both.
            _isDesktopSource =
                mediaSource == MediaSource.Pictures ||
                mediaSource == MediaSource.Videos;

            // Only Pictures and Videos get a root folder. For the DesktopOnly variants it stays
            // null, which is harmless because folder cleanup runs only for desktop sources.
            if (mediaSource == MediaSource.Pictures)
            {
                _destinationRootFolder = _destinationProvider.Drive.MediaPaths.PictureFolderPath;
            }
            else if (mediaSource == MediaSource.Videos)
            {
                _destinationRootFolder = _destinationProvider.Drive.MediaPaths.VideoFolderPath;
            }
        }

        /// <summary>
        /// Generates commands for a sync operation.
        /// </summary>
        /// <param name="info">Parameters for the sync operation.</param>
        /// <param name="result">Conclusion state of the operation.</param>
        /// <param name="selectionFits">Whether or not the selection fits onto device.</param>
        /// <param name="memInfo">Information about the destination devices memory</param>
        /// <param name="syncSet">A collection of items that we will add to as we build commands.</param>
        internal override void GenerateCommands(
            SyncInfo info,
            SyncResult result,
            bool selectionFits,
            IMemoryInformation memInfo,
            ISyncSet syncSet)
        {
            // get the syncSet to add items to while we queue commands
            _syncSetOfQueuedItems = syncSet;
            // The order matters: folder and list entries go into the transaction file before file
            // items, deletions are queued after copies, and the transaction file command is queued
            // last.
            QueueImportFolderCommands();
            QueueMediaProviderCommands();
            QueueLibraryFolderCommands();
            QueueOrphanedMediaItemCommands();
            // Thumbnail commands are queued after this step, because the thumbnail helper reads
            // the set of queued items that this step changes.
            this.QueueMediaItemCommands<IFsdsFileItem>(result, _fileItemComparer, _helper.FileTransformer);

            // Drives that require a thumbnail database get database commands only when the
            // registry setting allows it; otherwise they get no thumbnail commands at all.
            if (_destinationProvider.Device.CurrentDrive.RequiresBbThumbsDriveDb)
            {
                if (Torrora.Application.Utilities.RegistryManagerMediaSync.GetUseBbThumbsDbFor50Devices())
                {
                    QueueBbThumbDbCommands();
                }
            }
            else
            {
                QueueBbThumbCommands();
            }

            this.QueueCleanupCommands<IFsdsFileItem>();
            QueueTransactionFileCommand();
        }

        /// <summary>
        /// Builds the updated signature of a media item and determines its sync status.
        /// </summary>
        /// <param name="item">Media item for a signature to be made for.</param>
        /// <returns>The sync status of the item.</returns>
        public override ItemSyncStatus GetSyncStatus(IMediaItem item, IFilePath assignedPath, TransformRequired transformRequired, out string sourceSignature)
        {
            ItemSyncStatus status = ItemSyncStatus.NoChange;

            // The signature is computed for every item, new ones included, so it can be written to
            // the transaction file.
            sourceSignature = GetSourceSignature(item.Location.AsFilePath());

            ISyncedItem syncInfo;
            if (IsItemNew(item, assignedPath, transformRequired, out syncInfo))
            {
                status = ItemSyncStatus.New;
            }
            else if (AreSourceSignaturesDifferent(syncInfo.SourceSignature, sourceSignature))
            {
                status = ItemSyncStatus.Update;
            }

            return status;
        }

        protected bool IsItemNew(IMediaItem item, IFilePath assignedPath, TransformRequired transformRequired, out ISyncedItem syncInfo)
        {
            // An item is new if it has no synced record, if its assigned file is missing, or if
            // the stored copy has a different quality from the one the transform would now
            // produce.
            return !_destinationProvider.Content.TryGetSyncedItem(item.Id, out syncInfo) || !((IFullPath)assignedPath).Exists || !_helper.IsSameQualityOnDestination(syncInfo, transformRequired);
        }

        /// <summary>
        /// General routine to queue cleanup (delete) commands 
        /// </summary>
        /// <remarks>Default is to queue deletion of 
        /// items that are no longer synced, and deletion of items
        /// that are no longer selected.</remarks>
        protected virtual void QueueCleanupCommands<T>()
            where T : class, IMediaItem
        {
            // "selected" providers are either to be synced or deleted, so we only 
            // deleting those that are no longer selected.
            QueueDeletionForUnselectedMediaProviders();

            if (_isDesktopSource)
            {
                // "selected" media items are either selected to sync or slected to delete, 
                // we only want to delete those that are no longer selected.
                QueueDeletionForUnselectedMedia();
                QueueFolderCleanupCommands();
            }
        }

        /// <summary>
        /// Queue tasks which takes care of import folders one step before queuing media provider commands 
        /// </summary>
        protected virtual void QueueImportFolderCommands()
        {
            foreach (var assignedFolderPath in _destinationProvider.AssignedPaths.GetRootFolderPaths(true))
            {
                // Root folders are recorded with zero sizes and an empty signature, because they
                // are tracked only as containers.
                _transactionFile.Add(
                        typeof(IntegerImportFolderId),
                        IntegerImportFolderId.GetImportFolderIdFromFolder(assignedFolderPath),
                        assignedFolderPath,
                        0,
                        0,
                        string.Empty);
            }
        }

        /// <summary>
        /// Checks to see if the amount of data we will be syncing goes over a device's max capacity.
        /// </summary>
        /// <param name="selectionFits">Whether or not the selection fits onto device.</param>
        /// <param name="memInfo">Information about the destination devices memory</param>
        /// <param name="syncResult">A SyncResult object, allows us to set the IsOverflowing value.</param>
        protected override void ShrinkMediaSelectionIfOverflow(bool selectionFits, IMemoryInformation memInfo, SyncResult syncResult)
        {
            // media selections have already been done, this is for specific item autofill
            // which is not done in fsds sync
        }

        /// <summary>
        /// Adds the lists selected for syncing to the transaction file.
        /// </summary>
        protected override void QueueMediaProviderCommands()
        {
            // Record all FsdsList containers selected for syncing.
            foreach (IFsdsList container in Selector.GetSelectedMediaItems<IFsdsList>())
            {
                IFullPath pathOnDestination = this.GetAssignedPathForSelectedFolderOrList(container);
                if (pathOnDestination != null)
                {
                    _transactionFile.Add(
                        typeof(IntegerFsdsListId),
                        container.Id,
                        pathOnDestination,
                        0,
                        0,
                        string.Empty);
                }
            }
        }

        /// <summary>
        /// Queue library folder commands in one batch step because of import level dependencies (Picture/WPL).
        /// </summary>
        public virtual void QueueLibraryFolderCommands()
        {
            var orphanedContainers = Selector.GetOrphanedMedia<IntegerLibraryFolderId>();
            foreach (ILibraryFolder container in Selector.GetSelectedMediaItems<ILibraryFolder>())
            {
                IFullPath assignedPath = this.GetAssignedPathForSelectedFolderOrList(container);
                if (assignedPath != null)
                {
                    _transactionFile.Add(
                        typeof(IntegerLibraryFolderId),
                        container.Id,
                        container.ParentListId,
                        assignedPath,
                        0,
                        0,
                        string.Empty);

                    // A folder that is selected again is taken off the orphan list, so it is
                    // recorded only once, with its current path.
                    if (orphanedContainers.ContainsKey(container.Id))
                    {
                        orphanedContainers.Remove(container.Id);
                    }
                }
            }

            // Orphaned folders that are still left are recorded with their old destination path,
            // so they stay tracked in the transaction file.
            foreach (OrphanedFsdsItemData result in orphanedContainers.Values)
            {
                _transactionFile.Add(
                    typeof(IntegerLibraryFolderId),
                    result.Id,
                    result.ListId,
                    result.PathOnDestination,
                    0,
                    0,
                    string.Empty);
            }
        }
 
        protected virtual IFullPath GetAssignedPathForSelectedFolderOrList(IMediaItem item)
        {
            return AssignedPaths.GetAssignedPathForMediaItem(item);
        }

        /// <summary>
        /// Retrieves orphaned items from the source and adds them to the transaction file.
        /// </summary>
        public virtual void QueueOrphanedMediaItemCommands()
        {
            var orphanedFiles = Selector.GetOrphanedMedia<IntegerFsdsFileItemId>();

            // Add transaction file details for orphaned files
            foreach (System.Collections.Generic.KeyValuePair<IMediaRef, OrphanedFsdsItemData> result in orphanedFiles)
            {
                // Orphaned files keep the sizes and signature stored from their last sync, because
                // no new copy is made for them.
                _transactionFile.Add(
                    typeof(IntegerFsdsFileItemId),
                    result.Key,
                    result.Value.ListId,
                    result.Value.PathOnDestination,
                    result.Value.FileSizeInBytes,
                    result.Value.FileCompressedSize,
                    result.Value.FileSourceSignature);
            }
        }

        /// <summary>
        /// Queues deletion commands for file items that are no longer selected.
        /// </summary>
        protected override void QueueDeletionForUnselectedMedia()
        {
            IDictionary<IntegerFsdsFileItemId, IFilePath> deselectedFileItems = GetDeselectedFileItems();
            foreach (var deselectedItemKvp in deselectedFileItems)
            {
                _syncCommands.QueueCleanupCommand(
                    new DeleteCommand(
                        new FileLocation(deselectedItemKvp.Value),
                        deselectedItemKvp.Key,
                        _connectionManager));
            }
        }

        private IDictionary<IntegerFsdsFileItemId, IFilePath> GetDeselectedFileItems()
        {
            var result = new Dictionary<IntegerFsdsFileItemId, IFilePath>();
            IDestinationContent destinationContent = _destinationProvider.Content;

            foreach (IntegerMediaId unselectedItem in Selector.GetUnSelectedMediaIds())
            {
                // Only file item ids are deleted here; unselected lists and folders are handled by
                // the provider and folder cleanup.
                if (unselectedItem is IntegerFsdsFileItemId)
                {
                    var filePath = destinationContent.GetExistingPathForMedia(unselectedItem) as IFilePath;
                    if (filePath != null)
                    {
                        result.Add(unselectedItem as IntegerFsdsFileItemId, filePath);
                    }
                }
            }

            return result;
        }

        protected override MediaItemStatus GetTransferStatus(IMediaItem item, ICapability capability)
        {
            var fsdsItem = (IFsdsFileItem)item;

            // No change below on orphanedFile, because item still exists on destination, and it still shows up in the All Songs view of the mediaplayer
            if (fsdsItem.LastKnownStatus == MediaItemStatus.UpdatedOrphan)
            {
                return MediaItemStatus.UpdatedOrphan;
            }

            if (capability != null)
            {
                capability.UpdateMediaItemStatus(fsdsItem);
            }

            if (!_helper.ItemIsTransferrable(fsdsItem))
            {
                return fsdsItem.LastKnownStatus;
            }

            return MediaItemStatus.UploadPending;
        }

        /// <summary>
        /// Determines if a file requires transform.
        /// </summary>
        /// <param name="item">Checks to see if the media item required to be transformed.</param>
        /// <param name="fileTransformer">File transformer to use on files we are about to copy.</param>
        /// <returns>bool indicating whether or not the media item required to be transformed.</returns>
        protected override TransformRequired ItemRequiresTransform(IMediaItem item, IFileTransformer fileTransformer)
        {
            IFsdsFileItem fileItem = (IFsdsFileItem)item;
            // The transformer argument is ignored here; the transform broker alone decides, based
            // on the item id and its file path.
            return _helper.TransformBroker.IsTransformRequired(item.Id, fileItem.FilePath, false);
        }

        /// <summary>
        /// Adds an item to all of the neccesary files used by sync to trace the progress of the operation.
        /// </summary>
        /// <param name="fileTransformer">The file transformer to use on the file we are about to copy.</param>
        /// <param name="item">Media item being handled.</param>
        /// <param name="filePath">Location of the item on the source.</param>
        /// <param name="assignedPath">Assigned device destination path for the item.</param>
        /// <param name="sourceSignature">Calculated signature of the file on the source.</param>
        protected override void AddItemToTransactionFile<T>(
            IFileTransformer fileTransformer,
            IMediaItem item,
            IFilePath filePath,
            IFilePath assignedPath,
            string sourceSignature)
        {
            long estimatedImageSize = 0;

            // Estimate the scaled file size.
            if (fileTransformer != null)
            {
                var imageInfo = new ImageInfo();
                estimatedImageSize = imageInfo.EstimateScaledImageSize(
                    filePath,
                    _destinationProvider.Compatibility.Capability.PrimaryScreenDimensions.Width,
                    _destinationProvider.Compatibility.Capability.PrimaryScreenDimensions.Height);
            }

            var fsdsItem = (IFsdsFileItem)item;
            long fileSizeInBytes;
            item.Location.TryGetFileSizeInBytes(FileInfoRefreshPolicy.RefreshCache, out fileSizeInBytes);

            _transactionFile.Add(
                typeof(T),
                item.Id,
                fsdsItem.Owner.Id,
                assignedPath,
                fileSizeInBytes,
                estimatedImageSize,
                sourceSignature);
        }

        protected override void QueueFolderCleanupCommands()
        {
            var doNotDeleteList = new List<string>();

            // On flash media, BBThumbs.dat in the root folder survives the recursive cleanup.
            if (_destinationProvider.Device.DeviceClass == DeviceClassType.FlashMedia)
            {
                doNotDeleteList.Add("BBThumbs.dat");
            }

            var cleanupCommand = new CleanupCommand(
                new FolderLocation(_destinationRootFolder),
                doNotDeleteList,  /* do not delete */
                true,             /* recursive */
                _connectionManager);

            _syncCommands.QueueCleanupCommand(cleanupCommand);

            // Add the cleanup command to the finish commands as well.
            this._syncCommands.QueueFinishCommand(cleanupCommand);
        }

        protected override void QueueBbThumbCommands()
        {
            var helper = new BbThumbsHelper(
                _deselectedSubsetOfMediaItems,
                _selectedSubsetOfMediaItems,
                _destinationProvider,
                _sourceProvider,
                this.SyncSetOfQueuedItems);

            _helper.QueueBbThumbCommands(helper, _syncCommands, _connectionManager);
        }

        protected virtual void QueueBbThumbDbCommands()
        {
            var helper = new BbThumbsHelper(
                _deselectedSubsetOfMediaItems,
                _selectedSubsetOfMediaItems,
                _destinationProvider,
                _sourceProvider,
                this.SyncSetOfQueuedItems);

            // The thumbnail database helper also receives the deselected file items, built fresh
            // from the selector at this call.
            _helper.QueueBbThumbDbCommands(helper, GetDeselectedFileItems(), _syncCommands, _connectionManager);
        }

        /// <summary>
        /// Release resources used by this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The helper passed to the constructor is disposed here, so this generator owns it
                // and the caller must not use it afterwards.
                _helper.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
