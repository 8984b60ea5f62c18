namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Represents the results of a backup/restore operation.
	/// </summary>
	public interface IBackupRestoreResults
	{
		/// <summary>
		/// Returns the IDatabaseBackupRestoreResults for the databases.
		/// </summary>
		IDatabaseBackupRestoreResults DatabaseResults { get; }

		/// <summary>
		/// Gets the IMediaCardBackupRestoreResults for the media card.
		/// </summary>
		IMediaCardBackupRestoreResults MediaCardResults { get;}

        /// <summary>
        /// Gets the IDeviceImageBackupRestoreResult for the device image.
        /// </summary>
        IDeviceImageBackupRestoreResults  DeviceImageResults { get;}

		/// <summary>
		/// Determines whether any content failed to backup or restore. This member
		/// is really for convience and may appear to be redundant when obtaining
		/// the results of the process. To determine definitive results of all the
		/// data that was backed up or restored, examine the object returned from
		/// DatabaseResults and MediaCardResults.
		/// 
		/// The status of any individual item will also be present in the IProgress
		/// callback functions. Poorly written code, however, may obscure that
		/// handling and therefore the user may miss out on status of individual
		/// items as they are processed.
		/// 
		/// If no content was backed up or restored, this function shall return false.
		/// </summary>
		bool HasErrors { get; }

		ICategoryResults CategoryResults { get; }
   	}
}
