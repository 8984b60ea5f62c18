using System.Collections.Generic;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// One entry per database. HasErrors is false when no database was processed.
	/// </summary>
	public interface IDatabaseBackupRestoreResults : IEnumerable<IDatabaseBackupRestoreResult>
	{
		/// <summary>
		/// Determines whether the database backup/restore failed for any reason. This
		/// member is really for convience and may appear to be redundant when obtaining
		/// the results of the process. To determine definitive results of all the
		/// records were backed up or restored, examine the object returned from
		/// IBackupRestoreResults.DatabaseResults.
		/// 
		/// The status of individual records will also be present in the IProgress
		/// callback function of the IDatabaseProgress in IDeviceBackupRestoreEventHandler.
		/// Poorly writed code, however, may obscure that handling and therefore the
		/// user may miss out on status of individual records as they are processed.
		/// 
		/// If the restore was executed with no databases it is assumed a true value, no
		/// errors, and no this member shall return false.
		/// </summary>
		bool HasErrors { get; }
	}
}
