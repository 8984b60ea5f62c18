using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Constants describing UI elements and particular Sync runtime types. These are used to have a shared resource for
    /// these names since they are shared between multiple components.
    /// </summary>
    [CoverageExclude]
    public static class GeneralOptionsRegions
    {
        /// <summary>
        /// const values are copied into every assembly that uses them, so after changing one every
        /// component using it must be rebuilt.
        /// </summary>
        public const string AutoMediaSync = "AutoMediaSync";
        public const string AutoBackup = "AutoBackup";
        public const string BackupHelp = "BackupHelp";
        public const string AutoPIMSyncHelp = "AutoPIMSyncHelp";
        public const string AutoPIMSync = "AutoPIMSync";
        public const string SyncDateTime = "SyncDateTime";
        public const string CertSyncFrequency = "CertSyncFrequency";
        public const string CertSyncRandomNG = "CertSyncRandomNG";
    }
}
