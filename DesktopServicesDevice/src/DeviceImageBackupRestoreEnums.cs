/*
 * Lightweight result, metadata, error and progress objects used by device-image backup and
 * restore. QNXBackupRestoreResults wraps a single DeviceImageBackupRestoreResults and reports null
 * for the database and media-card sections. DeviceImageDeviceDatabaseList turns a dictionary of
 * backup category metadata into DeviceImageDeviceDatabaseInformation entries keyed by category
 * name. The database information classes clamp 64-bit record counts to uint.
 * InitializationProgress reports constant values, and only its Progress can change.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using CalneVio.Services.Device.BackupRestore;

#region BackupRestoreResults

// Base Class
/* Base class for all backup results for one device*/
internal class DeviceImageBackupRestoreResults : IDeviceImageBackupRestoreResults
{
    /// <summary>
    /// The error flag is fixed at construction and never changes afterward.
    /// </summary>
    public DeviceImageBackupRestoreResults(bool errors)
    {
        m_errors = errors;
    }

    public virtual bool HasErrors
    {
        get
        {
            return m_errors;
        }
    }

    private bool m_errors;
}


internal partial class QNXBackupRestoreResults : IBackupRestoreResults
{
    public QNXBackupRestoreResults(bool errors)
    {
        // Only the device-image section is populated, so HasErrors and DeviceImageResults both
        // come from this wrapped object.
        this.m_results = new DeviceImageBackupRestoreResults(errors);
    }

    ////////////////////////////////////////////////////////////////////////////
    // IBackupRestoreResults Properties
    //
    public virtual IDatabaseBackupRestoreResults DatabaseResults
    {
        // Database and media-card results are always null here, so callers must check for null
        // before using them.
        get { return null; }
    }

    public virtual IMediaCardBackupRestoreResults MediaCardResults
    {
        get { return null; }
    }

    public virtual IDeviceImageBackupRestoreResults DeviceImageResults
    {
        get { return m_results; }
    }

    public virtual bool HasErrors
    {
        get
        {
            // The null check keeps HasErrors false if m_results is ever absent.
            return (m_results != null && m_results.HasErrors);
        }
    }

    private IDeviceImageBackupRestoreResults m_results;
}

#endregion

#region DatabaseInformation
internal partial class DeviceImageDeviceDatabaseInformation : IDeviceDatabaseInformation
{
    //////////////////////////////////////////////////////////////////////////
    // Constructor
    // 
    public DeviceImageDeviceDatabaseInformation(
        string _m_id,
        string _m_name,
        ulong _m_records,
        ulong _m_size,
        bool _m_readOnly)
    {
        m_id = _m_id;
        m_displayName = _m_name;
        m_records = _m_records;
        m_size = _m_size;
        m_readOnly = _m_readOnly;
    }

    public virtual string Id
    {
        get { return m_id; }
    }

    public virtual string Name
    {
        // Name yields the identifier, the same value as Id; the human-readable text is in
        // DisplayName.
        get { return m_id; }
    }

    public virtual string DisplayName
    {
        get { return m_displayName; }
    }

    public virtual uint NumRecords
    {
        get
        {
            uint num_records;

            // Counts above uint.MaxValue are clamped rather than truncated, e.g. 5,000,000,000
            // records reports 4,294,967,295 instead of the wrapped 705,032,704.
            if (m_records > uint.MaxValue)
            {
                num_records = uint.MaxValue;
            }
            else
            {
                num_records = (uint)m_records;
            }
            return num_records;
        }
    }

    public virtual ulong Size
    {
        get { return m_size; }
    }

    public virtual bool ReadOnly
    {
        get { return m_readOnly; }
    }

    private readonly string m_id;
    private readonly string m_displayName;
    private readonly ulong m_records;
    private readonly ulong m_size;
    private readonly bool m_readOnly;

}
#endregion

#region Error Codes Enum
internal partial class BaseBackupFileError : IBackupFileError
{
    public BaseBackupFileError(
        BackupFileError errorCode,
        string filename,
        ISystemDriveInfo driveInfo)
    {
        // The error code is stored alongside the file name and drive, but none of the properties
        // shown here return it.
        m_errorCode = errorCode;
        m_filename = filename;
        m_driveInfo = driveInfo;
    }

    //////////////////////////////////////////////////////////////////////
    // IBackupFileError
    //
    public virtual string FileName
    {
        get { return m_filename; }
    }

    public virtual ISystemDriveInfo DriveInfo
    {
        get { return m_driveInfo; }
    }

    private BackupFileError m_errorCode;
    private string m_filename;
    private ISystemDriveInfo m_driveInfo;
}

#endregion

#region Error Objects

/// <summary>
/// Carries the byte counts needed and free on the target drive, alongside the file and drive from
/// the base error.
/// </summary>
internal class BackupFileInsufficientSpaceError : BaseBackupFileError, IBackupFileInsufficientSpaceError
{
    public BackupFileInsufficientSpaceError(
        string filename,
        ISystemDriveInfo driveInfo,
        ulong spaceRequired,
        ulong spaceAvailable)
        : base(BackupFileError.UNKNOWN_ERROR, filename, driveInfo)
    {
        m_spaceRequired = spaceRequired;
        m_spaceAvailable = spaceAvailable;
    }

    public virtual ulong SpaceRequired
    {
        get { return m_spaceRequired; }
    }

    public virtual ulong SpaceAvailable
    {
        get { return m_spaceAvailable; }
    }

    private ulong m_spaceRequired;
    private ulong m_spaceAvailable;

}

#endregion

#region Progress Objects

internal partial class InitializationProgress : IDeviceImageBackupProgressInformation
{
    public InitializationProgress()
    {
        // Progress starts at zero and is the only settable value; every other member returns a
        // constant empty string, zero, false or null.
        m_progress = 0.0f;
    }

    public virtual string Description
    {
        get { return ""; }
    }

    public virtual float Progress
    {
        get { return m_progress; }
        set { m_progress = value; }
    }

    public virtual bool IsIncrementalProgressAvailable
    {
        get { return false; }
    }
    public virtual string DescriptionSubTask
    {
        get { return ""; }
    }

    public virtual float ProgressSubTask
    {
        get { return 0.0f; }
    }

    public virtual bool IsIncrementalProgressSubTaskAvailable
    {
        get { return false; }
    }

    public virtual float TotalProgress
    {
        get { return 0.0f; }
    }

    public virtual string DatabaseName
    {
        get { return null; }
    }

    public virtual float DatabaseProgress
    {
        get { return 0.0f; }
    }
    public virtual uint TotalDatabaseRecords
    {
        get { return 0U; }
    }
    public virtual uint CurrentDatabaseRecord
    {
        get { return 0U; }
    }

    public virtual string DisplayName
    {
        get { return null; }
    }

    public virtual ulong TotalImageBytes
    {
        get { return 0UL; }
    }
    public virtual ulong CurrentImageBytes
    {
        get { return 0UL; }
    }

    private float m_progress;
}

#endregion

#region BackupInformation
internal partial class DeviceImageBackupDatabaseInformation : IBackupDatabaseInformation, IDisposable
{
    //////////////////////////////////////////////////////////////////////////
    // Constructor
    // 
    public DeviceImageBackupDatabaseInformation(
        string _m_id,
        string _m_name,
        ulong _m_records,
        ulong _m_size)
    {
        m_id = _m_id;
        m_displayName = _m_name;
        m_records = _m_records;
        m_size = _m_size;
    }

    //////////////////////////////////////////////////////////////////////////
    // Destructor
    // 
    private void DisposeManagedResources()
    {
        // Managed disposal forwards to the unmanaged cleanup, which is empty, so disposing
        // releases nothing at present.
        this.DisposeUnmanagedResources();
    }

    //////////////////////////////////////////////////////////////////////////
    // Finalizer
    // 
    private void DisposeUnmanagedResources()
    {
    }


    public virtual string Name
    {
        get { return m_id; }
    }

    public virtual string DisplayName
    {
        get { return m_displayName; }
    }

    /// <summary>
    /// Uses the same uint clamping as DeviceImageDeviceDatabaseInformation.NumRecords.
    /// </summary>
    public virtual uint NumRecords
    {
        get
        {
            uint num_records;

            if (m_records > uint.MaxValue)
            {
                num_records = uint.MaxValue;
            }
            else
            {
                num_records = (uint)m_records;
            }
            return num_records;
        }
    }

    public virtual ulong Size
    {
        get { return m_size; }
    }

    /// <summary>
    /// Both branches end in DisposeUnmanagedResources, so the disposing flag does not change what
    /// happens.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeManagedResources();
        }
        else
        {
            DisposeUnmanagedResources();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        // Suppressing finalization after an explicit Dispose means the object is not queued for a
        // finalizer pass.
        GC.SuppressFinalize(this);
    }

    private readonly string m_id;
    private readonly string m_displayName;
    private readonly ulong m_records;
    private readonly ulong m_size;
}
#endregion

#region DeviceDatabaseList
/// <summary>
/// DefaultMemberAttribute names Item as the default member, which reflection-based and late-bound
/// callers use as the indexer.
/// </summary>
[System.Reflection.DefaultMember("Item")]
internal class DeviceImageDeviceDatabaseList : IDeviceDatabaseList
{
    public DeviceImageDeviceDatabaseList(Dictionary<string, CalneVio.Services.QNXDevice.BackupRestore.BackupCategoryMetaData> deviceBackupCat)
    {
        if (deviceBackupCat != null)
        {
            foreach (KeyValuePair<string, CalneVio.Services.QNXDevice.BackupRestore.BackupCategoryMetaData> cat in deviceBackupCat)
            {
                // Each category key becomes both the list key and the entry Id; _count becomes the
                // record count and _filesize the size, and every entry is marked writable
                // (readOnly false). A null dictionary yields an empty list.
                this.Add(cat.Key, new DeviceImageDeviceDatabaseInformation(cat.Key, cat.Value._name, cat.Value._count, cat.Value._filesize, false));
            }
        }
    }

    /// <summary>
    /// Sums the clamped NumRecords of every entry; an empty list gives 0.
    /// </summary>
    public override uint TotalRecords
    {
        get
        {
            uint count = 0;

            foreach (KeyValuePair<string, IDeviceDatabaseInformation> kvp in this)
            {
                count += kvp.Value.NumRecords;
            }

            return count;
        }
    }

}
#endregion
