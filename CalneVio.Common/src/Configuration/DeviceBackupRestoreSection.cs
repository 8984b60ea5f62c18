namespace CalneVio.Common.Configuration
{
    /// <summary>
    /// Settings specific for a the backup section of a device in the configuration file.
    /// </summary>
    public static class DeviceBackupRestoreSection
    {

        /// <summary>
        /// Key strings; a changed value no longer matches settings saved under the old one.
        /// </summary>
        public const string BackupEnabledSetting = "BackupEnabled";
        public const string BackupFrequencySetting = "BackupFrequency";
        public const string IsAutoBackupITEnabled = "IsAutoBackupITEnabled";

    }
}
