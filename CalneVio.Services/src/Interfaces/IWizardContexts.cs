namespace CalneVio.Services.Interfaces
{
    /// <summary>
    /// The context of the new-device wizard (WizardWindow.Context), read and set by its pages in the Shell, CalneVio.BackupRestore and CalneVio.Services.BesIntegration.
    /// </summary>
    public interface INewDeviceWizardContext
    {
        /// <summary>The device the wizard runs for (an IDevice).</summary>
        object NewDevice { get; }

        IDesktopDeviceManagement DesktopDeviceManagement { get; }

        /// <summary>False while the wizard is closed when its device disconnects.</summary>
        bool AllowDeviceDisconnected { get; set; }

        /// <summary>The IT policy allows copying settings from an old device.</summary>
        bool AllowDeviceSwitch { get; }

        /// <summary>Preconfigured mail system, -1 for none (BesIntegrationPreConfigConstants).</summary>
        int BESIntegrationPreConfig { get; }

        bool SettingsTransferredFromAnotherDevice { get; set; }

        bool DeviceOptionsIsNotFinalPage { get; set; }
    }

    /// <summary>
    /// The context of the device-switch wizard (WizardWindow.Context), read and set by its pages in the Shell, CalneVio.BackupRestore and
    /// CalneVio.Media.
    /// </summary>
    public interface IDeviceSwitchWizardContext
    {
        /// <summary>The device the old device's data went to (an IDevice); set by the restore page.</summary>
        object NewDevice { get; set; }

        IDesktopDeviceManagement DesktopDeviceManagement { get; }

        /// <summary>True while a disconnect of the current device cancels the wizard.</summary>
        bool AutoCancelEnabled { get; set; }

        bool DeviceOptionsIsFinalPage { get; set; }
    }
}
