/*
 * Data source backed by folders on disk, organised as lists in an IFsdsLibrary. The full load runs
 * the loader synchronously inside the cancellable task group, then adds folder watchers for
 * watchable lists and inspects each list. After that, watcher events, add/remove notices and local
 * deletes all arrive at OnLibraryChanged. Under _synchronizeUpdates it clones the affected list,
 * applies the file or folder change to library and list, and diffs the clone against the list
 * through InspectAndNotify. Callers can also add and remove folder lists and read thumbnails from
 * the loader.
 */
using System;
using System.IO;
using Microsoft.Practices.Composite.Events;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;
using CalneVio.Services.Tasks.Exceptions;
using FileSystemEventArgs = System.IO.FileSystemEventArgs;
using Task = CalneVio.Services.Tasks.Task;

namespace Torrora.Media.Source
{
    public class FilesystemDataSource : DataSource, IFilesystemDataSource
    {
        private readonly MediaSource _mediaSource;

        /// <summary>
        /// Modifier and watcher are required, while the loader and change detector are stored
        /// unchecked. Watcher events go to OnLibraryChanged from here until Dispose unhooks them.
        /// </summary>
        internal FilesystemDataSource(ILibraryChangeDetector changeDetector,
                                      ILibraryModifier modifier, IDataSourceLoader loader,
                                      IDataSourceChangeWatcher watcher, MediaSource mediaSource,
                                      IEventAggregator eventAggregator)
        {
            Validate.ParamNotNull(modifier, "modifier");
            Validate.ParamNotNull(watcher, "watcher");

            _eventAggregator = eventAggregator;
            _libraryLoader = loader;
            _libraryWatcher = watcher;
            _libraryChangeDetector = changeDetector;
            _libraryModifier = modifier;
            _activeLoadTasks = new TaskGroup("Load_Library_Tasks_For_FsdsDataSource");

            _libraryWatcher.DataSourceChanged += OnLibraryChanged;
            _mediaSource = mediaSource;
        }

        // Accessors
        public override MediaSource MediaSource { get { return _mediaSource; } }

        /// <summary>
        /// Reports Start, then Complete only if every step succeeded; a DataSourceException reports
        /// Failed and is rethrown, while other exceptions leave without a Failed report.
        /// </summary>
        protected override void LoadOriginalDataSource()
        {
            LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Start));

            try
            {
                _library = LoadLibraryUsingTask();

                AddFolderWatchersForLoadedLibrary();

                PerformFirstInspection();

                LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Complete));
            }
            catch (DataSourceException)
            {
                LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Failed));
                throw;
            }
        }

        /// <summary>
        /// Requires the library to be an IFsdsLibrary and the watcher an FsdsDataSourceWatcher;
        /// each watchable list's folder path is treated as an ILibraryFolder, whose
        /// IncludeSubfolders setting decides whether watching is recursive.
        /// </summary>
        private void AddFolderWatchersForLoadedLibrary()
        {
            var fsdsLibrary = (IFsdsLibrary)_library;
            foreach (var list in fsdsLibrary.Lists)
            {
                if (list.IsWatchable)
                {
                    var libraryFolder = (ILibraryFolder)list.FolderPath;
                    ((FsdsDataSourceWatcher)_libraryWatcher).AddFolderWatcher(list, libraryFolder.IncludeSubfolders);
                }
            }
        }

        private void PerformFirstInspection()
        {
            // Just a simple inspect without comparing new library to old.
            foreach (var fsdsList in _library.GetMediaItems<IFsdsList>())
            {
                // Unlike InspectAndNotify, these results neither set the dirty flag nor raise
                // change events.
                _libraryModifier.PerformFirstInspection(fsdsList, _activeLoadTasks);
            }
        }

        /// <summary>
        /// A result that is not an IFsdsLibrary comes back as null; a task whose result cannot be
        /// read becomes a DataSourceLoadFailureException, which LoadOriginalDataSource reports as
        /// Failed.
        /// </summary>
        private static IFsdsLibrary GetLibraryResultFromTask(Task task)
        {
            try
            {
                return task.Result as IFsdsLibrary;
            }
            catch (TaskResultStateException e)
            {
                throw new DataSourceLoadFailureException(e);
            }
        }
        
        /// <summary>
        /// The operation stores the loader's library on the task itself. Joining the active group
        /// first lets Disable cancel the load, and a group that is already cancelled throws
        /// DataSourceLoadCancelledException before anything runs; the task leaves the group once
        /// Run returns.
        /// </summary>
        private IFsdsLibrary LoadLibraryUsingTask()
        {
            var loadLibraryTask = new Task("Load_Fsds_Library", LogManager.Logger);
            loadLibraryTask.AddOperation(new Operation(() => loadLibraryTask.Result = _libraryLoader.LoadLibrary(loadLibraryTask)));

            AddToActiveLoadTasks(loadLibraryTask);

            // Run synchronous as datasource downloads internally on threads.
            loadLibraryTask.Run();
            _activeLoadTasks.RemoveTask(loadLibraryTask);

            return GetLibraryResultFromTask(loadLibraryTask);
        }

        public override IDataSourceChangeWatcher Watcher { get { return _libraryWatcher; } }

        // The node-based sync engine (Torrora.Media.Sync) adds and removes the library's folders and reads its thumbnails.
        public event EventHandler<FsdsAddFolderResult> AddListFinished;

        /// <summary>The thumbnails of a library the loader was handed (the node-based engine's desktop libraries).</summary>
        public IThumbnailAccess ThumbnailAccess
        {
            // Null whenever the loader is not an FsdsDataSourceLoader.
            get
            {
                var loader = _libraryLoader as FsdsDataSourceLoader;
                return loader != null ? loader.ThumbnailAccess : null;
            }
        }

        /// <summary>Adds the folder (with its subfolders) as a new list; true when it was added, or was there already
        /// and ignoreAlreadyExists is set. AddListFinished reports the result.</summary>
        public bool InitiateAddNewList(string path, bool allowRemovableMedia, Func<object, bool> isPathOnDevice, bool ignoreAlreadyExists = false)
        {
            var library = (IFsdsLibrary)_library;
            // The new folder always includes its subfolders.
            var folder = new LibraryFolder(new FolderPath(path), true);
            var engineLibrary = library as Torrora.Media.FileSystem.FsdsLibrary;
            // An FsdsLibrary validates with the removable-media rule and the device test, and
            // other libraries use their plain check. Example: a folder already present, with
            // ignoreAlreadyExists true, gives AlreadyExists, so nothing is added, AddListFinished
            // still fires, and true is returned.
            FsdsAddFolderResult result = engineLibrary != null
                ? engineLibrary.ValidateLibraryFolder(folder, allowRemovableMedia, isPathOnDevice)
                : library.ValidateFolder(folder);
            if (result.FailureReason == Torrora.Media.Common.AddFolderFailureReason.Success)
            {
                result = library.AddValidatedList(result);
            }
            // Raised for every outcome, failures included, before the return value is decided.
            Torrora.Common.Utilities.Events.Eventer.Raise(this, AddListFinished, result);
            return result.FailureReason == Torrora.Media.Common.AddFolderFailureReason.Success
                   || (ignoreAlreadyExists && result.FailureReason == Torrora.Media.Common.AddFolderFailureReason.AlreadyExists);
        }

        /// <summary>
        /// The library's removal returns the structure change, which is raised at once.
        /// </summary>
        public void InitiateRemoveList(IFsdsList fsdsList)
        {
            RaiseLibraryStructureChanged(((IFsdsLibrary)_library).RemoveList(fsdsList));
        }

        /// <summary>Removes the list of the folder, if the library has one.</summary>
        public void RemoveList(IFolderPath folderPath)
        {
            // Only the first list whose folder path equals the given one is removed; with no match
            // nothing changes.
            foreach (IFsdsList list in ((IFsdsLibrary)_library).Lists)
            {
                if (list.FolderPath.Equals(folderPath))
                {
                    InitiateRemoveList(list);
                    return;
                }
            }
        }

        /// <summary>
        /// Missing files or folders are ignored so the removal still reaches the library; other
        /// failures are rethrown as new exceptions whose message is the file's path. The deletion
        /// then goes to OnLibraryChanged as a synthetic Deleted watcher event for the item's owner
        /// list, so the library updates without waiting for the watcher.
        /// </summary>
        public void DeleteMediaItem(IFsdsFileItem fileItem)
        {
            try
            {
                fileItem.FilePath.Delete();
            }
            catch (FileNotFoundException) { }
            catch (DirectoryNotFoundException) { }
            catch (FileInUseException)
            {
                throw new FileInUseException(fileItem.FilePath.OriginalPath);
            }
            catch (UnauthorizedAccessException)
            {
                throw new UnauthorizedAccessException(fileItem.FilePath.OriginalPath);
            }
            catch (IOException)
            {
                throw new IOException(fileItem.FilePath.OriginalPath);
            }

            // The directory is the item's library folder and the name is the file name, so the
            // event's path resolves to the deleted file; the owner must be an IFsdsList.
            var eventArgs = new FolderWatcherChangeEventArgs(new FileSystemEventArgs(WatcherChangeTypes.Deleted,
                fileItem.ParentLibraryFolder.OriginalPath, fileItem.FilePath.FileName), (IFsdsList)fileItem.Owner);

            OnLibraryChanged(this, eventArgs);
        }

        /// <summary>
        /// Ignored once disabled. Every change runs under _synchronizeUpdates, one at a time and
        /// never during a snapshot save.
        /// </summary>
        protected override void OnLibraryChanged(Object sender, EventArgs args)
        {
            if (IsDisabled) { return; }

            lock (_synchronizeUpdates)
            {
                // AddRemove is for all FsdsLists and FolderLibraries
                if (HandleFolderAddRemoveEvent(args)) return;

                var library = (IFsdsLibrary)_library;
                // Anything other than an add/remove notice must be a FolderWatcherChangeEventArgs,
                // or the cast throws InvalidCastException.
                var eventArgs = (FolderWatcherChangeEventArgs)args;

                LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Start));

                var fsdsList = (IFsdsList)eventArgs.FolderOwner;
                // The clone keeps the list as it was before the change, and InspectAndNotify diffs
                // it against the changed live list.
                var originalList = fsdsList.GetClone();

                switch (eventArgs.SenderChangeType)
                {
                    case EventSenderType.Deleted:
                    case EventSenderType.Created:
                    case EventSenderType.Renamed:
                        ProcessFileOrFolderChange(eventArgs, library, fsdsList);
                        InspectAndNotify(originalList, fsdsList);
                        DataSourceLoadedFromLoader();
                        break;
                    case EventSenderType.FolderListenerDeleted:
                    case EventSenderType.FolderListenerCreated:
                    case EventSenderType.FolderListenerRenamed:
                        // A watched folder itself changed: all its items are dropped and its
                        // watcher is removed, with no inspection or change events here.
                        ProcessWatchedFolderRename(library, fsdsList);
                        break;
                    default:
                        // Other change types make no edits and only re-inspect and notify.
                        InspectAndNotify(originalList, fsdsList);
                        DataSourceLoadedFromLoader();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true for any FsdsAddRemoveEventArgs and false otherwise. Add inspects from
        /// nothing to the list, which is a first inspection; Remove, with the list still in the
        /// library and missing, diffs the list against nothing. Any other case passes the list as
        /// both old and new, so no inspection runs and only the diff and events follow.
        /// </summary>
        private Boolean HandleFolderAddRemoveEvent(EventArgs args)
        {
            var eventArgs = args as FsdsAddRemoveEventArgs;
            if (eventArgs != null)
            {
                var fsdsList = (IFsdsList)eventArgs.List;

                if (eventArgs.Type == FolderAddRemoveType.Add)
                {
                    InspectAndNotify(null, fsdsList);
                    return true;
                }

                if (eventArgs.Type == FolderAddRemoveType.Remove && _library[fsdsList.Id] != null && eventArgs.List.IsMissing)
                {
                    InspectAndNotify(fsdsList, null);
                    return true;
                }
                
                InspectAndNotify(fsdsList, fsdsList);
                return true;
            }
            return false;
        }

        private static void ProcessFileOrFolderChange(FolderWatcherChangeEventArgs args, IFsdsLibrary library, IFsdsList list)
        {
            if (IsFolderRelatedEvent(args.NewFullPath))
            {
                ProcessFolderChange(args, library, list);
            }
            else
            {
                ProcessFileChange(args, library, list);
            }
        }

        /// <summary>
        /// Decides by the new path: it is a folder when a folder exists there, or when nothing
        /// exists and the name has no extension. For example, a deleted "Album" is a folder and a
        /// deleted "song.mp3" is a file. When access is denied only the extension decides, and a
        /// file in use counts as a file.
        /// </summary>
        private static Boolean IsFolderRelatedEvent(IFullPath path)
        {
            var filePath = new FilePath(path.OriginalPath);
            try
            {
                // The path is a valid directory path
                // Or the path does not exist and has no extension (FileExists and IsFolder both fail)
                if (path.IsFolderExists || (!path.Exists && String.IsNullOrEmpty(filePath.FileExtension)))
                    return true;

                return false;
            }
            catch (UnauthorizedAccessException) {

                // We will check that a valid extension is present. We can safely assume the path refers to a folder 
                // if there is no extension. If there is a valid extension (e.g. mp3), we will treat it like a file.
                return String.IsNullOrEmpty(filePath.FileExtension); 
            }
            catch (FileInUseException) { return false; }
        }
        
        /// <summary>
        /// Works from the old path, and a rename removes the old item and adds the new one. Other
        /// change types do nothing.
        /// </summary>
        private static void ProcessFileChange(FolderWatcherChangeEventArgs args, IFsdsLibrary library, IFsdsList list)
        {
            var path = new FilePath(args.OldFullPath.OriginalPath);
            switch (args.SenderChangeType)
            {
                case EventSenderType.Created:
                    library.AddFileItemToLibraryAndList(path, list, false, true);
                    break;
                case EventSenderType.Deleted:
                    library.RemoveFileItemFromLibraryAndList(path, list);
                    break;
                case EventSenderType.Renamed:
                    var newPath = new FilePath(args.NewFullPath.OriginalPath);
                    library.RemoveFileItemFromLibraryAndList(path, list);
                    library.AddFileItemToLibraryAndList(newPath, list, false, false);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Always scans recursively: a created folder adds every supported file below it, a deleted
        /// one removes items under it, and a rename does both, old path first.
        /// </summary>
        private static void ProcessFolderChange(FolderWatcherChangeEventArgs args, IFsdsLibrary library, IFsdsList list)
        {
            var searchOption = System.IO.SearchOption.AllDirectories;
            var path = new FolderPath(args.OldFullPath.OriginalPath);
            switch (args.SenderChangeType)
            {
                case EventSenderType.Created:
                    AddFileItemsForFolder(searchOption, library, list, path);
                    break;
                case EventSenderType.Deleted:
                    RemoveFileItemsFromFolder(path, library, list);
                    break;
                case EventSenderType.Renamed:
                    var newPath = new FolderPath(args.NewFullPath.OriginalPath);
                    RemoveFileItemsFromFolder(path, library, list);
                    AddFileItemsForFolder(searchOption, library, list, newPath);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Only files with the library's supported extensions are added; an IOException is logged
        /// and the remaining files are skipped.
        /// </summary>
        private static void AddFileItemsForFolder(System.IO.SearchOption searchOption, IFsdsLibrary library, IFsdsList list, IFolderPath newFolder)
        {
            try
            {
                var files = newFolder.GetChildFilesWithExtensions(searchOption == System.IO.SearchOption.AllDirectories, library.SupportedExtensions);
                foreach (var file in files)
                {
                    library.AddFileItemToLibraryAndList(file, list, true, false);
                }
            }
            catch (IOException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_IGNORED_EXCEPTION);
            }
        }

        /// <summary>
        /// Removes only items under the folder whose files no longer exist, so items whose files
        /// are still present stay in the list.
        /// </summary>
        private static void RemoveFileItemsFromFolder(IFolderPath folderPath, IFsdsLibrary library, IFsdsList list)
        {
            foreach (var fileItem in list.Items)
            {
                if (FolderPath.IsAncestor(fileItem.FilePath, folderPath))
                {
                    if (!fileItem.FilePath.Exists)
                    {
                        library.RemoveFileItemFromLibraryAndList(fileItem.FilePath, list);
                    }
                }
            }
        }

        /// <summary>
        /// The clone is taken before the items are removed, so the watcher is removed using the
        /// list as it was.
        /// </summary>
        private void ProcessWatchedFolderRename(IFsdsLibrary library, IFsdsList oldList)
        {
            var watcher = (FsdsDataSourceWatcher)Watcher;
            var removedList = oldList.GetClone();
            foreach (var fileItem in oldList.Items)
            {
                library.RemoveFileItemFromLibraryAndList(fileItem.FilePath, oldList);
            }
            watcher.RemoveFolderWatcher(removedList);
        }

        /// <summary>
        /// Unhooks watcher events before the base stops and disposes the watcher, and commits the
        /// folder library session while the library is still alive, because the base disposes it
        /// afterwards.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                _libraryWatcher.DataSourceChanged -= OnLibraryChanged;

                var library = Library as IFsdsLibrary;
                if (library != null)
                {
                    library.FolderLibrarySession.Commit();
                }
            }
            base.Dispose(disposing);
        }
    }
}
