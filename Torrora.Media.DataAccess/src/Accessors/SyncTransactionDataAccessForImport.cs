/*
 * Import variant of the sync record: it stores absolute paths instead of paths relative to the
 * media root. It replaces the disk check with recovery after an interrupted import. When a backup
 * record exists, current entries whose files are gone are removed if the backup lacks them or
 * holds a different path for them. The removals are committed and the backup is deleted.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using System.Collections.Generic;

namespace Torrora.Media.DataAccess.Accessors
{
    public sealed class SyncTransactionDataAccessForImport : SyncTransactionDataAccess
    {
        private AccessorCachedTransactionFiles _transactionFileCache;
        /// <summary>
        /// The mediaRootPath argument is ignored; the root folder of the transaction file's volume
        /// becomes the media root, which sets GetSizeThreshold's capacity. The cache is kept for
        /// opening the backup record.
        /// </summary>
        public SyncTransactionDataAccessForImport(IDataAccessApi<SyncTransactionInfo> storage, IFilePath filePath, AccessorCachedTransactionFiles transactionFileCache, IFolderPath mediaRootPath) : base(storage, filePath, transactionFileCache, ((IFullPath)filePath.Volume.RootFolder).RootFolderPath)
        {
           _transactionFileCache = transactionFileCache;
        }

        protected override IFullPath GetFullPathFromTransactionPath(string path, char mediaType)
        {
            ITransactionPath transactionPath;
            // File-item and legacy video entries use flag false, and every other token uses true.
            if (mediaType == FsdsFileItemTransactionToken || mediaType == VideoTransactionToken)
            {
                transactionPath = new AbsoluteTransactionPath(path, false);
            }
            else
            {
                transactionPath = new AbsoluteTransactionPath(path, true);
            }
            return transactionPath.FullPath;
        }

        protected override string GetTransactionPathFromFullPath(IFullPath fullPath)
        {
            var path = new AbsoluteTransactionPath(fullPath);
            return path.ToString();
        }
        #region CheckTransactionFileConsistency
        /// <summary>
        /// Ignores lastIdInTransactionFile and runs even for an empty dictionary. It re-reads with
        /// BalancedPerformanceAndAccuracy because the base method checks only under
        /// GuaranteeAccuracyOfData, so this call cannot recurse into itself. Deleting the backup at
        /// the end keeps the next load from repeating the recovery.
        /// </summary>
        protected override void EnsureTransactionFileIsConsistent(IntegerMediaId lastIdInTransactionFile, IDictionary<IMediaRef, ISyncedItem> items)
        {
            if (IsImportInterruptionDetected())
            {
                var transactionFileCacheDataAccess = _transactionFileCache.GetDataAccess<SyncTransactionDataAccessForImport>(TransactionFileBackupPath, null);
                IDictionary<IMediaRef, ISyncedItem> currentDeviceItems = GetSyncedItems(DataAccessPolicy.BalancedPerformanceAndAccuracy);
                IDictionary<IMediaRef, ISyncedItem> backUpItems = transactionFileCacheDataAccess.GetSyncedItems(DataAccessPolicy.GuaranteePerformance);
                bool shouldCommit = false;
                foreach (KeyValuePair<IMediaRef, ISyncedItem> item in currentDeviceItems)
                {
                    var id = item.Key;
                    var currentItem = item.Value;

                    // An entry whose file is missing is kept only when the backup holds it with an
                    // equal path.
                    if ((!backUpItems.ContainsKey(id) && !currentItem.FilePath.Exists) ||
                        (backUpItems.ContainsKey(id) && !backUpItems[id].FilePath.Equals(currentItem.FilePath) && !currentItem.FilePath.Exists))
                    {
                        Remove(id);
                        items.Remove(id);
                        shouldCommit = true;
                    }
                }

                if (shouldCommit)
                {
                    Commit();
                }
                TransactionFileBackupPath.TryDelete();
            }
        }

        /// <summary>
        /// True only when the backup path is non-null and exists on disk.
        /// </summary>
        private bool IsImportInterruptionDetected()
        {
            if (TransactionFileBackupPath == null || !TransactionFileBackupPath.Exists)
            {
                return false;
            }

            return true;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Drops the cache reference without disposing it.
                _transactionFileCache = null;
            }
            base.Dispose(disposing);
        }
    }
}
