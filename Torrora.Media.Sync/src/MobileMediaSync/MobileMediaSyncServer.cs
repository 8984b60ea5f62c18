using Microsoft.Practices.Unity;
using Torrora.Application.Utilities;
using Torrora.Common.Utilities;
using Torrora.Media.MobileMediaSync;
using Torrora.Media.Source;
using Torrora.Media.Sync.Listener;

namespace Torrora.Media.Sync.MobileMediaSync
{
    /// <summary>
    /// The Wi-Fi music sync server of the program: the per-device Wi-Fi settings (DeviceConfiguration, built at
    /// Startup, which also moves the old settings into the registry), the device synchronizer, and the HTTP media
    /// server that the helper process serves the phones with. Initialize gives it the music data source;
    /// StartMobileSyncServer and StopMobileSyncServer switch the server on and off. The Wi-Fi settings of devices
    /// that are not connected are kept in the registry (MobileMediaSyncDisconnectedRegistryManager).
    /// </summary>
    public class MobileMediaSyncServer : DisposableBase, IMobileMediaSyncServer
    {
        private readonly IUnityContainer _container;
        private HttpMediaServer _httpMediaServer;

        public MobileMediaSyncServer(IUnityContainer container)
        {
            _container = container;
        }

        public bool IsServerSupported
        {
            get { return RegistryManagerMediaSync.GetWifiSyncSupported(); }
        }

        public WifiServerStatus Status
        {
            get
            {
                if (!IsServerSupported)
                {
                    return WifiServerStatus.NotSupported;
                }
                return _httpMediaServer != null ? _httpMediaServer.WifiServerStatus : WifiServerStatus.Disabled;
            }
        }

        public IMobileMediaSyncDeviceConfigurationManager DeviceConfiguration { get; private set; }

        public IMobileMediaSyncDeviceSynchronizer DeviceSynchronizer { get; private set; }

        public void Startup()
        {
            DeviceConfiguration = new MobileMediaSyncDeviceConfigurationManager(_container);
            DeviceSynchronizer = new MobileMediaSyncDeviceSynchronizer(_container, DeviceConfiguration);
        }

        public void Initialize(DataSource source, MobileChangeHandler changeHandler)
        {
            if (_httpMediaServer == null)
            {
                _httpMediaServer = new HttpMediaServer(source, new HttpListenerFactory(), _container.Resolve<IEventAggregator>(),
                    _container, new MobileMediaSyncDisconnectedRegistryManager());
            }
            else
            {
                _httpMediaServer.DataSource = source;
            }
        }

        public void StartMobileSyncServer(DataSource dataSource)
        {
            Initialize(dataSource, null);
            _httpMediaServer.Enable(dataSource);
        }

        public void StopMobileSyncServer()
        {
            if (_httpMediaServer != null)
            {
                _httpMediaServer.Disable();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _httpMediaServer != null)
            {
                _httpMediaServer.Dispose();
                _httpMediaServer = null;
            }
            base.Dispose(disposing);
        }
    }
}
