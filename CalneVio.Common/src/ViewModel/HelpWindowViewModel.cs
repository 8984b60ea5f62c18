/*
 * Maps a help topic to the path of its help page once, in the constructor, and exposes both the
 * topic and that path for binding. GetHelpFilePath chooses the path with a switch over HelpType.
 * HelpFileUri builds a new Uri from the stored path on every read. Any topic the switch does not
 * list falls back to the main help file.
 */
using System;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using HelpType = CalneVio.Common.Commands.HelpType;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// The help window's content: the local help page of a help topic.
    /// </summary>
    public class HelpWindowViewModel : ViewModelBase
    {
        public HelpWindowViewModel(HelpType helpType)
        {
            HelpType = helpType;
            // The path is fixed here, and both properties have private setters, so the path cannot
            // drift out of step with the topic.
            HelpFilePath = GetHelpFilePath(helpType);
        }

        public HelpType HelpType { get; private set; }

        public string HelpFilePath { get; private set; }

        public Uri HelpFileUri
        {
            // A new Uri is built on each read. new Uri(string) throws ArgumentNullException for a
            // null path and UriFormatException for a path it cannot parse as an absolute URI, so a
            // relative path fails here rather than in the constructor.
            get { return new Uri(HelpFilePath); }
        }

        private static string GetHelpFilePath(HelpType helpType)
        {
            switch (helpType)
            {
                case HelpType.HelpMenuBackup: return HelpFilesPaths.HelpMenuBackup;
                case HelpType.HelpMenuUpdateDeviceSoftware: return HelpFilesPaths.HelpMenuUpdateDeviceSoftware;
                case HelpType.HelpMenuUpdateTabletSoftware: return HelpFilesPaths.HelpMenuUpdateTabletSoftware;
                case HelpType.HelpMenuUpdateApps: return HelpFilesPaths.HelpMenuUpdateApps;
                case HelpType.HelpMenuSyncData: return HelpFilesPaths.HelpMenuSyncData;
                case HelpType.HelpMenuSyncMusic: return HelpFilesPaths.HelpMenuSyncMusic;
                case HelpType.HelpMenuSyncPictures: return HelpFilesPaths.HelpMenuSyncPictures;
                case HelpType.HelpMenuSyncVideo: return HelpFilesPaths.HelpMenuSyncVideo;
                case HelpType.HelpMenuEncryptedMediaSync: return HelpFilesPaths.HelpMenuEncryptedMediaSync;
                case HelpType.HelpMenuEncryptedFiles: return HelpFilesPaths.HelpMenuEncryptedFiles;
                // HelpMenuWifiSync and WiFi both map to WifiHelpFile, so those two topics open the
                // same page.
                case HelpType.HelpMenuWifiSync: return HelpFilesPaths.WifiHelpFile;
                case HelpType.HelpMenuImportPictures: return HelpFilesPaths.HelpMenuImportPictures;
                case HelpType.HelpMenuImportVideo: return HelpFilesPaths.HelpMenuImportVideos;
                case HelpType.AboutDataSync: return HelpFilesPaths.AboutSynchronizationHelpFile;
                case HelpType.BackupRestore: return HelpFilesPaths.BackupRestorHelpFile;
                case HelpType.WiFi: return HelpFilesPaths.WifiHelpFile;
                case HelpType.AboutmediaSync: return HelpFilesPaths.MoreAboutMediaSync;
                case HelpType.MobileInternet: return HelpFilesPaths.MoreAboutMobileInternet;
                case HelpType.TurnOffWirelessSync: return HelpFilesPaths.TurnOffWirelessSync;
                case HelpType.BluetoothConnection: return HelpFilesPaths.BluetoothConnection;
                case HelpType.AboutRemoteMediaSync: return HelpFilesPaths.AboutRemoteMediaSyncHelpFile;
                case HelpType.TroubleshootWiFi: return HelpFilesPaths.TroubleshootWiFiHelpFile;
                case HelpType.DeviceNotConnected: return HelpFilesPaths.TroubleShootDeviceNotDetected;
                case HelpType.SyncOrgData: return HelpFilesPaths.SyncOrgDataHelpFile;
                case HelpType.SyncOrgDataLogLevel: return HelpFilesPaths.SyncOrgDataLogLevelHelpFile;
                // For example, a HelpType not named above returns MainHelpFile rather than
                // throwing, including any value cast from an int outside the enum.
                default: return HelpFilesPaths.MainHelpFile;
            }
        }
    }
}
