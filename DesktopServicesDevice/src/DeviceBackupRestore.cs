/*
 * Defines the managed objects a backup and restore flow hands out: database descriptions, lists
 * that total their record counts, a backup file reader, per-database and media card results, and
 * progress snapshots. Several of them copy fields out of native structures at fixed byte offsets,
 * and others hold native pointers released through Dispose. BackupFile dispatches on its
 * BackupFileType. LoadInfo must run before Load. The result classes fold their parts into single
 * HasErrors answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

using log4net;

using Microsoft.Practices.Composite.Presentation.Commands;

using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.QNXDevice.HttpControlChannel;

internal partial class BackupDatabaseInformation : IBackupDatabaseInformation, IDisposable
{
	public virtual string Name
	{
		get
		{
			return m_name;
		}
	}

	public virtual string DisplayName
	{
		get
		{
			return m_displayname;
		}
	}

	public virtual uint NumRecords
	{
		get
		{
			return m_records;
		}
	}

	public virtual ulong Size
	{
		get
		{
			return m_size;
		}
	}

	/// <summary>
	/// Returns the raw native pointer held by this object. It is released by
	/// DestroyBackupDatabaseInformationInternal when the object is disposed.
	/// </summary>
	public unsafe IDeviceDatabase* Database
	{
		get
		{
			return m_database;
		}
	}

	/// <summary>
	/// Both branches call the same cleanup, so native resources are released the same way whether
	/// disposal is explicit or not.
	/// </summary>
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool isDisposing)
	{
		if (isDisposing)
		{
			DestroyBackupDatabaseInformationInternal();
		}
		else
		{
			DestroyBackupDatabaseInformationInternal();
		}
	}

	/// <summary>
	/// The finalizer is suppressed only after cleanup has run, so the release is not repeated.
	/// </summary>
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	#region Private members

	private readonly string m_name;
	private readonly string m_displayname;
	private readonly uint m_records;
	private readonly ulong m_size;
	private unsafe IDeviceDatabase* m_database;

	#endregion
}

internal partial class DeviceDatabaseInformation : IDeviceDatabaseInformation
{
	/// <summary>
	/// Copies fields from fixed byte offsets, which must match the native DatabaseInfo layout. The
	/// name is a null-terminated 8-bit string at offset 32, the record count is an int at 28, the
	/// size is an int at 24, and the handle is a ushort at 20. The ints are cast to unsigned, so
	/// negative native values appear as large counts.
	/// </summary>
	public unsafe DeviceDatabaseInformation(DatabaseInfo* database)
	{
		m_name = new string((sbyte*)((byte*)database + 32));
		m_records = (uint) (*((int*) ((byte*) database + 28)));
		m_size = (uint) (*((int*) ((byte*) database + 24)));
		m_readOnly = DeviceDatabaseList.IsDatabaseReadOnlyInternal(database);
		m_handle = *(ushort*) ((byte*) database + 20);
	}

	#region IDeviceDatabaseInformation Members

	public virtual string Name
	{
		get
		{
			return m_name;
		}
	}

	/// <summary>
	/// The display name is the same as the raw name for device databases.
	/// </summary>
	public virtual string DisplayName
	{
		get
		{
			return this.Name;
		}
	}

	public virtual uint NumRecords
	{
		get
		{
			return m_records;
		}
	}

	public virtual ulong Size
	{
		get
		{
			return m_size;
		}
	}

	public virtual bool ReadOnly
	{
		[return: MarshalAs(UnmanagedType.U1)]get
		{
			return m_readOnly;
		}
	}

	#endregion	//	IDeviceDatabaseInformation Members

	#region Private Members

	private readonly string m_name;
	private readonly uint m_records;
	private readonly uint m_size;
	private readonly bool m_readOnly;
	private readonly ushort m_handle;

	internal ushort Handle
	{
		get
		{
			return m_handle;
		}
	}

	#endregion
}

[System.Reflection.DefaultMember("Item")]
internal partial class DeviceDatabaseList : IDeviceDatabaseList
{
	#region IDeviceDatabaseList Members

	/// <summary>
	/// Adds NumRecords across every entry in the list. An empty list gives 0.
	/// </summary>
	public override uint TotalRecords
	{
		get
		{
			uint count = 0;
			foreach (KeyValuePair<string, IDeviceDatabaseInformation> p in this)
			{
				count += p.Value.NumRecords;
			}
			return count;
		}
	}

	#endregion
}

[System.Reflection.DefaultMember("Item")]
internal partial class BackupDatabaseList : IBackupDatabaseList
{
	#region IBackupDatabaseList Members

	/// <summary>
	/// Same summation as the device list, over backup database entries.
	/// </summary>
	public override uint TotalRecords
	{
		get
		{
			uint count = 0;
			foreach (KeyValuePair<string, IBackupDatabaseInformation> p in this)
			{
				count += p.Value.NumRecords;
			}
			return count;
		}
	}

	#endregion
}

internal partial class BackupMediaCardInformation : IBackupMediaCardInformation
{
	/// <summary>
	/// Leaves m_fileInfo null, so TotalSize and Filename throw NullReferenceException on an object
	/// built this way.
	/// </summary>
	public BackupMediaCardInformation()
	{
		//empty constructor
	}

	public BackupMediaCardInformation(string filename)
	{
		m_fileInfo = new FileInfo(filename);
	}

	#region IBackupMediaCardInformation Members

	/// <summary>
	/// FileInfo.Length throws FileNotFoundException when the file does not exist.
	/// </summary>
	public virtual ulong TotalSize
	{
		get
		{
			return (ulong) m_fileInfo.Length;
		}
	}

	public string Filename
	{
		get
		{
			return m_fileInfo.FullName;
		}
	}

	#endregion

	#region Private members

	private FileInfo m_fileInfo;
	private string m_filename;

	#endregion
}

internal partial class BackupFile : IBackupFile
{
	public BackupFile()
	{
	}

	/// <summary>
	/// LoadInfo must have run first: before it, m_filename is null and the Length check throws
	/// NullReferenceException. Databases are loaded only for the Interchange and NewFileBasedBackup
	/// types. For any other type this method does nothing.
	/// </summary>
	public virtual void Load(SecureString password)
	{
		if (m_filename.Length == 0)
		{
			throw new ArgumentException("filename must not be empty", "filename");
		}

		if (m_fileType == BackupFileType.Interchange)
		{
			LoadDatabaseFromIPDStorage(password);
		}
		else if (m_fileType == BackupFileType.NewFileBasedBackup)
		{
			LoadDatabaseFromBBBStorage(password);
		}
	}

	/// <summary>
	/// The filename and type are stored before the type-specific header read, so FileName is set
	/// even if that read fails. Types without a branch are stored with no info loaded. A null
	/// filename throws NullReferenceException.
	/// </summary>
	internal void LoadInfo(string filename, BackupFileType fileType)
	{
		if (filename.Length == 0)
		{
			throw new ArgumentException("filename must not be empty", "filename");
		}

		m_filename		= filename;
		m_fileType		= fileType;

		if (m_fileType == BackupFileType.Interchange)
		{
			LoadIPDInfo();
		}
		else if (m_fileType == BackupFileType.NewFileBasedBackup)
		{
			LoadBBBNessusInfo();
		}
		else if (m_fileType == BackupFileType.QNXFileBasedBackup)
		{
			LoadBBBQNXInfo();
		}
	}

	#region IBackupFile Members

	/// <summary>
	/// Returns 0 while no database list has been loaded, or after disposal.
	/// </summary>
	public virtual uint TotalRecords
	{
		get
		{
			if (m_databases != null)
			{
				return m_databases.TotalRecords;
			}
			else
			{
				return 0;
			}
		}
	}

	public virtual bool HasMediaCardBackup
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return this.m_mediaCardBackupInformation != null;
		}
	}

	public virtual IBackupMediaCardInformation MediaCard
	{
		get
		{
			return m_mediaCardBackupInformation;
		}
	}

	public virtual IBackupDatabaseList Databases
	{
		get
		{
			return m_databases;
		}
	}

	public virtual string FileName
	{
		get
		{
			return m_filename;
		}
	}

	public virtual bool Encrypted
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return m_isEncrypted;
		}
	}

	/// <summary>
	/// Replaces or appends the extension: "backup.ipd" becomes "backup.cab", and a name with no
	/// extension gets ".cab" added.
	/// </summary>
	public static string ConstructMediaCardFileName(string input)
	{
		return Path.ChangeExtension(input, ".cab");
	}

	#endregion

	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool isDisposing)
	{
		if (isDisposing)
		{
			DestroyBackupFileInternal();
		}
		else
		{
			DestroyBackupFileInternal();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Setting the list to null after disposing it makes a second Dispose a no-op and makes
	/// TotalRecords return 0.
	/// </summary>
	private void DestroyBackupFileInternal()
	{
		if (m_databases != null)
		{
			IDisposable disposable = m_databases as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
			m_databases = null;
		}
	}

	#region Private members

    private string m_filename;
    private BackupFileType m_fileType;
    private IBackupDatabaseList m_databases;
    private bool m_isEncrypted;
    private BackupMediaCardInformation m_mediaCardBackupInformation;

    #endregion
}

internal partial class DatabaseBackupRestoreResult : IDatabaseBackupRestoreResult
{
	/// <summary>
	/// Reads a fixed native layout. The name is a null-terminated 8-bit string at the start, a
	/// nonzero byte at offset 512 means an encoding error, and the failed and successful counts are
	/// ints at 516 and 520, cast to unsigned.
	/// </summary>
	public unsafe DatabaseBackupRestoreResult(IDatabaseResults.tag_database_result* dbresult)
	{
		m_name = new string((sbyte*) dbresult);
		m_encodingError = (*((byte *)dbresult + 512)) != 0;
		m_failedRecords = (uint) (*((int *) ((byte *) dbresult + 516)));
		m_successfulRecords = (uint) (*((int *) ((byte *) dbresult + 520)));
	}

	#region IDatabaseBackupRestoreResult Members

	public virtual string Name
	{
		get
		{
			return m_name;
		}
	}

	public virtual bool EncodingError
	{
		[return: MarshalAs(UnmanagedType.U1)]get
		{
			return m_encodingError;
		}
	}

	public virtual uint FailedRecords
	{
		get
		{
			return m_failedRecords;
		}
	}

	public virtual uint SuccessfulRecords
	{
		get
		{
			return m_successfulRecords;
		}
	}

	#endregion

    #region Private members

    private string m_name;
    private bool m_encodingError;
    private uint m_failedRecords;
    private uint m_successfulRecords;

    #endregion
}

internal partial class DatabaseBackupRestoreResults : IDatabaseBackupRestoreResults
{
	#region IDatabaseBackupRestoreResults Members

	/// <summary>
	/// Stops at the first result with any failed record or an encoding error. An empty list reports
	/// no errors.
	/// </summary>
	public virtual bool HasErrors
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			foreach (IDatabaseBackupRestoreResult r in m_results)
			{
				if ((r.FailedRecords > 0) || r.EncodingError)
				{
					return true;
				}
			}
				
			return false;
		}
	}
 
	#endregion

	#region IEnumerable<IDatabaseBackupRestoreResult> Members

	public virtual IEnumerator<IDatabaseBackupRestoreResult> GetEnumerator()
	{
		return m_results.GetEnumerator();
	}

	#endregion

	#region IEnumerable Members

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	#endregion

    #region Private members

    private List<IDatabaseBackupRestoreResult> m_results;

    #endregion
}

internal class MediaCardBackupRestoreResult : IMediaCardBackupRestoreResult
{
	/// <summary>
	/// The pointer is read as a null-terminated UTF-16 string and copied into a managed string.
	/// </summary>
	public unsafe MediaCardBackupRestoreResult (ushort* filename, bool succeeded)
	{
		m_filename = new string((char*)filename);
		m_succeeded = succeeded;
	}

	#region IMediaCardBackupRestoreResult Members

	public virtual string Filename
	{
		get
		{
			return m_filename;
		}
	}

	public virtual bool Succeeded
	{
		[return: MarshalAs(UnmanagedType.U1)]get
		{
			return m_succeeded;
		}
	}

	#endregion

    #region Private members

    private string m_filename;
    private bool m_succeeded;

    #endregion
}

internal partial class MediaCardBackupRestoreResults : IMediaCardBackupRestoreResults
{
	#region IMediaCardBackupRestoreResults Members

	public virtual bool HasErrors
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return m_hasErrors;
		}
	}

	#endregion

	#region IEnumerable<IMediaCardBackupRestoreResult> Members

	public virtual IEnumerator<IMediaCardBackupRestoreResult> GetEnumerator()
	{
		return m_results.GetEnumerator();
	}

	#endregion

	#region IEnumerable Members

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	#endregion

    #region Private members

    private List<IMediaCardBackupRestoreResult> m_results;
    private bool m_hasErrors;

    #endregion
}

internal partial class BackupRestoreResults : IBackupRestoreResults
{
	public BackupRestoreResults (IDatabaseBackupRestoreResults databaseResults,
					             IMediaCardBackupRestoreResults mediacardResults)
	{
		this.m_databaseResults	= databaseResults;
		this.m_mediacardResults = mediacardResults;
	}

	#region IBackupRestoreResults Members

	public virtual IDatabaseBackupRestoreResults DatabaseResults
	{
		get
		{
			return m_databaseResults;
		}
	}

	public virtual IMediaCardBackupRestoreResults MediaCardResults
	{
		get
		{
			return m_mediacardResults;
		}
	}

	/// <summary>
	/// No device image results are carried by this class, so this is always null.
	/// </summary>
	public virtual IDeviceImageBackupRestoreResults DeviceImageResults
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Database results are checked before media card results. A missing part counts as having no
	/// errors.
	/// </summary>
	public virtual bool HasErrors
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			if (m_databaseResults != null && m_databaseResults.HasErrors)
			{
				return true;
			}
			else if (m_mediacardResults != null && m_mediacardResults.HasErrors)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}

	#endregion

    #region Private members

	private IDatabaseBackupRestoreResults		m_databaseResults;
	private IMediaCardBackupRestoreResults		m_mediacardResults;

    #endregion
}

internal partial class DatabaseBackupProgressInformation : IDatabaseBackupProgressInformation, IDisposable
{
	#region IProgressInformation Members

	public virtual string Description
	{
		get
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// The generic progress members relay the database-specific ones. Total progress becomes
	/// Progress, and the current database name and progress become the subtask values.
	/// </summary>
	public virtual float Progress
	{
		get
		{
			return this.TotalProgress;
		}
	}

	public virtual bool IsIncrementalProgressAvailable
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return true;
		}
	}

	public virtual string DescriptionSubTask
	{
		get
		{
			return this.DatabaseName;
		}
	}

	public virtual float ProgressSubTask
	{
		get
		{
			return this.DatabaseProgress;
		}
	}

	public virtual bool IsIncrementalProgressSubTaskAvailable
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return true;
		}
	}

	#endregion


	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool isDisposing)
	{
		if (isDisposing)
		{
			DestroyDatabaseBackupProgressInformation();
		}
		else
		{
			DestroyDatabaseBackupProgressInformation();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}


    #region Private members

    private unsafe IDeviceDatabaseProgress* m_progress;

    #endregion
}


internal partial class MediaCardBackupProgressInformation : IMediaCardBackupProgressInformation, IDisposable
{
	#region IMediaCardBackupProgressInformation Members

	public virtual float TotalProgress
	{
		get
		{
			return m_totalProgress;
		}
	}

	public virtual string Filename
	{
		get
		{
			return m_filename;
		}
	}

	public virtual ulong TotalSize
	{
		get
		{
			return m_totalSize;
		}
	}

	public virtual ulong CurrentSize
	{
		get
		{
			return m_currentSize;
		}
	}

	#endregion

	#region IProgressInformation Members

	public virtual string Description
	{
		get
		{
			return string.Empty;
		}
	}

	public virtual float Progress
	{
		get
		{
			return this.TotalProgress;
		}
	}

	public virtual bool IsIncrementalProgressAvailable
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return true;
		}
	}

	public virtual string DescriptionSubTask
	{
		get
		{
			return string.Empty;
		}
	}

	public virtual float ProgressSubTask
	{
		get
		{
			return 0;
		}
	}

	public virtual bool IsIncrementalProgressSubTaskAvailable
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return false;
		}
	}

	#endregion

	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool isDisposing)
	{
		if (isDisposing)
		{
			DestroyMediaCardBackupProgressInformation();
		}
		else
		{
			DestroyMediaCardBackupProgressInformation();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Empty, so disposing this class releases nothing.
	/// </summary>
	private void DestroyMediaCardBackupProgressInformation()
	{
	}

    #region Private members

    private internal_sd_backup_notify.context_type m_context;
    private internal_sd_backup_notify.operation_type m_type;
    private float m_totalProgress;
    private string m_filename;
    private ulong m_totalSize;
    private ulong m_currentSize;

    #endregion
}

/// <summary>
/// A fixed snapshot of one database's clear progress. The database name doubles as the subtask
/// description, and subtask progress is always 0.
/// </summary>
internal class ClearDatabaseProgressInformationImpl : IClearDatabaseProgressInformation
{
    #region Private
    private string m_database;
    private float m_progress;
    #endregion

    #region IClearDatabaseProgressInformation Members

    public ClearDatabaseProgressInformationImpl(string databaseName, float progress)
    {
        m_database = databaseName;
        m_progress = progress;
    }
    public virtual string DatabaseName
    {
        get
        {
            return m_database;
        }
    }
    #endregion

    #region IProgressInformation Members

    public virtual string Description
    {
        get
        {
            return string.Empty;
        }
    }

    public virtual float Progress
    {
        get
        {
            return m_progress;
        }
    }

    public virtual bool IsIncrementalProgressAvailable
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return true;
        }
    }

    public virtual string DescriptionSubTask
    {
        get
        {
            return m_database;
        }
    }

    public virtual float ProgressSubTask
    {
        get
        {
            return 0;
        }
    }

    public virtual bool IsIncrementalProgressSubTaskAvailable
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return false;
        }
    }

    #endregion
}
