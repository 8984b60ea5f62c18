using System.Linq;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Utilities;
using CalneVio.Common.Configuration;
using CalneVio.Common.Events;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Device;

namespace Torrora.Media.Sync.MobileMediaSync
{
    /// <summary>
    /// Manages the wireless media sync setting of devices, migrating existing media sync
    /// configuration files to the registry once.
    /// </summary>
    public class MobileMediaSyncDeviceConfigurationManager : IMobileMediaSyncDeviceConfigurationManager
    {
        private readonly IDeviceManager _deviceManager;
        private readonly IDeviceService _deviceService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUnityContainer _unityContainer;

        #region Constructors

        public MobileMediaSyncDeviceConfigurationManager(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
            _deviceManager = _unityContainer.Resolve<IDeviceManager>();
            _deviceService = _unityContainer.Resolve<IDeviceService>();
            _eventAggregator = _unityContainer.Resolve<IEventAggregator>();
            _unityContainer.Resolve<IBBMusicSyncAPI>();
            // Migration runs during construction, so the registry is populated before any
            // enabled-state query is answered.
            MigrateDataToRegistry();
        }

        #endregion

        #region Methods

        private void MigrateDataToRegistry()
        {
            bool isMigrated = SimpleConfiguration
                .GetSetting(_unityContainer, MediaConfiguration.MediaSection, ConfigurationLevel.Global,
                            MediaConfiguration.MigratedWmsSettingsToRegistry, false);
            // Devices are migrated only once; the global flag prevents a later run from
            // overwriting registry values.
            if (!isMigrated)
            {
                var sipsIpcConfigurationDataMigrator = new MobileMediaSyncConfigurationMigrator(_unityContainer, this);
                foreach (IDevice device in _deviceManager.KnownDevices)
                    if (sipsIpcConfigurationDataMigrator.IsDeviceEnabledInConfigFile(device))
                        sipsIpcConfigurationDataMigrator.MigrateToRegistry(device);
            }
            // The flag is committed even when no device qualified, so migration never runs again
            // after the first construction.
            SimpleConfiguration.CommitSetting(_unityContainer, MediaConfiguration.MediaSection, ConfigurationLevel.Global,
                                              MediaConfiguration.MigratedWmsSettingsToRegistry, true);
        }

        /// <summary>
        /// The number of total number of devices that have enabled their wifi music sync option
        /// </summary>
        public int GetNumberOfEnabledDevices()
        {
            return _deviceManager.KnownDevices.Count(IsDeviceEnabled);
        }

        public bool AreAnyDevicesEnabled()
        {
            return _deviceManager.KnownDevices.Any(IsDeviceEnabled);
        }

        public bool IsDeviceEnabled(IGallaViaInfo device)
        {
            if (device == null)
                return false;

            // A device counts as enabled only if its apps version is supported and its registry
            // flag is set.
            return IsDeviceSupported(device) && IsDeviceEnabled(device.Pin.ToString("X8"));
        }

        public bool IsDeviceSupported(IGallaViaInfo device)
        {
            if (device == null)
                return false;

            return IsSupportedDeviceOsVersion(device.JavaAppsVersion);
        }

        /// <summary>
        /// Returns whether the currently selected device has been configured to allow Wireless music syncing.
        /// Assumes that the MBBS MIDlet has already been verified by the Device SIPS Common Library to be installed.
        /// </summary>
        public bool IsCurrentDeviceEnabled()
        {
            return IsDeviceEnabled(_deviceService.CurrentDevice);
        }

        /// <summary>
        /// Assumes we've already checked the MBBS MIDlet has been installed [with the common lib] prior to checking if it's a supported [OSVersion] device.
        /// </summary>
        public bool IsCurrentDeviceSupported()
        {
            return IsDeviceSupported(_deviceService.CurrentDevice);
        }

        /// <summary>
        /// Enables Wifi music sync for the currently selected device, if the device DESKTOP/registry supports it.
        /// </summary>
        public void EnableCurrentDevice()
        {
            IGallaViaInfo device = _deviceService.CurrentDevice;
            if (device == null)
                return;
            // The setting is written and the toggle event published only when the device is
            // supported and not already enabled.
            if (!IsDeviceEnabled(device))
                if (IsDeviceSupported(device))
                    SaveMobileSyncDeviceSetting(device.Pin.ToString("X8"), true, true);
        }

        /// <summary>
        /// Disables wireless sync for the currently selected device.
        /// </summary>
        public void DisableCurrentDevice()
        {
            IGallaViaInfo device = _deviceService.CurrentDevice;
            if (device == null)
                return;
            // Disabling skips the support check and always publishes the toggle event.
            SaveMobileSyncDeviceSetting(device.Pin.ToString("X8"), false, true);
        }

        public void SaveMobileSyncDeviceSetting(string pinKey, bool value, bool publish)
        {
            RegistryManagerMediaSync.SetWmsEnabledSetting(pinKey, value);

            // The migrator passes publish as false so that bulk migration does not raise
            // current-device toggle events.
            if (publish)
                _eventAggregator.GetEvent<RemoteSyncToggledForCurrentDevice>().Publish(VoidType.Instance);
        }

        private static bool IsDeviceEnabled(string pinKey)
        {
            return RegistryManagerMediaSync.IsDeviceEnabledForWms(pinKey);
        }

        private static bool IsDeviceEnabled(IDevice device)
        {
            string pinKey = device.PIN.ToString("X8");
            return IsDeviceEnabled(pinKey);
        }

        private static bool IsSupportedDeviceOsVersion(VersionInfo version)
        {
            // Versions from 6.0 upward are accepted, along with the exact version 0.9; every other
            // version below 6.0 is rejected.
            return version >= new VersionInfo("6.0") || version == new VersionInfo("0.9");
        }
    
        #endregion
    }
}
