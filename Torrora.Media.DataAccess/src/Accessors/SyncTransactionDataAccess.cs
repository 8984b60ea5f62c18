/*
 * Keeps a record of synced media in a store reached through IDataAccessApi<SyncTransactionInfo>.
 * Each entry holds a one-character media-type token, a 64-bit id, an optional parent id, a stored
 * path, sizes and a source signature. Add, Remove and Update turn ids, types and paths into that
 * form, and nothing is persisted until Commit. GetSyncedItems reads the entries and upgrades older
 * data versions in memory, then rebuilds typed ids into a dictionary. On a fresh,
 * accuracy-requesting load it checks the entries against the disk, removing lost files and
 * correcting compressed sizes. It then drops entries cancelled in a sibling deleted record. Most
 * public calls serialise on one lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Music;
using Torrora.Media.Transport.Commands;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.DataAccess.Accessors
{
    /// <summary>
    /// Stored paths are relative to the media root folder, and subclasses can replace both path
    /// conversion and the consistency check.
    /// </summary>
    public class SyncTransactionDataAccess : DisposableBase, ISyncTransactionDataAccess
    {
        #region Enums, Constants, Members

        protected const char PlaylistTransactionToken = 'P';
        protected const char TrackTransactionToken = 'T';
        protected const char ArtistTransactionToken = 'A';
        protected const char AlbumTransactionToken = 'M';
        protected const char GenreTransactionToken = 'G';
        protected const char FsdsFileItemTransactionToken = 'I';
        protected const char FsdsListTransactionToken = 'L';
        protected const char FsdsLibraryFolderTransactionToken = 'F';
        protected const char ImportFolderTransactionToken = 'R';
        protected const char VideoTransactionToken = 'B';
        /// <summary>
        /// Maps both an entity interface and its integer id type to the same token, so Add accepts
        /// either kind of Type. IntegerImportFolderId has no interface counterpart, and
        /// IntegerLibraryId has no entry at all.
        /// </summary>
        private readonly IDictionary<Type, char> _mediaToken;

        /// <summary>
        /// Base folder for relative transaction paths, and the volume whose capacity sets
        /// GetSizeThreshold.
        /// </summary>
        protected IFolderPath _mediaRootPath;
        protected IFilePath _transactionFilePath;
        
        /// <summary>
        /// Owned by this accessor: Dispose disposes it and sets it to null.
        /// </summary>
        private IDataAccessApi<SyncTransactionInfo> _storage;
        /// <summary>
        /// Monitor locks are re-entrant, so GetSyncedItems can call Remove, Update and Commit on
        /// the same thread while holding this lock without deadlocking.
        /// </summary>
        private readonly object _dataAccessLock = new object();

        #endregion

        public SyncTransactionDataAccess(IDataAccessApi<SyncTransactionInfo> storage, IFilePath filePath, AccessorCachedTransactionFiles transactionFileCache, IFolderPath mediaRootPath)
        {
            _storage = storage;
            _transactionFilePath = filePath;
            _mediaRootPath = mediaRootPath;

            // Any Type not added here makes Add throw InvalidOperationException.
            _mediaToken = new Dictionary<Type, char>();
            _mediaToken[typeof(IMusicTrack)] = TrackTransactionToken;
            _mediaToken[typeof(IMusicPlaylist)] = PlaylistTransactionToken;
            _mediaToken[typeof(IMusicArtist)] = ArtistTransactionToken;
            _mediaToken[typeof(IMusicAlbum)] = AlbumTransactionToken;
            _mediaToken[typeof(IMusicGenre)] = GenreTransactionToken;

            _mediaToken[typeof(IntegerTrackId)] = TrackTransactionToken;
            _mediaToken[typeof(IntegerPlaylistId)] = PlaylistTransactionToken;
            _mediaToken[typeof(IntegerArtistId)] = ArtistTransactionToken;
            _mediaToken[typeof(IntegerAlbumId)] = AlbumTransactionToken;
            _mediaToken[typeof(IntegerGenreId)] = GenreTransactionToken;

            _mediaToken[typeof(IFsdsFileItem)] = FsdsFileItemTransactionToken;
            _mediaToken[typeof(IFsdsList)] = FsdsListTransactionToken;
            _mediaToken[typeof(ILibraryFolder)] = FsdsLibraryFolderTransactionToken;

            _mediaToken[typeof(IntegerFsdsFileItemId)] = FsdsFileItemTransactionToken;
            _mediaToken[typeof(IntegerFsdsListId)] = FsdsListTransactionToken;
            _mediaToken[typeof(IntegerLibraryFolderId)] = FsdsLibraryFolderTransactionToken;
            _mediaToken[typeof(IntegerImportFolderId)] = ImportFolderTransactionToken;
        }

        #region CheckTransactionFileConsistency

        /// <summary>
        /// Runs only for a non-empty dictionary that fails IsTransactionFileInconsistent. Missing
        /// files are found and removed before sizes are reconciled, so ReconcileFileSizes reads
        /// sizes only for entries whose files were found. RemoveMissingMedia also removes those
        /// entries from items, which the caller then returns.
        /// </summary>
        protected virtual void EnsureTransactionFileIsConsistent(IntegerMediaId lastIdInTransactionFile, IDictionary<IMediaRef, ISyncedItem> items)
        {
            if (items.Count > 0 && IsTransactionFileInconsistent(lastIdInTransactionFile, items))
            {
                var removalQueue = FindMissingFiles(items);
                RemoveMissingMedia(removalQueue, items);
                ReconcileFileSizes(items);
            }
        }

        /// <summary>
        /// Music-style sources (Library, Pine, Podcast) give the five music tokens, and file-style
        /// sources give the library-folder, file-item, list and import-folder tokens. Any other
        /// source gives an empty list, which makes GetPathsForMediaSource return no paths for any
        /// non-empty record.
        /// </summary>
        private IList<char> GetMediaSourceTokens(MediaSource mediaSource)
        {
            IList<char> list = new List<char>();
            switch (mediaSource)
            {
                case MediaSource.Library:
                case MediaSource.Pine:
                case MediaSource.Podcast:
                    list.Add(PlaylistTransactionToken);
                    list.Add(TrackTransactionToken);
                    list.Add(ArtistTransactionToken);
                    list.Add(AlbumTransactionToken);
                    list.Add(GenreTransactionToken);
                    break;


                case MediaSource.Mews:
                case MediaSource.File:
                case MediaSource.Movie:
                case MediaSource.Video:
                    list.Add(FsdsLibraryFolderTransactionToken);
                    list.Add(FsdsFileItemTransactionToken);
                    list.Add(FsdsListTransactionToken);
                    list.Add(ImportFolderTransactionToken);
                    break;

                default:
                    break;
            }

            return list;
        }

        /// <summary>
        /// Three checks run in order, and the first hit returns true. The first is that the last
        /// entry with a path has neither its plain nor its device-encrypted file on disk. The
        /// second is that its freshly read size contradicts its compression state. The third is
        /// that some file in a chooser-picked subset is missing. Example: an uncompressed item with
        /// FileSize 4,000,000 that the device reports as 3,200,000 is inconsistent. So is a
        /// compressed item whose device size is exactly 4,000,000.
        /// </summary>
        private bool IsTransactionFileInconsistent(IntegerMediaId lastIdInTransactionFile, IDictionary<IMediaRef, ISyncedItem> items)
        {
            // The caller only passes a non-null id, but a null here throws through Validate before
            // any lookup.
            Validate.ParamNotNull(lastIdInTransactionFile, "lastIdInTransactionFile");

            // The as-cast yields null when the stored path is not a file path, and then the first
            // two checks are skipped.
            var lastFoundItemFilePath = items[lastIdInTransactionFile].FilePath as IFilePath;

            if (lastFoundItemFilePath != null && !lastFoundItemFilePath.Exists && !lastFoundItemFilePath.DeviceEncryptedFilePath().Exists)
            {
                return true;
            }

            var lastFoundItem = items[lastIdInTransactionFile];

            if (lastFoundItemFilePath != null && lastFoundItemFilePath.IsFileExists)
            {
                long deviceFileSize;
                // Uses ForceRefreshFileInfo on a FilePath built from OriginalPath, so a cached
                // file size is not reused; the Try result is not checked.
                new FilePath(lastFoundItemFilePath.OriginalPath).TryGetFileSizeInBytes(FileInfoRefreshPolicy.ForceRefreshFileInfo, out deviceFileSize);
                if (!lastFoundItem.IsCompressed() && deviceFileSize != lastFoundItem.FileSize ||
                    lastFoundItem.IsCompressed() && deviceFileSize == lastFoundItem.FileSize)
                {
                    return true;
                }
            }

            if (IsFileFromSubsetMissing(items))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks only the subset that ManagedItemChooser returns for the current size threshold
        /// and 5, not every entry. An item counts as missing only when its plain path is absent and
        /// its device-encrypted path is non-null and also absent. If DeviceEncryptedFilePath
        /// returns null, the item is not counted.
        /// </summary>
        private bool IsFileFromSubsetMissing(IDictionary<IMediaRef, ISyncedItem> items)
        {
            var chooser = new ManagedItemChooser(GetSizeThreshold(), 5);
            var subset = chooser.GetSubset(items);

            foreach (var managedItem in subset)
            {
                if (managedItem.FilePath != null &&
                    !managedItem.FilePath.Exists &&
                    (managedItem.FilePath as IFilePath).DeviceEncryptedFilePath() != null &&
                    !(managedItem.FilePath as IFilePath).DeviceEncryptedFilePath().Exists)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns 0.5% of the media volume's capacity, rounded up and clamped to between 5,242,880
        /// and 52,428,800 bytes. Example: 4,000,000,000 bytes gives 20,000,000. 500,000,000 bytes
        /// gives 2,500,000, which is raised to 5,242,880. 1,000,000,000,000 bytes gives
        /// 5,000,000,000, which is capped at 52,428,800.
        /// </summary>
        private long GetSizeThreshold()
        {
            // If no drive-space information is returned, the lower bound is used.
            var driveSpace = _mediaRootPath.Volume.GetDriveSpace(DriveRefreshPolicy.ForceRefresh);
            if (driveSpace == null)
            {
                return 5242880;
            }

            long result = (long)Math.Ceiling(driveSpace.CapacityBytes * .005);
            if (result > 52428800)
            {
                return 52428800;
            }
            if (result < 5242880)
            {
                return 5242880;
            }
            return result;
        }

        /// <summary>
        /// Playlist, list, artist, album and genre ids stay even when queued, so only file-bearing
        /// ids (tracks, file items, library folders, import folders) are removed. Each is removed
        /// from both the in-memory dictionary and storage. Commit runs once at the end, even if
        /// nothing was removed.
        /// </summary>
        private void RemoveMissingMedia(IEnumerable<IMediaRef> removalQueue, IDictionary<IMediaRef, ISyncedItem> items)
        {
            // The foreach casts each queued reference to IntegerMediaId. The queue is a separate
            // list, so removing from items inside the loop does not disturb this enumeration.
            foreach (IntegerMediaId uid in removalQueue)
            {
                if (!(uid is IntegerPlaylistId) &&
                    !(uid is IntegerFsdsListId) &&
                    !(uid is IntegerArtistId) &&
                    !(uid is IntegerAlbumId) &&
                    !(uid is IntegerGenreId))
                {
                    items.Remove(uid);
                    Remove(uid);
                }
            }

            Commit();
        }

        /// <summary>
        /// Lists each parent folder's files once and caches them in parentChildPairs. A parent
        /// found missing goes into ignoredDirectories, so its remaining children are queued without
        /// touching the disk again. Entries whose path is not an IFilePath, including null paths,
        /// are never queued. Example: three tracks in an existing folder that holds two of them,
        /// plus two tracks in a missing folder, cost two folder checks and queue three ids.
        /// </summary>
        private IEnumerable<IMediaRef> FindMissingFiles(IDictionary<IMediaRef, ISyncedItem> items)
        {
            IList<IMediaRef> removalQueue = new List<IMediaRef>();
            ISet<IFolderPath> ignoredDirectories = new HashSet<IFolderPath>();
            IDictionary<IFolderPath, ISet<IFilePath>> parentChildPairs = new Dictionary<IFolderPath, ISet<IFilePath>>();

            foreach (KeyValuePair<IMediaRef, ISyncedItem> item in items)
            {
                IFilePath path = item.Value.FilePath as IFilePath;
                if (path != null)
                {
                    IFolderPath parent = path.Parent;
                    if (ignoredDirectories.Contains(parent))
                    {
                        removalQueue.Add(item.Key);
                        continue;
                    }

                    ISet<IFilePath> fileList;

                    if (!parentChildPairs.TryGetValue(parent, out fileList))
                    {
                        if (parent.Exists)
                        {
                            fileList = new HashSet<IFilePath>(parent.GetChildFiles());
                            parentChildPairs[parent] = fileList;
                        }
                        else
                        {
                            ignoredDirectories.Add(parent);
                            removalQueue.Add(item.Key);
                            continue;
                        }
                    }

                    // Presence depends on IFilePath equality and hashing matching what
                    // GetChildFiles returns.
                    if (!fileList.Contains(path))
                    {
                        removalQueue.Add(item.Key);
                    }
                }
            }

            return removalQueue;
        }

        /// <summary>
        /// Only entries keyed by IntegerFsdsFileItemId, or a subtype of it, are checked. An
        /// uncompressed item whose device size differs from FileSize takes that size as
        /// CompressedSize. A compressed item whose device size equals FileSize has CompressedSize
        /// reset to 0. The two branches need opposite size comparisons, so at most one applies to
        /// an entry. Commit runs only if some entry changed.
        /// </summary>
        private void ReconcileFileSizes(IDictionary<IMediaRef, ISyncedItem> items)
        {
            bool shouldCommit = false;
            foreach (IntegerMediaId key in items.Keys)
            {
                if (typeof(IntegerFsdsFileItemId).IsAssignableFrom(key.GetType()))
                {
                    var item = items[key];
                    // Assumes every file-item entry carries a file path.
                    var deviceFilePath = (IFilePath)(items[key]).FilePath;
                    long deviceFileSize;
                    deviceFilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.ForceRefreshFileInfo, out deviceFileSize);
                    
                    if (!item.IsCompressed() && deviceFileSize != item.FileSize)
                    {
                        item.CompressedSize = deviceFileSize;
                        Update(key, item.AsInfo);
                        shouldCommit = true;
                    }

                    if (item.IsCompressed() && deviceFileSize == item.FileSize)
                    {
                        item.CompressedSize = 0;
                        Update(key, item.AsInfo);
                        shouldCommit = true;
                    }
                }
            }

            if (shouldCommit)
            {
                Commit();
            }
        } 

        #endregion

        #region GetSyncedItems

        /// <summary>
        /// Turns a stored token and id into a typed id. File-item, video and library-folder entries
        /// also get an IntegerFsdsListId parent, and list entries get an IntegerLibraryId parent;
        /// other tokens have no parent. Example: token 'I' with MediaId 42 and ParentMediaId 7
        /// gives IntegerFsdsFileItemId(42) with parent IntegerFsdsListId(7). An unknown token
        /// returns false, and the caller skips that entry.
        /// </summary>
        private bool TryGetIntegerMediaId(SyncTransactionInfo info,out IntegerMediaId id, out IMediaRef parentId)
        {
            id = null;
            parentId = null;
            if (info.MediaType == PlaylistTransactionToken)
            {
                id = new IntegerPlaylistId(info.MediaId);
            }
            else if (info.MediaType == TrackTransactionToken)
            {
                id = new IntegerTrackId(info.MediaId);
            }
            else if (info.MediaType == ArtistTransactionToken)
            {
                id = new IntegerArtistId(info.MediaId);
            }
            else if (info.MediaType == AlbumTransactionToken)
            {
                id = new IntegerAlbumId(info.MediaId);
            }
            else if (info.MediaType == GenreTransactionToken)
            {
                id = new IntegerGenreId(info.MediaId);
            }
            else if (info.MediaType == FsdsFileItemTransactionToken)
            {
                id = new IntegerFsdsFileItemId(info.MediaId);
                parentId = new IntegerFsdsListId(info.ParentMediaId);
            }
            else if (info.MediaType == FsdsListTransactionToken)
            {
                id = new IntegerFsdsListId(info.MediaId);
                parentId = new IntegerLibraryId(info.ParentMediaId);
            }
            else if (info.MediaType == VideoTransactionToken)
            {
                id = new IntegerFsdsFileItemId(info.MediaId);
                parentId = new IntegerFsdsListId(info.ParentMediaId);
            }
            else if (info.MediaType == FsdsLibraryFolderTransactionToken)
            {
                id = new IntegerLibraryFolderId(info.MediaId);
                parentId = new IntegerFsdsListId(info.ParentMediaId);
            }
            else if (info.MediaType == ImportFolderTransactionToken)
            {
                id = new IntegerImportFolderId(info.MediaId);
            }
            else
            {
                return false;
            }

            return true;
        } 
        
        #endregion

        /// <summary>
        /// Throws for any Type missing from _mediaToken. A null fullPath is stored as an empty
        /// path, which CreateSyncedItemsDictionary treats as having no path. The entry is only
        /// staged; Commit must follow for it to be persisted.
        /// </summary>
        public bool Add(Type type, IMediaRef mediaId, IFullPath fullPath, long fileSize, long compressedSize, string sourceSignature)
        {
            lock (_dataAccessLock)
            {
                if (!_mediaToken.ContainsKey(type))
                {
                    throw new InvalidOperationException("Type not supported: " + type);
                }

                var path = "";
                if (fullPath != null)
                {
                    path = GetTransactionPathFromFullPath(fullPath);
                }
                var info = new SyncTransactionInfo(_mediaToken[type], mediaId.AsInt64, path, fileSize, compressedSize, sourceSignature);

                return _storage.AddDataObject(info);
            }
        }

        /// <summary>
        /// Unlike the other overload, it does not test fullPath for null, and a null parentMediaId
        /// throws when AsInt64 is read.
        /// </summary>
        public bool Add(Type type, IMediaRef mediaId, IMediaRef parentMediaId, IFullPath fullPath, long fileSize, long compressedSize, string sourceSignature)
        {
            lock (_dataAccessLock)
            {
                if (!_mediaToken.ContainsKey(type))
                {
                    throw new InvalidOperationException("Type not supported: " + type);
                }
                var info = new SyncTransactionInfo(_mediaToken[type], mediaId.AsInt64, GetTransactionPathFromFullPath(fullPath), fileSize, compressedSize, sourceSignature, parentMediaId.AsInt64);
                return _storage.AddDataObject(info);
            }
        }

        /// <summary>
        /// Storage matches on both the id value and the token taken from the id's runtime type, so
        /// ids of different kinds that share a number stay separate. An unmapped id type throws in
        /// GetTokenForMediaRef.
        /// </summary>
        public bool Remove(IMediaRef id)
        {
            lock (_dataAccessLock)
            {
                return _storage.RemoveFromTransactionFile(id.AsInt64, GetTokenForMediaRef(id));
            }
        }

        /// <summary>
        /// The entry is found by the id value and the token carried in info, not by the id's type.
        /// </summary>
        public bool Update(IntegerMediaId id, SyncTransactionInfo info)
        {
            lock (_dataAccessLock)
            {
                return _storage.Update((long)id, info.MediaType, info);
            }
        }

        #region SyncTransactionAccessor Brethren

        /// <summary>
        /// Tests the runtime type against each integer id class. IntegerLibraryId and any other
        /// unlisted type throw InvalidOperationException.
        /// </summary>
        private static char GetTokenForMediaRef(IMediaRef id)
        {
            if (id is IntegerTrackId)
            {
                return TrackTransactionToken;
            }

            if (id is IntegerPlaylistId)
            {
                return PlaylistTransactionToken;
            }

            if (id is IntegerAlbumId)
            {
                return AlbumTransactionToken;
            }

            if (id is IntegerGenreId)
            {
                return GenreTransactionToken;
            }

            if (id is IntegerArtistId)
            {
                return ArtistTransactionToken;
            }

            if (id is IntegerFsdsFileItemId)
            {
                return FsdsFileItemTransactionToken;
            }

            if (id is IntegerFsdsListId)
            {
                return FsdsListTransactionToken;
            }

            if (id is IntegerLibraryFolderId)
            {
                return FsdsLibraryFolderTransactionToken;
            }

            if (id is IntegerImportFolderId)
            {
                return ImportFolderTransactionToken;
            }

            throw new InvalidOperationException("No Token defined for this IMediaRef");
        }

        public void Commit()
        {
            lock (_dataAccessLock)
            {
                _storage.Commit();
            }
        }

        public void Clear()
        {
            lock (_dataAccessLock)
            {
                _storage.Clear();
            }
        }

        public void Create()
        {
            _storage.Create();
        }

        /// <summary>
        /// Returns whatever the storage cache turns into a data set, read under the lock.
        /// </summary>
        public DataSetInfo DataSet
        {
            get
            {
                lock (_dataAccessLock)
                {
                    return _storage.CacheAsDataSet();
                }
            }
        }

        /// <summary>
        /// The ids of the synced items that are of the id type T (e.g. the file items).
        /// </summary>
        public IList<T> GetSyncedIds<T>(DataAccessPolicy policy) where T : IntegerMediaId
        {
            // Goes through GetSyncedItems, so the consistency check and the cancelled-entry filter
            // may run. OfType keeps only keys whose runtime type is T.
            return GetSyncedItems(policy).Keys.OfType<T>().ToList();
        }

        public int GetSyncedItemCount(DataAccessPolicy policy)
        {
            lock (_dataAccessLock)
            {
                // Counts stored entries directly, without decoding, the consistency check or
                // cancelled-entry filtering, so it can differ from the number of keys
                // GetSyncedItems returns.
                return _storage.GetCount(policy);
            }
        }

        /// <summary>
        /// Loads every entry. It runs the disk consistency check only when fresh data was loaded
        /// and accuracy was requested. It then drops entries cancelled in the sibling
        /// ".fenretoDeleted" record. A DataAccessException is logged, and whatever was built so
        /// far is returned, which may be an empty dictionary.
        /// </summary>
        public IDictionary<IMediaRef, ISyncedItem> GetSyncedItems(DataAccessPolicy policy)
        {
            lock (_dataAccessLock)
            {
                IDictionary<IMediaRef, ISyncedItem> items = new Dictionary<IMediaRef, ISyncedItem>();
                try
                {
                    // Materialised into a list so that version upgrades can rewrite the entries in
                    // place before decoding.
                    var transactionsFromFile = _storage.GetDataObjects(policy).ToList();
                    IDictionary<IMediaRef, int> idCount;
                    IntegerMediaId lastIdWithPath;
                    // Only the main record resolves paths and records the last id with a path; the
                    // deleted record is read without either.
                    items = CreateSyncedItemsDictionary(_storage, transactionsFromFile, out idCount, out lastIdWithPath, true);

                    if (_storage.NewDataLoaded && policy == DataAccessPolicy.GuaranteeAccuracyOfData)
                    {
                        // The id stays null when no entry has a stored path, and the check is then
                        // skipped.
                        if (lastIdWithPath != null)
                        {
                            EnsureTransactionFileIsConsistent(lastIdWithPath, items);
                        }
                    }

                    var deletedFiles = TransactionFileDeletedFile;
                    if (deletedFiles.Exists)
                    {
                        // A fresh accessor is obtained from DataAccessFactory for the deleted
                        // record on each call that finds the file.
                        var fenretoDeletedAccessor = DataAccessFactory.GetDataAccess<SyncTransactionInfo>(InfoType.SyncTransactions, deletedFiles.ToString());
                        var transactionsFromDeletedFile = fenretoDeletedAccessor.GetDataObjects(policy).ToList();
                        IDictionary<IMediaRef, int> fenretoDeletedIdCount;
                        IntegerMediaId fenretoLastIdWithPath;
                        var fenretoDeletedItems = CreateSyncedItemsDictionary(fenretoDeletedAccessor, transactionsFromDeletedFile, out fenretoDeletedIdCount, out fenretoLastIdWithPath, false);

                        // Filtering needs entries on both sides; an empty deleted record leaves
                        // items untouched.
                        if (items.Count > 0 && 
                            fenretoDeletedItems.Count > 0)
                        {
                            FilterCancelledItemsFromWms(ref items, idCount, fenretoDeletedIdCount);
                        }
                    }
                }
                catch (DataAccessException e)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_SYNCH_LOCAL_IO_ERROR);
                }

                return items;
            }
        }

        /// <summary>
        /// Upgrades the infos in memory if the storage reports an older version, then decodes each
        /// entry. A later entry with the same id replaces an earlier one in the dictionary. idCount
        /// stores occurrences minus one: the first sighting stores 0, the second 1. lastIdWithPath
        /// ends as the last entry, in file order, with a non-empty path, and only when getLastId is
        /// true.
        /// </summary>
        private IDictionary<IMediaRef, ISyncedItem> CreateSyncedItemsDictionary(IDataAccessApi<SyncTransactionInfo> fenretoStorage, IList<SyncTransactionInfo> transactionInfos, out IDictionary<IMediaRef, int> idCount, out IntegerMediaId lastIdWithPath, bool getLastId)
        {
            IDictionary<IMediaRef, ISyncedItem> fenretoItems = new Dictionary<IMediaRef, ISyncedItem>();
            idCount = new Dictionary<IMediaRef, int>();
            lastIdWithPath = null;

            if (!fenretoStorage.IsDataAtCurrentVersion())
            {
                UgradeDataToCurrentVersion(transactionInfos);
            }

            foreach (var info in transactionInfos)
            {
                IntegerMediaId id;
                IMediaRef parentId;
                if (TryGetIntegerMediaId(info, out id, out parentId))
                {
                    IFullPath fullPath = null;
                    if (getLastId &&
                        !string.IsNullOrEmpty(info.FilePath))
                    {
                        fullPath = GetFullPathFromTransactionPath(info.FilePath, info.MediaType);
                        lastIdWithPath = id;
                    }

                    // fullPath stays null when paths are not resolved or the stored path is empty.
                    fenretoItems[id] = new SyncedItem(fullPath, parentId, info);

                    int count;
                    // Trace: an id seen three times leads to TryGetValue failing first (stored 0),
                    // then 1, then 2.
                    if (idCount.TryGetValue(id, out count))
                    {
                        ++count;
                    }
                    idCount[id] = count;
                }
            }
            return fenretoItems;
        }

        /// <summary>
        /// Removes an id from items when the deleted record also holds it and its main-record count
        /// is not above its deleted-record count. Example: two main occurrences (count 1) against
        /// two deleted ones (count 1) removes it. Three main occurrences (count 2) against two
        /// deleted keeps it. Removal runs in a second loop because items cannot change while its
        /// Keys are being enumerated.
        /// </summary>
        private static void FilterCancelledItemsFromWms(ref IDictionary<IMediaRef, ISyncedItem> items, IDictionary<IMediaRef, int> fenretoIdCount, IDictionary<IMediaRef, int> fenretoDeletedIdCount)
        {
            IDictionary<IntegerMediaId, bool> idToRemove = new Dictionary<IntegerMediaId, bool>();
            foreach (IntegerMediaId key in items.Keys)
            {
                int itemCount;
                fenretoIdCount.TryGetValue(key, out itemCount);

                int deletedItemCount;
                if (fenretoDeletedIdCount.TryGetValue(key, out deletedItemCount) &&
                    itemCount <= deletedItemCount &&
                    !idToRemove.Keys.Contains(key))
                {
                    idToRemove.Add(key, true);
                }
            }

            foreach (IntegerMediaId key in idToRemove.Keys)
            {
                items.Remove(key);
            }
        } 
        #endregion

        #region Paths/Filesystem

        /// <summary>
        /// All-or-nothing: the first entry whose token is not in the source's token set clears the
        /// list and returns it empty. It reads with GuaranteeAccuracyOfData but without the lock or
        /// any version upgrade. A DataAccessException is logged, and the paths gathered so far are
        /// returned.
        /// </summary>
        public IList<IFullPath> GetPathsForMediaSource(MediaSource mediaSource)
        {
            var paths = new List<IFullPath>();
            var mediaSourceTokens = GetMediaSourceTokens(mediaSource);
            try
            {
                var transactionsFromFile = _storage.GetDataObjects(DataAccessPolicy.GuaranteeAccuracyOfData);
                foreach (var transaction in transactionsFromFile)
                {
                    if ((mediaSourceTokens.Contains(transaction.MediaType)))
                    {
                        paths.Add(GetFullPathFromTransactionPath(transaction.FilePath, transaction.MediaType));
                    }
                    else
                    {
                        paths.Clear();
                        return paths;
                    }
                }
            }
            catch (DataAccessException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_SYNCH_LOCAL_IO_ERROR);
            }

            return paths;
        }

        public DataCommand GetTransactionFileCommand()
        {
            lock (_dataAccessLock)
            {
                return _storage.GetCommitCommand();
            }
        }

        public IFilePath TransactionFilePath
        {
            get { return _transactionFilePath; }
        }

        /// <summary>
        /// Built from the full OriginalPath with a "bak" extension. The import subclass treats its
        /// existence as a sign of an interrupted import.
        /// </summary>
        public IFilePath TransactionFileBackupPath
        {
            get
            {
                return _transactionFilePath.Parent.ChildFileWithExtension(_transactionFilePath.OriginalPath, "bak");
            }
        }

        public IFilePath TransactionFileDeletedFile
        {
            get
            {
                // The deleted record sits next to the main one, with the same base name and the
                // "fenretoDeleted" extension.
                return _transactionFilePath.Parent.ChildFileWithExtension(_transactionFilePath.FileNameWithoutExtension, "fenretoDeleted");
            }
        }

        /// <summary>
        /// List, import-folder and library-folder tokens resolve to folders under the media root,
        /// and every other token resolves to a file. The import subclass replaces this with
        /// absolute paths.
        /// </summary>
        protected virtual IFullPath GetFullPathFromTransactionPath(string path, char mediaType)
        {
            ITransactionPath transactionPath;

            switch (mediaType)
            {
                case FsdsListTransactionToken:
                case ImportFolderTransactionToken:
                case FsdsLibraryFolderTransactionToken:
                    transactionPath = new RelativeTransactionPath<IFolderPath>(path, _mediaRootPath);
                    break;
                default:
                    transactionPath = new RelativeTransactionPath<IFilePath>(path, _mediaRootPath);
                    break;                
            }

            return transactionPath.FullPath;
        }
        
        protected virtual string GetTransactionPathFromFullPath(IFullPath fullPath)
        {
            // The inverse of GetFullPathFromTransactionPath, turning a full path into its stored
            // string form.
            var path = new RelativeTransactionPath<IFullPath>(fullPath);
            return path.ToString();
        }

        #endregion

        private void UgradeDataToCurrentVersion(IList<SyncTransactionInfo> infosFromFile)
        {
            if (_storage.CurrentDataVersion.MajorVersion == 3)
            {
                UpgradeFromVersion3ToVersion6(infosFromFile);
                UpgradeFromVersion600ToVersion601(infosFromFile);
            }

            if (_storage.CurrentDataVersion == new VersionInfo("6.0.0.0"))
            {
                UpgradeFromVersion600ToVersion601(infosFromFile);
            }
        }

        private void UpgradeFromVersion600ToVersion601(IList<SyncTransactionInfo> infosFromFile)
        {
            foreach (var info in infosFromFile)
            {
                if (info.MediaType == VideoTransactionToken)
                {
                    // Rewrites the legacy video token to the file-item token taken from
                    // _mediaToken.
                    info.MediaType = _mediaToken[typeof(IFsdsFileItem)];
                }
            }
        }
        
        /// <summary>
        /// Sets ParentMediaId on file-item and library-folder entries to the MediaId of a list
        /// whose folder is an ancestor of the entry's path. If several lists match, the last match
        /// in the dictionary's enumeration wins. Entries under no list keep their old parent.
        /// Example: a track under a list folder whose entry has MediaId 7 gets ParentMediaId 7.
        /// </summary>
        private void UpgradeFromVersion3ToVersion6(IList<SyncTransactionInfo> infosFromFile)
        {
            IDictionary<SyncTransactionInfo, IFolderPath> parentInfoPairs = new Dictionary<SyncTransactionInfo, IFolderPath>();
            foreach (SyncTransactionInfo info in infosFromFile)
            {
                if (info.MediaType == _mediaToken[typeof(IntegerFsdsListId)])
                {
                    parentInfoPairs.Add(info, (IFolderPath)(GetFullPathFromTransactionPath(info.FilePath, info.MediaType)));
                }
            }

            IFullPath childPath;
            foreach (var info in infosFromFile)
            {
                if (info.MediaType == _mediaToken[typeof(IntegerFsdsFileItemId)] ||
                    info.MediaType == _mediaToken[typeof(IntegerLibraryFolderId)])
                {
                    foreach (var t in parentInfoPairs)
                    {
                        childPath = GetFullPathFromTransactionPath(info.FilePath, info.MediaType);
                        if (FolderPath.IsAncestor(childPath, t.Value))
                        {
                            info.ParentMediaId = t.Key.MediaId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases the storage once; the null check makes later calls leave it alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_storage != null)
                {
                    _storage.Dispose();
                    _storage = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
