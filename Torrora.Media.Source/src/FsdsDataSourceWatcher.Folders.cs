using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Source
{
    /// <summary>
    /// The folder watchers of the watched lists (the half of this class its callers use to add and drop them).
    /// </summary>
    public sealed partial class FsdsDataSourceWatcher
    {
        /// <summary>
        /// Watches the list's folder (with its subfolders when asked): changes inside it and the folder's own
        /// rename, deletion or watch error come as DataSourceChanged, and so does the list's addition.
        /// </summary>
        public void AddFolderWatcher(IFsdsList list, bool includeSubfolders)
        {
            if (!list.FolderPath.IsWatchablePath())
                return;
            lock (_sourceWatcherLock)
            {
                Validate.NotDisposed(this);
                var queue = new FsdsFolderWatcherChangeEventQueue(list, true);
                queue.NotifyOfChange += OnFolderChanged;
                var folderWatcher = new MediaFolderWatcher(list, queue, includeSubfolders);
                folderWatcher.NotifyWatchedFolderRenamed += OnWatchedFolderNeedsRemoval;
                folderWatcher.NotifyWatchedFolderDeleted += OnWatchedFolderNeedsRemoval;
                folderWatcher.NotifyOfWatcherError += OnWatchedFolderNeedsRemoval;
                _folderWatchers[list.Id] = folderWatcher;
                RaiseChangeEventForFolderAddRemove(list, FolderAddRemoveType.Add);
            }
        }

        private void DisposeFolderWatcher(MediaFolderWatcher folderWatcher)
        {
            folderWatcher.Queue.NotifyOfChange -= OnFolderChanged;
            folderWatcher.NotifyWatchedFolderRenamed -= OnWatchedFolderNeedsRemoval;
            folderWatcher.NotifyWatchedFolderDeleted -= OnWatchedFolderNeedsRemoval;
            folderWatcher.NotifyOfWatcherError -= OnWatchedFolderNeedsRemoval;
            folderWatcher.Dispose();
        }
    }
}
