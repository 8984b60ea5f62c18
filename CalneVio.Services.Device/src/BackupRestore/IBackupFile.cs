using System;
using System.Security;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// FT_UNSUPPORT marks a file format this service cannot read.
	/// </summary>
	public enum BackupFileType
	{
		FT_UNSUPPORT,
		FT_IPD,
		FT_BBB_NESSUS,
		FT_BBB_QNX,
		// Names the callers use.
		Interchange = FT_IPD,
		NewFileBasedBackup = FT_BBB_NESSUS,
		QNXFileBasedBackup = FT_BBB_QNX,
		BACKUPFILE = FT_BBB_QNX
	}

	/// <summary>
	/// Call Load with the password before reading the other members, and Dispose when done.
	/// </summary>
	public interface IBackupFile : IDisposable
	{
		/// <summary>
		/// Loads information from backup file
		/// </summary>
		/// <param name="password">The password of the backup file</param>
		void Load(SecureString password);
		/// <summary>
		/// Gets the total number of records 
		/// </summary>
		UInt32 TotalRecords { get; }

		/// <summary>
		/// Gets whether the backup file has a media card backup
		/// </summary>
		bool HasMediaCardBackup { get; }

		/// <summary>
		/// Gets the media card backup information obejct
		/// </summary>
		IBackupMediaCardInformation MediaCard { get; }

		/// <summary>
		/// Gets the total size in bytes of the back file
		/// </summary>
		UInt64 Size { get; }

		/// <summary>
		/// Gets the collection of databases contained within the backup file
		/// </summary>
		IBackupDatabaseList Databases { get; }

		/// <summary>
		/// Gets the name of the device backup file
		/// </summary>
		string FileName { get; }

		/// <summary>
		/// Gets the type of backup file (IPD or BBB)
		/// </summary>
		BackupFileType FileType { get; }

		/// <summary>
		/// Gets whether the backup file is encrypted
		/// </summary>
		bool Encrypted { get; }

		/// <summary>
		/// OS version of the device the backup was taken from.
		/// </summary>
		string DeviceVersion { get; }
	}
}
