using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// A snapshot of a device's identity and software, taken when the device switch wizard preps the new device
    /// (DestinationDevicePreflightPrepViewModel.NewDeviceInfo), so later wizard steps that change the device do not
    /// change it.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(IDevice device)
        {
            PIN = device.PIN;
            FriendlyName = device.FriendlyName;
            ModelName = device.ModelName;
            BundleVersion = device.BundleVersion;
            PlatformVersion = device.PlatformVersion;
        }

        public uint PIN { get; private set; }

        public string FriendlyName { get; private set; }

        public string ModelName { get; private set; }

        public string BundleVersion { get; private set; }

        public string PlatformVersion { get; private set; }
    }
}
