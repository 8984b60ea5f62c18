using System;
using System.Linq;
using CalneVio.Common.Events;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Sync.MobileMediaSync;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;



namespace Torrora.Media.Sync
{
    /// <summary>
    /// A base class for BES and FENRETO services.
    /// </summary>
    public abstract class MobileMediaSyncService : SyncService, IMobileMediaSyncService
    {
        /// <summary>
        /// Handles all of the mobile specific changes to the library.
        /// </summary>
        private readonly MobileChangeHandler _mobileChangeHandler;
        
        /// <summary>
        /// The lock object used to synchronize subscribe/unsubscribe.
        /// </summary>
        private readonly object _subscribedToLibraryUpdatesLock = new object();

        /// <summary>
        /// Creates an instance of <see cref="MobileMediaSyncService" />.
        /// </summary>
        public MobileMediaSyncService(IUnityContainer container, ISyncControllerFactory controller, AccessorCachedTransactionFiles transactionFileCache)
            : base(container, controller, transactionFileCache)
        {
            // The handler is created before the subscriptions below, so a sync start or complete
            // event arriving right after them always finds it set.
            this._mobileChangeHandler = new MobileChangeHandler(this._container);

            // Mobile sync start and complete toggle the library-update subscription, so automatic
            // write-only pushes stop while a mobile sync runs and resume when it ends.
            _eventAggregator.GetEvent<MobileSyncStartedEvent>().Subscribe(this.OnMobileSyncStarted);
            _eventAggregator.GetEvent<MobileSyncCompleteEvent>().Subscribe(this.OnMobileSyncCompleted);
        }

        #region Public Members

        /// <summary>
        /// Waits for pending mobile tasks, then executes the sync.
        /// </summary>
        public override SyncResult ExecuteSync(SyncInfo info)
        {
            // Before we start another sync let's make sure the old one if finished.
            this._mobileChangeHandler.WaitForMobileTasksToFinish();

            // Let the desktop sync first, then if it was successful the mobile will be synced up as well.
            return base.ExecuteSync(info);
        }

        /// <summary>
        /// Determines if the library has too many tracks for the remote library to handle.
        /// </summary>
        public bool IsLibraryTooLarge(out int libraryTrackCount)
        {
            var dataSource = this.ActiveDataSource;

            // If we don't have a datasource we don't have a library - therefore there
            // are not too many tracks
            libraryTrackCount = 0;

            // With no data source or no music library the count stays 0 and the method reports
            // false.
            if (dataSource != null)
            {
                var musicLibrary = dataSource.Library as IMusicLibrary;
                if (musicLibrary != null)
                {
                    var device = Api.DeviceManager.CurrentDevice;
                    // The limit depends on the current device, which may be null; the helper
                    // decides what that means.
                    var maxTrackCount = MobileMediaSyncTrackCountHelper.GetMaximumAllowedTrackCount(device);
                    
                    libraryTrackCount = musicLibrary.TrackCount;
                    // The check is strictly greater: a library with exactly the maximum number of
                    // tracks is allowed.
                    if (libraryTrackCount > maxTrackCount)
                    {
                        // Return as soon as we are over the limit.
                        return true;
                    }
                }
            }

            return false;
        }

        public MobileChangeHandler MobileChangeHandler
        {
            get { return this._mobileChangeHandler; }
        }

        /// <summary>
        /// Returns false only when the drive already records a library id and it differs from the
        /// desktop library id; every other case, including no controller or no drive, counts as a
        /// match.
        /// </summary>
        public bool DoesDeviceLibraryMatchCurrent()
        {
            var device    = Api.DeviceManager.CurrentDevice;
            var controller = this.Controller;
            
            if (controller != null)
            {
                var proxy = controller.Proxy;
                // A missing device, proxy or proxy library is reported as a match so callers do
                // not start a rebuild with nothing to rebuild.
                if (device == null || proxy == null || proxy.Library == null)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Returning from SyncCurrentDeviceWithDesktopForRemoteMusic - device or proxy is null");
                    return true;// No device or no media sync, nothing to do.
                }

                var drive = device.CurrentDrive;
                if (drive != null)
                {
                    // The comparison ignores case, so ids that differ only in letter case still
                    // match; an empty stored id is treated as matching.
                    var desktopLibId = proxy.Library.Id.ToFileNameString();
                    if (!string.IsNullOrEmpty(drive.Settings.LibraryId)
                        &&
                        !drive.Settings.LibraryId.Equals(desktopLibId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Library ids don't match so the remote library, needs to be wiped and fully re-built.
                        return false;
                    }
                }
            }

            return true;
        }

        public void SyncCurrentDeviceWithDesktopForRemoteMusic(bool writeOnly)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "SyncCurrentDeviceWithDesktopForRemoteMusic");

            var device    = Api.DeviceManager.CurrentDevice;
            var controller = this.Controller;
            
            if (controller != null)
            {
                var proxy = controller.Proxy;
                // Without a controller, device or proxy, no mobile task is started and nothing is
                // logged beyond the entry line.
                if (device == null || proxy == null)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Returning from SyncCurrentDeviceWithDesktopForRemoteMusic - device or proxy is null");
                    return;  // No device or no media sync, nothing to do.
                }

                // The cast throws if the destination content is not DeviceMediaContent; the caller
                // on the library-update path catches and logs this.
                var deviceMediaContent = (DeviceMediaContent)proxy.DestinationProvider.Content;

                IMusicLibrary musicLibrary = null;
                var dataSource = this.ActiveDataSource;
                if (dataSource != null)
                {
                    // musicLibrary stays null when there is no active data source or its library
                    // is not a music library; the handler receives the null as is.
                    musicLibrary = dataSource.Library as IMusicLibrary;
                }

                // The selected tracks are copied into a list here, at start time, so later
                // selection changes do not alter what this task uses.
                this._mobileChangeHandler.StartMobileMediaUpdatesTask(
                    device,
                    musicLibrary,
                    this.GetCurrentMediaSource(),
                    deviceMediaContent,
                    writeOnly,
                    proxy.DestinationProvider.Compatibility,
                    Controller.SourceProvider.Selector.GetSelectedMediaItems<IMusicTrack>().ToList());
            }
        }

        public override void InitializeServiceEnabledSetting()
        {
            // Only enable MobileSync if it has not already been enabled.
            if (!this.IsEnabled)
            {
                // Setting IsEnabled only when it is false means an enabled service is never set
                // again.
                this.IsEnabled = true;
            }
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Is sync enabled in the current option setting for this device?
        /// </summary>
        protected bool IsCurrentDeviceEnabledForWms()
        {
            var _integManager = this._container.Resolve<IMobileMediaSyncServer>();
            return _integManager.DeviceConfiguration.IsCurrentDeviceEnabled();
        }

        #endregion

        #region Non-public Members

        /// <summary>
        /// Completion re-subscribes to library updates; the lock and flag keep repeated completions
        /// from adding duplicate handlers.
        /// </summary>
        protected virtual void OnMobileSyncCompleted(VoidType obj)
        {
            this.SubscribeToLibraryUpdateEvents();
        }
        
        /// <summary>
        /// Start unsubscribes so a library update during a mobile sync does not start a second,
        /// overlapping push.
        /// </summary>
        protected virtual void OnMobileSyncStarted(VoidType obj)
        {
            this.UnsubscribeFromLibraryUpdateEvents();
        }

        /// <summary>
        /// True when the service is subscribed to receive notifications that
        /// the library has been updated.
        /// </summary>
        private bool SubscribedToLibraryUpdates
        {
            get;
            set;
        }
        
        /// <summary>
        /// Subscribes to automatically sync the mobile library on updates.
        /// </summary>
        protected void SubscribeToLibraryUpdateEvents()
        {
            // The flag check and the Subscribe call run under one lock so concurrent start and
            // complete events cannot both subscribe or both unsubscribe.
            lock (this._subscribedToLibraryUpdatesLock)
            {
                if (!this.SubscribedToLibraryUpdates)
                {
                    var eventAggregator = this._container.Resolve<IEventAggregator>();
                    eventAggregator.GetEvent<LibraryUpdateProcessed>().Subscribe(this.OnLibraryUpdateProcessed);
                    this.SubscribedToLibraryUpdates = true;
                }
            }
        }
        
        /// <summary>
        /// Unsubscribes from auto sync of the mobile library.
        /// </summary>
        protected void UnsubscribeFromLibraryUpdateEvents()
        {
            lock (this._subscribedToLibraryUpdatesLock)
            {
                if (this.SubscribedToLibraryUpdates)
                {
                    var eventAggretator = this._container.Resolve<IEventAggregator>();
                    eventAggretator.GetEvent<LibraryUpdateProcessed>().Unsubscribe(this.OnLibraryUpdateProcessed);
                    this.SubscribedToLibraryUpdates = false;
                }
            }
        }
        
        /// <summary>
        /// Handles LibraryUpdateProcessed event, kicks off writeonly mobilesync.
        /// </summary>
        /// <param name="obj"></param>
        private void OnLibraryUpdateProcessed(VoidType obj)
        {
            // This runs from an event callback, so any exception is logged and swallowed rather
            // than passed back to the event publisher.
            try
            {
                this.SyncCurrentDeviceWithDesktopForRemoteMusic(true);
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UBER_DEBUG);
            }
        }

        /// <summary>
        /// Waits for pending mobile tasks, then prepares the tasks for the multisync scenario.
        /// </summary>
        public override void PrepareTasksForMultiSync(SyncInfo info)
        {
            // wait for the mobile handler, to avoid a crash when adding the onplaylist complete event
            this._mobileChangeHandler.WaitForMobileTasksToFinish();

            base.PrepareTasksForMultiSync(info);
        }

        /// <summary>
        /// Handles refresh complete from source provider.
        /// WMS specific.
        /// </summary>
        protected override void OnRefreshComplete()
        {
            // The remote server is started before the base refresh handling runs.
            this.StartRemoteServer();
            base.OnRefreshComplete();
        }

        /// <summary>
        /// Waits for any mobile media background tasks to complete.
        /// </summary>
        protected void WaitForMobileTasksToFinish()
        {
            this._mobileChangeHandler.WaitForMobileTasksToFinish();
        }
        
        /// <summary>
        /// Starts the remote server.
        /// </summary>
        private void StartRemoteServer()
        {
            try
            {
                var controller = this.Controller;
                if (controller != null)
                {
                    var proxy = controller.Proxy;
                    var _integManager = this._container.Resolve<IMobileMediaSyncServer>();

                    // No device or no media sync, nothing to do.
                    if (proxy == null || !_integManager.IsServerSupported)
                    {
                        return;
                    }

                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "StartRemoteServer");
                    // Initialization failures are caught below and only logged, so refresh
                    // handling still continues.
                    _integManager.Initialize(proxy.Source, MobileChangeHandler);
                }
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UBER_DEBUG);
            }
        }

        /// <summary>
        /// Gets the current media source.
        /// </summary>
        private MediaSource GetCurrentMediaSource()
        {
            var controller = this.Controller;
            if (controller != null)
            {
                var proxy = controller.Proxy;
                if (proxy != null)
                {
                    return proxy.Source.MediaSource;
                }
            }
            // MediaSource.None stands in when there is no controller or proxy, so callers always
            // receive a value.
            return MediaSource.None;
        }

        #endregion

        #region Dispose Support
        /// <summary>
        /// Releases the event subscriptions and the mobile change handler.
        /// </summary>
        /// <param name="disposing"> Flag indicating if we are disposing or finalizing. </param>
        protected override void Dispose( bool disposing )
        {
            // Unsubscribing from library updates happens before the handler is disposed, so no
            // update callback starts work on a disposed handler.
            if (disposing)
            {
                _eventAggregator.GetEvent<MobileSyncStartedEvent>().Unsubscribe(this.OnMobileSyncStarted);
                _eventAggregator.GetEvent<MobileSyncCompleteEvent>().Unsubscribe(this.OnMobileSyncCompleted);

                this.UnsubscribeFromLibraryUpdateEvents();

                _mobileChangeHandler.Dispose();
            }

            base.Dispose( disposing );
        }
        #endregion
    }
}
