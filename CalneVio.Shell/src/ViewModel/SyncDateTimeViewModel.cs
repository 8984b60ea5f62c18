/*
 * Exposes the device's setting for syncing its time with the desktop, and whether the device
 * supports that. The setting is kept in a configuration section named after the device PIN.
 */
using CalneVio;
using CalneVio.Common;
using CalneVio.Services.Device;
using CalneVio.Services.Configuration;

namespace CalneVio.Shell.ViewModel
{
    public class SyncDateTimeViewModel
    {
        private ConfigurationSetting _syncDeviceTimeWithDesktop;
        private IDevice _device;

        public SyncDateTimeViewModel(IDevice device)
        {
            var configurationManager = DesktopApplication.Resolver.Resolve<ConfigurationManager>();
            var section = configurationManager.LoadOrCreateConfigurationSection(configurationManager.DeviceConfiguration, device.PIN.ToString());
            // The setting is created with the default true if it does not exist yet.
            _syncDeviceTimeWithDesktop = configurationManager.LoadOrCreateConfigurationSetting<bool>(section, "SyncDeviceTimeWithDesktop", true);
            _device = device;
        }

        public bool SyncDeviceTimeWithDesktop
        {
            // True is passed as the fallback value, and the setter writes straight to the stored
            // setting.
            get { return _syncDeviceTimeWithDesktop.GetValue(true); }
            set { _syncDeviceTimeWithDesktop.SetValue(value); }
        }

        public bool SyncDeviceTimeSupported { get { return _device.Capabilities.ServiceConfigurationSupported; } }
    }
}
