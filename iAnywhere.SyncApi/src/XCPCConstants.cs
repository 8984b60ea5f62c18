/*
 * Shared constants for the sync API: the name of the cancel event, dialog IDs used by the display
 * code, conflict-resolution and sync-mode codes, icon indices, registry key and value names, and
 * the names of translator files.
 */
namespace iAnywhere.SyncApi
{
    /// <summary>
    /// With no access modifier the class is internal, so its public constants can be reached only
    /// from inside this assembly.
    /// </summary>
    class XCPCConstants
    {

        // Cancel event name
        internal const string CNST_CANCEL_EVENT_NAME = "XCPC STATUSDLG CANCELLED";

        // Consts used in DisplayManager.
		internal const int	ConflictID      = 300;
		internal const int	PreviewID       = 301;
		internal const int	DeleteConfirmID = 302;
		internal const int IDD_UI_FullSyncDelConfirm = 195;
		
		/// <summary>
		/// The three conflict-resolution modes use the values 1 to 3, so zero matches none of them.
		/// </summary>
		public const int CNST_ConflictResolutionAuto = 1;
        public const int CNST_ConflictResolutionIgnore = 2;
        public const int CNST_ConflictResolutionManual = 3;

		public const int CNST_ContactsIconIndex = 2;
        public const int CNST_EmailIconIndex = 0;
		/// <summary>
		/// The escaped backslash becomes one separator, which makes this a relative key path below
		/// a registry root.
		/// </summary>
		public const string CNST_ESI_PATH = "SOFTWARE\\Extended Systems";

        // Engine calls "modify state" to cancel the current operation.
        internal const  int CNST_EVENT_MODIFY_STATE = 2;
        // CNST_EVENT_SYNCHRONIZE is defined (everywhere) as 0x100000.
        internal const  int CNST_EVENT_SYNCHRONIZE  = 0x100000;
		
		/// <summary>
		/// The leading and trailing backslashes let this sit between a base directory and a file
		/// name without adding more separators.
		/// </summary>
		public const string CNST_FILE_GENERAL_OEM_EXT = "\\XCPCSync.OEM\\";
		public const int CONST_DataStoreChangedFullSyncRequired = 19458;

        public const string CNST_MapConstFileName = "Mapconst.txt"; // Translator constants file
        public const string CNST_MapRulesFileName = "MapRules.txt"; // Translator transformation rules file
        internal const string CNST_TransConfigFileName = "TransConfig.xml"; // Configuration file containing Filter, Schedule, and Preferences.
        public const int CNST_NotesIconIndex = 4;

        public const string CNST_REG_DISPLAYNAME = "DisplayName";
        public const string CNST_REG_HELPFILE = "HelpFile";
        public const string CNST_REG_PATH = "Path";
        public const string CNST_REG_TRANS_PHOTO = "PLEnabled";
		internal const string CNST_REG_USER_DATA_PATH = "UserDataPath";
        internal const string CNST_REG_USER_DATA_PATH_MOD = "UserDataPath_Mod";
        internal const string CNST_RegKeyUIValueNameMot_SyncML0074 = "Mot_SyncML0074";
		
        /// <summary>
        /// Each sync mode has its own code, and NONE is 0, so a zeroed mode field means no
        /// operation.
        /// </summary>
        public const int CNST_SYNC_MODE_EXPORT = 3;
        public const int CNST_SYNC_MODE_IMPORT = 2;
        public const int CNST_SYNC_MODE_NONE = 0;
        public const int CNST_SYNC_MODE_SYNC = 1;
        public const int CNST_TasksIconIndex = 3;

        public const string SelectSource = "DataSources";
        public const string Settings = "Settings";
    }
}
