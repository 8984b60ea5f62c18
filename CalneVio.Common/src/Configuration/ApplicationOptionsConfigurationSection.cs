namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Settings specific for the Options page of the application.
    /// </summary>
    public static class ApplicationOptionsConfigurationSection
    {
        #region Constants
        /// <summary>
        /// Same string as DeviceConfigurationSection.BackupRestoreSection, but a separate constant;
        /// changing one leaves the other as it is.
        /// </summary>
        public const string BackupRestoreSection = "BackupRestore";
        public const string FirstRun = "FirstRun";
        public const string ShowBluetoothConnectionPrompt = "ShowBluetoothConnectionPrompt";

        /// <summary>
        /// Enable Bluetooth if it is supported by all connected devices.
        /// </summary>
        public const string EnableBluetoothIfSupported = "EnableBluetoothIfSupported";
        public const string DisableSyncAllHelpDialog = "DisableSyncAllHelpDialog";
        public const string EnableCertSync = "EnableCertSync";
        public const string MinimizeToTray = "MinimizeToTray";

        #endregion
    }
}
