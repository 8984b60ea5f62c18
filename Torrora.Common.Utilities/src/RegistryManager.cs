using System;
using System.Reflection;
using Microsoft.Win32;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Encapsulation for the registry.  Since the Registry class has crufty
    /// methods that are hard to use, we thought we'd write our own registry
    /// wrapper.
    /// </summary>
    public partial class RegistryManager
    {
        /// <summary>
        /// The installed version when the registry is clean.
        /// </summary>
        public const string InstalledVersionDefault = "0.0.0.1";
        /// <summary>
        /// The registry key /extension for Update Manager. </summary>
        public const string RegkeyInstall = @"Software\Research In Motion\Common\Installations\Desktop";
        /// <summary>
        /// The registry key /extension for Update Manager. </summary>
        public const string RegkeyUpdate = @"Software\Research In Motion\GallaVia Desktop\AutoUpdate";

        /// <summary>
        /// Auto Update key marked as "CheckOnStartup".        
        /// </summary>       
        public const string RegvalCheckOnStartup = "CheckOnStartup";

        /// <summary>
        /// "SchemaFile"value (filename of the schema)
        /// </summary>
        public const string RegvalSchemaFile = "SchemaFile";

        /// <summary>
        /// "SchemaPath", the path to the updated schema
        /// </summary>
        public const string RegvalSchemaPath = "SchemaPath";

        /// <summary>
        /// "SchemaURL", the URL to the server
        /// </summary>
        public const string RegvalSchemaUrl = "SchemaURL";

        /// <summary>
        /// "UpdateDownloadDate", the date of the download
        /// </summary>
        public const string RegvalUpdateDownloadDate = "UpdateDownloadDate";

        /// <summary>
        /// "UpdatePath", the path of the downloaded WM zip
        /// </summary>
        public const string RegvalUpdatePath = "UpdatePath";

        /// <summary>
        /// "UpdateStatus", status of the current update
        /// </summary>
        public const string RegvalUpdateStatus = "UpdateStatus";

        /// <summary>
        /// "VersionInstalled", version of current manager installed on PC
        /// </summary>
        public const string RegvalVersionCurrent = "VersionInstalled";

        /// <summary>
        /// "VersionDownloaded", version of current manager downloaded 
        /// from the website (not installed): 
        /// if greater than VersionInstalled, return this instead
        /// </summary>
        public const string RegvalVersionDownloaded = "VersionDownloaded";

        /// <summary>
        /// "PrimaryLangID" value name
        /// </summary>
        public const string InstallerLanguageKey = "PrimaryLangID";
        
        /// <summary>
        /// The registry key /extension for headunit log keep setting.
        /// </summary>
        public const string RegkeyGallaVia = @"Software\Research In Motion\GallaVia";
        /// <summary>
        /// The registry key /extension for headunit log keep setting.
        /// </summary>
        public const string KeepLogKey = "KeepLog";

        /// <summary>
        /// "TabletDebugLevel" registry value
        /// </summary>
        public const string TabletDebugLevel = "TabletDebugLevel";

        /// <summary>
        /// "DeviceConnectionTimeout" registry value
        /// used in QNX to configure connection timeout
        /// </summary>
        public const string QNXConnectionTimeout = "DeviceConnectionTimeout";
        
        /// <summary>
        /// The registry key /extension for CertSync enrollment server url.
        /// </summary>
        public const string RegkeyCertSync = @"Software\Policies\Research In Motion\GallaVia Desktop\CertSync";

        /// <summary>
        /// The registry value for path to preloaded servers file.
        /// </summary>
        public const string RegkeyCertSyncPreloadedServerValue = "CertServersFilePath";
        /// <summary>
        /// Registry value location where Silent Install for Cert Sync is configured to occur.
        /// </summary>
        public const string CertSyncSilentInstallPath = @"Software\Policies\Research In Motion\GallaVia Desktop\CertSync";
        /// <summary>
        /// Registry value to determine whether a Silent Install of Cert Sync should proceed.
        /// </summary>
        public const string CertSyncSilentInstallEnabledKey = "EnableCertSync";

        /// <summary>
        /// The registry key /extension for Enterprise Email configuration.
        /// </summary>
        public const string RegkeyEnterpriseEmail = @"Software\Policies\Research In Motion\GallaVia Desktop\EnterpriseEmail";
        /// <summary>
        /// The registry key retrieval value for Email Type (Exchange or Lotus Domino/Notes). EmailType value of 1 is BES Exchange, and 2 is Domino.
        /// </summary>
        public const string EnterpriseEmailType = "Type";
        /// <summary>
        /// The registry key retrieval value for the Profile name.
        /// </summary>
        public const string EnterpriseEmailProfile = "Profile";
        /// <summary>
        /// The registry key retrieval value for the Domino BES Server.
        /// </summary>
        public const string EnterpriseEmailDominoServer = "DominoServers";

        /// <summary>
        /// The old registry key /extension for Enterprise Email configuration.
        /// </summary>
        public const string RegkeyOldEnterpriseEmail = @"Software\Research In Motion\GallaVia";

        /// <summary>
        /// The registry key for Media Sync PINdatabase path(for Enterprise Configuration)
        /// </summary>
        public const string RegkeyPinDataPath = @"Software\Research In Motion\GallaVia\PINData";

        /// <summary>
        /// Exchange MAPI profile value
        /// </summary>
        public const string ExchangeMAPIProfile = "MAPIProfile";

        /// <summary>
        /// NotesINISetting value. This value is used for Domino/Notes.
        /// </summary> 
        public const string DominoIniSetting = "NotesINISetting";
        /// <summary>
        /// NotesINI path. This value is used for Domino/Notes.
        /// </summary> 
        public const string DominoIniPath = "NotesINI";
        /// <summary>
        /// NotesServer(Domino BES server). This value is used for Domino/Notes.
        /// </summary> 
        public const string DominoBES = "NotesServer";
        /// <summary>
        /// Registry value LotusLoginPopup (Boolean)
        /// </summary>
        public const string DominoDlgPoup = "LotusLoginPopup";
        /// <summary>
        /// Registry value NotPasswordOverriding (Boolean)
        /// </summary>
        public const string DominoPasswordOverriding = "NotPasswordOverriding";
        /// <summary>
        /// Registry value UseFailoverServer (Boolean)
        /// </summary>
        public const string DominoUseFailoverServer = "UseFailoverServer";
        /// <summary>
        /// The registry key for Torrora Device Manager location
        /// </summary>
        public const string RegkeyTorroraDeviceManager = @"CLSID\{1434DD3D-0AF6-41E0-BB71-8C86010D9AF5}\LocalServer32\";

        /// <summary>
        /// The registry key for BBDevMgr location used to drop into Device Switch mode from a Desktop app.
        /// </summary>
        public const string RegkeyBBDevMgr = @"CLSID\{BA3D0120-E617-4F66-ADCA-585CC2FB86DB}\LocalServer32";

        /// <summary>
        /// The registry key for App loader location. we use following key /value to indicate that we support side loading apps on the device via IL
        /// HKLM
        ///		Software
        ///			Research in Motion
        ///				AppLoader
        ///					Path = ??  (absolute path to App loader main executable)
        /// </summary>
        public const string RegkeyAppLoader = @"Software\Research In Motion\AppLoader";

        /// <summary>
        /// AppLoader Key.
        /// </summary>
        public const string AppLoaderPathKey = "Path";

        /// <summary>
        /// Value name for Registered organization
        /// </summary>
        public const string RegkeyRegisteredorganization =
            @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Registry value name for organization
        /// </summary>
        public const string RegvalRegisteredorganization = "RegisteredOrganization";

        /// <summary>
        /// Value name for Registry key
        /// </summary>
        public const string RegkeyThememanager =
            @"Software\Microsoft\Windows\CurrentVersion\ThemeManager";

        /// <summary>
        /// Registry value name for theme
        /// </summary>
        public const string RegvalThememanager = "ThemeActive";
        
        /// <summary>
        /// The registry key for Device QNX Virtual Mac Address
        /// </summary>
        public const string RegkeyDebugSettings = @"Software\Research In Motion\GallaVia Media Sync\Debug";
        /// <summary>
        /// The Registry value name.
        /// Binary registry value(1) indicates QNX device has uber debug switch enabled 
        /// which will have different USB Vendor and Product strings being returned 
        /// by the device on this switch enabled device.                
        /// </summary>
        public const string RegvalEnableUberDebugging = "EnableUberDebugMode";

        /// <summary>
        /// Kept with the other value names, but IsRemoteAuthRequired never reads it and returns a
        /// constant.
        /// </summary>
        private const string RegvalRemoteAuthRequired = "RemoteAuthRequired";

        /// <summary>
        /// Only its presence under the debug key matters to IsForceDftpMode; the stored data is
        /// never examined.
        /// </summary>
        private const string ForceDftpMode = "ForceDftpMode";
        /// <summary>
        /// Remove the auto update registry tree.
        /// </summary>
        public static void DeleteAutoUpdateTree()
        {
            // A missing AutoUpdate tree is not an error here; DeleteRegKeyTree swallows the
            // ArgumentException for an absent key.
            DeleteRegKeyTree(RegkeyUpdate, Registry.CurrentUser);
        }

        /// <summary>
        /// Set the AutoUpdate key value
        /// </summary>
        /// <param name="keyAttribute"> key attribute</param>
        /// <param name="value">key value</param>
        public static void SetAutoUpdateKey(string keyAttribute, string value)
        {
            // Creates the AutoUpdate key under HKCU if needed; any failure to create or write is
            // swallowed and the call returns silently.
            SetRegKey(RegkeyUpdate, keyAttribute, value, Registry.CurrentUser);
        }
        /// <summary>
        /// Gets the Version of the downloaded DM update from the registry if available.
        /// Given this location: HKCU\Software\Research In Motion\GallaVia Desktop\AutoUpdate
        /// </summary>
        /// <returns></returns>
        public static VersionInfo GetVersionDownloaded()
        {
            // A missing value, or one stored as a non-string kind, becomes null through "as";
            // VersionInfo then receives null.
            string versionString = GetRegKey(RegkeyUpdate,
                                             RegvalVersionDownloaded,
                                             Registry.CurrentUser) as string;
            return new VersionInfo(versionString);
        }
        /// <summary>
        /// Gets the Version of the downloaded DM update Date from the registry if available.
        /// Given this location: HKCU\Software\Research In Motion\GallaVia Desktop\AutoUpdate
        /// </summary>
        /// <returns></returns>
        public static string GetDownloadDate()
        {
            // The direct cast throws InvalidCastException if the value exists with a non-string
            // registry kind; a missing value yields null.
            return (string)GetRegKey(RegkeyUpdate,
                RegvalUpdateDownloadDate,
                Registry.CurrentUser);
        }
        /// <summary>
        /// Gets the DM update download path from the registry if available.
        /// Given this location: HKCU\Software\Research In Motion\GallaVia Desktop\AutoUpdate
        /// </summary>
        /// <returns>Downloaded Path</returns>
        public static string GetUpadatePath()
        {
            // Same cast rule as the download date: null when absent, an exception when stored as a
            // non-string kind.
            return (string)GetRegKey(RegkeyUpdate,
                RegvalUpdatePath,
                Registry.CurrentUser);
        }
        /// <summary>
        /// Gets the DM update download status from the registry if available.
        /// Given this location: HKCU\Software\Research In Motion\GallaVia Desktop\AutoUpdate
        /// </summary>
        /// <returns>Update Status</returns>
        public static int? GetUpdateStatus()
        {
            // A DWORD value arrives boxed as int and unboxes cleanly; a QWORD or string value
            // throws on this cast.
            return (int?)GetRegKey(RegkeyUpdate,
                RegvalUpdateStatus,
                Registry.CurrentUser);
        }

        /// <summary>
        /// Returns the CheckOnStartUp value if found in registry.  Returns
        /// true if registry value can not be found.
        /// </summary>
        /// <returns></returns>
        public static bool GetCheckOnStartUp()
        {
            // A missing value defaults to true, so startup checking stays on until it is
            // explicitly written. A string "False" converts; an unparsable string throws
            // FormatException.
            return Convert.ToBoolean(GetRegKey(RegkeyUpdate,
                                               RegvalCheckOnStartup,
                                               Registry.CurrentUser)
                                               ?? true);
        }

        /// <summary>
        /// Returns the UpdateFolder path id if found in registry.        
        /// </summary>
        /// <returns></returns>
        public static string GetUpdateFolderPath()
        {
            // Reads the AutoUpdate path from HKLM rather than HKCU, so the install-time schema
            // settings cannot be overridden per user.
            return (string)GetRegKey(RegkeyUpdate,
                RegvalSchemaPath,
                Registry.LocalMachine);
        }
        /// <summary>
        /// Gets the version of the installed DTM.
        /// </summary>
        public static VersionInfo GetInstalledVersion()
        {
            string versionString = GetRegKey(RegkeyInstall,
                                             RegvalVersionCurrent,
                                             Registry.LocalMachine) as string;

            if(versionString == null)
            {
                versionString = InstalledVersionDefault;
            }
            
            return new VersionInfo(versionString);
        }
        /// <summary>
        /// Gets the current version of the running application.
        /// </summary>
        /// <returns>Version info for the currently running assembly.</returns>
        public static VersionInfo GetRunningVersion()
        {
            // Uses this library's own assembly version, not the entry executable's, so both must
            // be versioned together for the result to mean the application.
            string versionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            return new VersionInfo(versionString);
        }
        /// <summary>
        /// Whether the running DTM is a release version.  This ties into the 
        /// VersionString in TorroraBuild.xml
        /// </summary>
        /// <returns>True for release builds, false otherwise.</returns>
        public static bool IsReleaseBuild()
        {
            VersionInfo versionString = new VersionInfo( RegistryManager.GetRunningVersion().ToString(), true );
            return versionString != new VersionInfo("0.0.0.0");
        }

        /// <summary>
        /// Gets the update schema name (DTMUM_Update_Schema.xml)
        /// </summary>
        /// <returns>Filename of the schema.</returns>
        public static string GetUpdateSchemaName()
        {
            return (string)GetRegKey(RegkeyUpdate,
                RegvalSchemaFile,
                Registry.LocalMachine);
        }
        /// <summary>
        /// Gets the Url from the registry if available
        /// </summary>
        /// <returns></returns>
        public static string GetUpdateSchemaUrl()
        {
            return (string)GetRegKey(RegkeyUpdate,
                RegvalSchemaUrl,
                Registry.LocalMachine);
        }

        /// <summary>
        /// Returns the installer primary language ID found in the registry.
        /// </summary>
        /// <returns></returns>
        public static int GetInstallerPrimaryLanguageID()
        {
            // The unbox requires a DWORD; a string value throws InvalidCastException instead of
            // falling back to the default.
            int? primaryLangID = (int?)GetRegKey(RegkeyInstall,
                                             InstallerLanguageKey,
                                             Registry.LocalMachine);

            if(primaryLangID == null)
            {
                // 0x0409 is the Windows language identifier for English (United States).
                return 0x0409; // default English (US)
            }
            else
            {
                return primaryLangID.Value;
            }
        }

        /// <summary>
        /// Returns the registry key for headunit log keep setting..
        /// </summary>        
        public static int GetKeepLog()
        {
            // this value is in Software\Research In Motion\GallaVia, but can live in HKLM or HKCU
            
            int? keepLog = (int?)GetRegKey(RegkeyGallaVia,
                                         KeepLogKey,
                                         Registry.LocalMachine);

            // HKLM is read first, so a machine-wide setting takes priority over the per-user one;
            // HKCU is consulted only when HKLM has no value.
            if (keepLog == null)
            {
                keepLog = (int?)GetRegKey(RegkeyGallaVia,
                                         KeepLogKey,
                                         Registry.CurrentUser);
            }

            if(keepLog != null)
            {
                return keepLog.Value;
            }
            else
            {
                // -1 tells callers that neither hive holds the setting, which is distinct from a
                // stored 0.
                return -1;
            }
        }

        /// <summary>
        /// Returns the device debug level.
        /// </summary>
        /// <returns></returns>
        public static int GetTabletDebugLevel()
        {
            int? debugLevel = (int?)GetRegKey(RegkeyGallaVia,
                                         TabletDebugLevel,
                                         Registry.CurrentUser);


            // Only the upper bound is clamped; a negative stored value is returned as is. For
            // example 20 returns 15, -3 returns -3.
            if (debugLevel == null)
            {
                //
                // Default to 0
                //
                return 0;
            }
            else if (debugLevel > 15)
            {
                //
                // Cap max debug level
                //
                return 15;
            }
            else
            {
                return debugLevel.Value;
            }
        }

        /// <summary>
        /// Returns the QNX device connection timeout..
        /// </summary>
        /// <returns></returns>
        public static int GetQNXConnectionTimeout()
        {
            int? connectionTimeout = (int?)GetRegKey(RegkeyGallaVia,
                                         QNXConnectionTimeout,
                                         Registry.CurrentUser);


            // Zero is returned for an unset value; callers must treat 0 as "no configured timeout"
            // rather than as an immediate timeout.
            if (connectionTimeout == null)
            {
                //
                // Default to 0
                //
                return 0;
            }

            return connectionTimeout.Value;
        }

        /// <summary>
        /// This method returns the path of the preloaded server file. 
        /// </summary>
        /// <returns>string path if the value exists in the registry, null otherwise.</returns>
        public static string GetCertSyncPreloadedServerPath()
        {
            return GetRegKey(RegkeyCertSync, RegkeyCertSyncPreloadedServerValue, Registry.LocalMachine) as string;
        }

        /// <summary>
        /// Gets the decision the user has made regarding whether the CertSync silent installer should 
        /// be ran on Desktop Manager startup.
        /// </summary>
        /// <returns>Returns an int corresponding to settings for the CertSyncSilentInstaller from the registry. 
        /// 0 signifies that it should not run or that the value is unset, 1 signifies that it should run.
        /// </returns>
        public static int GetCertSyncSilentInstallSetting()
        {
            // The unbox requires a DWORD value; any non-zero number other than 1 is passed through
            // unchanged to the caller.
            int? silentEnabled = (int?)GetRegKey(CertSyncSilentInstallPath, CertSyncSilentInstallEnabledKey, Registry.LocalMachine);
            if (silentEnabled.HasValue)
            {
                return silentEnabled.Value;
            }

            return 0;
        }
        /// <summary>
        /// Returns the Enterprise Email type from the registry. Returns -1 when not found.
        /// </summary>
        /// <returns>-1 = unknown type, 1 = Exchange BES, 2 = Domino BES</returns>
        public static int GetEnterpriseEmailType()
        {
            // -1 is the "not found" marker, so a stored -1 in HKCU is indistinguishable from
            // absence and also triggers the HKLM lookup.
            int emailType = -1;

            object value = GetRegKey(RegkeyEnterpriseEmail, EnterpriseEmailType, Registry.CurrentUser);
            if (value != null)
            {
                // An unconvertible value, such as a non-numeric string, is ignored and treated as
                // absent rather than propagated.
                try
                {
                    emailType = Convert.ToInt32(value);
                }
                catch (Exception)
                {
                }
            }
            // The per-user value wins; HKLM is consulted only when HKCU has no usable number.
            if (emailType == -1)
            {
                value = GetRegKey(RegkeyEnterpriseEmail, EnterpriseEmailType, Registry.LocalMachine);
                if (value != null)
                {
                    try
                    {
                        emailType = Convert.ToInt32(value);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return emailType;
        }
        /// <summary>
        /// Returns the Enterprise Email profile from the registry. Returns null when not found.
        /// </summary>
        /// <returns> </returns>
        public static string GetEnterpriseEmailProfile()
        {
            // Unlike the email type, a non-string value in either hive throws here instead of
            // falling through.
            string profileName = (string)GetRegKey(RegkeyEnterpriseEmail, EnterpriseEmailProfile, Registry.CurrentUser);
            if (profileName == null)
            {
                // check if entry is in HKLM
                profileName = (string)GetRegKey(RegkeyEnterpriseEmail, EnterpriseEmailProfile, Registry.LocalMachine);
            }

            return profileName;
        }
        /// <summary>
        /// Returns the Enterprise Email Domino BES Server from the registry. Returns null when not found.
        /// </summary>
        /// <returns></returns>
        public static string GetEnterpriseEmailDominoServer()
        {
            string dominoBESServer = (string)GetRegKey(RegkeyEnterpriseEmail, EnterpriseEmailDominoServer, Registry.CurrentUser);
            if (dominoBESServer == null)
            {
                // check if entry is in HKLM
                dominoBESServer = (string)GetRegKey(RegkeyEnterpriseEmail, EnterpriseEmailDominoServer, Registry.LocalMachine);
            }
            return dominoBESServer;
        }
        /// <summary>
        /// Checks if mail settings are configured with PIN.
        /// </summary>
        /// <returns>True is mail entry found in database. Returns false if not found.</returns>
        public static bool IsMailSettingConfigured()
        {
            bool present = false;
            // Each subkey of PINData is taken as one device entry whose mail settings live in a
            // MailServer child key.
            using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(RegkeyPinDataPath))
            {
                if (parentKey != null)
                {
                    string[] pinEntries = parentKey.GetSubKeyNames();
                    foreach (string pin in pinEntries)
                    {
                        using (RegistryKey subKey = parentKey.OpenSubKey(pin + "\\MailServer"))
                        {
                            if (subKey != null)
                            {
                                string mapi = (string)subKey.GetValue(ExchangeMAPIProfile);
                                // Either an Exchange MAPI profile or a Domino server name counts
                                // as configured; an empty string does not.
                                if (!String.IsNullOrEmpty(mapi))
                                {
                                    present = true;
                                    subKey.Close();
                                    // Stops at the first configured device; the explicit Close is
                                    // redundant with the using block but harmless.
                                    break;
                                }
                                string domino = (string)subKey.GetValue(DominoBES);
                                if (!String.IsNullOrEmpty(domino))
                                {
                                    present = true;
                                    subKey.Close();
                                    break;
                                }
                                subKey.Close();
                            }
                        }
                    }
                    parentKey.Close();
                }
                return present;
            }
        }
        /// <summary>
        /// Checks if old Exchange setting is present.
        /// </summary>
        /// <returns></returns>
        public static bool IsOldExchangeSettingPresent()
        {
            string mapi = (string)GetRegKey(RegkeyGallaVia, ExchangeMAPIProfile, Registry.CurrentUser);
            return !String.IsNullOrEmpty(mapi);
        }
        /// <summary>
        /// Checks if old Domino setting is present.
        /// </summary>
        /// <returns></returns>
        public static bool IsOldDominoSettingPresent()
        {
            string bes = (string)GetRegKey(RegkeyGallaVia, DominoBES, Registry.CurrentUser);
            return !String.IsNullOrEmpty(bes);
        }
        /// <summary>
        /// Returns the Old Exchange setting (mail profile)
        /// </summary>
        /// <returns></returns>
        public static string GetOldExchangeSetting()
        {
            return (string)GetRegKey(RegkeyGallaVia, ExchangeMAPIProfile, Registry.CurrentUser);
        }
        /// <summary>
        /// Returns the old Domino BES server
        /// </summary>
        /// <returns></returns>
        public static string GetOldDominoSetting()
        {
            return (string)GetRegKey(RegkeyGallaVia, DominoBES, Registry.CurrentUser);
        }
        /// <summary>
        /// Copies the old Exchange setting.
        /// </summary>
        /// <param name="newPath"></param>
        /// <returns></returns>
        public static bool CopyOldExchangeSetting(string newPath)
        {
            // Returns true also when the old value or key does not exist, since there is nothing
            // to migrate.
            return CopyRegKeyValue(Registry.CurrentUser, RegkeyGallaVia, ExchangeMAPIProfile, newPath, ExchangeMAPIProfile);
        }
        /// <summary>
        /// Copies the old Domino configuration setting
        /// </summary>
        /// <param name="newPath"></param>
        /// <returns></returns>
        public static bool CopyOldDominoSetting(string newPath)
        {
            // Each copy runs only if the previous one succeeded, so a failure leaves later values
            // uncopied at the destination while earlier ones are already written.
            bool result = CopyRegKeyValue(Registry.CurrentUser, RegkeyGallaVia, DominoIniSetting, newPath, DominoIniSetting);
            if (result)
            {
                result = CopyRegKeyValue(Registry.CurrentUser, RegkeyGallaVia, DominoIniPath, newPath, DominoIniPath);
            }
            if (result)
            {
                result = CopyRegKeyValue(Registry.CurrentUser, RegkeyGallaVia, DominoBES, newPath, DominoBES);
            }
            if (result)
            {
                result = CopyRegKeyValue(Registry.CurrentUser, RegkeyGallaVia, DominoDlgPoup, newPath, DominoDlgPoup);
            }
            if (result)
            {
                result = CopyRegKeyValue(Registry.CurrentUser, RegkeyGallaVia, DominoPasswordOverriding, newPath, DominoPasswordOverriding);
            }
            if (result)
            {
                result = CopyRegKeyValue(Registry.CurrentUser, RegkeyGallaVia, DominoUseFailoverServer, newPath, DominoUseFailoverServer);
            }
            return result;
        }

        /// <summary>
        /// Deletes the old Enterprise setting data
        /// </summary>
        public static void DeleteOldEnterpriseEmailSetting()
        {
            // Missing values are ignored; each delete is independent, so a permissions failure on
            // one does not stop the rest.
            DeleteRegKeyValue(RegkeyGallaVia, ExchangeMAPIProfile, Registry.CurrentUser);
            DeleteRegKeyValue(RegkeyGallaVia, DominoIniSetting, Registry.CurrentUser);
            DeleteRegKeyValue(RegkeyGallaVia, DominoIniPath, Registry.CurrentUser);
            DeleteRegKeyValue(RegkeyGallaVia, DominoBES, Registry.CurrentUser);
            DeleteRegKeyValue(RegkeyGallaVia, DominoDlgPoup, Registry.CurrentUser);
            DeleteRegKeyValue(RegkeyGallaVia, DominoPasswordOverriding, Registry.CurrentUser);
            DeleteRegKeyValue(RegkeyGallaVia, DominoUseFailoverServer, Registry.CurrentUser);

        }
        /// <summary>
        /// Returns the TORRORA Device Manager location
        /// </summary>
        /// <returns></returns>
        public static string GetTorroraDeviceManagerPath()
        {
            // A null value name reads the key's default value, which for LocalServer32 holds the
            // server command line.
            string regValue = (string)GetRegKey(RegkeyTorroraDeviceManager,
                null,
                Registry.ClassesRoot);

            if (regValue == null)
            {
                return null;
            }

            //there can be version information following the executable in however double
            //quotes are always after the executable if any of extra information
            return regValue.Replace("\"", "");
        }
        /// <summary>
        /// Returns the Loader Path
        /// </summary>
        /// <returns></returns>
        public static string GetLoaderPath()
        {
            string regValue = (string)GetRegKey(RegkeyAppLoader,
                                                AppLoaderPathKey,
                                                Registry.LocalMachine);

        
            if (regValue == null)
            {
                return null;
            }
                
            //there can be version information following the executable in however double
            //quotes are always after the executable if any of extra information
            return regValue.Replace("\"", "");
        }

        /// <summary>
        /// Returns the BBDevMgr location
        /// </summary>
        /// <returns></returns>
        public static string GetBBDevMgrPath()
        {
            string regValue = (string)GetRegKey(RegkeyBBDevMgr,
                null,
                Registry.ClassesRoot);
            if (regValue == null)
            {
                return null;
            }

            //there can be version information following the executable in however double
            //quotes are always after the executable if any of extra information
            return regValue.Replace("\"", "");
        }

        /// <summary>
        /// Returns Registered Organization.
        /// </summary>
        /// <returns></returns>
        public static string GetRegisteredOrganization()
        {
            return (string)GetRegKey(RegkeyRegisteredorganization,
                      RegvalRegisteredorganization,
                      Registry.LocalMachine);
        }
        /// <summary>
        /// Checks if registry is set to windows classic mode.
        /// </summary>
        /// <returns></returns>
        public static bool IsWindowsClassicTheme()
        {
            object regValue = GetRegKey(RegkeyThememanager,
                                        RegvalThememanager,
                                        Registry.CurrentUser);
            int state;
            // Missing, non-numeric or zero ThemeActive all count as the classic theme; only a
            // non-zero integer means a visual style is active.
            return regValue == null || !Int32.TryParse(regValue.ToString(), out state) || state == 0;
        }
        /// <summary>
        /// Gets the debug setting for QNX device
        /// </summary>
        /// <returns></returns>
        public static string GetUberDebugSetting()
        {
            return (string)GetRegKey(RegkeyDebugSettings,
                RegvalEnableUberDebugging,
                Registry.CurrentUser);
        }
        /// <summary>
        /// Returns true or false indicating whether to force dftp
        /// on 7.1 and Dakota PlayBook and QNX devices. Default is false. 
        /// </summary>
        /// <returns></returns>
        public static bool IsForceDftpMode()
        {
            object isForceDftp = GetRegKey(RegkeyDebugSettings,
                                           ForceDftpMode,
                                           Registry.CurrentUser);
            // Any value at all, including 0 or an empty string, forces dftp mode; only absence of
            // the value turns it off.
            if ((isForceDftp != null))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Always requires remote authentication regardless of any registry setting.
        /// </summary>
        public static bool IsRemoteAuthRequired()
        {
            return true;
        }

        /// <summary>
        /// Returns null when the key or value is absent. The opened key is read-only and is never
        /// disposed, so its handle is released only by finalization.
        /// </summary>
        protected static object GetRegKey(string keyPath, string valueName, RegistryKey keyType)
        {
            object regKeyValue = null;

            RegistryKey rKey = keyType.OpenSubKey(keyPath);
            if (rKey != null)
            {
                regKeyValue = rKey.GetValue(valueName);
            }

            return regKeyValue;
        }

        protected static void SetRegKey(string keyPath, string strKeyAttrib, object value, RegistryKey keyType)
        {
            try
            {
                // CreateSubKey opens the key for writing and creates the path if missing; all
                // exceptions, including access denied, are swallowed.
                RegistryKey rKey = keyType.CreateSubKey(keyPath);

                if (rKey != null)
                {
                    rKey.SetValue(strKeyAttrib, value);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only the missing-key ArgumentException is suppressed; security or access errors still
        /// propagate to the caller.
        /// </summary>
        public static void DeleteRegKeyTree(string keyPath, RegistryKey keyType)
        {
            try
            {
                keyType.DeleteSubKeyTree(keyPath);
            }
            catch (ArgumentException )
            {
            }
        }

        /// <summary>
        /// DeleteValue with false does not throw for an absent value; a missing key is skipped.
        /// Only SecurityException is suppressed.
        /// </summary>
        public static void DeleteRegKeyValue(string keyPath, string valueName, RegistryKey keyType)
        {
            try
            {
                using (RegistryKey regKey = keyType.OpenSubKey(keyPath, true))
                {
                    if (regKey != null)
                    {
                        regKey.DeleteValue(valueName, false);
                    }
                }
            }
            catch (System.Security.SecurityException )
            {
            }
        }

        /// <summary>
        /// Copies value from one key folder to another key folder
        /// </summary>
        /// <param name="parentKey"></param>
        /// <param name="srcKeyPath"></param>
        /// <param name="srcKeyValue"></param>
        /// <param name="destKeyPath"></param>
        /// <param name="destKeyValue"></param>
        /// <returns></returns>
        public static bool CopyRegKeyValue(RegistryKey parentKey, string srcKeyPath, string srcKeyValue, string destKeyPath, string destKeyValue)
        {
            bool result = false;

            // delete the old value, if any
            DeleteRegKeyValue(destKeyPath, destKeyValue, parentKey);
            // open the source key
            using (RegistryKey srcRegkey = parentKey.OpenSubKey(srcKeyPath))
            {
                if (srcRegkey != null)
                {
                    var value = srcRegkey.GetValue(srcKeyValue);
                    if (value != null)
                    {
                        // get the value and value kind
                        var valueKind = srcRegkey.GetValueKind(srcKeyValue);
                        // open the destination key
                        using (RegistryKey destRegKey = parentKey.CreateSubKey(destKeyPath))
                        {
                            // Returning false here means the destination could not be created,
                            // after the old destination value was already removed.
                            if (destRegKey != null)
                            {
                                destRegKey.SetValue(destKeyValue, value, valueKind);
                                destRegKey.Close();

                                result = true;
                            }
                        }
                    }
                    else
                    {
                        // no value to copy, success
                        result = true;
                    }
                    srcRegkey.Close();
                }
                else
                {
                    // no key to copy, success
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Copy Registry Key.  Overwrites any destination values.
        /// Example call: CopyRegKeyTree(Registry.LocalMachine, RegkeyInstaller,
        /// Registry.CurrentUser, RegkeyInstaller);
        /// </summary>
        /// <param name="parentKey"></param>
        /// <param name="srcKeyName"></param>
        /// <param name="destKeyName"></param>
        public static void CopyRegKeyTree(RegistryKey parentKey, string srcKeyName, string destKeyName)
        {
            // The destination is deleted before the source is checked, so a missing source still
            // leaves the destination removed.
            DeleteRegKeyTree(destKeyName, parentKey);

            RegistryKey key = parentKey.OpenSubKey(srcKeyName);

            if (key == null)
            {
                return;
            }

            // This open only tests existence; the source is reopened below inside a using block
            // for the actual copy.
            key.Close();

            using (RegistryKey destinationKey = parentKey.CreateSubKey(destKeyName))
            {
                using (RegistryKey sourceKey = parentKey.OpenSubKey(srcKeyName))
                {
                    RecurseCopyKey(sourceKey, destinationKey);
                }
            }
        }
        /// <summary>
        /// Copy Registry Key from srcparentKey to destparentKey.  Overwrites any destination values.        
        /// </summary>
        /// <param name="srcparentKey"></param>
        /// <param name="srcKeyName"></param>
        /// <param name="dstparentKey"></param>
        /// <param name="destKeyName"></param>
        public static void CopyRegKeyTree(RegistryKey srcparentKey, string srcKeyName, RegistryKey dstparentKey, string destKeyName)
        {
            // Same order as the single-hive overload: destination cleared first, then copied only
            // when the source exists.
            DeleteRegKeyTree(destKeyName, dstparentKey);

            RegistryKey key = srcparentKey.OpenSubKey(srcKeyName);

            if (key == null)
            {
                return;
            }

            key.Close();

            using (RegistryKey destinationKey = dstparentKey.CreateSubKey(destKeyName))
            {
                using (RegistryKey sourceKey = srcparentKey.OpenSubKey(srcKeyName))
                {
                    RecurseCopyKey(sourceKey, destinationKey);
                }
            }
        }

        /// <summary>
        /// Values are written before subkeys and the walk is depth-first; a source tree that
        /// contains the destination would recurse without end.
        /// </summary>
        private static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            // first copy the current values
            foreach (string valueName in sourceKey.GetValueNames())
            {
                object objValue = sourceKey.GetValue(valueName);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                // Expandable strings are read expanded by GetValue but written back with their
                // original kind, so the copy stores the expanded text.
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            // copy any subkeys
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                using (RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName))
                {
                    using (RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName))
                    {
                        RecurseCopyKey(sourceSubKey, destSubKey);
                    }
                }
            }
        }
    }
}
