// Stand-in for the native device library: the device database API (IDeviceDatabaseAccess and the record,
// field, summary, database-info and encoding records it hands out). Records come from and go to the
// PIM databases of the device image; the record layouts are the ones the DesktopServicesDevice wrappers read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using desktop_device_connection;
using NativeDevice;

/// <summary>Results of the database API; the names follow the managed DatabaseError.</summary>
public enum ddberror
{
    Ok = 0,
    DbErrProtocolError,
    DbErrInvalidDeviceData,
    DbErrInvalidRecord,
    DbErrInvalidDatabase,
    DbErrDeviceError,
    DbErrConnectionError,
    DbErrDatabaseNotFound,
    DbErrUnsupportedEncoding,
    EndOfRecords,
    NotAvailable,
    DbErrOperationCancelled,
}

/// <summary>Field list header shared by records and database infos: GCHandle of the field list at 0, walk position at 8.</summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct DatabaseRecordFieldContainer
{
    [FieldOffset(0)] internal IntPtr fields;
    [FieldOffset(8)] internal int position;

    internal List<IntPtr> List
    {
        get
        {
            if (fields == IntPtr.Zero) fields = GCHandle.ToIntPtr(GCHandle.Alloc(new List<IntPtr>()));
            return (List<IntPtr>)GCHandle.FromIntPtr(fields).Target;
        }
    }

    internal static void Free(DatabaseRecordFieldContainer* c)
    {
        if (c->fields == IntPtr.Zero) return;
        foreach (IntPtr f in c->List) DatabaseRecordField.Free((DatabaseRecordField*)f);
        GCHandle.FromIntPtr(c->fields).Free();
        c->fields = IntPtr.Zero;
    }
}

/// <summary>A tagged field: flags/tag byte at 4, length at 12, data at 16.</summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe partial struct DatabaseRecordField
{
    [FieldOffset(4)] public byte tag;
    [FieldOffset(12)] public int length;
    [FieldOffset(16)] public byte* data;

    internal static DatabaseRecordField* Create(byte tag, byte[] data)
    {
        DatabaseRecordField* f = Native.Alloc<DatabaseRecordField>();
        Set(f, tag, data);
        return f;
    }

    internal static void Set(DatabaseRecordField* f, byte tag, byte[] data)
    {
        Native.Free(f->data);
        f->tag = tag;
        f->length = data.Length;
        f->data = (byte*)Native.Alloc(Math.Max(1, data.Length));
        Marshal.Copy(data, 0, (IntPtr)f->data, data.Length);
    }

    internal static void Free(DatabaseRecordField* f)
    {
        Native.Free(f->data);
        Native.Free(f);
    }
}

/// <summary>A record: field list, then uid at 20, handle at 24, dirty at 26, version at 27, non-CP1252 at 28.</summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
public unsafe partial struct DatabaseRecord
{
    [FieldOffset(0)] public DatabaseRecordFieldContainer container;
    [FieldOffset(20)] public int uid;
    [FieldOffset(24)] public ushort handle;
    [FieldOffset(26)] public byte dirty;
    [FieldOffset(27)] public byte version;
    [FieldOffset(28)] public byte nonCP1252;

    internal static DatabaseRecord* From(DeviceRecord r)
    {
        DatabaseRecord* rec = Native.Alloc<DatabaseRecord>();
        rec->uid = (int)r.Uid;
        rec->handle = r.Handle;
        rec->dirty = r.Dirty ? (byte)1 : (byte)0;
        rec->version = r.Version;
        rec->nonCP1252 = r.NonCP1252 ? (byte)1 : (byte)0;
        foreach (KeyValuePair<byte, byte[]> f in r.Fields) rec->container.List.Add((IntPtr)DatabaseRecordField.Create(f.Key, f.Value));
        return rec;
    }

    internal static void CopyTo(DatabaseRecord* rec, DeviceRecord r)
    {
        r.Uid = (uint)rec->uid;
        r.Version = rec->version;
        r.Dirty = rec->dirty != 0;
        r.NonCP1252 = rec->nonCP1252 != 0;
        r.Fields = new List<KeyValuePair<byte, byte[]>>();
        foreach (IntPtr p in rec->container.List)
        {
            DatabaseRecordField* f = (DatabaseRecordField*)p;
            r.Fields.Add(new KeyValuePair<byte, byte[]>(f->tag, Native.Bytes(f->data, f->length)));
        }
    }
}

/// <summary>A record summary: version at 0, handle at 2, uid at 4, dirty at 8, state at 12.</summary>
[StructLayout(LayoutKind.Explicit, Size = 16)]
public struct SUMMARY
{
    [FieldOffset(0)] public byte version;
    [FieldOffset(2)] public ushort handle;
    [FieldOffset(4)] public uint uid;
    [FieldOffset(8)] public byte dirty;
    [FieldOffset(12)] public int state;
}

/// <summary>
/// A database description: field list (tag 2 service name, tag 3 service id), handle at 20, version at 22,
/// size at 24, record count at 28, 8-bit name at 32, then the read-only, default and flags properties.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 104)]
public unsafe struct DatabaseInfo
{
    [FieldOffset(0)] public DatabaseRecordFieldContainer container;
    [FieldOffset(20)] public ushort handle;
    [FieldOffset(22)] public byte version;
    [FieldOffset(24)] public int size;
    [FieldOffset(28)] public int records;
    [FieldOffset(96)] public byte readOnly;
    [FieldOffset(97)] public byte isDefault;
    [FieldOffset(98)] public ushort flags;

    public const byte ServiceNameTag = 2, ServiceIdTag = 3;

    internal static DatabaseInfo* From(DeviceDatabase db, string service)
    {
        DatabaseInfo* info = Native.Alloc<DatabaseInfo>();
        info->handle = db.Handle;
        info->version = db.Version;
        info->size = db.Size;
        info->records = db.Records.Count;
        Native.CopyAnsi((byte*)info + 32, db.Name, 64);
        info->readOnly = db.ReadOnly ? (byte)1 : (byte)0;
        info->isDefault = 1;
        byte[] name = System.Text.Encoding.GetEncoding(1252).GetBytes(service);
        info->container.List.Add((IntPtr)DatabaseRecordField.Create(ServiceNameTag, name));
        info->container.List.Add((IntPtr)DatabaseRecordField.Create(ServiceIdTag, System.Text.Encoding.ASCII.GetBytes(service.ToLowerInvariant())));
        return info;
    }

    public static void Release(DatabaseInfo* info)
    {
        DatabaseRecordFieldContainer.Free(&info->container);
        Native.Free(info);
    }
}

/// <summary>A set of record encodings: up to 16 encoding ids, count at 16.</summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct encoding_tag
{
    [FieldOffset(16)] public ushort count;

    public static encoding_tag* Create() { return Native.Alloc<encoding_tag>(); }

    public static void Add(encoding_tag* e, byte encoding)
    {
        for (int i = 0; i < e->count; i++) if (((byte*)e)[i] == encoding) return;
        if (e->count < 16) ((byte*)e)[e->count++] = encoding;
    }
}

namespace NativeDevice
{
    public unsafe delegate bool SummaryCallback(SUMMARY* summary, void* param);

    public unsafe delegate bool RecordCallback(DatabaseRecord* record, void* param, ddberror result);

    /// <summary>The encodings the device can exchange records in.</summary>
    public static class DeviceEncodings
    {
        public const byte Utf8 = 0, Ucs2BE = 1, Binary = 2, Xml = 3;
    }

    /// <summary>The device's names of its PIM databases.</summary>
    public static unsafe class dbnames
    {
        public static readonly ushort* AddressBook_Wch = Native.WideString("Address Book");
        public static readonly ushort* Calendar_Wch = Native.WideString("Calendar");
        public static readonly ushort* Memos_Wch = Native.WideString("Memos");
        public static readonly ushort* Tasks_Wch = Native.WideString("Tasks");
    }

    /// <summary>Field-list and database-info helpers of the native database API.</summary>
    public static unsafe class Utilities
    {
        /// <summary>Starts a walk over the fields; a filter of 0xFF matches every tag.</summary>
        public static DatabaseRecordField* FirstField(DatabaseRecordFieldContainer* container, byte filter)
        {
            container->position = 0;
            return NextField(container, filter);
        }

        public static DatabaseRecordField* NextField(DatabaseRecordFieldContainer* container, byte filter)
        {
            List<IntPtr> list = container->List;
            while (container->position < list.Count)
            {
                DatabaseRecordField* f = (DatabaseRecordField*)list[container->position++];
                if (filter == 0xFF || (f->tag & 0x7F) == (filter & 0x7F)) return f;
            }
            return null;
        }

        public static DatabaseRecordField* AddField(DatabaseRecordFieldContainer* container, byte tag, byte[] data)
        {
            DatabaseRecordField* f = DatabaseRecordField.Create(tag, data);
            container->List.Add((IntPtr)f);
            return f;
        }

        public static bool RemoveField(DatabaseRecordFieldContainer* container, DatabaseRecordField* field)
        {
            if (!container->List.Remove((IntPtr)field)) return false;
            DatabaseRecordField.Free(field);
            return true;
        }

        public static void ClearFields(DatabaseRecordFieldContainer* container)
        {
            foreach (IntPtr f in container->List) DatabaseRecordField.Free((DatabaseRecordField*)f);
            container->List.Clear();
            container->position = 0;
        }

        public static void ClearField(DatabaseRecordField* field)
        {
            DatabaseRecordField.Set(field, field->tag, new byte[0]);
        }

        public static void SetField(DatabaseRecordField* field, byte tag, byte[] data)
        {
            DatabaseRecordField.Set(field, tag, data);
        }

        public static byte[] GetFieldData(DatabaseRecordField* field)
        {
            return Native.Bytes(field->data, field->length);
        }

        public static DatabaseRecord* CreateRecord()
        {
            return Native.Alloc<DatabaseRecord>();
        }

        public static void ReleaseRecord(DatabaseRecord* record)
        {
            DatabaseRecordFieldContainer.Free(&record->container);
            Native.Free(record);
        }

        public static void Shutdown(encoding_tag* encoding)
        {
            Native.Free(encoding);
        }

        public static bool GetReadOnlyProp(DatabaseInfo* info) { return info->readOnly != 0; }
        public static void SetReadOnlyProp(DatabaseInfo* info, bool value) { info->readOnly = value ? (byte)1 : (byte)0; }
        public static bool GetIsDefaultProp(DatabaseInfo* info) { return info->isDefault != 0; }
        public static void SetFlagsProp(DatabaseInfo* info, ushort flags) { info->flags = flags; }
    }
}

/// <summary>Receives database-access calls; vtbl refers to an object implementing Calls.</summary>
public unsafe struct IDeviceDatabaseAccessNotify
{
    public IntPtr vtbl;

    public interface Calls
    {
        void HandleDisconnected();
    }
}

/// <summary>The device's database access (one per connection).</summary>
public unsafe struct IDeviceDatabaseAccess
{
    public IntPtr vtbl;

    private DatabaseAccessImpl Impl { get { return (DatabaseAccessImpl)GCHandle.FromIntPtr(vtbl).Target; } }

    public short GetProtocolVersionMajor() { return 1; }
    public short GetProtocolVersionMinor() { return 2; }

    public ddberror StartOperation() { return Impl.Check(); }
    public ddberror StopOperation() { return Impl.Check(); }

    /// <summary>
    /// Lists the databases; the caller releases each info with DatabaseInfo.Release. The multi-source
    /// list is only offered by devices whose image says so.
    /// </summary>
    public ddberror GetDatabaseInfo(bool multiSource, List<IntPtr> infos)
    {
        ddberror err = Impl.Check();
        if (err != ddberror.Ok) return err;
        if (multiSource && Impl.Device.Image.Get("multiSource", "false") != "true") return ddberror.NotAvailable;
        foreach (DeviceDatabase db in Impl.Device.Image.Databases) infos.Add((IntPtr)DatabaseInfo.From(db, db.Name));
        return ddberror.Ok;
    }

    public ddberror GetRecordCount(ushort database, uint* count)
    {
        DeviceDatabase db;
        ddberror err = Impl.Find(database, out db);
        if (err == ddberror.Ok) *count = (uint)db.Records.Count;
        return err;
    }

    /// <summary>Calls back once per record until the callback answers false (then EndOfRecords).</summary>
    public ddberror Summarize(ushort database, SummaryCallback callback, void* param)
    {
        DeviceDatabase db;
        ddberror err = Impl.Find(database, out db);
        if (err != ddberror.Ok) return err;
        foreach (DeviceRecord r in db.Records.ToList())
        {
            SUMMARY s = new SUMMARY { version = r.Version, handle = r.Handle, uid = r.Uid, dirty = r.Dirty ? (byte)1 : (byte)0 };
            if (!callback(&s, param)) return ddberror.EndOfRecords;
        }
        return ddberror.Ok;
    }

    /// <summary>The callback owns each record it receives and releases it.</summary>
    public ddberror GetRecords(ushort database, RecordCallback callback, void* param)
    {
        DeviceDatabase db;
        ddberror err = Impl.Find(database, out db);
        if (err != ddberror.Ok) return err;
        foreach (DeviceRecord r in db.Records.ToList())
        {
            if (!callback(DatabaseRecord.From(r), param, ddberror.Ok)) return ddberror.EndOfRecords;
        }
        return ddberror.Ok;
    }

    public ddberror GetRecord(ushort database, ushort handle, DatabaseRecord** record)
    {
        DeviceDatabase db;
        ddberror err = Impl.Find(database, out db);
        if (err != ddberror.Ok) return err;
        DeviceRecord r = db.Find(handle);
        if (r == null) return ddberror.DbErrInvalidRecord;
        *record = DatabaseRecord.From(r);
        return ddberror.Ok;
    }

    /// <summary>
    /// Adds a record; the device gives it a new handle, and a uid when it has none. A record with a uid the
    /// database holds takes that record's place (so the key store manager's one state record is answered in place).
    /// </summary>
    public ddberror AddRecord(ushort database, DatabaseRecord* record, uint* uid)
    {
        DeviceDatabase db;
        ddberror err = Impl.FindWritable(database, out db);
        if (err != ddberror.Ok) return err;
        DeviceRecord r = new DeviceRecord();
        DatabaseRecord.CopyTo(record, r);
        if (r.Uid == 0) r.Uid = db.NextUid();
        int same = db.Records.FindIndex(x => x.Uid == r.Uid);
        r.Handle = same >= 0 ? db.Records[same].Handle : db.NextHandle();
        if (same >= 0) db.Records[same] = r; else db.Records.Add(r);
        Impl.Device.Image.Save();
        record->uid = (int)r.Uid;
        record->handle = r.Handle;
        if (uid != null) *uid = r.Uid;
        return ddberror.Ok;
    }

    public ddberror UpdateRecord(ushort database, DatabaseRecord* record)
    {
        DeviceDatabase db;
        ddberror err = Impl.FindWritable(database, out db);
        if (err != ddberror.Ok) return err;
        DeviceRecord r = db.Find(record->handle);
        if (r == null) return ddberror.DbErrInvalidRecord;
        DatabaseRecord.CopyTo(record, r);
        Impl.Device.Image.Save();
        return ddberror.Ok;
    }

    public ddberror DeleteRecord(ushort database, ushort handle)
    {
        DeviceDatabase db;
        ddberror err = Impl.FindWritable(database, out db);
        if (err != ddberror.Ok) return err;
        if (db.Records.RemoveAll(r => r.Handle == handle) == 0) return ddberror.DbErrInvalidRecord;
        Impl.Device.Image.Save();
        return ddberror.Ok;
    }

    public ddberror SetSummaryState(ushort database, SUMMARY* summary)
    {
        DeviceDatabase db;
        ddberror err = Impl.FindWritable(database, out db);
        if (err != ddberror.Ok) return err;
        DeviceRecord r = db.Find(summary->handle);
        if (r == null) return ddberror.DbErrInvalidRecord;
        r.Dirty = summary->dirty != 0;
        Impl.Device.Image.Save();
        return ddberror.Ok;
    }

    /// <summary>Cleaning empties the database.</summary>
    public ddberror Clean(ushort database)
    {
        DeviceDatabase db;
        ddberror err = Impl.FindWritable(database, out db);
        if (err != ddberror.Ok) return err;
        db.Records.Clear();
        Impl.Device.Image.Save();
        return ddberror.Ok;
    }

    public ddberror ClearDirtyFlags(ushort database)
    {
        DeviceDatabase db;
        ddberror err = Impl.FindWritable(database, out db);
        if (err != ddberror.Ok) return err;
        db.Records.ForEach(r => r.Dirty = false);
        Impl.Device.Image.Save();
        return ddberror.Ok;
    }

    /// <summary>Answers the encodings both the host and the device know.</summary>
    public ddberror ListEncodings(encoding_tag* host, encoding_tag* device)
    {
        ddberror err = Impl.Check();
        if (err != ddberror.Ok) return err;
        byte[] known = { DeviceEncodings.Utf8, DeviceEncodings.Ucs2BE, DeviceEncodings.Binary, DeviceEncodings.Xml };
        for (int i = 0; i < host->count; i++)
        {
            if (known.Contains(((byte*)host)[i])) encoding_tag.Add(device, ((byte*)host)[i]);
        }
        return device->count == 0 ? ddberror.DbErrUnsupportedEncoding : ddberror.Ok;
    }

    /// <summary>Secure (content-protected) data is only offered while content protection is off.</summary>
    public ddberror EnableSecureData(bool writeAccess)
    {
        ddberror err = Impl.Check();
        if (err != ddberror.Ok) return err;
        return Impl.Device.Image.Get("contentProtection", "false") == "true" ? ddberror.DbErrDeviceError : ddberror.Ok;
    }

    public ddberror ContentProtectionQuery(ushort database)
    {
        DeviceDatabase db;
        return Impl.Find(database, out db);
    }

    public static void Release(IDeviceDatabaseAccess* access) { Native.Release(access); }
}

internal sealed unsafe class DatabaseAccessImpl
{
    public readonly DeviceImpl Device;
    private readonly IntPtr m_notify;

    public DatabaseAccessImpl(DeviceImpl device, IDeviceDatabaseAccessNotify* notify)
    {
        Device = device;
        m_notify = (IntPtr)notify;
    }

    public ddberror Check()
    {
        return Device.Attached ? ddberror.Ok : ddberror.DbErrConnectionError;
    }

    public ddberror Find(ushort handle, out DeviceDatabase db)
    {
        db = null;
        if (!Device.Attached) return ddberror.DbErrConnectionError;
        db = Device.Image.Database(handle);
        return db == null ? ddberror.DbErrDatabaseNotFound : ddberror.Ok;
    }

    public ddberror FindWritable(ushort handle, out DeviceDatabase db)
    {
        ddberror err = Find(handle, out db);
        if (err == ddberror.Ok && db.ReadOnly) return ddberror.DbErrInvalidDatabase;
        return err;
    }
}
