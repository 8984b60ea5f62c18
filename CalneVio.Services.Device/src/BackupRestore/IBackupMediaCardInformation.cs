using System;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Provides summary information about the media card backup.
	/// </summary>
	public interface IBackupMediaCardInformation
	{
		/// <summary>
		/// Gets the total size of the backup media in bytes
		/// </summary>
		UInt64 TotalSize { get; }

		/// <summary>
		/// Gets the total number of files
		/// </summary>
		UInt32 TotalFiles { get; }
	}
}
