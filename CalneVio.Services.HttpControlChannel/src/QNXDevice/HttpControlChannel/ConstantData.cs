/*
 * Holds the fixed strings and numbers used to talk to the device over HTTP: page names, request
 * keys and values, content types, XML element and attribute names read from responses, error text,
 * timeouts and status codes. WebResultParser reads several of these, such as the error identifier,
 * error description and unknown tags, when it pulls values out of a response. Every member is a
 * const or a static readonly field, so the class holds no changing state and needs no order of
 * calls.
 */
using System;

namespace CalneVio.Services.QNXDevice.HttpControlChannel
{
    /// <summary>
    /// Public const values are copied into each assembly compiled against them, so a changed string
    /// or number reaches another assembly only after that assembly is rebuilt.
    /// </summary>
    public static class ConstantData
    {
        //Strings
        public const string strPageDiscovery = "discovery.cgi";
        public const string strPageLogin = "login.cgi";
        public const string strPageDynamicProperties = "dynamicProperties.cgi";
        public const string strPageBackup = "backup.cgi";
        /// <summary>
        /// Restore uses the same page text as backup; the two fields are separate, so either can
        /// change without the other.
        /// </summary>
        public const string strPageRestore = "backup.cgi";
        public const string strPageUpdate = "update.cgi";
        public const string strPageWipe = "wipe.cgi";

        /// <summary>
        /// Keys are the names in name/value pairs; strKeyApp has the same text as strValueApp, and
        /// only the role differs.
        /// </summary>
        public const string strKeyAction = "action";
        public const string strKeyApp = "app";
        public const string strKeyChallengeData = "challenge_data";
        public const string strKeyClient = "client";
        /// <summary>
        /// Name of the authentication cookie, not its value.
        /// </summary>
        public const string strKeyCookieAuth = "dtmauth";
        public const string strKeyDebug = "debug";
        public const string strKeyError = "error";
        public const string strKeyFile = "file";
        public const string strKeyFilePath = "filepath";
        /// <summary>
        /// Unlike the other keys, this one contains spaces, so form encoding would escape each
        /// space, for example as a plus sign.
        /// </summary>
        public const string strKeyGetDynamicProperties = "Get Dynamic Properties";
        public const string strKeyManifest = "Manifest";
        public const string strKeyMode = "mode";
        public const string strKeyOs = "os";
        public const string strKeyPassword = "passwd";
        public const string strKeyQuery = "query";
        public const string strKeyRequestVersion = "request_version";
        public const string strKeySessionTimeout = "session_timeout";
        public const string strKeySize = "size";
        public const string strKeyStatus = "status";
        public const string strKeyTotalSize = "totalsize";
        public const string strKeyType = "type";
        public const string strKeyUserName = "user";
        public const string strKeyWipe = "wipe";

        /// <summary>
        /// Values are mostly lowercase tokens; the capitalised ones below are compared against
        /// response text and must match its case.
        /// </summary>
        public const string strValueActivity = "activity";
        public const string strValueApp = "app";
        public const string strValueBar = "bar";
        public const string strValueCancel = "usercancel";
        /// <summary>
        /// The three MIME types cover XML bodies, form-encoded name=value pairs joined by
        /// ampersands, and raw binary data.
        /// </summary>
        public const string strValueContTypeXml = "text/xml";
        public const string strValueContTypeForm = "application/x-www-form-urlencoded";
        public const string strValueContTypeOctet = "application/octet-stream";
        public const string strValueDenied = "Denied";
        public const string strValueDtm = "dtm";
        /// <summary>
        /// The encryption type and version belong together; the version text equals strVersion and
        /// strProtocolVersion, but each field can change alone.
        /// </summary>
        public const string strValueEncryptType = "TORRORA_AES_CBC";
        public const string strValueEncryptVersion = "1.0";
        public const string strValueError = "error";
        public const string strValueErrorDtm = "dtmerror";
        public const string strValueFalse = "false";
        public const string strValueFull = "full";
        public const string strValueGetStatus = "getstatus";
        public const string strValueInstall = "install";
        public const string strValueList = "list";
        public const string strValueMedia = "media";
        public const string strValueOS = "os";
        public const string strValuePasswordChallenge = "PasswdChallenge";
        public const string strValueQnx = "QNX";
        public const string strValueQuick = "quick";
        public const string strValueReady = "Ready";
        public const string strValueResetRequired = "ResetRequired";
        public const string strValueRestore = "restore";
        public const string strValueSettings = "settings";
        public const string strValueSuccess = "success";
        public const string strValueSysError = "syserr";
        /// <summary>
        /// Form values use lowercase true and false, while XML content uses the capitalised True
        /// and False below. Ordinal string comparison is case-sensitive, so "true" does not equal
        /// "True".
        /// </summary>
        public const string strValueTrue = "true";
        public const string strValueUpdate = "update";
        /// <summary>
        /// Joins parts into one token; for example, "a" and "b" joined with it give "a_b".
        /// </summary>
        public const string strUriValueSep = "_";
        public const string strVersion = "1.0";
        public const string strValueXmlError = "Error";
        public const string strValueXmlFalse = "False";
        public const string strValueXmlSuccess = "Success";
        public const string strValueXmlTrue = "True";
        public const string strValueWindows = "windows";
        public const string strValueInProgress = "InProgress";




        /// <summary>
        /// Element names looked up in XML responses. GetElementsByTagName, as WebResultParser calls
        /// it, matches names exactly and case-sensitively, so "Error" and "error" are different
        /// tags.
        /// </summary>
        public const string strTagAlgorithmId = "Algorithm";
        public const string strTagApp = "App";
        public const string strTagApplicationFlashSize = "ApplicationFlashSize";
        public const string strTagArchive = "Archive";
        public const string strTagArchives = "Archives";
        public const string strTagAuthChallenge = "AuthChallenge";
        public const string strTagAuthentication = "Auth";
        public const string strTagBackup = "Backup";
        public const string strTagBackupCheck = "BackupCheck";
        public const string strTagBackupEnd = "BackupEnd";
        public const string strTagBackupGetFile = "BackupGet";
        public const string strTagBackupList = "BackupList";
        public const string strTagBackupStart = "BackupStart";
        public const string strTagBackupStartActivity = "BackupStartActivity";
        public const string strTagBatteryLevel = "BatteryLevel";
        public const string strTagGallaViaVersion = "GallaViaVersion";
        public const string strTagBoardSerialNumber = "BoardSerialNumber";
        public const string strTagCategories = "Categories";
        public const string strTagCategory = "Category";
        public const string strTagChallenge = "Challenge";
        public const string strTagClient = "Client";
        public const string strTagCount = "Count";
        public const string strTagCurrentNetwork = "CurrentNetwork";
        public const string strTagCounter = "ICount";
        public const string strTagDatabase = "Database";
        public const string strTagDatabases = "Databases";
        public const string strTagDataFlashSize = "DataFlashSize";
        public const string strTagDesktopCategory = "DesktopCategory";
        public const string strTagDisplayLocale = "DisplayLocale";
        public const string strTagLegalLocale = "LegalLocale";
        /// <summary>
        /// A few tags, such as this one, hwid and pin, are lowercase or use underscores; each must
        /// match the response text exactly.
        /// </summary>
        public const string strTagDeviceCharact = "device_characteristics";
        public const string strTagEncryption = "Encryption";
        /// <summary>
        /// "Error" is also the text of strValueXmlError, once as an element name and once as
        /// content.
        /// </summary>
        public const string strTagError = "Error";
        /// <summary>
        /// WebResultParser.extractXmlError reads this tag and the identifier tag below;
        /// extractXmlErrorID reads only the identifier.
        /// </summary>
        public const string strTagErrorDescript = "ErrorDescription";
        public const string strTagErrorId = "ErrorIdentifier";
        public const string strTagFailedAttempts = "FailedAttempts";
        public const string strTagFileType = "FileType";
        public const string strTagFreeApplicationSpace = "FreeApplicationSpace";
        public const string strTagGetDynamicProperties = "GetDynamicProperties";
        public const string strTagHasPassword = "HasPassword";
        public const string strTagHwid = "hwid";
        public const string strTagImei = "Imei";
        public const string strTagLocation = "Location";
        public const string strTagManisfest = "Manisfest";
        public const string strTagMedia = "Media";
        public const string strTagPhoneNumber = "PhoneNumber";
        public const string strTagPassword = "Pwd";
        public const string strTagPin = "pin";
        public const string strTagPlatform = "Platform";
        public const string strTagPlatformVersion = "PlatformVersion";
        public const string strTagQnxOSDevice = "QnxOSDevice";
        public const string strTagRadioName = "RadioName";
        public const string strTagRetriesRemaining = "RetriesRemaining";
        public const string strTagRestore = "Restore";
        public const string strTagRestoreEnd = "RestoreEnd";
        public const string strTagRestoreSendFile = "RestoreSend";
        public const string strTagRestoreStart = "RestoreStart";
        public const string strTagTorroraBBBck = "GallaVia_Backup";
        public const string strTagRadioSignalStrengthIndicator = "RadioSignalStrengthIndicator";
        public const string strTagReservedFlashSize = "ReservedFlashSize";
        public const string strTagTorroraTabletResp = "TorroraTabletResponse";
        public const string strTagSalt = "Salt";
        public const string strTagSize = "Size";
        public const string strTagScmBundleNumber = "ScmBundleNumber";
        public const string strTagSettings = "Settings";
        public const string strTagSmb = "Smb";
        public const string strTagSourceDevice = "SourceDevice";
        public const string strTagStatus = "Status";
        public const string strTagSuccess = "Success";
        public const string strTagTotalSize = "TotalSize";
        /// <summary>
        /// Fallback text that extractXmlError puts in its message when the identifier or
        /// description tag is missing.
        /// </summary>
        public const string strTagUnknown = "Unknown";
        public const string strTagUpdate = "Update";
        public const string strTagUpdateEnd = "UpdateEnd";
        public const string strTagUpdateStart = "UpdateStart";
        public const string strTagUpdateSend = "UploadSend";
        public const string strTagUpdateProgress = "UpdateProgress";
        public const string strTagUpTime = "UpTime";
        public const string strTagUser = "User";
        public const string strTagVersion = "Version";
        public const string strTagWipe = "Wipe";
        public const string strTagProgress = "Progress";
        public const string strTagHomeNpc = "HomeNpc";
        public const string strTagCurrentNpc = "CurrentNpc";
        public const string strTagCellId = "CellID";
        public const string strTagIccid = "Iccid";
        public const string strTagCellularStatus = "CellularStatus";
        public const string strTagSims = "Sims";
        public const string strTagSim = "Sim";
        public const string strTagEfgid1 = "Efgid1";
        public const string strTagImsi = "Imsi";
        public const string strTagMsisdn = "Msisdn";
        public const string strTagRadioVersion = "RadioVersion";
        public const string strTagPerimeters = "Perimeters";
        public const string strTagPersonalPerimeter = "PersonalPerimeter";
        public const string strTagGallaViaId = "Bbid";
        public const string strTagEcoId = "Ecoid";
        public const string strTagSlsAuthorizationToken = "SlsAuthorizationToken";
        public const string strTagCapabilities = "Capabilities";
        public const string strTagUpdatePatchTypesSupported = "UpdatePatchTypesSupported";
        public const string strTagUpdatePatchType = "PatchType";

        // Attributes
        public const string strAttrByteSize = "bytesize";
        public const string strAttrCount = "count";
        public const string strAttrDtmVersion = "dtmversion";
        public const string strAttrHardwareId = "hwid";
        public const string strAttrId = "id";
        public const string strAttrName = "name";
        public const string strAttrOsVersion = "osversion";
        public const string strAttrPin = "pin";
        public const string strAttrPlatform = "platform";
        public const string strAttrType = "type";
        public const string strAttrVersion = "version";

        /// <summary>
        /// Display names, capitalised and plural, unlike the lowercase request values of the same
        /// category.
        /// </summary>
        public const string strNameApp = "Applications";
        public const string strNameMedia = "Media";
        public const string strNameSettings = "Settings";

        /// <summary>
        /// Prefixes that tell whether an error message came from the desktop side or the device
        /// side.
        /// </summary>
        public const string strErrDtm = "[Desktop Error]";
        public const string strErrDevice = "[Device Error]";

        /// <summary>
        /// Fixed message texts for failures reported on the desktop side.
        /// </summary>
        public const string strErrCmdNotImplemented = "Command not implemented";
        public const string strErrNoSrvResponse = "Impossible to retrieve Response from the server";
        public const string strErrInvalidParameters = "Invalid parameters";

        /// <summary>
        /// Values for an XML declaration: version 1.0 and the UTF-8 encoding.
        /// </summary>
        public const string strXmlVersion = "1.0";
        public const string strXmlEncoding = "UTF-8";
        /// <summary>
        /// Text suited to an HTTP User-Agent header.
        /// </summary>
        public const string strUserAgent = "QNXWebClient";
        public const string strProtocolVersion = "1.0";

        // numeric constants
        public const int channelBufferSize = 131072;
        /// <summary>
        /// Both timeouts are in milliseconds; the whole-request limit of 150000 is five times the
        /// 30000 read/write limit.
        /// </summary>
        public const int readWriteTimeout = 30000;			// 30s
        public const int requestTimeout = 150000;			// 150s
        /// <summary>
        /// Kept as an int, unlike the version strings above.
        /// </summary>
        public const int requestVersion = 2;			// request version

        // Service
        public const int ErrorId = -1;				// could not communicate with Service
        public const int CancelId = -2;				// Cancel backup or restore

        public const int SucessId = 1;				// operation was successful

        /// <summary>
        /// Each value is cast to char on its own, so the array holds three chars in the range 0x80
        /// to 0xFF, not one decoded character. It matches only text in which each byte became one
        /// char.
        /// </summary>
        public static readonly char[] utf8FilePrefix = new char[]{
            (char) 0xef,
            (char) 0xbb,
            (char) 0xbf};

    }
}
