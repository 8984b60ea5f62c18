// The part of DesktopServicesDevice's C++/CLI glue that its managed classes call. The decompiled glue (Module1*.cs,
// std/Module.cs) stays out of the build; these are the members of it the classes use, over the records
// of the native device library (stubs/NativeDevice), and the native proxy objects the classes hand to
// that library: each proxy's first slot refers to the managed object that receives its calls.
using System;
using System.Runtime.InteropServices;
using CalneVio.Services.Device;
using NativeDevice;

internal static unsafe partial class Module1
{
    internal static string GetDeviceLogId(IDeviceInternal device)
    {
        var deviceText = device == null ? "null" : device.ToString();
        return string.Format("{0}", deviceText);
    }

    internal static void delete(void* p) { Native.Free(p); }

    internal static void* memset(void* p, int value, uint size)
    {
        for (uint i = 0; i < size; i++) ((byte*)p)[i] = (byte)value;
        return p;
    }

    #region STL records

    internal static ushort* GetNativeStringChars(StdWString* s) { return std.StdWString.Chars((std.StdWString*)s); }
    internal static uint GetNativeStringLength(StdWString* s) { return (uint)((std.StdWString*)s)->length; }
    internal static ushort* GetStringBuffer(std.StdWString* s) { return std.StdWString.Chars(s); }
    internal static uint GetElementCount(std.ElementVector* v) { return (uint)v->count; }
    internal static std.StdWString* GetElementAt(std.ElementVector* v, uint i) { return v->items + i; }
    internal static void ClearWideString(std.StdWString* s) { std.StdWString.Clear(s); }
    internal static void AssignWideString(std.StdWString* s, ushort* value) { std.StdWString.Assign(s, new string((char*)value)); }
    internal static ushort* GetWideStringData(std.StdWString* s) { return std.StdWString.Chars(s); }
    internal static uint GetWideStringSize(std.StdWString* s) { return (uint)s->length * 2; }
    internal static void ClearNarrowString(std.StdString* s) { std.StdString.Clear(s); }
    internal static void AssignNarrowString(std.StdString* s, sbyte* value) { std.StdString.Assign(s, value); }

    #endregion

    #region Database records

    internal static int GetRecordFieldLength(DatabaseRecordField* _this) { return _this->length; }
    internal static byte GetRecordFieldFlags(DatabaseRecordField* _this) { return _this->tag; }
    internal static bool IsRecordFieldMarked(DatabaseRecordField* _this) { return (_this->tag & 128) != 0; }
    internal static byte GetRecordVersion(DatabaseRecord* _this) { return _this->version; }
    internal static void SetRecordVersion(DatabaseRecord* _this, byte databaseVersion) { _this->version = databaseVersion; }
    internal static int GetRecordUniqueId(DatabaseRecord* _this) { return _this->uid; }
    internal static void SetRecordUniqueId(DatabaseRecord* _this, int uniqueId) { _this->uid = uniqueId; }
    internal static ushort GetRecordHandle(DatabaseRecord* _this) { return _this->handle; }
    internal static void SetRecordHandle(DatabaseRecord* _this, ushort dbRecordHandle) { _this->handle = dbRecordHandle; }
    internal static bool IsRecordDirty(DatabaseRecord* _this) { return _this->dirty != 0; }
    internal static void SetRecordDirty(DatabaseRecord* _this, bool fDirty) { _this->dirty = fDirty ? (byte)1 : (byte)0; }
    internal static bool IsRecordNonCP1252(DatabaseRecord* _this) { return _this->nonCP1252 != 0; }
    internal static void SetRecordNonCP1252(DatabaseRecord* _this, bool nonCP1252) { _this->nonCP1252 = nonCP1252 ? (byte)1 : (byte)0; }

    internal static bool EncodingTagEquals(encoding_tag* _this, encoding_tag* cmp)
    {
        // Unequal counts fail before any bytes are compared.
        return _this->count == cmp->count && EncodingBytesEqual(_this, cmp);
    }

    internal static bool EncodingBytesEqual(encoding_tag* _this, encoding_tag* cmp)
    {
        // Each encoding of _this must appear among cmp's; order and repetition are ignored.
        for (int i = 0; i < _this->count; i++)
        {
            int cmpid = 0;
            while (cmpid < cmp->count && ((byte*)_this)[i] != ((byte*)cmp)[cmpid])
            {
                cmpid++;
            }

            if (cmpid >= cmp->count)
            {
                return false;
            }
        }

        return true;
    }

    #endregion

    #region Handheld agent records

    internal static byte* GetDataBufferData(DataBuffer* buffer) { return buffer->data; }
    internal static int GetDataBufferLength(DataBuffer* buffer) { return buffer->length; }
    internal static bool HasFlaggedIntValue(FlaggedInt* value) { return value->present != 0; }
    internal static int GetFlaggedIntValue(FlaggedInt* value) { return value->value; }
    internal static int GetWebSLEnabled(DeviceCapabilityInfo* info) { return info->webSLEnabled; }

    /// <summary>Bit 0 of delete_how frees the record itself, as the C++ deleting destructors do.</summary>
    private static void* Destroy(void* record, uint delete_how)
    {
        if ((delete_how & 1u) != 0u)
        {
            delete(record);
        }
        return record;
    }

    internal static void* DestroyHandheldHardware(tagHandheldHardware* p, uint delete_how) { return Destroy(p, delete_how); }
    internal static void* DestroyHandheldSoftware(tagHandheldSoftware* p, uint delete_how) { return Destroy(p, delete_how); }
    internal static void* DestroyHandheldCaps(tagHandheldCaps* p, uint delete_how) { return Destroy(p, delete_how); }
    internal static void* DestroyDeviceCapabilityInfo(DeviceCapabilityInfo* p, uint delete_how) { return Destroy(p, delete_how); }
    internal static void* DestroyHandheldModule(HandheldModule* p, uint delete_how) { return Destroy(p, delete_how); }
    internal static void* DestroyHandheldAlxGroup(HandheldALXGroup* p, uint delete_how) { return Destroy(p, delete_how); }
    internal static void* DestroyHandheldServiceBook(HandheldServiceBook* p, uint delete_how) { return Destroy(p, delete_how); }
    internal static void* DestroyPolicyStatusStorage(tagITPolicyStatus* p, uint delete_how) { return Destroy(p, delete_how); }

    #endregion

    #region Loader

    internal static void LoaderClientModel_CancelOperation(LoaderClientModel* model) { model->Cancel(); }
    internal static void LoaderClientModel_DisconnectDevice(LoaderClientModel* model) { model->Disconnect(); }

    /// <summary>Points the loader's data services at the device whose data they stream.</summary>
    internal static void InitDataServices(LoaderDataServicesImpl* services, IDeviceInternal device)
    {
        ((LoaderDataServicesImpl.Services)Native.Target(services)).Device = device;
    }

    #endregion
}

#region Native proxies

/// <summary>Receives the device monitor's calls for DeviceMonitorService.</summary>
internal struct DeviceMonitorProxy { public IntPtr vtbl; }

/// <summary>Receives the file access's calls for DeviceInternal.</summary>
internal struct FileAccessDeviceConnectionProxy { public IntPtr vtbl; }

/// <summary>Receives the desktop channel's calls for DeviceInternal.</summary>
internal struct DesktopDeviceConnectionProxy { public IntPtr vtbl; }

/// <summary>Receives the database access's calls.</summary>
internal struct DeviceDatabaseAccessNotifyProxy { public IntPtr vtbl; }

/// <summary>Receives backup, restore and clear progress for BackupRestoreDeviceService.</summary>
internal struct DeviceDatabaseLoaderNotifyProxy { public IntPtr vtbl; }

/// <summary>Receives media-card progress for BackupRestoreDeviceService.</summary>
internal struct MediaCardLoaderNotifyProxy { public IntPtr vtbl; }

/// <summary>Receives support-task progress for DeviceSupport.</summary>
internal struct DeviceSupportProxy { public IntPtr vtbl; }

/// <summary>Receives modem connection states for DataModemConnection.</summary>
internal struct TORRORARasConnectionNotifyProxy { public IntPtr vtbl; }

/// <summary>Tablet control-channel proxy (the tablet is reached over HTTP).</summary>
public struct QNXControlChannelProxy { public IntPtr vtbl; }

/// <summary>Tablet desktop-connection proxy.</summary>
internal struct QNXDesktopDeviceConnectionProxy { public IntPtr vtbl; }

/// <summary>The loader's user-interface side: forwards to the client's ILoaderClientEventHandler.</summary>
internal struct LoaderPresenterImpl { public IntPtr vtbl; }

/// <summary>The loader's data side: the device whose data the loader streams.</summary>
internal struct LoaderDataServicesImpl
{
    public IntPtr vtbl;

    internal sealed class Services
    {
        public IDeviceInternal Device;
    }
}

internal static unsafe class NativeProxy
{
    internal static T* Create<T>(object receiver) where T : unmanaged { return Native.New<T>(receiver); }
    internal static void Release(void* proxy) { Native.Release(proxy); }
}

/// <summary>Routes the shared support proxy's progress to the device that registered last.</summary>
internal static unsafe class DeviceNotifySupportNative
{
    internal sealed class Receiver : IGallaViaDeviceSupportNotify.Calls
    {
        public DeviceInternal Device;
        public Action<IGallaViaDeviceSupportNotify.task, float> Progress;

        void IGallaViaDeviceSupportNotify.Calls.Progress(IGallaViaDeviceSupportNotify.task task, float progress)
        {
            Action<IGallaViaDeviceSupportNotify.task, float> handler = Progress;
            if (handler != null) handler(task, progress);
        }
    }

    internal static void DeviceSupportNotifyRegisterGallaViaDevice(DeviceSupportProxy* proxy, DeviceInternal device)
    {
        ((Receiver)Native.Target(proxy)).Device = device;
    }
}

#endregion

namespace msclr.interop
{
    /// <summary>The msclr marshalling context the C++/CLI compiler links into each assembly.</summary>
    internal sealed unsafe class marshal_context : IDisposable
    {
        public string marshal_as(ushort* from) { return from == null ? null : new string((char*)from); }
        public string marshal_as(sbyte* from) { return from == null ? null : new string(from); }
        public void Dispose() { }
    }
}
