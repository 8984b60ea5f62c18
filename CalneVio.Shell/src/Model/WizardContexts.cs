using CalneVio.Services.Interfaces;

namespace CalneVio.Shell.Model
{
    /// <summary>
    /// The new-device wizard's context, built by MyGallaViaViewModel for the device that runs the wizard.
    /// </summary>
    public class NewDeviceWizardContext : INewDeviceWizardContext
    {
        public NewDeviceWizardContext(object newDevice, IDesktopDeviceManagement desktopDeviceManagement, bool allowDeviceSwitch, int besIntegrationPreConfig)
        {
            NewDevice = newDevice;
            DesktopDeviceManagement = desktopDeviceManagement;
            AllowDeviceSwitch = allowDeviceSwitch;
            BESIntegrationPreConfig = besIntegrationPreConfig;
            // Options is the last page unless a page that transfers settings says otherwise.
            DeviceOptionsIsNotFinalPage = false;
        }

        public object NewDevice { get; private set; }

        public IDesktopDeviceManagement DesktopDeviceManagement { get; private set; }

        public bool AllowDeviceDisconnected { get; set; }

        public bool AllowDeviceSwitch { get; private set; }

        public int BESIntegrationPreConfig { get; private set; }

        public bool SettingsTransferredFromAnotherDevice { get; set; }

        public bool DeviceOptionsIsNotFinalPage { get; set; }

        /// <summary>The update page's choice: the loader updates the device's software when the wizard has ended.</summary>
        public bool UpdateDeviceSoftware { get; set; }
    }

    /// <summary>
    /// The device-switch wizard's context; its restore page records the device the data went to.
    /// </summary>
    public class DeviceSwitchWizardContext : IDeviceSwitchWizardContext
    {
        public DeviceSwitchWizardContext(IDesktopDeviceManagement desktopDeviceManagement)
        {
            DesktopDeviceManagement = desktopDeviceManagement;
            AutoCancelEnabled = true;
        }

        public object NewDevice { get; set; }

        public IDesktopDeviceManagement DesktopDeviceManagement { get; private set; }

        public bool AutoCancelEnabled { get; set; }

        public bool DeviceOptionsIsFinalPage { get; set; }
    }
}
