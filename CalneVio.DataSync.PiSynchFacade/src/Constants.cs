using System;
using System.Globalization;
using System.IO;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// Names and folders of the sync SDK the facade runs: its OEM id, where its data lives below the
    /// organizer data folder, and the language it starts with.
    /// </summary>
    public static class Constants
    {
        /// <summary>OEM id of the release sync SDK (the organizer keeps its data in "XCPCSync.OEM\SyncSDK.209.603").</summary>
        public const string SyncSdkOemId = "SyncSDK.209.603";

        /// <summary>Below the organizer data folder: the sync SDK's user data.</summary>
        public static readonly string SyncSdkConfigSubFolderPath = Path.Combine("XCPCSync.OEM", SyncSdkOemId);

        /// <summary>Below the organizer data folder: the per-device sync configuration folders.</summary>
        public const string TorroraConfigSubFolderPath = "SyncConfig";

        /// <summary>Where the sync SDK keeps its user data when nobody has moved it (roaming application data).</summary>
        public static readonly string SyncSdkDefaultUserDataFolderPath =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\XCPCSync.OEM\" + SyncSdkOemId;

        /// <summary>The language the engine is started in: the user's UI language.</summary>
        public static string LanguageId
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        public static readonly char[] WhiteSpaceCharacters = { ' ', '\t', '\r', '\n' };
    }
}
