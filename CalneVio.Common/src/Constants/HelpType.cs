/*
 * Enumerates help topics by name. Members get implicit values from zero in declaration order, so
 * inserting one mid-list shifts the numbers of every later member, which matters wherever values
 * are stored or compared as numbers.
 */
namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Define all help topics in this enum
    /// </summary>
    public enum HelpType
    {
        MainHelp,

        SwitchDevices,

        DragAndDrop,

        RemoteFileAccess,
        TwoWayMediaSync,

        WiFiMediaSync,

        AboutDataSync,

        AboutmediaSync,

        DeviceNotConnected,

        DataMigration,

        WipeDevice,

        SimCardSwitch,

        MissingMedia,

        TroubleshootWiFi,

        AboutRemoteMediaSync,

        HelpMenuEncryptedMediaSync,

        SyncOrgDataLogLevel,

        ConfigureDeviceDefaultServices,

        SyncOrgData,

        TurnOffWirelessSync,

        DeleteLocalContacts
    }
}
