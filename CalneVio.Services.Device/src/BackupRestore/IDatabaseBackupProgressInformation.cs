using System;
using CalneVio.Services.Common;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Record counts let a caller show progress for one database, for example record 40 of 200 is
	/// 20 percent.
	/// </summary>
	public interface IDatabaseBackupProgressInformation :
		IBackupProgressInformation,
		IProgressInformation
	{
		/// <summary>
		/// Gets the database name
		/// </summary>
		string DatabaseName {get;}

		/// <summary>
		/// Gets the current percent complete of the selected database
		/// </summary>
		float DatabaseProgress {get;}

		/// <summary>
		/// Gets the total amount of records for the selected database
		/// </summary>
		UInt32 TotalDatabaseRecords {get;}

        /// <summary>
        /// Gets the current record being backed up for the selected database          
        /// </summary>
        UInt32 CurrentDatabaseRecord { get; }
	}
}
