/*
 * Error vocabulary for backup, restore and wipe work: error codes, operation kinds, and an
 * exception that carries one error code fixed at construction. Implicit members count up from
 * zero, and each alias shares its target's value. Aliases therefore compare equal to their targets
 * but cannot be separate case labels in one switch.
 */
namespace CalneVio.Services.Device.BackupRestore
{
	public enum BackupRestoreErrorCode
	{
		None,
		InternalError,
		ProtocolError,
		DeviceDataInvalid,
		InputDataInvalid,
		DatabaseInvalid,
		DeviceCommandNotSupported,
		ConnectionError,
		UserCancelledOperation,
		InputDatabaseNotFound,
		UnsupportedEncoding,
		CleanFailed,
		LocalDiskFull,
		EncryptionPasswordRequired,
		BackupEnecryptionFailed,
		BackupDecryptionFailed,
		RestoreFileCorrupted,
		BackupRestoreNeedBBID,
		FileOpenFailed,
		DeviceErrorInvalidData,
		DeviceErrorUnknownCommand,
		DeviceErrorUnknownDatabase,
		DeviceErrorOutOfMemory,
		DeviceErrorOperationCancelled,
		DeviceErrorInvalidProtocol,
		DeviceErrorInvalidPassword,
		DeviceError,
		MediaCardCommunicationError,
		MediaCardNotAvailable,
		MediaCardBackupCreateFailed,
		MediaCardBackupReadFailed,
		MediaCardDeviceInMtpMode,
		MediaCardDiskFull,
		OsUpdateRequired,
		NotImplemented,
		Error,
		// Names the callers use.
		CommonOpDeviceNotEnoughSpace,
		DATABASE_NO_RECORD,
		DATABASE_CREATE_ERROR,
		USB_TRANSPORT_NOT_SUPPORT,
		MEDIA_CARD_NOT_EMPTY,
		VERSION_MISMATCH,
		ARCHIVE_NOT_EXISTED,
		CROSS_DEVICE_NOT_ALLOWED,
		DEVICE_REBOOT_REQUIRED,
		DBComparisonMismatch,
		EMMCDOAReformatRequired,
		CustomBackupUnable,
		FailedLockDevice,
		UnableToLoadBackupCategory,
		/// <summary>
		/// Every member from here down reuses an earlier value, so adding an implicitly numbered
		/// member above this point shifts the later implicit numbers while each alias stays matched
		/// to its target.
		/// </summary>
		INTERNAL_ERROR = InternalError,
		BBID_REQUIRED = BackupRestoreNeedBBID,
		BbidNeeded = BackupRestoreNeedBBID,
		/// <summary>
		/// These three alias UserCancelledOperation (8) only; DeviceErrorOperationCancelled (23) is
		/// a separate value and does not compare equal to them.
		/// </summary>
		Cancelled = UserCancelledOperation,
		OperationCancelled = UserCancelledOperation,
		USER_CANCEL = UserCancelledOperation,
		OUT_OF_SPACE = LocalDiskFull,
		INSUFFICIENT_SPACE = LocalDiskFull,
		/// <summary>
		/// Equals LocalDiskFull (12), whereas CommonOpDeviceNotEnoughSpace above is a distinct
		/// value (36).
		/// </summary>
		CommonOpNotEnoughSpaceFailed = LocalDiskFull,
		DECRYPTION_FAILURE = BackupDecryptionFailed,
		MEDIA_CARD_ERROR = MediaCardCommunicationError,
		MEDIA_CARD_NOT_PRESENT = MediaCardNotAvailable,
		MEDIA_CARD_INVALID_OPERATION_ON_WRITE = MediaCardBackupCreateFailed,
		MEDIA_CARD_INVALID_OPERATION_ON_READ = MediaCardBackupReadFailed,
		CommonOpFileLoadFailed = FileOpenFailed,
		CorruptFileInvalidPackage = RestoreFileCorrupted,
		InvalidBackupPackage = RestoreFileCorrupted,
		CommonOpNotSupported = DeviceCommandNotSupported,
		CommonOpInvalidParameters = InputDataInvalid
	}

	public enum BackupRestoreOperation
	{
		Backup,
		Restore,
		Wipe,
		// Names the callers use.
		MediaCardMigration
	}

	public class BackupRestoreException : DeviceServiceException
    {
        BackupRestoreErrorCode _errorCode;

        public BackupRestoreException(string err, BackupRestoreErrorCode error) : base(err)
        {
            _errorCode = error;
        }

        public BackupRestoreErrorCode ErrorCode
        {
            get { return _errorCode; }
        }
    }
}
