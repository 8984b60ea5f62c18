/*
 * Drives backup, restore, migration and clearing of a device's databases and its internal media
 * card through native handles, turning native error codes into BackupRestoreException with a
 * mapped error code. Database work runs a freshly created loader inside RunLoader, which copies
 * the native per-database results into managed lists and releases the native objects; a backup
 * container is saved only after the loader succeeds. Media-card work goes through RunMediaCard,
 * which resets the shared m_mediaCardResults list that FileCompleted fills while the native call
 * runs. Progress callbacks reach the event handler, and m_clearing decides which handler a
 * database progress report goes to. BackupFileLoader recognises image files and reads their
 * description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CalneVio.Services.Common;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device.DeviceReboot;
using CalneVio.Services.Device.HandheldAgent;
using NativeDevice;
using NativeIDevice = desktop_device_connection.IDevice;

namespace CalneVio.Services.Device.BackupRestore
{
    /// <summary>
    /// Backup, restore and clear of the device's databases and media card through the native backup
    /// group: a backup container (the image file), the database loader that fills and empties it,
    /// and the media-card backup. Progress comes back through the loader proxies.
    /// </summary>
    internal unsafe partial class BackupRestoreDeviceService : IDeviceDatabaseLoaderNotify.Calls, internal_sd_backup_notify.Calls
    {
        /// <summary>
        /// Filled by FileCompleted during one media-card run; RunMediaCard replaces it with a new
        /// list before each run, so files from an earlier run are not mixed in, and
        /// MediaCardResults hands this same list to the result object.
        /// </summary>
        private List<IMediaCardBackupRestoreResult> m_mediaCardResults;

        internal BackupRestoreDeviceService(IDeviceServiceValidator serviceValidator, DeviceInternal device, IDeviceBackupRestoreEventHandler eventHandler)
            : base(serviceValidator)
        {
            m_device = device;
            m_eventHandler = eventHandler;
            // The proxies wrap this instance (or a do-nothing notify for database access) so
            // native code can call back into the explicit interface methods below; they stay alive
            // until ReleaseResources.
            m_databaseLoaderProxy = NativeProxy.Create<DeviceDatabaseLoaderNotifyProxy>(this);
            m_mediaCardLoaderProxy = NativeProxy.Create<MediaCardLoaderNotifyProxy>(this);
            m_databaseAccessProxy = NativeProxy.Create<DeviceDatabaseAccessNotifyProxy>(new DatabaseAccessNotify());
        }

        private void ReleaseResources()
        {
            // Exchange returns the previous flag, so only the first caller sees 0 and releases the
            // proxies; any later call returns at once instead of releasing them a second time.
            if (Interlocked.Exchange(ref m_isDisposed, 1) != 0)
            {
                return;
            }

            NativeProxy.Release(m_databaseLoaderProxy);
            NativeProxy.Release(m_mediaCardLoaderProxy);
            NativeProxy.Release(m_databaseAccessProxy);
            m_databaseLoaderProxy = null;
            m_mediaCardLoaderProxy = null;
            m_databaseAccessProxy = null;
        }

        /// <summary>
        /// Notify target for opening database access; it ignores disconnection, since
        /// DeviceDatabases only needs some notify object to pass.
        /// </summary>
        private sealed class DatabaseAccessNotify : IDeviceDatabaseAccessNotify.Calls
        {
            public void HandleDisconnected() { }
        }

        /// <summary>
        /// Loaders, database access and media-card objects are created through this property, so
        /// ValidateService runs before each use of the raw device pointer.
        /// </summary>
        private NativeIDevice* RawDevice
        {
            get
            {
                ValidateService();
                return m_device.RawDevice;
            }
        }

        /// <summary>
        /// Copies the secure string into unmanaged memory to read it as a managed string; the
        /// finally zeroes and frees that unmanaged copy whether or not the conversion throws. A
        /// null password is passed on as null.
        /// </summary>
        private static string ToNativePassword(SecureString password)
        {
            if (password == null)
            {
                return null;
            }

            IntPtr buffer = Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(buffer);
            }
        }

        /// <summary>
        /// Only these five native codes get a specific meaning; any other non-Ok code becomes the
        /// generic Error.
        /// </summary>
        private static BackupRestoreErrorCode ToErrorCode(ddberror error)
        {
            switch (error)
            {
                case ddberror.DbErrConnectionError: return BackupRestoreErrorCode.ConnectionError;
                case ddberror.DbErrInvalidDeviceData: return BackupRestoreErrorCode.RestoreFileCorrupted;
                case ddberror.DbErrDatabaseNotFound: return BackupRestoreErrorCode.InputDatabaseNotFound;
                case ddberror.DbErrInvalidDatabase: return BackupRestoreErrorCode.DatabaseInvalid;
                case ddberror.DbErrOperationCancelled: return BackupRestoreErrorCode.UserCancelledOperation;
            }
            return BackupRestoreErrorCode.Error;
        }

        /// <summary>
        /// Throws for every code but Ok, with the operation name and native code in the message;
        /// for example Check(DbErrOperationCancelled, "Backup") throws with UserCancelledOperation.
        /// </summary>
        private static void Check(ddberror error, string operation)
        {
            if (error != ddberror.Ok)
            {
                throw new BackupRestoreException(string.Format("{0} failed: {1}", operation, error), ToErrorCode(error));
            }
        }

        #region Databases

        public virtual IDeviceDatabaseList DeviceDatabases()
        {
            IDeviceDatabaseAccess* access = null;
            // A failed open is reported as a connection error directly, not through ToErrorCode,
            // because it returns a device connection code rather than a ddberror.
            if (RawDevice->OpenDatabaseAccess((IDeviceDatabaseAccessNotify*)m_databaseAccessProxy, &access) != NativeIDevice.dcerror.DC_RESULT_OK)
            {
                throw new BackupRestoreException("Device database connection failed", BackupRestoreErrorCode.ConnectionError);
            }

            try
            {
                List<IntPtr> infos = new List<IntPtr>();
                // The query fills infos with native DatabaseInfo pointers, which the loop below
                // wraps and then releases one by one.
                Check(access->GetDatabaseInfo(false, infos), "DeviceDatabases");

                DeviceDatabaseList list = new DeviceDatabaseList();
                foreach (IntPtr info in infos)
                {
                    // The managed wrapper is built before the native info is released, so it has
                    // to copy what it needs in its constructor. Keying by name means a later
                    // database with the same name replaces an earlier one.
                    DeviceDatabaseInformation database = new DeviceDatabaseInformation((DatabaseInfo*)info);
                    list[database.Name] = database;
                    DatabaseInfo.Release((DatabaseInfo*)info);
                }
                return list;
            }
            finally
            {
                // Runs on both the normal and the throwing path, after every info has been read.
                IDeviceDatabaseAccess.Release(access);
            }
        }

        /// <summary>
        /// Reduces the database objects to their names so this overload ends in the name-based
        /// backup.
        /// </summary>
        private IBackupRestoreResults BackupDeviceInternal(List<IDeviceDatabaseInformation> listDatabase, bool includeMediaCard, string filename, SecureString password)
        {
            List<string> names = new List<string>();
            foreach (IDeviceDatabaseInformation database in listDatabase)
            {
                names.Add(database.Name);
            }
            return BackupDeviceInternal(names, includeMediaCard, filename, password);
        }

        private IBackupRestoreResults BackupDeviceInternal(bool includeMediaCard, string filename, SecureString password)
        {
            // Backs up every database now on the device, taking the names from a fresh
            // DeviceDatabases query.
            return BackupDeviceInternal(new List<string>(DeviceDatabases().Keys), includeMediaCard, filename, password);
        }

        private IDatabaseBackupRestoreResults BackupDatabasesInternal(List<string> listDatabase, string filename, SecureString password)
        {
            ValidateService();

            // Save runs only after the loader reports success, so a failed or cancelled backup
            // throws before the container is saved.
            IBackupContainer* container = IBackupContainer.Create(filename, ToNativePassword(password));
            try
            {
                IDatabaseBackupRestoreResults results = BackupDatabasesInternal(container, listDatabase);
                Check(container->Save(), "Backup");
                return results;
            }
            finally
            {
                // Released whether the backup run, the save or the copying of results throws.
                IBackupContainer.Release(container);
            }
        }

        private IDatabaseBackupRestoreResults BackupDatabasesInternal(IBackupContainer* backupStorage, List<string> listDatabase)
        {
            // The loader writes one result per database into the native results object, which
            // RunLoader then converts.
            return RunLoader(delegate(IDeviceDatabaseLoader* loader, IDatabaseResults* results)
            {
                return loader->Backup(backupStorage, listDatabase.ToArray(), (IDeviceDatabaseLoaderNotify*)m_databaseLoaderProxy, results);
            }, "Backup");
        }

        /// <summary>
        /// Lets RunLoader share create, check, copy and release across backup, restore and clear,
        /// with only the loader call differing.
        /// </summary>
        private unsafe delegate ddberror LoaderOperation(IDeviceDatabaseLoader* loader, IDatabaseResults* results);

        private IDatabaseBackupRestoreResults RunLoader(LoaderOperation operation, string name)
        {
            // A new loader and results object are made per operation and released in the finally,
            // even when Check throws.
            IDeviceDatabaseLoader* loader = IDeviceDatabaseLoader.Create(RawDevice);
            IDatabaseResults* results = IDatabaseResults.Create();
            try
            {
                Check(operation(loader, results), name);

                List<IDatabaseBackupRestoreResult> list = new List<IDatabaseBackupRestoreResult>();
                // Each native result is wrapped into a managed object before the native results
                // object is released in the finally.
                for (int i = 0; i < results->GetCount(); i++)
                {
                    list.Add(new DatabaseBackupRestoreResult(results->Get(i)));
                }
                return new DatabaseBackupRestoreResults(list);
            }
            finally
            {
                IDatabaseResults.Release(results);
                IDeviceDatabaseLoader.Release(loader);
            }
        }

        private IDatabaseBackupRestoreResults RestoreDatabasesInternal(string filename, SecureString password)
        {
            return RestoreDatabasesInternal(null, filename, password);
        }

        /// <summary>Restores the named databases of the image (all of them for null); a wrong password is the internal error CalneVio.BackupRestore asks again on.</summary>
        private IDatabaseBackupRestoreResults RestoreDatabasesInternal(List<string> listDatabase, string filename, SecureString password)
        {
            ValidateService();

            IBackupContainer* container = null;
            ddberror error = IBackupContainer.Open(filename, ToNativePassword(password), &container);
            // Invalid data in a file that is still recognised as a backup image is taken as a
            // password problem: with no password the caller learns one is required, with a
            // password it gets InternalError. Any other failure, or invalid data in a non-image
            // file, goes through Check, so the latter becomes RestoreFileCorrupted.
            if (error == ddberror.DbErrInvalidDeviceData && IBackupContainer.IsBackupImage(filename))
            {
                throw new BackupRestoreException("Backup password required or wrong", password == null ? BackupRestoreErrorCode.EncryptionPasswordRequired : BackupRestoreErrorCode.InternalError);
            }
            Check(error, "Restore");

            // A local copy is needed because the anonymous method below cannot capture container,
            // whose address was taken by Open.
            IBackupContainer* opened = container;
            try
            {
                // A null list stays null, so the loader receives no name list and restores every
                // database in the image.
                string[] names = listDatabase == null ? null : listDatabase.ToArray();
                return RunLoader(delegate(IDeviceDatabaseLoader* loader, IDatabaseResults* results)
                {
                    return loader->Restore(opened, names, (IDeviceDatabaseLoaderNotify*)m_databaseLoaderProxy, results);
                }, "Restore");
            }
            finally
            {
                IBackupContainer.Release(container);
            }
        }

        /// <summary>
        /// Databases are restored first, so a database failure throws before the media card is
        /// touched. The media card is restored only when a card backup is given; it must be the
        /// concrete BackupMediaCardInformation, whose Filename names the card's own backup file.
        /// </summary>
        public virtual IBackupRestoreResults RestoreDevice(List<IBackupDatabaseInformation> listDatabase, IBackupMediaCardInformation mediaCardBackup, string filename, SecureString password)
        {
            List<string> names = new List<string>();
            foreach (IBackupDatabaseInformation database in listDatabase)
            {
                names.Add(database.Name);
            }

            IDatabaseBackupRestoreResults databaseResults = RestoreDatabasesInternal(names, filename, password);
            IMediaCardBackupRestoreResults mediaCardResults = mediaCardBackup != null ? RestoreMediaCardInternal(((BackupMediaCardInformation)mediaCardBackup).Filename) : null;

            return new BackupRestoreResults(databaseResults, mediaCardResults);
        }

        /// <summary>The smartphone restores without a reboot, so no reboot service is handed out.</summary>
        public virtual IBackupRestoreResults RestoreDevice(List<IBackupDatabaseInformation> listDatabase, IBackupMediaCardInformation mediaCardBackup, string filename, SecureString password, ref IDeviceRebootService rebootService)
        {
            rebootService = null;
            return RestoreDevice(listDatabase, mediaCardBackup, filename, password);
        }

        /// <summary>
        /// Writes the chosen databases (the dictionary's keys) to the file the new device is loaded
        /// from; each database reports Complete, No Data (empty) or Error.
        /// </summary>
        public virtual IMigrationResults MigrateDevice(Dictionary<string, IDatabaseInformation> databases, bool includeMediaCard, string filename, SecureString password, ref IDeviceRebootService rebootService)
        {
            rebootService = null;

            // Only the dictionary's keys select databases; its values are not read.
            IDatabaseBackupRestoreResults backup = BackupDatabasesInternal(new List<string>(databases.Keys), filename, password);
            // The overall success flag is true only when no database result reports errors.
            DatabaseMigrationResults results = new DatabaseMigrationResults(!backup.HasErrors);

            foreach (IDatabaseBackupRestoreResult result in backup)
            {
                // Record counts decide each status: any failed record gives Error even if others
                // succeeded, otherwise zero successes give No Data. For example 10 successful and
                // 0 failed is Complete, 0 and 0 is No Data, 9 and 1 is Error.
                results.add(result.Name, result.FailedRecords > 0 ? "Error" : result.SuccessfulRecords == 0 ? "No Data" : "Complete");
            }

            // The card's files are written to a file name derived from the database image's file
            // name.
            IMediaCardBackupRestoreResults files = includeMediaCard ? BackupMediaCardInternal(BackupFile.ConstructMediaCardFileName(filename)) : null;
            return new MigrationResults(results, files);
        }

        public virtual void ClearDeviceDatabases(List<IDeviceDatabaseInformation> listDatabase)
        {
            List<string> names = new List<string>();
            foreach (IDeviceDatabaseInformation database in listDatabase)
            {
                names.Add(database.Name);
            }

            // m_clearing makes ReportDatabaseProgress use the clear handler; the finally resets it
            // so later backups and restores report through DatabaseProgress again, even if the
            // clear throws.
            m_clearing = true;
            try
            {
                IDatabaseBackupRestoreResults results = RunLoader(delegate(IDeviceDatabaseLoader* loader, IDatabaseResults* nativeResults)
                {
                    return loader->Clear(names.ToArray(), (IDeviceDatabaseLoaderNotify*)m_databaseLoaderProxy, nativeResults);
                }, "Clear");

                // A clear that succeeds natively but has per-database errors is still treated as a
                // failure.
                if (results.HasErrors)
                {
                    throw new BackupRestoreException("Clearing device databases failed", BackupRestoreErrorCode.CleanFailed);
                }
            }
            finally
            {
                m_clearing = false;
            }
        }

        private bool m_clearing;

        /// <summary>The device's application modules, by name.</summary>
        public virtual IInstalledAppList InstalledApplications()
        {
            Dictionary<string, string> apps = new Dictionary<string, string>();
            // Module names serve as both key and value, so duplicate names collapse into one
            // entry.
            IDeviceModules modules = new HandheldAgentLoader(m_validator, m_device).LoadDeviceModules();

            foreach (IDeviceModule module in modules)
            {
                apps[module.Name] = module.Name;
            }
            return new DeviceInstalledAppList(apps);
        }

        /// <summary>The handler's false (the user cancelled) stops the backup, restore or clear.</summary>
        bool IDeviceDatabaseLoaderNotify.Calls.ReportDatabaseProgress(IDeviceDatabaseProgress* progress)
        {
            HandleProgressDelegate handler = null;

            if (m_eventHandler != null)
            {
                // handler stays null when there is no event handler, and the operation then
                // continues.
                handler = m_clearing ? m_eventHandler.ClearDatabaseProgress : m_eventHandler.DatabaseProgress;
            }

            if (m_clearing)
            {
                // For a clear, name and total are copied into a plain object and the native
                // progress is released at once, so the handler never receives the native pointer.
                string name = progress->GetDatabaseName();
                float total = progress->GetTotalProgress();
                IDeviceDatabaseProgress.Release(progress);
                return handler == null || handler(new ClearDatabaseProgressInformationImpl(name, total));
            }

            // For backup and restore the native progress is wrapped, and the wrapper is disposed
            // once the handler returns.
            using (DatabaseBackupProgressInformation information = new DatabaseBackupProgressInformation(progress))
            {
                return handler == null || handler(information);
            }
        }

        #endregion

        #region Media card

        private internal_sd_backup.result RunMediaCard(Func<IntPtr, internal_sd_backup.result> operation)
        {
            // Each run gets its own native backup object, released in the finally; the pointer is
            // passed as IntPtr because a pointer type cannot be a Func type argument.
            internal_sd_backup* backup = internal_sd_backup.Create(RawDevice);
            m_mediaCardResults = new List<IMediaCardBackupRestoreResult>();
            try
            {
                return operation((IntPtr)backup);
            }
            finally
            {
                internal_sd_backup.Release(backup);
            }
        }

        private IMediaCardBackupRestoreResults MediaCardResults(internal_sd_backup.result result, string operation)
        {
            // Only a missing card throws; any other non-OK result returns the files collected so
            // far, flagged as having errors.
            if (result == internal_sd_backup.result.NO_MEDIA_CARD)
            {
                throw new BackupRestoreException(operation + ": no media card", BackupRestoreErrorCode.MediaCardNotAvailable);
            }
            return new MediaCardBackupRestoreResults(m_mediaCardResults, result != internal_sd_backup.result.OK);
        }

        private IMediaCardBackupRestoreResults BackupMediaCardInternal(string filename)
        {
            return MediaCardResults(RunMediaCard(b => ((internal_sd_backup*)b)->Backup(filename, (internal_sd_backup_notify*)m_mediaCardLoaderProxy)), "Media card backup");
        }

        private IMediaCardBackupRestoreResults RestoreMediaCardInternal(string filename)
        {
            return MediaCardResults(RunMediaCard(b => ((internal_sd_backup*)b)->Restore(filename, (internal_sd_backup_notify*)m_mediaCardLoaderProxy)), "Media card restore");
        }

        public virtual IBackupRestoreResults ClearInternalMediaCard()
        {
            IMediaCardBackupRestoreResults results = MediaCardResults(RunMediaCard(b => ((internal_sd_backup*)b)->Clear((internal_sd_backup_notify*)m_mediaCardLoaderProxy)), "Media card clear");
            return new BackupRestoreResults(null, results);
        }

        bool internal_sd_backup_notify.Calls.FileCompleted(internal_sd_backup_notify.operation_type operation, string filename, bool succeeded)
        {
            // The wide string is freed right after the result is built, so the result's
            // constructor has to copy the name.
            ushort* name = Native.WideString(filename);
            try
            {
                m_mediaCardResults.Add(new MediaCardBackupRestoreResult(name, succeeded));
            }
            finally
            {
                Native.Free(name);
            }

            // Without a handler the run continues; otherwise the handler's return value is passed
            // back to the native side, where false stops the run.
            HandleProgressDelegate handler = m_eventHandler != null ? m_eventHandler.MediaCardProgress : null;
            if (handler == null)
            {
                return true;
            }
            using (MediaCardBackupProgressInformation information = new MediaCardBackupProgressInformation(operation, filename, succeeded))
            {
                return handler(information);
            }
        }

        #endregion
    }

    public partial class BackupFileLoader
    {
        /// <summary>
        /// Loads the file as non-legacy.
        /// </summary>
        public static IBackupFile Load(string filename)
        {
            return Load(filename, false);
        }

        /// <summary>
        /// Opens a backup file's description (its databases); Load on the result reads it with the
        /// password. Files of another format give null.
        /// </summary>
        public static IBackupFile Load(string filename, bool legacy)
        {
            BackupFileType type = GetFileType(filename);

            if (type == BackupFileType.FT_UNSUPPORT)
            {
                return null;
            }

            BackupFile file = new BackupFile();
            file.LoadInfo(filename, type);
            return file;
        }

        /// <summary>The data types (BackupDataType bits) a backup file holds.</summary>
        public static int GetDataType(string filename)
        {
            // An image file reports the single database type bit; any other file reports none.
            return GetFileType(filename) == BackupFileType.FT_IPD ? (int)BackupDataType.DT_BBJVM_DATABASE : (int)BackupDataType.DT_NONE;
        }

        private static BackupFileType GetFileType(string filename)
        {
            // Just two outcomes: a recognised backup image is FT_IPD and any other file is
            // unsupported.
            return IBackupContainer.IsBackupImage(filename) ? BackupFileType.FT_IPD : BackupFileType.FT_UNSUPPORT;
        }
    }
}
