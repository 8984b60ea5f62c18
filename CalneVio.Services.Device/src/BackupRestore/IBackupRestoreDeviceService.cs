using System; 
using System.Collections.Generic;
using System.Security;
using CalneVio.Services.Device.DeviceReboot;
namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Values are bit flags (1, 2, 4) so they can be combined. DT_NONE is 0.
	/// </summary>
	public enum BackupDataType
	{
		DT_NONE				= 0x00, // no database
		DT_BBJVM_DATABASE	= 0x01, // BBJVM database
		DT_QNX_CATEGORY	    = 0x02, // all QNX stuff in database
		DT_DEVICESTORAGE	= 0x04, // Store and restore data from a specific location into or out of internal device storage.
		// Names the callers use (CalneVio.BackupRestore's BackupFileDataType).
		TYPE_DATABASE = DT_BBJVM_DATABASE,
		TYPE_DEVICE_IMAGE = DT_QNX_CATEGORY,
		TYPE_MASSSTORAGE = DT_DEVICESTORAGE,
	}

	/// <summary>
	/// Tells HandleDeviceRebootOnRestoreCompleteNotification whether the device will restart.
	/// </summary>
	public enum RestoreRebootType
	{
		NoReboot,
		AutoReboot,
		// Names the callers use.
		None = NoReboot,
		eNoReboot = NoReboot
	}

    /// <summary>
    /// Provides access to backup and restore functionality of the device
    /// </summary>
    public interface IBackupRestoreDeviceService : IDisposable
	{
		/// <summary>
		/// Backup the device with default parameters
		/// </summary>
		/// <param name="includeMediaCard">Indicates if media card should included in the backup</param>
		/// <param name="filename">File name to backup the device to</param>
		/// <returns>The result of the backup operation</returns>
		IBackupRestoreResults BackupDevice(bool includeMediaCard, string filename);

		/// <summary>
		/// Restore the device with default parameters
		/// </summary>
		/// <param name="includeMediaCard">Indicates if media card should be restore to the device</param>
		/// <param name="filename">File name to restore the device from</param>
		/// <returns>The result of the restore operation</returns>
		IBackupRestoreResults RestoreDevice(bool includeMediaCard, string filename);

		/// <summary>
		/// Backup the device with default parameters
		/// </summary>
		/// <param name="includeMediaCard">Indicates if media card should included in the backup</param>
		/// <param name="filename">File name to backup the device to</param>
		/// <param name="password">Password to protect the backup</param>
		/// <returns>The result of the backup operation</returns>
		IBackupRestoreResults EncryptedBackupDevice(bool includeMediaCard, string filename, SecureString password); 

		/// <summary>
		/// Restore the device with default parameters
		/// </summary>
		/// <param name="includeMediaCard">Indicates if media card should be restore to the device</param>
		/// <param name="filename">File name to restore the device from</param>
		/// <param name="password">Password to access backup protected string</param>
		/// <returns>The result of the restore operation</returns>
		IBackupRestoreResults EncryptedRestoreDevice(bool includeMediaCard, string filename, SecureString password);

		/// <summary>
		/// List the device database that can be backed up.
		/// </summary>
		/// <returns>Collection of database name</returns>
		IDeviceDatabaseList DeviceDatabases();

		/// <summary>
		/// Clear the device database.
		/// The device database must support DBF_ALLOW_WIPE
		/// </summary>
		/// <param name="database">The database that should be erased</param>
		void ClearDeviceDatabase(IDeviceDatabaseInformation database);

        /// <summary>
        /// Clears the device databases.
        /// The device database must support DBF_ALLOW_WIPE
        /// </summary>
        void ClearDeviceDatabases(List<IDeviceDatabaseInformation> listDatabase);

		/// <summary>
		/// Erase all data on the internal device storage.
		/// </summary>
		IBackupRestoreResults ClearInternalMediaCard();

		/// <summary>
		/// Backup the device specified by the parameters.
		/// </summary>
		/// <param name="listDatabase">List of databases that are to be backed up </param>
		/// <param name="includeMediaCard">Whether to backup the media card or not</param>
		/// <param name="filename">The name of the backup file</param>
		/// <returns>The progress information of the backup process</returns>
		IBackupRestoreResults BackupDevice(List<IDeviceDatabaseInformation> listDatabase, bool includeMediaCard, string filename);

		/// <summary>
		/// Restore the device from the backup specified by the parameters
		/// </summary>
		/// <param name="listDatabase">List of databases that are to be restored</param>
		/// <param name="mediaCardBackup">The media card backup to restore, if any</param>
		/// <param name="filename">The name of the file to restore the device from</param>
		/// <param name="password">The password of the backup filemne</param>
		/// <returns>The result of the restore operation</returns>
		IBackupRestoreResults RestoreDevice(List<IBackupDatabaseInformation> listDatabase, IBackupMediaCardInformation mediaCardBackup, string filename, SecureString password);

		/// <summary>
		/// Backup the device specified by the parameters.
		/// </summary>
		/// <param name="listDatabase">List of databases that are to be backed up </param>
		/// <param name="includeMediaCard">Whether to backup the media card or not</param>
		/// <param name="filename">The name of the backup file</param>
		/// <param name="password">The password to protect the backup file</param>
		/// <returns>The progress information of the backup process</returns>
		IBackupRestoreResults EncryptedBackupDevice(List<IDeviceDatabaseInformation> listDatabase, bool includeMediaCard, string filename, SecureString password);

	
		/// <summary>
		/// Determines whether the device can be restored without moving files to a temporary location for later restoration.
		/// </summary>
		bool IsDeviceSpaceSufficientForRestore(List<IBackupDatabaseInformation> listRestoreDatabase);

		// Members the callers use.

		/// <summary>
		/// Applications installed on the device.
		/// </summary>
		IInstalledAppList InstalledApplications();

		/// <summary>
		/// As RestoreDevice; rebootService receives the service to wait for the reboot with.
		/// </summary>
		IBackupRestoreResults RestoreDevice(List<IBackupDatabaseInformation> listDatabase, IBackupMediaCardInformation mediaCardBackup, string filename, SecureString password, ref IDeviceRebootService rebootService);

		/// <summary>
		/// Migrates the databases of an older backup file onto the device; rebootService receives the service to
		/// wait for the reboot with.
		/// </summary>
		IMigrationResults MigrateDevice(Dictionary<string, IDatabaseInformation> databases, bool includeMediaCard, string filename, SecureString password, ref IDeviceRebootService rebootService);
    }
}
