/*
 * Base for a media library source that loads the library from a saved snapshot or from its origin,
 * then keeps it current as changes arrive. LoadDataSource picks the path: a usable snapshot
 * becomes the library at once and a refresh is queued on the thread pool, otherwise the subclass's
 * full load runs. Subclasses pass each change through InspectAndNotify, which diffs old and new
 * providers, marks the snapshot dirty and raises the change events. Subscriptions to the two
 * change events start and stop the watcher, and Disable cancels the task group and the token,
 * which IsDisabled reports.
 */
using System;
using Microsoft.Practices.Composite.Events;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.Tasks;
using CalneVio.Services.Tasks.Exceptions;
using Torrora.Media.Music;
using Task = CalneVio.Services.Tasks.Task;
using System.IO;

namespace Torrora.Media.Source
{
    /// <summary>
    /// Aggregator event published with the data source as its payload once a load or a change has
    /// been applied; see DataSourceLoadedFromLoader.
    /// </summary>
    public class LibraryLoadedFromLoader : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<DataSource>
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        public LibraryLoadedFromLoader()
            : base()
        {

        }
    }

    public abstract class DataSource : DisposableBase, IDataSource
    {
        /// <summary>
        /// Serializes library changes in subclasses with the snapshot save, so a save never writes
        /// a library mid-update and the dirty flag is read and cleared under the same lock.
        /// </summary>
        protected readonly object _synchronizeUpdates = new object();
        /// <summary>
        /// Guards the two private change delegates, so subscription, watcher start and stop, and
        /// the copy taken before raising all see one consistent state.
        /// </summary>
        protected object _eventLock = new object();
        /// <summary>
        /// Group that load tasks join through AddToActiveLoadTasks; once it is cancelled, further
        /// joins fail as load cancellations.
        /// </summary>
        protected TaskGroup _activeLoadTasks;
        protected ILibraryChangeDetector _libraryChangeDetector;
        protected ILibraryModifier _libraryModifier;
        /// <summary>
        /// Dirty flag: set by InspectAndNotify when inspections or the diff found changes, and
        /// cleared only after SaveDataSourceSnapshot writes the library.
        /// </summary>
        protected Boolean _needToSaveTle;
        
        protected IDataSourceLoader _libraryLoader;

        /// <summary>
        /// The later sources (MusicDataSource and those built on it) run their loads under this token; Disable
        /// cancels it with the load tasks.
        /// </summary>
        protected readonly System.Threading.CancellationTokenSource _activeLoadCancellationTokenSource = new System.Threading.CancellationTokenSource();

        /// <summary>The later sources' name for the library loader.</summary>
        protected IDataSourceLoader _dataSourceLoader
        {
            get { return _libraryLoader; }
        }
        protected IDataSourceChangeWatcher _libraryWatcher;
        protected IMediaLibrary _library;
        protected IEventAggregator _eventAggregator;

        public abstract MediaSource MediaSource { get; }

        // Other classes will use this value.  libraryWatcher will not 
        // necessarily be not-null.
        public abstract IDataSourceChangeWatcher Watcher { get; }

        protected abstract void OnLibraryChanged(object sender, EventArgs args);
        protected abstract void LoadOriginalDataSource();
        
        #region IDataSource Members

        public virtual IMediaLibrary Library
        {
            get { return _library; }
        }

        #region Event Implementation

        #region Raising Events
        // Implement event raising for DataSourceWatcher changes 
        // When calling LibraryChanged(null, null), treat DataSourceWatcher
        // Unprocessed changes.
        protected virtual event EventHandler<System.IO.FileSystemEventArgs> _libraryChanged;

        protected virtual event EventHandler<Torrora.Media.Library.LibraryStructureChangeEventArgs> _libraryStructureChanged;
        
        #endregion

        #region Exposing Change Events
        public virtual event EventHandler<System.IO.FileSystemEventArgs> LibraryChanged
        {
            add
            {
                lock (_eventLock)
                {
                    // Runs before the handler is added, so ProcessSubscription sees the events as
                    // they were before this subscription.
                    ProcessSubscription();

                    _libraryChanged += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    // Removal comes first so ProcessUnSubscription can see both events empty and
                    // stop the watcher.
                    _libraryChanged -= value;

                    ProcessUnSubscription();
                }
            }
        }

        public event EventHandler<Torrora.Media.Library.LibraryStructureChangeEventArgs> LibraryStructureChanged
        {
            add
            {
                lock (_eventLock)
                {
                    ProcessSubscription();

                    _libraryStructureChanged += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _libraryStructureChanged -= value;

                    ProcessUnSubscription();
                }
            }
        }

        /// <summary>
        /// Starts the watcher when at least one of the two change events has no handler yet; with
        /// no watcher nothing happens.
        /// </summary>
        private void ProcessSubscription()
        {
            if (_libraryWatcher != null)
            {
                if (_libraryChanged == null || _libraryStructureChanged == null)
                { _libraryWatcher.Start(); }
            }
        }

        /// <summary>
        /// Stops the watcher only once neither change event has any handler left.
        /// </summary>
        private void ProcessUnSubscription()
        {
            if (_libraryWatcher != null && _libraryChanged == null && _libraryStructureChanged == null)
            { _libraryWatcher.Stop(); }
        }
        #endregion
        #endregion

        #endregion

        /// <summary>
        /// Needs _activeLoadTasks to be set; a cancelled group's refusal is rethrown as
        /// DataSourceLoadCancelledException, the type the callers here catch.
        /// </summary>
        protected void AddToActiveLoadTasks(Task task)
        {
            try
            {
                _activeLoadTasks.AddTask(task);
            }
            catch (TaskGroupCancelledException e)
            {
                throw new DataSourceLoadCancelledException(e);
            }
        }

        /// <summary>
        /// Cancels the task group, when one exists, and the token; IsDisabled then returns true,
        /// and FilesystemDataSource.OnLibraryChanged ignores later changes.
        /// </summary>
        public virtual void Disable()
        {
            if (_activeLoadTasks != null)
            {
                _activeLoadTasks.Cancel();
            }
            _activeLoadCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Queues the save and returns at once; the write happens on the thread pool, and only when
        /// the library is an IMusicLibrary and changes are pending.
        /// </summary>
        public virtual void SaveDataSourceSnapshot(IDataSourceSnapshot snapshot)
        {
            var saveTLETask = new Task("Save_TLE_For_Source_" + MediaSource, LogManager.Logger);
            saveTLETask.AddOperation(new Operation(() =>
            {
                IMusicLibrary musicLibrary;
                // Holding _synchronizeUpdates keeps a change from landing between the write and
                // the clearing of the dirty flag, which would drop that change from the next save.
                lock (_synchronizeUpdates)
                {
                    musicLibrary = _library as IMusicLibrary;

                    if (_needToSaveTle && musicLibrary != null)
                    {
                        snapshot.Save(musicLibrary, MediaSource);
                        _needToSaveTle = false;
                    }
                }
            }));

            saveTLETask.RunOnThreadPool();
        }

        /// <summary>
        /// True once either cancellation has fired; a source with no task group relies on the token
        /// alone.
        /// </summary>
        public Boolean IsDisabled
        {
            get
            {
                return (_activeLoadTasks != null && _activeLoadTasks.IsCancelRequested) || _activeLoadCancellationTokenSource.IsCancellationRequested;
            }
        }

        #region Loading Tasks
        public virtual event EventHandler<LibraryLoadProgressEventArgs> LibraryLoadProgressUpdate;
        
        /// <summary>
        /// Raises LibraryLoadProgressUpdate with this source as the sender, whatever sender was
        /// passed in.
        /// </summary>
        protected void LibraryLoadStatusUpdate(Object sender, LibraryLoadProgressEventArgs libEventArgs)
        {
            Eventer.Raise(this, LibraryLoadProgressUpdate, libEventArgs);
        }

        /// <summary>
        /// Task name uses the last segment of ToString, e.g.
        /// "Torrora.Media.Source.FilesystemDataSource" gives
        /// "First_FilesystemDataSource_Library_Load_After_Loading_From_TLE".
        /// </summary>
        private void StartLibraryLoadInBackground()
        {
            var type = ToString().Split(new Char[] { '.' });
            var task = new Task("First_" + type[type.Length - 1] + "_Library_Load_After_Loading_From_TLE", 
                LogManager.Logger);
            // The refresh goes through the subclass's own change handler with empty event args.
            task.AddOperation(new Operation(() => OnLibraryChanged(this, EventArgs.Empty)));
            // If Disable already cancelled the group, the refresh is logged and dropped rather
            // than thrown to the loader's caller.
            try
            {
                AddToActiveLoadTasks(task);
            }
            catch (DataSourceLoadCancelledException e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_DATASOURCE_LOAD_CANCELLED);
                return;
            }
            
            task.RunOnThreadPool();
        }

        /// <summary>
        /// Does nothing when no aggregator was supplied.
        /// </summary>
        protected void DataSourceLoadedFromLoader()
        {
            if (_eventAggregator != null)
                _eventAggregator.GetEvent<LibraryLoadedFromLoader>().Publish(this);
        }

        #endregion

        /// <summary>
        /// Inspection depends on the provider pair: a null old provider runs a first inspection of
        /// the new one over the active tasks, and a different non-null new provider gets
        /// inspections applied from old to new. The same provider, or a null new one, runs no
        /// inspection. It then diffs, updates the dirty flag, raises both change events, logs,
        /// publishes LibraryLoadedFromLoader and reports Complete with count 0.
        /// </summary>
        protected void InspectAndNotify(IMediaItemProvider oldProvider, IMediaItemProvider newProvider)
        {
            var inspections = false;

            if (oldProvider == null)
            {
                inspections = _libraryModifier.PerformFirstInspection(newProvider, _activeLoadTasks);
            }
            else if (newProvider != oldProvider && newProvider != null)
            {
                inspections = _libraryModifier.ApplyInspections(oldProvider, newProvider);
            }

            // The diff runs for every pair passed in and feeds both the dirty flag and
            // LibraryStructureChanged.
            var eventArgs = _libraryChangeDetector.Diff(oldProvider, newProvider);

            // Once true, the flag stays true until a save clears it; for example, no inspections
            // and no changes found leave an earlier true untouched.
            _needToSaveTle = _needToSaveTle || inspections || eventArgs.ChangesFound();
            EventHandler<FileSystemEventArgs> libraryChangedEvent;
            // The delegate is copied under the lock and invoked outside it, so handlers run
            // without holding _eventLock and a concurrent unsubscribe cannot clear it between the
            // check and the call.
            lock (_eventLock)
            { libraryChangedEvent = _libraryChanged; }
            if (libraryChangedEvent != null) libraryChangedEvent(this, null);
            RaiseLibraryStructureChanged(eventArgs);

            LogManager.FENRETOLogger.WriteToLog(LogConstants.log_ID_DATASOURCE_REFRESH_SUCCESS,
                "Library Refresh Complete for MediaSource: " + MediaSource);

            DataSourceLoadedFromLoader();

            LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Complete));
        }

        #region Load Datasource
        /// <summary>
        /// Preconditions: a non-null snapshot for this source and no library yet, otherwise
        /// Validate throws. The snapshot's music library is taken as it is and reconciled in the
        /// background, so callers get a library before the refresh finishes.
        /// </summary>
        public virtual void LoadDataSource(IDataSourceSnapshot snapshot)
        {
            Validate.ParamNotNull(snapshot, "snapshot");
            Validate.AssertIsTrue<InvalidOperationException>(MediaSource == snapshot.Source);
            Validate.AssertIsTrue<DataSourceAlreadyLoadedException>(_library == null);
            var tleResult = snapshot.Load();

            if (tleResult != null)
            {
                _library = tleResult.MusicLibrary;
                StartLibraryLoadInBackground();
            }
            else
            {
                // No usable snapshot (missing, unreadable or for another source), so the subclass
                // loads synchronously.
                LoadOriginalDataSource();
            }
        }
        #endregion

        /// <summary>
        /// Loads the library from its source (the later form of the load, which reads no snapshot here).
        /// </summary>
        public virtual void LoadDataSource(System.Threading.CancellationToken cancellationToken)
        {
            LoadOriginalDataSource();
        }

        #region Raise Event Methods
        protected void RaiseLibraryStructureChanged(Torrora.Media.Library.LibraryStructureChangeEventArgs e)
        {
            // Always raise on the UI thread
            Eventer.Raise(null, _libraryStructureChanged, e);
        }
        #endregion
        
        /// <summary>
        /// Disable runs first so in-flight loads are cancelled before the watcher is stopped,
        /// disposed and cleared.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                Disable();
                if (_libraryWatcher != null)
                {
                    _libraryWatcher.Stop();
                    _libraryWatcher.Dispose();
                    _libraryWatcher = null;

                    _libraryLoader = null;

                    if (_library != null)
                    {
                        _library.Dispose();
                        _library = null;
                    }
                }
            }
            base.Dispose(disposing);
        }
        #region IDataSource Members
        /// <summary>
        /// Exposes the base class's disposed state through the interface.
        /// </summary>
        Boolean IDataSource.IsDisposed
        {
            get { return IsDisposed; }
        }
        #endregion
    }
}
