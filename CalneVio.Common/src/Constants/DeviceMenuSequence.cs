using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// This holds the Sequence of the context menu items shown in the Devices Tree we use this structure
    /// to maintain the consistency of synchronization grouping and the Menu Items
    /// </summary>
    [CoverageExclude]
    public static class DeviceMenuSequence
    {
        #region Common ToolStripMenuItems' Sequence

        /// <summary>
        /// Sync ALL items item sequence
        /// </summary>
        public const int SyncAll = 10;

        /// <summary>
        /// Sync by type ToolStripMenuItem sequence
        /// </summary>
        public const int SyncByType = 20;

        /// <summary>
        /// Backup ToolStripMenuItem sequence
        /// </summary>
        public const int BackupSeparator = 30;

        /// <summary>
        /// Backup Now ToolStripMenuItem sequence
        /// </summary>
        public const int BackupNow = 31;

        /// <summary>
        /// Backup Options ToolStripMenuItem sequence
        /// </summary>
        public const int BackupOptions = 32;

        /// <summary>
        /// Restore ToolStripMenuItem sequence
        /// </summary>
        public const int RestoreFromBackup = 33;

        /// <summary>
        /// Clear Content ToolStripMenuItem sequence
        /// </summary>
        public const int ClearContent = 34;

        /// <summary>
        /// Device Options ToolStripMenuItem sequence
        /// </summary>
        public const int DeviceOptionsSeparator = 80;

        /// <summary>
        /// Device Options ToolStripMenuItem sequence
        /// </summary>
        public const int DeviceOptions = 81;

        /// <summary>
        /// Device Properties ToolStripMenuItem sequence
        /// </summary>
        public const int DeviceProperties = 82;

        /// <summary>
        /// Update software separator sequence
        /// </summary>
        public const int UpdateSoftwareSeparator = 83;

        /// <summary>
        /// Update software ToolStripMenuItem sequence
        /// </summary>
        public const int UpdateSoftware = 84;

        /// <summary>
        /// Device switch wizard separator sequence
        /// </summary>
        public const int DeviceSwitchWizardSeparator = 85;

        /// <summary>
        /// Device switch wizard ToolStripMenuItem sequence
        /// </summary>
        public const int DeviceSwitchWizard = 86;

        /// <summary>
        /// Forget Device ToolStripMenuItem sequence
        /// </summary>
        public const int ForgetDevice = 87;

        /// <summary>
        /// Known device Separator Sequence
        /// </summary>
        public const int KnownDeviceSeparator = 120;

        /// <summary>
        /// Show All Known Devices Sequence
        /// </summary>
        public const int KnownDevices = 121;

        /// <summary>
        /// Exit Seperator's menu item sequence
        /// </summary>
        public const int DeviceExitSeparator = 300;

        /// <summary>
        /// Exit ToolStripMenuItem sequence
        /// </summary>
        public const int DeviceExit = 301;

        #endregion
    }
}
