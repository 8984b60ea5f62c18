using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;
using CalneVio.Common.Resources;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Constants class containing the names of the directories in which files are stored
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    //Agreed as false positive because constants are used in other project.
    [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes")]
    [CoverageExclude]
    //To be excluded because constants do not need to go through code coverage.
    public class ConstantFolders
    {
        private const string WorkstationTorroraFolderName = "ZalroLia";
        private const string WorkstationProductFolderName = "GallaVia Desktop";

        /// <summary>
        /// Folder name where modules are stored
        /// </summary>
        public const string ModulesFolderName = "Modules";

        /// <summary>
        /// Folder name where device characteristics are stored
        /// </summary>
        public const string DeviceCharacteristicsDataFolderName = "DeviceData";

        /// <summary>
        /// Log Folder name
        /// </summary>
        public const string LogFolderName = "Logs";
        
        /// <summary>
        /// Folder name where Backup/Restore should be produced
        /// </summary>
        public const string BackupSubFolderName = "GallaVia";

        /// <summary>
        /// Root folder name where Cached Devices are stored
        /// </summary>
        public const string DeviceCacheRoot = "Devices";

        /// <summary>
        /// Device Cache File Name
        /// </summary>
        public const string DeviceCacheFileName = "DeviceCache.xml";

        /// <summary>
        /// Loader Cache Folder Name
        /// </summary>
        public const string LoaderCacheFolderName = "LoaderCache";

        /// <summary>
        /// Licenses Folder Name
        /// </summary>
        public const string LicensesFolderName = "Licenses";

        /// <summary>
        /// ThirdParty Folder Name
        /// </summary>
        public const string ThirdPartyFolderName = "Third_Party";

        // OS specific path
        //
        /// <summary>
        /// Application Data Root Folder in which the TORRORA and Product folders are created.
        /// </summary>
        public static readonly IFolderPath ApplicationDataRoot;

        /// <summary>
        /// The Application data path 
        /// </summary>
        public static readonly IFolderPath ApplicationData;

        /// <summary>
        /// The Local Application data path
        /// </summary>
        public static readonly IFolderPath LocalApplicationData;

        /// <summary>
        /// Path where User Supported Device can be found
        /// </summary>
        public static readonly IFolderPath UserSupportedDevices;

        /// <summary>
        /// The path to the Application's log files
        /// </summary>
        public static readonly IFolderPath LogFileLocation;

        /// <summary>
        /// Path where Device Cache should be stored.
        /// </summary>
        public static readonly IFolderPath DeviceCacheDataPath;

        /// <summary>
        /// Path where the LoaderCache should be stored.
        /// </summary>
        public static readonly IFolderPath LoaderCachePath;

        /// <summary>
        /// Data that need to be shared between users.
        /// </summary>
        public static readonly IFolderPath CommonApplicationData;

        /// <summary>
        /// Path where Common Supported Device can be found
        /// </summary>
        public static readonly IFolderPath CommonSupportedDevices;

        /// <summary>
        /// The path to a Folder to store backup
        /// </summary>
        public static readonly IFolderPath BackupRestore;

        /// <summary>
        /// The path to the Application's log files for OS older than vista.
        /// </summary>
        public static readonly IFolderPath OldLogFileLocation;

        /// <summary>
        /// The path to the old Intellisync folder
        /// </summary>
        public static readonly string OldIntellisyncPath;

        /// <summary>
        /// The path to the folder which contains the licensing files
        /// </summary>
        public static string LicensesPath;

        /// <summary>
        /// The URI to the licenses XML file used for creating the XML source for the data template
        /// </summary>
        public static Uri LicensesUri;

        /// <summary>
        /// The path to the temporary CertSync Initialization folder.
        /// </summary>
        public static readonly IFolderPath CertSyncInitPath;
        #region Constructors

        /// <summary>
        /// Initializes the static members of the <see cref="ConstantFolders"/> class.
        /// </summary>
        static ConstantFolders()
        {
            // Fallback root used only when a special folder does not resolve. Each fallback folder
            // is created with EnsureExists, while the normal paths are not created here.
            const string fallBackPath = @"c:\GallaViaDesktop\";

            // Get the Application Data Directory
            ApplicationDataRoot = Environment.SpecialFolder.ApplicationData.ToFolderPath();

            // A null result means the special folder could not be resolved.
            if (ApplicationDataRoot == null)
            {
                ApplicationDataRoot = new FolderPath(fallBackPath + "AppData");
                ApplicationDataRoot.EnsureExists();
            }

            // logical path inside the Application Data Directory
            ApplicationData = ApplicationDataRoot.Combine<IFolderPath>(WorkstationTorroraFolderName, WorkstationProductFolderName);

            // Get the Local Application Data Directory
            LocalApplicationData = Environment.SpecialFolder.LocalApplicationData.Combine(WorkstationTorroraFolderName, WorkstationProductFolderName);
            if (LocalApplicationData == null)
            {
                LocalApplicationData = new FolderPath(fallBackPath + "LocalData");
                LocalApplicationData.EnsureExists();

            }

            // Get the Common Application Data Directory
            CommonApplicationData = Environment.SpecialFolder.CommonApplicationData.Combine(WorkstationTorroraFolderName, WorkstationProductFolderName);
            if (CommonApplicationData == null)
            {
                CommonApplicationData = new FolderPath(fallBackPath + "CommonAppData");
                CommonApplicationData.EnsureExists();
            }

            // Get the Backup/Restore Directory
            BackupRestore = Environment.SpecialFolder.Personal.Combine(BackupSubFolderName, Language.DefaultBackupFolderName);
            if (BackupRestore == null)
            {
                BackupRestore = new FolderPath(fallBackPath + "BackupRestore");
                BackupRestore.EnsureExists();
            }
            
            // Get the Cert Sync Initialization Directory
            CertSyncInitPath = Environment.SpecialFolder.Personal.ToFolderPath();
            // The Personal folder itself, with no subfolder appended.
            if (CertSyncInitPath == null)
            {
                CertSyncInitPath = new FolderPath(fallBackPath + "CertSyncInit");
                CertSyncInitPath.EnsureExists();
            }

            // The derived paths below rely on ApplicationData, LocalApplicationData and
            // CommonApplicationData being assigned above, so this order must be kept.
            UserSupportedDevices = ApplicationData.Combine<IFolderPath>(DeviceCharacteristicsDataFolderName);

            // New logs go under local application data. OldLogFileLocation keeps the earlier
            // location under roaming ApplicationData.
            LogFileLocation = LocalApplicationData.Combine<IFolderPath>(LogFolderName);

            DeviceCacheDataPath = ApplicationData.Combine<IFolderPath>(DeviceCacheRoot);

            LoaderCachePath = ApplicationData.Combine<IFolderPath>(WorkstationTorroraFolderName, WorkstationProductFolderName, LoaderCacheFolderName);

            // Built from the working directory at the moment the class is first used, not from the
            // executable's location.
            LicensesPath = String.Format("{0}\\{1}\\{2}", Environment.CurrentDirectory, ThirdPartyFolderName,
                                         LicensesFolderName);
            // LicensesUri stays null if the combined path is not a valid absolute URI.
            Uri.TryCreate(String.Format("{0}\\{1}", LicensesPath, @"licenses.xml"), UriKind.Absolute, out LicensesUri);
            
            CommonSupportedDevices = CommonApplicationData.Combine<IFolderPath>(DeviceCharacteristicsDataFolderName);

            OldLogFileLocation = ApplicationData.Combine<IFolderPath>(LogFolderName);

            // {0} is the backslash separator, so the result is <ApplicationData>\<company
            // folder>\<backup folder>\Intellisync. It reads the special folder directly and never
            // uses the fallback root.
            OldIntellisyncPath = String.Format("{1}{0}{2}{0}{3}{0}{4}", @"\",
                                  Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                  WorkstationTorroraFolderName, BackupSubFolderName, @"Intellisync");
        }
        #endregion
    }
}
