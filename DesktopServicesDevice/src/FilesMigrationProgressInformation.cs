using System;
using System.Runtime.InteropServices;

using CalneVio.Services.Device.BackupRestore;

/// <summary>
/// FilesMigrationProgressInformation is an implementation class for
/// the IMediaCardBackupProgressInformation interface.
/// </summary>
internal class FilesMigrationProgressInformation : IMediaCardBackupProgressInformation, IDisposable
{
    #region Data Members
    /// <summary>
    /// Nothing in this class assigns these fields, so every property reports default values.
    /// </summary>
    private internal_sd_backup_notify.context_type m_context;
    private internal_sd_backup_notify.operation_type m_type;
    private float m_totalProgress;
    private string m_filename;
    private UInt64 m_totalSize;
    private UInt64 m_currentSize;
    #endregion

    #region IMediaCardBackupProgressInformation

    /// <summary>
    /// refer to the IMediaCaredBackupProgressInformation interface
    /// </summary>
    public virtual BackupRestoreOperation Operation
    {
        get
        {
            return BackupRestoreOperation.MediaCardMigration;
        }
    }

    /// <summary>
    /// refer to the IMediaCaredBackupProgressInformation interface
    /// </summary>
    public virtual MediaCardBackupState State
    {
        get
        {
            // Any context outside the four known kinds throws, so reading State can fail.
            switch (m_context)
            {
                case internal_sd_backup_notify.context_type.BC_CONTEXT_STATUS:
                    return MediaCardBackupState.Status;
                case internal_sd_backup_notify.context_type.BC_CONTEXT_WARNING:
                    return MediaCardBackupState.Warning;
                case internal_sd_backup_notify.context_type.BC_CONTEXT_ERROR:
                    return MediaCardBackupState.Error;
                case internal_sd_backup_notify.context_type.BC_CONTEXT_COMPLETE:
                    return MediaCardBackupState.Complete;
                // The default context value also lands here unless it is one of the four cases.
                default:
                    throw (new InvalidOperationException("Invalid state."));
            }
        }
    }

    /// <summary>
    /// refer to the IMediaCaredBackupProgressInformation interface
    /// </summary>
    public virtual float TotalProgress
    {
        get
        {
            return m_totalProgress;
        }
    }

    /// <summary>
    /// refer to the IMediaCaredBackupProgressInformation interface
    /// </summary>
    public virtual string Filename
    {
        get
        {
            return m_filename;
        }
    }

    /// <summary>
    /// refer to the IMediaCaredBackupProgressInformation interface
    /// </summary>
    public virtual UInt64 TotalSize
    {
        get
        {
            return m_totalSize;
        }
    }

    /// <summary>
    /// refer to the IMediaCaredBackupProgressInformation interface
    /// </summary>
    public virtual UInt64 CurrentSize
    {
        get
        {
            return m_currentSize;
        }
    }
    #endregion

    #region IProgressInformation

    /// <summary>
    /// refer to the IProgressInformation
    /// </summary>
    public virtual string Description
    {
        // This class exposes Description with a getter only.
        get
        {
            return (string.Empty);
        }
    }

    /// <summary>
    /// refer to the IProgressInformation
    /// </summary>
    public virtual float Progress
    {
        get
        {
            // Progress mirrors TotalProgress, which stays 0 while m_totalProgress is unset.
            return TotalProgress;
        }
    }

    /// <summary>
    /// refer to the IProgressInformation
    /// </summary>
    public virtual bool IsIncrementalProgressAvailable
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return (true);
        }
    }

    /// <summary>
    /// refer to the IProgressInformation
    /// </summary>
    public virtual string DescriptionSubTask
    {
        get
        {
            return (string.Empty);
        }
    }

    /// <summary>
    /// refer to the IProgressInformation
    /// </summary>
    public virtual float ProgressSubTask
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// refer to the IProgressInformation
    /// </summary>
    public virtual bool IsIncrementalProgressSubTaskAvailable
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return (false);
        }
    }
    #endregion

    #region IDisposable Members

    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this); // Stop destructor from being called.
    }

    #endregion
}
