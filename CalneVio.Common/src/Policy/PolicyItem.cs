/*
 * Identifiers of the policies read through IPolicySet. A member without an initializer takes the
 * previous value plus one, so None is 0, DevicePasswordCacheTimeout is 1 and ForceAppLoaderUpdate
 * is 20.
 */
namespace CalneVio.Common.Policy
{
    public enum PolicyItem
    {
        None = 0,
        DevicePasswordCacheTimeout,
        AllowDesktopAddins,
        AllowDeviceSwitch,
        DisableCheckforUpdatesLink,
        DisableMediaSynchronization,
        AllowExternalDeviceSoftwareServers,
        GenerateEncryptedBackupFiles,
        AllowGallaViaDesktopSoftwareStatistics,
        AllowIPModemapplication,
        MessagePrompt,
        AutoBackupEnabled,
        AutoBackupFrequency,
        AutoBackupIncludeAll,
        AutoBackupExcludeEmail,
        AutoSignature,
        ShowApplicationLoader,
        ForwardInCradle,
        AllowDisablingRNG,
        RandomSourceURL,
        ForceAppLoaderUpdate,
        /// <summary>
        /// The aliases down to Policy_AutoSignature share the value of the member they name; for
        /// example, AllowIPModemConnection equals AllowIPModemapplication at 9. A switch therefore
        /// cannot list both names as case labels, and ToString may return either name.
        /// </summary>
        AllowIPModemConnection = AllowIPModemapplication,
        BackupAutoEnabled = AutoBackupEnabled,
        BackupAutoFrequencyNDays = AutoBackupFrequency,
        DEVICE_AUTO_BACKUP_ENCRYPTION = GenerateEncryptedBackupFiles,
        DEVICE_AUTO_BACKUP_INCLUDE_ALL_DATA = AutoBackupIncludeAll,
        DEVICE_AUTO_BACKUP_EXCLUDE_EMAIL_DATA = AutoBackupExcludeEmail,
        CertSyncAllowDisablingRNG = AllowDisablingRNG,
        CertSyncRandomSourceURL = RandomSourceURL,
        DisableCheckForUpdatesLink = DisableCheckforUpdatesLink,
        EnableAddinSync = AllowDesktopAddins,
        ShellAllowDeviceSwitch = AllowDeviceSwitch,
        ShellPromptMessage = MessagePrompt,
        Policy_AutoSignature = AutoSignature,
        AllowHandheldBackup,
        AppLoaderAllowDeviceSoftwareUpdate,
        AppManagementDownloadable,
        MediaSync,
        MediaSync_Visibility,
        ShellDisableForceUpdate,
        Policy_BESDeviceSwitchAllowed
    }
}
