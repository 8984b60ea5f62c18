/*
 * Backs up and restores a connected device's databases and, on request, its media card, and clears
 * device databases. Each public backup or restore overload forwards to BackupDeviceInternal or
 * RestoreDeviceInternal. The plain variants pass a null password and the encrypted ones pass the
 * caller's SecureString. Those methods handle the databases first, then, when the media-card flag
 * is set, handle the media card through a second file whose name
 * BackupFile.ConstructMediaCardFileName derives from the main filename, and combine both results
 * into one BackupRestoreResults. Database failures are logged but do not stop the media-card step,
 * and disposal by either path goes through ReleaseResources.
 */
using System;
using System.Collections.Generic;
using System.Security;

namespace CalneVio.Services.Device.BackupRestore
{
    internal partial class BackupRestoreDeviceService : InternalDeviceServiceValidator, IBackupRestoreDeviceService, IDisposable
    {
        private DeviceInternal m_device;
        /// <summary>
        /// Raw pointers: the garbage collector neither tracks nor frees what they point to.
        /// </summary>
        private unsafe DeviceDatabaseLoaderNotifyProxy* m_databaseLoaderProxy;
        private unsafe MediaCardLoaderNotifyProxy* m_mediaCardLoaderProxy;
        private unsafe DeviceDatabaseAccessNotifyProxy* m_databaseAccessProxy;
        private IDeviceBackupRestoreEventHandler m_eventHandler;
        private int m_isDisposed;

        ~BackupRestoreDeviceService()
        {
            // The finalizer reaches the same ReleaseResources call as Dispose. Dispose suppresses
            // it afterwards.
            Dispose(false);
        }

        /// <summary>
        /// This operation will save the Device Database as well as the Media Card of the device that is 
        /// connected through Serial or USB mode.
        /// </summary>
        public virtual IBackupRestoreResults BackupDevice(
                                                         List<IDeviceDatabaseInformation> listDatabase,
                                                         bool IncludeMediaCard, 
                                                         string filename)
        {
            // Forwards with a null password, which is all that separates a plain backup from
            // EncryptedBackupDevice.
            return BackupDeviceInternal(listDatabase, IncludeMediaCard, filename, null);
        }

        public virtual IBackupRestoreResults BackupDevice(
                                                         List<string> databaseNames,
                                                         bool IncludeMediaCard, 
                                                         string filename)
        {
            // Takes database names directly, skipping the conversion from
            // IDeviceDatabaseInformation.
            return BackupDeviceInternal(databaseNames, IncludeMediaCard, filename, null);
        }

        public virtual IBackupRestoreResults BackupDevice(
                                                         bool IncludeMediaCard, 
                                                         string filename)
        {
            // With no database list, forwards to the overload that takes only the media-card flag,
            // the filename and the password.
            return BackupDeviceInternal(IncludeMediaCard, filename, null);
        }

        /// <summary>
        /// This operation will restore the Device Database as well as the Media Card of the device that is 
        /// connected through Serial or USB mode.
        /// </summary>
        public virtual IBackupRestoreResults RestoreDevice(
                                                          bool IncludeMediaCard, 
                                                          string filename)
        {
            return RestoreDeviceInternal(IncludeMediaCard, filename, null);
        }

        public virtual IBackupRestoreResults EncryptedBackupDevice(
                                                                  List<IDeviceDatabaseInformation> listDatabase,
                                                                  bool IncludeMediaCard, 
                                                                  string filename, 
                                                                  SecureString password)
        {
            // Same path as the plain list overload; only the non-null password differs.
            return BackupDeviceInternal(listDatabase, IncludeMediaCard, filename, password);
        }

        public virtual IBackupRestoreResults EncryptedBackupDevice(
                                                                  bool IncludeMediaCard, 
                                                                  string filename, 
                                                                  SecureString password)
        {
            // Encrypted counterpart of the flag-and-filename overload, passing the caller's
            // password through.
            return BackupDeviceInternal(IncludeMediaCard, filename, password);
        }

        public virtual IBackupRestoreResults EncryptedRestoreDevice(
                                                                   bool IncludeMediaCard, 
                                                                   string filename, 
                                                                   SecureString password)
        {
            // Encrypted counterpart of RestoreDevice; the password is handed to the same internal
            // restore.
            return RestoreDeviceInternal(IncludeMediaCard, filename, password);
        }

        public virtual void ClearDeviceDatabase(
                                                IDeviceDatabaseInformation database)
        {
            List<IDeviceDatabaseInformation> lstDb = null;

            lstDb = new List<IDeviceDatabaseInformation>();
            // Wraps the single database in a one-element list so that the multi-database clear
            // handles it. A null argument becomes a list holding one null entry.
            lstDb.Add(database);

            ClearDeviceDatabases(lstDb);
        }

        public virtual bool IsDeviceSpaceSufficientForRestore(
                                                              List<IBackupDatabaseInformation> listRestoreDatabase)
        {
            return (true);
        }

        public static unsafe IMediaCardFileInformation CreateFileInformation(
                                                                            ushort* filename, 
                                                                            ushort* path, 
                                                                            long size, 
                                                                            long modifiedTime)
        {
            // Wraps the native filename and path pointers, with the size and modified time, into a
            // MediaCardFileInformation. The pointers must be valid for the duration of the call.
            return (new MediaCardFileInformation(filename, path, size, modifiedTime));
        }



        // Private methods

        private IBackupRestoreResults BackupDeviceInternal(
                                                          List<string> listDatabase,
                                                          bool includeMediaCard, 
                                                          string filename,
                                                          SecureString password)
        {
            IMediaCardBackupRestoreResults MediaCardResults = null;
            IDatabaseBackupRestoreResults DatabaseResults = null;

            MediaCardResults = null;

            // The log records only whether a password was supplied, never its content.
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::BackupRestore::BackupRestoreDeviceService::BackupDeviceInternal] Device Backup Requested [DatabaseList]. IncludeMediaCard: {0} Filename: {1} Password: {2}", includeMediaCard, filename, password != null ? "true" : "false");

            // Back up the databases
            DatabaseResults = BackupDatabasesInternal(listDatabase, filename, password);

            // A database failure is only logged. The media-card backup still runs, and the caller
            // reads both outcomes from the returned results.
            if (DatabaseResults.HasErrors)
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::BackupRestore::BackupRestoreDeviceService::BackupDeviceInternal] Error occured backing up device databases.");
            }
            // backup the media card if any
            MediaCardResults = null;
                
            // When the flag is false, MediaCardResults stays null and the combined result carries
            // no media-card part.
            if (includeMediaCard == true)
            {
                // The media-card file name comes from the same call RestoreDeviceInternal uses, so
                // a restore given the same filename looks in the matching file.
                MediaCardResults = BackupMediaCardInternal(BackupFile.ConstructMediaCardFileName(filename));
            }

            return (new BackupRestoreResults(DatabaseResults, MediaCardResults));
        }

        private IBackupRestoreResults RestoreDeviceInternal(
                                                           bool includeMediaCard, 
                                                           string filename, 
                                                           SecureString password)
        {
            IMediaCardBackupRestoreResults MediaCardResults = null;
            IDatabaseBackupRestoreResults DatabaseResults = null;

            MediaCardResults = null;

            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::BackupRestore::BackupRestoreDeviceService::RestoreDeviceInternal] Device Restore Requested. IncludeMediaCard: {0} Filename: {1} Password: {2}", includeMediaCard, filename, password != null ? "true" : "false");

            // Restore the database
            DatabaseResults = RestoreDatabasesInternal(filename, password);

            // Same order as backup: databases first, and a logged database failure does not block
            // the media-card restore.
            if (DatabaseResults.HasErrors)
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::BackupRestore::BackupRestoreDeviceService::RestoreDeviceInternal] Error occured restoring device databases.");
            }

            // store media card db backup file in the same directory
            MediaCardResults = null;
                
            if (includeMediaCard == true)
            {
                MediaCardResults = RestoreMediaCardInternal(BackupFile.ConstructMediaCardFileName(filename));
            }

            return( new BackupRestoreResults(DatabaseResults, MediaCardResults));
        }


        /// <summary>
        /// Converts the database list to names and hands them, with the native backup container, to
        /// the name-based overload. Unlike the file-based overload, it does no filename check.
        /// </summary>
        private unsafe IDatabaseBackupRestoreResults BackupDatabasesInternal(
                                                                            IBackupContainer* backupStorage,
                                                                            List<IDeviceDatabaseInformation> listDatabase)
        {
            List<string> lstDbNames = null;
            DeviceDatabaseInformation dbInfo = null;
            IDeviceDatabaseInformation information = null;

            dbInfo = null;

            // Make sure the service is initialized
            ValidateService();

            // The service is validated before the list is touched, so an uninitialised service
            // fails before any conversion.
            lstDbNames = new List<string>();

            foreach (IDeviceDatabaseInformation item in listDatabase)
            {
                information = item;
                // Each item must really be a DeviceDatabaseInformation; any other implementation
                // of the interface throws InvalidCastException here. A null list throws when
                // enumerated, and an empty list yields an empty name list.
                dbInfo = (DeviceDatabaseInformation)information;
                lstDbNames.Add(dbInfo.Name);
            }

            return BackupDatabasesInternal(backupStorage, lstDbNames);
        }


        private IDatabaseBackupRestoreResults BackupDatabasesInternal(
                                                                     List<IDeviceDatabaseInformation> listDatabase,
                                                                     string filename, 
                                                                     SecureString password)
        {
            List<string> lstDbNames = null;
            DeviceDatabaseInformation dbInfo = null;
            IDeviceDatabaseInformation information = null;

            dbInfo = null;

            // Make sure the service is initialized
            ValidateService();

            // Make sure that filename is not null or empty
            if ( filename == null || filename.Length == 0 )
            {
                // Checked after ValidateService and before any list conversion. A null or empty
                // filename throws ArgumentException naming the parameter.
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::BackupRestore::BackupRestoreDeviceService::BackupDatabasesInternal] Invalid input filename.  Length is 0");
                throw new ArgumentException("filename must not be empty", "filename");
            }

            lstDbNames = new List<string>();

            foreach (IDeviceDatabaseInformation item in listDatabase)
            {
                information = item;
                // The same cast rule applies as in the pointer overload: the item must be a
                // DeviceDatabaseInformation.
                dbInfo = (DeviceDatabaseInformation)information;
                lstDbNames.Add(dbInfo.Name);
            }

            // Hands the names, filename and password to the name-based database backup.
            return BackupDatabasesInternal(lstDbNames, filename, password);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is ignored; both paths release resources the same way.
            ReleaseResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
