using CalneVio.Services.Common;

namespace CalneVio.Services.Device.BackupRestore
{
    /// <summary>
    /// Callbacks the backup and restore service uses for progress, for user decisions and for
    /// recoverable errors.
    /// </summary>
    public interface IDeviceBackupRestoreEventHandler
	{
		/// <summary>
		/// Gets the delegate for the database backup/restore process to update progress
		/// </summary>
		HandleProgressDelegate DatabaseProgress{get;}

		/// <summary>
		/// Gets the delegate for the media card backup/restore process to update progress
		/// </summary>
        HandleProgressDelegate MediaCardProgress{get;}	

        /// <summary>
        /// Gets the delegate for the database clear backup/restore process to update progress
        /// </summary>
        HandleProgressDelegate ClearDatabaseProgress { get; }

        /// <summary>
        /// Gets the delegate for the device image backup/restore process to update progress
        /// </summary>
        HandleProgressDelegate DeviceImageProgress { get; }

        /// <summary>
        /// Gets the delegate for the initialization portion of the backup/restore process to update progress
        /// </summary>
        HandleProgressDelegate InitializationProgress { get; }

		/// <summary>
		/// This notification is used when media card backup restore may be needed.
		/// Perform necessary action to allow backup restore device service to continue with media card
		/// backup restore. Calling process for the client to prepare mass store volume to be mounted, etc.
		/// Returns true to continue, false to terminate.
		/// </summary>
		bool RequestSwitchToExternalMediaCard();

		/// <summary>
		/// Recoverable error responses to the backup method calls.
		/// </summary>
		MediaCardFileErrorResponse HandleFileOperationFailed(BackupRestoreOperation operation, IMediaCardFileInformation file);
		/// <summary>
		/// Return true to replace currentFile with newFile.
		/// </summary>
		bool HandleFileOverwrite(IMediaCardFileInformation currentFile, IMediaCardFileInformation newFile);
		/// <summary>
		/// The reply decides whether the failed write is retried, skipped or the run cancelled.
		/// </summary>
		BackupFileErrorResponse HandleRecoverableBackupFileError(IBackupFileError errorInfo);
		
		/// <summary>
		/// Notification that a restore operation has completed successfully, and that
        /// if the type is RestoreRebootType.AutoReboot, that the device will restart
        /// in 10 seconds. This can be used to inform the user that they will no longer
        /// need to leave up the device, when they need to restart.
		/// </summary>
		void HandleDeviceRebootOnRestoreCompleteNotification(RestoreRebootType type);
	}
}
