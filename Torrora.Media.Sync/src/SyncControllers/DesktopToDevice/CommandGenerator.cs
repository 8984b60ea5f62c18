namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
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
    using Torrora.Media.Music;
    using Torrora.Media.Sync.SyncProviders;
    using Torrora.Media.Sync.SyncSets;
    using Torrora.Media.Transport;
    using Torrora.Media.Transport.Commands;

    /// <summary>
    /// Defines abstract base class for a command generator used when syncing from the desktop.
    /// </summary>
    internal abstract class CommandGenerator : DisposableBase, ISyncStatus, ISyncEventClient
    {
        protected readonly ISyncDestinationProvider _destinationProvider;
        protected readonly ISyncSourceProvider _sourceProvider;

        /// <summary>
        /// Reference to sync commands
        /// </summary>
        protected readonly SyncCommands _syncCommands;

        /// <summary>
        /// Checksum implementation
        /// </summary>
        protected IFileChecksum _fileChecksum;

        /// <summary>
        /// Amount of space on device to reserve.
        /// </summary>
        protected readonly long _reservedSpace;

        /// <summary>
        /// Dictionary containing items that are to be copied to device, null if not doing a partial autofill
        /// </summary>
        protected Dictionary<IMediaRef, IMediaItem> _selectedSubsetOfMediaItems;

        /// <summary>
        /// Dictionary containing items that are to be deleted from device, null if not doing a partial autofill
        /// </summary>
        protected IDictionary<IFolderPath, IDictionary<IMediaRef, IFilePath>> _deselectedSubsetOfMediaItems;

        /// <summary>
        /// A set of items queued to be either added or updated
        /// </summary>
        protected ISyncSet _syncSetOfQueuedItems;

        /// <summary>
        /// Stores the transaction data for the sync.
        /// </summary>
        protected ISyncTransactionDataAccess _transactionFile;

        /// <summary>
        /// Used to transfer files between desktop and device.
        /// </summary>
        protected DataTransportConnectionManager _connectionManager;

        /// <summary>
        /// Provider registry to fire events.
        /// </summary>
        protected SyncEventManager _syncEventManager;

        /// <summary>
        /// Provider for progress data events.
        /// </summary>
        protected ProgressDataEventManager _progressDataEventManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandGenerator"/> class.
        /// </summary>
        internal CommandGenerator(
            ISyncSourceProvider sourceProvider,
            ISyncDestinationProvider destinationProvider,
            IFileChecksum fileChecksum,
            SyncCommands syncCommands,
            ProgressDataEventManager progressDataEventManager)
        {
            // A null sourceProvider, destinationProvider or fileChecksum is rejected here, but
            // syncCommands and progressDataEventManager are not checked; a null progress manager
            // fails at the event subscription below instead.
            Validate.ParamNotNull(sourceProvider, "sourceProvider");
            Validate.ParamNotNull(destinationProvider, "destinationProvider");
            Validate.ParamNotNull(fileChecksum, "fileChecksum");

            _sourceProvider = sourceProvider;
            _destinationProvider = destinationProvider;
            // The reserved space is read once at construction, and every copy command built by
            // this generator passes on that same value.
            _reservedSpace = _destinationProvider.Drive.ReservedSpace;
            _fileChecksum = fileChecksum;

            _syncCommands = syncCommands;

            _progressDataEventManager = progressDataEventManager;
            _connectionManager = new DataTransportConnectionManager();
            // Copy progress from the transport is routed straight to the progress manager, so
            // progress events come from the moment the generator is built.
            _connectionManager.CommandHelper.CopyProgress += progressDataEventManager.CopyStatusUpdate;

            // An instance is built here only when no syncCommands argument was given; the instance
            // in use is the one commands are queued on and the one disposed in Dispose.
            _syncCommands = syncCommands ?? new SyncCommands(progressDataEventManager);

            _transactionFile = _destinationProvider.Content.TransactionData;
            // The transaction file is emptied at construction, so every entry it holds afterwards
            // comes from this generator's own queuing calls.
            _transactionFile.Clear();
        }

        /// <summary>
        /// Gets the ProgressDataEventManager that will be used to track progress
        /// </summary>
        public ProgressDataEventManager ProgressDataEventManager
        {
            get { return _progressDataEventManager; }
        }

        /// <summary>
        /// Shortcut to the reference to the source content for the sync. This cannot be changed.
        /// </summary>
        protected IMediaSelector Selector
        {
            get { return _sourceProvider.Selector; }
        }

        /// <summary>
        /// Thread safe accessor to sync commands.
        /// </summary>
        internal SyncCommands Commands
        {
            get { return _syncCommands; }
        }

        /// <summary>
        /// Determines the sync status of a media item.
        /// </summary>
        /// <param name="item">Media item to check.</param>
        /// <param name="assignedPath">Assigned device destination path for the item.</param>
        /// <param name="transformRequired">Whether the item is transformed when copied.</param>
        /// <param name="sourceSignature">Calculated signature of the file on the source.</param>
        /// <returns>The sync status of the item.</returns>
        public abstract ItemSyncStatus GetSyncStatus(IMediaItem item, IFilePath assignedPath, TransformRequired transformRequired, out string sourceSignature);

        /// <summary>
        /// Generates commands for a sync operation.
        /// </summary>
        /// <param name="info">Parameters for the sync operation.</param>
        /// <param name="result">Conclusion state of the operation.</param>
        /// <param name="selectionFits">Whether or not the selection fits onto device.</param>
        /// <param name="memInfo">Information about the destination devices memory</param>
        /// <param name="syncSet">A collection of items that we will add to as we build commands.</param>
        internal abstract void GenerateCommands(
            SyncInfo info,
            SyncResult result,
            bool selectionFits,
            IMemoryInformation memInfo,
            ISyncSet syncSet);

        /// <summary>
        /// Queues commands which clean up folders on the destination.
        /// </summary>
        protected abstract void QueueFolderCleanupCommands();

        /// <summary>
        /// Reduces the media selection if the sync does not fit onto the device.
        /// </summary>
        protected abstract void ShrinkMediaSelectionIfOverflow(bool selectionFits, IMemoryInformation memInfo, SyncResult syncResult);

        /// <summary>
        /// Queues commands for the selected media providers.
        /// </summary>
        protected abstract void QueueMediaProviderCommands();

        /// <summary>
        /// Queues commands for the thumbnail data on the device.
        /// </summary>
        protected abstract void QueueBbThumbCommands();

        /// <summary>
        /// Gets a value which determines how much copying should occur during the sync.
        /// </summary>
        protected virtual DataTransport.CopyCommandPolicy GetCopyPolicy()
        {
            return DataTransport.CopyCommandPolicy.CopyWithAccompanyingArt;
        }

        /// <summary>
        /// Accessor to sync transaction data.
        /// </summary>
        internal ISyncTransactionDataAccess TransactionDataAccess
        {
            get { return _transactionFile; }
        }

        /// <summary>
        /// Shortcut to destination content.
        /// </summary>
        protected IDestinationAssignedPaths AssignedPaths
        {
            get { return _destinationProvider.AssignedPaths; }
        }

        /// <summary>
        /// Shortcut to destination content.
        /// </summary>
        protected ICapability Capability
        {
            get
            {
                // A destination with no compatibility data yields a null capability;
                // QueueMediaItemCommands skips UpdateMediaItemStatus when it is null.
                IContentCompatibility compatibility = _destinationProvider.Compatibility;
                return compatibility == null ? null : compatibility.Capability;
            }
        }

        /// <summary>
        ///  Queue deletion of deselected media providers
        /// </summary>
        protected void QueueDeletionForUnselectedMediaProviders()
        {
            // Only orphaned paths that are files get a delete command; folder paths are skipped
            // and are left to the folder cleanup commands.
            foreach (KeyValuePair<IMediaRef, IFullPath> assignedKvp in AssignedPaths.GetOrphanedPathsOnDevice())
            {
                var path = assignedKvp.Value as IFilePath;
                if (path != null)
                {
                    _syncCommands.QueueCleanupCommand(
                        new DeleteCommand(new FileLocation(path), assignedKvp.Key, _connectionManager));
                }
            }
        }

        /// <summary>
        /// Queues deletion commands for media items that are no longer selected.
        /// </summary>
        /// <remarks>Appropriate for AV half sync.  Media subclasses should override this method
        /// with an appropriate deletion strategy.</remarks>
        protected virtual void QueueDeletionForUnselectedMedia()
        {
            // Each unselected id must be an IntegerMediaId, because the foreach casts it and
            // throws InvalidCastException on any other kind of IMediaRef.
            foreach (IntegerMediaId mediaItemId in Selector.GetUnSelectedMediaIds())
            {
                QueueDeletionForExistingItem(mediaItemId);
            }
        }

        /// <summary>
        /// Tries to get the existing path for the indicated media, and either queues a deletion command 
        /// for the path if it has one, or does nothing if it doesn't. 
        /// </summary>
        private void QueueDeletionForExistingItem(IMediaRef mediaItemId)
        {
            // A media item with no existing path on the device, or whose path is not a file, is
            // skipped, so nothing is deleted for it.
            var filePath = _destinationProvider.Content.GetExistingPathForMedia(mediaItemId) as IFilePath;
            if (filePath != null)
            {
                _syncCommands.QueueCleanupCommand(new DeleteCommand(new FileLocation(filePath), mediaItemId, _connectionManager));
            }
        }

        /// <summary>
        /// Common routine which queues file item commands either new or existing file commands.
        /// </summary>
        /// <typeparam name="T">Specific item type.</typeparam>
        /// <param name="result">Sync result object.</param>
        /// <param name="comparer">Object which compares media items.</param>
        /// <param name="fileTransformer">File transformer to use on files we are about to copy.</param>
        protected virtual void QueueMediaItemCommands<T>(
            SyncResult result,
            IMediaItemComparer comparer,
            IFileTransformer fileTransformer = null)
            where T : class, IMediaItem
        {
            IDestinationAssignedPaths assignedPaths = AssignedPaths;

            // select subset of media items for partial autofill
            if (_selectedSubsetOfMediaItems != null)
            {
                // The keys are enumerated as IntegerMediaId, so any other key type in the
                // dictionary throws InvalidCastException.
                foreach (IntegerMediaId target in _selectedSubsetOfMediaItems.Keys)
                {
                    IMediaItem item = _selectedSubsetOfMediaItems[target];

                    IFilePath assignedPath = GetAssignedPath(assignedPaths, item);
                    // An item with no file path assigned on the destination gets no command and no
                    // transaction entry.
                    if (assignedPath != null)
                    {
                        QueueExistingOrNewItem<T>(fileTransformer, item, assignedPath);
                    }
                }
            }
            else
            {
                var unTransferredFiles = new List<UnTransferredFile>();
                var mediaItemStatusUpdater = new MediaItemStatusUpdater();
                foreach (T itemAsT in GetSelectedMediaItems<T>())
                {
                    IMediaItem item = itemAsT;

                    IFilePath assignedPath = GetAssignedPath(assignedPaths, item);
                    ICapability capability = Capability;
                    IFilePath filePath = item.Location.AsFilePath();

                    // Get the transfer status 
                    mediaItemStatusUpdater.UpdateExistenceStatus(item, ExistsStatusUpdateType.AllAndIDontMindWaiting);
                    if (capability != null)
                    {
                        capability.UpdateMediaItemStatus(item);
                    }

                    MediaItemStatus lastKnownStatus = GetTransferStatus(item, capability);

                    // Skip the file if its last known status is not upload pending.
                    // Add a reason the file was not transferred to the results.
                    if (lastKnownStatus != MediaItemStatus.UploadPending)
                    {
                        unTransferredFiles.Add(new UnTransferredFile(item.Name, filePath, lastKnownStatus));
                        // Untransferable items are still listed in the result. If the device
                        // already holds a synced copy, that copy is also written into the
                        // transaction file.
                        FilterOrphanedUnavailableFiles<T>(item, assignedPath);
                    }
                    else
                    {
                        QueueExistingOrNewItem<T>(fileTransformer, item, assignedPath);
                    }
                }

                // The list is assigned even when it is empty, so the result never keeps an earlier
                // list after a full sync.
                result.UnTransferredFiles = unTransferredFiles;
            }
        }

        /// <summary>
        /// Retreives items from the selector and casts them to the type T.
        /// </summary>
        /// <typeparam name="T">Type of item to retreive.</typeparam>
        /// <returns>A collection of known items.</returns>
        protected virtual IEnumerable<T> GetSelectedMediaItems<T>() where T : class, IMediaItem
        {
            return Selector.GetSelectedMediaItems<T>();
        }

        /// <summary>
        /// Determines the last known status of a media item.
        /// </summary>
        /// <param name="item">Media item to lookup.</param>
        /// <param name="capability">Target device capability.</param>
        /// <returns>Status of the item.</returns>
        protected virtual MediaItemStatus GetTransferStatus(IMediaItem item, ICapability capability)
        {
            return item.GetLastKnownStatus();
        }

        /// <summary>
        /// This is a scenario where a full AV device becomes sync'ed with a half AV mode.  In 
        /// this scenario the item is removable, but we need to ensure that the device doesn't 
        /// contain an orphaned file.
        /// </summary>
        private void FilterOrphanedUnavailableFiles<T>(IMediaItem item, IFilePath assignedPath)
        {
            // Queue a delete command should we encounter an untransferrable media item
            // that is also on the destination.  Do not remove this unless
            // you understand the device to desktop sync some more.
            ISyncedItem syncInfo;
            // The cast to IFullPath assumes that every assigned file path also implements it; the
            // short-circuit keeps a null path from reaching the cast.
            if (assignedPath != null &&
                ((IFullPath)assignedPath).Exists &&
                _destinationProvider.Content.TryGetSyncedItem(item.Id, out syncInfo))
            {
                // Put the path back in the throwaway transaction file so it will be removed.
                AddItemBackToTransactionFile<T>(assignedPath, item, syncInfo);
            }
        }

        /// <summary>
        /// Adds an item back to the transaction file.
        /// </summary>
        /// <typeparam name="T">Type of item to add.</typeparam>
        /// <param name="assignedPath">Assigned device destination path for the item.</param>
        /// <param name="item">Media item being handled.</param>
        /// <param name="syncInfo">Destination provider sync info for the item.</param>
        protected void AddItemBackToTransactionFile<T>(IFilePath assignedPath, IMediaItem item, ISyncedItem syncInfo)
        {
            this._transactionFile.Add(
                typeof(T),
                item.Id,
                assignedPath,
                syncInfo.FileSize,
                syncInfo.CompressedSize,
                syncInfo.SourceSignature);
        }

        /// <summary>
        /// Retreives the path on the destination to assign to the media item.
        /// </summary>
        /// <param name="assignedPaths">Object that holds the assigned paths.</param>
        /// <param name="item">Media item to lookup.</param>
        /// <returns>The assigned path for the item.</returns>
        protected virtual IFilePath GetAssignedPath(IDestinationAssignedPaths assignedPaths, IMediaItem item)
        {
            return assignedPaths.GetAssignedPathForMediaItem(item) as IFilePath;
        }

        /// <summary>
        /// Adds an item to all of the neccesary files used by sync to trace the progress of the operation.
        /// </summary>
        /// <param name="fileTransformer">The file transformer to use on the file we are about to copy.</param>
        /// <param name="item">Media item being handled.</param>
        /// <param name="filePath">Location of the item on the source.</param>
        /// <param name="assignedPath">Assigned device destination path for the item.</param>
        /// <param name="sourceSignature">Calculated signature of the file on the source.</param>
        protected virtual void AddItemToTransactionFile<T>(
            IFileTransformer fileTransformer,
            IMediaItem item,
            IFilePath filePath,
            IFilePath assignedPath,
            string sourceSignature)
        {
            // Compressed size is always recorded as zero here; only overrides that scale images
            // record an estimate.
            const long compressedSize = 0;
            long fileSizeInBytes;

            // Determine the prescaled file size.
            item.Location.TryGetFileSizeInBytes(FileInfoRefreshPolicy.RefreshCache, out fileSizeInBytes);

            _transactionFile.Add(
                typeof(T),
                item.Id,
                assignedPath,
                fileSizeInBytes,
                compressedSize,
                sourceSignature);
        }

        /// <summary>
        /// Queues a new or existing file item accordingly.
        /// </summary>
        /// <typeparam name="T">Type of file item to handle.</typeparam>
        /// <param name="fileTransformer">The file transformer to use on the file we are about to copy.</param>
        /// <param name="item">Item to check for existance on destination.</param>
        /// <param name="assignedPath">Destination path provider.</param>
        private void QueueExistingOrNewItem<T>(
            IFileTransformer fileTransformer,
            IMediaItem item,
            IFilePath assignedPath)
        {
            IFilePath filePath = item.Location.AsFilePath();
            TransformRequired transformRequired = ItemRequiresTransform(item, fileTransformer);

            string sourceSignature;
            // The status is computed before the transformer is nulled, so GetSyncStatus sees the
            // real transform requirement.
            ItemSyncStatus syncStatus = GetSyncStatus(item, assignedPath, transformRequired, out sourceSignature);

            // Ensure we do not try to transform a file that does not require any transform.
            if (transformRequired != TransformRequired.HighFidelityImageToScreenSizedImage)
            {
                fileTransformer = null;
            }

            switch (syncStatus)
            {
                case ItemSyncStatus.New:
                    QueueNewFileCommand(item, fileTransformer, assignedPath, filePath);

                    break;
                case ItemSyncStatus.Update:
                    QueueExistingFileCommand(item, fileTransformer, assignedPath, filePath);

                    break;
                case ItemSyncStatus.NoChange:
                    // Items are added back to the destination sync content during QueueFileCommand, but we 
                    // need to avoid deleting them.
                    _syncSetOfQueuedItems.RemoveItem(item);

                    break;
                case ItemSyncStatus.NoChangeDelete:
                    _syncSetOfQueuedItems.RemoveItem(item);
                    // NoChangeDelete removes the item from the set of queued items and queues the
                    // post-sync delete hook, which does nothing in this class.
                    QueueDeleteAfterSyncCommand(item, assignedPath);
                    break;
            }

            // Every item that reaches this method is written to the transaction file, whatever its
            // status, including unchanged ones. An unchanged item still needs an entry so it stays
            // tracked.
            AddItemToTransactionFile<T>(fileTransformer, item, filePath, assignedPath, sourceSignature);
        }

        /// <summary>
        /// Queues a command that should happen after the file is copied to device.
        /// </summary>
        /// <param name="item">Item to delete</param>
        /// <param name="assignedPath">Destination file location</param>
        protected virtual void QueueDeleteAfterSyncCommand(IMediaItem item, IFilePath assignedPath)
        {
        }

        /// <summary>
        /// Queues a command based on an existing file.
        /// </summary>
        protected virtual void QueueExistingFileCommand(IMediaItem item, IFileTransformer fileTransformer, IFilePath assignedPath, IFilePath sourceFilePath)
        {
            _syncCommands.QueueExistingFileCommand(GetCopyCommand(item.Id, assignedPath, sourceFilePath, fileTransformer));
        }

        /// <summary>
        /// Queues a new file command 
        /// </summary>
        protected virtual void QueueNewFileCommand(IMediaItem item, IFileTransformer fileTransformer, IFilePath assignedPath, IFilePath sourceFilePath)
        {
            _syncCommands.QueueNewFileCommand(GetCopyCommand(item.Id, assignedPath, sourceFilePath, fileTransformer));
        }

        /// <summary>
        /// Gets a correct copy command for the file.
        /// </summary>
        private CopyCommand GetCopyCommand(IMediaRef itemId, IFilePath assignedPath, IFilePath sourceFilePath, IFileTransformer fileTransformer)
        {
            return new CopyCommand(
                    new StreamLocation(sourceFilePath, null, fileTransformer),
                    new FileLocation(assignedPath),
                    itemId,
                    _connectionManager,
                    _reservedSpace,
                    GetCopyPolicy());
        }

        /// <summary>
        /// Evaluates whether or not the file will be copied to device as a transformed file, thus
        /// the legnth may be different.
        /// </summary>
        protected virtual TransformRequired ItemRequiresTransform(IMediaItem item, IFileTransformer fileTransformer)
        {
            // With no transformer, sizes are taken as identical; any transformer is assumed to
            // downscale a high-fidelity image.
            if (fileTransformer == null)
            {
                return TransformRequired.FileSizesIdentical;
            }

            return TransformRequired.HighFidelityImageToScreenSizedImage;
        }

        /// <summary>
        /// Checks to see if a new copy of AlbumArt can be cached on destination device.
        /// </summary>
        /// <param name="item">Item to check for album art.</param>
        /// <returns>Bool indicating whether or not a new copy of AlbumArt can be cached on destination device.</returns>
        protected bool HasNewAlbumArtBeenCached(IMediaItem item)
        {
            // The album art check applies only to music tracks; the other check is kept because
            // the interface test and the cast can differ for proxy types.
            if (typeof(IMusicTrack).IsAssignableFrom(item.GetType()))
            {
                var musicTrack = item as IMusicTrack;
                if (musicTrack != null && musicTrack.CopyAlbumArt)
                {
                    // Album art counts as new only when the assigned folder has no folder.jpg yet,
                    // so an existing file is never overwritten through this check.
                    var folderJpg = AssignedPaths.GetAssignedPathForMediaItem(item).Parent.Combine<IFilePath>("folder.jpg");
                    if (!((IFullPath)folderJpg).Exists)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Takes a file path and returns the checksum.
        /// </summary>
        /// <param name="sourceFilePath">Path of the file to get a signature of.</param>
        /// <returns>Calculated signature of file, returns empty if can't read the file.</returns>
        protected virtual string GetSourceSignature(IFilePath sourceFilePath)
        {
            // Every listed read failure gives an empty signature instead of an exception.
            // AreSourceSignaturesDifferent then treats the file as unchanged, so an unreadable
            // file is never queued as an update.
            try
            {
                return _fileChecksum.GetChecksum(sourceFilePath);
            }
            catch (System.IO.FileNotFoundException)
            {
                return string.Empty;
            }
            catch (System.UnauthorizedAccessException)
            {
                return string.Empty;
            }
            catch (System.IO.PathTooLongException)
            {
                return string.Empty;
            }
            catch (System.ArgumentException)
            {
                return string.Empty;
            }
            catch (NetworkPathNotReadyException)
            {
                return string.Empty;
            }
            catch (System.IO.IOException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks to see if a media item was updated since it was last synced.
        /// </summary>
        /// <param name="itemSignature">Item signature.</param>
        /// <param name="currentSourceSignature">Source signature.</param>
        /// <returns>Bool indicating whether or not the media item was updated since it was last synced.</returns>
        protected bool AreSourceSignaturesDifferent(string itemSignature, string currentSourceSignature)
        {
            // An empty or null current signature means the source could not be read, and such an
            // item is reported as not different.
            if (string.IsNullOrEmpty(currentSourceSignature))
            {
                return false;
            }

            // The comparison ignores case, so "AB12" and "ab12" count as the same signature.
            return (0 != string.Compare(currentSourceSignature, itemSignature, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Checks whether or not we are doing a partial autofill.
        /// </summary>
        /// <returns>Whether or not a subset of media items was selected through autofill.</returns>
        protected bool IsSubsetOfMediaSelectedForAutofill()
        {
            return _selectedSubsetOfMediaItems != null;
        }

        /// <summary>
        /// Prepend sync transaction file command to the available sync commands.
        /// </summary>
        protected virtual void QueueTransactionFileCommand()
        {
            // The second argument is passed as true; going by the method summary, this places the
            // transaction file command before the other preparation commands.
            _syncCommands.QueuePreparationCommand(_transactionFile.GetTransactionFileCommand(), true);
        }

        /// <summary>
        /// Gets the SyncSet of items queued up for syncing up.
        /// </summary>
        public ISyncSet SyncSetOfQueuedItems
        {
            get { return _syncSetOfQueuedItems; }
        }

        /// <summary>
        /// Gets queue of items that haven't been given sync commands yet.
        /// </summary>
        /// <typeparam name="TItem">Type of item to handle.</typeparam>
        /// <param name="items">Items to filter.</param>
        /// <param name="set">Items that already have sync commands.</param>
        /// <returns>Items that haven't been given sync commands yet</returns>
        public IEnumerable<TItem> ItemsNotInSet<TItem>(IEnumerable<TItem> items, IDictionary<IntegerMediaId, TItem> set) where TItem : IMediaItem
        {
            // The query is deferred, so it is evaluated against the set's contents when it is
            // enumerated, not when it is built. Each item id must be an IntegerMediaId, or the
            // cast throws.
            return from item in items
                   where !set.ContainsKey((IntegerMediaId)item.Id)
                   select item;
        }

        /// <summary>
        /// Gets a reference to the destination content data.
        /// </summary>
        protected IDestinationContent DestinationContent
        {
            get { return _destinationProvider.Content; }
        }

        /// <summary>
        /// Registers an event manager with the sync commands.
        /// </summary>
        /// <param name="eventManager">Event manager to register for events.</param>
        public void RegisterEventManager(SyncEventManager eventManager)
        {
            _syncEventManager = eventManager;
            _syncCommands.RegisterEventManager(eventManager);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes of any allocated memory.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The sync commands are released here, so the instance in use is
                // disposed along with the generator.
                _syncCommands.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
