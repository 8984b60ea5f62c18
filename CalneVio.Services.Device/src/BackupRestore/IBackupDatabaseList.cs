using System;
using System.Collections.Generic;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Provides access to a dictionary of IBackupDatabaseInformation objects
	/// </summary>
	public abstract class IBackupDatabaseList : Dictionary<string, IBackupDatabaseInformation>
	{
        /// <summary>
        /// Total number of records for all databases.
        /// </summary>
        public abstract UInt32 TotalRecords { get; }
    }
}
