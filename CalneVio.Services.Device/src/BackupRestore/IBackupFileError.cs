using System;
using System.Security;
using Torrora.Common.Filesystem;


namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// OutOfDiskSpace is the only error listed.
	/// </summary>
	public enum BackupFileError
	{
		OutOfDiskSpace,
		// Names the callers use.
		UNKNOWN_ERROR
	}

	/// <summary>
	/// Reply from HandleRecoverableBackupFileError that tells the service how to continue.
	/// </summary>
	public enum BackupFileErrorResponse
	{
        Retry,
        Continue,
        Cancel,
        // Names the callers use.
        eRetry = Retry,
        eFail = Cancel,
        Abort = Cancel
	}

	/// <summary>
	/// Details passed to the recoverable backup file error callback.
	/// </summary>
	public interface IBackupFileError
	{
		/// <summary>
		/// Gets the error that occurred
		/// </summary>
		BackupFileError Error { get; }

		/// <summary>
		/// Gets the name of the file attempted to be written
		/// </summary>
		String FileName {get;}

		/// <summary>
		/// Gets the drive info (target path's drive)
		/// </summary>
		ISystemDriveInfo DriveInfo {get;} 
	}
}
