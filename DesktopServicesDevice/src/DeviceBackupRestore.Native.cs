/*
 * Fills in the native side of the backup and restore objects. A BackupFile opens a native backup
 * container, either for its information only or with a password. ReadContainer then wraps each of
 * the container's databases in a BackupDatabaseInformation that owns that database's pointer,
 * keyed by name, and records the encryption flag, the device version and any media-card archive
 * beside the file. Progress objects own a native progress pointer and read it live. Result objects
 * fold the outcome of each media-card file into one error flag. The database information classes
 * report fixed category values: legacy, personal perimeter, no key id and no sub-categories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using CalneVio.Services.Device.BackupRestore;
using NativeDevice;

/// <summary>
/// A database of a backup file; it keeps the image's database (IDeviceDatabase) it describes. A
/// smartphone database is one legacy category of the personal perimeter without sub-categories.
/// </summary>
internal unsafe partial class BackupDatabaseInformation
{
    /// <summary>
    /// Only stored and returned; it starts at the enum's default value.
    /// </summary>
    private CategoryState m_state;

    internal BackupDatabaseInformation(IDeviceDatabase* database)
    {
        m_database = database;
        m_name = database->GetName();
        // The display name is the native name as it stands.
        m_displayname = m_name;
        m_records = database->GetRecordCount();
        m_size = database->GetSize();
    }

    ~BackupDatabaseInformation()
    {
        // The finalizer passes false to Dispose.
        Dispose(false);
    }

    private void DestroyBackupDatabaseInformationInternal()
    {
        if (m_database != null)
        {
            // Nulled after release, so a second call does not release it again.
            IDeviceDatabase.Release(m_database);
            m_database = null;
        }
    }

    public virtual CategoryType Type { get { return CategoryType.Legacy; } }
    public virtual CategoryState State { get { return m_state; } set { m_state = value; } }
    public virtual CategoryPerimeterType PerimeterType { get { return CategoryPerimeterType.Personal; } }
    public virtual string KeyId { get { return null; } }
    /// <summary>
    /// Each get returns a new empty list, so a caller's changes to it are not kept.
    /// </summary>
    public virtual List<string> KeyIdList { get { return new List<string>(); } }
    public virtual List<ISubCategory> SubCategoryList { get { return new List<ISubCategory>(); } }
}

internal partial class DeviceDatabaseInformation
{
    private CategoryState m_state;

    public virtual CategoryType Type { get { return CategoryType.Legacy; } }
    public virtual CategoryState State { get { return m_state; } set { m_state = value; } }
    public virtual CategoryPerimeterType PerimeterType { get { return CategoryPerimeterType.Personal; } }
    public virtual string KeyId { get { return null; } }
    public virtual List<string> KeyIdList { get { return new List<string>(); } }
    public virtual List<ISubCategory> SubCategoryList { get { return new List<ISubCategory>(); } }
}

internal partial class DeviceDatabaseList
{
    internal static unsafe bool IsDatabaseReadOnlyInternal(DatabaseInfo* database)
    {
        // Read-only status comes from the native database information and is not cached here.
        return Utilities.GetReadOnlyProp(database);
    }
}

internal partial class BackupMediaCardInformation
{
    /// <summary>The number of files in the media-card archive.</summary>
    public virtual uint TotalFiles
    {
        get
        {
            // The archive is opened and closed on every read of the property; every zip entry
            // counts, including any directory entries.
            using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(m_fileInfo.FullName))
            {
                return (uint)zip.Entries.Count;
            }
        }
    }
}

internal partial class DatabaseBackupRestoreResults
{
    internal DatabaseBackupRestoreResults(List<IDatabaseBackupRestoreResult> results)
    {
        m_results = results;
    }
}

internal partial class MediaCardBackupRestoreResults
{
    internal MediaCardBackupRestoreResults(List<IMediaCardBackupRestoreResult> results, bool hasErrors)
    {
        m_results = results;
        m_hasErrors = hasErrors;
        // Starts from the passed flag and only ever turns it on: with hasErrors false and results
        // ok and failed, the result is true.
        foreach (IMediaCardBackupRestoreResult result in results)
        {
            m_hasErrors |= !result.Succeeded;
        }
    }
}

internal partial class BackupRestoreResults
{
    /// <summary>Smartphone results have no categories; they come with tablet backups.</summary>
    public virtual ICategoryResults CategoryResults { get { return null; } }
}

/// <summary>One progress report of the native database loader, which this object owns.</summary>
internal unsafe partial class DatabaseBackupProgressInformation
{
    internal DatabaseBackupProgressInformation(IDeviceDatabaseProgress* progress)
    {
        m_progress = progress;
    }

    private void DestroyDatabaseBackupProgressInformation()
    {
        if (m_progress != null)
        {
            // Nulled after release, so a second call does not release it again.
            IDeviceDatabaseProgress.Release(m_progress);
            m_progress = null;
        }
    }

    public virtual BackupRestoreOperation Operation { get { return BackupRestoreOperation.Backup; } }
    /// <summary>
    /// These values are read from the native progress on every get, so they change while the loader
    /// runs.
    /// </summary>
    public virtual float TotalProgress { get { return m_progress->GetTotalProgress(); } }
    public virtual string DatabaseName { get { return m_progress->GetDatabaseName(); } }
    public virtual float DatabaseProgress { get { return m_progress->GetDatabaseProgress(); } }

    /// <summary>The loader reports databases, not records: a finished database counts as its one record.</summary>
    public virtual uint TotalDatabaseRecords { get { return 1; } }
    /// <summary>
    /// 0 until the database progress reaches 1.0, then 1: progress 0.5 gives 0 and 1.0 gives 1.
    /// </summary>
    public virtual uint CurrentDatabaseRecord { get { return m_progress->GetDatabaseProgress() >= 1f ? 1u : 0u; } }
}

internal partial class MediaCardBackupProgressInformation
{
    private BackupRestoreOperation m_operation;

    internal MediaCardBackupProgressInformation(internal_sd_backup_notify.operation_type operation, string filename, bool succeeded)
    {
        // A failed file puts the report in the error context, which State turns into
        // MediaCardBackupState.Error.
        m_context = succeeded ? internal_sd_backup_notify.context_type.BC_CONTEXT_STATUS : internal_sd_backup_notify.context_type.BC_CONTEXT_ERROR;
        m_type = operation;
        // RESTORE maps to Restore and CLEAR to Wipe; every other operation maps to Backup.
        m_operation = operation == internal_sd_backup_notify.operation_type.RESTORE ? BackupRestoreOperation.Restore
            : operation == internal_sd_backup_notify.operation_type.CLEAR ? BackupRestoreOperation.Wipe : BackupRestoreOperation.Backup;
        m_filename = filename;
    }

    public virtual BackupRestoreOperation Operation { get { return m_operation; } }

    public virtual MediaCardBackupState State
    {
        get { return m_context == internal_sd_backup_notify.context_type.BC_CONTEXT_ERROR ? MediaCardBackupState.Error : MediaCardBackupState.Status; }
    }
}

/// <summary>
/// A backup file: LoadInfo reads its database list (an encrypted image's too), Load opens it with
/// the password. The media-card archive beside it (.cab) belongs to it.
/// </summary>
internal unsafe partial class BackupFile
{
    private string m_deviceVersion;

    /// <summary>
    /// The length is read from disk on every get, so a missing file throws here.
    /// </summary>
    public virtual ulong Size { get { return (ulong)new FileInfo(m_filename).Length; } }
    public virtual BackupFileType FileType { get { return m_fileType; } }
    public virtual string DeviceVersion { get { return m_deviceVersion; } }

    private void ReadContainer(IBackupContainer* container)
    {
        DestroyBackupFileInternal();

        BackupDatabaseList databases = new BackupDatabaseList();
        // The count is asked of the container on each pass, and each database pointer goes to its
        // own wrapper.
        for (int i = 0; i < container->GetDatabaseCount(); i++)
        {
            BackupDatabaseInformation database = new BackupDatabaseInformation(container->GetDatabase(i));
            // The list is keyed by name: a later database with the same name replaces an earlier
            // one.
            databases[database.Name] = database;
        }

        m_databases = databases;
        m_isEncrypted = container->IsEncrypted();
        m_deviceVersion = container->GetDeviceVersion();

        string mediaCard = ConstructMediaCardFileName(m_filename);
        // Left null when no archive file exists beside the backup file.
        m_mediaCardBackupInformation = File.Exists(mediaCard) ? new BackupMediaCardInformation(mediaCard) : null;
    }

    private void LoadIPDInfo()
    {
        IBackupContainer* container = null;
        // Opens for information only, with no password, which is enough to read the database list.
        if (IBackupContainer.OpenInfo(m_filename, &container) != ddberror.Ok)
        {
            throw new BackupRestoreException("Backup file cannot be read", BackupRestoreErrorCode.FileOpenFailed);
        }

        // The container is released even if reading throws; the databases keep their own pointers.
        try
        {
            ReadContainer(container);
        }
        finally
        {
            IBackupContainer.Release(container);
        }
    }

    /// <summary>Opening checks the password of an encrypted image; a wrong one is reported as the internal error CalneVio.BackupRestore's restore asks again on.</summary>
    private void LoadDatabaseFromIPDStorage(SecureString password)
    {
        string passwordText = null;
        if (password != null)
        {
            // The secure string is copied to a plain string for the native call; the unmanaged
            // buffer is zeroed and freed even if the copy fails. A null password passes null.
            IntPtr buffer = Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                passwordText = Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(buffer);
            }
        }

        IBackupContainer* container = null;
        if (IBackupContainer.Open(m_filename, passwordText, &container) != ddberror.Ok)
        {
            // The error code depends on m_isEncrypted from an earlier information load: an
            // encrypted file reports InternalError and any other reports FileOpenFailed.
            throw new BackupRestoreException("Backup file cannot be opened", m_isEncrypted ? BackupRestoreErrorCode.InternalError : BackupRestoreErrorCode.FileOpenFailed);
        }

        try
        {
            ReadContainer(container);
        }
        finally
        {
            IBackupContainer.Release(container);
        }
    }

    /// <summary>The native library writes and reads only its own image format.</summary>
    private void LoadBBBNessusInfo()
    {
        throw new BackupRestoreException("Unsupported backup file format", BackupRestoreErrorCode.FileOpenFailed);
    }

    private void LoadBBBQNXInfo()
    {
        throw new BackupRestoreException("Unsupported backup file format", BackupRestoreErrorCode.FileOpenFailed);
    }

    private void LoadDatabaseFromBBBStorage(SecureString password)
    {
        throw new BackupRestoreException("Unsupported backup file format", BackupRestoreErrorCode.FileOpenFailed);
    }
}
