using Torrora.Common.Utilities.Attributes;
namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Priority for help menu items
    /// </summary>
    [CoverageExclude]
    public static class HelpMenuPriorities
    {
        #region Init

        /// <summary>
        /// DesktopSoftwareHelp
        /// </summary>
        public const int DesktopSoftwareHelp = 0;

        /// <summary>
        /// Divider1
        /// </summary>
        public const int Divider1 = 1;

        /// <summary>
        /// SupportResources
        /// </summary>
        public const int SupportResources = 2;

        /// <summary>
        /// SupportTools
        /// </summary>
        public const int SupportTools = 3;

        /// <summary>
        /// CheckForUpdates
        /// </summary>
        public const int CheckForUpdates = 4;

        /// <summary>
        /// Divider2
        /// </summary>
        public const int Divider2 = 5;

        /// <summary>
        /// BackupHelp
        /// </summary>
        public const int BackupHelp = 6;

        /// <summary>
        /// UpdateOSHelp
        /// </summary>
        public const int UpdateOSHelp = 7;

        /// <summary>
        /// UpdateAppsHelp
        /// </summary>
        public const int UpdateAppsHelp = 8;

        /// <summary>
        /// SyncOrganizerHelp
        /// </summary>
        public const int SyncOrganizerHelp = 9;

        /// <summary>
        /// SyncMediaHelp
        /// </summary>
        public const int SyncMediaHelp = 10;

        /// <summary>
        /// EncryptedFilesHelp
        /// </summary>
        public const int EncryptedFilesHelp = 11;

        /// <summary>
        /// WifiMusicHelp
        /// </summary>
        public const int WifiMusicHelp = 12;

        /// <summary>
        /// Divider3
        /// </summary>
        public const int Divider3 = 13;

        /// <summary>
        /// AboutHelp
        /// </summary>
        public const int AboutHelp = 14;
        #endregion
    }
}
