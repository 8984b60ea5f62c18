namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Settings specific for a the newdevice wizard section of a device in the configuration file.
    /// </summary>
    public static class NewDeviceWizardSection
    {
        /// <summary>
        /// Keys within the section named by DeviceConfigurationSection.NewDeviceWizard.
        /// </summary>
        public const string HasRunNewDeviceWizard = "HasRunNewDeviceWizard";
        public const string HasDisplayedUsbRequired = "HasDisplayedUsbRequired";
    }
}
