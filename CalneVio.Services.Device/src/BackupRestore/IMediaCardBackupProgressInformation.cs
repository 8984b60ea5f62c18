using System;
using CalneVio.Services.Common;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Phases of a media card backup, in the order they usually occur.
	/// </summary>
	public enum MediaCardBackupState
	{
		Initializing,
		CalculatingSize,
		Wiping,
		Constructing,
		Writing,
		WritingToTemporaryLocation,
		// Names the callers use.
		Status,
		Warning,
		Error,
		Complete
	}

	/// <summary>
	/// Progress of a media card backup, file by file.
	/// </summary>
	public interface IMediaCardBackupProgressInformation :
		IBackupProgressInformation,
		IProgressInformation
	{
		/// <summary>
		/// Gets the current filename that is being processed
		/// </summary>
		string Filename { get; }

		/// <summary>
		/// Gets the state of the operation
		/// </summary>
        MediaCardBackupState State { get;}

		/// <summary>
		/// Gets the total size of the media card backup
		/// </summary>
		UInt64 TotalSize { get; }

        /// <summary>
        /// Gets the total size of the file that is currently being processed
        /// </summary>
        UInt64 CurrentSize { get; }
    }
}
