// Stand-in for the native device library: the record and field accessors the certificate sync wrapper (CalneVio.ManagedCertSyncLib)
// calls, named as it calls them, over the record layout of Database.cs.
using System;
using NativeDevice;

public unsafe partial struct DatabaseRecord
{
    /// <summary>The field list the last FindField on this thread started to walk.</summary>
    [ThreadStatic] private static IntPtr s_walk;

    public bool boDirty { get { return dirty != 0; } }

    public bool boNonCP1252 { get { return nonCP1252 != 0; } }

    /// <summary>Starts a walk over the fields (tag 255 matches every field) that GetNext continues.</summary>
    public DatabaseRecordField* FindField(int tag)
    {
        fixed (DatabaseRecordFieldContainer* fields = &container)
        {
            s_walk = (IntPtr)fields;
            return Utilities.FirstField(fields, (byte)tag);
        }
    }

    internal static DatabaseRecordField* NextInWalk()
    {
        return s_walk == IntPtr.Zero ? null : Utilities.NextField((DatabaseRecordFieldContainer*)s_walk, 0xFF);
    }
}

public unsafe partial struct DatabaseRecordField
{
    public byte* GetData(int offset) { return data + offset; }

    public DatabaseRecordField* GetNext() { return DatabaseRecord.NextInWalk(); }
}
