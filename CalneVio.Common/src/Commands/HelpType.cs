/*
 * Identifies help topics, where the later members are alternative names that share the number of
 * an earlier topic instead of adding new ones.
 */
namespace CalneVio.Common.Commands
{
    /// <summary>
    /// Members get implicit values from 0 in declaration order, so inserting or reordering changes
    /// the number of every later member.
    /// </summary>
    public enum HelpType
    {
        MainHelp,
        HelpMenuBackup,
        HelpMenuUpdateDeviceSoftware,
        HelpMenuUpdateTabletSoftware,
        HelpMenuUpdateApps,
        HelpMenuSyncData,
        HelpMenuSyncMusic,
        HelpMenuSyncPictures,
        HelpMenuSyncVideo,
        HelpMenuEncryptedMediaSync,
        HelpMenuEncryptedFiles,
        HelpMenuWifiSync,
        HelpMenuImportPictures,
        HelpMenuImportVideo,
        AboutDataSync,
        BackupRestore,
        WiFi,
        AboutmediaSync,
        MobileInternet,
        TurnOffWirelessSync,
        BluetoothConnection,
        AboutRemoteMediaSync,
        TroubleshootWiFi,
        DeviceNotConnected,
        ConfigureDeviceDefaultServices,
        SyncOrgData,
        /// <summary>
        /// SyncOrgDataLogLevel is 26, the last implicitly numbered member, so a new distinct topic
        /// belongs before the aliases.
        /// </summary>
        SyncOrgDataLogLevel,
        /// <summary>
        /// ImportVideos equals HelpMenuImportVideo, which is 13. Since values are shared,
        /// Enum.ToString on 13 may return either name.
        /// </summary>
        ImportVideos = HelpMenuImportVideo,
        /// <summary>
        /// DeviceConnection and TroubleShootConnection both resolve to 23, the value of
        /// DeviceNotConnected.
        /// </summary>
        DeviceConnection = DeviceNotConnected,
        TroubleShootConnection = DeviceNotConnected,
        AppEncryptedMedia = HelpMenuEncryptedMediaSync,
        DftpOverview = HelpMenuEncryptedMediaSync,
        EncryptedSystemFilesOnDrive = HelpMenuEncryptedFiles,
        EncryptedSystemFilesOnDrive_Media = HelpMenuEncryptedFiles,
        SetupVideoSync = HelpMenuSyncVideo,
        DiscoveryComputerPictures = HelpMenuSyncPictures,
        DiscoveryDevicePictures = HelpMenuImportPictures,
        UpdateDeviceOrPackageInvalid = HelpMenuUpdateDeviceSoftware,
        /// <summary>
        /// A member added without a value after this line would get 6 (SyncFailure is 5), colliding
        /// with HelpMenuSyncMusic.
        /// </summary>
        SyncFailure = HelpMenuSyncData
    }
}
