/*
 * Bindable wireless-server state: it creates its controller, exposes a shared enable command and
 * holds status flags and fallback values. WirelessSyncStatus reports ServerNotAvailable until
 * IsServiceReady is true, so IsServiceReady also raises a change for WirelessSyncStatus.
 * Initialize passes the music service on to the controller.
 */
using System.Windows.Input;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Commands;
using CalneVio.Media.Controllers;
using Torrora.Media.MobileMediaSync;
using Torrora.Media.Sync;

namespace CalneVio.Media.ViewModel
{
	internal class WirelessServerViewModel : ViewModelBase
	{
		private bool _isServiceReady;
		private WifiServerStatus _wifiSyncStatus;
		private bool _wifiSyncSupported;
		private bool _fallbackStatusIsServerOn;
		private WifiServerStatus _fallbackStatusAfterFinished;

		public WirelessServerViewModel()
		{
			// Stores the enum's default value, which the getter hides until the service is ready.
			WirelessSyncStatus = default(WifiServerStatus);
			Controller = new WirelessServerController(this);
			EnableWifiServerCommand = MobileMediaSyncCommands.EnableWirelessSyncCommand;
		}

		protected WirelessServerController Controller
		{
			get; set;
		}

		public ICommand EnableWifiServerCommand { get; set; }

		public WifiServerStatus FallbackStatusAfterFinished
		{
			get
			{
				return _fallbackStatusAfterFinished;
			}
			set
			{
				_fallbackStatusAfterFinished = value;
				OnPropertyChanged("FallbackStatusAfterFinished");
			}
		}

		public bool FallbackStatusIsServerOn
		{
			get
			{
				return _fallbackStatusIsServerOn;
			}
			set
			{
				_fallbackStatusIsServerOn = value;
				OnPropertyChanged("FallbackStatusIsServerOn");
			}
		}

		public WifiServerStatus WirelessSyncStatus
		{
			get
			{
				// The stored status is kept, not cleared, while the service is not ready and shows
				// again once it is.
				if (!IsServiceReady)
				{
					return WifiServerStatus.ServerNotAvailable;
				}
				return _wifiSyncStatus;
			}
			set
			{
				_wifiSyncStatus = value;
				OnPropertyChanged("WirelessSyncStatus");
			}
		}

		public bool IsWirelessSyncSupported
		{
			get
			{
				return _wifiSyncSupported;
			}
			set
			{
				_wifiSyncSupported = value;
				OnPropertyChanged("IsWirelessSyncSupported");
			}
		}

		public bool IsServiceReady
		{
			get
			{
				return _isServiceReady;
			}
			set
			{
				_isServiceReady = value;
				OnPropertyChanged("IsServiceReady");
				// Bindings on WirelessSyncStatus depend on this flag, so they are told to read it
				// again.
				OnPropertyChanged("WirelessSyncStatus");
			}
		}

		public void Initialize(IMusicService musicService)
		{
			Controller.Initialize(musicService);
		}
	}
}
