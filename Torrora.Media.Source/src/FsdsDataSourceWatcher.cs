/*
 * Keeps one `MediaFolderWatcher` per list, keyed by list id, and reports all their changes as the
 * single `DataSourceChanged` event with the original args passed through. `_sourceWatcherLock`
 * serializes removal, `Start`, `Stop` and disposal over the dictionary. After disposal no further
 * events are raised. A removal also raises an add/remove event of its own, so listeners see that
 * the list's folder is no longer watched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;

namespace Torrora.Media.Source
{
    public sealed partial class FsdsDataSourceWatcher :
        DisposableBase,
        IDataSourceChangeWatcher
    {
        private readonly object _sourceWatcherLock = new object();
        /// <summary>
        /// Keyed by `IMediaRef` list ids, so each list holds at most one watcher.
        /// </summary>
        private readonly IDictionary<IMediaRef, MediaFolderWatcher> _folderWatchers;
        private MediaSource _mediaSource;

        public FsdsDataSourceWatcher(MediaSource mediaSource)
        {
            _mediaSource = mediaSource;
            _folderWatchers = new Dictionary<IMediaRef, MediaFolderWatcher>();
        }

        internal IDictionary<IMediaRef, MediaFolderWatcher> FolderWatchers
        {
            get
            {
                Validate.NotDisposed(this);
                return _folderWatchers;
            }
        }

        #region Methods

        /// <summary>
        /// A non-watchable path returns before the lock and the disposed check, with no event.
        /// Otherwise the list's watcher is disposed and removed if present, and the Remove event is
        /// raised whether or not one was registered.
        /// </summary>
        public void RemoveFolderWatcher(IFsdsList list)
        {
            if (!list.FolderPath.IsWatchablePath())
                return;
            lock (_sourceWatcherLock)
            {
                Validate.NotDisposed(this);
                if (_folderWatchers.ContainsKey(list.Id))
                {
                    DisposeFolderWatcher(_folderWatchers[list.Id]);
                    _folderWatchers.Remove(list.Id);
                }
                // Raised while `_sourceWatcherLock` is held, so `DataSourceChanged` handlers run
                // inside the lock.
                RaiseChangeEventForFolderAddRemove(list, FolderAddRemoveType.Remove);
            }
        }

        private void RaiseChangeEventForFolderAddRemove(IFsdsList list, FolderAddRemoveType changeType)
        {
            RaiseDataSourceChangedEvent(this, new FsdsAddRemoveEventArgs(changeType, list));
        }

        #endregion

        #region Disposable Pattern

        /// <summary>
        /// Takes the lock so that `Start`, `Stop` or a removal cannot iterate the dictionary while
        /// its watchers are being disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (_sourceWatcherLock)
            {
                if (disposing)
                {
                    foreach (var fsw in _folderWatchers.Values)
                    {
                        DisposeFolderWatcher(fsw);
                    }
                }
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Implementation of IDataSourceChangeWatcher

        #region Event DataSourceChanged
        public event EventHandler DataSourceChanged;
        #endregion
        
        /// <summary>
        /// Throws if disposed. A `FileNotFoundException` from one watcher is logged and the
        /// remaining watchers still start; any other exception stops the loop and propagates.
        /// </summary>
        public void Start()
        {
            lock (_sourceWatcherLock)
            {
                Validate.NotDisposed(this);
                foreach (var fileAndFolderWatcher in _folderWatchers.Values)
                {
                    try
                    {
                        fileAndFolderWatcher.Start();
                    }
                    catch (FileNotFoundException exc)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(exc, LogConstants.LOG_ID_GENERAL_ERROR);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike `Start`, returns quietly when already disposed.
        /// </summary>
        public void Stop()
        {
            lock (_sourceWatcherLock)
            {
                if (IsDisposed)
                    return;
                foreach (var key in _folderWatchers.Keys)
                {
                    _folderWatchers[key].Stop();
                }
            }
        }

        #endregion

        #region Event Handlers

        private void OnFolderChanged(object sender, FolderWatcherChangeEventArgs e)
        {
            RaiseDataSourceChangedEvent(this, e);
        }

        private void OnWatchedFolderNeedsRemoval(object sender, FolderWatcherChangeEventArgs e)
        {
            RaiseDataSourceChangedEvent(this, e);
        }

        /// <summary>
        /// Raised through `Eventer.Raise` only while not disposed.
        /// </summary>
        private void RaiseDataSourceChangedEvent(object sender, System.EventArgs args)
        {
            if (!IsDisposed)
                Eventer.Raise(sender, DataSourceChanged, args);
        }

        #endregion
    }
}
