/*
 * Watches one folder through two FileSystemWatcher instances: one obtained from the folder itself
 * for changes inside it, and one obtained from its parent and limited to directory-name changes,
 * so that the folder's own rename or deletion can be seen. Subclasses hook up handlers in
 * InitializeWatchers and raise the three public events. Raw changes are wrapped in
 * FolderWatcherChangeEventArgs, which classifies each change and records its old and new paths.
 * Start and Stop switch event raising on both watchers under a shared lock. TerminateWatch stops
 * the watchers, disposes the change queue and unhooks the handlers before disposing the watcher.
 */
using System;
using System.IO;

using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// T is the argument type carried by the three public notifications, which subclasses declare
    /// and raise.
    /// </summary>
    public abstract class FolderWatcher<T> : DisposableBase where T: EventArgs
    {
        /// <summary>
        /// Set once in the constructor and exposed through Queue; TerminateWatch disposes it, so it
        /// does not outlive a terminated watch.
        /// </summary>
        protected readonly FolderWatcherChangeEventQueue<FolderWatcherChangeEventArgs> _queue;

        /// <summary>
        /// Watcher for the folder's contents; non-null from construction until Dispose sets it to
        /// null, so Stop null-checks it and TerminateWatch reads it only while not disposed.
        /// </summary>
        protected FileSystemWatcher _fileWatcher;
        /// <summary>
        /// Watcher on the parent for the folder's own name; stays null when the folder has no
        /// parent, so every use checks for null.
        /// </summary>
        protected FileSystemWatcher _folderWatcher;
        /// <summary>
        /// Serializes Start and Stop so that toggling EnableRaisingEvents on the two watchers
        /// happens as one step.
        /// </summary>
        protected readonly object _watcherLock;

        public abstract event EventHandler<T> NotifyOfWatcherError;
        public abstract event EventHandler<T> NotifyWatchedFolderRenamed;
        public abstract event EventHandler<T> NotifyWatchedFolderDeleted;

        protected abstract void OnWatchedFolderRenamed(object sender, RenamedEventArgs args);
        protected abstract void OnWatchedFolderDeleted(object sender, FileSystemEventArgs args);
        protected abstract void OnWatcherError(object sender, ErrorEventArgs args);
        protected abstract void InitializeWatchers(bool includeSubdirectories);

        protected FolderWatcher(IFolderPath folderPath, FolderWatcherChangeEventQueue<FolderWatcherChangeEventArgs> queue)
        {
            _watcherLock = new object();

            _queue = queue;

            if (_fileWatcher != null)
                _fileWatcher.Dispose();

            if (_folderWatcher != null)
                _folderWatcher.Dispose();

            _fileWatcher = folderPath.WatchFolder(false);

            if (folderPath.Parent != null)
            {
                _folderWatcher = folderPath.Parent.WatchFolder(false, folderPath.FolderName);
                // DirectoryName limits the parent watcher to directory create, delete and rename
                // events, so file changes in the parent do not reach the rename and delete
                // handlers.
                _folderWatcher.NotifyFilter = NotifyFilters.DirectoryName;
            }
        }

        public FolderWatcherChangeEventQueue<FolderWatcherChangeEventArgs> Queue
        {
            get { return _queue; }
        }

        /// <summary>
        /// Enables the parent watcher before the content watcher; disposal is rejected by
        /// Validate.NotDisposed, and the check is repeated inside the lock so that a disposal seen
        /// only after waiting for the lock is also rejected.
        /// </summary>
        public void Start()
        {
            Validate.NotDisposed(this);
            lock (_watcherLock)
            {
                Validate.NotDisposed(this);
                if (_folderWatcher != null)
                {
                    _folderWatcher.EnableRaisingEvents = true;
                }
                _fileWatcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Unlike Start, this can be called after Dispose: the null checks cover the watchers that
        /// Dispose sets to null, which is why TerminateWatch can call it unconditionally.
        /// </summary>
        public void Stop()
        {
            lock (_watcherLock)
            {
                if (_fileWatcher != null)
                {
                    _fileWatcher.EnableRaisingEvents = false;
                }
                if (_folderWatcher != null)
                {
                    _folderWatcher.EnableRaisingEvents = false;
                }
            }
        }

        /// <summary>
        /// Disposes both watchers and sets them to null before the base disposal, which is what the
        /// later null checks in Stop rely on.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_fileWatcher != null)
                {
                    _fileWatcher.Dispose();
                    _fileWatcher = null;
                }
                if (_folderWatcher != null)
                {
                    _folderWatcher.Dispose();
                    _folderWatcher = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Takes a sender and EventArgs so it can be attached as an event handler; Stop runs first
        /// so neither watcher raises more events while the queue and handlers are torn down.
        /// </summary>
        protected virtual void TerminateWatch(object sender, EventArgs args)
        {
            Stop();

            // Reading _fileWatcher below is only valid before Dispose sets it to null, hence this
            // guard; the queue's own IsDisposed check keeps it from being disposed twice.
            if (!IsDisposed)
            {
                if (!Queue.IsDisposed)
                {
                    Queue.Dispose();
                }

                _fileWatcher.Error -= OnWatcherError;

                if (_folderWatcher != null)
                {
                    _folderWatcher.Error -= OnWatcherError;
                    _folderWatcher.Renamed -= OnWatchedFolderRenamed;
                    _folderWatcher.Deleted -= OnWatchedFolderDeleted;
                }
            }
            // Runs whether or not the watcher was already disposed.
            base.Dispose();
        }
    }

    /// <summary>
    /// Turns a FileSystemWatcher argument into an EventSenderType plus old and new paths; for an
    /// ErrorEventArgs only OriginalArgs and SenderChangeType are set, and both paths stay null.
    /// </summary>
    public class FolderWatcherChangeEventArgs : EventArgs
    {
        private readonly IFolderOwner _folderOwner;
        private readonly EventArgs _originalArgs;
        private IFullPath _oldFullPath;
        private IFullPath _newFullPath;
        private EventSenderType _senderChangeType;

        public FolderWatcherChangeEventArgs(EventArgs fseArgs, IFolderOwner folderOwner) : this(fseArgs, folderOwner, false)
        {
        }

        /// <summary>
        /// isWatchedFolderEvent marks events from the parent watcher, so a rename or delete is
        /// classed as a change to the watched folder itself rather than to an item inside it; the
        /// two-argument constructor passes false.
        /// </summary>
        public FolderWatcherChangeEventArgs(EventArgs args, IFolderOwner folderOwner, bool isWatchedFolderEvent)
        {
            _originalArgs = args;
            _folderOwner = folderOwner;

            if (!IsWatchedFolderError(args))
            {
                InitializeRemainingMembers(args, isWatchedFolderEvent);
            }
        }

        public EventSenderType SenderChangeType
        {
            get { return _senderChangeType; }
        }

        public EventArgs OriginalArgs
        {
            get { return _originalArgs; }
        }

        public IFullPath OldFullPath
        {
            get { return _oldFullPath; }
        }

        public IFullPath NewFullPath
        {
            get { return _newFullPath; }
        }

        public IFolderOwner FolderOwner
        {
            get { return _folderOwner; }
        }

        private bool IsWatchedFolderError(EventArgs args)
        {
            var errorEventArgs = args as ErrorEventArgs;
            bool isError = errorEventArgs != null;
            if (isError)
                _senderChangeType = EventSenderType.WatcherError;

            return isError;
        }

        private void InitializeRemainingMembers(EventArgs args, bool isWatchedFolderEvent)
        {
            // Any argument that is not an ErrorEventArgs must be a FileSystemEventArgs; any other
            // EventArgs type fails this cast with InvalidCastException.
            var fseArgs = (FileSystemEventArgs)args;

            SetChangeType(fseArgs, isWatchedFolderEvent);

            _newFullPath = new FullPath(fseArgs.FullPath);

            // Only the two rename kinds carry RenamedEventArgs; for example, renaming a.txt to
            // b.txt gives an OldFullPath ending in a.txt and a NewFullPath ending in b.txt.
            if (_senderChangeType == EventSenderType.FileOrFolderRename || _senderChangeType == EventSenderType.WatchedFolderRename)
            {
                var reArgs = (RenamedEventArgs)fseArgs;
                _oldFullPath = new FullPath(reArgs.OldFullPath);
            }
            else
            {
                // For create, change, delete and unrecognised kinds, both properties refer to the
                // same FullPath instance.
                _oldFullPath = _newFullPath;
            }
        }

        private void SetChangeType(FileSystemEventArgs args, bool isWatchedFolderEvent)
        {
            switch (args.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    _senderChangeType = EventSenderType.FileOrFolderCreate;
                    break;

                case WatcherChangeTypes.Renamed:
                    _senderChangeType = EventSenderType.FileOrFolderRename;
                    _senderChangeType = isWatchedFolderEvent ? EventSenderType.WatchedFolderRename : EventSenderType.FileOrFolderRename;
                    break;

                case WatcherChangeTypes.Deleted:
                    _senderChangeType = EventSenderType.FileOrFolderDelete;
                    _senderChangeType = isWatchedFolderEvent ? EventSenderType.WatchedFolderDelete : EventSenderType.FileOrFolderDelete;
                    break;

                case WatcherChangeTypes.Changed:
                    _senderChangeType = EventSenderType.FileOrFolderChange;
                    break;

                // An unrecognised ChangeType is reported as WatcherError, although both paths are
                // still filled in.
                default:
                    _senderChangeType = EventSenderType.WatcherError;
                    break;
            }
        }
    }
}
