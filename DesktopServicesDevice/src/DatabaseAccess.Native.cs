/*
 * Wraps the device's native database interface and turns its status codes into DatabaseException.
 * Connect opens the native access through the device and hands it a notify proxy built on this
 * object; it retries once after a password unlock and keeps the pointer only on success. Every
 * later call reaches the native object through Access, which throws while unconnected, and passes
 * the returned status to Check. Record and summary reads store the caller's delegate in a field
 * before the native call, because native code calls back per item through handleRecord or
 * handleSummary. Disconnect releases the access first and then the proxy.
 */
using System;
using System.Collections.Generic;
using NativeDevice;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DatabaseAPI;

/// <summary>
/// The calls of DatabaseAccess into the device's database access (IDeviceDatabaseAccess). Every
/// native result other than Ok becomes a DatabaseException carrying the matching DatabaseError.
/// </summary>
unsafe partial class DatabaseAccess : IDeviceDatabaseAccessNotify.Calls
{
    public void Connect()
    {
        // Validation runs before the early return, so an already connected object is still checked
        // on every Connect.
        ValidateService();

        // A second Connect while connected does nothing and keeps the existing proxy and access.
        if (m_databaseAccess != null)
        {
            return;
        }

        // The proxy must exist before opening, because the native side takes the notify pointer in
        // the open call and reports a lost connection through it to HandleDisconnected.
        m_proxy = NativeProxy.Create<DeviceDatabaseAccessNotifyProxy>(this);
        IDeviceDatabaseAccess* access = null;
        desktop_device_connection.IDevice.dcerror result = m_device.RawDevice->OpenDatabaseAccess((IDeviceDatabaseAccessNotify*)m_proxy, &access);
        // Only DC_RESULT_NEED_PASSWORD gets a retry, and only one; if the retry fails too, the
        // check below throws.
        if (result == desktop_device_connection.IDevice.dcerror.DC_RESULT_NEED_PASSWORD)
        {
            m_device.UnlockWithPassword("DatabaseAccess");
            result = m_device.RawDevice->OpenDatabaseAccess((IDeviceDatabaseAccessNotify*)m_proxy, &access);
        }

        if (result != desktop_device_connection.IDevice.dcerror.DC_RESULT_OK)
        {
            // On failure the proxy is released and cleared so a later Connect starts over;
            // m_databaseAccess stays null.
            NativeProxy.Release(m_proxy);
            m_proxy = null;
            throw new DatabaseException(string.Format("Database connection failed: {0}", result), DatabaseError.DbErrConnectionError);
        }

        // Stored only after success, so Access keeps throwing until an open has worked.
        m_databaseAccess = access;
    }

    public void Disconnect()
    {
        FinalDispose();
    }

    private void FinalDispose()
    {
        // The access is released before the proxy it notifies; each pointer is nulled, so a second
        // call does nothing.
        if (m_databaseAccess != null)
        {
            IDeviceDatabaseAccess.Release(m_databaseAccess);
            m_databaseAccess = null;
        }

        if (m_proxy != null)
        {
            NativeProxy.Release(m_proxy);
            m_proxy = null;
        }
    }

    void IDeviceDatabaseAccessNotify.Calls.HandleDisconnected()
    {
        // Only logs; m_databaseAccess stays set, so later calls still reach the native object.
        LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::DatabaseAccess|{0}] Database connection lost.", m_device.Uid);
    }

    private IDeviceDatabaseAccess* Access
    {
        get
        {
            // Every member that uses Access checks the service and the connection on each call.
            ValidateService();

            if (m_databaseAccess == null)
            {
                throw new DatabaseException("Database service not connected", DatabaseError.DbErrConnectionError);
            }

            return m_databaseAccess;
        }
    }

    internal static DatabaseError ToDatabaseError(ddberror error)
    {
        DatabaseError result;
        // Maps by enum member name: a ddberror whose name also names a DatabaseError member maps
        // to it, and any name with no match becomes DbErrGeneral.
        return Enum.TryParse(error.ToString(), out result) ? result : DatabaseError.DbErrGeneral;
    }

    private static void Check(ddberror error)
    {
        if (error != ddberror.Ok)
        {
            throw new DatabaseException(string.Format("Database operation failed: {0}", error), ToDatabaseError(error));
        }
    }

    private IDatabaseInformationList getDatabaseInformationList(bool multiSource)
    {
        List<IntPtr> infos = new List<IntPtr>();
        // The native call fills the list with DatabaseInfo pointers; each DatabaseInformation
        // below takes one and releases it in its FinalDispose.
        Check(Access->GetDatabaseInfo(multiSource, infos));

        List<IDatabaseInformation> databases = new List<IDatabaseInformation>();
        foreach (IntPtr info in infos)
        {
            databases.Add(new DatabaseInformation((DatabaseInfo*)info));
        }

        return new DatabaseInformationList(databases);
    }

    /// <summary>
    /// Both versions are read from the device on every get and throw while unconnected.
    /// </summary>
    public short ProtocolVersionMinor { get { return Access->GetProtocolVersionMinor(); } }

    public short ProtocolVersionMajor { get { return Access->GetProtocolVersionMajor(); } }

    public void ContentProtectionQuery(DatabaseHandle handle)
    {
        Check(Access->ContentProtectionQuery(handle.GetValueAsShort()));
    }

    public void SummarizeDatabase(DatabaseHandle handle, HandleSummaryDelegate callback)
    {
        // Stored first because the native summarize calls handleSummary, which reaches the caller
        // only through this field.
        m_delegateSummary = callback;
        Check(Access->Summarize(handle.GetValueAsShort(), handleSummary, null));
    }

    /// <summary>The device summarizes every record; the selection data is not needed by it.</summary>
    public void SummarizeDatabaseEx(DatabaseHandle handle, byte[] data, HandleSummaryDelegate callback)
    {
        SummarizeDatabase(handle, callback);
    }

    public void SetSummaryState(DatabaseHandle handle, IDatabaseSummary summary)
    {
        SUMMARY s = new SUMMARY();
        s.handle = summary.Handle.GetValueAsShort();
        s.version = summary.Version.GetValueAsByte();
        s.uid = summary.Uid.GetValueAsLong();
        // The native struct takes the dirty flag as 1 or 0 and the state as its int value; it is
        // passed by address from the stack.
        s.dirty = summary.Dirty ? (byte)1 : (byte)0;
        s.state = (int)summary.State;
        Check(Access->SetSummaryState(handle.GetValueAsShort(), &s));
    }

    public void CleanDatabase(DatabaseHandle handle)
    {
        Check(Access->Clean(handle.GetValueAsShort()));
    }

    public void ClearDatabaseDirtyFlags(DatabaseHandle handle)
    {
        Check(Access->ClearDirtyFlags(handle.GetValueAsShort()));
    }

    public uint GetNumberOfDatabaseRecords(DatabaseHandle handle)
    {
        uint count = 0;
        // The count is returned only when Check passes; a failed call throws instead of returning
        // 0.
        Check(Access->GetRecordCount(handle.GetValueAsShort(), &count));
        return count;
    }

    public void GetDatabaseRecords(DatabaseHandle handle, HandleRecordDelegate callback)
    {
        // Stored first because native code calls handleRecord once per record while GetRecords
        // runs.
        m_delegateRecord = callback;
        Check(Access->GetRecords(handle.GetValueAsShort(), handleRecord, null));
    }

    /// <summary>Called from native code once per record; the managed record owns the native one.</summary>
    internal bool handleRecord(DatabaseRecord* record, void* param, ddberror result)
    {
        // The native result code goes to the delegate as a DatabaseError, and the delegate's bool
        // is handed back to native code.
        return m_delegateRecord(new IDatabaseRecordImpl(record), ToDatabaseError(result));
    }

    public void AddDatabaseRecord(DatabaseHandle handle, IDatabaseRecord record)
    {
        // The record must be an IDatabaseRecordImpl or the cast throws; null as the last argument
        // asks for no new uid.
        Check(Access->AddRecord(handle.GetValueAsShort(), ((IDatabaseRecordImpl)record).rawRecord(), null));
    }

    public void AddDatabaseRecordEx(DatabaseHandle handle, IDatabaseRecord record, ref UniqueId uid)
    {
        uint newUid = 0;
        Check(Access->AddRecord(handle.GetValueAsShort(), ((IDatabaseRecordImpl)record).rawRecord(), &newUid));
        // Reached only when Check passes, so on failure the caller's uid keeps its old value.
        uid = new UniqueId(newUid);
    }

    public IDatabaseRecord GetDatabaseRecord(DatabaseHandle handleDatabase, RecordHandle handleRecord)
    {
        DatabaseRecord* record = null;
        Check(Access->GetRecord(handleDatabase.GetValueAsShort(), handleRecord.GetValueAsShort(), &record));
        // The returned record owns the native record and releases it.
        return new IDatabaseRecordImpl(record);
    }

    public void UpdateDatabaseRecord(DatabaseHandle handleDatabase, IDatabaseRecord record)
    {
        Check(Access->UpdateRecord(handleDatabase.GetValueAsShort(), ((IDatabaseRecordImpl)record).rawRecord()));
    }

    public void DeleteDatabaseRecord(DatabaseHandle handleDatabase, RecordHandle handleRecord)
    {
        Check(Access->DeleteRecord(handleDatabase.GetValueAsShort(), handleRecord.GetValueAsShort()));
    }

    public void StartDatabaseOperation()
    {
        Check(Access->StartOperation());
    }

    public void StopDatabaseOperation()
    {
        Check(Access->StopOperation());
    }

    public IDatabaseEncoding HostDeviceListEncodings(IDatabaseEncoding host)
    {
        // A new native encoding object receives the device's list; host must be an
        // IDatabaseEncodingImpl or the cast throws.
        IDatabaseEncodingImpl device = new IDatabaseEncodingImpl(encoding_tag.Create());
        Check(Access->ListEncodings(((IDatabaseEncodingImpl)host).rawEncoding(), device.rawEncoding()));
        return device;
    }

    public void EnableSecureData(bool writeAccess)
    {
        Check(Access->EnableSecureData(writeAccess));
    }
}

public unsafe partial class IDatabaseRecordImpl
{
    /// <summary>The record is owned by this object and released with it.</summary>
    internal IDatabaseRecordImpl(DatabaseRecord* record)
        : base((DatabaseRecordFieldContainer*)record)
    {
        // The same pointer serves the base class as a field container and is kept here for
        // release.
        m_record = record;
    }

    private void ReleaseNativeResources()
    {
        if (m_record != null)
        {
            // Nulled after release, so a repeat call does nothing.
            NativeDevice.Utilities.ReleaseRecord(m_record);
            m_record = null;
        }
    }
}

unsafe partial class DatabaseInformation
{
    /// <summary>
    /// Reads the first field with the tag as text: Latin1 and Utf8 decode the bytes (up to a
    /// terminating zero), Binary gives them as hex digits.
    /// </summary>
    private bool getProperty(FieldTag tag, ref string value, ePropertyValueType type)
    {
        foreach (IDatabaseRecordField field in Fields)
        {
            if (field.Tag != tag)
            {
                continue;
            }

            byte[] data = field.Data;
            // Text stops at the first zero byte, or uses the whole array when there is none: bytes
            // 41 42 00 43 give length 2 and decode only the first two bytes.
            int length = Array.IndexOf(data, (byte)0);
            length = length < 0 ? data.Length : length;

            switch (type)
            {
                case ePropertyValueType.Latin1:
                    value = System.Text.Encoding.GetEncoding(1252).GetString(data, 0, length);
                    break;
                case ePropertyValueType.Utf8:
                    value = System.Text.Encoding.UTF8.GetString(data, 0, length);
                    break;
                default:
                    // The hex form uses the whole array, bytes after a zero included.
                    value = CalneVio.Services.Device.Utilities.ByteArrayToHexString(data, false);
                    break;
            }
            // The first field with the tag wins; later fields with the same tag are ignored.
            return true;
        }

        // value is left unchanged when no field has the tag.
        return false;
    }

    private void FinalDispose()
    {
        if (m_information != null)
        {
            DatabaseInfo.Release(m_information);
            m_information = null;
        }
    }
}
