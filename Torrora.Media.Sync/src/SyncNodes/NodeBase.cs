using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Notification;
using Torrora.Media.Device;
using Torrora.Media.Device.PathAssignment;
using Torrora.Media.Library;
using Torrora.Media.Source;
using Torrora.Media.Source.Device;
using Torrora.Media.Sync.SyncEngine;
using IPathAssigner = Torrora.Media.Device.PathAssignment.IPathAssigner;
using LibraryStructureChangeEventArgs = Torrora.Media.Library.LibraryStructureChangeEventArgs;

namespace Torrora.Media.Sync.SyncNodes
{
    /// <summary>
    /// Base class for all nodes
    /// </summary>
    public abstract class NodeBase : DisposableBase, INode
    {
        #region Private Members

        private readonly IDictionary<MediaSource, IDataSourceDetector> _dataSourceDetectors;
        private readonly IDictionary<MediaSource, IDataSource> _dataSources;
        protected readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;
        protected INodeWorkManager _nodeWorkManager;
        protected readonly object _dataSourceLock = new object();
        protected readonly HashSet<MediaSource> _loadedDataSources;
        private readonly IDictionary<MediaSource, List<Action>> _deferredDataSourceOperations;
        private bool _isLinked = true;

        #endregion Private Members

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeBase"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        protected NodeBase(IUnityContainer container)
        {
            _container = container;
            _dataSources = new Dictionary<MediaSource, IDataSource>();
            _dataSourceDetectors = new Dictionary<MediaSource, IDataSourceDetector>();
            _loadedDataSources = new HashSet<MediaSource>();

            // Without a container, the event aggregator stays null and DataSourceInitializer
            // receives null.
            if (_container != null)
            {
                _eventAggregator = container.Resolve<IEventAggregator>();
            }

            _deferredDataSourceOperations = new Dictionary<MediaSource, List<Action>>();
        }

        #region Public Members

        /// <summary>
        /// Gets the pin.
        /// </summary>
        /// <value>
        /// The pin.
        /// </value>
        public abstract uint Pin { get; }

        // Gets the associated device's root path for a given media source.
        public abstract IFolderPath GetMediaRootPath(MediaSource mediaSource);

        // Stores the path assigner.
        protected IPathAssigner PathAssigner { get; set; }

        /// <summary>
        /// Gets the event aggregator.
        /// </summary>
        /// <value>
        /// The event aggregator.
        /// </value>
        protected IEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
        }

        /// <summary>
        /// Helps in mapping Media sources to Validators (for now only on device)
        /// </summary>
        /// <value>
        /// The dictionary mapping Media Source to validator.
        /// </value>
        public IDictionary<MediaSource, IDataSourceDetector> DataSourceDetectors
        {
            get { return _dataSourceDetectors; }
        }

        /// <summary>
        /// Gets the container
        /// </summary>
        /// <value>
        /// The container.
        /// </value>
        public IUnityContainer Container
        {
            get { return _container; }
        }

        /// <summary>
        /// Occurs when data source library is updated
        /// </summary>
        public event EventHandler<LibraryStructureChangeEventArgs> DataSourceLibraryChanged;

        /// <summary>
        /// Event to notify subscribers when sync is enabled/disabled for a particular media source
        /// </summary>
        public event EventHandler<SyncEnabledEventArgs> SyncEnabledEvent;

        /// <summary>
        /// Set whether a new media source will allow new media resources
        /// </summary>
        /// <param name="mediaSource">New media source</param>
        /// <param name="blacklist">True to blacklist, False otherwise</param>
        public abstract void SetBlacklistNewDeviceMedia(MediaSource mediaSource, bool blacklist);

        /// <summary>
        /// Whether the new media source will allow new media resources
        /// </summary>
        /// <param name="mediaSource">New media source</param>
        /// <returns>True if will blacklist, false otherwise</returns>
        public abstract bool ShouldBlacklistNewDeviceMedia(MediaSource mediaSource);

        /// <summary>
        /// Gets the associated media source.
        /// </summary>
        /// <param name="mediaSource">The media source.</param>
        /// <returns>
        /// The associated MediaSource or DefaultMediaSource if no associated MedaSource exists.
        /// </returns>
        public abstract MediaSource GetAssociatedMediaSource(MediaSource mediaSource);

        /// <summary>
        /// Displays a notification based on a source.
        /// </summary>
        /// <param name="message">The message to display to the user.</param>
        public void DisplayNotification(NotificationMessage message)
        {
            _container.Resolve<INotifier>().Notify(message);
        }

        /// <summary>
        /// Occurs when Link status changed.
        /// </summary>
        public event EventHandler LinkStatusChanged;

        /// <summary>
        /// Initializes the specified media sources.
        /// </summary>
        /// <param name="mediaSources">The media sources.</param>
        public void Initialize(IEnumerable<MediaSource> mediaSources)
        {
            // A second call is a no-op. Note that IsInitialized is set only at the end, so two
            // concurrent first calls can both run the body.
            if (IsInitialized)
            {
                return;
            }

            // Detectors must exist before CreateDataSource, which looks each media source up in
            // DataSourceDetectors.
            lock (_dataSourceLock)
            {
                LoadDataSourceDetectors();
            }
            InitializeSettings();

            foreach (var mediaSource in mediaSources)
            {
                CreateDataSource(mediaSource);
            }

            IsInitialized = true;
        }

        /// <summary>
        /// Allow derived classes to perform initialization
        /// </summary>
        protected virtual void InitializeSettings()
        {
        }

        /// <summary>
        /// Loaded a data source for such that we make sure it is present 
        /// in our dictionary when testing source availability.
        /// </summary>
        /// <param name="source">The source.</param>
        private void CreateDataSource(MediaSource source)
        {
            // Failures while creating the data source are swallowed. The media source is then
            // simply absent from _dataSources, and LoadDataSource creates it later.
            DataSource dataSource = null;
            try
            {
                // Throws KeyNotFoundException, caught below, if no detector was registered for
                // this media source.
                var detector = DataSourceDetectors[source];
                // Only an Available detector gets a data source now. An unavailable one is left
                // for LoadDataSource to create on demand.
                if (detector.Status == DataSourceStatus.Available)
                {
                    dataSource = DataSourceDetectors[source].CreateDataSource();
                    dataSource.LibraryStructureChanged += new EventHandler<LibraryStructureChangeEventArgs>(OnDataSourceLibraryChanged);
                }
            }
            catch (Exception)
            {
            }

            lock (_dataSourceLock)
            {
                if (dataSource != null)
                {
                    _dataSources[source] = dataSource;
                }
            }
        }

        /// <summary>
        /// Gets the node work manager.
        /// </summary>
        /// <value>
        /// The node work manager.
        /// </value>
        public INodeWorkManager NodeWorkManager
        {
            get { return _nodeWorkManager; }
        }

        /// <summary>
        /// Occurs when [work queue connected].
        /// </summary>
        public event EventHandler WorkQueueConnected;

        /// <summary>
        /// Occurs when [work queue disconnected].
        /// </summary>
        public event EventHandler WorkQueueDisconnected;

        /// <summary>
        /// Deletes the items.
        /// </summary>
        /// <param name="mediaSource">The media source.</param>
        /// <param name="mediaItems">The media items.</param>
        public virtual void DeleteItems(MediaSource mediaSource, IEnumerable<IMediaItem> mediaItems)
        {
        }

        /// <summary>
        /// Loads the data source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <exception cref="InvalidOperationException">Invalid Media Source:  + source</exception>
        public virtual void LoadDataSource(MediaSource source, CancellationToken cancellationToken)
        {
            // Throws, without raising DataSourceLoadFailed, when the node is not initialized, the
            // source is invalid, or it is not ready to load.
            ValidateLoadDataSource(source);

            IDataSource dataSource = this.GetDataSource<IDataSource>(source);

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Null when CreateDataSource skipped or failed for this source.
                if (dataSource == null)
                {
                    // If the datasource was not already created (perhaps CreateDataSource failed),
                    // create it now
                    dataSource = DataSourceDetectors[source].CreateDataSource();
                    dataSource.LibraryStructureChanged += OnDataSourceLibraryChanged;
                    lock (_dataSourceLock)
                    {
                        _dataSources[source] = dataSource;
                    }
                }

                // Subscribed on every call, so each load must be balanced by the SrcRemoved or
                // unload unsubscribe.
                dataSource.LibraryLoadProgressUpdate += OnLibraryLoadProgressUpdate;
                var initializer = new DataSourceInitializer(_eventAggregator);
                // Blocks until loading ends or the token cancels. Progress arrives through
                // OnLibraryLoadProgressUpdate, which may run before this returns.
                initializer.LoadDataSource(dataSource, source, cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                RaiseDataSourceLoadFailed(source);
            }
        }

        /// <summary>
        /// Hook for derived nodes to refuse a load. When it returns false, ValidateLoadDataSource
        /// throws before any data source is created or subscribed.
        /// </summary>
        protected virtual bool MediaSourceReadyForLoading(MediaSource source)
        {
            return true;
        }

        private void OnDataSourceLibraryChanged(object sender, LibraryStructureChangeEventArgs e)
        {
            // Listeners are invoked in parallel, so no ordering between them can be relied on.
            Eventer.RaiseParallel(sender, DataSourceLibraryChanged, e);
        }

        /// <summary>
        /// Called when [library load progress update].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LibraryLoadProgressEventArgs"/> instance containing the event data.</param>
        private void OnLibraryLoadProgressUpdate(object sender, LibraryLoadProgressEventArgs e)
        {
            // The sender is always the data source that was subscribed in LoadDataSource, so the
            // cast holds.
            IDataSource ds = (IDataSource)sender;
            switch (e.LibraryLoadProgress)
            {
                case LibraryLoadProgress.Starting:
                    RaiseDataSourceLoadStarting(ds);
                    break;

                case LibraryLoadProgress.Complete:
                    // Marking the source loaded and flushing deferred work happen under one lock.
                    // That way ExecuteWhenDataSourceLoaded sees either the queued list or the
                    // loaded flag, never neither.
                    lock (_dataSourceLock)
                    {
                        _loadedDataSources.Add(ds.MediaSource);
                        ExecuteDeferredDataSourceOperations(ds.MediaSource);
                    }

                    // Raised outside the lock so listeners that call back into the node cannot
                    // deadlock on _dataSourceLock.
                    RaiseDataSourceLoadComplete(ds.MediaSource, ds);
                    
                    break;

                case LibraryLoadProgress.SrcRemoved:
                    // A removed source stops reporting progress here. A later LoadDataSource
                    // subscribes again, so without this a reload would deliver each progress event
                    // twice.
                    ds.LibraryLoadProgressUpdate -= OnLibraryLoadProgressUpdate;
                    RaiseDataSourceLoadFailed(ds.MediaSource);
                    break;
                    
                case LibraryLoadProgress.IncrementalUpdateComplete:
                    RaiseDataSourceUpdateComplete(ds.MediaSource);
                    break;
                case LibraryLoadProgress.Cancelled:
                    break;
                case LibraryLoadProgress.GetRootDirectoryInfo:
                    break;
                case LibraryLoadProgress.SyncDevice:
                    break;

                // Any LibraryLoadProgress value not listed above throws on the data source's event
                // thread. A new enum value must be added here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void RaiseDataSourceUpdateComplete(MediaSource mediaSource)
        {
            Eventer.Raise(this, DataSourceUpdateComplete, new MediaSourceEventArgs(mediaSource));
        }

        /// <summary>
        /// Callers must hold _dataSourceLock. Each queued action starts on its own task, so the
        /// actions for one media source may run in any order and in parallel. The list is cleared
        /// after scheduling, so each action runs once per load; an action queued after a later
        /// unload waits for the next Complete.
        /// </summary>
        private void ExecuteDeferredDataSourceOperations(MediaSource mediaSource)
        {
            List<Action> opList;
            if (_deferredDataSourceOperations.TryGetValue(mediaSource, out opList))
            {
                foreach (var action in opList)
                {
                    Task.Factory.StartNew(action);
                }

                opList.Clear();
            }
        }

        /// <summary>
        /// Runs the action on a task once the media source's library has finished loading. The
        /// loaded check and the enqueue share _dataSourceLock with the Complete handler, so an
        /// action cannot slip between the check and the flush and be left queued. If already
        /// loaded, the action starts at once on a task and never runs on the caller's thread.
        /// </summary>
        protected void ExecuteWhenDataSourceLoaded(MediaSource dataSource, Action action)
        {
            List<Action> opList;
            lock (_dataSourceLock)
            {
                if (IsDataSourceLoaded(dataSource))
                {
                    Task.Factory.StartNew(action);
                }
                else
                {
                    if (_deferredDataSourceOperations.TryGetValue(dataSource, out opList))
                    {
                        opList.Add(action);
                    }
                    else
                    {
                        _deferredDataSourceOperations[dataSource] = new List<Action>
                                                                        {
                                                                            action
                                                                        };
                    }
                }
            }
        }

        private void ValidateLoadDataSource(MediaSource source)
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Initialize the node before loading: " + source);
            }

            if (!IsValidMediaSource(source))
            {
                throw new InvalidOperationException("Invalid Media Source: " + source);
            }
            if (!MediaSourceReadyForLoading(source))
            {
                throw new InvalidOperationException("Media source not ready to be loaded: " + source);
            }
        }

        protected abstract void LoadDataSourceDetectors();

        /// <summary>
        /// Determines whether [is valid media source] [the specified source].
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>
        ///   <c>true</c> if [is valid media source] [the specified source]; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool IsValidMediaSource(MediaSource source);

        /// <summary>
        /// Turns off the watcher for the data source of the specified media source.
        /// </summary>
        /// <param name="mediaSource">The media source.</param>
        protected abstract void TurnOffWatcherForDataSource(MediaSource mediaSource);

        /// <summary>
        /// Get the data source associated with a particular media source
        /// </summary>
        /// <param name="source">The media source</param>
        /// <param name="dataSource">The data source</param>
        /// <returns>True if found, false otherwise</returns>
        /// <exception cref="InvalidOperationException">thrown if invalid media source, or data source not of the requested type</exception>
        public virtual bool TryGetDataSource<T>(MediaSource source, out T dataSource) where T : IDataSource
        {
            // Validation throws before any lookup, so an invalid source never returns false.
            if (!IsValidMediaSource(source))
            {
                throw new InvalidOperationException("Invalid Media Source: " + source);
            }

            IDataSource dataSourceFound;
            bool found;
            lock (_dataSourceLock)
            {
                found = _dataSources.TryGetValue(source, out dataSourceFound);
            }

            // A source that is present but of the wrong type throws rather than returning false.
            if (found && !(dataSourceFound is T))
            {
                throw new InvalidOperationException("Cannot find Data Source for " + source + ": is not of type: " + typeof(T));
            }

            dataSource = (T)dataSourceFound;
            return found;
        }

        /// <summary>
        /// Gets the data source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>DataSource</returns>
        public virtual T GetDataSource<T>(MediaSource source) where T : IDataSource
        {
            if (!IsValidMediaSource(source))
            {
                throw new InvalidOperationException("Invalid Media Source: " + source);
            }

            IDataSource dataSource;
            lock (_dataSourceLock)
            {
                // Not found: dataSource is null here, so the cast returns default(T), which is
                // null for reference types.
                if (!_dataSources.TryGetValue(source, out dataSource))
                {
                    return (T)dataSource;
                }
            }
            if (!(dataSource is T))
            {
                throw new InvalidOperationException("Cannot find Data Source for " + source + ": is not of type: " + typeof(T));
            }

            return (T)dataSource;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is work queue connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is work queue connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsWorkQueueConnected { get; protected set; }

        /// <summary>
        /// Determines whether [is data source created] [the specified source].
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>
        ///   <c>true</c> if [is data source created] [the specified source]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDataSourceCreated(MediaSource source)
        {
            // Read without _dataSourceLock, so this may race with unload or creation on other
            // threads.
            return _dataSources.ContainsKey(source);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is linked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is linked; otherwise, <c>false</c>.
        /// </value>
        public bool IsLinked
        {
            get { return _isLinked; }
            protected set
            {
                // LinkStatusChanged is raised only on a real change. Setting the same value twice
                // notifies once.
                if (_isLinked != value)
                {
                    _isLinked = value;
                    Eventer.Raise(this, LinkStatusChanged);
                }
            }
        }

        /// <summary>
        /// Gets the media sources.
        /// </summary>
        /// <value>
        /// The media sources.
        /// </value>
        public IEnumerable<MediaSource> MediaSources
        {
            // Returns a snapshot copy, so callers can enumerate while sources are unloaded.
            get { return _dataSources.Keys.ToList(); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Determines whether [is data source loaded].
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public bool IsDataSourceLoaded(MediaSource source)
        {
            bool result;
            lock (_dataSourceLock)
            {
                result = _loadedDataSources.Contains(source);
            }
            return result;
        }

        #endregion Public Members

        /// <summary>
        /// Publishes the status of the network and service queue.
        /// </summary>
        /// <param name="connected">if set to <c>true</c> [connected].</param>
        protected void PublishWorkQueueStatus(bool connected)
        {
            if (connected)
            {
                IsWorkQueueConnected = true;
                Eventer.Raise(this, WorkQueueConnected);
            }
            else
            {
                IsWorkQueueConnected = false;
                Eventer.Raise(this, WorkQueueDisconnected);
            }
        }

        protected void RaiseSyncEnabledEvent(MediaSource mediaSource, bool isEnabled)
        {
            Eventer.Raise(this, SyncEnabledEvent, new SyncEnabledEventArgs(mediaSource, isEnabled));
        }

        #region DataSource Events

        public event EventHandler<MediaSourceLoadStartingEventArgs> DataSourceLoadStarting;
        public event EventHandler<MediaSourceEventArgs> DataSourceLoadFailed;
        public event EventHandler<MediaSourceEventArgs> DataSourceLoadComplete;
        public event EventHandler<MediaSourceEventArgs> DataSourceUnloaded;
        public event EventHandler<MediaSourceEventArgs> DataSourceUpdateComplete;

        protected void RaiseDataSourceLoadStarting(IDataSource source)
        {
            var args = new MediaSourceLoadStartingEventArgs(source.MediaSource);

            // A data source can match both checks. If it does, the filesystem thumbnail access set
            // below wins.
            DeviceDataSource deviceDS = source as DeviceDataSource;
            if (deviceDS != null)
            {
                args.ThumbnailAccess = deviceDS.ThumbnailAccess;
            }

            FilesystemDataSource fileDS = source as FilesystemDataSource;
            if (fileDS != null)
            {
                args.ThumbnailAccess = fileDS.ThumbnailAccess;
            }

            Eventer.Raise(this, DataSourceLoadStarting, args);
        }

        protected virtual void RaiseDataSourceLoadComplete(MediaSource mediaSource, IDataSource dataSource)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_NODE_DATASOURCE_MSG, new[] { string.Format("Raising source loaded: {0}", mediaSource) });
            Eventer.Raise(this, DataSourceLoadComplete, new MediaSourceEventArgs(mediaSource));
        }

        protected void RaiseDataSourceLoadFailed(MediaSource mediaSource)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_NODE_DATASOURCE_MSG, new[] { string.Format("Raising source load failed: {0}", mediaSource) });
            // The watcher is turned off before listeners hear of the failure.
            TurnOffWatcherForDataSource(mediaSource);
            Eventer.Raise(this, DataSourceLoadFailed, new MediaSourceEventArgs(mediaSource));
        }

        protected void RaiseDataSourceUnloaded(MediaSource mediaSource)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_NODE_DATASOURCE_MSG, new[] { string.Format("Raising source unloaded: {0}", mediaSource) });
            Eventer.Raise(this, DataSourceUnloaded, new MediaSourceEventArgs(mediaSource));
        }

        #endregion DataSource Events

        /// <summary>
        /// Unload data sources for this node encapsulated by the manager
        /// </summary>
        protected void UnloadDataSources(bool notifyUnload, bool reinitalizeDataSources)
        {
            // The deferred operations are not cleared here, so queued actions wait for the next
            // load of their source.
            IList<MediaSource> keys;
            IList<IDataSource> pathSources;
            lock (_dataSourceLock)
            {
                // Create a persistent list of keys rather than accessing _dataSources.Keys
                // directly which may be changed by remote threads.
                keys = _dataSources.Keys.ToList();

                // Ditto for values.
                pathSources = _dataSources.Values.ToList();

                // Empty the dictionary.
                _dataSources.Clear();
                _loadedDataSources.Clear();
            }

            // Sources are torn down outside the lock so that Disable and Dispose cannot block
            // other lock users. Handlers are detached first so a disposing source cannot raise
            // events into this node.
            foreach (IDataSource source in pathSources)
            {
                source.LibraryStructureChanged -= OnDataSourceLibraryChanged;
                source.LibraryLoadProgressUpdate -= OnLibraryLoadProgressUpdate;
                source.Disable();
                if (notifyUnload)
                {
                    // Listeners hear of the unload before the source is disposed.
                    RaiseDataSourceUnloaded(source.MediaSource);
                }
                source.Dispose();
            }

            // Each key is recreated through CreateDataSource, so only sources whose detector is
            // currently Available return.
            if (reinitalizeDataSources)
            {
                foreach (MediaSource source in keys)
                {
                    CreateDataSource(source);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detectors are disposed before unloading, so reinitialization is never used here;
                // it passes false for both flags.
                DisposeDetectors();
                UnloadDataSources(false, false);
            }
            base.Dispose(disposing);
        }

        private void DisposeDetectors()
        {
            foreach (IDataSourceDetector dataSourceDetector in _dataSourceDetectors.Values)
            {
                dataSourceDetector.Dispose();
            }

            // Cleared so a second Dispose does not dispose the detectors again.
            _dataSourceDetectors.Clear();
        }
    }
}
