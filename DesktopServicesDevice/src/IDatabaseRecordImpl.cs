/*
 * Wraps a native database record pointer and exposes its header fields as typed properties, each
 * get or set going through a Module1 accessor with the stored pointer. Getters wrap the raw values
 * in DatabaseVersion, UniqueId and RecordHandle, and setters unpack them with the matching
 * GetValueAs method. Dispose(true) and the finalizer both end in ReleaseNativeResources.
 */
using CalneVio.Services.Device.DatabaseAPI;
using System;

public unsafe partial class IDatabaseRecordImpl : IDatabaseFieldContainerImpl, IDatabaseRecord, IDisposable
{
    private DatabaseRecord* m_record;

    ~IDatabaseRecordImpl()
    {
        Dispose(false);
    }

    private void DisposeManagedResources()
    {
        ReleaseNativeResources();
    }

    public virtual DatabaseVersion Version
    {
        get
        {
            return new DatabaseVersion(Module1.GetRecordVersion(m_record));
        }
        set
        {
            Module1.SetRecordVersion(m_record, value.GetValueAsByte());
        }
    }

    public virtual UniqueId Uid
    {
        get
        {
            // The native id is a signed int, and the uint cast keeps its bit pattern, so -1
            // becomes 4294967295. The setter's int cast of the long value turns 4294967295 back
            // into -1.
            return new UniqueId((uint)Module1.GetRecordUniqueId(m_record));
        }
        set
        {
            Module1.SetRecordUniqueId(m_record, (int)value.GetValueAsLong());
        }
    }

    public virtual RecordHandle Handle
    {
        get
        {
            return new RecordHandle(Module1.GetRecordHandle(m_record));
        }
        set
        {
            Module1.SetRecordHandle(m_record, value.GetValueAsShort());
        }
    }

    public virtual bool Dirty
    {
        get
        {
            return Module1.IsRecordDirty(m_record);
        }
        set
        {
            Module1.SetRecordDirty(m_record, value);
        }
    }

    public virtual bool NonCP1252
    {
        get
        {
            return Module1.IsRecordNonCP1252(m_record);
        }
        set
        {
            Module1.SetRecordNonCP1252(m_record, value);
        }
    }

    internal DatabaseRecord* rawRecord()
    {
        return m_record;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeManagedResources();
        }
        else
        {
            ReleaseNativeResources();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
