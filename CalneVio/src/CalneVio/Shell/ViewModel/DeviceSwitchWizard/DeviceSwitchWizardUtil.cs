using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// Helpers of the device switch wizard.
    /// </summary>
    internal static class DeviceSwitchWizardUtil
    {
        /// <summary>Takes a snapshot of the device's information.</summary>
        public static DeviceInfo GetDeviceInfo(IDevice device)
        {
            return new DeviceInfo(device);
        }
    }
}
