namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Settings specific for a the pim sync section of a device in the configuration file.
    /// </summary>
    public static class DevicePIMSyncSection
    {
        /// <summary>
        /// Keys within the section named by DeviceConfigurationSection.PIMSyncSection.
        /// </summary>
        public const string AutoSyncEnabledSetting = "AutoSyncEnabled";
        public const string HasSyncableSection = "HasSyncableSection";

    }
}
