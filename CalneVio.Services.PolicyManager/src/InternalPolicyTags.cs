/*
 * Flag values, one distinct bit each, used as keys of the blob parser's tag table and as bits of
 * InternalPolicyManager's shared policy state. Members combine with bitwise OR, and None is the
 * empty set.
 */
using System;

namespace CalneVio.Services.PolicyManager
{
    [FlagsAttribute]
    public enum InternalPolicyTags
    {
        None = 0,
        DevicePasswordCacheTimeout = 0x1,
        AllowDesktopAddins = 0x2,
        AllowDeviceSwitch = 0x4,
        DisableCheckforUpdatesLink = 0x8,
        OverrideCheckforUpdatesURL = 0x10,
        DisableMediaSynchronization = 0x20,
        AllowExternalDeviceSoftwareServers = 0x40,
        GenerateEncryptedBackupFiles = 0x80,
        AllowGallaViaDesktopSoftwareStatistics = 0x100,
        AllowIPModemapplication = 0x200,
        DataSynchronization = 0x400,
        ManageApplications = 0x800,
        BESIntegration = 0x1000,
        IPModem = 0x2000,
        HomeScreen = 0x4000,
        MessagePrompt = 0x8000,
        AutoBackupEnabled = 0x10000,
        AutoBackupFrequency = 0x20000,
        AutoBackupIncludeAll = 0x40000,
        AutoBackupExcludeEmail = 0x80000,
        AutoSignature = 0x100000,
        ShowApplicationLoader = 0x200000,
        ForwardInCradle = 0x400000,
        AllowDisablingRNG = 0x800000,
        CertSyncSubPolicyGroup = 0x1000000,
        RandomSourceURL = 0x2000000,
        ForceAppLoaderUpdate =  0x4000000,
        /// <summary>
        /// Marks the generic sub-policy group, whose entries the parser reads as nested items; it
        /// has no PolicyItem of its own.
        /// </summary>
        SubPolicyGroup = 0x40000000
    }
}
