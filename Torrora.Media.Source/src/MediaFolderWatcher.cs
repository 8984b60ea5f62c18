/*
 * Watches one list's folder. The file watcher's create, delete and rename events go into the
 * shared change queue. A rename or delete of the watched folder itself, or an error from either
 * watcher, raises this class's matching event and then ends the watch. `InitializeWatchers`
 * attaches the handlers under `_watcherLock`, and `TerminateWatch` detaches the same set under
 * that lock. Every handler does nothing once the watcher is disposed.
 */
using System;
using System.IO;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Source
{
    internal sealed class MediaFolderWatcher :
        FolderWatcher<FolderWatcherChangeEventArgs>
    {
        private readonly IFolderOwner _list;
        public override event EventHandler<FolderWatcherChangeEventArgs> NotifyOfWatcherError;
        public override event EventHandler<FolderWatcherChangeEventArgs> NotifyWatchedFolderRenamed;
        public override event EventHandler<FolderWatcherChangeEventArgs> NotifyWatchedFolderDeleted;

        public MediaFolderWatcher(IFolderOwner list, FsdsFolderWatcherChangeEventQueue queue, bool includeSubdirectories)
            :
                base(
                list.FolderPath, queue)
        {
            _list = list;
            // Only Created, Deleted and Renamed are queued; `Changed` events are not subscribed
            // here.
            InitializeWatchers(includeSubdirectories);
        }

        protected override void InitializeWatchers(bool includeSubdirectories)
        {
            lock (_watcherLock)
            {
                if (IsDisposed)
                    return;
                _fileWatcher.IncludeSubdirectories = includeSubdirectories;
                _fileWatcher.Created += _queue.QueueChangeDeleteCreate;
                _fileWatcher.Deleted += _queue.QueueChangeDeleteCreate;
                _fileWatcher.Renamed += _queue.QueueRename;
                _fileWatcher.Error += OnWatcherError;

                // When there is no folder watcher, renames and deletes of the watched folder
                // itself are not reported.
                if (_folderWatcher != null)
                {
                    _folderWatcher.Error += OnWatcherError;
                    _folderWatcher.Renamed += OnWatchedFolderRenamed;
                    _folderWatcher.Deleted += OnWatchedFolderDeleted;
                    _folderWatcher.EnableRaisingEvents = true;
                }

                // Enabled only after every handler is attached, so no file event arrives before
                // its handler.
                _fileWatcher.EnableRaisingEvents = true;
            }
        }

        protected override void TerminateWatch(object sender, EventArgs args)
        {
            // Stops watching before the handlers are detached, so no event reaches the queue while
            // the subscriptions change.
            base.Stop();
            lock (_watcherLock)
            {
                if (IsDisposed)
                    return;
                _fileWatcher.Created -= _queue.QueueChangeDeleteCreate;
                _fileWatcher.Deleted -= _queue.QueueChangeDeleteCreate;
                _fileWatcher.Renamed -= _queue.QueueRename;
                _fileWatcher.Error -= OnWatcherError;

                if (_folderWatcher != null)
                {
                    _folderWatcher.Error -= OnWatcherError;
                    _folderWatcher.Renamed -= OnWatchedFolderRenamed;
                    _folderWatcher.Deleted -= OnWatchedFolderDeleted;
                }
            }

            // The base teardown runs only after this class's handlers are removed.
            base.TerminateWatch(sender, args);
        }

        protected override void OnWatchedFolderRenamed(object sender, RenamedEventArgs args)
        {
            if (IsDisposed)
                return;
            base.Stop();
            // The order is stop, notify, then terminate, so listeners learn of the rename while
            // the subscriptions still exist.
            NotifyWatchedFolderRenamed(sender, new FolderWatcherChangeEventArgs(args, _list, true));
            TerminateWatch(this, null);
        }

        protected override void OnWatchedFolderDeleted(object sender, FileSystemEventArgs args)
        {
            if (IsDisposed)
                return;
            base.Stop();
            NotifyWatchedFolderDeleted(sender, new FolderWatcherChangeEventArgs(args, _list, true));
            TerminateWatch(this, null);
        }

        protected override void OnWatcherError(object sender, ErrorEventArgs args)
        {
            if (IsDisposed)
                return;
            base.Stop();
            NotifyOfWatcherError(this, new FolderWatcherChangeEventArgs(args, _list, true));
            TerminateWatch(this, null);
            // Logged after listeners are notified and the watch is torn down.
            LogManager.FENRETOLogger.WriteExceptionToLog(args.GetException(), LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
        }
    }
}
