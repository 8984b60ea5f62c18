/*
 * Keeps an in-memory index of a folder-based media library: lists keyed by list id, file items
 * keyed by media ref, and the library folders between them. Derived classes supply file discovery,
 * item creation and per-file info gathering. A folder is scanned by ValidateFolder into an
 * FsdsAddFolderResult. AddValidatedList or AddListToLibrary then registers its items, folders and
 * list, and AddValidatedList also records the folder in the session. Single files come and go
 * through AddFileItemToLibraryAndList and RemoveFileItemFromLibraryAndList, and adds queue info
 * operations on the shared updater. Three locks guard the state, collection reads return
 * snapshots, and the size total is cached and marked dirty on every change.
 */
namespace Torrora.Media.Source
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Torrora.Common.Filesystem;
    using Torrora.Common.Filesystem.StreamBuilders;
    using Torrora.Common.Utilities;
    using CalneVio.Services.Tasks;
    using Torrora.Media.Common;
    using Torrora.Media.FileSystem;
    using Torrora.Application.Logging;
    using Torrora.Application.Utilities.Constants;

    public abstract class FsdsLibrary : DisposableBase, IFsdsLibrary
    {
        /// <summary>
        /// Shared info updater that queues and runs per-list tasks filling in file item details; a
        /// copy reuses the source library's instance.
        /// </summary>
        protected readonly IFsdsFileItemInfoUpdater _fileItemInfoUpdater;
        /// <summary>
        /// Checked between files during bulk loads so a load can be cancelled; a copy keeps this
        /// default token because only the loading constructor replaces it.
        /// </summary>
        protected readonly ICancelable _libraryLoadTask = new CancelToken();
        protected IFolderLibrarySession _folderLibrarySession;
        /// <summary>
        /// Keyed by list id and guarded by _listsLock; a list is registered only after its file
        /// items have been added.
        /// </summary>
        protected readonly Dictionary<IntegerFsdsListId, IFsdsList> _lists;
        /// <summary>
        /// Every file item of every list, keyed by id and guarded by _fileItemsLock; lists
        /// themselves are handed only the ids.
        /// </summary>
        protected Dictionary<IMediaRef, IFsdsFileItem> _fileItems;
        /// <summary>
        /// Total from the last recount in SizeInBytes, valid only while _isSizeDirty is false.
        /// </summary>
        private long _cachedSize;
        /// <summary>
        /// Starts true so the first read of SizeInBytes counts; InvalidateSizeCache sets it back
        /// after each change.
        /// </summary>
        private bool _isSizeDirty = true;
        /// <summary>
        /// True only for a library built by the cloning constructor; Dispose then leaves the shared
        /// session and updater alone.
        /// </summary>
        private readonly bool _isCopy;

        /// <summary>
        /// Copies every item from the source library's lists into new items with the same ids, then
        /// copies their public property values across. The lists and library folders themselves, the
        /// session and the info updater are shared with the source library, which alone disposes them.
        /// </summary>
        protected FsdsLibrary(IFsdsLibrary libraryToClone)
        {
            this._isCopy = true;
            this._folderLibrarySession = libraryToClone.FolderLibrarySession;
            // The source must be an FsdsLibrary, otherwise this cast throws InvalidCastException.
            this._fileItemInfoUpdater = ((FsdsLibrary)libraryToClone)._fileItemInfoUpdater;
            this._lists = new Dictionary<IntegerFsdsListId, IFsdsList>();
            this._fileItems = new Dictionary<IMediaRef, IFsdsFileItem>();
            this._libraryFolders = new Dictionary<IntegerLibraryFolderId, ILibraryFolder>();
            this.SupportedExtensions = libraryToClone.SupportedExtensions;

            // The source's folders are taken by reference, through the ILibraryFolder branch of
            // its GetMediaItems.
            foreach (var folder in libraryToClone.GetMediaItems<ILibraryFolder>())
            {
                this._libraryFolders[folder.Id] = folder;
            }

            foreach (var list in libraryToClone.Lists)
            {
                this._lists[list.Id] = list;
                foreach (IFsdsFileItem fileItem in list.Items)
                {
                    // The id passes through `as`, so an id of another type reaches GetNewFileItem
                    // as null, while the dictionary key below still uses the original id.
                    var itemToAdd = this.GetNewFileItem(fileItem.FilePath, list, fileItem.ParentLibraryFolder, fileItem.Id as IntegerFsdsFileItemId);

                    ObjectUpdater.UpdatePublicProperties(itemToAdd, fileItem);

                    // Unlike the indexer assignments elsewhere, Add throws ArgumentException if
                    // two lists of the source share a file item id.
                    this._fileItems.Add(fileItem.Id, itemToAdd);
                }
            }
        }

        protected FsdsLibrary(
            IFolderLibrarySession folderLibrarySession,
            ICancelable libraryLoadTask,
            IFsdsFileItemInfoUpdater fileItemInfoUpdater,
            IEnumerable<string> supportedExtensions)
        {
            _folderLibrarySession = folderLibrarySession;
            _fileItemInfoUpdater = fileItemInfoUpdater;
            _lists = new Dictionary<IntegerFsdsListId, IFsdsList>();
            _fileItems = new Dictionary<IMediaRef, IFsdsFileItem>();
            _libraryFolders = new Dictionary<IntegerLibraryFolderId, ILibraryFolder>();
            // Bulk adds check this token before each file, so the caller can stop a load part-way.
            this._libraryLoadTask = libraryLoadTask;
            SupportedExtensions = supportedExtensions;
        }

        #region IFsdsLibrary Members - Public

        public IFolderLibrarySession FolderLibrarySession
        {
            get { return _folderLibrarySession; }
        }

        public IEnumerable<IFsdsList> Lists
        {
            get
            {
                // NOTE: Because this public property is retrieving the list of lists without any synchronization, it could return an incomplete list if the underlying list is currently
                // being modified.  So to ensure we return a "correct" list, we need to synchronize when buildings the return list.
                List<IFsdsList> allLists;
                lock(_listsLock) 
                {
                    allLists = _lists.Values.ToList();
                }
                return allLists;
            }
        }

        public IEnumerable<IFsdsFileItem> FileItems
        {
            get
            {
                // A snapshot, as for Lists, because the folder watcher thread adds and removes file
                // items while callers enumerate them.
                lock (_fileItemsLock)
                {
                    return _fileItems.Values.ToList();
                }
            }
        }

        /// <summary>
        /// Sums file sizes over a FileItems snapshot on the first read after a change; files whose
        /// size can't be read add nothing. For items of 100 and 250 bytes plus one unreadable file
        /// the total is 350, cached until the next InvalidateSizeCache.
        /// </summary>
        public long SizeInBytes
        {
            get
            {
                if (_isSizeDirty)
                {
                    long size = 0;
                    long itemSize;

                    foreach (var item in FileItems)
                    {
                        if (item.Location.TryGetFileSizeInBytes(out itemSize))
                        {
                            size += itemSize;
                        }
                    }
                    _cachedSize = size;
                    _isSizeDirty = false;
                }

                return _cachedSize;
            }
        }

        public long GetSizeInBytes()
        {
            return SizeInBytes;
        }

        public FileInfoStatus GetFileInfoStatus()
        {
            return _fileItemInfoUpdater.GetInProgressFileInfoStatus();
        }

        public IEnumerable<string> SupportedExtensions { get; private set; }

        protected void StartFileItemInfoProcessing()
        {
            _fileItemInfoUpdater.UpdateInfoOnLibraryLoad(_folderLibrarySession.MediaSource);
        }

        /// <summary>
        /// Uses the cached total when it is current; otherwise scans a snapshot and stops at the
        /// first file with a positive size, without refreshing the cache. A library holding only
        /// empty or unreadable files gives false.
        /// </summary>
        public bool HasContent()
        {
            if (!_isSizeDirty)
            {
                return _cachedSize > 0L;
            }

            foreach (var current in this.FileItems)
            {
                long sizeInBytes;
                if (current.Location.TryGetFileSizeInBytes(out sizeInBytes) && (sizeInBytes > 0L))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsCached
        {
            get { return false; }
        }

        /// <summary>
        /// Called after each add or removal of file items, so the next SizeInBytes read recounts.
        /// </summary>
        internal void InvalidateSizeCache()
        {
            _isSizeDirty = true;
            _cachedSize = 0;
        }

        #endregion

        #region IMediaItem Members - Public

        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Reads the explicit IMediaItem.Id, which is the session's LibraryId, and gives null when
        /// that id isn't an IntegerLibraryId.
        /// </summary>
        new public IntegerLibraryId Id
        {
            get { return ((IMediaItem)this).Id as IntegerLibraryId; }
        }

        #endregion

        #region IIdResolver Members - Public

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an unknown id, the case where TryResolve returns
        /// false.
        /// </summary>
        public IFsdsFileItem Resolve(IMediaRef id)
        {
            IFsdsFileItem ret;
            if (!TryResolve(id, out ret))
            {
                throw new ArgumentOutOfRangeException("id");
            }

            return ret;
        }

        public IFsdsList Resolve(IntegerFsdsListId id)
        {
            IFsdsList ret;
            if (!TryResolve(id, out ret))
            {
                throw new ArgumentOutOfRangeException("id");
            }

            return ret;
        }

        /// <summary>
        /// Looks up under the lock so the read doesn't overlap the watcher thread adding or
        /// removing items.
        /// </summary>
        public bool TryResolve(IMediaRef id, out IFsdsFileItem videoFound)
        {
            lock (_fileItemsLock)
            {
                return (_fileItems.TryGetValue(id, out videoFound));
            }
        }

        public bool TryResolve(IntegerFsdsListId id, out IFsdsList videolistFound)
        {
            IFsdsList list;
            var ret = false;
            lock (_listsLock)
            {
                ret = _lists.TryGetValue(id, out list);
                videolistFound = list;
                return ret;
            }
        }

        #endregion

        #region IMediaItemProvider Members (via IFsdsLibrary) - Public

        /// <summary>
        /// Lazy iterator: nothing is read until enumeration, and each branch takes its own snapshot
        /// at that point. A T that satisfies several branches yields from each in turn: file items,
        /// then lists, then folders.
        /// </summary>
        public IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem
        {
            if (typeof(IFsdsFileItem).IsAssignableFrom(typeof(T)))
            {
                foreach (var item in FileItems)
                {
                    yield return item as T;
                }
            }

            if (typeof(IFsdsList).IsAssignableFrom(typeof(T)))
            {
                IList<IFsdsList> allLists;
                lock(_listsLock)
                {
                    allLists = _lists.Values.ToList();
                }

                foreach (var item in allLists)
                {
                    yield return item as T;
                }
            }

            // Folders are guarded by _fileItemsLock rather than _listsLock, so that lock is taken
            // for their snapshot.
            if (typeof(ILibraryFolder).IsAssignableFrom(typeof(T)))
            {
                IList<ILibraryFolder> allFolders;
                lock (_fileItemsLock)
                {
                    allFolders = _libraryFolders.Values.ToList();
                }

                foreach (var item in allFolders)
                {
                    yield return item as T;
                }
            }
        }

        /// <summary>
        /// Leaf items are exactly the file items; lists and folders are never returned here.
        /// </summary>
        public IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
        {
            foreach (var fileItem in FileItems)
            {
                yield return fileItem;
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of the id. Null, an id not present, or an id of a type
        /// other than the three handled gives null instead of throwing.
        /// </summary>
        public IMediaItem this[IMediaRef mediaItemId]
        {
            get
            {
                if (mediaItemId == null)
                {
                    return null;
                }
                else if (mediaItemId is IntegerFsdsFileItemId)
                {
                    var id = mediaItemId as IntegerFsdsFileItemId;
                    IFsdsFileItem retVal;
                    lock (_fileItemsLock)
                    {
                        _fileItems.TryGetValue(id, out retVal);
                    }

                    return retVal;
                }
                else if (mediaItemId is IntegerFsdsListId)
                {
                    var id = mediaItemId as IntegerFsdsListId;
                    IFsdsList retVal;
                    lock (_listsLock)
                    {
                        _lists.TryGetValue(id, out retVal);
                    }

                    return retVal;
                }
                else if (mediaItemId is IntegerLibraryFolderId)
                {
                    var id = mediaItemId as IntegerLibraryFolderId;
                    ILibraryFolder retVal;
                    lock (_fileItemsLock)
                    {
                        _libraryFolders.TryGetValue(id, out retVal);
                    }

                    return retVal;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        #region IMediaItemProvider Members - Hidden implementations

        /// <summary>
        /// The library's own id comes from the session, so a copy that shares the session reports
        /// the same id as its source.
        /// </summary>
        IMediaRef IMediaItem.Id
        {
            get { return _folderLibrarySession.LibraryId; }
        }

        public ILocation Location
        {
            get { return null; }
        }

        public bool IsAllItemsProvider
        {
            get { return false; }
        }

        #endregion

        #region Public / Internal Methods 
        
        /// <summary>
        /// True only when the entry stored under the list's id is this same instance; a different
        /// list object with an equal id gives false.
        /// </summary>
        protected bool ListIsInLibrary(IFsdsList list)
        {
            Validate.ParamNotNull(list, "list");

            bool retVal = false;
            lock(_listsLock)
            {
                if(list != null && _lists.ContainsKey(list.Id) && (_lists[list.Id] == list))
                {
                    return true;
                }
            }

            return retVal;
        }

        public bool CategorizeFileItem(IFsdsFileItem fileItem)
		{
			CategorizePictureHelper(fileItem as FsdsFileItem);
			return true;
        }

        public bool UpdateFileItemCategorization(IFsdsFileItem source, IFsdsFileItem destination)
        {
            return false;
        }

        private void CategorizePictureHelper(FsdsFileItem fileItem)
        {
        }


        #endregion

        #region Public / Internal / Private Methods

        /// <summary>
        /// isFileItem skips the extension check. For a file reported by creation,
        /// WaitForExclusiveLock must succeed first; if it returns false because the file is gone or
        /// the wait failed, nothing is added.
        /// </summary>
        public void AddFileItemToLibraryAndList(IFilePath filePath, IFsdsList list, bool isFileItem, bool isFromFileCreation)
        {
            if (isFileItem || IsSupportedFileItemType(filePath))
            {
                // If this was detected as a new file, then wait for an exclusive file lock before proceeding
                if (isFromFileCreation && !WaitForExclusiveLock(filePath, -1))
                {
                    return;
                }

                // The list's info task is waited on before the add, and RunSetFileItemInfoTask
                // starts it again afterwards so the operation queued by the add gets run.
                _fileItemInfoUpdater.WaitForInfoTaskEnded(list, "SetFileItemInfoOnAddSingleFileItem");
                AddFileItemToLibraryAndList(filePath, list);
                _fileItemInfoUpdater.RunSetFileItemInfoTask(list, 0);
            }
        }

        /// <summary>
        /// Scans the list's folder and adds each supported file. A cancel request throws from
        /// ThrowIfCancelRequested and leaves the files already added in place.
        /// </summary>
        internal void AddFileItemsToLibraryAndList(IFsdsList list, bool includeSubfolders)
        {
            foreach (var file in GetSupportedFilesInFolder(list.FolderPath, includeSubfolders))
            {
                _libraryLoadTask.ThrowIfCancelRequested();

                AddFileItemToLibraryAndList(file, list);
            }
        }

        /// <summary>
        /// Used for items already built during validation; each is stored under its id first,
        /// because the private overload only proceeds for items it can resolve.
        /// </summary>
        internal void AddFileItemsToLibraryAndList(IFsdsList list, IEnumerable<IFsdsFileItem> fileItems)
        {
            foreach (var item in fileItems)
            {
                _libraryLoadTask.ThrowIfCancelRequested();

                lock (_fileItemsLock)
                {
                    _fileItems[item.Id] = item;
                }
                AddFileItemToLibraryAndList(item, list);
            }
        }

        /// <summary>
        /// Paths that fail validation are skipped silently. The id comes from the path and list id,
        /// the same derivation RemoveFileItemFromLibraryAndList uses, so a later removal finds the
        /// item. Building the item also registers its parent folders.
        /// </summary>
        protected void AddFileItemToLibraryAndList(IFilePath filePath, IFsdsList list)
        {
            if (filePath.ValidatePath() != PathValidationResult.Ok)
            {
                return;
            }

            var fileItem = GetFileItem(filePath, list, IntegerFsdsFileItemId.GetMediaFolderItemIdFromFile(filePath, list.Id));
            lock (_fileItemsLock)
            {
                _fileItems[fileItem.Id] = fileItem;
            }
            AddFileItemToLibraryAndList(fileItem, list);
        }

        /// <summary>
        /// Proceeds only when the item is already in _fileItems. It then gives the list the id,
        /// dirties the size cache and, unless the path is a web path, queues a non-forced info
        /// operation on the list's info task.
        /// </summary>
        private void AddFileItemToLibraryAndList(IFsdsFileItem fileItem, IFsdsList list)
        {
            Operation fileInfoOperation = null;
            if (TryResolve(fileItem.Id, out _))
            {
                list.AddFileItem(fileItem.Id, true);
                InvalidateSizeCache();

                // Re-resolves so the queued operation works on the instance stored under this id.
                fileItem = Resolve(fileItem.Id);
                if (fileItem.FilePath.PathType != PathType.Web)
                {
                    _fileItemInfoUpdater.AddOperationToInfoTask(list, fileInfoOperation ?? (fileInfoOperation = new Operation(() => GetFileItemInformation(fileItem, list, false))));
                }
            }
        }

        /// <summary>
        /// Puts one operation per item on the updater's expedited task and then runs that task;
        /// items that no longer resolve are skipped. Each item's Owner must be an IFsdsList or the
        /// cast throws.
        /// </summary>
        public void ExpediteFileInfoStatusForItems(IList<IFsdsFileItem> items)
        {
            var expeditedInfoTask = _fileItemInfoUpdater.GetExpeditedInfoTask();
            foreach (var item in items)
            {
                var currentItem = item;
                if (TryResolve(item.Id, out _))
                {
                    var list = (IFsdsList)item.Owner;

                    expeditedInfoTask.AddOperation(new Operation(() => this.GetFileItemInformation(currentItem, list, false)));
                }
            }

            _fileItemInfoUpdater.RunExpeditedItemInfoTask();
        }

        protected abstract bool IsSupportedFileItemType(IFilePath filePath);

        /// <summary>
        /// Also used by FolderHasFileItems, which asks only for the first result, so an
        /// implementation that enumerates lazily stops early there.
        /// </summary>
        protected abstract IEnumerable<IFilePath> GetSupportedFilesInFolder(IFolderPath folder, bool includeSubfolders);

        /// <summary>
        /// forceRescan is false in every call made from this class.
        /// </summary>
        protected abstract void GetFileItemInformation(IFsdsFileItem fileItem, IFsdsList list, bool forceRescan);

        /// <summary>
        /// Only creates the item; callers store it in _fileItems and add it to the list.
        /// </summary>
        protected abstract IFsdsFileItem GetNewFileItem(IFilePath filePath, IFsdsList list, ILibraryFolder parentFolder, IntegerFsdsFileItemId id);

        #endregion

        #region List Methods (Add/Remove/Update/Validate)

        /// <summary>
        /// The result must carry no failure reason, else Validate throws ArgumentException. Order:
        /// wait for the list's thumbnail task, add items and list in memory, record the folder in
        /// the session and commit, then start the info task. The list's folder path must be an
        /// ILibraryFolder for the cast.
        /// </summary>
        public FsdsAddFolderResult AddValidatedList(FsdsAddFolderResult folder)
        {
            Validate.AssertIsTrue<ArgumentException>(folder.FailureReason == AddFolderFailureReason.None);

            _fileItemInfoUpdater.WaitForInfoTaskEnded(folder.AddedList, "AddFolderSetThumbnailTask");

            AddValidatedListToLibrary(folder);

            var listFolderPath = (ILibraryFolder)folder.AddedList.FolderPath;
            _folderLibrarySession.Add((IntegerMediaId)folder.AddedList.Id, folder.AddedList.FolderPath, listFolderPath.IncludeSubfolders, listFolderPath.IsShared);

            _folderLibrarySession.Commit();

            _fileItemInfoUpdater.RunSetFileItemInfoTask(folder.AddedList, 0);
            return folder;
        }

        /// <summary>
        /// Builds a fresh list for the folder and scans it without adding anything to the library;
        /// the result carries either a failure reason or the list with its file items.
        /// </summary>
        public FsdsAddFolderResult ValidateFolder(ILibraryFolder libraryFolder)
        {
            IFsdsList newList = GetNewListFromLibraryFolder(libraryFolder);
            return ValidateList(newList, libraryFolder.IncludeSubfolders);
        }

        protected abstract IFsdsList GetNewListFromLibraryFolder(ILibraryFolder libraryFolder);

        /// <summary>
        /// Returns false if this exact list instance isn't in the library. Under _removeLock it
        /// cancels the list's info task, removes the list from the session and commits, then drops
        /// the list, its file items and every folder whose ParentListId is the list's id.
        /// </summary>
        public bool RemoveList(IFsdsList list)
        {
            bool retVal;

            lock(_removeLock)
            {
                if(!ListIsInLibrary(list))
                {
                    return false;
                }

                _fileItemInfoUpdater.CancelInfoTask(list);

                _folderLibrarySession.Remove(list.Id);
                _folderLibrarySession.Commit();

                lock(_listsLock)
                {
                    retVal = _lists.Remove(list.Id);
                }

                // The list's file items and folders leave the library with it.
                foreach (var item in list.Items)
                {
                    lock (_fileItemsLock)
                    {
                        _fileItems.Remove(item.Id);
                    }
                }
                lock (_fileItemsLock)
                {
                    // ToList copies the matches first, because removing from the dictionary while
                    // enumerating its Values would throw.
                    foreach (var folder in _libraryFolders.Values.Where(folder => list.Id.Equals(folder.ParentListId)).ToList())
                    {
                        _libraryFolders.Remove(folder.Id);
                    }
                }
                InvalidateSizeCache();
            }
            return retVal;
        }

        /// <summary>
        /// Replaces the session entry, stores a fresh list built from the folder over any list with
        /// the same id, and commits after both; file items are left as they are.
        /// </summary>
        public void UpdateList(ILibraryFolder libraryFolder)
        {
            _folderLibrarySession.Remove(libraryFolder.Id);
            _folderLibrarySession.Add(libraryFolder.Id, libraryFolder, libraryFolder.IncludeSubfolders, libraryFolder.IsShared);

            IFsdsList list = GetNewListFromLibraryFolder(libraryFolder);

            lock(_listsLock)
            {
                _lists[list.Id] = list;
            }

            _folderLibrarySession.Commit();
        }

        /// <summary>
        /// Outcomes: an id already in _lists gives Duplicate, and a missing list succeeds with no
        /// items. An invalid folder path or a PathTooLongException gives SourcePathTooLong, and an
        /// UnauthorizedAccessException gives UnauthorizedException. Files whose own path fails
        /// validation are skipped without failing the folder.
        /// </summary>
        private FsdsAddFolderResult ValidateList(IFsdsList list, bool includeSubfolders)
        {
            bool listExists;
            lock (_listsLock)
            {
                listExists = _lists.ContainsKey(list.Id);
            }

            if (!listExists)
            {
                List<IFsdsFileItem> items = new List<IFsdsFileItem>();

                if (!list.IsMissing)
                {
                    if (list.FolderPath.ValidatePath() != PathValidationResult.Ok)
                    {
                        return new FsdsAddFolderResult(AddFolderFailureReason.SourcePathTooLong,
                                                         list.FolderPath);
                    }

                    try
                    {
                        foreach (IFilePath file in GetSupportedFilesInFolder(list.FolderPath, includeSubfolders))
                        {
                            if (file.ValidatePath() == PathValidationResult.Ok)
                            {
                                // GetFileItem already registers parent folders in _libraryFolders
                                // here, before the list itself is added.
                                var fileItem = GetFileItem(file, list,
                                                           IntegerFsdsFileItemId.GetMediaFolderItemIdFromFile(
                                                               file, list.Id));
                                items.Add(fileItem);
                            }
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, string.Format("Invalid video folder added:{0}", list.FolderPath));
                        return new FsdsAddFolderResult(AddFolderFailureReason.UnauthorizedException,
                                                         list.FolderPath);
                    }
                    catch (PathTooLongException)
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, string.Format("Invalid Path added - path too long: {0}", list.FolderPath));
                        return new FsdsAddFolderResult(AddFolderFailureReason.SourcePathTooLong,
                                                         list.FolderPath);
                    }
                }

                FsdsAddFolderResult folderAdded = new FsdsAddFolderResult(list);
                folderAdded.FileItems.AddRange(items);
                return folderAdded;
            }

            return new FsdsAddFolderResult(AddFolderFailureReason.Duplicate, list.FolderPath);
        }

        /// <summary>
        /// Validates and, only on success, adds the list and its items in memory; unlike
        /// AddValidatedList it neither touches the session nor starts the info task.
        /// </summary>
        protected FsdsAddFolderResult AddListToLibrary(ILibraryFolder libraryFolder)
        {
            FsdsAddFolderResult folderInfo = ValidateFolder(libraryFolder);

            // Once validated, can add the list and its items to the library.
            if (folderInfo.FailureReason == AddFolderFailureReason.None)
            {
                AddValidatedListToLibrary(folderInfo);
            }

            return folderInfo;
        }

        /// <summary>
        /// The list's info task is added first, so the items added next can queue operations on it.
        /// The duplicate check repeats ValidateList's because the list can be added between
        /// validation and this call. File items go in before the list is registered.
        /// </summary>
        private void AddValidatedListToLibrary(FsdsAddFolderResult folderResult)
        {
            _fileItemInfoUpdater.AddInfoTask(folderResult.AddedList, "_SetThumbnailTask");

            bool listExists;
            lock (_listsLock)
            {
                listExists = _lists.ContainsKey(folderResult.AddedList.Id);
            }

            if (!listExists)
            {
                if (!folderResult.AddedList.IsMissing)
                {
                    AddFileItemsToLibraryAndList(folderResult.AddedList, folderResult.FileItems);
                }

                lock(_listsLock)
                {
                    _lists[folderResult.AddedList.Id] = folderResult.AddedList;
                }
            }
        }

        #endregion

        #region File Handling Methods (Add/Remove/Media Type)

        /// <summary>
        /// The id is rebuilt from path and list id as on add. After the list drops the id, the
        /// parent folder is pruned upward while the disk shows it has no supported files. The item
        /// then leaves _fileItems and the size cache is dirtied.
        /// </summary>
        public void RemoveFileItemFromLibraryAndList(IFilePath filePath, IFsdsList list, bool removeFolderItemsEventHandled = false)
        {
            var fileItemId = IntegerFsdsFileItemId.GetMediaFolderItemIdFromFile(filePath, list.Id);
            list.RemoveFileItem(fileItemId);

            // Remove the LibraryFolder, if there are no FileItems underneath it
            var folderId = IntegerLibraryFolderId.GetLibraryFolderIdFromFolder(filePath.Parent, list.Id);
            ILibraryFolder folder;
            lock (_fileItemsLock)
            {
                _libraryFolders.TryGetValue(folderId, out folder);
            }

            if (folder != null)
            {
                RemoveFolderIfNecessary(folder, folder.IncludeSubfolders);
            }

            lock (_fileItemsLock)
            {
                if (_fileItems.ContainsKey(fileItemId))
                {
                    _fileItems.Remove(fileItemId);
                }
            }
            InvalidateSizeCache();
        }

        /// <summary>
        /// Removes the folder if it is empty on disk and repeats for its parent until a non-empty
        /// folder or the list's root folder. Deleting the last file in Root\A\B removes B, then A
        /// if empty, then Root if empty, and goes no further.
        /// </summary>
        private void RemoveFolderIfNecessary(ILibraryFolder folder, bool includeSubfolders)
        {
            if (folder != null &&
                !FolderHasFileItems(folder, includeSubfolders))
            {
                lock (_fileItemsLock)
                {
                    _libraryFolders.Remove(folder.Id);
                }

                if (!folder.IsRootListFolder)
                {
                    RemoveFolderIfNecessary(folder.ParentLibraryFolder, includeSubfolders);
                }
            }
        }

        /// <summary>
        /// Recurses up through Parent until the path equals the list's folder, building one
        /// LibraryFolder per level with the list's IncludeSubfolders. For root C:\Media and folder
        /// C:\Media\A\B it registers the root, then A under the root, then B under A. The instance
        /// first stored for an id is kept and returned.
        /// </summary>
        private ILibraryFolder GetParentLibraryFolder(IFolderPath folder, IFsdsList list)
        {
            var listFolderPath = (ILibraryFolder)list.FolderPath;

            // We must have a whole new LibraryFolder when the path has changed, because the LibraryFolder
            // points to a different Parent and IncludeSubfolders might be different.
            if (!folder.Equals(list.FolderPath))
            {
                var newLibraryFolder = new LibraryFolder(folder,
                                                         listFolderPath.IncludeSubfolders,
                                                         GetParentLibraryFolder(folder.Parent, list),
                                                         list.Id);
                // C# locks are reentrant, so AddFolderToLibrary taking the same lock again on this
                // thread does not block.
                lock (_fileItemsLock)
                {
                    AddFolderToLibrary(newLibraryFolder);
                    return _libraryFolders[newLibraryFolder.Id];
                }
            }
            lock (_fileItemsLock)
            {
                AddFolderToLibrary(listFolderPath);
                return _libraryFolders[listFolderPath.Id];
            }
        }

        private IFsdsFileItem GetFileItem(IFilePath filePath, IFsdsList list, IntegerFsdsFileItemId id)
        {
            ILibraryFolder parentFolder = GetParentLibraryFolder(filePath.Parent, list);

            IFsdsFileItem fileItem = GetNewFileItem(filePath, list, parentFolder, id);

            return fileItem;
        }

        private void AddFolderToLibrary(ILibraryFolder folder)
        {
            lock (_fileItemsLock)
            {
                if(!_libraryFolders.ContainsKey(folder.Id))
                {
                    _libraryFolders.Add(folder.Id, folder);
                }
            }
        }

        /// <summary>
        /// Checks the disk, not _fileItems: a folder that doesn't exist counts as empty, and each
        /// error caught below counts as having items so the folder is kept.
        /// </summary>
        private bool FolderHasFileItems(ILibraryFolder folder, bool includeSubfolders)
        {
            var videoHasItems = false;

            if (folder.Exists)
            {
                try
                {
                    // Enumerating a sufficient level of files in the folder should be enough to determine whether any media exists within the folder.
                    using (var enumer = GetSupportedFilesInFolder(folder, includeSubfolders).GetEnumerator())
                    {
                        videoHasItems = enumer.MoveNext();
                    }
                }
                catch (PathTooLongException)
                {
                    // Intentionally ignore, and assume media exists since we can't tell yet
                    videoHasItems = true;
                }
                catch (UnauthorizedAccessException)
                {
                    // Intentionally ignore, and assume media exists since we can't tell yet
                    videoHasItems = true;
                }
                catch (IOException)
                {
                    // Subfolders could at some point fill their allotted space on the remote when being written to, just ignore
                    // errors if these files appear during the enum.
                    videoHasItems = true;
                }
            }

            return videoHasItems;
        }

        /// <summary>
        /// Retries opening the file for reading while IOException is thrown, ticking the timer
        /// between attempts until it reports expiry. Returns false at once if the file no longer
        /// exists or any other exception occurs, which is logged.
        /// </summary>
        private bool WaitForExclusiveLock(IFilePath filePath, int timeoutInSeconds)
        {
            SimpleTimer timer = new SimpleTimer(timeoutInSeconds, 2000);
            while (true)
            {
                try
                {
                    if (filePath.Exists)
                    {
                        using (filePath.OpenRead()) { }
                        return true;
                    }
                    return false;
                }
                catch (IOException)
                {
                    if (timer.IsExpired)
                    {
                        return false;
                    }

                    timer.Tick();
                }
                catch (Exception exc)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(exc, LogConstants.LOG_ID_ALWAYS_LOG);
                    return false;
                }
            }
        }

        #endregion

        #region Later IFsdsLibrary members

        // Looks among the file items for a file path and among the lists for a folder path.
        public bool TryGetMediaItemByPath(IFullPath path, out IMediaItem foundMediaItem)
        {
            // A file path is matched against file item paths and any other path against list
            // folder paths, both over snapshots.
            foundMediaItem = path is IFilePath
                ? (IMediaItem)FileItems.FirstOrDefault(item => path.Equals(item.FilePath))
                : Lists.FirstOrDefault(list => path.Equals(list.FolderPath));
            return foundMediaItem != null;
        }

        /// <summary>
        /// An all-media list maps to this library's all-media list, and a matchable item to the
        /// first file item with an equal MatchSignature; anything else gives null.
        /// </summary>
        public IMediaItem FindMatchingMediaItem(IMediaItem mediaItem)
        {
            var mediaItemList = mediaItem as IMediaItemList;
            if (mediaItemList != null && mediaItemList.IsAllMediaList)
            {
                return GetAllMediaItemList();
            }

            var matchableItem = mediaItem as IMatchableMediaItem;
            return matchableItem == null ? null : FileItems.FirstOrDefault(item => item.MatchSignature.Equals(matchableItem.MatchSignature));
        }

        public IMediaItem GetAllMediaItemList()
        {
            return Lists.FirstOrDefault(list => list.IsAllMediaList);
        }

        /// <summary>
        /// Goes through the indexer, so null and unknown ids give false.
        /// </summary>
        bool IMediaLibrary.TryResolve(IMediaRef mediaItemId, out IMediaItem item)
        {
            item = this[mediaItemId];
            return item != null;
        }

        /// <summary>
        /// Reports a successful removal as one RemovedList change; if the list wasn't in the
        /// library, the args carry no changes.
        /// </summary>
        Torrora.Media.Library.LibraryStructureChangeEventArgs IFsdsLibrary.RemoveList(IFsdsList listToRemove)
        {
            var args = new Torrora.Media.Library.LibraryStructureChangeEventArgs();
            if (RemoveList(listToRemove))
            {
                args.DetectedListChanges.Add(new Torrora.Media.Library.ListStructureChange { ChangeType = Torrora.Media.Library.ListChangeType.RemovedList, ListId = listToRemove.Id });
            }
            return args;
        }

        // The lists of this library have no sub-lists, so there is no cache of them to drop.
        public void InvalidateSubListCache()
        {
        }

        #endregion

        #region Dispose / Finalize

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The session and the info updater are disposed with the library they were handed to; a
            // copy shares them with its source library and leaves them alone.
            if (disposing && !_isCopy)
            {
                _folderLibrarySession.Dispose();
                _fileItemInfoUpdater.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        // removeLock is a secondary lock to synchronize removal between the folder monitor thread and the UI thread
        // so we don't end up with an inconsistent state between the file item and folder
        private readonly object _removeLock = new object();
        /// <summary>
        /// Guards _lists. When _removeLock is also held it is taken first, and this class never
        /// holds this lock and _fileItemsLock at the same time.
        /// </summary>
        private object _listsLock = new object();
        // Guards the file items and library folders, which the folder watcher thread adds and
        // removes while other threads read them.
        private readonly object _fileItemsLock = new object();

        /// <summary>
        /// Guarded by _fileItemsLock and keyed by folder id; the first instance registered for an
        /// id is the one kept.
        /// </summary>
        private readonly Dictionary<IntegerLibraryFolderId, ILibraryFolder> _libraryFolders;
        protected bool _ensureCreatedFileExistence = false;
    }
}
