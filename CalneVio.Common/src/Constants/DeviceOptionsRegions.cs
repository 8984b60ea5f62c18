/*
 * Region name constants for the device options screen, such as backup and restore, software
 * update, sync and the memory bar. Each value is identical to its field name, so code that matches
 * regions by string can use either one. The class holds no logic and is excluded from coverage.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExcludeAttribute]
    public static class DeviceOptionsRegions
    {
        public const string BackupRestoreRegion = "BackupRestoreRegion";
        public const string SoftwareUpdateRegion = "SoftwareUpdateRegion";
        public const string PimSyncActionRegion = "PimSyncActionRegion";
        public const string LastBackupRegion = "LastBackupRegion";
        public const string SoftwareVersionRegion = "SoftwareVersionRegion";
        public const string SoftwareUpdateWizardRegion = "SoftwareUpdateWizardRegion";
        /// <summary>
        /// Forced restore has two separate region names, one here and a desktop variant on the next
        /// line.
        /// </summary>
        public const string ForcedRestoreRegion = "ForcedRestoreRegion";
        public const string DesktopForcedRestoreRegion = "DesktopForcedRestoreRegion";
        public const string SynchronizationRegion = "SynchronizationRegion";
        public const string LastSyncRegion = "LastSyncRegion";
        public const string BackupOptionsRegion = "BackupOptionsRegion";
        public const string ContextBackupOptionsRegion = "ContextBackupOptionsRegion";
        public const string MemoryBarRegion = "MemoryBarRegion";
    }
}
