namespace CalneVio.Common.Policy
{
    public enum PolicyItem
    {
        /// <summary>
        /// None is zero and so is the default; it does not stand for a real policy.
        /// </summary>
        None = 0,
        /// <summary>
        /// The enum values are implicit, so inserting a member shifts every later value.
        /// </summary>
        DevicePasswordCacheTimeout,
        AllowDesktopAddins,
        AllowDeviceSwitch,
        DisableCheckforUpdatesLink,
        DisableMediaSynchronization,
        AllowExternalDeviceSoftwareServers,
        GenerateEncryptedBackupFiles,
        /// <summary>
        /// Numbering is positional, so any stored or compared integer values would change if
        /// members were reordered.
        /// </summary>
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
    }
}
