using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Contains all constants related to first run wizard
    /// </summary>
    [CoverageExclude]
    public static class FirstRunWizardDeviceOptionRegion
    {
        /// <summary>
        /// Device Options
        /// </summary>
        public const string DeviceOptions = "FirstRunWizardDeviceOptionRegion.DeviceOptions";

        /// <summary>
        /// Media Storage Options
        /// </summary>
        public const string MediaStorageOptions = "FirstRunWizardDeviceOptionRegion.MediaStorageSettings";

        /// <summary>
        /// Backup and Restore Options
        /// </summary>
        public const string BackupRestoreOptions = "FirstRunWizardDeviceOptionRegion.BackupRestoreOptions";

        /// <summary>
        /// IntelliSync Options
        /// </summary>
        public const string IntelliSyncOptions = "FirstRunWizardDeviceOptionRegion.IntelliSyncOptions";

        /// <summary>
        /// Organizer Options
        /// </summary>
        public const string OrganizerOptions = "FirstRunWizardDeviceOptionRegion.OrganizerOptions";

        /// <summary>
        /// Data sync options help
        /// </summary>
        public const string DataSyncOptionsHelp = "FirstRunWizardDeviceOptionRegion.DataSyncOptionsHelp";

        /// <summary>
        /// Sync date and time
        /// </summary>
        public const string SyncDateTime = "FirstRunWizardDeviceOptionRegion.SyncDateTime";
    }
}
