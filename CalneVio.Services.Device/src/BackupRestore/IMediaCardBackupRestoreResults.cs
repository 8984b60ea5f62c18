using System;
using System.Collections.Generic;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// One entry per file. HasErrors is false when no media card data was processed.
	/// </summary>
	public interface IMediaCardBackupRestoreResults : IEnumerable<IMediaCardBackupRestoreResult>
	{
		/// <summary>
		/// Determines whether the media card backup/restore had any files that failed to be
		/// backed up or restored. This member is really for convience and may appear to be
		/// redundant when obtaining the results of the process. To determine definitive
		/// results of all the files that were backed up or restored, examine the object returned
		/// from IBackupRestoreResults.MediaCardResults.
		/// 
		/// The status of any individual files will also be present in the IProgress
		/// callback function of the IMediaCardProgress in IDeviceBackupRestoreEventHandler.
		/// Poorly written code, however, may obscure that handling and therefore the
		/// user may miss out on status of individual files as they are processed.
		/// 
		/// If the restore was executed with no media card data, this member shall return
		/// false no matter the actual state or data on the device.
		/// </summary>
		bool HasErrors { get; }   
	}
}
