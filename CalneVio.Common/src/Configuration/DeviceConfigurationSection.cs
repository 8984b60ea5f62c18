/*
 * Holds the string keys that name a device's entries in the configuration file, listing individual
 * setting names first and then the names of nested sections.
 */
namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Contains the sections based on a device in the configuration file.
    /// </summary>
    public static class DeviceConfigurationSection
    {
        public const string NewDeviceWizard = "NewDeviceWizard";
        public const string DeviceNameSetting = "DeviceName";
        public const string SyncAllDeviceDataAndSettingsSetting = "SyncAllDeviceDataAndSettings";
        public const string SyncDeviceTimeWithDesktop = "SyncDeviceTimeWithDesktop";
        
        /// <summary>
        /// These are section names rather than setting names; BackupRestore has the same value as
        /// ApplicationOptionsConfigurationSection.BackupRestoreSection.
        /// </summary>
        public const string BackupRestoreSection = "BackupRestore";
        public const string PIMSyncSection = "PIMSync";
        public const string MediaSection = "Media";
        public const string IPModemSection = "IPModem";
        public const string MessageSection = "Message";

        public const string CertSyncSection = "CertSync";
        public const string DocumentsSection = "Documents";
    }
}
