/*
 * Static callbacks and helpers that connect native loader, backup and database notification
 * structures to managed handlers. Native structs keep 32-bit GCHandle values at fixed byte
 * offsets. The Allocate, Set, Get and Free helper groups create, fill, read and release those
 * handles. Callbacks such as DisplayMessageBox, ReportDatabaseBackupProgress and
 * ReportMediaCardProgress read a handle at an offset inside their native object and forward the
 * call to its managed target. Content-protection callbacks resolve IDeviceEventHandler from
 * DeviceModule.UnityContainer. The remaining helpers work on vectors of 4-byte and 28-byte
 * elements through pointer fields at offsets 12, 16 and 20, and on iterators whose position sits
 * at offset 4.
 */
using desktop_device_connection;
using CalneVio.Services.Device.LogService;
using CalneVio.Services.Device.AppLoader;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device;
using std;
using CalneVio.Services.Interfaces.DataServices;
using CalneVio.Services.Interfaces.BesIntegration;
using CalneVio.Services.Common;
using Microsoft.Practices.Unity;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System;
using CalneVio.Services.Interfaces;

internal partial class Module1
{
    /// <summary>
    /// Asks the presenter's client event handler to show a message box and returns its answer. The
    /// handler comes from the GCHandle stored 4 bytes into the presenter. When that handle's target
    /// is null, the method returns uint.MaxValue instead. Title and message are copied into managed
    /// strings up to their terminating zero, so both pointers must point to NUL-terminated UTF-16
    /// text.
    /// </summary>
    internal static unsafe uint DisplayMessageBox(CalneVio.Services.Device.AppLoader.LoaderPresenterImpl* e, ushort* wcsTitle, ushort* wcsMessage, uint ulType) {
        uint h = default;
        var _ = new object[0];
        Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderPresenterImpl::OnDisplayMessageBox]", _);
        if (GetClientEventHandle((ClientEventHandleRef*)((nint)e + 4)) is object)
        {
            h = GetClientEventHandleCopy((ClientEventHandleRef*)((nint)e + 4)).OnDisplayMessageBox(new string((char*)wcsTitle), new string((char*)wcsMessage), ulType);
        }
        else
        {
            h = uint.MaxValue;
        }

        return h;
    }

    /// <summary>
    /// Forwards a content-protection change, with a null sender, to the IDeviceEventHandler
    /// resolved from DeviceModule.UnityContainer. Any exception from the resolve or from the
    /// handler is logged with its details and swallowed, so it does not leave this method.
    /// </summary>
    internal static unsafe void NotifyContentProtection(CalneVio.Services.Device.AppLoader.LoaderPresenterImpl* e, [MarshalAs(UnmanagedType.U1)] bool bEnabled) {
        var h = default(Exception);
        IDeviceEventHandler i = null;
        Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderPresenterImpl::OnContentProtectionEvent] Value: {0}", bEnabled);
        try
        {
            i = DeviceModule.UnityContainer.Resolve<IDeviceEventHandler>();
            i.DeviceContentProtectionEvent(null, bEnabled);
        }
        catch (Exception ex)
        {
            h = ex;
            var _ = new object[0];
            Logger.ErrorFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderPresenterImpl::OnContentProtectionEvent] Fatal error in handling content protection event", _);
            Logger.Error("Exception:", h);
        }
    }

    /// <summary>
    /// Builds a one-line log description of a target device, or returns "Unspecified target device"
    /// when the argument is null. Pin and HardwareID use the X hex format, so a Pin of 42 prints as
    /// 2A. The four string fields print "null" when they are null.
    /// </summary>
    internal static string TargetDeviceToString(TargetDeviceInformation targetDevice)
    {
        var _ = default(string);
        _ = "Unspecified target device";
        if ((object)targetDevice is not null)
        {
            // The eight entries, indices 0 to 7, match placeholders {0} through {7} in the format
            // string below, so a new field must be added to both.
            var _0 = new object[7 + 0 + 1];
            _0[0] = targetDevice.Pin;
            _0[1] = targetDevice.Guid;
            _0[2] = targetDevice.HardwareID;
            _0[3] = targetDevice.VendorID;
            _0[4] = (targetDevice.PlatformVersion ?? "null");
            _0[5] = (targetDevice.GallaViaVersion ?? "null");
            _0[6] = (targetDevice.IMEI ?? "null");
            _0[7] = (targetDevice.BoardSerialNumber ?? "null");
            _ = string.Format("Pin: {0:X}, Guid: {1} hardware: {2:X}, vendor: {3}, osVer: {4}, appsVer: {5}, IMEI: {6}, BSN: {7}", _0);
        }

        var ret = _;
        return ret;
    }

    /// <summary>
    /// Returns the device's ToString text, or the literal "null" for a null device, so a missing
    /// device is still visible in log lines.
    /// </summary>
    internal static string GetDeviceLogId(IDeviceInternal device)
    {
        var _ = device == null ? "null" : device.ToString();
        var ret = string.Format("{0}", _);
        return ret;
    }

    /// <summary>
    /// Releases the GCHandle kept 4 bytes into the device-services object through FreeDeviceHandle,
    /// which also zeroes that slot.
    /// </summary>
    internal static unsafe void ReleaseDeviceServices(CalneVio.Services.Device.AppLoader.LoaderDeviceServicesImpl* e) {
        FreeDeviceHandle((DeviceHandle*)((nint)e + 4));
    }

    /// <summary>
    /// Calls dhk on the object, then deletes it only when bit 0 of h is set: h = 1 deletes, while h
    /// = 0 or h = 2 does not. The original pointer is returned either way, so after a deleting call
    /// it must not be dereferenced.
    /// </summary>
    internal static unsafe void* DisposeDataServices(LoaderDataServicesImpl* e, uint h) {
        dhk(e);
        if ((h & 1) is not 0)
        {
            delete(e);
        }

        var ret = (void*)e;
        return ret;
    }

    /// <summary>
    /// Passes the wide-string member at byte offset 8 to ego.
    /// </summary>
    internal static unsafe void DestroySubscriptionOptions(LoaderSubscriptionOptions* e) {
        ego((StdWString*)((nint)e + 8));
    }

    /// <summary>
    /// Passes the wide-string member at byte offset 4 to ego.
    /// </summary>
    internal static unsafe void DestroyLoaderString(LoaderString* e) {
        ego((StdWString*)((nint)e + 4));
    }

    /// <summary>
    /// Passes the element vector at byte offset 4 to dib.
    /// </summary>
    internal static unsafe void DestroyLoaderStringList(LoaderStringList* e) {
        dib((ElementVector*)((nint)e + 4));
    }

    /// <summary>
    /// Each ParameterSlot type reports one fixed LoaderParameterType. This one reports Message
    /// whatever the slot holds.
    /// </summary>
    internal static unsafe LoaderParameterType GetParameterSlotOneType(ParameterSlotOne* e) {
        var ret = LoaderParameterType.Message;
        return ret;
    }

    /// <summary>
    /// Returns the slot's own address when Message is requested and null for any other type, so
    /// callers must check for null before using the result.
    /// </summary>
    internal static unsafe void* GetParameterSlotOneValue(ParameterSlotOne* e, LoaderParameterType nOperation) {
        var ret = default(void*);
        if (LoaderParameterType.Message == nOperation)
        {
            ret = (void*)e;
        }
        else
        {
            ret = default;
        }

        return ret;
    }

    /// <summary>
    /// Returns true for every slot without inspecting any field.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsParameterSlotOneValid(ParameterSlotOne* e) {
        bool h = default;
        h = true;
        return h;
    }

    /// <summary>
    /// Reports Option for every ParameterSlotTwo.
    /// </summary>
    internal static unsafe LoaderParameterType GetParameterSlotTwoType(ParameterSlotTwo* e) {
        var ret = LoaderParameterType.Option;
        return ret;
    }

    /// <summary>
    /// Uses the same matching rule as the Message slot: a request for Option yields this slot's
    /// address, and any other type yields null.
    /// </summary>
    internal static unsafe void* GetParameterSlotTwoValue(ParameterSlotTwo* e, LoaderParameterType nOperation) {
        var ret = default(void*);
        if (LoaderParameterType.Option == nOperation)
        {
            ret = (void*)e;
        }
        else
        {
            ret = default;
        }

        return ret;
    }

    /// <summary>
    /// Unconditionally true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsParameterSlotTwoValid(ParameterSlotTwo* e) {
        bool h = default;
        h = true;
        return h;
    }

    /// <summary>
    /// Reports Regex for every ParameterSlotThree.
    /// </summary>
    internal static unsafe LoaderParameterType GetParameterSlotThreeType(ParameterSlotThree* e) {
        var ret = LoaderParameterType.Regex;
        return ret;
    }

    /// <summary>
    /// Only a Regex request returns the slot; a request for Progress on this slot, for example,
    /// yields null.
    /// </summary>
    internal static unsafe void* GetParameterSlotThreeValue(ParameterSlotThree* e, LoaderParameterType nOperation) {
        var ret = default(void*);
        if (LoaderParameterType.Regex == nOperation)
        {
            ret = (void*)e;
        }
        else
        {
            ret = default;
        }

        return ret;
    }

    /// <summary>
    /// Unconditionally true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsParameterSlotThreeValid(ParameterSlotThree* e) {
        bool h = default;
        h = true;
        return h;
    }

    /// <summary>
    /// Reports Progress for every ParameterSlotFour.
    /// </summary>
    internal static unsafe LoaderParameterType GetParameterSlotFourType(ParameterSlotFour* e) {
        var ret = LoaderParameterType.Progress;
        return ret;
    }

    /// <summary>
    /// Returns the slot address for a Progress request and null for anything else.
    /// </summary>
    internal static unsafe void* GetParameterSlotFourValue(ParameterSlotFour* e, LoaderParameterType nOperation) {
        var ret = default(void*);
        if (LoaderParameterType.Progress == nOperation)
        {
            ret = (void*)e;
        }
        else
        {
            ret = default;
        }

        return ret;
    }

    /// <summary>
    /// Unconditionally true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsParameterSlotFourValid(ParameterSlotFour* e) {
        bool h = default;
        h = true;
        return h;
    }

    /// <summary>
    /// Reports StringList for every ParameterSlotSix.
    /// </summary>
    internal static unsafe LoaderParameterType GetParameterSlotSixType(ParameterSlotSix* e) {
        var ret = LoaderParameterType.StringList;
        return ret;
    }

    /// <summary>
    /// Returns the slot address for a StringList request and null for anything else.
    /// </summary>
    internal static unsafe void* GetParameterSlotSixValue(ParameterSlotSix* e, LoaderParameterType nOperation) {
        var ret = default(void*);
        if (LoaderParameterType.StringList == nOperation)
        {
            ret = (void*)e;
        }
        else
        {
            ret = default;
        }

        return ret;
    }

    /// <summary>
    /// Unconditionally true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsParameterSlotSixValid(ParameterSlotSix* e) {
        bool h = default;
        h = true;
        return h;
    }

    /// <summary>
    /// Reports NavigationBar for every ParameterSlotEleven.
    /// </summary>
    internal static unsafe LoaderParameterType GetParameterSlotElevenType(ParameterSlotEleven* e) {
        var ret = LoaderParameterType.NavigationBar;
        return ret;
    }

    /// <summary>
    /// Returns the slot address for a NavigationBar request and null for anything else.
    /// </summary>
    internal static unsafe void* GetParameterSlotElevenValue(ParameterSlotEleven* e, LoaderParameterType nOperation) {
        var ret = default(void*);
        if (LoaderParameterType.NavigationBar == nOperation)
        {
            ret = (void*)e;
        }
        else
        {
            ret = default;
        }

        return ret;
    }

    /// <summary>
    /// Unconditionally true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsParameterSlotElevenValid(ParameterSlotEleven* e) {
        bool h = default;
        h = true;
        return h;
    }

    /// <summary>
    /// Reports NavigationLabel for every ParameterSlotTwelve.
    /// </summary>
    internal static unsafe LoaderParameterType GetParameterSlotTwelveType(ParameterSlotTwelve* e) {
        var ret = LoaderParameterType.NavigationLabel;
        return ret;
    }

    /// <summary>
    /// Returns the slot address for a NavigationLabel request and null for anything else.
    /// </summary>
    internal static unsafe void* GetParameterSlotTwelveValue(ParameterSlotTwelve* e, LoaderParameterType nOperation) {
        var ret = default(void*);
        if (LoaderParameterType.NavigationLabel == nOperation)
        {
            ret = (void*)e;
        }
        else
        {
            ret = default;
        }

        return ret;
    }

    /// <summary>
    /// Unconditionally true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsParameterSlotTwelveValid(ParameterSlotTwelve* e) {
        bool h = default;
        h = true;
        return h;
    }

    /// <summary>
    /// Creates a GCHandle with no target and stores its value, narrowed to 32 bits, in the slot's
    /// first 4 bytes. SetDeviceHandleTarget fills in the target afterwards. IntPtr.ToInt32 throws
    /// OverflowException if the value does not fit in 32 bits.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe DeviceHandle* AllocateDeviceHandle(DeviceHandle* e) {
        var h = (IntPtr)GCHandle.Alloc(null);
        *(int*)e = h.ToInt32();
        return e;
    }

    /// <summary>
    /// Frees the handle held in the slot and writes 0 back, so the slot no longer refers to it. The
    /// slot must hold a live handle: converting 0 back to a GCHandle throws
    /// InvalidOperationException.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeDeviceHandle(DeviceHandle* e) {
        var h = new System.IntPtr(*(int*)e);
        var i = (GCHandle)h;
        i.Free();
        *(int*)e = 0;
    }

    /// <summary>
    /// Keeps the existing handle and replaces its target with t, then returns the same slot
    /// pointer. Setting Target on the local GCHandle copy updates the shared handle, so the stored
    /// int stays valid.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe DeviceHandle* SetDeviceHandleTarget(DeviceHandle* e, IDeviceInternal t) {
        var ret = default(DeviceHandle*);
        var i = new System.IntPtr(*(int*)e);
        var m = (GCHandle)i;
        m.Target = t;
        ret = e;
        return ret;
    }

    /// <summary>
    /// Reads the handle from the slot and casts its target to IDeviceInternal. A null target gives
    /// null, and a target of another type throws InvalidCastException.
    /// </summary>
    internal static unsafe IDeviceInternal GetDeviceHandleTarget(DeviceHandle* e) {
        var ret = default(IDeviceInternal);
        var i = new System.IntPtr(*(int*)e);
        var m = (GCHandle)i;
        ret = (IDeviceInternal)m.Target;
        return ret;
    }

    /// <summary>
    /// Performs the same read and cast as GetDeviceHandleTarget, with an identical body.
    /// </summary>
    internal static unsafe IDeviceInternal GetDeviceHandleTargetCopy(DeviceHandle* e) {
        var ret = default(IDeviceInternal);
        var i = new System.IntPtr(*(int*)e);
        var m = (GCHandle)i;
        ret = (IDeviceInternal)m.Target;
        return ret;
    }

    /// <summary>
    /// Creates a GCHandle with no target and stores its 32-bit value in the slot.
    /// SetActivationDataHandleTarget supplies the object later.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe ActivationDataHandle* AllocateActivationDataHandle(ActivationDataHandle* e) {
        var h = (IntPtr)GCHandle.Alloc(null);
        *(int*)e = h.ToInt32();
        return e;
    }

    /// <summary>
    /// Frees the activation-data handle and zeroes the slot. The slot must hold a live handle.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeActivationDataHandle(ActivationDataHandle* e) {
        var h = new System.IntPtr(*(int*)e);
        var i = (GCHandle)h;
        i.Free();
        *(int*)e = 0;
    }

    /// <summary>
    /// Replaces the target of the existing handle with t and returns the same slot.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe ActivationDataHandle* SetActivationDataHandleTarget(ActivationDataHandle* e, IActivationData t) {
        var ret = default(ActivationDataHandle*);
        var i = new System.IntPtr(*(int*)e);
        var m = (GCHandle)i;
        m.Target = t;
        ret = e;
        return ret;
    }

    /// <summary>
    /// Casts the handle's target to IActivationData. A null target yields null.
    /// </summary>
    internal static unsafe IActivationData GetActivationDataHandleTarget(ActivationDataHandle* e) {
        var ret = default(IActivationData);
        var i = new System.IntPtr(*(int*)e);
        var m = (GCHandle)i;
        ret = (IActivationData)m.Target;
        return ret;
    }

    /// <summary>
    /// Same read and cast as GetActivationDataHandleTarget.
    /// </summary>
    internal static unsafe IActivationData GetActivationDataHandleTargetCopy(ActivationDataHandle* e) {
        var ret = default(IActivationData);
        var i = new System.IntPtr(*(int*)e);
        var m = (GCHandle)i;
        ret = (IActivationData)m.Target;
        return ret;
    }

    /// <summary>
    /// Unlike the device and activation handles, this handle is allocated with its target already
    /// set to t, so no separate set step follows.
    /// </summary>
    internal static unsafe ClientEventHandleRef* AllocateClientEventHandle(ClientEventHandleRef* e, ILoaderClientEventHandler t) {
        var ret = default(ClientEventHandleRef*);
        var h = (IntPtr)GCHandle.Alloc(t);
        *(int*)e = h.ToInt32();
        ret = e;
        return ret;
    }

    /// <summary>
    /// Frees the client event handle and zeroes the slot. DisplayMessageBox reads this slot, so it
    /// must not run after the free.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeClientEventHandle(ClientEventHandleRef* e) {
        var h = new System.IntPtr(*(int*)e);
        var i = (GCHandle)h;
        i.Free();
        *(int*)e = 0;
    }

    /// <summary>
    /// Casts the handle's target to ILoaderClientEventHandler. DisplayMessageBox uses a null result
    /// to choose its uint.MaxValue fallback.
    /// </summary>
    internal static unsafe ILoaderClientEventHandler GetClientEventHandle(ClientEventHandleRef* e) {
        var ret = default(ILoaderClientEventHandler);
        var i = new System.IntPtr(*(int*)e);
        var m = (GCHandle)i;
        ret = (ILoaderClientEventHandler)m.Target;
        return ret;
    }

    /// <summary>
    /// Same read and cast as GetClientEventHandle.
    /// </summary>
    internal static unsafe ILoaderClientEventHandler GetClientEventHandleCopy(ClientEventHandleRef* e) {
        var ret = default(ILoaderClientEventHandler);
        var i = new System.IntPtr(*(int*)e);
        var m = (GCHandle)i;
        ret = (ILoaderClientEventHandler)m.Target;
        return ret;
    }

    /// <summary>
    /// Counts 4-byte elements from the byte span between the pointer at offset 16 and the begin
    /// pointer at offset 12, shifted right by 2. For example, begin 0x1000 and 0x1010 at offset 16
    /// give 16 bytes, so 4.
    /// </summary>
    internal static unsafe uint GetVectorCount(std.zf* e) {
        var h = (uint)(*(int*)((nint)e + 16) - *(int*)((nint)e + 12)) >> 2;
        return h;
    }

    /// <summary>
    /// Returns begin plus _Pos * 4. A position at or past GetVectorCount first triggers
    /// _invalid_parameter_noinfo.
    /// </summary>
    internal static unsafe uint* GetVectorElementPointer(std.zf* e, uint _Pos) {
        if (_Pos >= GetVectorCount(e))
        {
            _invalid_parameter_noinfo();
        }

        var h = (uint*)(*(int*)((nint)e + 12) + (int)_Pos * 4);
        return h;
    }

    /// <summary>
    /// Allocates a handle whose target is the manager t and stores its 32-bit value in the slot.
    /// </summary>
    internal static unsafe BesManagerHandle* AllocateBesManagerHandle(BesManagerHandle* e, IBesIntegrationManager t) {
        var ret = default(BesManagerHandle*);
        var h = (IntPtr)GCHandle.Alloc(t);
        *(int*)e = h.ToInt32();
        ret = e;
        return ret;
    }

    /// <summary>
    /// Frees the manager handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeBesManagerHandle(BesManagerHandle* e) {
        var h = new System.IntPtr(*(int*)e);
        var i = (GCHandle)h;
        i.Free();
        *(int*)e = 0;
    }

    /// <summary>
    /// Casts the handle's target to IBesIntegrationManager.
    /// </summary>
    internal static unsafe IBesIntegrationManager GetBesManagerHandle(BesManagerHandle* e) {
        var ret = default(IBesIntegrationManager);
        var i = new System.IntPtr(*(int*)e);
        var m = (GCHandle)i;
        ret = (IBesIntegrationManager)m.Target;
        return ret;
    }

    /// <summary>
    /// Same read and cast as GetBesManagerHandle.
    /// </summary>
    internal static unsafe IBesIntegrationManager GetBesManagerHandleCopy(BesManagerHandle* e) {
        var ret = default(IBesIntegrationManager);
        var i = new System.IntPtr(*(int*)e);
        var m = (GCHandle)i;
        ret = (IBesIntegrationManager)m.Target;
        return ret;
    }

    /// <summary>
    /// Allocates a handle whose target is the settings object t and stores its 32-bit value in the
    /// slot.
    /// </summary>
    internal static unsafe BesSettingsHandle* AllocateBesSettingsHandle(BesSettingsHandle* e, IBesIntegrationSettings t) {
        var ret = default(BesSettingsHandle*);
        var h = (IntPtr)GCHandle.Alloc(t);
        *(int*)e = h.ToInt32();
        ret = e;
        return ret;
    }

    /// <summary>
    /// Frees the settings handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeBesSettingsHandle(BesSettingsHandle* e) {
        var h = new System.IntPtr(*(int*)e);
        var i = (GCHandle)h;
        i.Free();
        *(int*)e = 0;
    }

    /// <summary>
    /// Casts the handle's target to IBesIntegrationSettings.
    /// </summary>
    internal static unsafe IBesIntegrationSettings GetBesSettingsHandle(BesSettingsHandle* e) {
        var ret = default(IBesIntegrationSettings);
        var i = new System.IntPtr(*(int*)e);
        var m = (GCHandle)i;
        ret = (IBesIntegrationSettings)m.Target;
        return ret;
    }

    /// <summary>
    /// Same read and cast as GetBesSettingsHandle.
    /// </summary>
    internal static unsafe IBesIntegrationSettings GetBesSettingsHandleCopy(BesSettingsHandle* e) {
        var ret = default(IBesIntegrationSettings);
        var i = new System.IntPtr(*(int*)e);
        var m = (GCHandle)i;
        ret = (IBesIntegrationSettings)m.Target;
        return ret;
    }

    /// <summary>
    /// Passes the vector to dka as a zm.
    /// </summary>
    internal static unsafe void ClearLoaderVector(zl* e) {
        dka((zm*)e);
    }

    /// <summary>
    /// Returns 0 when the begin pointer at offset 12 is null. Otherwise it divides the byte span
    /// from offset 12 to offset 20 by the 28-byte element size, so 84 bytes give 3.
    /// </summary>
    internal static unsafe uint GetStringListCount(ElementVector* e) {
        int i;
        if (*(int*)((nint)e + 12) is 0)
        {
            i = 0;
        }
        else
        {
            i = (*(int*)((nint)e + 20) - *(int*)((nint)e + 12)) / 28;
        }

        var h = (uint)i;
        return h;
    }

    /// <summary>
    /// Builds iterator h at the begin pointer (offset 12), tied to this vector, and returns h.
    /// </summary>
    internal static unsafe lv* GetStringListFirst(ElementVector* e, lv* h) {
        ConstructIteratorAt(h, (StdWString*)*(int*)((nint)e + 12), (_Container_base_aux*)e);
        var i = h;
        return i;
    }

    /// <summary>
    /// Calls dkp for _Count elements at _Ptr, with _Val and the member at offset 8. It then returns
    /// the address just past them, _Ptr + _Count * 28, so 3 elements advance 84 bytes.
    /// </summary>
    internal static unsafe StdWString* FillStringListRange(std.ElementVector* e, StdWString* _Ptr, uint _Count, StdWString* _Val) {
        dkp(_Ptr, _Count, _Val, (NativeCounter*)((nint)e + 8));
        var h = (StdWString*)((nint)_Ptr + (int)_Count * 28);
        return h;
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static unsafe NativeCounter* GetAllocatorRef(NativeCounter* e) {
        return e;
    }

    /// <summary>
    /// Zeroes the pointers at offsets 12, 16 and 20 first, so a zero capacity leaves an empty
    /// vector and returns false. A capacity above GetVectorMaxSize calls dkf. Otherwise _Capacity
    /// 4-byte slots are allocated, offset 16 starts equal to begin and offset 20 lies _Capacity * 4
    /// bytes later, so 10 gives begin + 40. Every nonzero capacity returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ReserveVectorCapacity(std.zf* e, uint _Capacity) {
        *(int*)((nint)e + 12) = 0;
        *(int*)((nint)e + 16) = 0;
        *(int*)((nint)e + 20) = 0;
        var h = default(bool);
        if (_Capacity is 0)
        {
            h = false;
        }
        else
        {
            if (GetVectorMaxSize(e) < _Capacity)
            {
                dkf();
            }
            else
            {
                *(int*)((nint)e + 12) = (int)AllocateVectorBuffer((NativeMoveHelper*)((nint)e + 8), _Capacity);
                *(int*)((nint)e + 16) = *(int*)((nint)e + 12);
                *(int*)((nint)e + 20) = *(int*)((nint)e + 12) + (int)_Capacity * 4;
            }

            h = true;
        }

        return h;
    }

    /// <summary>
    /// When begin is non-null, destroys the range from begin to offset 16 and frees the buffer,
    /// passing (end - begin) &gt;&gt; 2 as the count. All three pointers are zeroed afterwards, so
    /// a second call on the emptied vector only rewrites zeros.
    /// </summary>
    internal static unsafe void ReleaseVectorStorage(std.zf* e) {
        if (*(int*)((nint)e + 12) is not 0)
        {
            DestroyVectorRange(e, (uint*)*(int*)((nint)e + 12), (uint*)*(int*)((nint)e + 16));
            DeallocateVectorBuffer((NativeMoveHelper*)((nint)e + 8), (uint*)*(int*)((nint)e + 12), (uint)(*(int*)((nint)e + 20) - *(int*)((nint)e + 12) >> 2));
        }

        *(int*)((nint)e + 12) = 0;
        *(int*)((nint)e + 16) = 0;
        *(int*)((nint)e + 20) = 0;
    }

    /// <summary>
    /// Returns e unchanged.
    /// </summary>
    internal static unsafe NativeMoveHelper* GetAllocatorCopy(NativeMoveHelper* e) {
        return e;
    }

    /// <summary>
    /// Returns e and ignores h.
    /// </summary>
    [SpecialName]
    internal static unsafe NativeMoveHelper* SetAllocatorCopy(NativeMoveHelper* e, NativeMoveHelper* h) {
        return e;
    }

    /// <summary>
    /// Builds iterator h at the pointer stored at offset 16, the same bound GetVectorCount and
    /// AdvanceIterator use as the end of live elements.
    /// </summary>
    internal static unsafe lv* GetStringListLast(ElementVector* e, lv* h) {
        ConstructIteratorAt(h, (StdWString*)*(int*)((nint)e + 16), (_Container_base_aux*)e);
        var i = h;
        return i;
    }

    /// <summary>
    /// Delegates to GetAllocatorMaxCount, which yields 1073741823.
    /// </summary>
    internal static unsafe uint GetVectorMaxSize(std.zf* e) {
        var h = GetAllocatorMaxCount((NativeMoveHelper*)((nint)e + 8));
        return h;
    }

    /// <summary>
    /// Passes the range and the member at offset 8 to dkt.
    /// </summary>
    internal static unsafe void DestroyVectorRange(std.zf* e, uint* _First, uint* _Last) {
        dkt(_First, _Last, (NativeMoveHelper*)((nint)e + 8));
    }

    /// <summary>
    /// Frees the buffer with delete. The count argument is not read.
    /// </summary>
    internal static unsafe void DeallocateVectorBuffer(std.NativeMoveHelper* e, uint* _Ptr, uint __unnamed001) {
        delete(_Ptr);
    }

    /// <summary>
    /// Requests _Count elements from dkv, with 0 as the second argument.
    /// </summary>
    internal static unsafe uint* AllocateVectorBuffer(NativeMoveHelper* e, uint _Count) {
        var h = dkv(_Count, 0);
        return h;
    }

    /// <summary>
    /// Initialises the iterator at e through clt, with position _Ptr and container _Pvector, and
    /// returns e.
    /// </summary>
    internal static unsafe lv* ConstructIteratorAt(lv* e, StdWString* _Ptr, std._Container_base_aux* _Pvector) {
        clt((CxIterator*)e, _Ptr, _Pvector);
        return e;
    }

    /// <summary>
    /// Checks that e is valid and comparable with _Right through the iterator-base checks. It then
    /// divides the difference of their positions (offset 4) by 28: positions 84 bytes apart give 3,
    /// negative when e lies before _Right.
    /// </summary>
    internal static unsafe int ComputeIteratorDistance(CxIterator* e, CxIterator* _Right) {
        if (!IteratorBaseIsValid((std._Iterator_base_aux*)e) || !IteratorBaseEquals((std._Iterator_base_aux*)e, (std._Iterator_base_aux*)_Right))
        {
            _invalid_parameter_noinfo();
        }

        var h = (*(int*)((nint)e + 4) - *(int*)((nint)_Right + 4)) / 28;
        return h;
    }

    /// <summary>
    /// The constant is positive, so the first branch runs and 1073741823 is returned. The fallback
    /// of 1 would apply only to a zero limit.
    /// </summary>
    internal static unsafe uint GetAllocatorMaxCount(NativeMoveHelper* e) {
        var h = (uint)1073741823;
        uint m = default;
        if (0u < h)
        {
            m = h;
        }
        else
        {
            m = 1;
        }

        var i = m;
        return i;
    }

    /// <summary>
    /// Moves the iterator by _Off elements through AdvanceIterator and returns the same pointer.
    /// </summary>
    internal static unsafe lv* OffsetIterator(lv* e, int _Off) {
        AdvanceIterator((CxIterator*)e, _Off);
        var h = e;
        return h;
    }

    /// <summary>
    /// Rejects an invalid iterator, then checks that the new position, offset 4 plus _Off * 28,
    /// stays between offsets 12 and 16 of the object cwm returns. Both bounds are inclusive and
    /// compared as unsigned 32-bit values. With _Off = -2 the position drops 56 bytes.
    /// </summary>
    internal static unsafe CxIterator* AdvanceIterator(std.CxIterator* e, int _Off) {
        if (!IteratorBaseIsValid((std._Iterator_base_aux*)e))
        {
            _invalid_parameter_noinfo();
        }

        if ((uint)(*(int*)((nint)e + 4) + _Off * 28) > (uint)(*(int*)((nint)cwm((std._Iterator_base_aux*)e) + 16)) || (uint)(*(int*)((nint)e + 4) + _Off * 28) < (uint)(*(int*)((nint)cwm((std._Iterator_base_aux*)e) + 12)))
        {
            _invalid_parameter_noinfo();
        }

        *(int*)((nint)e + 4) = *(int*)((nint)e + 4) + _Off * 28;
        var h = e;
        return h;
    }

    /// <summary>
    /// Passes the source range, destination and the member at offset 8 to dkx and returns its
    /// result.
    /// </summary>
    internal static unsafe StdWString* CopyRangeToList(std.ElementVector* e, StdWString* _First, StdWString* _Last, StdWString* _Ptr) {
        var h = dkx(_First, _Last, _Ptr, (NativeCounter*)((nint)e + 8));
        return h;
    }

    /// <summary>
    /// Returns e and ignores h.
    /// </summary>
    internal static unsafe FileAllocatorRef* GetAllocatorAdapter(FileAllocatorRef* e, NativeMoveHelper* h) {
        return e;
    }

    /// <summary>
    /// Forwards to GetUncheckedIteratorBaseTagged with a default tag.
    /// </summary>
    internal static unsafe StdWString* GetUncheckedIteratorBase(StdWString** _It) {
        StdWString* e = default;
        _Unchanged_checked_iterator_base_type_tag h = default;
        e = GetUncheckedIteratorBaseTagged(_It, h);
        return e;
    }

    /// <summary>
    /// Calls efq with _Val on each 28-byte element from _First up to, but not including, _Last.
    /// _Last must be a whole number of 28-byte steps from _First, or the loop never meets it.
    /// </summary>
    internal static unsafe void FillRangeWithValue(StdWString* _First, StdWString* _Last, StdWString* _Val) {
        while ((nint)_First != (nint)_Last)
        {
            efq(_First, _Val);
            _First = (StdWString*)((nint)_First + 28);
        }
    }

    /// <summary>
    /// Returns e; h and i are ignored.
    /// </summary>
    internal static unsafe random_access_iterator_tag* GetRandomAccessTag(random_access_iterator_tag* e, StdWString** h, StdWString** i) {
        var m = e;
        return m;
    }

    /// <summary>
    /// Returns a fresh default tag; the argument is ignored.
    /// </summary>
    internal static unsafe _Swap_move_tag GetSwapMoveTag(StdWString** e) {
        var h = default(_Swap_move_tag);
        var i = new _Swap_move_tag();
        h = i;
        return h;
    }

    /// <summary>
    /// Returns a fresh default tag; both arguments are ignored.
    /// </summary>
    internal static unsafe _Scalar_ptr_iterator_tag GetScalarPointerTag(uint** e, uint** h) {
        var i = default(_Scalar_ptr_iterator_tag);
        var m = new _Scalar_ptr_iterator_tag();
        i = m;
        return i;
    }

    /// <summary>
    /// Does nothing for 4-byte scalar elements.
    /// </summary>
    internal static unsafe void DestroyScalarRange(uint* _First, uint* _Last, NativeMoveHelper* _Al, _Scalar_ptr_iterator_tag __unnamed003) {
    }

    /// <summary>
    /// Reads the first 32-bit value at _It as the element pointer.
    /// </summary>
    internal static unsafe StdWString* GetUncheckedIteratorBaseTagged(StdWString** _It, _Unchanged_checked_iterator_base_type_tag __unnamed001) {
        StdWString* e = (StdWString*)*(int*)_It;
        return e;
    }

    /// <summary>
    /// Walks both ranges backward in 28-byte steps and calls SwapElementsForward on each pair, then
    /// returns the new start of the destination. With two elements and _Last = _First + 56, it
    /// pairs _Dest - 28 with _First + 28, then _Dest - 56 with _First, and returns _Dest - 56.
    /// </summary>
    internal static unsafe StdWString* MoveRangeBackward(StdWString* _First, StdWString* _Last, StdWString* _Dest, std.forward_iterator_tag __unnamed003, _Swap_move_tag __unnamed004, _Range_checked_iterator_tag __unnamed005) {
        while ((nint)_First != (nint)_Last)
        {
            _Last = (StdWString*)((nint)_Last - 28);
            _Dest = (StdWString*)((nint)_Dest - 28);
            SwapElementsForward(_Dest, _Last);
        }

        var e = _Dest;
        return e;
    }

    /// <summary>
    /// Forwards to SwapElementsCore.
    /// </summary>
    internal static unsafe void SwapElementsForward(StdWString* _Left, StdWString* _Right) {
        SwapElementsCore(_Left, _Right);
    }

    /// <summary>
    /// Passes both elements to ehb.
    /// </summary>
    internal static unsafe void SwapElementsCore(StdWString* _Left, StdWString* _Right) {
        ehb(_Left, _Right);
    }

    /// <summary>
    /// Compares the 32-bit pointer stored in the slot with pT and returns true only when they are
    /// equal, including when both are null.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsVolumeMounterSame(VolumeMounterRef* e, IVolumeAutoMounterController* pT) {
        var i = default(int);
        if (!(*(int*)e != (int)pT))
        {
            i = 1;
        }
        else
        {
            i = 0;
        }

        bool h = i != 0;
        return h;
    }

    /// <summary>
    /// Returns the stored pointer and zeroes the slot, so afterwards IsVolumeMounterSame matches
    /// only null.
    /// </summary>
    internal static unsafe IVolumeAutoMounterController* TakeVolumeMounter(VolumeMounterRef* e) {
        var ret = default(IVolumeAutoMounterController*);
        var i = (IVolumeAutoMounterController*)*(int*)e;
        *(int*)e = 0;
        ret = i;
        return ret;
    }

    /// <summary>
    /// Answers false to every overwrite request.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HandleFileOverwriteDefault(internal_sd_backup_notify* e, internal_sd_backup_notify.file_overwrite* update) {
        var h = default(bool);
        h = false;
        return h;
    }

    /// <summary>
    /// Takes no action on backup errors.
    /// </summary>
    internal static unsafe void HandleBackupError(internal_sd_backup_notify* e, internal_sd_backup_notify.error err) {
    }

    /// <summary>
    /// Reports failure for every failed file, whatever the type, name or reason.
    /// </summary>
    internal static unsafe internal_sd_backup_notify.file_failed_result HandleBackupFileFailed(internal_sd_backup_notify* e, internal_sd_backup_notify.operation_type type, ushort* file, uint reason) {
        var h = internal_sd_backup_notify.file_failed_result.failure;
        return h;
    }

    /// <summary>
    /// Answers proceed for every device.
    /// </summary>
    internal static unsafe internal_sd_backup_notify.notify_response HandleBackupNotifyResponse(internal_sd_backup_notify* e, IDevice* device) {
        var h = internal_sd_backup_notify.notify_response.proceed;
        return h;
    }

    /// <summary>
    /// Calls egl on the start of the result record as a wide string and returns the record.
    /// </summary>
    internal static unsafe internal_sd_backup_results.tag_internal_sd_backup_result* BeginBackupResult(internal_sd_backup_results.tag_internal_sd_backup_result* e) {
        egl((StdWString*)e);
        return e;
    }

    /// <summary>
    /// Calls ego on the same leading string member.
    /// </summary>
    internal static unsafe void EndBackupResult(internal_sd_backup_results.tag_internal_sd_backup_result* e) {
        ego((StdWString*)e);
    }

    /// <summary>
    /// Wraps the native progress in DatabaseBackupProgressInformation and invokes the delegate held
    /// 8 bytes into the proxy. The delegate's bool is returned unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ReportDatabaseBackupProgress(DeviceDatabaseLoaderNotifyProxy* e, IDeviceDatabaseProgress* progress) {
        var h = default(IDatabaseBackupProgressInformation);
        h = new DatabaseBackupProgressInformation(progress);
        var i = GetProgressDelegateTarget((ProgressDelegateHandle*)((nint)e + 8)).Invoke((IProgressInformation)h);
        return i;
    }

    /// <summary>
    /// Logs the flag as text and forwards it, with a null sender, to the resolved
    /// IDeviceEventHandler. Unlike NotifyContentProtection there is no catch, so exceptions from
    /// the resolve or the handler reach the caller.
    /// </summary>
    internal static unsafe void NotifyDatabaseLoaderContentProtection(DeviceDatabaseLoaderNotifyProxy* e, [MarshalAs(UnmanagedType.U1)] bool enabled) {
        var h = default(string);
        if (enabled)
        {
            h = "true";
        }
        else
        {
            h = "false";
        }

        Logger.InfoFormat("[DeviceDatabaseLoaderNotifyProxy::handle_device_content_protection] Handle Device Content Protection Event.  Enabled: {0}", h);
        DeviceModule.UnityContainer.Resolve<IDeviceEventHandler>().DeviceContentProtectionEvent(null, enabled);
    }

    /// <summary>
    /// Returns true whatever the record info.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OnDatabaseRecordInfo(DeviceDatabaseAccessNotifyProxy* e, SUMMARY* rec_info, void* param) {
        var h = default(bool);
        h = true;
        return h;
    }

    /// <summary>
    /// Returns true whatever the record or result code.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OnDatabaseRecord(DeviceDatabaseAccessNotifyProxy* e, DatabaseRecord* record, void* param, ddberror result) {
        var h = default(bool);
        h = true;
        return h;
    }

    /// <summary>
    /// Same flow as NotifyDatabaseLoaderContentProtection, with its own log prefix and no exception
    /// handling.
    /// </summary>
    internal static unsafe void NotifyDatabaseAccessContentProtection(DeviceDatabaseAccessNotifyProxy* e, [MarshalAs(UnmanagedType.U1)] bool enabled) {
        var h = default(string);
        if (enabled)
        {
            h = "true";
        }
        else
        {
            h = "false";
        }

        Logger.InfoFormat("[DeviceDatabaseAccessNotifyProxy::handle_device_content_protection] Handle Device Content Protection Event.  Enabled: {0}", h);
        DeviceModule.UnityContainer.Resolve<IDeviceEventHandler>().DeviceContentProtectionEvent(null, enabled);
    }

    /// <summary>
    /// Reads the backup/restore event target held 12 bytes into the proxy. For the external_storage
    /// context it asks the target to switch to an external media card and returns that answer. Any
    /// other context invokes MediaCardProgress with a copy of *update and returns the delegate's
    /// result.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ReportMediaCardProgress(MediaCardLoaderNotifyProxy* e, internal_sd_backup_notify.context_type context, internal_sd_backup_notify.operation_type type, internal_sd_backup_notify.status_update* update) {
        var h = default(bool);
        if (context is internal_sd_backup_notify.context_type.external_storage)
        {
            h = GetBackupRestoreEventTarget((BackupRestoreEventHandle*)((nint)e + 12)).RequestSwitchToExternalMediaCard();
        }
        else
        {
            h = GetBackupRestoreEventTarget((BackupRestoreEventHandle*)((nint)e + 12)).MediaCardProgress.Invoke(new MediaCardBackupProgressInformation(context, type, *update));
        }

        return h;
    }

    /// <summary>
    /// Builds two MediaCardFileInformation values from one update record. Both share the strings at
    /// offsets 552 and 32; the first takes the 64-bit value at 16 with the FILETIME at 0, the
    /// second the value at 24 with the FILETIME at 8. HandleFileOverwrite receives both, and its
    /// bool is returned.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HandleMediaCardFileOverwrite(MediaCardLoaderNotifyProxy* e, internal_sd_backup_notify.file_overwrite* update) {
        var h = GetBackupRestoreEventTarget((BackupRestoreEventHandle*)((nint)e + 12)).HandleFileOverwrite(new MediaCardFileInformation((ushort*)((nint)update + 552), (ushort*)((nint)update + 32), *(long*)((nint)update + 16), *(_FILETIME*)update), new MediaCardFileInformation((ushort*)((nint)update + 552), (ushort*)((nint)update + 32), *(long*)((nint)update + 24), *(_FILETIME*)((nint)update + 8)));
        return h;
    }

    /// <summary>
    /// Writes 0 into the slot's first 4 bytes and returns the slot.
    /// </summary>
    internal static unsafe DatabaseHandleSlot* ClearDatabaseHandleSlot(DatabaseHandleSlot* e) {
        *(int*)e = 0;
        return e;
    }

    /// <summary>
    /// Reads the slot's 32-bit value as a DatabaseHandle2 pointer.
    /// </summary>
    internal static unsafe DatabaseHandle2* GetDatabaseHandle(DatabaseHandleSlot* e) {
        var h = (DatabaseHandle2*)*(int*)e;
        return h;
    }

    /// <summary>
    /// Reads the same 32-bit value as an IDeviceDatabase pointer.
    /// </summary>
    internal static unsafe IDeviceDatabase* GetDatabaseInterface(DatabaseHandleSlot* e) {
        var h = (IDeviceDatabase*)*(int*)e;
        return h;
    }

    /// <summary>
    /// Returns the slot's own address as a pointer to an interface pointer, so a callee can store
    /// into it.
    /// </summary>
    internal static unsafe IDeviceDatabase** GetDatabaseInterfaceSlot(DatabaseHandleSlot* e) {
        var h = (IDeviceDatabase**)e;
        return h;
    }

    /// <summary>
    /// Zeroes the first 4 bytes and returns the slot.
    /// </summary>
    internal static unsafe DatabaseHandleAlt* ClearDatabaseHandleAlt(DatabaseHandleAlt* e) {
        *(int*)e = 0;
        return e;
    }
}
