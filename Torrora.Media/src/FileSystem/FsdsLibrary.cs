/*
 * Keeps an in-memory media library built from watched folders: each top-level folder becomes a
 * list, and every supported file found under it becomes a file item. LoadLibrary reads the folders
 * stored in the folder library session and fills the lists in parallel. Each folder is walked
 * depth-first, its files are saved into the master item dictionary and into their list, and add
 * events are raised in delayed batches. Removal goes the other way: it drops items from the
 * dictionary, the match indexer and the thumbnail cache loader, then updates and commits the
 * session. Initialize must run before LoadLibrary, because loading also needs the thumbnail cache
 * loader.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.FilePathServices;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.FsdsItemCollection;
using Torrora.Media.Library;
using Torrora.Media.Metadata;
using Torrora.Media.RecordingSource;
using Torrora.Media.Thumbnails;
using Torrora.Media.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Constants = Torrora.Application.Utilities.Constants;
using System.IO;
using Torrora.Common.Utilities.Conversions;
using Torrora.Application.Logging;

namespace Torrora.Media.FileSystem
{
    /// <summary>
    /// Abstract base for a folder-backed library. Subclasses supply the file and list factories,
    /// the supported extensions, the type filter and the per-item status step. All state is shared
    /// between load threads and callers, and each collection is read or changed only under its
    /// matching lock object.
    /// </summary>
    public abstract class FsdsLibrary : DisposableBase, IFsdsLibrary
    {
        #region Protected Members

        /// <summary>
        /// Top-level lists keyed by list id, including the virtual all-items list. Child lists live
        /// inside these lists, not here. Guarded by _listsLock.
        /// </summary>
        protected readonly Dictionary<IntegerFsdsListId, IFsdsList> _libraryLists;

        // Shell Library path. Null if platform does not support Shell Library.
        protected string _associatedShellLibrary;

        private readonly IThumbnailCacheLoaderFactory<IDiscreteMediaItem> _thumbnailCacheLoaderFactory;
        private readonly IThumbnailDatabase _thumbnailDatabase;
        private readonly IThumbnailService _thumbnailService;

        /// <summary>
        /// These are public delegate fields rather than events, so callers can assign to them
        /// directly; Eventer.Raise is given the current delegate value each time one is raised.
        /// </summary>
        public EventHandler<FsdsItemsAddedRemovedEventArgs> LibraryFolderItemsAdded;
        public EventHandler<FsdsItemsAddedRemovedEventArgs> LibraryFolderItemsRemoved;
        public EventHandler<FsdsFolderAddedEventArgs> LibraryFolderUpdated;
        public EventHandler<FsdsFolderAddedEventArgs> LibrarySubFoldersAdded;
        public EventHandler<FsdsFolderAddedEventArgs> LibraryTopLevelFoldersAdded;

        protected IFolderPath _associatedShellFolder;
        /// <summary>
        /// Total bytes of all file items. It is valid only while _isSizeDirty is false.
        /// </summary>
        private long _cachedSize;
        protected CancellationToken _cancellationToken;
        protected bool _ensureCreatedFileExistence;
        /// <summary>
        /// Master table of file items keyed by item id. The id is derived from the file path and
        /// the id of the list that directly contains the file. Guarded by _fileItemsLock.
        /// </summary>
        protected Dictionary<IMediaRef, IFsdsFileItem> _fileItems;
        protected IFolderLibrarySession _folderLibrarySession;

        // Protects against loader updates if this object is in the process of being disposed.
        private readonly object _disposedLock = new object();

        // The master list of File Items in the library, indexed by their ids.
        private readonly object _fileItemsLock = new object();
        /// <summary>
        /// Lets FindMatchingMediaItem find a stored item that matches a visual item from elsewhere.
        /// Items are added, updated and removed here in step with _fileItems.
        /// </summary>
        private readonly MediaItemMatchIndexer<IVisualMediaItem> _indexer = new MediaItemMatchIndexer<IVisualMediaItem>();

        /// <summary>
        /// Guards _libraryLists and the sublist cache. RemoveList takes it after _removeLock and
        /// after _fileItemsLock has been released.
        /// </summary>
        private readonly object _listsLock = new object();
        /// <summary>
        /// Serialises whole-list removals so that two RemoveList calls cannot interleave their
        /// library, list and session updates.
        /// </summary>
        private readonly object _removeLock = new object();
        /// <summary>
        /// Set by Initialize only when the library is not yet disposed. LoadLibrary refuses to run
        /// while it is false.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Starts dirty, so the first GetSizeInBytes or HasContent call scans the files.
        /// </summary>
        private bool _isSizeDirty = true;

        // Cache of all the sublists, indexed by their ids.
        private IDictionary<IMediaRef, IFsdsList> _subListCache;
        /// <summary>
        /// Once the cache has been built, it is reused until InvalidateSubListCache clears this
        /// flag. Callers that add or remove child lists must call that method, or lookups of
        /// sublist ids may see stale entries.
        /// </summary>
        private bool _subListCacheValid;

        /// <summary>
        /// Created by Initialize. Removal paths call MarkRemoved on it without a null check, so
        /// they depend on Initialize having run.
        /// </summary>
        protected IThumbnailCacheLoader<IDiscreteMediaItem> _thumbnailCacheLoader;
        private IThumbnailDatabaseSession _thumbnailDatabaseSession;

        #endregion

        #region Constructors

        /// <summary>
        /// File items are copied from the source and its lists are shared with it; thumbnail
        /// services are not set.
        /// </summary>
        protected FsdsLibrary(IFsdsLibrary libraryToClone)
        {
            // The session is shared with the source library, not copied, so commits made through
            // either library affect the same stored folders.
            _folderLibrarySession = libraryToClone.FolderLibrarySession;
            _fileItems = new Dictionary<IMediaRef, IFsdsFileItem>();
            _libraryLists = new Dictionary<IntegerFsdsListId, IFsdsList>();
            SupportedExtensions = libraryToClone.SupportedExtensions;
            // Each list object is shared with the source. Only the file items get fresh instances,
            // built through the subclass factory and then overwritten with the source item's
            // public property values.
            foreach (var list in libraryToClone.Lists)
            {
                _libraryLists[list.Id] = list;
                foreach (IFsdsFileItem libraryItem in list.GetLeafMediaItems())
                {
                    // GetNewFileItem is abstract, so the subclass override runs here before the
                    // subclass constructor body has run. The id is passed as null when the source
                    // id is not an IntegerFsdsFileItemId.
                    IFsdsFileItem item = GetNewFileItem(libraryItem.FilePath, list, libraryItem.Id as IntegerFsdsFileItemId);
                    ObjectUpdater.UpdatePublicProperties(item, libraryItem);
                    _fileItems[libraryItem.Id] = item;
                }
            }
        }

        protected FsdsLibrary(IFolderLibrarySession folderLibrarySession,
            IEnumerable<string> supportedExtensions,
            IThumbnailService thumbnailService,
            IThumbnailDatabase thumbnailDatabase,
            IThumbnailCacheLoaderFactory<IDiscreteMediaItem> thumbnailCacheLoaderFactory,
            string associatedShellLibrary,
            IFolderPath associatedShellFolder)
        {
            _folderLibrarySession = folderLibrarySession;
            _fileItems = new Dictionary<IMediaRef, IFsdsFileItem>();
            _libraryLists = new Dictionary<IntegerFsdsListId, IFsdsList>();
            SupportedExtensions = supportedExtensions;
            _thumbnailDatabase = thumbnailDatabase;
            _thumbnailService = thumbnailService;
            _thumbnailCacheLoaderFactory = thumbnailCacheLoaderFactory;
            _associatedShellLibrary = associatedShellLibrary;
            _associatedShellFolder = associatedShellFolder;
        }

        #endregion

        #region IMediaLibrary Members

        /// <summary>
        /// False: this library holds only the files under its own folders, not every item in the
        /// system.
        /// </summary>
        public bool IsAllItemsProvider { get { return false; } }

        #endregion

        #region IFsdsLibrary Members

        public IFolderLibrarySession FolderLibrarySession
        {
            get { return _folderLibrarySession; }
        }

        /// <summary>
        /// Returns a snapshot copy taken under the lock, so callers can enumerate it while lists
        /// are added or removed.
        /// </summary>
        public IEnumerable<IFsdsList> Lists
        {
            get
            {
                List<IFsdsList> lists;
                lock (_listsLock)
                {
                    lists = _libraryLists.Values.ToList();
                }
                return lists;
            }
        }

        public IEnumerable<IFsdsFileItem> FileItems
        {
            get
            {
                List<IFsdsFileItem> items;
                lock (_fileItemsLock)
                {
                    items = _fileItems.Values.ToList();
                }
                return items;
            }
        }

        /// <summary>
        /// Sums the on-disk size of every file item and caches the total until InvalidateSizeCache
        /// is called. Files whose size cannot be read add nothing; for example, three items of 10,
        /// 20 and an unreadable file give 30.
        /// </summary>
        public long GetSizeInBytes()
        {
            if (_isSizeDirty)
            {
                long size = 0;

                foreach (var item in FileItems)
                {
                    long fileSize;
                    // TryGetFileSizeInBytes reads the file system at call time, so the total
                    // reflects the files as they are now, not as they were when loaded.
                    if (item.FilePath.TryGetFileSizeInBytes(out fileSize))
                    {
                        size += fileSize;
                    }
                }

                _cachedSize = size;
                _isSizeDirty = false;
            }

            return _cachedSize;
        }

        public IEnumerable<string> SupportedExtensions { get; private set; }

        public string AssociatedShellLibrary
        {
            get
            {
                if (_associatedShellLibrary == null)
                {
                    throw new PlatformNotSupportedException("This platform does not support the Shell Library.");
                }

                return _associatedShellLibrary;
            }
        }
        public IFolderPath AssociatedShellFolder
        {
            get { return _associatedShellFolder; }
        }

        /// <summary>This library reads its file info while it loads, so no file-info work is left pending.</summary>
        public FileInfoStatus GetFileInfoStatus()
        {
            return new FileInfoStatus(0, 0);
        }

        /// <summary>The folder's entry in the session is replaced (its subfolder and sharing settings), then committed.</summary>
        public void UpdateList(ILibraryFolder libraryFolder)
        {
            _folderLibrarySession.Remove(libraryFolder.Id);
            _folderLibrarySession.Add(libraryFolder.Id, libraryFolder, libraryFolder.IncludeSubfolders, libraryFolder.IsShared);
            _folderLibrarySession.Commit();
        }

        /// <summary>
        /// Answers from the cached total when it is clean. Otherwise it stops at the first file
        /// with a positive size and does not update the cache, so repeated calls with a dirty cache
        /// rescan each time.
        /// </summary>
        public bool HasContent()
        {
            if (!_isSizeDirty)
            {
                return _cachedSize > 0;
            }

            foreach (var item in FileItems)
            {
                long fileSize;
                if (item.FilePath.TryGetFileSizeInBytes(out fileSize) && fileSize > 0)
                    return true;
            }

            return false;
        }

        public bool IsCached { get { return false; } }

        // This does a sequential comparison of files, which, though less efficient, is more
        // reliable in this instance.
        public bool TryGetMediaItemByPath(IFullPath path, out IMediaItem foundMediaItem)
        {
            foundMediaItem = null;

            // File paths are compared against each file item's full path. Any other path is
            // treated as a folder and compared against the folders of lists.
            if (path is IFilePath)
            {
                List<IFsdsFileItem> fileItemsToSearch;
                lock (_fileItemsLock)
                {
                    fileItemsToSearch = _fileItems.Values.ToList();
                }
                // The first item in dictionary order whose full path equals the requested path
                // wins.
                foundMediaItem = fileItemsToSearch.FirstOrDefault(item => path.Equals(item.FullPathOrNull()));
            }
            else
            {
                List<IFsdsList> containersToSearch;
                lock (_listsLock)
                {
                    containersToSearch = _libraryLists.Values.ToList();
                }
                // Each top-level list's own folder is checked before its descendants, and the
                // search stops at the first list in either place whose folder matches.
                foreach (var l in containersToSearch)
                {
                    if (path.Equals(l.FolderPath))
                    {
                        foundMediaItem = l;
                        break;
                    }

                    foundMediaItem = l.FlattenedChildFsdsLists.FirstOrDefault(item => path.Equals(item.FolderPath));
                    if (foundMediaItem != null)
                        break;
                }
            }

            return foundMediaItem != null;
        }

        public IMediaItem FindMatchingMediaItem(IMediaItem mediaItem)
        {
            // A request for any library's all-media list is answered with this library's own
            // all-media list, which may be null if none has been added yet.
            IMediaItemList mediaItemList = mediaItem as IMediaItemList;
            if (mediaItemList != null && mediaItemList.IsAllMediaList)
            {
                return GetAllMediaItemList();
            }

            var visualMediaItem = mediaItem as IVisualMediaItem;
            IVisualMediaItem foundItem;
            // Only visual items can be matched, and only through the indexer. Other items, and
            // visual items with no match, give null.
            if (visualMediaItem != null && _indexer.TryFindMatch(visualMediaItem, out foundItem))
            {
                return foundItem;
            }

            return null;
        }

        public IMediaItem GetAllMediaItemList()
        {
            lock (_listsLock)
            {
                return _libraryLists.Values.FirstOrDefault(v => v.IsAllMediaList);
            }
        }

        public IntegerLibraryId Id
        {
            // Goes through the explicit IMediaItem.Id implementation, which returns the session's
            // library id. The as cast gives null if that id is of another type.
            get { return ((IMediaItem)this).Id as IntegerLibraryId; }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException rather than returning null when no file item has this
        /// id. The list overload below behaves the same way for list ids.
        /// </summary>
        public IFsdsFileItem Resolve(IMediaRef id)
        {
            IFsdsFileItem item;
            if (!TryResolve(id, out item))
            {
                throw new ArgumentOutOfRangeException("id");
            }
            return item;
        }

        public IFsdsList Resolve(IntegerFsdsListId id)
        {
            IFsdsList list;
            if (!TryResolve(id, out list))
            {
                throw new ArgumentOutOfRangeException("id");
            }
            return list;
        }

        public bool TryResolve(IMediaRef id, out IFsdsFileItem fileFound)
        {
            lock (_fileItemsLock)
            {
                return _fileItems.TryGetValue(id, out fileFound);
            }
        }

        public bool TryResolve(IntegerFsdsListId id, out IFsdsList list)
        {
            lock (_listsLock)
            {
                return _libraryLists.TryGetValue(id, out list);
            }
        }

        public IMediaItem this[IMediaRef mediaItemId]
        {
            get
            {
                // A null id returns null instead of reaching the dictionary lookups, which would
                // throw on a null key.
                if (mediaItemId == null)
                {
                    return null;
                }

                IMediaItem itemFound;
                if (TryResolve(mediaItemId, out itemFound))
                {
                    return itemFound;
                }
                return null;
            }
        }

        public virtual bool TryResolve(IMediaRef mediaItemId, out IMediaItem item)
        {
            item = null;
            // Dispatches on the runtime id type. File item ids are looked up in _fileItems, list
            // ids in the top-level lists and then the sublist cache, and library folder ids among
            // the top-level folders.
            var fileItemId = mediaItemId as IntegerFsdsFileItemId;
            if (fileItemId != null)
            {
                IFsdsFileItem file;
                if (TryResolve(fileItemId, out file))
                {
                    item = file;
                    return true;
                }
            }

            // A file id that is not found falls through to the later checks. Those checks only
            // match other id types, so the method still ends up returning false.
            var listId = mediaItemId as IntegerFsdsListId;
            if (listId != null)
            {
                IFsdsList list;

                // First check if the library contains the particular list.
                if (TryResolve(listId, out list))
                {
                    item = list;
                    return true;
                }

                lock (_listsLock)
                {
                    // The cache is rebuilt from every top-level list's flattened descendants under
                    // _listsLock. If ids repeat, the later list overwrites the earlier entry.
                    if (!_subListCacheValid)
                    {
                        var allLists = _libraryLists.Values.SelectMany(l => l.FlattenedChildFsdsLists);

                        _subListCache = new Dictionary<IMediaRef, IFsdsList>();
                        foreach (var sublist in allLists)
                        {
                            _subListCache[sublist.Id] = sublist;
                        }

                        _subListCacheValid = true;
                    }

                    _subListCache.TryGetValue(listId, out list);
                    item = list;
                    return list != null;
                }
            }
            // Only top-level lists are searched for a library folder id, and the result is the
            // list's folder object, not the list itself.
            var folderId = mediaItemId as IntegerLibraryFolderId;
            if (folderId != null)
            {
                lock (_listsLock)
                {
                    var foundList = _libraryLists.Values.FirstOrDefault(x => x.FolderPath != null && x.FolderPath.Id.Equals(folderId));
                    if (foundList != null)
                    {
                        item = foundList.FolderPath;
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem
        {
            // The test runs in both directions, so both IFsdsFileItem itself and a wider type such
            // as IMediaItem select file items. With T as IMediaItem, the first two blocks both run
            // and yield files followed by lists.
            if (typeof(IFsdsFileItem).IsAssignableFrom(typeof(T)) || typeof(T).IsAssignableFrom(typeof(IFsdsFileItem)))
            {
                // First we make a copy of the item list that we are about to expose to the callers. This
                // makes the call thread safe.
                IList<IFsdsFileItem> items;
                lock (_fileItemsLock)
                {
                    items = new List<IFsdsFileItem>(_fileItems.Values);
                }
                foreach (var item in items)
                {
                    // When T is narrower than IFsdsFileItem, the as cast yields null for each item
                    // that is not a T, so callers may receive null elements.
                    yield return item as T;
                }
            }

            if (typeof(IFsdsList).IsAssignableFrom(typeof(T)) || typeof(T).IsAssignableFrom(typeof(IFsdsList)))
            {
                // First we make a copy of the list that we are about to expose to the callers. This
                // makes the call thread safe.
                IList<IFsdsList> lists;
                lock (_listsLock)
                {
                    lists = new List<IFsdsList>(_libraryLists.Values);
                }
                foreach (var item in lists)
                {
                    yield return item as T;
                }
            }

            // Yields each top-level list's folder, including the all-items list's folder, which
            // may itself be null or not a T and then yields null.
            if (typeof(ILibraryFolder).IsAssignableFrom(typeof(T)))
            {
                // First we make a copy of the list that we are about to expose to the callers. This
                // makes the call thread safe.
                IList<IFsdsList> lists;
                lock (_listsLock)
                {
                    lists = new List<IFsdsList>(_libraryLists.Values);
                }
                foreach (var item in lists)
                {
                    yield return item.FolderPath as T;
                }
            }
        }

        /// <summary>
        /// This is an iterator, so the snapshot of _fileItems is taken on the first MoveNext, not
        /// when the method is called. Items added after that point are not seen.
        /// </summary>
        public IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
        {
            IList<IFsdsFileItem> items;
            lock (_fileItemsLock)
            {
                items = new List<IFsdsFileItem>(_fileItems.Values);
            }
            foreach (var item in items)
            {
                yield return item;
            }
        }

        #endregion

        #region IMediaItem Members

        IMediaRef IMediaItem.Id
        {
            // The library's id is the one held by its folder library session, so a cloned library
            // reports the same id as its source.
            get { return _folderLibrarySession.LibraryId; }
        }

        public ILocation Location { get { return null; } }

        public string Name
        {
            // As MusicLibrary.Name: a library has no name of its own.
            get { throw new NotSupportedException(); }
        }

        #endregion

        /// <summary>
        /// Always false: this class never moves items between categories, and it ignores both
        /// arguments.
        /// </summary>
        public bool UpdateFileItemCategorization(IFsdsFileItem source, IFsdsFileItem destination)
        {
            return false;
        }

        /// <summary>The interface's (and the media sources', Torrora.Media.Source) name for AddFileToLibraryAndList.</summary>
        public void AddFileItemToLibraryAndList(IFilePath itemFilePath, IFsdsList list, bool isFileItem, bool isFromFileCreation)
        {
            AddFileToLibraryAndList(itemFilePath, list, isFileItem, isFromFileCreation);
        }

        /// <summary>
        /// With isFileItem true the type check is skipped; for example, a file already known to be
        /// an item is added even if IsSupportedFileItemType would reject it. The subclass exclusion
        /// hook is still applied.
        /// </summary>
        public void AddFileToLibraryAndList(IFilePath filePath, IFsdsList topLevelList, bool isFileItem, bool isFromFileCreation)
        {
            // We need to check to see if it's a valid type of file here. This way the caller
            // doesn't have to care.
            if (!isFileItem && !IsSupportedFileItemType(filePath))
                return;

            if (ShouldExcludeValidFileItemType(filePath))
            {
                return;
            }

            // Files reported as just created may still be in the middle of being written, so
            // adding waits until the file can be opened. It gives up if the file disappears or the
            // wait times out.
            if (isFromFileCreation && !WaitForExclusiveLock(filePath))
            {
                return;
            }

            AddFileToLibraryAndList(filePath, topLevelList);
        }

        /// <summary>
        /// Creates the list hierarchy for a folder under baseList and announces the new list as a
        /// single added subfolder.
        /// </summary>
        public void AddSubfolderToLibraryAndList(IFsdsList baseList, IFolderPath newFolderPath)
        {
            // Don't double add new subfolders
            if (baseList.ContainsChildListForFolder(newFolderPath))
            {
                return;
            }

            // AddChildListHierarchy is given the full folder path, so any missing intermediate
            // lists between baseList and the folder are created in the same call.
            baseList.AddChildListHierarchy(newFolderPath);

            IFsdsList newSubList;
            // The event is raised only when the new folder can be found again under baseList.
            if (baseList.TryFindMatchingListForFolderPath(newFolderPath, out newSubList))
            {
                RaiseSubfoldersAddedEvent(new List<IFsdsList> {newSubList});
            }
        }

        public void UpdateFileItemMetadata(IFilePath itemFilePath, IFsdsList list)
        {
            // The id must be derived from the list that directly contains the file, just as it was
            // when the file was added. With a different list the id does not match, and nothing is
            // updated.
            var newItemId = IntegerFsdsFileItemId.GetMediaFolderItemIdFromFile(itemFilePath, list.Id);
            // Update record in _fileItems lib (which will later propagate to lists.)
            IFsdsFileItem fileItem;
            lock (_fileItemsLock)
            {
                // The metadata reload and the indexer update happen under _fileItemsLock, so a
                // concurrent removal cannot drop the item between the two steps.
                if (_fileItems.TryGetValue(newItemId, out fileItem))
                {
                    fileItem.LoadMetaData();
                    _indexer.UpdateItem(fileItem);
                }
            }
        }

        public FsdsAddFolderResult AddValidatedList(FsdsAddFolderResult addFolderResult)
        {
            // The caller must pass a result that validated successfully; any other FailureReason
            // throws ArgumentException before the library is touched.
            Validate.AssertIsTrue<ArgumentException>(addFolderResult.FailureReason == AddFolderFailureReason.Success);
            var resultAdded = AddValidatedListToLibrary(addFolderResult.AddedList);
            // A duplicate list id comes back as AlreadyExists, and in that case the session is
            // left unchanged.
            if (resultAdded.FailureReason != AddFolderFailureReason.Success)
            {
                return resultAdded;
            }
            var libraryFolder = addFolderResult.Folder;
            // The session key is the added list's folder id, while the subfolder and sharing flags
            // come from the folder that was validated.
            _folderLibrarySession.Add(addFolderResult.AddedList.FolderPath.Id, addFolderResult.AddedList.FolderPath, libraryFolder.IncludeSubfolders, libraryFolder.IsShared);
            _folderLibrarySession.Commit();

            // Returns the caller's result object on success, not the one produced by
            // AddValidatedListToLibrary.
            return addFolderResult;
        }

        public FsdsAddFolderResult ValidateLibraryFolder(ILibraryFolder libraryFolder, bool allowRemovableMedia, Func<object, bool> isPathOnDevice)
        {
            // Rejects the folder when IsAncestor holds between it and any folder already in the
            // session, reporting ParentFolderAlreadyExists.
            Func<ILibraryFolder, bool> isFolderLessAncestor = currentFolder => FolderPath.IsAncestor(libraryFolder, currentFolder);

            if (_folderLibrarySession.GetSessionFolders().Any(isFolderLessAncestor))
            {
                return new FsdsAddFolderResult(AddFolderFailureReason.ParentFolderAlreadyExists, libraryFolder);
            }

            // The volume and location checks run before the folder is scanned, so a removable or
            // unready volume is reported without touching its files.
            AddFolderFailureReason isValidMediaFolder = this.IsValidMediaFolder(libraryFolder, isPathOnDevice);

            // Fails on any reason other than Success, with one exception: RemovableMedia passes
            // when allowRemovableMedia is true. For example, RemovableMedia with false returns
            // RemovableMedia, and with true goes on to ValidateFolder.
            if (isValidMediaFolder != AddFolderFailureReason.Success
                && (isValidMediaFolder != AddFolderFailureReason.RemovableMedia
                    || (isValidMediaFolder == AddFolderFailureReason.RemovableMedia && !allowRemovableMedia))
                )
            {
                return new FsdsAddFolderResult(isValidMediaFolder, libraryFolder);
            }

            FsdsAddFolderResult validateResult;
            try
            {
                // ValidateFolder builds a candidate list through the subclass factory. An access
                // failure there is reported as UnAuthorizedAccess instead of being thrown.
                validateResult = ValidateFolder(libraryFolder);
            }
            catch (UnauthorizedAccessException)
            {
                return new FsdsAddFolderResult(AddFolderFailureReason.UnAuthorizedAccess, libraryFolder);
            }

            return validateResult;
        }

        /// <summary>
        /// Returns a new list holding the top-level lists first, then the flattened descendants of
        /// each, all copied under _listsLock.
        /// </summary>
        public IEnumerable<IFsdsList> GetFlattenedLists()
        {
            var allLists = new List<IFsdsList>();

            lock (_listsLock)
            {
                allLists.AddRange(_libraryLists.Values);

                foreach (var list in _libraryLists.Values)
                {
                    allLists.AddRange(list.FlattenedChildFsdsLists);
                }
            }

            return allLists;
        }

        /// <summary>
        /// Removes a list together with every leaf item in it, and records both the removed items
        /// and the removed list in the returned args.
        /// </summary>
        public LibraryStructureChangeEventArgs RemoveList(IFsdsList listToRemove)
        {
            var libraryStructureChangeArgs = new LibraryStructureChangeEventArgs();

            // This lock needs to be outermost.
            lock (_removeLock)
            {
                // The items are removed first, under _fileItemsLock only. _listsLock is taken
                // afterwards, so the two locks are never held at once here.
                RemoveListItemsFromLibrary(listToRemove, ref libraryStructureChangeArgs);
                InvalidateSizeCache();

                lock (_listsLock)
                {
                    // A list whose folder is its own root is a top-level list and lives in
                    // _libraryLists; any other list is detached from its parent list.
                    if (listToRemove.RootFolderPath.Equals(listToRemove.FolderPath))
                    {
                        // Top level folder has been removed.
                        if (_libraryLists.Remove(listToRemove.Id))
                            libraryStructureChangeArgs = AddListRemovalChangeToArgs(libraryStructureChangeArgs, listToRemove);
                    }
                    else
                    {
                        // A child list's removal is always recorded. A top-level removal is
                        // recorded only if the id was actually present in _libraryLists.
                        listToRemove.ParentList.RemoveChildList(listToRemove);
                        libraryStructureChangeArgs = AddListRemovalChangeToArgs(libraryStructureChangeArgs, listToRemove);
                    }
                }

                // The session entry is removed and committed even for child lists, so a child
                // folder that was also a session folder stops being watched too.
                _folderLibrarySession.Remove(listToRemove.FolderPath.Id);
                _folderLibrarySession.Commit();
            }

            return libraryStructureChangeArgs;
        }

        /// <summary>
        /// Removes each of a watched folder's file items. A single batch event is raised first when
        /// the folder no longer exists on disk.
        /// </summary>
        public void RemoveWatchedFolderFromLibrary(IFsdsList list)
        {
            bool folderItemRemovalEventSent = false;
            // When the folder is gone, one LibraryChanging event lists all of its items, taken
            // from a clone. Passing true below keeps RemoveFolderIfNecessary from raising a second
            // event.
            if (!list.FolderPath.Exists)
            {
                var fsdsListClone = list.GetClone();
                RaiseFolderItemsRemovedEvent(fsdsListClone.Items.Cast<IFsdsFileItem>(), LibraryChangeStatus.LibraryChanging);
                folderItemRemovalEventSent = true;
            }

            // Clean up list's file items
            foreach (var item in list.Items)
            {
                RemoveFileItemFromLibraryAndList(item.FilePath, list, folderItemRemovalEventSent);
            }
        }

        public List<LibraryStructureChangeEventArgs> RemoveDescendantsFromLibrary(ILibraryFolder topFolder)
        {
            Func<ILibraryFolder, bool> isSourceFolderDescendant = folder => FolderPath.IsAncestor(folder, topFolder);

            var libraryArgs = new List<LibraryStructureChangeEventArgs>();
            var sessionItems = _folderLibrarySession.GetSessionFolders().Where(isSourceFolderDescendant);

            IMediaItem foundList;
            foreach (var folder in sessionItems)
            {
                // Each session folder that passes the predicate is resolved to a list by path, and
                // folders that resolve to anything other than a list are skipped. The result holds
                // one args object per list removed.
                if (TryGetMediaItemByPath(folder, out foundList) && foundList is IFsdsList)
                    libraryArgs.Add(RemoveList(foundList as IFsdsList));
            }

            return libraryArgs;
        }

        /// <summary>
        /// Removes one file from its list and from the library, then drops it from the indexer and
        /// queues its thumbnails for removal.
        /// </summary>
        public void RemoveFileItemFromLibraryAndList(IFilePath filePath, IFsdsList list, bool removeFolderItemsEventHandled = false)
        {
            // Remove item from list
            var fileId = IntegerFsdsFileItemId.GetMediaFolderItemIdFromFile(filePath, list.Id);
            // The id is rebuilt from the path and list id, so list must be the list that directly
            // holds the file.
            list.RemoveFileItem(fileId);

            lock (_listsLock)
            {
                // Remove empty folders from list
                IFsdsList containingFsdsList;
                // Only a top-level list can be pruned here; for a child list this check fails, and
                // the list stays even if it is now empty.
                bool containingListFound = _libraryLists.TryGetValue(list.Id, out containingFsdsList);
                if (containingListFound)
                {
                    RemoveFolderIfNecessary(list, removeFolderItemsEventHandled);
                }
            }

            // Remove item from library
            IFsdsFileItem removedFileItem;
            lock (_fileItemsLock)
            {
                if (_fileItems.TryGetValue(fileId, out removedFileItem))
                {
                    _fileItems.Remove(fileId);
                }
            }
            InvalidateSizeCache();

            // Invalidate thumbnails: determine what thumbnails exist for the removed item and tell ITS to invalidate them
            _indexer.RemoveItem(fileId);
            // A file with no entry in _fileItems has nothing to mark in the thumbnail cache
            // loader.
            if (removedFileItem != null)
            {
                _thumbnailCacheLoader.MarkRemoved(removedFileItem.MatchSignature, fileId);
            }
        }

        /// <summary>
        /// Must be called before LoadLibrary. It creates the thumbnail database session and cache
        /// loader, and stores the cancellation token used by every load and add.
        /// </summary>
        public void Initialize(CancellationToken cancellationToken, IThumbnailLoaderClient thumbnailLoaderClient)
        {
            lock (_disposedLock)
            {
                // The token is stored even when the library is already disposed, but the library
                // then stays uninitialized, so LoadLibrary throws.
                _cancellationToken = cancellationToken;

                // Checked under _disposedLock, which Dispose also holds, so disposal cannot happen
                // between this check and the creation of the loader.
                if (IsDisposed)
                {
                    return;
                }

                _thumbnailDatabaseSession = _thumbnailDatabase.GetSession();
                _thumbnailCacheLoader = _thumbnailCacheLoaderFactory.CreateThumbnailCacheLoader(_thumbnailService, _thumbnailDatabaseSession, thumbnailLoaderClient, this);
                _initialized = true;
            }
        }

        /// <summary>
        /// Marks the cached size stale; the next GetSizeInBytes rescans, and HasContent scans
        /// instead of reading the cache.
        /// </summary>
        internal void InvalidateSizeCache()
        {
            _isSizeDirty = true;
            _cachedSize = 0;
        }

        /// <summary>
        /// Yields every list, top-level or nested, whose folder equals the given folder. The
        /// all-items list is skipped, since it has no real folder.
        /// </summary>
        public IEnumerable<IFsdsList> ResolveAllListsForLibraryFolder(ILibraryFolder folder)
        {
            Func<IFsdsList, bool> isListContainedInFolder = l => l.FolderPath.Equals(folder);

            foreach (var list in Lists)
            {
                if (list.IsAllMediaList)
                    continue;

                if (list.FolderPath.Equals(folder))
                {
                    yield return list;
                }

                foreach (var sublistChild in list.FlattenedChildFsdsLists.Where(isListContainedInFolder))
                {
                    yield return sublistChild;
                }
            }
        }

        /// <summary>
        /// Looks for a top-level list first, then scans each top-level list's descendants. Unlike
        /// TryResolve, it does not use the sublist cache, so it always sees the current structure.
        /// </summary>
        public bool TryResolveChildList(IntegerFsdsListId id, out IFsdsList list)
        {
            lock (_listsLock)
            {
                if (_libraryLists.TryGetValue(id, out list))
                    return true;

                foreach (var parentList in _libraryLists.Values)
                {
                    // Both ids are cast to IntegerMediaId before comparing, and the first
                    // descendant that matches is returned.
                    foreach (var childList in parentList.FlattenedChildFsdsLists.Where(foo => (IntegerMediaId)foo.Id == (IntegerMediaId)id))
                    {
                        list = childList;
                        return true;
                    }
                }

                return false;
            }
        }

        public void LoadLibrary()
        {
            // Without Initialize there is no thumbnail cache loader, so the method throws instead
            // of loading.
            if (_initialized == false)
            {
                throw new InvalidOperationException("Cannot load a library that is unintialized.");
            }

            // The all-items list is registered first so that it exists before any folder list.
            AddAllItemsListToLibrary();

            try
            {
                var sessionFolders = _folderLibrarySession.GetSessionFolders();
                // Folders load in parallel and each runs PopulateListContents, which is why all
                // shared state is guarded by locks. Cancelling the token ends the load, and the
                // OperationCanceledException is swallowed.
                ParallelOptions po = new ParallelOptions { CancellationToken = _cancellationToken };
                Parallel.ForEach(sessionFolders, po, folder => { AddListToLibrary(folder); });
            }
            catch (OperationCanceledException)
            {
                // We use cancellation to bail out of the library load. No special post load
                // processing necessary.
            }
        }

        /// <summary>
        /// Registers the virtual all-items list. Being virtual, it is announced as a root folder
        /// but its contents are never scanned.
        /// </summary>
        private void AddAllItemsListToLibrary()
        {
            // The all items list has to be treated specially since it is the fake root.
            AddValidatedListToLibrary(CreateAllItemsList());
        }

        /// <summary>
        /// True only if the library holds this exact list object under its id; another list object
        /// with the same id gives false.
        /// </summary>
        protected bool ListIsInLibrary(IFsdsList list)
        {
            Validate.ParamNotNull(list, "list");

            lock (_listsLock)
            {
                if (list == null || !_libraryLists.ContainsKey(list.Id) || !ReferenceEquals(_libraryLists[list.Id], list))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Re-adds every supported file under the list's folder, optionally including subfolders. A
        /// cancel request throws OperationCanceledException and stops partway through.
        /// </summary>
        internal void ResurrectMissingListContents(IFsdsList list, bool includeSubfolders)
        {
            foreach (IFilePath filePath in list.FolderPath.GetChildFilesWithExtensions(includeSubfolders, GetSupportedExtensions()))
            {
                _cancellationToken.ThrowIfCancellationRequested();
                AddFileToLibraryAndList(filePath, list);
            }
        }

        /// <summary>
        /// Places a file in the list for its parent folder, creating any missing child lists first,
        /// then builds the item and adds it.
        /// </summary>
        private void AddFileToLibraryAndList(IFilePath filePath, IFsdsList topLevelList)
        {
            // Files whose path fails validation, such as a path that is too long, are silently
            // skipped.
            if (filePath.ValidatePath() != PathValidationResult.Success)
                return;

            // Build out list hierarchy necessary to contain the new item
            var parentFolderPath = filePath.Parent;

            IFsdsList listContainingNewItem;
            // A file directly in the top-level folder goes into the top-level list itself.
            // Otherwise the matching descendant is looked up, and created if it does not exist
            // yet.
            if (topLevelList.FolderPath.Equals(parentFolderPath))
            {
                listContainingNewItem = topLevelList;
            }
            else if (!topLevelList.TryFindMatchingListForFolderPath(parentFolderPath, out listContainingNewItem))
            {
                // Creating the subfolder raises a subfolders-added event; the lookup is then
                // repeated to fetch the new list.
                AddSubfolderToLibraryAndList(topLevelList, parentFolderPath);
                topLevelList.TryFindMatchingListForFolderPath(parentFolderPath, out listContainingNewItem);
            }

            // The item id depends on the directly containing list, so the same file gets different
            // ids in different lists.
            var newFsdsFileItemId = IntegerFsdsFileItemId.GetMediaFolderItemIdFromFile(filePath, listContainingNewItem.Id);
            IFsdsFileItem newFsdsFileItem = GetFileItem(filePath, listContainingNewItem, newFsdsFileItemId);
            AddFileItemsToLibraryAndList(listContainingNewItem, new[] { newFsdsFileItem });
        }

        /// <summary>
        /// Each item is stored in _fileItems before it is attached to its list, replacing any item
        /// that already has the same id. A cancel request between items throws, leaving the earlier
        /// items added.
        /// </summary>
        private void AddFileItemsToLibraryAndList(IFsdsList list, IEnumerable<IFsdsFileItem> fileItems)
        {
            foreach (IFsdsFileItem fileItem in fileItems)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                lock (_fileItemsLock)
                {
                    _fileItems[fileItem.Id] = fileItem;
                }
                AddFileItemToList(fileItem, list);
            }
        }

        /// <summary>
        /// Finishes adding one stored item: it loads metadata, indexes it, restores any thumbnails
        /// pending removal, attaches it to the list and applies the subclass status.
        /// </summary>
        private void AddFileItemToList(IFsdsFileItem fileItem, IFsdsList list)
        {
            // If a concurrent removal has dropped the item since it was stored, it is not attached
            // to the list.
            lock (_fileItemsLock)
            {
                if (!_fileItems.ContainsKey(fileItem.Id))
                {
                    return;
                }
            }

            // Populate metadata.
            fileItem.LoadMetaData();

            // Metadata is loaded before indexing, so the indexer sees the loaded values.
            _indexer.AddItem(fileItem);

            // Check to see if we are queued to mark this item deleted. If we are, revive it instead
            if (_thumbnailCacheLoader != null)
            {
                // A file removed and then added again, for example after a move, reclaims its
                // pending thumbnail removal by signature and id rather than losing its thumbnails.
                _thumbnailCacheLoader.ReclaimRemoved(fileItem.MatchSignature, fileItem.Id);
            }

            // Add item to list
            list.AddFileItem(fileItem.Id, true);
            // The size is invalidated after the list change; GetSizeInBytes will pick up the new
            // file on its next call.
            InvalidateSizeCache();
            // The numbers added and recently added should take on the item id of its match in the library.
            fileItem = Resolve(fileItem.Id);
            // The status step runs on the instance stored in _fileItems under this id. Resolve
            // throws if the item has been removed in the meantime.
            SetFileItemStatusInformation(fileItem, list, false);

            AddForcedThumbnails(fileItem);
        }

        /// <summary>
        /// Hook that runs after each item is added; it does nothing unless a subclass overrides it.
        /// </summary>
        protected virtual void AddForcedThumbnails(IFsdsFileItem fileItem)
        {
            return;
        }

        /// <summary>
        /// Builds a candidate list without adding it to the library or the session.
        /// </summary>
        public FsdsAddFolderResult ValidateFolder(ILibraryFolder libraryFolder)
        {
            var list = GetNewListFromLibraryFolder(libraryFolder);

            // ValidateList checks only the folder's path, and reports any failure as PathTooLong.
            return ValidateList(libraryFolder, list);
        }

        /// <summary>
        /// Checks run in order, and the first failure wins. An unready remote folder gives
        /// NetworkDriveNotReady; a folder on a device gives GallaViaFolder; any other unready
        /// volume and a root related to the system directory give UnAuthorizedAccess; a non-fixed
        /// local volume gives RemovableMedia.
        /// </summary>
        protected virtual AddFolderFailureReason IsValidMediaFolder(IFolderPath folderPath, Func<object, bool> isPathOnDevice)
        {
            // Readiness is read once and used by both of the unready checks below.
            bool isVolumeReady = folderPath.Volume.IsReady();

            // Special handling for network folders not locally mounted for result reporting
            if (!isVolumeReady && folderPath.PathType == PathType.RemoteAbsolutePath)
            {
                return AddFolderFailureReason.NetworkDriveNotReady;
            }

            if (isPathOnDevice != null && isPathOnDevice(folderPath))
            {
                return AddFolderFailureReason.GallaViaFolder;
            }

            if (!isVolumeReady)
            {
                return AddFolderFailureReason.UnAuthorizedAccess;
            }

            // A root folder is refused when FolderPath.IsAncestor holds for the system directory
            // and that root.
            if (folderPath.IsRoot && FolderPath.IsAncestor(new FolderPath(Environment.SystemDirectory), folderPath))
            {
                return AddFolderFailureReason.UnAuthorizedAccess;
            }

            // Remote paths are never reported as removable, so a ready network folder falls
            // through to Success.
            if (!folderPath.Volume.IsFixed() && folderPath.PathType != PathType.RemoteAbsolutePath)
            {
                return AddFolderFailureReason.RemovableMedia;
            }

            return AddFolderFailureReason.Success;
        }

        /// <summary>
        /// Each raise below passes this library as sender together with new event args.
        /// </summary>
        public void RaiseRootFolderAddedEvent(IFsdsList list)
        {
            Eventer.Raise(this, LibraryTopLevelFoldersAdded, new FsdsFolderAddedEventArgs(list));
        }

        public void RaiseSubfoldersAddedEvent(IEnumerable<IFsdsList> lists)
        {
            Eventer.Raise(this, LibrarySubFoldersAdded, new FsdsFolderAddedEventArgs(lists));
        }

        public void RaiseFolderItemsRemovedEvent(IEnumerable<IFsdsFileItem> listItems, LibraryChangeStatus libraryChangeStatus)
        {
            Eventer.Raise(this, LibraryFolderItemsRemoved, new FsdsItemsAddedRemovedEventArgs(listItems, libraryChangeStatus));
        }

        /// <summary>
        /// Iterate over the lists we're removing, and their items, so that the library can track
        /// which of its items it needs to remove.
        /// </summary>
        private LibraryStructureChangeEventArgs AddListRemovalChangeToArgs(LibraryStructureChangeEventArgs args, IFsdsList listToRemove)
        {
            // Appends a RemovedList change for the list's id to args and returns the same args
            // object.
            var fsdsLibraryListChange = new ListStructureChange();

            fsdsLibraryListChange.ListId = listToRemove.Id;
            fsdsLibraryListChange.ChangeType = ListChangeType.RemovedList;
            args.DetectedListChanges.Add(fsdsLibraryListChange);
            return args;
        }

        /// <summary>
        /// Drops every leaf item of the list from _fileItems and the indexer, and records the
        /// removed items in args.
        /// </summary>
        private void RemoveListItemsFromLibrary(IFsdsList listToRemove, ref LibraryStructureChangeEventArgs args)
        {
            // The leaf items are read from the list before anything else changes, and this same
            // sequence is used for both the removals and the recorded set.
            var fsdsItemsRemoved = listToRemove.GetLeafMediaItems();
            IEnumerable<IDiscreteMediaItem> discreteMediaItems = fsdsItemsRemoved;
            lock (_fileItemsLock)
            {
                foreach (var item in discreteMediaItems)
                {
                    var id = item.Id;
                    _fileItems.Remove(id);
                    _indexer.RemoveItem(id);

                    IMatchSignature matchingSignature;
                    // Thumbnails are queued for removal only for items that can produce a match
                    // signature; other items are removed without thumbnail work.
                    if (item.TryGetMatchSignature(out matchingSignature))
                    {
                        _thumbnailCacheLoader.MarkRemoved(matchingSignature, id);
                    }
                }

                // RemovedItems is replaced with the set of items from this call, not merged with
                // earlier entries.
                args.DetectedItemsChanges.RemovedItems = new HashSet<IDiscreteMediaItem>(discreteMediaItems);
            }
        }

        private FsdsAddFolderResult ValidateList(ILibraryFolder libraryFolder, IFsdsList list)
        {
            /* Check to see if the candidate folder is valid */
            if (libraryFolder.ValidatePath() != PathValidationResult.Success)
            {
                // Any path validation failure is reported as PathTooLong. A valid path yields a
                // success result that carries the candidate list.
                return new FsdsAddFolderResult(AddFolderFailureReason.PathTooLong, libraryFolder);
            }

            return new FsdsAddFolderResult(list);
        }

        /// <summary>
        /// Walks the list's folder tree depth-first with an explicit stack. Each folder becomes a
        /// child list, and the files in each folder are saved into that folder's list before the
        /// next folder is popped.
        /// </summary>
        private void PopulateListContents(IFsdsList list)
        {
            IList<IFsdsFileItem> fileItems = new List<IFsdsFileItem>();
            // Collects added items and lists and calls RaiseFolderAndFileItemUpdate in batches.
            // The closures passed with each Add let it save pending file items before a batch is
            // raised.
            var addedNotifierByDelay = new AddedItemsNotifierByDelay<IFsdsFileItem, IFsdsList>(RaiseFolderAndFileItemUpdate, 1000, 80);

            IFsdsList currentList = null;
            try
            {
                // An explicit stack is used instead of recursion, so depth is bounded by heap
                // rather than call-stack size.
                var listStack = new Stack<IFsdsList>();
                listStack.Push(list);

                // A cancel request stops the walk between folders. Lists still on the stack then
                // stay unloaded.
                while (listStack.Count > 0 && !_cancellationToken.IsCancellationRequested)
                {
                    currentList = listStack.Pop();

                    // The false argument asks for direct children only; deeper levels are reached
                    // by pushing child lists onto the stack.
                    var childFilePaths = currentList.FolderPath
                        .GetChildrenFilterSystemMatchFileExtension(false, GetSupportedExtensions());

                    foreach (IFullPath childPath in childFilePaths)
                    {
                        if (childPath.ValidatePath() != PathValidationResult.Success)
                            continue;

                        IFolderPath childFolderPath = childPath as IFolderPath;

                        // currentList is reassigned on every pop, so each closure captures this
                        // per-iteration copy and saves into the list the file was found in.
                        var currentListCopy = currentList;
                        if (childFolderPath != null)
                        {
                            // The child list is created and attached to its parent right away, so
                            // it exists before its own files are read.
                            var childList = currentList.CreateAndAddChildList(childFolderPath);
                            listStack.Push(childList);
                            addedNotifierByDelay.Add(default(IFsdsFileItem), childList, () => SaveFileItems(currentListCopy, fileItems));
                        }
                        else
                        {
                            var filePath = childPath as IFilePath;

                            // Supported files that a subclass rejects through the hook are left
                            // out of the library entirely.
                            if (ShouldExcludeValidFileItemType(filePath))
                                continue;

                            var fsdsFileItem = GetFileItem(filePath, currentList, IntegerFsdsFileItemId.GetMediaFolderItemIdFromFile(filePath, currentList.Id));

                            // Build the sync tree, the calling controller will decide whether to process
                            // it based on the scheduled, synchronized actions - (as opposed to higher
                            // controllers taking action immediately upon files being added to a given
                            // library).
                            fileItems.Add(fsdsFileItem);

                            addedNotifierByDelay.Add(fsdsFileItem, default(IFsdsList), () => SaveFileItems(currentListCopy, fileItems));
                        }
                    }
                    // Saves the rest of this folder's items, which also clears the shared buffer,
                    // so the next folder starts with an empty batch.
                    SaveFileItems(currentList, fileItems);
                    currentList.IsLoaded = true;
                }

                // After cancellation the final flush is skipped, so any batched add events still
                // pending are not raised.
                if (_cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                addedNotifierByDelay.Flush();
            }
            catch (UnauthorizedAccessException)
            {
                // Unreadable folders, paths that are too long and I/O errors end this folder
                // tree's load with a log entry instead of failing LoadLibrary.
                LogManager.FENRETOLogger.WriteToLog(Constants.LogConstants.LOG_ID_UBER_DEBUG, string.Format("Invalid folder added:{0}", list.FolderPath));
            }
            catch (PathTooLongException)
            {
                LogManager.FENRETOLogger.WriteToLog(Constants.LogConstants.LOG_ID_UBER_DEBUG, string.Format("Invalid Path added - path too long: {0}", list.FolderPath));
            }
            catch (IOException ex)
            {
                LogManager.FENRETOLogger.WriteToLog(Constants.LogConstants.LOG_ID_GENERAL_ERROR, string.Format("Error while attempting to load {0}: {1}", list.FolderPath, ex.Message));
            }
            finally
            {
                // This is to ensure that no element ever permanently stuck with IsLoaded = false
                if (currentList != null && !currentList.IsLoaded)
                    currentList.IsLoaded = true;
            }
        }

        /// <summary>
        /// Adds the buffered items to the given list and then empties the buffer; an empty buffer
        /// does nothing.
        /// </summary>
        private void SaveFileItems(IFsdsList currentList, IList<IFsdsFileItem> fileItems)
        {
            if (fileItems.Count <= 0)
                return;

            AddFileItemsToLibraryAndList(currentList, fileItems);
            fileItems.Clear();
        }

        /// <summary>
        /// Raises a subfolders-added event only when the batch holds folders, but always raises an
        /// items-added event, even with no files. The isFlush flag does not change what is raised.
        /// </summary>
        private void RaiseFolderAndFileItemUpdate(IEnumerable<IFsdsFileItem> fileItems, IEnumerable<IFsdsList> folderItems, bool isFlush)
        {
            if (folderItems.Any())
                RaiseSubfoldersAddedEvent(folderItems);

            Eventer.Raise(this, LibraryFolderItemsAdded, new FsdsItemsAddedRemovedEventArgs(fileItems, LibraryChangeStatus.LibraryChanged));
        }

        /// <summary>
        /// Checks the path and its existence, then builds and adds the list. It does not touch the
        /// session; AddValidatedList does that.
        /// </summary>
        public FsdsAddFolderResult AddListToLibrary(ILibraryFolder libraryFolder)
        {
            // Check to see if the candidate folder is valid
            if (libraryFolder.ValidatePath() != PathValidationResult.Success)
            {
                return new FsdsAddFolderResult(AddFolderFailureReason.PathTooLong, libraryFolder);
            }

            // A missing folder is reported as DoesntExist here, whereas AddValidatedListToLibrary
            // accepts a missing folder for lists added by other routes.
            if (!libraryFolder.Exists)
            {
                return new FsdsAddFolderResult(AddFolderFailureReason.DoesntExist, libraryFolder);
            }

            // The list is built through the subclass factory and then scanned synchronously on the
            // calling thread.
            var list = GetNewListFromLibraryFolder(libraryFolder);
            return AddValidatedListToLibrary(list);
        }

        /// <summary>
        /// Registers a top-level list, announces it, then fills it from disk. Virtual lists and
        /// missing folders are registered but not scanned.
        /// </summary>
        private FsdsAddFolderResult AddValidatedListToLibrary(IFsdsList list)
        {
            // List validated.  Add to library.
            lock (_listsLock)
            {
                IFsdsList foundList;
                // A duplicate id is rejected without raising an event, so an existing list is
                // never replaced.
                if (_libraryLists.TryGetValue(list.Id, out foundList))
                {
                    return new FsdsAddFolderResult(AddFolderFailureReason.AlreadyExists, list.FolderPath);
                }

                _libraryLists[list.Id] = list;
            }

            // Raised outside _listsLock and before the scan, so listeners see the new list while
            // it is still empty.
            RaiseRootFolderAddedEvent(list);
            // Virtual lists such as the all-items list have no folder to scan.
            if (list.IsVirtual)
                return new FsdsAddFolderResult(AddFolderFailureReason.Success, list.FolderPath);

            // A missing folder is marked loaded so that nothing waits on it, and it is still kept
            // as a library folder.
            if (list.FolderPath.IsMissing)
            {
                // The path does not point to an existing folder.
                list.IsLoaded = true;
                return new FsdsAddFolderResult(AddFolderFailureReason.Success, list.FolderPath);
            }

            // Items found during the scan arrive through batched add events while this call is
            // still running.
            PopulateListContents(list);
            return new FsdsAddFolderResult(AddFolderFailureReason.Success, list.FolderPath);
        }

        /// <summary>
        /// Drops a top-level list, and its session entry, once no supported file remains on disk
        /// under its folder.
        /// </summary>
        private void RemoveFolderIfNecessary(IFsdsList fsdsList, bool removeFolderItemsEventHandled)
        {
            // The check reads the file system, not the list's items, so the list is kept while the
            // folder still holds supported files that are not in the library.
            if (fsdsList != null && !FolderHasFileItems(fsdsList))
            {
                lock (_listsLock)
                {
                    // _listsLock is re-entrant, so taking it again is fine when the caller already
                    // holds it.
                    _libraryLists.Remove(fsdsList.Id);
                    // The removal event lists the items the list still holds at this point; it is
                    // skipped when the caller has already raised one.
                    if (!removeFolderItemsEventHandled)
                        RaiseFolderItemsRemovedEvent(fsdsList.Items.Cast<IFsdsFileItem>(), LibraryChangeStatus.LibraryChanged);

                    _folderLibrarySession.Remove(fsdsList.FolderPath.Id);
                    _folderLibrarySession.Commit();
                }
            }
        }

        private IFsdsFileItem GetFileItem(IFilePath filePath, IFsdsList list, IntegerFsdsFileItemId id)
        {
            var fileItem = GetNewFileItem(filePath, list, id);

            return fileItem;
        }

        /// <summary>
        /// Reports whether any supported, non-system file exists anywhere below the folder,
        /// subfolders included; only the first match is read.
        /// </summary>
        private bool FolderHasFileItems(IFsdsList folder)
        {
            var retValue = false;

            // A folder that no longer exists counts as empty, so its list can be removed.
            if (!folder.FolderPath.Exists)
            {
                return false;
            }

            try
            {
                using (var scanItem = folder.FolderPath.GetChildFilesWithExtensionsFilterSystemFiles(true, this.GetSupportedExtensions()).GetEnumerator())
                {
                    retValue = scanItem.MoveNext();
                }
            }
            catch (PathTooLongException)
            {
                // When the folder cannot be scanned, it is treated as holding files, so a read
                // error never causes the folder to be removed.
                retValue = true;
            }
            catch (UnauthorizedAccessException)
            {
                retValue = true;
            }
            catch (IOException)
            {
                retValue = true;
            }

            return retValue;
        }

        /// <summary>
        /// Retries opening the file for reading until it succeeds, the file disappears, or the
        /// timer expires. Unexpected errors are logged and treated as failure.
        /// </summary>
        private bool WaitForExclusiveLock(IFilePath filePath, int timeoutInSeconds = -1)
        {
            // The timer is built from the timeout in seconds and 2000. Tick is called between
            // attempts.
            var timer = new SimpleTimer(timeoutInSeconds, 2000);

            while (true)
            {
                try
                {
                    // A file that has disappeared is not worth waiting for, so the method returns
                    // false right away.
                    if (!filePath.Exists)
                    {
                        return false;
                    }

                    // The stream is opened and closed at once; opening it is the only test.
                    using (filePath.OpenRead()){}                   

                    return true;
                }
                catch (IOException)
                {
                    // An IOException means the file is still in use, so it retries until the timer
                    // expires.
                    if (timer.IsExpired)
                    {
                        return false;
                    }
                    timer.Tick();
                }
                catch (Exception ex)
                {
                    // Any other exception ends the wait; it is logged and the file is not added.
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, Constants.LogConstants.LOG_ID_ALWAYS_LOG);
                    return false;
                }
            }
        }

        #region Abstract Members

        protected abstract IFilePath GetRecentlyAddedFilePath(IFolderPath folderPath);

        protected abstract string CreateAllItemsListName();

        public abstract void ForceAddThumbnail(IFilePath filePath, IThumbnail thumbnail);

        /// <summary>
        /// Builds the list for a library folder. The result's Id is the key in _libraryLists, and
        /// its FolderPath is used for scanning and for session entries.
        /// </summary>
        protected abstract IFsdsList GetNewListFromLibraryFolder(ILibraryFolder libraryFolder);

        /// <summary>
        /// Used only when the caller does not already know the path is a file item.
        /// </summary>
        protected abstract bool IsSupportedFileItemType(IFilePath filePath);

        protected abstract IEnumerable<string> GetSupportedExtensions();

        /// <summary>
        /// Called after each item is attached to its list, with forceRescan false on this path.
        /// </summary>
        protected abstract void SetFileItemStatusInformation(IFsdsFileItem fileItem, IFsdsList list, bool forceRescan);

        /// <summary>
        /// Must return an item whose Id equals the given id, because items are stored and resolved
        /// by that id.
        /// </summary>
        protected abstract IFsdsFileItem GetNewFileItem(IFilePath filePath, IFsdsList list, IntegerFsdsFileItemId id);

        #endregion

        /// <summary>
        /// Forces the next sublist id lookup in TryResolve to rebuild the cache from the current
        /// list tree.
        /// </summary>
        public void InvalidateSubListCache()
        {
            lock (_listsLock)
            {
                _subListCacheValid = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Held together with Initialize, so disposal does not overlap the creation of the
            // loader and session it disposes.
            lock (_disposedLock)
            {
                if (disposing)
                {
                    if (_thumbnailCacheLoader != null)
                        _thumbnailCacheLoader.Dispose();
                    if (_thumbnailDatabaseSession != null)
                        _thumbnailDatabaseSession.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        protected IFsdsList CreateAllItemsList()
        {
            // The all-items list uses a virtual folder with index 0, and its list id is derived
            // from that folder, so each library builds the same id for it.
            var virtualFolderPath = new LibraryFolderVirtual(0, CreateAllItemsListName());
            var virtualFolderListId = IntegerFsdsListId.GetIntegerMediaVirtualFolderListId(0, virtualFolderPath);
            return new FsdsAllItemsList(this, virtualFolderListId, CreateAllItemsListName());
        }

        // Hook whereby subclasses can take action if a filtered list needs to be created based on filePath
        // or ignored (not added to list).
        protected virtual bool ShouldExcludeValidFileItemType(IFilePath filePath)
        {
            // By default no supported file is excluded; subclasses return true to keep a file out
            // of the library.
            return false;
        }
    }
}
