/*
 * Keeps WirelessServerViewModel's wireless sync status in step with the mobile sync server.
 * Initialize must follow construction. It stores the service and creates a
 * WifiServerWaitingStateHelper whose waiting and normal events re-read the server status and set
 * IsServiceReady to false or true. It also resolves the mobile sync server and subscribes to
 * WifiServerStatusChanged. Every update runs through InvokeHandler. UpdateWifiStatus recomputes
 * whether wireless sync is supported and which status to fall back to once a USB transfer
 * finishes.
 */
using Microsoft.Practices.Composite.Events;
using Torrora.Application.Utilities;
using CalneVio.Common;
using CalneVio.Media.ViewModel;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.MobileMediaSync;
using Torrora.Media.Sync;
using Torrora.Media.Sync.MobileMediaSync;
using System;
using ViewModelBase=CalneVio.Common.ViewModel.ViewModelBase;

namespace CalneVio.Media.Controllers
{
    internal class WirelessServerController : ControllerBase
    {
        #region Private Fields

        private WifiServerWaitingStateHelper _taskWaitingStateHelper;
        private IMobileMediaSyncServer _mobileSyncServer;

        #endregion

        #region Constructors

        public WirelessServerController(WirelessServerViewModel serverViewModel) : base(serverViewModel)
        {
            ViewModel = serverViewModel;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Dispose relies on this having run, because UnsubscribeFromEvents uses the helper created
        /// here.
        /// </summary>
        public void Initialize(IMusicService musicService)
        {
            Service = musicService;

            _taskWaitingStateHelper = new WifiServerWaitingStateHelper(Service);
            _taskWaitingStateHelper.EnableNormalState += EnableViewNormalState;
            _taskWaitingStateHelper.EnableWaitingState += EnableViewWaitingState;

            _mobileSyncServer = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();
            MediaSyncApplication.Events.GetEvent<WifiServerStatusChanged>().Subscribe(OnWiFiStatusChanged);
        }

        #endregion

        #region Private Properties
        private WirelessServerViewModel ViewModel { get; set; }

        #endregion

        #region Event handlers
        private void OnWiFiStatusChanged(WifiServerStatus wifiServerStatus)
        {
            InvokeHandler(() => UpdateWifiStatus(wifiServerStatus));
        }
        
        /// <summary>
        /// A null isServiceReady, as passed by status-change events, leaves IsServiceReady
        /// unchanged.
        /// </summary>
        private void UpdateWifiStatus(WifiServerStatus wifiServerStatus, bool? isServiceReady = null)
        {
            if (isServiceReady != null)
            {
                ViewModel.IsServiceReady = (bool)isServiceReady;
            }

            // Wireless sync is supported only when media sync is enabled in the registry and at
            // least one device is enabled. The device check runs only if the first check passes.
            ViewModel.IsWirelessSyncSupported = RegistryManagerMediaSync.GetMediaSyncEnabled()
                                                && _mobileSyncServer.DeviceConfiguration.AreAnyDevicesEnabled();

            var currentServerStatus = ViewModel.WirelessSyncStatus;

            /*UsbEnd status is actually not a state of current controller, but of wifineservercontroller. USB sync has ended but the WifiNetworkServer needs to return 
             * to it's previous state or the one expected after the on-going transger is finished.*/
            if (currentServerStatus == WifiServerStatus.UsbEnd && (wifiServerStatus == WifiServerStatus.ServerOn || wifiServerStatus == WifiServerStatus.WifiEnding))
            {
                // The status and the fallback values are both left unchanged in this case.
                return;
            }

            ViewModel.WirelessSyncStatus = wifiServerStatus;

            // The fallback is the incoming status unless that status is a USB-finished one. In
            // that case NextStatusAfterUsbFinished picks the status to return to.
            var fallbackServerStatus = wifiServerStatus;

            if (wifiServerStatus.IsUsbFinished())
            {
                fallbackServerStatus = wifiServerStatus.NextStatusAfterUsbFinished();
            }
            ViewModel.FallbackStatusAfterFinished = fallbackServerStatus;
            // When the fallback is ServerOn, this flag lets bindings check it without comparing
            // statuses.
            ViewModel.FallbackStatusIsServerOn = fallbackServerStatus == WifiServerStatus.ServerOn;
        }

        private void EnableViewWaitingState(object sender, EventArgs e)
        {
            // The waiting state marks the service as not ready while still showing the server's
            // current status.
            InvokeHandler(() => UpdateWifiStatus(GetCurrentStatus(), false));
        }

        //when there's no tasks, show the normal state
        private void EnableViewNormalState(object sender, EventArgs e)
        {
            InvokeHandler(() => UpdateWifiStatus(GetCurrentStatus(), true));
        }

        #endregion


        private WifiServerStatus GetCurrentStatus()
        {
            // The status is read live from the mobile sync server on each call.
            return _mobileSyncServer.Status;
        }
        protected ISyncService Service { get; set; }

        #region Protected Methods

        /// <summary>
        /// Event handlers are detached only when isDisposing is true. The base class then finishes
        /// disposal.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }
            base.Dispose(isDisposing);
        }

        #endregion

        /// <summary>
        /// This detaches from the helper's events and the status event but does not dispose the
        /// helper.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            _taskWaitingStateHelper.EnableNormalState -= EnableViewNormalState;
            _taskWaitingStateHelper.EnableWaitingState -= EnableViewWaitingState;
            MediaSyncApplication.Events.GetEvent<WifiServerStatusChanged>().Unsubscribe(OnWiFiStatusChanged);
        }
    }
}
