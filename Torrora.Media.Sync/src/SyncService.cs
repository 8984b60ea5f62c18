using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Configuration;
using CalneVio.Services.Configuration;
using CalneVio.Services.Tasks;
using CalneVio.Services.Tasks.Exceptions;
using Torrora.Media.Common;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.DataAccess.Syncable;
using Torrora.Media.Device;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncSets.Exceptions;
using Torrora.Media.Transport;
using Torrora.Media.Images;
using Torrora.Media.Videos;
using Torrora.Media.Sync.SyncSets;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Format;
using Torrora.Media.Videos.Interface;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// The SyncService provides a mechanism for monitoring and sync'ing device and media content
    /// </summary>
    public abstract class SyncService : DisposableBase, ISyncService, ISyncResultProvider
    {
        // The object used to synchronize access to the controller.
        protected readonly object _controllerLock = new object();

        // The object used to synchronize UI updates.
        protected readonly object _uiSyncLock = new object();

        // The object used to synchronize service state operations.
        private readonly object _serviceStateLock = new object();

        // The Data Source Detectors (using the logical switch of MediaSource).
        // These detectors represents different content sources (i.g. Documents, My Video, ect...)
        private readonly IDictionary<MediaSource, IDataSourceDetector> _dataSourceDetectors =
            new Dictionary<MediaSource, IDataSourceDetector>();

        // Object that initializes the DataSource (music data, photo data, ect...)
        private readonly DataSourceInitializer _dataSourceInitializer;

        // The Factory in charge of creating Controller instances
        protected readonly Sync.SyncControllers.ISyncControllerFactory _controllerFactory;

        // The Selection Tickets
        protected readonly SelectionTicketAgent _selectionTicketAgent;

        // The Event Manager
        protected readonly SyncEventManager _syncEventManager;

        // The state machine representing the state of the overall service
        protected readonly SyncServiceStateMachine _syncServiceStateMachine;

        // The state machine representing the state of the controller
        protected readonly SyncControllerStateMachine _controllerStateMachine;

        // The Device to be synced to
        protected IDeviceService _deviceManager;

        // The Container/Sinleton
        protected IUnityContainer _container;

        // The Controller that syncs files to the device's FileSystem using a FileTransfer.
        protected ISyncController _controller;

        // The Event Aggregator
        protected IEventAggregator _eventAggregator;

        // The active media source
        protected MediaSource _mediaSource;

        // The (initialized) DataSource (music data, photo data, ect...)
        private DataSource _activeDataSource;

        // The flag noting whether or not the service is being used for importing or other sync purposes
        protected bool _isImportService;

        // The flag noting whether or not the service is disabled (no syncing)
        private bool _isEnabled;

        // The in-memory cache of recently modified items
        protected IRecentInfoCache _selectionInfoCache;

        // The Startup Task
        protected Task _startupTask;

        // The task that runs an action once startup has completed
        private Task _executeAfterStartupTask;

        // The track which items have been touched
        protected CheckableItemStateRepository _touchedMediaItems;

        // The cache of transaction files which need to be processed
        protected AccessorCachedTransactionFiles _transactionFileCache;

        // Used to purposefully suppress selection changed events.
        private SelectionChangedStatus _selectionChangedEventsStatus;

        // Used to store the name of the setting that contains the flag for if the service is enabled or not
        protected string _isEnabledSettingName;

        #region Events

        // Event raised when the load of the data source fails.
        public event EventHandler<MediaSourceEventArgs> DataSourceLoadFailed;

        // Event raised when the load of the data source has completed.
        public event EventHandler<MediaSourceEventArgs> DataSourceLoadComplete;

        // Event raised when the load of the data source is about to start.
        public event EventHandler DataSourceLoadStarting;

        // Event raised when the destination is not ready
        public event EventHandler DestinationIsNotReady;

        // Event raised when the source is ready
        public event EventHandler SourceReady;

        // Event raised when a managed media item is deleted
        public event EventHandler MediaDeleteCompleted;

        // Event raised when M and S memory information changes
        public event EventHandler<MemoryInformationEventArgs> MemoryInformationChanged;

        // Event raised when the service fails to refresh the destination
        public event EventHandler<ServiceRefreshFailedEventArgs> RefreshFailed;

        // Event raised when the source refresh is about to start
        public event EventHandler SourceRefreshStarting;

        // Event raised when the destination refresh is about to start
        public event EventHandler DestinationRefreshStarting;

        // Event raised when a refresh operation has succeeded
        public event EventHandler<MediaSourceEventArgs> RefreshComplete;

        // Event delivering post-refresh notification
        public event EventHandler<MediaSourceEventArgs> AfterRefreshComplete;

        // Event indicating media selection has changed
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        // Event raised when the service has begun to start
        public event EventHandler StartupInitiated;

        // Event raised when a sync operation has finished
        public event EventHandler<SyncResult> SyncCompleted;

        // Event raised when there is an update on the progress of the sync to the device
        public event EventHandler<FileSyncStatusEventArgs> SyncProgress;

        // Event raised when a sync operation has started
        public event EventHandler SyncStarted;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncService"/> class.
        /// </summary>
        /// <param name="container">The Unity container.</param>
        /// <param name="controller">The controller.</param>
        /// <param name="transactionFileCache">The transaction file cache.</param>
        protected SyncService(IUnityContainer container,
            SyncControllers.ISyncControllerFactory controller,
            AccessorCachedTransactionFiles transactionFileCache)
            : this(container, controller, transactionFileCache, new SelectionTicketAgent())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncService"/> class.
        /// </summary>
        /// <param name="container">The Unity container.</param>
        /// <param name="controllerFactory">The controller factory.</param>
        /// <param name="transactionFileCache">The transaction file cache.</param>
        /// <param name="selectionTicketAgent">The selection ticket agent.</param>
        protected SyncService(IUnityContainer container,
            Sync.SyncControllers.ISyncControllerFactory controllerFactory,
            AccessorCachedTransactionFiles transactionFileCache,
            SelectionTicketAgent selectionTicketAgent)
        {
            // Only the controller factory is checked here; the container is used unchecked on the
            // next lines, so a null container fails with a NullReferenceException rather than a
            // parameter error.
            Validate.ParamNotNull(controllerFactory, "controllerFactory");

            _container = container;
            _eventAggregator = _container.Resolve<IEventAggregator>();
            Api = container.Resolve<IBBMusicSyncAPI>();
            // A registered IDeviceService takes precedence; otherwise the concrete DeviceService
            // is resolved, which Unity can build without a registration.
            _deviceManager = container.IsRegistered<IDeviceService>() ?
                container.Resolve<IDeviceService>() : container.Resolve<DeviceService>();
            _dataSourceInitializer = new DataSourceInitializer(_eventAggregator);
            _controllerFactory = controllerFactory;
            _selectionTicketAgent = selectionTicketAgent;
            _transactionFileCache = transactionFileCache;

            _selectionChangedEventsStatus = SelectionChangedStatus.Normal;

            _controllerStateMachine = new SyncControllerStateMachine();
            _syncServiceStateMachine = new SyncServiceStateMachine();
            _syncEventManager = new SyncEventManager();
            _touchedMediaItems = new CheckableItemStateRepository();
            ServiceRefreshFailureReason = ServiceRefreshFailedReason.None;

            // Subscriptions are made last so no handler can run before every field it touches has
            // been assigned above.
            SubscribeToEvents();
        }

        #region Implementation of ISyncService

        /// <summary>
        /// Gets the active responsible Data Source, or null while the service is stopped.
        /// </summary>
        /// <value>The active data source.</value>
        public DataSource ActiveDataSource
        {
            get
            {
                // While the service is stopped this reports null even if a data source object is
                // still held, so callers cannot reach a source that Stop is disposing or has
                // disposed.
                if (!_syncServiceStateMachine.IsStopped())
                {
                    return _activeDataSource;
                }

                return null;
            }
            protected set { _activeDataSource = value; }
        }

        /// <summary>
        /// Gets the Data Source Detectors
        /// </summary>
        public IDictionary<MediaSource, IDataSourceDetector> DataSourceDetectors
        {
            get { return _dataSourceDetectors; }
        }

        /// <summary>
        /// Determines whether there are items to be synced.
        /// </summary>
        /// <remarks>
        /// This is used to set the value of the Warning_NothingToSync flag
        /// </remarks>
        /// <value>
        ///     <c>true</c> if [has items to sync]; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasItemsForSync
        {
            get
            {
                // The controller is read once into a local because StartUp, RefreshController and
                // Stop can swap or null the field on other threads between the null check and the
                // use.
                ISyncController controller = Controller;
                SyncControllerProxy destination = (controller != null) ? controller.Proxy : null;
                if (destination != null)
                {
                    return destination.HasItemsForSync;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating why the service could not be refreshed.
        /// The value of this value is transient and will not be updated if the refresh attempt 
        /// stops being problematic.
        /// </summary>
        public ServiceRefreshFailedReason ServiceRefreshFailureReason { get; protected set; }

        /// <summary>
        /// Flag denoting if the service is being used for importing
        /// </summary>
        public bool IsImportService
        {
            get { return _isImportService; }
        }

        /// <summary>
        /// The media source for the service
        /// </summary>
        public MediaSource MediaSource
        {
            get { return this._mediaSource; }
        }

        /// <summary>
        /// Determines whether this instance is ready for auto sync.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if this instance is ready for auto sync; otherwise, <c>false</c>.
        /// </returns>
        public bool IsReadyForAutoSync
        {
            get
            {
                ISyncController controller = Controller;
                SyncControllerProxy destination = (controller != null) ? controller.Proxy : null;
                // Auto sync needs a live, non-cached library on the destination and both source
                // and destination marked ready in the controller state machine; any missing piece
                // gives false.
                return (destination != null &&
                        destination.Library != null &&
                        !destination.Library.IsCached &&
                        _controllerStateMachine.IsServiceReady);
            }
        }

        /// <summary>
        /// Flag denoting whether the service is enabled or disabled (no syncing)
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // Every assignment is written straight to user configuration, so the setting name
                // must already be set; setting this before InitializeServiceEnabledSetting(string)
                // fails the assertion in SetServiceEnabledSetting.
                _isEnabled = value;
                SetServiceEnabledSetting(_isEnabled);
            }
        }

        public abstract void InitializeServiceEnabledSetting();

        /// <summary>
        /// Sets the Service's IsEnabled flag to true and initiates its StartUp process
        /// </summary>
        public virtual void EnableAndStartUp()
        {
            // Already enabled means already started or starting, so a second call neither persists
            // the flag again nor starts twice.
            if (IsEnabled)
            {
                return;
            }

            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, String.Format(
               "Enabling and Starting {0}.", this.GetType().Name));

            IsEnabled = true;
            StartUp();
        }

        /// <summary>
        /// Stores the name of the enabled setting and loads the IsEnabled flag from the configuration.
        /// </summary>
        /// <param name="enabledSettingName">The name of the setting holding the enabled flag.</param>
        protected void InitializeServiceEnabledSetting(string enabledSettingName)
        {
            Validate.AssertIsNotNullOrEmpty(enabledSettingName);
            _isEnabledSettingName = enabledSettingName;
            // Defaults to false when the user setting is absent, so a fresh configuration leaves
            // the service disabled. Assigning through IsEnabled writes the loaded value straight
            // back.
            IsEnabled = SimpleConfiguration.GetSetting<bool>(_container, MediaConfiguration.MediaSection,
                ConfigurationLevel.User, _isEnabledSettingName, false);
        }

        /// <summary>
        /// Commits the enabled flag to the configuration.
        /// </summary>
        /// <param name="isEnabledSettingName">The enabled flag to store.</param>
        protected void SetServiceEnabledSetting(bool isEnabledSettingName)
        {
            // The parameter carries the flag value despite its name; the setting name comes from
            // the field filled by InitializeServiceEnabledSetting(string).
            Validate.AssertIsNotNullOrEmpty(_isEnabledSettingName);
            SimpleConfiguration.CommitSetting<bool>(_container, MediaConfiguration.MediaSection,
                ConfigurationLevel.User, _isEnabledSettingName, isEnabledSettingName);
        }

        /// <summary>
        /// Gets a value indicating whether the service is configured to warn the user
        /// if there are no items to sync.
        /// </summary>
        public bool WarnIfNothingToSync { get; set; }

        /// <summary>
        /// Cancels the current sync, if any, with the specified reason.
        /// </summary>
        /// <remarks>
        /// If there is no sync in progress, telling it to cancel is ignored.
        /// </remarks>
        /// <param name="reason">The reason the sync operation should be cancelled.</param>
        public void CancelSync(SyncCanceledReason reason)
        {
            // Cancellation is only an event on the shared event manager; a synchronizer hears it
            // only if it has registered that manager, as ExecuteSync and PrepareTasksForMultiSync
            // do.
            _syncEventManager.RaiseSyncCancelled(reason);
        }

        /// <summary>
        /// Clears the touched items.
        /// </summary>
        public void ClearTouchedItems()
        {
            _touchedMediaItems.Clear();
        }

        /// <summary>
        /// Deletes media that is managed by the application from the specified drive.
        /// </summary>
        /// <param name="drive">The drive.</param>
        public void DeleteManagedMedia(IGallaViaDriveInfo drive)
        {
            // The deleted event is raised after DeleteMedia returns, so listeners see it after any
            // destination refresh that DeleteMedia starts.
            DeleteMedia(drive);
            RaiseMediaDeleted();
        }

        /// <summary>
        /// Deselects the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="uiHandled">if set to <c>true</c> [UI handled].</param>
        public virtual void DeselectItem(IMediaItem item, bool uiHandled)
        {
            // The item is recorded as unchecked even when there is no proxy, so
            // ReselectTouchedItems can reapply the choice after the next destination refresh.
            _touchedMediaItems.UncheckItem(item);

            // The ticket is taken on the calling thread so its validity reflects the order of user
            // actions; the pool thread only acts if the ticket is still valid then, and always
            // releases it.
            SelectionTicket ticket = _selectionTicketAgent.GetTicket(item.Id);

            ISyncController controller = Controller;
            SyncControllerProxy proxy = (controller != null) ? controller.Proxy : null;
            if (proxy != null)
            {
                Task task = new Task(string.Format("Deselect item: {0}", item.Id), LogManager.Logger);

                task.AddOperation(new Operation(() => {
                    DeselectItem(ticket, uiHandled, proxy, item);
                }));

                // Returning true tells the task its failure is handled; expected selection errors
                // are already caught inside the private DeselectItem.
                task.ExceptionDelegate = e => true;
                task.RunOnThreadPool();
            }
        }

        /// <summary>
        /// Deselects the specified items.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="supressEvents">if set to <c>true</c> [suppress events].</param>
        public void DeselectItems(IEnumerable<IMediaItem> items, bool supressEvents)
        {
            // With no proxy nothing is recorded at all, unlike DeselectItem, which records the
            // touched item even without a proxy.
            ISyncController controller = Controller;
            SyncControllerProxy proxy = (controller != null) ? controller.Proxy : null;
            if (proxy != null)
            {
                IDictionary<IMediaItem, SelectionTicket> tickets = new Dictionary<IMediaItem, SelectionTicket>();
                foreach (IMediaItem item in items)
                {
                    _touchedMediaItems.UncheckItem(item);
                    // The dictionary is keyed by item, so a duplicate item keeps only the last
                    // ticket taken for it; the earlier ticket is never released by the finally
                    // block in the private DeselectItems.
                    tickets[item] = _selectionTicketAgent.GetTicket(item.Id);
                }

                Task task = new Task("SyncService: Deselect items", LogManager.Logger);

                task.AddOperation(new Operation(() => {
                    // The flag passed here reaches the private method's uiHandled parameter, so
                    // suppressing events means marking the change as UI handled.
                    DeselectItems(items, tickets, proxy, supressEvents);
                }));

                task.ExceptionDelegate = e => true;
                task.RunOnThreadPool();
            }
        }

        /// <summary>
        /// Sets the selection change status.
        /// </summary>
        /// <param name="status">The status.</param>
        public virtual void SetSelectionChangeStatus(SelectionChangedStatus status)
        {
            _selectionChangedEventsStatus = status;
        }

        /// <summary>
        /// Executes the sync.
        /// </summary>
        /// <param name="syncInfo">Info about the sync to be performed (autosync, normal sync or preview sync).</param>
        public virtual SyncResult ExecuteSync(SyncInfo syncInfo)
        {
            // Usage data is uploaded before anything else, so this runs even when the sync then
            // stops on overflow or a device error.
            Api.UploadProductionUsageData();

            Events.Eventer.Raise(this, SyncStarted);
            // Selection-changed events are muted for the whole sync and restored to Normal,
            // Overflow or DeviceProblem on each exit path below.
            SetSelectionChangeStatus(SelectionChangedStatus.Disabled);
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, String.Format("ExecuteSyncInBackground started for MediaSource: {0}", _mediaSource));

            SyncResult syncResource = new SyncResult();
            syncResource.SyncMode = syncInfo.Mode;
            syncResource.SyncMediaSource = _mediaSource;
            syncResource.AlbumArtImportFailure = syncInfo.AlbumArtImportFailure;

            ISynchronizer synchronizer;

            try
            {
                synchronizer = CreateSynchronizer();
                using (synchronizer)
                {
                    synchronizer.RegisterEventManager(_syncEventManager);

                    // Holding the UI lock for the entire sync blocks the pool-thread select and
                    // deselect work until the sync finishes, so the selection cannot shift under
                    // the synchronizer.
                    lock (_uiSyncLock)
                    {
                        WaitForControllerSyncReady();
                        // Only Success, or SelectionOverflow that the user has accepted, proceeds;
                        // SelectionCannotFit, Error and Disconnect fall through to the branches
                        // below.
                        syncResource.Status = GetSelectionOverflowStatus();

                        if ((syncResource.Status == SyncResultStatus.Success) ||
                            ((syncResource.Status == SyncResultStatus.SelectionOverflow) && syncInfo.OverflowAccepted))
                        {
                            // An accepted overflow is reset to Success before Sync so the
                            // synchronizer starts from a success status.
                            syncResource.Status = SyncResultStatus.Success;
                            syncResource = synchronizer.Sync(syncInfo, syncResource);
                        }
                        else if (synchronizer.IsCancelled)
                        {
                            syncResource.Status = SyncResultStatus.Canceled;
                        }
                        else
                        {
                            // This path returns without PostSyncOperations, leaving the
                            // destination unrefreshed and selection events in Overflow status
                            // until something resets them.
                            SetSelectionChangeStatus(SelectionChangedStatus.Overflow);
                            Events.Eventer.Raise(this, SyncCompleted, syncResource);
                            return syncResource;
                        }
                    }
                }

            }
            catch (ObjectDisposedException)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_SYNCH_INTERRUPTED_ERROR, "Device was disposed.");

                // The ObjectDisposedException is read as a device disconnect because the device
                // objects are disposed when it goes away.
                syncResource.ErrorSyncInterruptedMsg = DataTransportStatus.GetDeviceDisconnectStatus(syncResource.SyncMediaSource);
                SetSelectionChangeStatus(SelectionChangedStatus.DeviceProblem);
                Events.Eventer.Raise(this, SyncCompleted, syncResource);
                return syncResource;
            }
            catch (DriveNotReadyException)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_SYNCH_INTERRUPTED_ERROR, "Device was disconnected.");

                syncResource.ErrorSyncInterruptedMsg = DataTransportStatus.GetDeviceDisconnectStatus(syncResource.SyncMediaSource);
                SetSelectionChangeStatus(SelectionChangedStatus.DeviceProblem);
                Events.Eventer.Raise(this, SyncCompleted, syncResource);
                return syncResource;
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_DELETE_FILE_ERROR);
                // A general failure does not return early: it falls through so the destination is
                // still refreshed and selection events are restored to Normal.
                syncResource.Status = SyncResultStatus.Error;
            }

            PostSyncOperations();

            // The media source is assigned again because the synchronizer may have returned a
            // different SyncResult object.
            syncResource.SyncMediaSource = _mediaSource;

            SetSelectionChangeStatus(SelectionChangedStatus.Normal);
            Events.Eventer.Raise(this, SyncCompleted, syncResource);

            return syncResource;
        }

        /// <summary>
        /// Gets the number of changed media items.
        /// </summary>
        /// <param name="returnAfterOne">if set to <c>true</c> [return after one].</param>
        /// <returns></returns>
        public int GetChangedMediaItemCount(bool returnAfterOne)
        {
            ISyncController controller = Controller;
            SyncControllerProxy destination = (controller != null) ? controller.Proxy : null;
            if (destination != null)
            {
                // The returnAfterOne flag is passed to the proxy, which can stop counting after
                // the first change; the result then works as a yes/no test.
                return destination.GetChangedMediaItemCount(returnAfterOne);
            }

            return 0;
        }

        /// <summary>
        /// Gets the multi sync task group.
        /// </summary>
        /// <returns></returns>
        public MultiSyncTaskGroup GetMultiSyncTaskGroup()
        {
            MultiSyncTaskGroup taskGroup = new MultiSyncTaskGroup(GetType().Name);

            Operation operation = new Operation(() => {
                // The SyncInfo is built when Prepare runs, not when the group is made, so memory
                // figures reflect the state at that time.
                SyncInfo syncInfo = new SyncInfo(false, taskGroup);

                PrepareTasksForMultiSync(syncInfo);
            });

            taskGroup.Prepare.AddOperation(operation);

            return taskGroup;
        }

        /// <summary>
        /// Gets the selected media items currently on the sync destination.
        /// </summary>
        /// <returns>
        /// The enumerable list of enumerable media items.
        /// </returns>
        public IEnumerable<T> GetSelectedMediaItems<T>() where T : class, IMediaItem
        {
            ISyncController controller = Controller;
            SyncControllerProxy destination = (controller != null) ? controller.Proxy : null;
            if (destination != null)
            {
                return destination.GetSelectedMediaItems<T>();
            }

            return ReadOnlyList<T>.Empty;
        }

        /// <summary>
        /// Gets the deselected media items currently on the sync destination.
        /// </summary>
        /// <returns>
        /// The enumerable list of enumerable media items.
        /// </returns>
        public IEnumerable<T> GetDeselectedMediaItems<T>() where T : class, IMediaItem
        {
            ISyncController controller = Controller;
            SyncControllerProxy destination = (controller != null) ? controller.Proxy : null;
            if (destination != null)
            {
                return destination.GetDeselectedMediaItems<T>();
            }

            return ReadOnlyList<T>.Empty;
        }

        /// <summary>
        /// Gets the subset of selected media items currently on the sync destination that
        /// also list in the matches set of media items
        /// </summary>
        /// <param name="matches">The set of matches.</param>
        /// <returns>
        /// The enumerable list of enumerable media items.
        /// </returns>
        public IEnumerable<T> GetSubSetSelectedMediaItems<T>(HashSet<T> matches) where T : class, IMediaItem
        {
            ISyncController controller = Controller;
            SyncControllerProxy destination = (controller != null) ? controller.Proxy : null;
            if (destination != null)
            {
                return destination.GetSubSetSelectedMediaItems(matches);
            }

            return ReadOnlyList<T>.Empty;
        }

        /// <summary>
        /// Gets the sync task.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>The Sync-Task which executes sync</returns>
        public Task GetSyncTask(string serviceName)
        {
            // Default multi-sync info with both flags false and a count of 0.
            return GetSyncTask(serviceName, new SyncInfo(false, false, SyncMode.Multi, 0, null));
        }

        /// <summary>
        /// Gets the sync task.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="info">The info for a single multi-sync task.</param>
        /// <returns>
        /// The Sync-Task which executes sync
        /// </returns>
        public Task GetSyncTask(string serviceName, SyncInfo info)
        {
            Task task = new Task(serviceName, LogManager.Logger);
            task.AddOperation(new Operation(() => {
                // ExecuteSync raises SyncCompleted on every return path, so this wait ends even on
                // overflow or error. The handler removes itself so repeated tasks do not pile up
                // handlers.
                ManualResetEvent waitLock = new ManualResetEvent(false);

                EventHandler<SyncResult> handler = null;
                handler = (a,b) => {
                    waitLock.Set();
                    SyncCompleted -= handler;
                };
                SyncCompleted += handler;

                SyncResult result = ExecuteSync(info);
                
                // Wait here indefinitely. Otherwise, the task  
                // return and fail because Sync isn't done.
                waitLock.WaitOne();

                // Canceled counts as success for the task, so a user cancel does not fail the
                // surrounding task group.
                if (result.Status != SyncResultStatus.Success && result.Status != SyncResultStatus.Canceled)
                {
                    throw new TaskFailedException(string.Format("Sync failed with status: {0}", result.Status), null);
                }
            }));

            return task;
        }

        /// <summary>
        /// Determines whether the mediaItem is on the media destination already.
        /// </summary>
        /// <param name="mediaItem">The media item.</param>
        /// <returns>
        /// 	<c>true</c> if [is media item on destination] [the specified media item]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsItemOnDestination(IMediaItem mediaItem)
        {
            ISyncController controller = Controller;
            SyncControllerProxy destination = (controller != null) ? controller.Proxy : null;
            if (destination != null)
            {
                return destination.IsMediaItemOnDestination(mediaItem);
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified media item is selected.
        /// </summary>
        /// <param name="mediaItem">The media item.</param>
        /// <returns>
        /// 	<c>true</c> if the specified media item is selected; otherwise, <c>false</c>.
        /// </returns>
        public bool IsItemSelected(IMediaItem mediaItem)
        {
            ISyncController controller = Controller;
            SyncControllerProxy destination = (controller != null) ? controller.Proxy : null;
            if (destination != null)
            {
                return destination.IsSelected(mediaItem);
            }

            return false;
        }

        /// <summary>
        /// Adds tasks to the MultiSyncTaskGroup to perform a multi-sync.
        /// </summary>
        /// <param name="syncInfo">
        /// Info about the multi-sync, which must specify that there is a list of tasks to be used.
        /// </param>
        public virtual void PrepareTasksForMultiSync(SyncInfo syncInfo)
        {
            // Only Multi mode is accepted; any other mode throws InvalidOperationException.
            Validate.AssertIsTrue<InvalidOperationException>(syncInfo.Mode == SyncMode.Multi);
            Events.Eventer.Raise(this, SyncStarted);
            SetSelectionChangeStatus(SelectionChangedStatus.Disabled);
            SyncResult syncResource = new SyncResult();
            syncResource.SyncMode = SyncMode.Multi;
            syncResource.SyncMediaSource = _mediaSource;
            syncResource.AlbumArtImportFailure = syncInfo.AlbumArtImportFailure;

            Torrora.Media.CommandRunner.MultiSyncTaskGroup taskGroup = syncInfo.MultiSyncTaskGroup;
            ISynchronizer synchronizer = CreateSynchronizer();
            synchronizer.RegisterEventManager(_syncEventManager);

            lock (_uiSyncLock)
            {
                WaitForControllerSyncReady();
                // Each stage gets its expected space change. Example: 30 MB to delete and 120 MB
                // selected gives Remove -30 MB, Transfer +120 MB, Finalize 0.
                syncResource.Status = InitializeMemoryRequirementsForSyncAll(taskGroup);

                if (syncResource.Status == SyncResultStatus.Success)
                {
                    // Tasks are added only when the memory figures were available; on Error the
                    // group gets no transfer tasks, but Finalize still runs to report the result.
                    synchronizer.PrepareTasksForMultiSync(syncInfo, syncResource);
                }
            }

            // Cleanup is deferred to the Finalize stage, so the synchronizer stays alive across
            // the group's tasks and SyncCompleted fires only after they have run.
            var finalizeOperation = new Operation(() => {
                synchronizer.Dispose();
                PostSyncOperations();
                SetSelectionChangeStatus(SelectionChangedStatus.Normal);
                Events.Eventer.Raise(this, SyncCompleted, syncResource);

                taskGroup.Finalize.Result = syncResource;
            });

            taskGroup.Finalize.AddOperation(finalizeOperation);
            // Prepare's result is the same object that Finalize later publishes, so anything the
            // synchronizer writes into it during the run shows in both.
            taskGroup.Prepare.Result = syncResource;
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public virtual void Refresh()
        {
            Task task = new Task("Refresh service");
            // The restart runs on a pool thread because Stop and StartUp take locks and dispose
            // the controller.
            task.AddOperation(new Operation(Restart));
            task.RunOnThreadPool();
        }

        /// <summary>
        /// Refreshes the destination provider.
        /// </summary>
        public void RefreshDestinationProvider()
        {
            try
            {
                RefreshDestinationProvider(_mediaSource);
            }
            catch (Exception ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                // Refresh errors are reported through the RefreshFailed event and not rethrown, so
                // callers such as the startup task continue.
                RaiseRefreshFailed(ServiceRefreshFailedReason.UnexpectedError);
            }
        }

        /// <summary>
        /// Refreshes the source provider.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="supportedTypes">The supported types.</param>
        public virtual bool RefreshSourceProvider(DataSource dataSource, SupportedTypes supportedTypes)
        {
            bool ready;

            RaiseSourceRefreshStarting();
            try
            {
                ready = false;
                // The source provider is installed under the controller lock so a concurrent
                // RefreshController cannot swap the controller between the null check and the
                // call.
                lock (_controllerLock)
                {
                    if (Controller != null)
                    {
                        ready = true;
                        Controller.InitializeWithSourceProvider(CreateSourceProvider(dataSource, supportedTypes));
                    }
                }

                // Sets the source readiness based on the controller's state
                if (ready)
                {
                    // Source readiness is set outside the controller lock; this can raise
                    // SourceReady, whose handler then runs without that lock held.
                    _controllerStateMachine.SetSourceReady();
                }

            }
            catch (Exception ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                RaiseRefreshFailed(ServiceRefreshFailedReason.UnexpectedError);
                ready = false;
            }

            return ready;
        }

        /// <summary>
        /// Restarts this instance.
        /// </summary>
        public void Restart()
        {
            // A disabled service is never restarted, even if it is still running.
            if (!IsEnabled)
            {
                return;
            }

            // A running service is stopped first so the old controller, data source and startup
            // task are released before new ones are made.
            if (_syncServiceStateMachine.IsStarted())
            {
                Stop();
                StartUp();
            }
            else
            {
                StartUp();
            }
        }

        /// <summary>
        /// Selects the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="uiHandled">if set to <c>true</c> [UI handled].</param>
        public virtual void SelectItem(IMediaItem item, bool uiHandled)
        {
            // As in DeselectItem, the touched item is recorded before the proxy check, so it is
            // kept even without a controller.
            _touchedMediaItems.CheckItem(item);

            SelectionTicket ticket = _selectionTicketAgent.GetTicket(item.Id);

            ISyncController controller = Controller;
            SyncControllerProxy proxy = (controller != null) ? controller.Proxy : null;
            if (proxy != null)
            {
                Task task = new Task(string.Format("Select item: {0}", item.Id), LogManager.Logger);

                task.AddOperation(new Operation(() => {
                    SelectItem(ticket, uiHandled, proxy, item);
                }));

                task.ExceptionDelegate = e => true;
                task.RunOnThreadPool();
            }
        }

        /// <summary>
        /// Selects the specified items.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="suppressEvents">if set to <c>true</c> [suppress events].</param>
        public void SelectItems(IEnumerable<IMediaItem> items, bool suppressEvents)
        {
            ISyncController controller = Controller;
            SyncControllerProxy proxy = (controller != null) ? controller.Proxy : null;
            if (proxy != null)
            {
                IDictionary<IMediaItem, SelectionTicket> tickets = new Dictionary<IMediaItem, SelectionTicket>();
                foreach (IMediaItem item in items)
                {
                    _touchedMediaItems.CheckItem(item);
                    tickets[item] = _selectionTicketAgent.GetTicket(item.Id);
                }

                Task task = new Task("SyncService: Select items", LogManager.Logger);

                task.AddOperation(new Operation(() => {
                    SelectItems(items, tickets, proxy, suppressEvents);
                }));

                task.ExceptionDelegate = e => true;
                task.RunOnThreadPool();
            }
        }

        /// <summary>
        /// Starts the service: creates the controller, loads the data source and refreshes the destination.
        /// </summary>
        public void StartUp()
        {
            // StartUp does nothing while disabled; the EnableAndStartUp or IsEnabled setter must
            // come first.
            if (!IsEnabled)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, String.Format("Not Starting {0}. It is Disabled. ", this.GetType().Name));
                return;
            }

            lock (_serviceStateLock)
            {
                // Only a transition the state machine allows starts the service, so repeated calls
                // while starting or started do nothing.
                if (_syncServiceStateMachine.AttemptToStart())
                {
                    BeforeStartup();

                    // This replaces the controller field without disposing an existing one; the
                    // handlers are hooked up before the startup task can raise events.
                    _controller = _controllerFactory.GetSyncController(_syncEventManager);
                    _controller.MemoryInformationChanged += NotifyMemoryInformationChanged;
                    _controller.SelectionChanged += OnSelectionChanged;

                    string startUpTaskName = GetType().Name + "StartupTask";
                    if (_startupTask != null)
                    {
                        // A startup task left from an earlier start is stopped before the field is
                        // replaced, so two loads cannot race.
                        Task.Stop(_startupTask);
                    }

                    _startupTask = new Task(startUpTaskName, LogManager.Logger);
                    _startupTask.AddOperation(new Operation(OnStartupInitiated));
                    // The lambda passes this startup's own task, which LoadDataSource checks for
                    // cancellation; a later StartUp that replaces the field does not change what
                    // it sees.
                    Task startupTask = _startupTask;
                    _startupTask.AddOperation(new Operation(() => LoadDataSource(startupTask)));
                    _startupTask.AddOperation(new Operation(RefreshDestinationProvider));
                    _startupTask.ExceptionDelegate = e => {
                        LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                        // A failure after cancellation or with no device attached is logged only;
                        // the user is not shown a refresh failure for a startup that was
                        // abandoned.
                        if (!startupTask.IsCancelRequested && _deviceManager.CurrentDevice != null)
                        {
                            RaiseRefreshFailed(ServiceRefreshFailedReason.UnexpectedError);
                        }

                        // Returning false leaves the exception unhandled, so the startup task ends
                        // as failed.
                        return false;
                    };

                    _startupTask.RunOnThreadPool();
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the API class
        /// </summary>
        protected IBBMusicSyncAPI Api { get; private set; }


        /// <summary>
        /// Gets the controller that performs sync events.
        /// </summary>
        protected ISyncController Controller
        {
            get { return _controller; }
        }

        /// <summary>
        /// Determines if any items will fit on the destination.
        /// <para>By default this is defined as: !information.DiskFull </para>
        /// </summary>
        /// <param name="information">The information about the destination.</param>
        /// <returns>True: if we should declare an overflow condition because no selected items will fit on the destination.
        /// False: otherwise.</returns>
        protected virtual bool AnyMediaItemFitsOnDestination(IMemoryInformation information)
        {
            // A full disk means nothing fits; subclasses can apply a stricter test.
            return (!information.DiskFull);
        }

        /// <summary>
        /// Performs operations before the startup process.
        /// </summary>
        protected virtual void BeforeStartup()
        {
        }

        /// <summary>
        /// Performs operations before the stop process.
        /// </summary>
        protected virtual void BeforeStop()
        {
        }

        /// <summary>
        /// Deletes the media from the device
        /// </summary>
        /// <param name="drive">The drive to delete the media from</param>
        protected virtual void DeleteMedia(IGallaViaDriveInfo drive)
        {
            IGallaViaInfo info = _deviceManager.CurrentDevice;
            // Only a delete on the drive currently in use clears touched items and refreshes;
            // deleting from any other drive changes nothing here.
            if (info != null && drive == info.CurrentDrive)
            {
                ClearTouchedItems();
                RefreshDestinationProvider();
            }
        }

        /// <summary>
        /// Executes a certain action after the service has completed it's startup task
        /// </summary>
        /// <param name="action">The action to execute after startup.</param>
        /// <param name="condition">The condition to check for.</param>
        protected void ExecuteAfterStartup(Action action, Func<bool> condition)
        {
            // Only one waiter exists at a time; a call while one is still pending is dropped,
            // together with its action and condition.
            if (_executeAfterStartupTask == null || _executeAfterStartupTask.IsEnded)
            {
                _executeAfterStartupTask = new Task("Task_Action_After_Startup");
                _executeAfterStartupTask.AddOperation(new Operation(() => {
                    if (_startupTask != null)
                    {
                        // This blocks a pool thread until startup ends. The condition is checked
                        // after the wait because the device or readiness may have changed
                        // meanwhile.
                        _startupTask.IsEndedWait();
                        if (!_executeAfterStartupTask.IsCancelled && condition())
                        {
                            action();
                        }
                    }
                }));
                _executeAfterStartupTask.RunOnThreadPool();
            }
        }

        /// <summary>
        /// Gets the device capability.
        /// </summary>
        /// <returns></returns>
        protected DeviceCapability GetDeviceCapability()
        {
            IGallaViaInfo device = _deviceManager.CurrentDevice;
            if (device != null)
            {
                return device.Capability;
            }

            return DeviceCapability.Empty;
        }

        /// <summary>
        /// Creats a copy of the controller's source provider.
        /// </summary>
        /// <returns>Copy of source provider, if it exists.</returns>
        protected ISyncSourceProvider GetSourceProviderCopy()
        {
            ISyncSourceProvider provider = null;
            ISyncController controller = Controller;

            if (controller != null)
            {
                var sourceProvider = controller.SourceProvider;
                if (sourceProvider != null)
                {
                    DataSource source = sourceProvider.Selector.Source;
                    if (source != null)
                    {
                        // A new provider is built from the current data source and types, so the
                        // controller about to be replaced can be disposed without taking its
                        // provider with it.
                        provider = CreateSourceProvider(source, sourceProvider.SupportedTypes);
                    }
                }
            }

            return provider;
        }

        /// <summary>
        /// Actions to perform on device connect
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        protected virtual void OnDeviceConnected(object sender, EventArgs e)
        {
            if (!_syncServiceStateMachine.IsStopped())
            {
                ClearTouchedItems();
                // ExecuteAfterStartup only runs its action when _startupTask is set, so the null
                // check on it inside its own loop is never reached in this condition. The refresh
                // runs only if startup was not cancelled, a device is still attached and the
                // service is not already ready.
                ExecuteAfterStartup(RefreshDestinationProvider,
                                    () => !_startupTask.IsCancelled &&
                                          _deviceManager.CurrentDevice != null &&
                                          !_controllerStateMachine.IsServiceReady);
            }
        }

        /// <summary>
        /// Actions to perform on device disconnect
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        protected virtual void OnDeviceDisconnected(object sender, EventArgs e)
        {
            if (!_syncServiceStateMachine.IsStopped())
            {
                // Cancelling first lets a running sync stop before the destination is marked
                // unready.
                CancelSync(SyncCanceledReason.DeviceDisconnect);

                var task = new Task(string.Format("DeviceDisconnectTask_{0}", _mediaSource));
                task.AddOperation(new Operation(() => {
                    // This locks on the state machine object, the same lock
                    // RefreshDestinationProvider(MediaSource) holds, so marking unready cannot
                    // interleave with a refresh.
                    lock (_controllerStateMachine)
                    {
                        _controllerStateMachine.SetDestinationUnready();
                    }
                }));
                task.RunOnThreadPool();
            }
        }

        /// <summary>
        /// Check if a folder is a valid media folder.
        /// </summary>
        /// <param name="folderPath">The path to the folder which needs to be validated.</param>
        /// <returns>AddFolderFailureReason.Ok if the folder is valid for media syncing, otherwise other AddFolderFailureReason value.</returns>
        protected AddFolderFailureReason IsValidMediaFolder(IFolderPath folderPath)
        {
            var driveReady = folderPath.Volume.IsReady();
            // An unready network volume is reported as a network problem; any other unready volume
            // counts as not connected.
            if (!driveReady && folderPath.PathType == PathType.Network)
            {
                return AddFolderFailureReason.NetworkNotAvailable;
            }

            if (!driveReady)
            {
                return AddFolderFailureReason.DeviceNotConnected;
            }

            string systemDir = Environment.SystemDirectory;
            // A root folder that contains the system directory is rejected with the
            // DeviceNotConnected reason.
            if (folderPath.IsRoot &&
                (FolderPath.IsAncestor(new FolderPath(systemDir), folderPath)))
            {
                return AddFolderFailureReason.DeviceNotConnected;
            }

            var device = _deviceManager.CurrentDevice;
            if (device != null && device.IsPathOnGallaVia(folderPath))
            {
                return AddFolderFailureReason.IsDevice;
            }

            // Removable local volumes are rejected; network paths skip this test because they are
            // not fixed volumes.
            if (!folderPath.Volume.IsFixed() && folderPath.PathType != PathType.Network)
            {
                return AddFolderFailureReason.IsRemovable;
            }

            return AddFolderFailureReason.Ok;
        }

        /// <summary>
        /// Loads the data source.
        /// </summary>
        protected virtual void LoadDataSource(Task parentTask)
        {
            RaiseDataSourceLoadStarting();
            DataSource dataSource = null;
            try
            {
                // Throws KeyNotFoundException when no detector is registered for the media source;
                // the catch below handles that like any other load failure.
                dataSource = DataSourceDetectors[_mediaSource].CreateDataSource();
                _dataSourceInitializer.LoadDataSource(dataSource, _mediaSource, parentTask);
                RaiseDataSourceLoadComplete();
            }
            catch (Exception)
            {
                // Failures after cancellation or with no device are swallowed. Execution then
                // continues below with dataSource possibly null, or with a part-loaded source that
                // is disposed there.
                if (!parentTask.IsCancelRequested && _deviceManager.CurrentDevice != null)
                {
                    RaiseDataSourceLoadFailed();
                    throw;
                }
            }

            if (!parentTask.IsCancelRequested)
            {
                // A failed load that was swallowed above can store null here when startup was not
                // cancelled.
                ActiveDataSource = dataSource;

                // Once the dataSource is loaded, we have the supported types ready to be set.
                SupportedTypes supportedTypes = DataSourceDetectors[_mediaSource].SupportedTypes;
                RefreshSourceProvider(dataSource, supportedTypes);
            }
            else
            {
                LogManager.FENRETOLogger.WriteToLog(1, "Startup canceled for ", _mediaSource.ToString());
                if (dataSource != null)
                {
                    // The data source is disposed only when cancelled, because a cancelled source
                    // is never stored and so nothing else would dispose it.
                    dataSource.Dispose();
                }
            }
        }

        /// <summary>
        /// Notifies any listeners that memory information changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        protected virtual void NotifyMemoryInformationChanged(object sender, MemoryInformationEventArgs args)
        {
            // The delegate is copied to a local so a handler removed on another thread between the
            // check and the call cannot cause a NullReferenceException.
            var memoryInformationChanged = MemoryInformationChanged;
            if (memoryInformationChanged != null)
            {
                memoryInformationChanged(this, args);
            }
        }

        /// <summary>
        /// Raises post-refresh events
        /// </summary>
        protected virtual void OnRefreshComplete()
        {
        }

        /// <summary>
        /// Raises the selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        protected void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When media is removed from the device, it is treated as selected to be synced and the
            // reculculated notices the missing items and treates it like it was deleted.
            // Since the media wasn't deleted in this case, if the user re-connects the device with the
            // same media still on it, the user doesn't have the ability to sync that media, so we manually
            // take it out of the list of touched media.
            //
            // The reobserved nature of the list is a one time operation, so we don't need to do this
            //      every time a media item that was removed is also processed by recalc.
            foreach (IMediaItem mediaItem in e.RemovedItems<IMediaItem>())
            {
                // Removed items are dropped from the touched list before the event check, so this
                // happens even while events are disabled during sync.
                this._touchedMediaItems.RemoveItem(mediaItem.Id);
            }

            // Disabled drops the event; any other status is stamped onto the args so listeners can
            // tell overflow, device problems or UI-driven changes apart.
            if (_selectionChangedEventsStatus != SelectionChangedStatus.Disabled)
            {
                e.SelectionChangedStatus = _selectionChangedEventsStatus;
                Events.Eventer.Raise(this, SelectionChanged, e);
            }
        }

        /// <summary>
        /// Raises the startup initiated event
        /// </summary>
        protected virtual void OnStartupInitiated()
        {
            Events.Eventer.Raise(this, StartupInitiated);
        }

        /// <summary>
        /// Post sync operations
        /// </summary>
        protected virtual void PostSyncOperations()
        {
            IGallaViaInfo device = _deviceManager.CurrentDevice;
            if (device != null)
            {
                IGallaViaDriveInfo drive = device.CurrentDrive;
                // The destination is refreshed only when the drive is still ready; after a
                // disconnect it is left alone.
                if (drive != null && drive.IsReady)
                {
                    RefreshDestinationProvider();
                }
            }
        }

        /// <summary>
        /// Raises the destination not ready event
        /// </summary>
        /// <param name="e">The thrown exception.</param>
        protected void RaiseDestinationNotReady(Exception e)
        {
            LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);

            Events.Eventer.Raise(this, DestinationIsNotReady);
        }

        /// <summary>
        /// Raises the memory information changed event
        /// </summary>
        /// <param name="proxy">The sync controller proxy</param>
        protected void RaiseMemoryInformationChanged(SyncControllerProxy proxy)
        {
            if (proxy != null)
            {
                try
                {
                    var args = new MemoryInformationEventArgs(proxy.GetMemoryInformation());
                    NotifyMemoryInformationChanged(this, args);
                }
                catch (DriveNotReadyException ex)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                }
            }
        }

        /// <summary>
        /// Determines if a valid destination is available.
        /// </summary>
        /// <returns></returns>
        protected bool IsValidDestinationAvailable()
        {
            IGallaViaInfo device = _deviceManager.CurrentDevice;
            // A content-store drive cannot be synced to: the controller is rebuilt with no
            // destination, and the reason depends on whether other drives exist.
            if (device != null && device.CurrentDrive.IsContentStore)
            {
                // Determine if we have multiple drives
                ISyncSourceProvider syncResources;
                lock (_controllerLock)
                {
                    syncResources = GetSourceProviderCopy();

                    // Update Controller to null destination while we have a guard on the controller
                    RefreshController(null, syncResources);
                    _controllerStateMachine.SetDestinationUnready();
                }
                if (device.Drives.Count() > 1)
                {
                    RaiseRefreshFailed(ServiceRefreshFailedReason.ContentStore);
                }
                else
                {
                    RaiseRefreshFailed(ServiceRefreshFailedReason.NoEmmcOrSdcard);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Raises the refresh failed event
        /// </summary>
        protected void RaiseRefreshFailed(ServiceRefreshFailedReason reason)
        {
            // The stored reason keeps the original cause, while the event reports Disconnected
            // whenever no device is attached.
            ServiceRefreshFailureReason = reason;

            IGallaViaInfo device = _deviceManager.CurrentDevice;
            if (device == null)
            {
                reason = ServiceRefreshFailedReason.Disconnected;
            }

            ServiceRefreshFailedEventArgs args = new ServiceRefreshFailedEventArgs(reason);
            Events.Eventer.Raise(this, RefreshFailed, args);
        }

        /// <summary>
        /// Raise an event when loading the data source of this service is complete.
        /// </summary>
        protected void RaiseDataSourceLoadComplete()
        {
            Events.Eventer.Raise(this, DataSourceLoadComplete, new MediaSourceEventArgs(_mediaSource));
        }

        /// <summary>
        /// Raise an event when loading the data source of this service has failed.
        /// </summary>
        protected void RaiseDataSourceLoadFailed()
        {
            Events.Eventer.Raise(this, DataSourceLoadFailed, new MediaSourceEventArgs(_mediaSource));
        }

        /// <summary>
        /// Raises the source refresh starting event.
        /// </summary>
        protected void RaiseSourceRefreshStarting()
        {
            Events.Eventer.Raise(this, SourceRefreshStarting);
        }

        /// <summary>
        /// Raises the destination refresh starting event.
        /// </summary>
        protected void RaiseDestinationRefreshStarting()
        {
            Events.Eventer.Raise(this, DestinationRefreshStarting);
        }

        /// <summary>
        /// Raises the service crash.
        /// </summary>
        protected void RaiseServiceCrash(Exception e)
        {
            LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            RaiseRefreshFailed(ServiceRefreshFailedReason.UnexpectedError);
            // ResetController reads the current controller without a null check, so calling this
            // after the controller has been disposed throws a NullReferenceException.
            ResetController();
        }

        /// <summary>
        /// Refreshes the controller with new source and destination information.
        /// </summary>
        /// <param name="syncResources">The sync resources.</param>
        /// <param name="syncSourceProvider">The sync source provider.</param>
        protected void RefreshController(DestinationResources syncResources, ISyncSourceProvider syncSourceProvider)
        {
            Task controllerDisposeTask;

            lock (_controllerLock)
            {
                Operation controllerDestroyer = null;
                // The old controller is unhooked before the new one is created, so it cannot raise
                // memory or selection events into the service while the swap is in progress.
                var controllerToDestroy = _controller;
                if (controllerToDestroy != null)
                {
                    controllerToDestroy.MemoryInformationChanged -= NotifyMemoryInformationChanged;
                    controllerToDestroy.SelectionChanged -= OnSelectionChanged;
                }

                _controller = _controllerFactory.GetSyncController(_syncEventManager);
                // The new controller is fully initialized before the field's handlers are
                // attached; a null destination is allowed, as IsValidDestinationAvailable uses.
                _controller.Initialize(syncSourceProvider, syncResources);
                _controller.MemoryInformationChanged += NotifyMemoryInformationChanged;
                _controller.SelectionChanged += OnSelectionChanged;

                if (controllerToDestroy != null)
                {
                    controllerDisposeTask =
                        new Task(string.Format("Controller_Dispose_{0}", _mediaSource), LogManager.Logger);
                    controllerDisposeTask.AddOperation(
                        controllerDestroyer ?? (controllerDestroyer = new Operation(() => {
                            // Separated this off to a new variable before disposing.
                            controllerToDestroy.Dispose();
                            controllerToDestroy = null;
                        })));

                    // The old controller is disposed on a pool thread after the lock is released,
                    // so a slow dispose never holds up callers waiting on the controller lock.
                    controllerDisposeTask.RunOnThreadPool();
                }
            }
        }

        /// <summary>
        /// Refreshes the destination provider.
        /// </summary>
        /// <param name="mediaSource">The media source.</param>
        protected virtual void RefreshDestinationProvider(MediaSource mediaSource)
        {
            // This locks the state machine object, shared with OnDeviceDisconnected, and then
            // takes the controller lock inside it; code that takes both must use the same order or
            // risk deadlock.
            lock (_controllerStateMachine)
            {
                // Get a target
                IGallaViaInfo device = _deviceManager.CurrentDevice;
                if (device != null)
                {
                    RaiseDestinationRefreshStarting();
                    // GetDestinationResources may throw for an unusable target; the exception then
                    // leaves with readiness unchanged.
                    DestinationResources targetInfo = GetDestinationResources(mediaSource, device);

                    ISyncSourceProvider provider;
                    lock (_controllerLock)
                    {
                        provider = GetSourceProviderCopy();

                        // Calls the controller.Initialize again with the new Destination. This will succeed or fail/exception depending the target's state.
                        RefreshController(targetInfo, provider);
                    }

                    // Destination is now ready. Source readiness depends on the controller's state.
                    _controllerStateMachine.SetDestinationReady();
                    if (!_controllerStateMachine.IsServiceReady)
                    {
                        // If there was no ISyncSourceProvider available, 
                        // the source is considered unready as well.
                        if (provider != null)
                        {
                            // Source readiness is restored only when a provider was copied to the
                            // new controller; without one the service stays not ready.
                            _controllerStateMachine.SetSourceReady();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        protected void Stop()
        {
            lock (_serviceStateLock)
            {
                BeforeStop();

                if (_startupTask != null)
                {
                    // The startup task is stopped before the controller and data source are
                    // disposed, so it cannot use them after they are released.
                    Task.Stop(_startupTask);
                }

                // Cleanup
                _syncServiceStateMachine.SetStopped();
                DisposeController();
                if (_activeDataSource != null)
                {
                    _activeDataSource.Dispose();
                    _activeDataSource = null;
                }

                _controllerStateMachine.SetAllUnready();
            }
        }

        protected abstract ISyncSourceProvider CreateSourceProvider(DataSource dataSource, SupportedTypes supportedTypes);

        /// <summary>
        /// Updates the nothing to sync warning flag.
        /// </summary>
        protected virtual void UpdateNothingToSyncWarningFlag()
        {
            // Child classes should override this for their appropriate Warning_NothingToSync value
        }

        /// <summary>
        /// Performs the sync.
        /// </summary>
        /// <returns></returns>
        protected abstract ISynchronizer CreateSynchronizer();

        #region Optimize a little

        protected abstract bool GetOptimizationSetting();

        protected abstract DestinationResources GetDestinationResources(MediaSource mediaSource, IGallaViaInfo gallaViaInfo);

        protected abstract void SetOptimizationSetting(bool value);

        #endregion Optimize a little

        private void ControllerSourceReady(object sender, EventArgs e)
        {
            Events.Eventer.Raise(this, SourceReady);
        }

        private void ControllerDestinationReady(object sender, EventArgs emptyArgs)
        {
            // MediaSource.None is the default and is replaced only when a proxy exists.
            MediaSourceEventArgs args = new MediaSourceEventArgs(MediaSource.None);
            ISyncController controller = Controller;

            if (controller != null)
            {
                try
                {
                    SyncControllerProxy destination = controller.Proxy;
                    if (destination != null)
                    {
                        args.MediaSource = destination.Source.MediaSource;
                        OnRefreshComplete();
                        // Reapplying the user's choices must come before the nothing-to-sync flag
                        // and memory figures, which depend on the selection.
                        ReselectTouchedItems(destination);
                        UpdateNothingToSyncWarningFlag();
                        RaiseMemoryInformationChanged(destination);

                        // No need to override the failure message if the filter is being refreshed.
                        ServiceRefreshFailureReason = ServiceRefreshFailedReason.None;

                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, "Media Service Refresh Complete: ", args.MediaSource.ToString());

                        // Raise post-refresh event ahead of post-operations (May trigger another Refresh event)
                        Events.Eventer.Raise(this, RefreshComplete, args);

                        // This could trigger a Refresh event so must happen after other events are handled
                        Events.Eventer.Raise(this, AfterRefreshComplete, args);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                    RaiseRefreshFailed(ServiceRefreshFailedReason.UnexpectedError);
                    // This is a hard exception that will forceably raise an error to the user.
                    // This normally can indicate a lower severity issue, but may require a stop operation
                    //     to recover the Service at a later time.
                    throw;
                }
            }
        }

        private void DeselectItem(SelectionTicket ticket, bool uiHandled, SyncControllerProxy proxy, IMediaItem item)
        {
            try
            {
                try {
                    HandleSingleItemSelectionStateChange(item, true);
                    SelectionChangedStatus currentSelectionStatus;

                    // The UI lock serializes this with syncs; a ticket that became invalid while
                    // waiting means a newer choice for the item replaced this one.
                    lock (_uiSyncLock)
                    {
                        if (ticket.IsValid)
                        {
                            currentSelectionStatus = _selectionChangedEventsStatus;
                            if (uiHandled)
                            {
                                SetSelectionChangeStatus(SelectionChangedStatus.UiHandled);
                            }

                            proxy.DeselectItem(item);
                            UpdateNothingToSyncWarningFlag();
                            if (uiHandled)
                            {
                                // The previous status is restored only on success; if the proxy
                                // throws, UiHandled is left in place.
                                SetSelectionChangeStatus(currentSelectionStatus);
                            }
                        }
                    }
                }
                catch (SyncSetInvalidStateException e)
                {
                    RaiseServiceCrash(e);
                }
                catch (DriveNotReadyException e)
                {
                    RaiseDestinationNotReady(e);
                }
            }
            finally
            {
                // The ticket is always released, even when the operation was skipped or failed, so
                // later selections of the item are not blocked.
                _selectionTicketAgent.ReleaseTicket(ticket);
                HandleSingleItemSelectionStateChange(item, false);
            }
        }

        private void DeselectItems(IEnumerable<IMediaItem> items, IDictionary<IMediaItem, SelectionTicket> tickets,
           SyncControllerProxy proxy, bool uiHandled)
        {
            try
            {
                try
                {
                    SelectionChangedStatus currentSelectionStatus;

                    lock (_uiSyncLock)
                    {
                        currentSelectionStatus = _selectionChangedEventsStatus;
                        if (uiHandled)
                        {
                            SetSelectionChangeStatus(SelectionChangedStatus.UiHandled);
                        }

                        // Items whose tickets were invalidated by a newer choice are filtered out;
                        // the query runs inside the proxy call, under the lock.
                        proxy.DeselectItems(items.Where(i => tickets[i].IsValid));
                        UpdateNothingToSyncWarningFlag();
                        if (uiHandled)
                        {
                            SetSelectionChangeStatus(currentSelectionStatus);
                        }
                    }
                }
                catch (SyncSetInvalidStateException e)
                {
                    RaiseServiceCrash(e);
                }
                catch (DriveNotReadyException e)
                {
                    RaiseDestinationNotReady(e);
                }
            }
            finally
            {
                foreach (SelectionTicket ticket in tickets.Values)
                {
                    _selectionTicketAgent.ReleaseTicket(ticket);
                }
            }
        }

        private SyncResultStatus GetSelectionOverflowStatus()
        {
            SyncResultStatus status = SyncResultStatus.Success;
            ISyncController controller = Controller;
            SyncControllerProxy destination = (controller != null) ? controller.Proxy : null;
            if (destination != null)
            {
                IMemoryInformation info = destination.GetMemoryInformation();
                if (info != null)
                {
                    if (info.SelectionFitsAvailableSpace)
                    {
                        // A selection that fits returns Success without further checks.
                        return status;
                    }

                    status = SyncResultStatus.SelectionOverflow;

                    if (!AnyMediaItemFitsOnDestination(info))
                    {
                        // Nothing fits and something is selected gives SelectionCannotFit; nothing
                        // fits and nothing is selected is allowed through as Success.
                        if (info.SelectedSize > 0)
                        {
                            status = SyncResultStatus.SelectionCannotFit;
                        }
                        else
                        {
                            status = SyncResultStatus.Success;
                        }
                    }
                }
                else
                {
                    // Missing memory information is an error with a device attached, and a
                    // disconnect without one.
                    status = (_deviceManager.CurrentDevice != null) ? SyncResultStatus.Error : SyncResultStatus.Disconnect;
                }
            }

            return status;
        }

        private SyncResultStatus InitializeMemoryRequirementsForSyncAll(MultiSyncTaskGroup multiSyncTaskGroup)
        {
            SyncResultStatus status = SyncResultStatus.Success;
            ISyncController controller = Controller;
            SyncControllerProxy destination = (controller != null) ? controller.Proxy : null;
            if (destination != null)
            {
                // Create costs for each task in Prepare for SyncAll
                IMemoryInformation info = destination.GetMemoryInformation();
                if (info != null)
                {
                    multiSyncTaskGroup.Remove.SizeDelta = -1 * info.ToBeDeletedSize;
                    multiSyncTaskGroup.Transfer.SizeDelta = info.SelectedSize;
                    multiSyncTaskGroup.Finalize.SizeDelta = 0;
                }
                else
                {
                    status = SyncResultStatus.Error;
                }
            }

            return status;
        }

        private void OnDataSourceLoadFailed(object sender, MediaSourceEventArgs e) {
            Events.Eventer.Raise(this, DataSourceLoadFailed, new MediaSourceEventArgs(_mediaSource));
        }

        private void OnTransferStatusUpdated(object sender, FileSyncStatusEventArgs e) {
            Events.Eventer.Raise(this, SyncProgress, e);
        }

        private void RaiseMediaDeleted()
        {
            Events.Eventer.Raise(this, MediaDeleteCompleted);
        }

        /// <summary>
        /// Raises an event when loading of the data source is about to start.
        /// </summary>
        protected void RaiseDataSourceLoadStarting()
        {
            Events.Eventer.Raise(this, DataSourceLoadStarting);
        }

        private void OnDataSourceLoaded(MediaSource obj) {
            // The aggregator event is shared by all services, so only loads for this service's
            // media source are forwarded.
            if (obj == _mediaSource) {
                Events.Eventer.Raise(this, DataSourceLoadComplete, new MediaSourceEventArgs(_mediaSource));
            }
        }

        private void OnAutofillPreparationComplete(object sender, EventArgs e) {
            // This blocks the event manager's raising thread until the controller is ready to
            // sync.
            WaitForControllerSyncReady();
        }

        /// <summary>
        /// Reselects the items that were selected or deselected before the refresh operation.
        /// </summary>
        /// <param name="proxy">The proxy into the controller which we want to operate upon.</param>
        protected void ReselectTouchedItems(SyncControllerProxy proxy)
        {
            // Deselections go first and selections second, so an item in both lists finishes
            // selected.
            if (_touchedMediaItems.UncheckedItems.Count() > 0)
            {
                proxy.DeselectItems(_touchedMediaItems.UncheckedItems);
            }
            if (_touchedMediaItems.CheckedItems.Count() > 0)
            {
                proxy.SelectItems(_touchedMediaItems.CheckedItems);
            }

            RaiseMemoryInformationChanged(proxy);
        }

        /// <summary>
        /// Resets the controller.
        /// </summary>
        private void ResetController()
        {
            // Get a reference to the old controller that we're going to replace.
            ISyncController originalController;

            lock (_controllerLock)
            {
                originalController = _controller;
                // The old controller is disposed while the lock is held, unlike RefreshController,
                // and the new one is never initialized.
                _controller = _controllerFactory.GetSyncController(_syncEventManager);
                // Disconnect the old controller from whatever events it will run;
                originalController.MemoryInformationChanged -= NotifyMemoryInformationChanged;
                originalController.SelectionChanged -= OnSelectionChanged;
                originalController.Dispose();
            }
        }

        private void SelectItem(SelectionTicket ticket, bool uiHandled, SyncControllerProxy proxy, IMediaItem item)
        {
            try
            {
                try
                {
                    HandleSingleItemSelectionStateChange(item, true);
                    SelectionChangedStatus currentSelectionStatus;
                    lock (_uiSyncLock)
                    {
                        if (ticket.IsValid)
                        {
                            currentSelectionStatus = _selectionChangedEventsStatus;
                            if (uiHandled)
                            {
                                SetSelectionChangeStatus(SelectionChangedStatus.UiHandled);
                            }

                            // Any selection clears the warning flag.
                            WarnIfNothingToSync = false;
                            proxy.SelectItem(item);
                            if (uiHandled)
                            {
                                SetSelectionChangeStatus(currentSelectionStatus);
                            }
                        }
                    }
                }
                catch (SyncSetInvalidStateException e)
                {
                    RaiseServiceCrash(e);
                }
                catch (DriveNotReadyException e)
                {
                    RaiseDestinationNotReady(e);
                }
            }
            finally
            {
                _selectionTicketAgent.ReleaseTicket(ticket);
                HandleSingleItemSelectionStateChange(item, false);
            }
        }

        protected virtual void HandleSingleItemSelectionStateChange(IMediaItem item, bool isStarting)
        {
            // Default does nothing
        }

        private void SelectItems(IEnumerable<IMediaItem> items, IDictionary<IMediaItem, SelectionTicket> tickets,
           SyncControllerProxy proxy, bool uiHandled)
        {
            try
            {
                try
                {
                    SelectionChangedStatus currentSelectionStatus;
                    lock (_uiSyncLock)
                    {
                        currentSelectionStatus = _selectionChangedEventsStatus;
                        if (uiHandled)
                        {
                            SetSelectionChangeStatus(SelectionChangedStatus.UiHandled);
                        }

                        WarnIfNothingToSync = false;
                        // WarnIfNothingToSync is cleared even if every ticket turned out invalid
                        // and nothing was selected.
                        proxy.SelectItems(items.Where(i => tickets[i].IsValid));
                        if (uiHandled)
                        {
                            SetSelectionChangeStatus(currentSelectionStatus);
                        }
                    }
                }
                catch (SyncSetInvalidStateException e)
                {
                    RaiseServiceCrash(e);
                }
                catch (DriveNotReadyException e)
                {
                    RaiseDestinationNotReady(e);
                }
            }
            finally
            {
                foreach (SelectionTicket ticket in tickets.Values)
                {
                    _selectionTicketAgent.ReleaseTicket(ticket);
                }
            }
        }

        /// <summary>
        /// Waits for controller sync ready.
        /// </summary>
        private void WaitForControllerSyncReady()
        {
            ISyncController controller = Controller;
            if (controller != null)
            {
                controller.WaitForSyncReady();
            }
        }

        /// <summary>
        /// Subscribe dones not fire off an event. 
        /// By subscribing to events, the service broadcasts messages of various types, which enables other
        /// entities in the system to respond to the events accordingly.
        /// </summary>
        private void SubscribeToEvents()
        {
            // Data Source Initializer Events
            _dataSourceInitializer.DataSourceLoadFailed += this.OnDataSourceLoadFailed;

            // Event Aggregator Subscription
            _eventAggregator.GetEvent<SourceLoadedEvent>().Subscribe(this.OnDataSourceLoaded);

            // Api Subscription
            this.Api.DeviceConnected += this.OnDeviceConnected;

            this.Api.DeviceDisconnected += this.OnDeviceDisconnected;

            // Controller Events
            _controllerStateMachine.DestinationReady += this.ControllerDestinationReady;
            _controllerStateMachine.SourceReady += this.ControllerSourceReady;

            // Event Manager Events
            _syncEventManager.TransferStatusUpdated += this.OnTransferStatusUpdated;
            _syncEventManager.AutofillPreparationCompleted += this.OnAutofillPreparationComplete;
        }

        /// <summary>
        /// Unsubscribe Releases the messages. 
        /// By unsubscribing from the events, the service ceases to broadcast the messages.
        /// Unsubscribing occurs when the service is shut down.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            // Data Source Initializer Events
            _dataSourceInitializer.DataSourceLoadFailed -= this.OnDataSourceLoadFailed;

            // Event Aggregator Unsubscription
            _eventAggregator.GetEvent<SourceLoadedEvent>().Unsubscribe(this.OnDataSourceLoaded);

            // Api Unsubscription
            this.Api.DeviceConnected -= this.OnDeviceConnected;

            this.Api.DeviceDisconnected -= this.OnDeviceDisconnected;

            // Controller Events
            _controllerStateMachine.DestinationReady -= this.ControllerDestinationReady;
            _controllerStateMachine.SourceReady -= this.ControllerSourceReady;

            // Event Manager Events
            _syncEventManager.TransferStatusUpdated -= this.OnTransferStatusUpdated;
            _syncEventManager.AutofillPreparationCompleted -= this.OnAutofillPreparationComplete;
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing first stops device and state events from restarting work while Stop
            // tears the service down.
            if (disposing)
            {
                UnsubscribeFromEvents();
                Stop();
                DisposeDetectors();
                // Task.Stop receives the field even when no waiter was ever started, so it may be
                // given null.
                Task.Stop(_executeAfterStartupTask);
                if (_transactionFileCache != null)
                {
                    _transactionFileCache.Dispose();
                }
                _transactionFileCache = null;
                _selectionInfoCache = null;
            }

            base.Dispose(disposing);
        }

        private void DisposeController()
        {
            lock (_controllerLock)
            {
                if (_controller != null)
                {
                    _controller.MemoryInformationChanged -= NotifyMemoryInformationChanged;
                    _controller.SelectionChanged -= OnSelectionChanged;
                    _controller.Dispose();
                    _controller = null;
                }
            }
        }

        private void DisposeDetectors()
        {
            foreach (var detector in _dataSourceDetectors.Values)
            {
                detector.Dispose();
            }

            // The dictionary is cleared after disposal so its disposed detectors cannot be used
            // again.
            _dataSourceDetectors.Clear();
        }
    }
}
