using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.CommandRunner;
using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Format;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;
using Torrora.Media.Sync.SyncSets;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;
using static Torrora.Media.Transport.DataTransport;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem
{
    /// <summary>
    /// Implements an import operation.
    /// </summary>
    internal class FsdsImportCommandGenerator : FsdsCommandGenerator
    {
        #region Methods: private
        // ----------------------------------------------------------------------------
        private void FinalizeSelection()
        {
            // Hard selection must be built first, because soft selection excludes items that are
            // already hard selected.
            SetHardSelectedItems();
            SetSoftSelectedItems();
        }

        // ----------------------------------------------------------------------------
        private void SetHardSelectedItems()
        {
            // Keyed by item id, so two selected items with the same id would make ToDictionary
            // throw.
            _hardSelectedItems = base.GetSelectedMediaItems<IFsdsFileItem>().ToDictionary(item => item.Id);
        }

        // ----------------------------------------------------------------------------
        private void SetSoftSelectedItems()
        {
            var allItems = Selector.Source.Library.GetMediaItems<IFsdsFileItem>();
            var destinationContent = _destinationProvider.Content as DesktopMediaContent;

            // Soft-selected items are those already present at the destination but not picked
            // explicitly; they are not copied again, only written back into the transaction file.
            _softSelectedItems = allItems.Where(
                item => destinationContent.IsMediaItemPresent(item.Id) && !_hardSelectedItems.ContainsKey(item.Id))
                .ToDictionary(item => item.Id);
        }

        // ----------------------------------------------------------------------------
        private bool IsImportVerified(IFilePath source, IFilePath destination)
        {
            // In v7.0, calculating the hash of the destination file became veryyyy slow. Therefore 
            // we skip it if the destination is an encrypted card. We estimate that the risk of 
            // file corruption is very low, considering that if something bad happens during the
            // import, the transaction file is (hopefully still) available on the card. The hash
            // is written to the transaction file after successfully finishing the import.
            // Since the card is encrypted, we can only check for file presence and size.
            IGallaViaInfo device = _destinationProvider.Device;

            // Without a device, or on an unencrypted card, the signatures of source and
            // destination are compared.
            if (device == null || !device.IsEncrypted)
            {
                return !AreSourceSignaturesDifferent(GetSourceSignature(source), GetSourceSignature(destination));
            }

            long destinationFileSize = 0L;

            // On an encrypted card only presence and a non-zero size are checked, so a truncated
            // copy larger than 0 bytes would still pass.
            return destination.TryGetFileSizeInBytes(out destinationFileSize) &&
                destination.Exists && destinationFileSize > 0;
        }

        // ----------------------------------------------------------------------------
        internal void QueueTransactionFileBackupCommand()
        {
            // If the transaction file exists on media. It means this is not the first import, then we must copy the existing transaction file.
            if (_destinationProvider.Content.TransactionData.TransactionFilePath.Exists)
            {
                // The backup is taken as a preparation command, so it exists before any import
                // command changes the transaction file.
                DataCommand copyTransactionCommand = new CopyCommand(new StreamLocation(_destinationProvider.Content.TransactionData.TransactionFilePath), new FileLocation(_destinationProvider.Content.TransactionData.TransactionFileBackupPath), null,
                    _connectionManager, 0L, GetCopyPolicy());
                // transaction file should be backup and restored if the destination is a local folder.
                _syncCommands.QueuePreparationCommand(copyTransactionCommand, true);
            }
            else
            {
                // With no transaction file yet, a data access is opened on the backup path and
                // committed at once, so a committed transaction file is there from the start.
                IFilePath transactionFileBackupPath = _destinationProvider.Content.TransactionData.TransactionFileBackupPath;
                var statsDB = _transactionFileCache.GetDataAccess<SyncTransactionDataAccessForImport>(transactionFileBackupPath, null);
                // We need to commit the transaction if the transaction file doesn't exist and will be created by the sync controller, so that the sync controller will find a committed transaction file on device media and focus on fixing orphaned items finding.
                statsDB.Commit();
            }
        }
        // ----------------------------------------------------------------------------
        #endregion


        #region Methods: protected
        // ----------------------------------------------------------------------------
        protected override IFullPath GetAssignedPathForSelectedFolderOrList(IMediaItem item)
        {
            return AssignedPaths.GetAssignedPathForMediaItem(item, true);
        }

        // ----------------------------------------------------------------------------
        protected override CopyCommandPolicy GetCopyPolicy()
        {
            // Import stops on the first transfer error rather than skipping the file, so originals
            // are not removed after a partial import.
            return CopyCommandPolicy.AbortOnTransferError;
        }

        // ----------------------------------------------------------------------------
        protected override void QueueImportFolderCommands()
        {
            var roots = _destinationProvider.AssignedPaths.GetRootFolderPaths(true);
            foreach (var rootFolder in roots)
            {
                // Each root folder is recorded in the transaction file with zero sizes and an
                // empty signature, because these entries are folders and not copied files.
                _transactionFile.Add(typeof(IntegerImportFolderId), IntegerImportFolderId.GetImportFolderIdFromFolder(rootFolder), rootFolder, 0L, 0L, String.Empty);
            }
        }

        // ----------------------------------------------------------------------------
        protected override void QueueNewFileCommand(IMediaItem item, IFileTransformer fileTransformer, IFilePath assignedPath, IFilePath sourceFilePath)
        {
            base.QueueNewFileCommand(item, fileTransformer, assignedPath, sourceFilePath);

            // Queue delete after sync command only if the source media item has been selected.
            QueueDeleteAfterSyncCommand(item, assignedPath);
        }

        // ----------------------------------------------------------------------------
        protected override void QueueExistingFileCommand(IMediaItem item, IFileTransformer fileTransformer, IFilePath assignedPath, IFilePath sourceFilePath)
        {
            base.QueueExistingFileCommand(item, fileTransformer, assignedPath, sourceFilePath);

            // Queue delete after sync command only if the source media item has been selected.
            QueueDeleteAfterSyncCommand(item, assignedPath);
        }

        // ----------------------------------------------------------------------------
        protected override void QueueDeleteAfterSyncCommand(IMediaItem item, IFilePath assignedPath)
        {
            // Only explicitly selected items are deleted; soft-selected items keep their originals
            // even when deleting after import is turned on.
            if (_deleteFilesAfterImporting && Selector.IsSelected(item))
            {
                // The arguments are swapped against the parameter names: the device copy is passed
                // as the source and the desktop location as the destination, so on an encrypted
                // card the size check runs on the desktop file.
                _syncCommands.QueueFinishCommand(new ConditionalDeleteCommand(new FileLocation(item.Location.AsFilePath()), item.Id, _connectionManager, () => IsImportVerified(assignedPath, item.Location.AsFilePath())));

            }
        }

        // ----------------------------------------------------------------------------
        public override ItemSyncStatus GetSyncStatus(IMediaItem item, IFilePath assignedPath, TransformRequired transformRequired, out string sourceSignature)
        {
            sourceSignature = GetSourceSignature(item.Location.AsFilePath());
            ISyncedItem transactionSyncedItem = null;
            if (_destinationProvider.Content.TryGetSyncedItem(item.Id, out transactionSyncedItem))
            {
                // A transaction entry without a file on the card means the file has to be copied
                // again.
                if (!assignedPath.IsFileExists)
                {
                    return ItemSyncStatus.Update;
                }
                // The signature stored at the last import differs from the current desktop file,
                // so the item has changed since then.
                if (AreSourceSignaturesDifferent(transactionSyncedItem.SourceSignature, sourceSignature))
                {
                    return ItemSyncStatus.Update;
                }

                // this is to check whether the desktop asset has changed after last sync. This is required in desktop to device sync since desktop assets are
                // considered sync sources.
                if (AreSourceSignaturesDifferent(sourceSignature, GetSourceSignature(assignedPath)))
                {
                    return ItemSyncStatus.Update;
                }
                // An unchanged item still gets a delete status when originals are removed, so its
                // desktop copy can be deleted without copying it again.
                return (_deleteFilesAfterImporting) ? ItemSyncStatus.NoChangeDelete : ItemSyncStatus.NoChange;
            }
            else
            {
                return ItemSyncStatus.New;
            }
        }

        // ----------------------------------------------------------------------------
        protected override void QueueBbThumbCommands()
        {
            // No thumb command for import
        }

        // ----------------------------------------------------------------------------
        protected override void QueueBbThumbDbCommands()
        {
            // No thumbdb command for import
        }

        // ----------------------------------------------------------------------------
        protected override void ShrinkMediaSelectionIfOverflow(bool selectionFits, IMemoryInformation memInfo, SyncResult syncResult)
        {
            // No shrink mediaselection for import
        }

        // ----------------------------------------------------------------------------
        protected override void QueueTransactionFileCommand()
        {
            // make sure transaction file is move to destination root folder firstly although it maybe unnecessary sometimes.
            _syncCommands.QueuePreparationCommand(_transactionFile.GetTransactionFileCommand());

            // Delete the backup transaction file after import has finished. It does not necessarily exist, so we do not abort.
            DeleteCommand deleteBackupFile = new DeleteCommand(
                new FileLocation(_destinationProvider.Content.TransactionData.TransactionFileBackupPath), null, _connectionManager);
            // This runs as a finish command, only after the import; a missing backup does not
            // abort it.
            _syncCommands.QueueFinishCommand(deleteBackupFile);
        }

        // ----------------------------------------------------------------------------
        internal override void GenerateCommands(SyncInfo info, SyncResult result, bool selectionFits, IMemoryInformation memInfo, ISyncSet syncSet)
        {
            // Selection must be final before the backup and the base generation, which reads the
            // selected items through the override below.
            FinalizeSelection();

            // The backup is queued before the base queues any transaction-file commands, so the
            // backup is taken from the file as it was before this import.
            QueueTransactionFileBackupCommand();

            base.GenerateCommands(info, result, selectionFits, memInfo, syncSet);
        }

        // ----------------------------------------------------------------------------
        public override void QueueOrphanedMediaItemCommands()
        {
            base.QueueOrphanedMediaItemCommands();

            foreach (IFsdsFileItem item in _softSelectedItems.Values)
            {
                string sourceSignature;
                // The status is computed only for its signature output; the returned status is
                // ignored.
                TransformRequired transformRequired = ItemRequiresTransform(item, null);
                IFilePath assignedPath = GetAssignedPath(AssignedPaths, item);
                GetSyncStatus(item, assignedPath, transformRequired, out sourceSignature);

                AddItemToTransactionFile<IFsdsFileItem>(null, item, item.Location.AsFilePath(), assignedPath, sourceSignature);
            }
        }

        // ----------------------------------------------------------------------------
        protected override IEnumerable<T> GetSelectedMediaItems<T>()
        {
            // Replaces the base selection with the cached hard selection; the cast throws if T is
            // not compatible with IFsdsFileItem.
            return _hardSelectedItems.Values.Select(item => (T)(object)item);
        }
        // ----------------------------------------------------------------------------
        #endregion


        #region Constructors
        // ----------------------------------------------------------------------------
        public FsdsImportCommandGenerator(ISyncSourceProvider sourceProvider, ISyncDestinationProvider destinationProvider, MediaSource mediaSource,
            IFileChecksum fileChecksum, IMediaItemComparer fileItemComparer, IFsdsCommandGeneratorHelper commandGeneratorHelper,
            ProgressDataEventManager progressDataEventManager, AccessorCachedTransactionFiles transactionFileCache, bool deleteFilesAfterImporting) :
        base(sourceProvider, destinationProvider, mediaSource, fileChecksum, fileItemComparer, commandGeneratorHelper, new SyncCommands(progressDataEventManager), progressDataEventManager)
        {
            _transactionFileCache = transactionFileCache;
            _deleteFilesAfterImporting = deleteFilesAfterImporting;
        } 
        // ----------------------------------------------------------------------------
        #endregion


        #region Fields: private
        // ----------------------------------------------------------------------------
        Dictionary<IMediaRef, IFsdsFileItem> _hardSelectedItems;
        Dictionary<IMediaRef, IFsdsFileItem> _softSelectedItems;
        readonly bool _deleteFilesAfterImporting;
        readonly AccessorCachedTransactionFiles _transactionFileCache;
        // ----------------------------------------------------------------------------
        #endregion
    }
}
