namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Reason codes carried by BackupRestoreException. None is the first member, so an unset code
	/// reads as None.
	/// </summary>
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
		Error
	}

	/// <summary>
	/// The kind of work being reported in backup progress and in file-error callbacks.
	/// </summary>
	public enum BackupRestoreOperation
	{
		Backup,
		Restore,
		Wipe
	}

	/// <summary>
	/// Backup and restore failure. Callers should branch on ErrorCode rather than on the message
	/// text.
	/// </summary>
	public class BackupRestoreException : DeviceServiceException
    {
        BackupRestoreErrorCode _errorCode;

        /// <summary>
        /// Both values are required, so every instance carries a reason code.
        /// </summary>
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
