/// <summary>
/// Enumerates error codes for device backup and restore; each member carries an explicit value, so
/// the numbers, not declaration order, identify an error.
/// </summary>
public enum BackupRestoreDeviceErrorCode
{
    ErrorFileCorrupted = 0x1009,
    ErrorRestore = 0x1000,
    ErrorEnd = 0x800,
    ErrorCrc = 0x400,
    ErrorGet = 0x200,
    ErrorInit = 0x100,
    ErrorBBIDAUTH = 0xf,
    ErrorNeedBBID = 0xe,
    ErrorWipe = 0xd,
    ErrorRead = 0xc,
    ErrorWrite = 0xb,
    ErrorNoFile = 0xa,
    ErrorArchive = 9,
    ErrorCommand = 8,
    ErrorBackupCookie = 7,
    ErrorCookieClient = 6,
    ErrorUpdState = 5,
    UserCancel = 4,
    ErrorSession = 3,
    ErrorState = 2,
    NoAuthentication = 1,
}
