/*
 * Controls the desktop side of Wi-Fi media sync and reports its status. Enable asks ProcessHelper
 * whether the helper process is running, opens a named-pipe status service, publishes the
 * resulting status, and then starts the helper's Wi-Fi server over a second named pipe on a
 * separate thread. Disable asks the helper to shut down, publishes Disabled and closes the status
 * service. USB sync start and complete events move the status along, and every status change is
 * logged and republished through the event aggregator. Library structure changes feed album-art
 * diffs into a per-library cache and its change files.
 */
namespace Torrora.Media.Sync.Listener
{
    #region

    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Presentation.Events;
    using Microsoft.Practices.Unity;

    using Torrora.Application.Logging;
    using Torrora.Application.Utilities.Constants;
    using Torrora.Common.Utilities;
    using CalneVio.Common.Events;
    using CalneVio.Common.Utils;
    using CalneVio.Services.Tasks;
    using Torrora.Media.CommandRunner.SyncEvents;
    using Torrora.Media.Music;
    using Torrora.Media.Sync.MobileAlbumArt;
    using Torrora.Media.Source;
    using Torrora.Media.Sync.MobileMediaSync;

    using WifiServerStatus = Torrora.Media.MobileMediaSync.WifiServerStatus;

    #endregion

    public class HttpMediaServer : DisposableBase
    {
        #region "Member Variables"

        private readonly IEventAggregator _aggregator;
        private readonly IUnityContainer _unityContainer;

        /// <summary>
        /// Last published status. The WifiServerStatus property reads it, and the USB sync handlers
        /// derive the next status from it.
        /// </summary>
        private WifiServerStatus _wifiServerServerStatus;
        /// <summary>
        /// Null whenever no status service is open. InitializeStatusServer creates it only when
        /// null, and TerminateStatusServer always resets it to null.
        /// </summary>
        private ServiceHost _serviceHost;

        // Fields for Album Art sync functionality
        private AlbumArtChangesFileManager _artChangesManager;
        private IMobileMediaSyncDisconnectedConfigurationManager _deviceConfigurationManager;
        private AlbumArtCache _albumArtCache;
        /// <summary>
        /// Data source whose LibraryStructureChanged event currently has OnLibraryStructureChanged
        /// attached. Enable compares against this rather than DataSource, because DataSource is a
        /// public settable property.
        /// </summary>
        private IDataSource _albumArtSource;
        
        #endregion

        /// <summary>
        /// DataSource must be set before InitializeAlbumArtServices runs, because that method reads
        /// DataSource.Library.
        /// </summary>
        public HttpMediaServer(IDataSource dataSource, IHttpListenerFactory httpFactory, IEventAggregator aggregator, IUnityContainer unityContainer, IMobileMediaSyncDisconnectedConfigurationManager registryManager)
        {
            DataSource = dataSource;
            Validate.ParamNotNull(httpFactory, "httpFactory");
            _aggregator = aggregator;
            _unityContainer = unityContainer;
            _wifiServerServerStatus = WifiServerStatus.Disabled;
            _aggregator.GetEvent<MobileSyncStartedEvent>().Subscribe(OnUsbMobileSyncStarted);
            _aggregator.GetEvent<MobileSyncCompleteEvent>().Subscribe(OnUsbMobileSyncCompleted);
            _deviceConfigurationManager = registryManager;
            // Must follow the assignment of _deviceConfigurationManager, which is handed to the
            // new AlbumArtChangesFileManager.
            InitializeAlbumArtServices();
        }

        public IDataSource DataSource { get; set; }

        public WifiServerStatus WifiServerStatus
        {
            get { return _wifiServerServerStatus; }
        }

        private void InitializeAlbumArtServices()
        {
            // The cast requires the library to be an IMusicLibrary; any other library type throws
            // InvalidCastException here.
            var library = (IMusicLibrary)DataSource.Library;
            var userLibraryId = library.Id;

            _albumArtSource = DataSource;
            // Each call attaches the handler again, so a caller switching sources has to detach
            // from the previous source first, as Enable does.
            _albumArtSource.LibraryStructureChanged += OnLibraryStructureChanged;
            _artChangesManager = new AlbumArtChangesFileManager(_deviceConfigurationManager, userLibraryId);
            _albumArtCache = new AlbumArtCache(userLibraryId);
        }

        /// <summary>
        /// Serializes the helper-running check and start launch in Enable with the shutdown in
        /// Disable.
        /// </summary>
        private readonly object _listenerLock = new object();

        /// <summary>
        /// Runs on the calling thread and also on the start task's thread, so subscribers to
        /// WifiServerStatusChanged can be notified from either.
        /// </summary>
        private void UpdateServerStatus(WifiServerStatus serverStatus)
        {
            LogManager.FENRETOLogger.WriteLogMessageWithId(LogConstants.LOG_DEFAULT_LEVEL, (uint)LogConstants.MediaServer.HttpInfo, 
                string.Format("HttpMediaServer status update: {0}", serverStatus));
            _wifiServerServerStatus = serverStatus;
            _aggregator.GetEvent<WifiServerStatusChanged>().Publish(_wifiServerServerStatus);
        }

        /// <summary>
        /// Album-art services are rebuilt only when the source differs by reference. After that,
        /// the status is decided, published, and only then the asynchronous start is launched.
        /// </summary>
        public void Enable(DataSource source)
        {
            // Initialize may already have set DataSource, so the source the handler is on is compared.
            if (!ReferenceEquals(_albumArtSource, source))
            {
                // Detaching before replacing the source keeps the old source from still driving
                // album-art updates.
                if (_albumArtSource != null)
                {
                    _albumArtSource.LibraryStructureChanged -= OnLibraryStructureChanged;
                    _albumArtSource = null;
                }
                DataSource = source;
                if (source != null)
                {
                    InitializeAlbumArtServices();
                }
            }
            WifiServerStatus newStatus;
            lock (_listenerLock)
            {
                var isDesktopHelperRunning =
                    ProcessHelper.IsProcessRunning("CalneVioHelper");

                if (!isDesktopHelperRunning)
                {
                    newStatus = WifiServerStatus.StartFailed;
                }
                else
                {
                    // The start runs on a new thread and is launched only after the update made
                    // at the end of this method, so its status update comes last.
                    newStatus = WifiServerStatus.WaitingForServerConfirm;
                }
            }


            // The status service is opened whether or not the helper is running, and before the
            // first status is published.
            InitializeStatusServer();
            UpdateServerStatus(newStatus);

            // Only a running helper gets a start request; StartFailed stops here.
            if (newStatus == WifiServerStatus.WaitingForServerConfirm)
            {
                lock (_listenerLock)
                {
                    StartWifiServerAsync(source);
                }
            }
        }

        private void StartWifiServerAsync(DataSource source)
        {
            // RunOnNewThread lets Enable return without waiting for the helper's reply.
            var serverStartTask = new Task("START_WIFI_SERVER");

            serverStartTask.AddOperation(new Operation(() =>
            {
                // Published as-is if no channel can be obtained, so an unreachable helper ends as
                // Disabled rather than StartFailed.
                WifiServerStatus newStatus = WifiServerStatus.Disabled;

                try
                {
                    // Pipe address of the helper's server, which is distinct from the status
                    // service address opened in InitializeStatusServer.
                    using (var serverChannelFactory = new ChannelFactoryClient<IWifiServerChannel>("net.pipe://localhost/CalneVioHelper.MediaServer"))
                    {

                        IWifiServerChannel serverChannel;
                        if (serverChannelFactory.TryGetChannel(out serverChannel))
                        {
                            serverChannel.StartWifiServer(source.MediaSource);
                            // The status is read back from the helper rather than assumed, so the
                            // published value reflects what the helper reports after starting.
                            newStatus = serverChannel.GetCurrentWifiStatus();
                        }
                    }

                }
                catch (Exception ex)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_GENERAL_ERROR);
                    // Any exception while talking to the helper is logged and reported as
                    // StartFailed.
                    newStatus = WifiServerStatus.StartFailed;
                }

                UpdateServerStatus(newStatus);
            }));

            serverStartTask.RunOnNewThread();
        }

        /// <summary>
        /// Disabled is published even if the shutdown call fails. It is published before the status
        /// service is closed.
        /// </summary>
        public void Disable()
        {
            lock (_listenerLock)
            {
                try
                {
                    using (var serverChannelFactory = new ChannelFactoryClient<IWifiServerChannel>("net.pipe://localhost/CalneVioHelper.MediaServer"))
                    {
                        IWifiServerChannel serverChannel;
                        if (serverChannelFactory.TryGetChannel(out serverChannel))
                        {
                            serverChannel.ShutDownWifiServer();
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore failure
                }

                UpdateServerStatus(WifiServerStatus.Disabled);
                TerminateStatusServer();
            }
        }

        /// <summary>
        /// Errors while closing are logged and swallowed. _serviceHost is still cleared, so the
        /// next Enable opens a fresh host.
        /// </summary>
        private void TerminateStatusServer()
        {
            try
            {
                if (_serviceHost != null)
                {
                    // The host was built around a single publisher instance, which is disposed
                    // here before the host is closed.
                    var publisher = (WifiServerStatusPublisher)_serviceHost.SingletonInstance;
                    publisher.Dispose();
                    _serviceHost.Close();
                    ((IDisposable)_serviceHost).Dispose();
                }
            }
            catch (Exception e)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_GENERAL_ERROR);
            }

            _serviceHost = null;
        }

        /// <summary>
        /// Does nothing when a host already exists. Exceptions from Open are not caught here and
        /// propagate to Enable.
        /// </summary>
        private void InitializeStatusServer()
        {
            if (_serviceHost == null)
            {
                // A single publisher instance is given the aggregator and serves every client of
                // the endpoint.
                _serviceHost = new ServiceHost(new WifiServerStatusPublisher(_aggregator));
                _serviceHost.AddServiceEndpoint(typeof(IWifiServerStatusPublisher),
                new NetNamedPipeBinding("NamedPipeBinding"), "net.pipe://localhost/CalneVio.MediaServer");
                _serviceHost.Open();
            }
        }

        /// <summary>
        /// Unsubscribes from both USB sync events and closes the status service only when disposing
        /// is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _aggregator.GetEvent<MobileSyncStartedEvent>().Unsubscribe(OnUsbMobileSyncStarted);
                _aggregator.GetEvent<MobileSyncCompleteEvent>().Unsubscribe(OnUsbMobileSyncCompleted);
                TerminateStatusServer();
            }

            base.Dispose(disposing);
        }

        private void OnUsbMobileSyncStarted(VoidType arg)
        {
            // The new status is derived from the current one rather than set outright.
            UpdateServerStatus(WifiServerStatus.NextStatusTowardUsbActive());
        }

        private void OnUsbMobileSyncCompleted(VoidType arg)
        {
            UpdateServerStatus(WifiServerStatus.NextStatusTowardUsbFinished());
        }

        #region LibraryStructureChanged Event Handling
        /// <summary>
        /// <para>Event handler for Library Structure Change that is invoked by DataSource.LibraryStructureChanged</para>
        /// <para>It has to publish all album art change diffs to the device as well as update the device album art cache</para>
        /// </summary>
        private void OnLibraryStructureChanged(object sender, Torrora.Media.Library.LibraryStructureChangeEventArgs changeArgs)
        {
            // The music data sources raise their own arguments, which carry the album art diff.
            var e = changeArgs as LibraryStructureChangeEventArgs;
            if (e == null)
                return;

            // Changes without an album-art diff are ignored, as are argument types other than the
            // music one.
            if ((e.AllMediaItemsListChanges == null) || (e.AllMediaItemsListChanges.MediaItemsAlbumArtDiff == null))
                return;

            // A missing or disposed source is skipped so that no library is read after disposal.
            if ((DataSource == null) || (DataSource.IsDisposed))
                return;

            var musicRepository = DataSource.Library as IMusicLibrary;
            if (musicRepository != null)
            {
                IEnumerable<IntegerAlbumId> addChanges;
                IEnumerable<IntegerAlbumId> deleteChanges;
                // The cache applies the diff against the music library and returns the album ids
                // it added and deleted. Those ids are then written to the change files, with
                // deletions passed first.
                _albumArtCache.ApplyAlbumArtChanges(musicRepository, e.AllMediaItemsListChanges.MediaItemsAlbumArtDiff, out addChanges, out deleteChanges);
                _artChangesManager.UpdateChangesFiles(deleteChanges, addChanges);
            }
        }
        #endregion LibraryStructureChanged Event Handling

    }
}
