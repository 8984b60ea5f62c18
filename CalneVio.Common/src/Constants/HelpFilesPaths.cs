/*
 * Builds absolute paths to localized HTML help pages once, during static initialization.
 * GetLanguagePath turns the installer's primary language ID, read from the registry, into a folder
 * name. That folder sits beside the resource assembly, and every page path is combined from it
 * through the help_files subfolder. Initializers run in the order written, so each path depends on
 * the lines above it. Several members point to the same page file under different names.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using Torrora.Common.Utilities;

namespace CalneVio.Common.Constants
{
   public static class HelpFilesPaths
   {
       /// <summary>
       /// Maps a numeric language key to a folder name: three keys have explicit culture folder
       /// names, any other value defined in LanguageCodes.InstallerLanguagePath yields that
       /// member's name, and everything else falls back to the en member.
       /// </summary>
       private static string GetLanguagePath(int LanguageKey)
       {
           switch (LanguageKey)
           {
               case 1046:
                   return "pt-BR";
               case 2052:
                   return "zh-CN";
               case 1028:
                   return "zh-TW";
               default:
                   // Enum.Parse on the numeric string returns the member whose value equals the
                   // key, so ToString gives its name rather than the number; undefined keys skip
                   // this and reach the fallback.
                   if (Enum.IsDefined(typeof(LanguageCodes.InstallerLanguagePath), LanguageKey))
                   {
                       return Enum.Parse(typeof(LanguageCodes.InstallerLanguagePath), LanguageKey.ToString()).ToString();
                   }
                   return LanguageCodes.InstallerLanguagePath.en.ToString();
           }
       }
       /// <summary>
       /// Declared before the path fields so it is already set when they are initialized; if placed
       /// after them, it would still hold 0 when GetLanguagePath is called.
       /// </summary>
       private static int LanguageKey = RegistryManager.GetInstallerPrimaryLanguageID();

       public static string HelpFilesLanguageFolderPath = Path.Combine(Path.GetDirectoryName(
           Application.ResourceAssembly.Location), GetLanguagePath(LanguageKey));
       /// <summary>
       /// Each field is computed once from the current value of the field above; assigning a new
       /// value to HelpFilesFolderPath later does not move the page paths.
       /// </summary>
       public static string HelpFilesFolderPath = Path.Combine(HelpFilesLanguageFolderPath, "help_files");
       public static string MainHelpFile = Path.Combine(HelpFilesFolderPath, "index.html");
       public static string AboutSynchronizationHelpFile = Path.Combine(HelpFilesFolderPath, "1703362.html");
       public static string BackupRestorHelpFile = Path.Combine(HelpFilesFolderPath, "1480691.html");
       public static string WifiHelpFile = Path.Combine(HelpFilesFolderPath, "1175394.html");
       public static string MoreAboutMediaSync = Path.Combine(HelpFilesFolderPath, "1478831.html");
       public static string MoreAboutMobileInternet = Path.Combine(HelpFilesFolderPath, "1478830.html");
       public static string TurnOffWirelessSync = Path.Combine(HelpFilesFolderPath, "1175773.html");
       public static string BluetoothConnection = Path.Combine(HelpFilesFolderPath, "1175321.html");
       public static string HelpMenuBackup = Path.Combine(HelpFilesFolderPath, "1480692.html");
       public static string HelpMenuUpdateDeviceSoftware = Path.Combine(HelpFilesFolderPath, "1175325.html");
       public static string HelpMenuUpdateTabletSoftware= Path.Combine(HelpFilesFolderPath, "1485646.html");
       public static string HelpMenuUpdateApps = Path.Combine(HelpFilesFolderPath, "1175721.html");
       public static string HelpMenuSyncData = Path.Combine(HelpFilesFolderPath, "1175774.html");
       public static string HelpMenuSyncMusic = Path.Combine(HelpFilesFolderPath, "1911692.html");
       public static string HelpMenuSyncPictures = Path.Combine(HelpFilesFolderPath, "1911693.html");
       public static string HelpMenuSyncVideo = Path.Combine(HelpFilesFolderPath, "1911694.html");
       public static string HelpMenuImportPictures = Path.Combine(HelpFilesFolderPath, "1911695.html");
       public static string HelpMenuImportVideos = Path.Combine(HelpFilesFolderPath, "1911701.html");
       public static string HelpMenuEncryptedMediaSync = Path.Combine(HelpFilesFolderPath, "1645241.html");
       public static string HelpMenuEncryptedFiles = Path.Combine(HelpFilesFolderPath, "1645242.html");
       
       public static string AboutRemoteMediaSyncHelpFile = Path.Combine(HelpFilesFolderPath, "1478831.html");
       public static string TroubleshootWiFiHelpFile = Path.Combine(HelpFilesFolderPath, "1175394.html");
       public static string TroubleShootDeviceNotDetected = Path.Combine(HelpFilesFolderPath, "1987791.html");

       // Advanced Settings
       public static string SyncOrgDataHelpFile = Path.Combine(HelpFilesFolderPath, "1703362.html");
       public static string SyncOrgDataLogLevelHelpFile = Path.Combine(HelpFilesFolderPath, "1703373.html");
   }
}
