using System;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Represents an out-of-disk-space related error during backup/restore/ipd encryption/decryption.
	/// </summary>
	public interface IBackupFileInsufficientSpaceError : IBackupFileError
	{
		/// <summary>
		/// Gets the required size in bytes
		/// </summary>
		UInt64 SpaceRequired { get; }

		/// <summary>
		/// Gets the available space in bytes
		/// </summary>
		UInt64 SpaceAvailable { get; }
	}
}
