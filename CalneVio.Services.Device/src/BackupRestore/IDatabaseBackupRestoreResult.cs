using System;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Result for one database. FailedRecords plus SuccessfulRecords counts the records that were
	/// attempted.
	/// </summary>
	public interface IDatabaseBackupRestoreResult
	{
        /// <summary>
        /// Gets the name of the database
        /// </summary>
        string Name {get;}


        /// <summary>
        /// Gets the flag that determines if there was an encoding issue while performing
        /// the operation.
        /// </summary>
        bool EncodingError {get;}

        /// <summary>
        /// Gets the total number of records that failed to be backed up/restored from the 
        /// database
        /// </summary>
        UInt32 FailedRecords {get;}

        /// <summary>
        /// Gets the total number of records that were backed up/restored from
        /// the database successfully.
        /// </summary>
        UInt32 SuccessfulRecords {get;}
	}
}
