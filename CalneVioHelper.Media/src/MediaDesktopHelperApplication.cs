/*
 * Boots the media side of the helper and ties its services together. The constructor resolves the
 * event aggregator, gives the Unity container to RemoteLibraryBuilder as its static resolver, and
 * creates a one-thread STA scheduler that is shared through a static accessor.
 * InitializeApplication runs its setup on a separate task. It hooks the helper window's close and
 * exit events, builds the data source loader and the Windows Media Player helper, and registers
 * both in the container. It then opens three WCF service hosts and finally starts the loader.
 * OnApplicationExit tears these pieces down and logs any failure instead of throwing.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities.Tasks;
using CalneVio.Common;
using CalneVio.Common.Utils;
using CalneVioHelper.Common;
using Torrora.Media.Sync;

namespace CalneVioHelper.Media
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MediaDesktopHelperApplication : ApplicationBase
    {
        private readonly IEventAggregator _eventAggregator;
        private DataSourceLoader _dataSourceLoader;
        private WindowsMediaPlayerUpdateHelper _wmpUpdateHelper;
        private ServiceHost _remoteLibraryBuilderChannel;
        private ServiceHost _musicImportService;
        private ServiceHost _mediaServer;
        /// <summary>
        /// This field is static so GetSTAScheduler can hand it out without an instance. Each
        /// constructor call replaces it, so a second instance would swap out the scheduler that
        /// earlier callers were given.
        /// </summary>
        private static StaTaskScheduler _staTaskScheduler;
        private MusicChannelServer _musicChannelServer;

        public MediaDesktopHelperApplication(IRegionManager regionManager, IUnityContainer unityContainer)
            : base(regionManager, unityContainer)
        {
            _eventAggregator = UnityContainer.Resolve<IEventAggregator>();
            RemoteLibraryBuilder.Resolver = unityContainer;
            _staTaskScheduler = new StaTaskScheduler(1); //To support COM interop
        }

        public IEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
        }

        /// <summary>
        /// Returns null until the first instance has been constructed.
        /// </summary>
        public static TaskScheduler GetSTAScheduler()
        {
            return _staTaskScheduler;
        }

        public override void InitializeApplication()
        {
            // Any exception stops the remaining setup steps, and the OnlyOnFaulted continuation
            // only logs it. Hosts after the failing step then stay unopened and their fields stay
            // null, which is why OnApplicationExit null-checks each one.
            Task.Factory.StartNew(() =>
                                      {
                                          var desktopHelperWindow =
                                              UnityContainer.Resolve<IDesktopHelperWindow>();
                                          
                                          //Tell the window that it needs to get hidden when the user is trying to close it (X button click).
                                          desktopHelperWindow.Exiting += OnExiting;

                                          //Tell the window callback when the application is terminated (through the Application class)
                                          desktopHelperWindow.ApplicationExit += OnApplicationExit;

                                          _dataSourceLoader = new DataSourceLoader(_eventAggregator);

                                          // The helper subscribes to the WMP started and stopped
                                          // events in its constructor, so it must exist before
                                          // those events are published.
                                          _wmpUpdateHelper = new WindowsMediaPlayerUpdateHelper(UnityContainer, _eventAggregator);

                                          // Registering this instance lets later resolves of
                                          // IWindowsMediaPlayerUpdateHelper get this same object.
                                          UnityContainer.RegisterInstance<IWindowsMediaPlayerUpdateHelper>(_wmpUpdateHelper);

                                          // Initialize must come before MusicChannelServer is
                                          // built, because that constructor reads ITunesDataSource
                                          // and WmpDataSource once to decide what to subscribe to.
                                          _dataSourceLoader.Initialize();
                                         
                                          // This must happen before the import host below is
                                          // created. The MusicImportManager constructor, and later
                                          // RemoteLibraryBuilder.Initialize, resolve
                                          // DataSourceLoader from the container.
                                          UnityContainer.RegisterInstance(_dataSourceLoader);

                                          _musicChannelServer = new MusicChannelServer(_dataSourceLoader);

                                          var uri = WcfUriBuilder.GenerateUri("Torrora.MusicImportManager");
                                          LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DATASOURCE_LOAD_INFO,
                                                                           "Starting Music Import Manager server ",
                                                                           uri.ToString());
                                          // The host is given a ready-made instance, so it serves
                                          // that single object. On exit, that object is reached
                                          // through SingletonInstance so it can be disposed.
                                          _musicImportService = new ServiceHost(new MusicImportManager(UnityContainer), uri);
                                          _musicImportService.Open();

                                          var remoteLibBuilderUri = WcfUriBuilder.GenerateUri("Torrora.RemoteLibraryBuilder");
                                          LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DATASOURCE_LOAD_INFO,
                                                                           "Starting Remote Library Builder",
                                                                           remoteLibBuilderUri.ToString());
                                          // This host is created from a type, so WCF creates
                                          // RemoteLibraryBuilder objects itself, one per session
                                          // according to that class's attribute. Those objects
                                          // find the loader through the static Resolver set in the
                                          // constructor.
                                          _remoteLibraryBuilderChannel = new ServiceHost(typeof(RemoteLibraryBuilder), remoteLibBuilderUri);
                                          _remoteLibraryBuilderChannel.Open();

                                          // The Wi-Fi music server that the desktop's HttpMediaServer starts and stops.
                                          var mediaServerUri = new Uri(Constants.WifiServerNamedPipeAddress);
                                          LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DATASOURCE_LOAD_INFO,
                                                                           "Starting Media Server",
                                                                           mediaServerUri.ToString());
                                          // Like the import host, this one wraps a single instance
                                          // that is disposed through SingletonInstance on exit.
                                          _mediaServer = new ServiceHost(new MediaServer(UnityContainer), mediaServerUri);
                                          _mediaServer.Open();

                                          // Startup runs only after every host is open.
                                          _dataSourceLoader.Startup();
                                      }).ContinueWith(t => LogManager.FENRETOLogger.WriteExceptionToLog(t.Exception, LogConstants.LOG_ID_GENERAL_ERROR),
                                                      TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Each member is null-checked because the startup task may have failed or not yet reached
        /// it. A throw in any step skips all later steps; the exception is logged and not rethrown.
        /// </summary>
        private void OnApplicationExit(object sender, EventArgs e)
        {
            try
            {
                if (_wmpUpdateHelper != null)
                {
                    _wmpUpdateHelper.Dispose();
                }

                if(_musicChannelServer != null)
                {
                    _musicChannelServer.Dispose();
                }

                // The MediaServer object is disposed first, then its host is closed.
                if (_mediaServer != null)
                {
                    ((IDisposable)_mediaServer.SingletonInstance).Dispose();
                    _mediaServer.Close();
                }

                if (_remoteLibraryBuilderChannel != null)
                {
                    _remoteLibraryBuilderChannel.Close();
                }

                if (_musicImportService != null)
                {
                    ((IDisposable)_musicImportService.SingletonInstance).Dispose();
                    _musicImportService.Close();
                }

                // The scheduler is always created by the constructor, so it is disposed even when
                // no startup step ran.
                _staTaskScheduler.Dispose();
            }
            catch (Exception ex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_GENERAL_ERROR);
            }
        }

        /// <summary>
        /// Setting Cancel is the only response to Exiting, so closing the window never ends the
        /// process. Real shutdown cleanup happens through ApplicationExit.
        /// </summary>
        private void OnExiting(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }
    }
}
