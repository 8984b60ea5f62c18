using Microsoft.Practices.Unity;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;

namespace CalneVio.DataSync.Organizer.ViewModel
{
	//
	// Auto sync view model (one per device)
	//
	internal class AutoSyncViewModel : ViewModelBase
	{
		private readonly ConfigurationManager _configurationManager;
		/// <summary>
		/// Setting of the device this instance was last refreshed for.
		/// </summary>
		private ConfigurationSetting _autoSyncSetting;
		private MainViewModel _mainViewModel;

		//
		// Construction
		//
		internal AutoSyncViewModel(IUnityContainer unityContainer, MainViewModel mainViewModel)
		{
			_configurationManager = unityContainer.Resolve<ConfigurationManager>();
			_mainViewModel = mainViewModel;
		}
		//
		// Is device supported
		//
        public bool IsDeviceSupported
		{
			get
			{
				return _mainViewModel.IsDeviceSupported;
			}
		}
		//
		// Refresh
		//
		public void Refresh(IDevice currentDevice)
		{
			// Nothing to refresh
			if (null == currentDevice)
				return;

			// Load/create setting
			ConfigurationSection appPathsSection = _configurationManager.LoadOrCreateConfigurationSection(_configurationManager.DeviceConfiguration, currentDevice.PIN.ToString());
			// Setting path is device PIN section, then PIMSync, then AutoSyncEnabled, created with
			// false when absent.
			ConfigurationSection pimSection = _configurationManager.LoadOrCreateConfigurationSection(appPathsSection, "PIMSync");
			_autoSyncSetting = _configurationManager.LoadOrCreateConfigurationSetting<bool>(pimSection, "AutoSyncEnabled", false);
		}
		//
		// Auto sync enabled setting
		//
		public bool AutoSyncEnabled
		{
			get
			{
				// Reads false until Refresh has loaded a setting for a connected device; the
				// stored value falls back to false when it cannot be read.
				return null == _autoSyncSetting ? false : _autoSyncSetting.GetValue<bool>(false);
			}
			set
			{
				// Before any device is refreshed the new value is dropped, but the change is still
				// announced so bindings re-read the getter.
				if (null != _autoSyncSetting)
					_autoSyncSetting.SetValue<bool>(value);

				OnPropertyChanged("AutoSyncEnabled");
			}
		}
	}
}
