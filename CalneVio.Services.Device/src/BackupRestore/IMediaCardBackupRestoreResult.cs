namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Same choices as BackupFileErrorResponse, returned for media card file failures.
	/// </summary>
	public enum MediaCardFileErrorResponse
	{
		Retry,
		Continue,
		Cancel,
		// Names the callers use.
		eAbort = Cancel,
		Abort = Cancel
	}

	/// <summary>
	/// Result for one media card file.
	/// </summary>
	public interface IMediaCardBackupRestoreResult
	{
		/// <summary>
		/// Gets the fully qualified file name
		/// </summary>
		string Filename { get; }

		/// <summary>
		/// Gets whether the file was backed up or restored successfully
		/// </summary>
		bool Succeeded { get; }
    }
}
