/*
 * Bridges native callback objects and holder structs to managed objects. A managed target is
 * pinned by a GCHandle whose IntPtr sits in the first pointer-sized slot of a holder; Get methods
 * rebuild the handle and cast its Target. Proxy callbacks read these holders at fixed byte offsets
 * inside the proxy and forward device, transport, power, channel and log events to the resolved
 * service, device, delegate or logger. Raw-pointer holders are cleared, read or handed out as
 * out-parameter slots, and separate helpers count under a critical section and convert ANSI and
 * wide strings. A GCHandle holder must be created before any Get or Set on it and freed once;
 * freeing zeroes the slot.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using desktop_device_connection;

internal partial class Module1
{
    /// <summary>
    /// Rebuilds the GCHandle from the IntPtr at the start of the struct and casts its target. A
    /// zeroed slot makes FromIntPtr throw, and a target of another type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    internal static unsafe DeviceSupportProgress GetSupportProgressFromHandle(DeviceSupportHandle* handle)
    {
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (DeviceSupportProgress)gch.Target;
    }

    /// <summary>
    /// Performs the same lookup as GetSupportProgressFromHandle.
    /// </summary>
    internal static unsafe DeviceSupportProgress GetSupportProgressFromPointer(DeviceSupportHandle* handle)
    {
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)handle);
        return (DeviceSupportProgress)gch.Target;
    }

    /// <summary>
    /// Compares the 16 bytes of the two GUID structures and returns an int: 1 when they are
    /// identical, 0 otherwise.
    /// </summary>
    internal static unsafe int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
    {
        return memcmp((void*)rguid1, (void*)rguid2, 16u) == 0 ? 1 : 0;
    }

    /// <summary>
    /// Formats the matching TransportType name; any transport other than USB or TCP maps to
    /// Unknown.
    /// </summary>
    internal static string getTransportString(IDevice.device_transport transport)
    {
        switch (transport)
        {
            case IDevice.device_transport.USB:
                return string.Format("{0}", CalneVio.Services.Device.TransportType.Usb);
            case IDevice.device_transport.TCP:
                return string.Format("{0}", CalneVio.Services.Device.TransportType.Tcp);
            default:
                return string.Format("{0}", CalneVio.Services.Device.TransportType.Unknown);
        }
    }

    #region DeviceMonitorProxy

    /// <summary>
    /// Each forwarder resolves the monitor service handle stored 4 bytes into the proxy on every
    /// call. That handle must therefore be valid from the first native event until the last.
    /// </summary>
    internal static unsafe void ForwardDeviceAttached(DeviceMonitorProxy* proxy, IDevice* device)
    {
        GetMonitorService((MonitorServiceHandle*)((byte*)proxy + 4)).deviceAttached(device);
    }

    internal static unsafe void ForwardDeviceDetached(DeviceMonitorProxy* proxy, IDevice* device)
    {
        GetMonitorService((MonitorServiceHandle*)((byte*)proxy + 4)).deviceDetached(device);
    }

    internal static unsafe void ForwardTransportAdded(DeviceMonitorProxy* proxy, IDevice* device, IDevice.device_transport transport)
    {
        GetMonitorService((MonitorServiceHandle*)((byte*)proxy + 4)).deviceTransportAdded(device, transport);
    }

    internal static unsafe void ForwardTransportRemoved(DeviceMonitorProxy* proxy, IDevice* device, IDevice.device_transport transport)
    {
        GetMonitorService((MonitorServiceHandle*)((byte*)proxy + 4)).deviceTransportRemoved(device, transport);
    }

    internal static unsafe void ForwardDriverPowerEvent(DeviceMonitorProxy* proxy, IDeviceMonitorNotify.PowerEvent powerEvent)
    {
        GetMonitorService((MonitorServiceHandle*)((byte*)proxy + 4)).driverPowerEvent(powerEvent);
    }

    #endregion

    #region DeviceLockedNotifyProxy

    /// <summary>
    /// TransportUpdate(true) always runs first. The TransportAdded event is raised through the
    /// delegate held 8 bytes in only when the byte 12 bytes into the proxy is nonzero. Both the
    /// device update and the event data resolve the handle at offset 4.
    /// </summary>
    internal static unsafe void HandleLockedTransportAdded(DeviceLockedNotifyProxy* proxy, IDevice* device, IDevice.device_transport transport)
    {
        GetDeviceHandleTargetCopy((DeviceHandle*)((byte*)proxy + 4)).TransportUpdate(true);

        if (*((byte*)proxy + 12) != 0)
        {
            GetUpdateDelegate((UpdateDelegateHandle*)((byte*)proxy + 8)).Invoke(
                new CalneVio.Services.Device.Events.DeviceUpdateEventData(
                    GetDeviceHandleTarget((DeviceHandle*)((byte*)proxy + 4)),
                    CalneVio.Services.Device.Events.DeviceUpdateEventType.TransportAdded));
        }
    }

    /// <summary>
    /// Mirrors the added handler, and also passes true to TransportUpdate; only the event type
    /// raised differs.
    /// </summary>
    internal static unsafe void HandleLockedTransportRemoved(DeviceLockedNotifyProxy* proxy, IDevice* device, IDevice.device_transport transport)
    {
        GetDeviceHandleTargetCopy((DeviceHandle*)((byte*)proxy + 4)).TransportUpdate(true);

        if (*((byte*)proxy + 12) != 0)
        {
            GetUpdateDelegate((UpdateDelegateHandle*)((byte*)proxy + 8)).Invoke(
                new CalneVio.Services.Device.Events.DeviceUpdateEventData(
                    GetDeviceHandleTarget((DeviceHandle*)((byte*)proxy + 4)),
                    CalneVio.Services.Device.Events.DeviceUpdateEventType.TransportRemoved));
        }
    }

    #endregion

    #region Loggers

    /// <summary>
    /// SetLoggerTarget rewrites an existing handle 4 bytes in, so that handle must already be
    /// allocated, for example by CreateNullLoggerHandle. Only then is the logger registered as the
    /// debug-line sink and Sq_Debug called with 6.
    /// </summary>
    internal static unsafe void InitializeNativeLogger(native_logger* logger, managed_native_logger managedLogger)
    {
        SetLoggerTarget((LoggerHandle*)((byte*)logger + 4), managedLogger);
        ISq_DebugNotify((DebugLog.DebugLineNotify*)logger);
        Sq_Debug(6);
    }

    internal static unsafe void ShutdownNativeLogger(native_logger* logger)
    {
        SqClose_DebugNotify();
    }

    /// <summary>
    /// Copies the native text, up to its first zero character, into a managed string, so the
    /// managed logger never holds the native buffer.
    /// </summary>
    internal static unsafe void ForwardNativeLog(native_logger* logger, DebugLog.Level level, torrora.TORRORAString* str)
    {
        string text = new string((char*)GetStringBuffer(str));
        GetLoggerTarget((LoggerHandle*)((byte*)logger + 4)).handleLog(level, text);
    }

    /// <summary>
    /// Retargets the already allocated handle 4 bytes in to the log4net logger named for the device
    /// manager executable.
    /// </summary>
    internal static unsafe void InitializeRdmLogger(rdm_logger* logger)
    {
        SetLogServiceTarget((LogServiceHandle*)((byte*)logger + 4),
            CalneVio.Services.Logging.PlatformLogService.GetLogger("TorroraDeviceManager.exe"));
    }

    /// <summary>
    /// Every priority is logged at debug level, and the text is passed as the format string with an
    /// empty argument array.
    /// </summary>
    internal static unsafe void ForwardRdmDebugLog(rdm_logger* logger, int priority, ushort* text)
    {
        object[] args = new object[0];
        GetLogService((LogServiceHandle*)((byte*)logger + 4)).DebugFormat(new string((char*)text), args);
    }

    /// <summary>
    /// Destroys the logger, then frees its memory only when bit 0 of flags is set. The same pointer
    /// is returned either way, so after a deleting call it must not be dereferenced.
    /// </summary>
    internal static unsafe void* ReleaseNativeLogger(native_logger* logger, uint flags)
    {
        DestroyNativeLogger(logger);
        if ((flags & 1u) != 0u)
        {
            delete((void*)logger);
        }
        return (void*)logger;
    }

    #endregion

    /// <summary>
    /// Only None has a feature mapping; every other capability throws ArgumentException.
    /// </summary>
    internal static IDeviceMonitor.feature DeviceMonitorCapabilityToFeature(CalneVio.Services.Device.DeviceMonitorCapability capability)
    {
        switch (capability)
        {
            case CalneVio.Services.Device.DeviceMonitorCapability.None:
                return IDeviceMonitor.feature.NONE;
        }
        throw new ArgumentException("Invalid capability parameter");
    }

    #region Managed handle holders

    /// <summary>
    /// A normal GCHandle keeps target from being collected until it is freed. Its IntPtr is written
    /// into the holder's first slot.
    /// </summary>
    internal static unsafe MonitorServiceHandle* CreateMonitorServiceHandle(MonitorServiceHandle* holder, CalneVio.Services.Device.DeviceMonitorService target)
    {
        *(IntPtr*)holder = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return holder;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeMonitorServiceHandle(MonitorServiceHandle* holder)
    {
        // FromIntPtr throws on a zeroed slot, so because the slot is zeroed here, a second free on
        // the same holder fails instead of freeing an unrelated handle.
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)holder);
        gch.Free();
        *(IntPtr*)holder = IntPtr.Zero;
    }

    internal static unsafe CalneVio.Services.Device.DeviceMonitorService GetMonitorService(MonitorServiceHandle* holder)
    {
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)holder);
        return (CalneVio.Services.Device.DeviceMonitorService)gch.Target;
    }

    internal static unsafe DeviceHandle* CreateDeviceInternalHandle(DeviceHandle* holder, CalneVio.Services.Device.IDeviceInternal target)
    {
        *(IntPtr*)holder = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return holder;
    }

    internal static unsafe UpdateDelegateHandle* CreateUpdateDelegateHandle(UpdateDelegateHandle* holder, CalneVio.Services.Device.DeviceUpdateEventDelegate target)
    {
        *(IntPtr*)holder = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return holder;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeUpdateDelegateHandle(UpdateDelegateHandle* holder)
    {
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)holder);
        gch.Free();
        *(IntPtr*)holder = IntPtr.Zero;
    }

    internal static unsafe CalneVio.Services.Device.DeviceUpdateEventDelegate GetUpdateDelegate(UpdateDelegateHandle* holder)
    {
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)holder);
        return (CalneVio.Services.Device.DeviceUpdateEventDelegate)gch.Target;
    }

    [DebuggerStepThrough]
    internal static unsafe LoggerHandle* CreateNullLoggerHandle(LoggerHandle* holder)
    {
        *(IntPtr*)holder = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return holder;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeLoggerHandle(LoggerHandle* holder)
    {
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)holder);
        gch.Free();
        *(IntPtr*)holder = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    internal static unsafe LoggerHandle* SetLoggerTarget(LoggerHandle* holder, managed_native_logger target)
    {
        // Setting Target changes what the existing handle points to, so the IntPtr in the holder
        // stays valid and needs no write-back.
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)holder);
        gch.Target = target;
        return holder;
    }

    internal static unsafe managed_native_logger GetLoggerTarget(LoggerHandle* holder)
    {
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)holder);
        return (managed_native_logger)gch.Target;
    }

    [DebuggerStepThrough]
    internal static unsafe LogServiceHandle* CreateNullLogServiceHandle(LogServiceHandle* holder)
    {
        *(IntPtr*)holder = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return holder;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeLogServiceHandle(LogServiceHandle* holder)
    {
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)holder);
        gch.Free();
        *(IntPtr*)holder = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    internal static unsafe LogServiceHandle* SetLogServiceTarget(LogServiceHandle* holder, log4net.ILog target)
    {
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)holder);
        gch.Target = target;
        return holder;
    }

    internal static unsafe log4net.ILog GetLogService(LogServiceHandle* holder)
    {
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)holder);
        return (log4net.ILog)gch.Target;
    }

    internal static unsafe QnxDeviceHolder* CreateQnxDeviceHolder(QnxDeviceHolder* holder, CalneVio.Services.QNXDevice.QNXDeviceInternal target)
    {
        *(IntPtr*)holder = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return holder;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeQnxDeviceHolder(QnxDeviceHolder* holder)
    {
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)holder);
        gch.Free();
        *(IntPtr*)holder = IntPtr.Zero;
    }

    internal static unsafe CalneVio.Services.QNXDevice.QNXDeviceInternal GetQnxDeviceInternal(QnxDeviceHolder* holder)
    {
        GCHandle gch = GCHandle.FromIntPtr(*(IntPtr*)holder);
        return (CalneVio.Services.QNXDevice.QNXDeviceInternal)gch.Target;
    }

    #endregion

    #region Native pointer holders

    /// <summary>
    /// Native pointer holders store a raw pointer, not a GCHandle, so clearing only writes zero
    /// into the first slot.
    /// </summary>
    internal static unsafe MonitorPointerHolder* ClearMonitorPointer(MonitorPointerHolder* holder)
    {
        *(IntPtr*)holder = IntPtr.Zero;
        return holder;
    }

    /// <summary>
    /// Hands out the holder's own address as a slot that native code can write a monitor pointer
    /// into.
    /// </summary>
    internal static unsafe IDeviceMonitor** MonitorPointerAsDoublePointer(MonitorPointerHolder* holder)
    {
        return (IDeviceMonitor**)holder;
    }

    /// <summary>
    /// Returns the stored pointer and nulls the slot, so the caller takes it over and the holder no
    /// longer refers to it.
    /// </summary>
    internal static unsafe IDeviceMonitor* TakeMonitorPointer(MonitorPointerHolder* holder)
    {
        IDeviceMonitor* monitor = *(IDeviceMonitor**)holder;
        *(IDeviceMonitor**)holder = null;
        return monitor;
    }

    internal static unsafe NativeCppObject* ClearQnxCategoryHolder(NativeCppObject* holder)
    {
        *(IntPtr*)holder = IntPtr.Zero;
        return holder;
    }

    internal static unsafe NativeCppObject* ClearQnxCategoryHolderWithFlag(NativeCppObject* holder, int nNull)
    {
        *(IntPtr*)holder = IntPtr.Zero;
        return holder;
    }

    /// <summary>
    /// Reads the first slot as a category reference; GetQnxCategoryItem reads the same slot as the
    /// interface pointer.
    /// </summary>
    internal static unsafe QnxCategoryRef* GetQnxCategoryRef(NativeCppObject* holder)
    {
        return *(QnxCategoryRef**)holder;
    }

    internal static unsafe IBackupQNXCategory* GetQnxCategoryItem(NativeCppObject* holder)
    {
        return *(IBackupQNXCategory**)holder;
    }

    internal static unsafe IBackupQNXCategory** GetQnxCategoryItemPointer(NativeCppObject* holder)
    {
        return (IBackupQNXCategory**)holder;
    }

    internal static unsafe BackupContainerSlot* ClearZeroInitHolder(BackupContainerSlot* holder, int nNull)
    {
        *(IntPtr*)holder = IntPtr.Zero;
        return holder;
    }

    internal static unsafe ContainerInfoHolder* ClearContainerInfoHolder(ContainerInfoHolder* holder, int nNull)
    {
        *(IntPtr*)holder = IntPtr.Zero;
        return holder;
    }

    internal static unsafe ContainerInfoRef* GetContainerInfoRef(ContainerInfoHolder* holder)
    {
        return *(ContainerInfoRef**)holder;
    }

    internal static unsafe IBackupContainerInfo** GetContainerInfoPointer(ContainerInfoHolder* holder)
    {
        return (IBackupContainerInfo**)holder;
    }

    #endregion

    #region QNXDesktopDeviceConnectionProxy

    internal static unsafe void HandleQnxDisconnected(QNXDesktopDeviceConnectionProxy* proxy, IDevice* device)
    {
        // The channel handler sits 8 bytes into the proxy. When it resolves to null, the
        // disconnect notice is dropped.
        if ((object)GetChannelHandler((ChannelHandlerHandle*)((byte*)proxy + 8)) != null)
        {
            GetChannelHandlerForEvents((ChannelHandlerHandle*)((byte*)proxy + 8)).OnDisconnected();
        }
    }

    internal static unsafe void HandleQnxData(QNXDesktopDeviceConnectionProxy* proxy, IDevice* device)
    {
        // Same null guard as HandleQnxDisconnected, and the data notice is dropped in the same
        // way.
        if ((object)GetChannelHandler((ChannelHandlerHandle*)((byte*)proxy + 8)) != null)
        {
            GetChannelHandlerForEvents((ChannelHandlerHandle*)((byte*)proxy + 8)).OnData();
        }
    }

    #endregion

    #region InternalSambaCredentials

    /// <summary>
    /// Each accessor returns the data pointer of the wide string stored at a fixed byte offset in
    /// the credentials struct: 88, 32 or 60.
    /// </summary>
    internal static unsafe ushort* GetSambaWStringField88(InternalSambaCredentials* credentials)
    {
        return GetWideStringData((std.StdWString*)((byte*)credentials + 88));
    }

    internal static unsafe ushort* GetSambaWStringField32(InternalSambaCredentials* credentials)
    {
        return GetWideStringData((std.StdWString*)((byte*)credentials + 32));
    }

    internal static unsafe ushort* GetSambaWStringField60(InternalSambaCredentials* credentials)
    {
        return GetWideStringData((std.StdWString*)((byte*)credentials + 60));
    }

    #endregion

    internal static unsafe uint IncrementRefCount(CriticalSectionRef* counter)
    {
        // The count lives 4 bytes in and the lock 8 bytes in. The new value is read before leaving
        // the lock, so concurrent callers get distinct results; for example, a count of 2 becomes
        // 3 and this call returns 3.
        _RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)((byte*)counter + 8);
        int* count = (int*)((byte*)counter + 4);

        EnterCriticalSection(section);
        *count = *count + 1;
        uint result = (uint)*count;
        LeaveCriticalSection(section);

        return result;
    }

    #region COM pointer holders

    internal static unsafe NetworkVolumeItem* GetNetworkVolumeItem(NativeValueWrapper* holder)
    {
        return *(NetworkVolumeItem**)holder;
    }

    internal static unsafe IDeviceNetworkVolume* GetNetworkVolumePointer(NativeValueWrapper* holder)
    {
        return *(IDeviceNetworkVolume**)holder;
    }

    internal static unsafe bool IsNetworkVolumeEqual(NativeValueWrapper* holder, IDeviceNetworkVolume* pT)
    {
        // Compares raw addresses only, with no reference counting or interface query.
        return *(IDeviceNetworkVolume**)holder == pT;
    }

    internal static unsafe SambaCredentialsHolder* ClearSambaCredentialsHolder(SambaCredentialsHolder* holder)
    {
        *(IntPtr*)holder = IntPtr.Zero;
        return holder;
    }

    internal static unsafe InternalSambaCredentials* GetSambaCredentials(SambaCredentialsHolder* holder)
    {
        return *(InternalSambaCredentials**)holder;
    }

    internal static unsafe TransportHolder* ClearTransportHolder(TransportHolder* holder)
    {
        *(IntPtr*)holder = IntPtr.Zero;
        return holder;
    }

    internal static unsafe TransportRef* GetTransportRef(TransportHolder* holder)
    {
        return *(TransportRef**)holder;
    }

    internal static unsafe ITransport** GetTransportPointer(TransportHolder* holder)
    {
        return (ITransport**)holder;
    }

    internal static unsafe bool IsTransportEqual(TransportHolder* holder, ITransport* pT)
    {
        return !IsTransportPointerEqual(holder, pT);
    }

    internal static unsafe PropertyMapHolder* ClearPropertyMapHolder(PropertyMapHolder* holder)
    {
        *(IntPtr*)holder = IntPtr.Zero;
        return holder;
    }

    internal static unsafe PropertyMapRef* GetPropertyMapRef(PropertyMapHolder* holder)
    {
        return *(PropertyMapRef**)holder;
    }

    internal static unsafe managed_objects.IPropertyMap** GetPropertyMapPointer(PropertyMapHolder* holder)
    {
        return (managed_objects.IPropertyMap**)holder;
    }

    internal static unsafe VolumesRef* GetVolumesRef(VolumesHolder* holder)
    {
        return *(VolumesRef**)holder;
    }

    internal static unsafe bool IsVolumesEqual(VolumesHolder* holder, IDeviceVolumes* pT)
    {
        return *(IDeviceVolumes**)holder == pT;
    }

    internal static unsafe NetworkAdapterRef* GetAdapterRef(NetworkAdapterHolder* holder)
    {
        return *(NetworkAdapterRef**)holder;
    }

    internal static unsafe bool IsTransportPointerEqual(TransportHolder* holder, ITransport* pT)
    {
        return *(ITransport**)holder == pT;
    }

    #endregion

    #region String conversion

    internal static unsafe uint ConvertAnsiToWideLength(sbyte* source, uint count)
    {
        if (count > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
        }

        // A null output buffer asks only for the required length, and 1 is added for the
        // terminator; for example, 5 single-byte characters give 6. A result of 0 with nonzero
        // count means failure, while a count of 0 returns 1.
        uint length = (uint)MultiByteToWideChar(3u, 0u, source, (int)count, null, 0);
        if (length == 0u && count != 0u)
        {
            throw new ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
        }

        return length + 1u;
    }

    internal static unsafe void ConvertAnsiToWide(ushort* dest, uint size, sbyte* source, uint count)
    {
        if (size > int.MaxValue || count > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
        }

        // Size should come from ConvertAnsiToWideLength. Output must leave room for the
        // terminator, so written equal to size throws, and zero written is accepted only when size
        // is 1. Example: size 6 for 5 characters writes 5 and puts the zero at index 5.
        uint written = (uint)MultiByteToWideChar(3u, 0u, source, (int)count, dest, (int)size);
        if (written >= size || (written == 0u && size != 1u))
        {
            throw new ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
        }

        dest[written] = 0;
    }

    internal static unsafe string MarshalAnsiString(sbyte** fromObject)
    {
        // A null pointer yields null rather than an empty string; otherwise the length comes from
        // strlen, so the text must be zero-terminated.
        if (*fromObject == null)
        {
            return null;
        }
        return MarshalAnsiStringCounted(*fromObject, strlen(*fromObject));
    }

    internal static unsafe string MarshalWideString(ushort** fromObject)
    {
        if (*fromObject == null)
        {
            return null;
        }
        return new string((char*)*fromObject);
    }

    /// <summary>
    /// Stores the pointer without copying. FreeWStringPointer later deletes it, so the holder owns
    /// it from here on.
    /// </summary>
    internal static unsafe std.WStringPointer* InitWStringPointer(std.WStringPointer* holder, ushort* value)
    {
        *(ushort**)holder = value;
        return holder;
    }

    internal static unsafe void FreeWStringPointer(std.WStringPointer* holder)
    {
        delete(*(ushort**)holder);
    }

    internal static unsafe ushort* GetWStringPointer(std.WStringPointer* holder)
    {
        return *(ushort**)holder;
    }

    #endregion
}

namespace std
{
    /// <summary>
    /// Size 28 makes the struct occupy that many bytes with no managed fields. Pointers to it can
    /// then be passed to the native narrow-string helpers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct StdString
    {
        public static unsafe void CopyAssignString(StdString* target, StdString* source)
        {
            global::Module1.CopyNarrowString(target, source);
        }

        public static unsafe void DestroyString(StdString* target)
        {
            global::Module1.ReleaseNarrowString(target);
        }
    }

    internal struct StdCopyable
    {
        /// <summary>
        /// Copy assignment is delegated entirely to AssignMemberHolder.
        /// </summary>
        public static unsafe void CopyAssignCopyable(StdCopyable* target, StdCopyable* source)
        {
            global::Module1.AssignMemberHolder(target, source);
        }
    }
}
