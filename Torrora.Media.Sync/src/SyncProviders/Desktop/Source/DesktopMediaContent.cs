using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.DataAccess;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source
{
    /// <summary>
    /// These transaction factories are used to delete items from the existing/current transaction file, if and
    /// only if they are a dependency of any media we're going to remove but are not listed as a 
    /// core file themselves. This basically means "folders". Implemented as a delegate instead of an abstract method
    /// to reduce cross-talk between derived implementations, and to simplify ensuring this functionality is present.
    /// Note: if items are added to the other transaction's removal queues during an execution, they will also to this
    /// factory method (such as when we remove items from the active set and subsequently remove their parent folders
    /// from no-longer-supported-drives).
    /// </summary>
    internal sealed class DesktopMediaContent : MediaContent
    {
        private readonly List<ISyncTransactionDataAccess> _inactiveTransactionData;
        private readonly GetTransactionFileRemovalQueueDelegate _FindMissingFilesOnSource;
        private readonly IDictionary<IMediaRef, ISyncedItem> _inactiveItems;
        private readonly IDictionary<IMediaRef, IFilePath> _filePathsBySourceId;

        internal DesktopMediaContent(ISyncTransactionDataAccess activeTransactionDataAccess,
                                     List<ISyncTransactionDataAccess> inactiveTransactionDataAccess,
                                     IDesktopDriveInfo driveInfo, GetTransactionFileRemovalQueueDelegate findMissingFilesOnSource)
            : base(activeTransactionDataAccess, driveInfo)
        {
            _FindMissingFilesOnSource = findMissingFilesOnSource;
            _inactiveTransactionData = inactiveTransactionDataAccess;
            _inactiveItems = new Dictionary<IMediaRef, ISyncedItem>();
            _filePathsBySourceId = new Dictionary<IMediaRef, IFilePath>();
        }

        /// <summary>
        /// Simply returns the current/active items transaction file, regardless of how many other transaction files
        /// exist in the configuration folder. This ensures that, no matter how many other orphaned transaction
        /// files exist, we will only have a single transaction file on one destination at a time. 
        /// </summary>
        internal ISyncTransactionDataAccess ActiveTransactionData
        {
            get { return TransactionData; }
        }

        internal List<ISyncTransactionDataAccess> InactiveTransactionData
        {
            get { return _inactiveTransactionData; }
        }

        public IDictionary<IMediaRef, IFilePath> FilePathsBySourceId
        {
            get { return _filePathsBySourceId; }
        }  

        public bool IsMediaItemPresent(IMediaRef mediaId, bool lookAtAllTransactionData)
        {
            // The active transaction data is checked first. Inactive files are consulted only on
            // request, and only when there are any.
            bool success = IsMediaItemPresent(mediaId);
            if (success == false && lookAtAllTransactionData && InactiveTransactionData.Count > 0)
            {
                ISyncedItem unused = null;
                success = TryGetSyncedItem(mediaId, out unused);
            }
            return success;
        }

        public override bool TryGetSyncedItem(IMediaRef id, out ISyncedItem syncedItem)
        {
            if (base.TryGetSyncedItem(id, out syncedItem))
            {
                return true;
            }
            // Falls back to items read from inactive transaction files. The active file wins when
            // both hold the same id.
            if (_inactiveItems.TryGetValue(id, out syncedItem))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// We don't want any items in the collection that exist somewhere in the collection of
        /// removed items.  This ensures no duplicates exist both as new and removed during the checks.
        /// </summary>
        protected override void LoadMediaInformation()
        {
            base.LoadMediaInformation();
            foreach (ISyncTransactionDataAccess syncTransactionDataAccess in InactiveTransactionData)
            {
                var inactiveItems = syncTransactionDataAccess.GetSyncedItems(DataAccessPolicy.IgnoreMissingFiles);
                foreach (var item in inactiveItems)
                {
                    // When several inactive files hold the same id, the file loaded last
                    // overwrites earlier ones.
                    _inactiveItems[item.Key] = item.Value;
                }
            }
            // Missing items must be removed before the path map is built, so paths of removed
            // items never enter FilePathsBySourceId.
            RemoveMediaNoLongerOnSourceAndDestination();
            InitializeFilePathsBySourceId();
        }

        /// <summary>
        /// When we remove media from this destination, we leave the transaction file, queue it for removal when we
        /// have the chance (such as when we can stop all the apps on the device so we can delete) and read in this 
        /// include/exclude list of files that are no longer present on the source to remove from the destination.
        /// </summary>
        private void RemoveMediaNoLongerOnSourceAndDestination()
        {
            var removalQueue = new List<IMediaRef>();

            //Note: we're reading the file paths from the inactive items, which are not missing - and 
            //doing this before we start adding to the removal queue affects the file paths.
            //We then add all files missing on the destination into the removal queue so that the next sync will re-sync them.
            removalQueue.AddRange(FindFilesMissingFromDestination(_inactiveItems));
            // Both active and inactive items whose destination file is gone are collected. The
            // delegate then decides which are also gone from the source.
            removalQueue.AddRange(FindFilesMissingFromDestination(_syncedItems));

            var itemsNoLongerExisting = _FindMissingFilesOnSource(removalQueue);
            bool removedItems = RemoveMediaFromTransactionFile(ActiveTransactionData, _syncedItems, itemsNoLongerExisting);
            // Folder pruning and the commit happen only when something was actually removed, so an
            // unchanged active file is not rewritten.
            if (removedItems)
            {
                var unusedFolders = FindUnusedFolders(_syncedItems);
                RemoveMediaFromTransactionFile(ActiveTransactionData, _syncedItems, unusedFolders);
                ActiveTransactionData.Commit();
            }
            RemoveMediaFromInactiveData(itemsNoLongerExisting);
        }

        /// <summary>
        /// Remove any items on the source from the transaction file.  This ensures no orphaned folders and files,
        /// but sacrifices the transaction file backup of deleted items.
        /// </summary>
        /// <param name="transactionDataAccess"></param>
        /// <param name="items">item collection that is pulled from destination to search</param>
        /// <param name="removalQueue">items that have been deleted on the source</param>
        /// <returns>true if items were removed</returns>
        private static bool RemoveMediaFromTransactionFile(ISyncTransactionDataAccess transactionDataAccess,
                                                           IDictionary<IMediaRef, ISyncedItem> items,
                                                           IEnumerable<IMediaRef> removalQueue)
        {
            bool removed = false;
            // Each entry is cast to IntegerMediaId, so any other IMediaRef in the queue throws
            // InvalidCastException. The result is true if at least one remove succeeded.
            foreach (IntegerMediaId idToRemove in removalQueue)
            {
                items.Remove(idToRemove);
                removed |= transactionDataAccess.Remove(idToRemove);
            }
            return removed;
        }

        private static IList<IMediaRef> FindFilesMissingFromDestination(IEnumerable<KeyValuePair<IMediaRef, ISyncedItem>> items)
        {
            IList<IMediaRef> removalQueue = new List<IMediaRef>();

            foreach (KeyValuePair<IMediaRef, ISyncedItem> kvp in items)
            {
                //only add items to the removal queue if their destination is missing
                if (!(kvp.Value).FilePath.Exists)
                {
                    removalQueue.Add(kvp.Key);
                }
            }
            return removalQueue;
        }

        /// <summary>
        /// Looks for folders and libraries that are no longer dependents.  This is found by the lack of any
        /// existing files that cannot live without them.  Items on both the source and destination are dependents
        /// and ensure the folders remain.  Unused folders are returned if no other file needs that folder
        /// to exist.
        /// </summary>
        /// <param name="syncedItems"></param>
        /// <returns></returns>
        private static IList<IMediaRef> FindUnusedFolders(IDictionary<IMediaRef, ISyncedItem> syncedItems)
        {
            IDictionary<IntegerMediaId, IList<IntegerMediaId>> dependentCounts = new Dictionary<IntegerMediaId, IList<IntegerMediaId>>();
            // Folders are collected in a first pass, so every file is credited to its folders
            // whatever the key enumeration order.
            foreach (IntegerMediaId uniqueKey in syncedItems.Keys)
            {
                if (uniqueKey is IntegerImportFolderId || uniqueKey is IntegerFsdsListId || uniqueKey is IntegerLibraryFolderId)
                {
                    dependentCounts.Add(uniqueKey, new List<IntegerMediaId>());
                }
            }
            foreach (IntegerMediaId uniqueKey in syncedItems.Keys)
            {
                if (uniqueKey is IntegerFsdsFileItemId)
                {
                    foreach (IntegerMediaId uniqueResult in dependentCounts.Keys)
                    {
                        if (FolderPath.IsAncestor(syncedItems[uniqueKey].FilePath, syncedItems[uniqueResult].FilePath))
                        {
                            dependentCounts[uniqueResult].Add(uniqueKey);
                        }
                    }
                }
            }
            IList<IMediaRef> unusedFolderIds = new List<IMediaRef>();
            foreach (IntegerMediaId entry in dependentCounts.Keys)
            {
                // A folder-type item with no file under it is returned as unused. Non-folder items
                // never enter this map.
                if (dependentCounts[entry].Count == 0)
                {
                    unusedFolderIds.Add(entry);
                }
            }
            return unusedFolderIds;
        }

        /// <summary>
        /// Remove any items that exist on the source from the inactive area.  These may include folders that are
        /// no longer used
        /// </summary>
        /// <param name="itemsToRemove"></param>
        internal void RemoveMediaFromInactiveData(IList<IMediaRef> itemsToRemove)
        {
            // A null or empty list returns before anything is touched, so no commit or file
            // deletion happens.
            if (itemsToRemove == null || itemsToRemove.Count == 0)
            {
                return;
            }

            var changedTransactionFiles = new Dictionary <IFilePath, ISyncTransactionDataAccess>();
            foreach (ISyncTransactionDataAccess mediaContent in InactiveTransactionData)
            {
                if (RemoveMediaFromTransactionFile(mediaContent, _inactiveItems, itemsToRemove))
                {
                    changedTransactionFiles[mediaContent.TransactionFilePath] = mediaContent;
                }
            }

            var unusedFolders = FindUnusedFolders(_inactiveItems);
            if (unusedFolders.Count > 0)
            {
                foreach (ISyncTransactionDataAccess mediaContent in InactiveTransactionData)
                {
                    if (RemoveMediaFromTransactionFile(mediaContent, _inactiveItems, unusedFolders))
                    {
                        // paths should all be unique, so we leverage the overwriting of (same-)keyed dictionary values
                        // to avoid multiple entries for the same file
                        changedTransactionFiles[mediaContent.TransactionFilePath] = mediaContent;
                    }
                }
            }
            // Each changed file is committed once, since the dictionary is keyed by transaction
            // file path.
            foreach (var transactionFileInfo in changedTransactionFiles.Values)
            {
                transactionFileInfo.Commit();
            }
            // Emptiness is checked only after commits, so deletion sees the saved contents.
            if (changedTransactionFiles.Count > 0)
            {
                DeleteEmptyTransactionFiles();
            }
        }

        private void InitializeFilePathsBySourceId()
        {
            InitializeFilePathsBySourceId(_syncedItems);
            InitializeFilePathsBySourceId(_inactiveItems);
        }

        private void InitializeFilePathsBySourceId(IDictionary<IMediaRef, ISyncedItem> items)
        {
            // we may end up with entries from a previous sync set transaction file. We need to take care to
            // remove any entry on all sync sets and sync transaction files if they no longer exist on the source, otherwise we wind up with the following error on eventual removal:
            // "Can't rename ... it doesn't exist"
            foreach (var pair in items)
            {
                // The first path wins. Active items are added before inactive ones, so an active
                // path takes precedence for a shared id.
                if (!_filePathsBySourceId.ContainsKey(pair.Key))
                {
                    IFilePath path = pair.Value.FilePath as IFilePath;
                    if (null != path)
                    {
                        _filePathsBySourceId.Add(pair.Key, path);
                    }
                }
            }
        }

        private void DeleteEmptyTransactionFiles()
        {
            foreach (ISyncTransactionDataAccess mediaContent in InactiveTransactionData)
            {
                // A file is deleted when it has no entries at all or no file items, so a file
                // holding only folders also goes.
                if (mediaContent.GetSyncedItemCount(DataAccessPolicy.ActionMetaDataExists) == 0 ||
                    mediaContent.GetSyncedIds<IntegerFsdsFileItemId>(DataAccessPolicy.ActionMetaDataExists).Count == 0)
                {
                    mediaContent.TransactionFilePath.TryDelete();
                }
            }
        }
    }
}
