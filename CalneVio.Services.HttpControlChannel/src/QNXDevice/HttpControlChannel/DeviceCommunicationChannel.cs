/*
 * Names the commands a device can be sent, the error codes a failed request reports, and whether
 * parameters go by GET or POST.
 */
using System.Net;
using System.Xml.XPath;
using CalneVio.Services.Logging;
using System.Security.Cryptography;


namespace CalneVio.Services.QNXDevice.HttpControlChannel
{
    public enum CommandType
    {
        GetDiscoveryInfo,
        ValidatePassword,
        GetAuthentication,
        SendChallengeData,
        BackupList,
        BackupStart,
        BackupStartActivity,
        BackupGetFile,
        BackupCheck,
        BackupEnd,
        GetDynamicProperties,
        RestoreStart,
        RestoreSendFile,
        RestoreEnd,
        UpdateStart,
        UpdateSendFile,
        UpdateGetProgress,
        UpdateEnd,
        Wipe,
        GetDeviceMetaData,
        // Names the callers use for the commands above.
        Device_Get_Dynamic_Properties = GetDynamicProperties,
        /// <summary>
        /// Each alias shares its target's value, so a switch cannot list both as cases, and
        /// ToString on that value may return either name.
        /// </summary>
        Security_Wipe_Device = Wipe,
        backupStatus = BackupList
    };

    public enum ErrorCode
    {
        /// <summary>
        /// Later members count up from here, so NoSrvResponse is 6001 and NetworkStreamNotWriteable
        /// is 6010.
        /// </summary>
        NotImplemented = 6000,
        NoSrvResponse,
        WebException,
        OtherException,
        InvalidParameters,
        InvalidContentType,
        InvalidXmlFormat,
        RegisteredListenerFailedOnWrite,
        RegisteredListenerFailedOnEos,
        RegisteredListenerFailedOnRead,
        NetworkStreamNotWriteable,
    }

    public enum ParamTransferMethod
    {
        Get,
        Post
    }
}
