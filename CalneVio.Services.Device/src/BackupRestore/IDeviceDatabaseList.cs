using System;
using System.Collections.Generic;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Provides access to a dictionary of IDeviceDatabaseInformation objects
	/// </summary>
	public abstract class IDeviceDatabaseList : Dictionary<string, IDeviceDatabaseInformation>
	{
		/// <summary>
		/// Total records to backup
		/// </summary>
		public abstract UInt32 TotalRecords { get; }
    }
}
