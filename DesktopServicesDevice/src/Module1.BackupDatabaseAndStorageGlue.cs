/*
 * These unsafe helpers connect native device, backup and database structures to managed objects.
 * Most slot helpers treat a struct as one pointer-sized word: Reset clears it, Get reads the
 * stored interface pointer, the Slot and Ref variants return the word's address so a callee can
 * fill it, and Take reads the word and then clears it to pass ownership to the caller. The
 * GCHandle helpers keep managed services, delegates and event handlers reachable from native
 * memory: a handle is allocated empty or with a target, its target is set and read later, and Free
 * releases it and zeroes the word. Native callbacks recover their managed target from a handle
 * stored at a fixed offset and forward the call. The rest manages a native vector of 88-byte
 * mass-storage entries through begin, end and capacity-end words at offsets 12, 16 and 20, and
 * reads record and field data at fixed byte offsets.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CalneVio.Services.Common;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.DesktopChannel;

internal partial class Module1
{
    /// <summary>
    /// Dereferences the handle's first word and returns the pointer stored there, not the handle's
    /// own address.
    /// </summary>
    internal static unsafe PointerItem* GetPointerItem(DatabaseHandleAlt* _this)
    {
        PointerItem* result = *(PointerItem**)_this;
        return result;
    }

    internal static unsafe IBackupItem* GetBackupItemPointer(DatabaseHandleAlt* _this)
    {
        IBackupItem* result = *(IBackupItem**)_this;
        return result;
    }

    /// <summary>
    /// Returns the address of the stored pointer rather than its value, so a callee can write a new
    /// interface pointer straight into the handle, like an out parameter.
    /// </summary>
    internal static unsafe IBackupItem** GetBackupItemSlot(DatabaseHandleAlt* _this)
    {
        IBackupItem** result = (IBackupItem**)_this;
        return result;
    }

    /// <summary>
    /// Zeroes the first 32-bit word, which holds the stored pointer in this layout, so the slot
    /// reads as empty. It returns the same pointer so the call can be chained where the slot is
    /// initialized.
    /// </summary>
    internal static unsafe ItemSlot* ResetItemSlot(ItemSlot* _this)
    {
        *(int*)_this = 0;
        return _this;
    }

    internal static unsafe ItemPointer* GetItemPointer(ItemSlot* _this)
    {
        ItemPointer* result = *(ItemPointer**)_this;
        return result;
    }

    /// <summary>
    /// Gives the slot's address, typed as an IDeviceDatabaseSerialize pointer-to-pointer, for APIs
    /// that fill an out-parameter slot.
    /// </summary>
    internal static unsafe IDeviceDatabaseSerialize** GetDeviceDatabaseSerializeSlot(ItemSlot* _this)
    {
        IDeviceDatabaseSerialize** result = (IDeviceDatabaseSerialize**)_this;
        return result;
    }

    internal static unsafe DatabasesSlot* ResetDatabasesSlot(DatabasesSlot* _this)
    {
        *(int*)_this = 0;
        return _this;
    }

    internal static unsafe DatabasesSlot* ResetDatabasesSlotWithNull(DatabasesSlot* _this, int nNull)
    {
        *(int*)_this = 0;
        return _this;
    }

    internal static unsafe DatabasesPointer* GetDatabasesPointerValue(DatabasesSlot* _this)
    {
        DatabasesPointer* result = *(DatabasesPointer**)_this;
        return result;
    }

    internal static unsafe IDeviceDatabases* GetDeviceDatabasesPointer(DatabasesSlot* _this)
    {
        IDeviceDatabases* result = *(IDeviceDatabases**)_this;
        return result;
    }

    internal static unsafe IDeviceDatabases** GetDeviceDatabasesSlot(DatabasesSlot* _this)
    {
        IDeviceDatabases** result = (IDeviceDatabases**)_this;
        return result;
    }

    /// <summary>
    /// Uses pointer identity only, through IsSameDeviceDatabases. Two different pointers to
    /// equivalent objects count as different.
    /// </summary>
    internal static unsafe bool IsDifferentDeviceDatabases(DatabasesSlot* _this, IDeviceDatabases* pT)
    {
        bool result = !IsSameDeviceDatabases(_this, pT);
        return result;
    }

    internal static unsafe BackupContainerSlot* ResetBackupContainerSlot(BackupContainerSlot* _this)
    {
        *(int*)_this = 0;
        return _this;
    }

    internal static unsafe BackupContainerPointer* GetBackupContainerPointerValue(BackupContainerSlot* _this)
    {
        BackupContainerPointer* result = *(BackupContainerPointer**)_this;
        return result;
    }

    internal static unsafe IBackupContainer* GetBackupContainerPointer(BackupContainerSlot* _this)
    {
        IBackupContainer* result = *(IBackupContainer**)_this;
        return result;
    }

    /// <summary>
    /// Like the other Ref helpers, this hands out the slot itself. Whatever the callee writes
    /// replaces the stored pointer without releasing the old one.
    /// </summary>
    internal static unsafe IBackupContainer** GetBackupContainerSlotRef(BackupContainerSlot* _this)
    {
        IBackupContainer** result = (IBackupContainer**)_this;
        return result;
    }

    internal static unsafe BackupItemsSlot* ResetBackupItemsSlot(BackupItemsSlot* _this)
    {
        *(int*)_this = 0;
        return _this;
    }

    internal static unsafe BackupItemsPointer* GetBackupItemsPointerValue(BackupItemsSlot* _this)
    {
        BackupItemsPointer* result = *(BackupItemsPointer**)_this;
        return result;
    }

    internal static unsafe IBackupItems* GetBackupItemsPointer(BackupItemsSlot* _this)
    {
        IBackupItems* result = *(IBackupItems**)_this;
        return result;
    }

    internal static unsafe IBackupItems** GetBackupItemsSlotRef(BackupItemsSlot* _this)
    {
        IBackupItems** result = (IBackupItems**)_this;
        return result;
    }

    internal static unsafe BackupStorageUnitSlot* ResetBackupStorageUnitSlot(BackupStorageUnitSlot* _this)
    {
        *(int*)_this = 0;
        return _this;
    }

    internal static unsafe BackupStorageUnitPointer* GetBackupStorageUnitPointerValue(BackupStorageUnitSlot* _this)
    {
        BackupStorageUnitPointer* result = *(BackupStorageUnitPointer**)_this;
        return result;
    }

    internal static unsafe IBackupDatabaseStorageUnit** GetBackupStorageUnitSlotRef(BackupStorageUnitSlot* _this)
    {
        IBackupDatabaseStorageUnit** result = (IBackupDatabaseStorageUnit**)_this;
        return result;
    }

    internal static unsafe NativeHandle* ResetDatabaseResultsSlot(NativeHandle* _this)
    {
        *(int*)_this = 0;
        return _this;
    }

    internal static unsafe DatabaseResultsPointer* GetDatabaseResultsPointerValue(NativeHandle* _this)
    {
        DatabaseResultsPointer* result = *(DatabaseResultsPointer**)_this;
        return result;
    }

    internal static unsafe IDatabaseResults** GetDatabaseResultsSlotRef(NativeHandle* _this)
    {
        IDatabaseResults** result = (IDatabaseResults**)_this;
        return result;
    }

    /// <summary>
    /// Allocates a GCHandle with no target and stores it as an IntPtr in the first word. The
    /// service is attached later with SetBackupRestoreServiceTarget. The handle must be released
    /// with FreeDeviceServiceHandle, or the GCHandle table entry stays allocated.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe DeviceServiceHandle* AllocEmptyDeviceServiceHandle(DeviceServiceHandle* _this)
    {
        *(IntPtr*)_this = (IntPtr)GCHandle.Alloc(null);
        return _this;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeDeviceServiceHandle(DeviceServiceHandle* _this)
    {
        // Turns the stored IntPtr back into the GCHandle. After Free, the word is zeroed so the
        // slot no longer refers to the released handle.
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Free();
        *(IntPtr*)_this = IntPtr.Zero;
    }

    /// <summary>
    /// Replaces the target of the existing handle instead of allocating a new one, so
    /// AllocEmptyDeviceServiceHandle must have run first.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe DeviceServiceHandle* SetBackupRestoreServiceTarget(DeviceServiceHandle* _this, BackupRestoreDeviceService target)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Target = target;
        return _this;
    }

    [DebuggerStepThrough]
    internal static unsafe ProgressDelegateHandle* AllocEmptyProgressDelegateHandle(ProgressDelegateHandle* _this)
    {
        *(IntPtr*)_this = (IntPtr)GCHandle.Alloc(null);
        return _this;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeProgressDelegateHandle(ProgressDelegateHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Free();
        *(IntPtr*)_this = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    internal static unsafe ProgressDelegateHandle* SetProgressDelegateTarget(ProgressDelegateHandle* _this, HandleProgressDelegate target)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Target = target;
        return _this;
    }

    /// <summary>
    /// Reads the handle's target and casts it. The result is null while no target has been set, and
    /// a target of another type makes the cast throw.
    /// </summary>
    internal static unsafe HandleProgressDelegate GetProgressDelegateTarget(ProgressDelegateHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        HandleProgressDelegate result = (HandleProgressDelegate)handle.Target;
        return result;
    }

    [DebuggerStepThrough]
    internal static unsafe DeviceInternalHandle* AllocEmptyDeviceInternalHandle(DeviceInternalHandle* _this)
    {
        *(IntPtr*)_this = (IntPtr)GCHandle.Alloc(null);
        return _this;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeDeviceInternalHandle(DeviceInternalHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Free();
        *(IntPtr*)_this = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    internal static unsafe DeviceInternalHandle* SetDeviceInternalTarget(DeviceInternalHandle* _this, DeviceInternal target)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Target = target;
        return _this;
    }

    /// <summary>
    /// Gives the managed device object behind a native callback. HandlePasswordRequest2 reaches it
    /// through the handle four bytes into its notify object.
    /// </summary>
    internal static unsafe DeviceInternal GetDeviceInternalTarget(DeviceInternalHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        DeviceInternal result = (DeviceInternal)handle.Target;
        return result;
    }

    [DebuggerStepThrough]
    internal static unsafe BackupRestoreEventHandle* AllocEmptyBackupRestoreEventHandle(BackupRestoreEventHandle* _this)
    {
        *(IntPtr*)_this = (IntPtr)GCHandle.Alloc(null);
        return _this;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeBackupRestoreEventHandle(BackupRestoreEventHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Free();
        *(IntPtr*)_this = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    internal static unsafe BackupRestoreEventHandle* SetBackupRestoreEventTarget(BackupRestoreEventHandle* _this, IDeviceBackupRestoreEventHandler target)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Target = target;
        return _this;
    }

    internal static unsafe IDeviceBackupRestoreEventHandler GetBackupRestoreEventTarget(BackupRestoreEventHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        IDeviceBackupRestoreEventHandler result = (IDeviceBackupRestoreEventHandler)handle.Target;
        return result;
    }

    internal static unsafe DatabaseLoaderSlot* ResetDatabaseLoaderSlot(DatabaseLoaderSlot* _this)
    {
        *(int*)_this = 0;
        return _this;
    }

    internal static unsafe DatabaseLoaderPointer* GetDatabaseLoaderPointerValue(DatabaseLoaderSlot* _this)
    {
        DatabaseLoaderPointer* result = *(DatabaseLoaderPointer**)_this;
        return result;
    }

    internal static unsafe IDeviceDatabaseLoader** GetDatabaseLoaderSlotRef(DatabaseLoaderSlot* _this)
    {
        IDeviceDatabaseLoader** result = (IDeviceDatabaseLoader**)_this;
        return result;
    }

    internal static unsafe DatabasesSummarySlot* ResetDatabasesSummarySlot(DatabasesSummarySlot* _this)
    {
        *(int*)_this = 0;
        return _this;
    }

    internal static unsafe DatabasesSummaryPointer* GetDatabasesSummaryPointerValue(DatabasesSummarySlot* _this)
    {
        DatabasesSummaryPointer* result = *(DatabasesSummaryPointer**)_this;
        return result;
    }

    internal static unsafe IDeviceDatabasesSummary* GetDatabasesSummaryPointer(DatabasesSummarySlot* _this)
    {
        IDeviceDatabasesSummary* result = *(IDeviceDatabasesSummary**)_this;
        return result;
    }

    internal static unsafe IDeviceDatabasesSummary** GetDatabasesSummarySlotRef(DatabasesSummarySlot* _this)
    {
        IDeviceDatabasesSummary** result = (IDeviceDatabasesSummary**)_this;
        return result;
    }

    /// <summary>
    /// Reads the stored access pointer without clearing it. TakeDeviceDatabaseAccess is the variant
    /// that also empties the slot.
    /// </summary>
    internal static unsafe AccessPointer* GetAccessPointer(AccessSlot* _this)
    {
        AccessPointer* result = *(AccessPointer**)_this;
        return result;
    }

    internal static unsafe ListStringSlot* ResetListStringSlot(ListStringSlot* _this)
    {
        *(int*)_this = 0;
        return _this;
    }

    internal static unsafe ListStringPointer* GetListStringPointerValue(ListStringSlot* _this)
    {
        ListStringPointer* result = *(ListStringPointer**)_this;
        return result;
    }

    internal static unsafe managed_objects.IListString* GetListStringPointer(ListStringSlot* _this)
    {
        managed_objects.IListString* result = *(managed_objects.IListString**)_this;
        return result;
    }

    internal static unsafe managed_objects.IListString** GetListStringSlotRef(ListStringSlot* _this)
    {
        managed_objects.IListString** result = (managed_objects.IListString**)_this;
        return result;
    }

    internal static unsafe SdBackupSlot* ResetSdBackupSlot(SdBackupSlot* _this)
    {
        *(int*)_this = 0;
        return _this;
    }

    internal static unsafe SdBackupPointer* GetSdBackupPointerValue(SdBackupSlot* _this)
    {
        SdBackupPointer* result = *(SdBackupPointer**)_this;
        return result;
    }

    internal static unsafe internal_sd_backup** GetSdBackupSlotRef(SdBackupSlot* _this)
    {
        internal_sd_backup** result = (internal_sd_backup**)_this;
        return result;
    }

    internal static unsafe SdBackupResultsSlot* ResetSdBackupResultsSlot(SdBackupResultsSlot* _this)
    {
        *(int*)_this = 0;
        return _this;
    }

    internal static unsafe internal_sd_backup_results* GetSdBackupResultsPointer(SdBackupResultsSlot* _this)
    {
        internal_sd_backup_results* result = *(internal_sd_backup_results**)_this;
        return result;
    }

    internal static unsafe internal_sd_backup_results** GetSdBackupResultsSlotRef(SdBackupResultsSlot* _this)
    {
        internal_sd_backup_results** result = (internal_sd_backup_results**)_this;
        return result;
    }

    /// <summary>
    /// Compares the stored pointer with pT by address. A null pT matches a slot cleared by
    /// ResetDatabasesSlot.
    /// </summary>
    internal static unsafe bool IsSameDeviceDatabases(DatabasesSlot* _this, IDeviceDatabases* pT)
    {
        bool result = *(IDeviceDatabases**)_this == pT;
        return result;
    }

    internal static unsafe void NoOpFileAccessNotify(device_file_access_notify* _this)
    {
    }

    /// <summary>
    /// Clears a 32-bit value at byte 8480, another at 8484 and a single byte at 8488. All other
    /// bytes of the structure keep their previous contents.
    /// </summary>
    internal static unsafe device_file_access._tag_mass_storage_drive* ResetMassStorageDrive(device_file_access._tag_mass_storage_drive* _this)
    {
        *(int*)((byte*)_this + 8480) = 0;
        *(int*)((byte*)_this + 8484) = 0;
        *(sbyte*)((byte*)_this + 8488) = 0;
        return _this;
    }

    internal static unsafe void HandleDeviceDisconnected(DesktopDeviceConnectionProxy* _this, desktop_device_connection.IDevice* device)
    {
        // The channel handler's GCHandle sits 8 bytes into the proxy. When no handler target is
        // attached, the disconnect is dropped instead of causing a null dereference.
        if ((object)GetChannelHandler((ChannelHandlerHandle*)((byte*)_this + 8)) != null)
        {
            GetChannelHandlerForEvents((ChannelHandlerHandle*)((byte*)_this + 8)).OnDisconnected();
        }
    }

    /// <summary>
    /// Forwards incoming data to the same handler with the same null guard as
    /// HandleDeviceDisconnected.
    /// </summary>
    internal static unsafe void HandleDeviceData(DesktopDeviceConnectionProxy* _this, desktop_device_connection.IDevice* device)
    {
        if ((object)GetChannelHandler((ChannelHandlerHandle*)((byte*)_this + 8)) != null)
        {
            GetChannelHandlerForEvents((ChannelHandlerHandle*)((byte*)_this + 8)).OnData();
        }
    }

    internal static unsafe void NoOpFileAccessConnect(FileAccessDeviceConnectionProxy* _this)
    {
    }

    internal static unsafe void NoOpLoaderProgress(torroraLoaderNotify* _this, TORRORALoader* loader, tagLoaderProgressUpdate* progressUpdate)
    {
    }

    /// <summary>
    /// Answers a native loader's password prompt by asking the managed device object found through
    /// the handle at offset 4. The string is handed to egu before the prompt.
    /// </summary>
    internal static unsafe void HandlePasswordRequest2(torroraLoaderNotify* _this, TORRORALoader* loader, int attemptsRemaining, std.StdWString* password)
    {
        int maxAttemptsRemaining;
        global::System.Security.SecureString str = null;
        egu(password);
        // The maximum is reported as 0 unless more than one attempt remains. For example,
        // attemptsRemaining 3 gives a maximum of 3, while 1 gives 0.
        maxAttemptsRemaining = 0;
        if (attemptsRemaining > 1)
        {
            maxAttemptsRemaining = attemptsRemaining;
        }

        // The handler fills str by reference. Only when it returns true is the secure string
        // copied into the native wide string, so on false the password is left as egu left it.
        if (GetDeviceInternalTarget((DeviceInternalHandle*)((byte*)_this + 4)).HandlePasswordRequest("AppLoader", 0u, (uint)attemptsRemaining, (uint)maxAttemptsRemaining, ref str))
        {
            CalneVio.Services.Device.Utilities.ManagedSecureStringToStlWString(str, password);
        }
    }

    internal static unsafe void NoOpLoaderTasks(torroraLoaderNotify* _this, TORRORALoader* loader, std.TaskVector* vecTasks)
    {
    }

    /// <summary>
    /// Passes the structure's start to ego as a wide string, so its first member is handled as that
    /// string.
    /// </summary>
    internal static unsafe void ReleaseDeviceInformation(tagDEVICEINFORMATION* _this)
    {
        ego((std.StdWString*)_this);
    }

    internal static unsafe void NoOpDeviceAvailable(DesktopDeviceAvailableProxy* _this, desktop_device_connection.IDevice* device)
    {
    }

    internal static unsafe void NoOpDeviceUnavailable(DesktopDeviceAvailableProxy* _this, desktop_device_connection.IDevice* device)
    {
    }

    /// <summary>
    /// Returns DC_RESULT_NEED_PASSWORD for every device and leaves the password buffer untouched.
    /// </summary>
    internal static unsafe desktop_device_connection.dcerror RejectDeviceConnection(DesktopDeviceAvailableProxy* _this, desktop_device_connection.IDevice* device, desktop_device_connection.ITransportInstance* transport_instance, uint attempts_remaining, uint max_attempts, NativeTypes.PasswordBuffer2* password)
    {
        desktop_device_connection.dcerror result = desktop_device_connection.dcerror.DC_RESULT_NEED_PASSWORD;
        return result;
    }

    /// <summary>
    /// Reads the stored pointer and then zeroes the slot. The caller now holds the only copy, and
    /// the slot reads as empty afterwards.
    /// </summary>
    internal static unsafe IDeviceDatabaseAccess* TakeDeviceDatabaseAccess(AccessSlot* _this)
    {
        IDeviceDatabaseAccess* result = *(IDeviceDatabaseAccess**)_this;
        *(int*)_this = 0;
        return result;
    }

    /// <summary>
    /// Unlike the AllocEmpty helpers, this allocates the GCHandle with its target already attached,
    /// so no separate Set call is needed.
    /// </summary>
    internal static unsafe DeviceInternalHandle* AllocDeviceInternalHandle(DeviceInternalHandle* _this, DeviceInternal target)
    {
        *(IntPtr*)_this = (IntPtr)GCHandle.Alloc(target);
        return _this;
    }

    internal static unsafe ChannelHandlerHandle* AllocChannelHandlerHandle(ChannelHandlerHandle* _this, IDesktopChannelEventHandler target)
    {
        *(IntPtr*)_this = (IntPtr)GCHandle.Alloc(target);
        return _this;
    }

    /// <summary>
    /// Frees the handler handle and zeroes the word. It must not be called twice on the same slot,
    /// because the second call would convert a zero IntPtr.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeChannelHandlerHandle(ChannelHandlerHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Free();
        *(IntPtr*)_this = IntPtr.Zero;
    }

    internal static unsafe IDesktopChannelEventHandler GetChannelHandler(ChannelHandlerHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        IDesktopChannelEventHandler result = (IDesktopChannelEventHandler)handle.Target;
        return result;
    }

    /// <summary>
    /// Has the same body as GetChannelHandler. The event forwarders call it after the null check
    /// has passed.
    /// </summary>
    internal static unsafe IDesktopChannelEventHandler GetChannelHandlerForEvents(ChannelHandlerHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        IDesktopChannelEventHandler result = (IDesktopChannelEventHandler)handle.Target;
        return result;
    }

    internal static unsafe desktop_device_connection.IDesktopChannelConnection* GetChannelConnectionPointer(ChannelConnectionSlot* _this)
    {
        desktop_device_connection.IDesktopChannelConnection* result = *(desktop_device_connection.IDesktopChannelConnection**)_this;
        return result;
    }

    /// <summary>
    /// Hands the connection pointer to the caller and clears the slot, the same take pattern as
    /// TakeDeviceDatabaseAccess.
    /// </summary>
    internal static unsafe desktop_device_connection.IDesktopChannelConnection* TakeChannelConnection(ChannelConnectionSlot* _this)
    {
        desktop_device_connection.IDesktopChannelConnection* result = *(desktop_device_connection.IDesktopChannelConnection**)_this;
        *(int*)_this = 0;
        return result;
    }

    internal static unsafe IDeviceDatabaseLoader* TakeDatabaseLoader(DatabaseLoaderSlot* _this)
    {
        IDeviceDatabaseLoader* result = *(IDeviceDatabaseLoader**)_this;
        *(int*)_this = 0;
        return result;
    }

    /// <summary>
    /// Counts elements as (end − begin) / 88, with begin at offset 12 and end at 16. For example,
    /// begin 0x1000 and end 0x10B0 are 176 bytes apart, which gives 2.
    /// </summary>
    internal static unsafe uint GetMassStorageCount(std.MassStorageVector* _this)
    {
        uint result = (uint)((*(int*)((byte*)_this + 16) - *(int*)((byte*)_this + 12)) / 88);
        return result;
    }

    internal static unsafe _tag_gallavia_mass_storage_information* GetMassStorageItem(std.MassStorageVector* _this, uint _Pos)
    {
        // An index at or past the count calls _invalid_parameter_noinfo before the address is
        // computed.
        if (_Pos >= GetMassStorageCount(_this))
        {
            _invalid_parameter_noinfo();
        }

        // The element address is begin + _Pos × 88. For example, _Pos 2 gives begin + 176.
        _tag_gallavia_mass_storage_information* result = (_tag_gallavia_mass_storage_information*)(*(int*)((byte*)_this + 12) + (int)(_Pos * 88u));
        return result;
    }

    internal static unsafe void ClearMassStorageContainer(std.MassStorageContainer* _this)
    {
        DestroyContainerBase((std.MassStorageBase*)_this);
    }

    /// <summary>
    /// The three words are zeroed first, so the vector is empty even if nothing is allocated.
    /// </summary>
    internal static unsafe bool ReserveMassStorage(std.MassStorageVector* _this, uint _Capacity)
    {
        *(int*)((byte*)_this + 12) = 0;
        *(int*)((byte*)_this + 16) = 0;
        *(int*)((byte*)_this + 20) = 0;
        bool result;
        // A zero capacity allocates nothing and reports false, leaving begin, end and capacity-end
        // all zero.
        if (_Capacity == 0u)
        {
            result = false;
        }
        else
        {
            // A request above GetStorageCapacity goes to ThrowVectorLengthError instead of being
            // allocated.
            if (GetStorageCapacity(_this) < _Capacity)
            {
                ThrowVectorLengthError();
            }
            else
            {
                *(int*)((byte*)_this + 12) = (int)AllocateMassStorage((std.NativeStdValue*)((byte*)_this + 8), _Capacity);
                *(int*)((byte*)_this + 16) = *(int*)((byte*)_this + 12);
                *(int*)((byte*)_this + 20) = *(int*)((byte*)_this + 12) + (int)_Capacity * 88;
            }

            result = true;
        }

        return result;
    }

    internal static unsafe void ReleaseMassStorage(std.MassStorageVector* _this)
    {
        // A zero begin means nothing was allocated, so destruction and freeing are skipped and
        // only the re-zeroing below runs.
        if (*(int*)((byte*)_this + 12) != 0)
        {
            // Destroys only the constructed range [begin, end). The block is then freed with the
            // capacity count (capacity-end − begin) / 88, because destroying items never frees
            // memory.
            DestroyMassStorageRange(_this, (_tag_gallavia_mass_storage_information*)(*(int*)((byte*)_this + 12)), (_tag_gallavia_mass_storage_information*)(*(int*)((byte*)_this + 16)));
            FreeMassStorageBlock((std.NativeStdValue*)((byte*)_this + 8), (_tag_gallavia_mass_storage_information*)(*(int*)((byte*)_this + 12)), (uint)((*(int*)((byte*)_this + 20) - *(int*)((byte*)_this + 12)) / 88));
        }

        *(int*)((byte*)_this + 12) = 0;
        *(int*)((byte*)_this + 16) = 0;
        *(int*)((byte*)_this + 20) = 0;
    }

    internal static unsafe std.NativeStdValue* GetStorageAllocator(std.NativeStdValue* _this)
    {
        return _this;
    }

    /// <summary>
    /// Returns its own allocator unchanged and ignores _Right.
    /// </summary>
    internal static unsafe std.NativeStdValue* SetStorageAllocator(std.NativeStdValue* _this, std.NativeStdValue* _Right)
    {
        return _this;
    }

    internal static unsafe uint GetStorageCapacity(std.MassStorageVector* _this)
    {
        // The allocator state lives 8 bytes into the vector, and its maximum size caps
        // ReserveMassStorage.
        uint result = GetMaxStorageSize((std.NativeStdValue*)((byte*)_this + 8));
        return result;
    }

    internal static unsafe void DestroyMassStorageRange(std.MassStorageVector* _this, _tag_gallavia_mass_storage_information* _First, _tag_gallavia_mass_storage_information* _Last)
    {
        DestroyMassStorageItems(_First, _Last, (std.NativeStdValue*)((byte*)_this + 8), default(std._Nonscalar_ptr_iterator_tag));
    }

    /// <summary>
    /// Releases the whole block with one delete, and the element count is not used. Elements must
    /// already be destroyed, since delete here runs no per-element cleanup.
    /// </summary>
    internal static unsafe void FreeMassStorageBlock(std.NativeStdValue* _this, _tag_gallavia_mass_storage_information* _Ptr, uint __formal)
    {
        delete((void*)_Ptr);
    }

    internal static unsafe _tag_gallavia_mass_storage_information* AllocateMassStorage(std.NativeStdValue* _this, uint _Count)
    {
        _tag_gallavia_mass_storage_information* result = AllocateMassStorageBlock(_Count, null);
        return result;
    }

    /// <summary>
    /// Returns the constant, because it is positive. The fallback to 1 applies only to a zero
    /// value.
    /// </summary>
    internal static unsafe uint GetMaxStorageSize(std.NativeStdValue* _this)
    {
        uint result = 48806446u;
        uint result2;
        if (0u < result)
        {
            result2 = result;
        }
        else
        {
            result2 = 1u;
        }

        uint result3 = result2;
        return result3;
    }

    internal static unsafe std.FileAllocatorRef* BindStorageAllocator(std.FileAllocatorRef* h, std.NativeStdValue* pal)
    {
        return h;
    }

    /// <summary>
    /// Both arguments are ignored, and a default tag is returned.
    /// </summary>
    internal static unsafe std._Nonscalar_ptr_iterator_tag CreateIteratorTag(_tag_gallavia_mass_storage_information** _Val, _tag_gallavia_mass_storage_information** _Valright)
    {
        std._Nonscalar_ptr_iterator_tag result = default(std._Nonscalar_ptr_iterator_tag);
        return result;
    }

    /// <summary>
    /// Walks [_First, _Last) in 88-byte steps. Equal pointers mean an empty range and nothing
    /// happens.
    /// </summary>
    internal static unsafe void DestroyMassStorageItems(_tag_gallavia_mass_storage_information* _First, _tag_gallavia_mass_storage_information* _Last, std.NativeStdValue* _Al, std._Nonscalar_ptr_iterator_tag __formal)
    {
        while (_First != _Last)
        {
            DestroyMassStorageItem(_Al, _First);
            _First = (_tag_gallavia_mass_storage_information*)((byte*)_First + 88);
        }
    }

    internal static unsafe void DestroyMassStorageItem(std.NativeStdValue* _this, _tag_gallavia_mass_storage_information* _Ptr)
    {
        DestroyMassStorageValue(_Ptr);
    }

    internal static unsafe void DestroyMassStorageValue(_tag_gallavia_mass_storage_information* _Ptr)
    {
        // Passes 0 so that the element's destructor runs but its memory is not deleted. The block
        // is freed as a whole later by FreeMassStorageBlock.
        DeleteMassStorageItem(_Ptr, 0u);
    }

    /// <summary>
    /// Always runs the destructor. Bit 0 of _Newly decides whether the element's own memory is also
    /// deleted: for example, 1 or 3 deletes it, while 0 or 2 does not. It returns the same pointer
    /// either way.
    /// </summary>
    internal static unsafe void* DeleteMassStorageItem(_tag_gallavia_mass_storage_information* _Ptr, uint _Newly)
    {
        RunMassStorageDestructor(_Ptr);
        if ((_Newly & 1u) != 0u)
        {
            delete((void*)_Ptr);
        }

        void* result = ((void*)_Ptr);
        return result;
    }

    /// <summary>
    /// Sets the 16-bit length at offset 16 to zero. The byte data before it is left as is, but an
    /// empty tag compares equal to any other empty tag.
    /// </summary>
    internal static unsafe encoding_tag* ResetEncodingTag(encoding_tag* _this)
    {
        *(short*)((byte*)_this + 16) = 0;
        return _this;
    }

    internal static unsafe bool EncodingTagEquals(encoding_tag* _this, encoding_tag* cmp)
    {
        bool result;
        // Lengths are compared first, so tags of different lengths are never equal, whatever their
        // bytes.
        if (*(ushort*)((byte*)_this + 16) != *(ushort*)((byte*)cmp + 16))
        {
            result = false;
        }
        else
        {
            result = EncodingBytesEqual(_this, cmp);
        }

        return result;
    }

    /// <summary>
    /// Each of the first length bytes of _this must occur somewhere among cmp's first cmpLength
    /// bytes, and positions need not match. For example, with equal lengths, {1,2} matches {2,1}
    /// and {1,1} matches {1,2}, but {1,3} does not match {1,2}.
    /// </summary>
    internal static unsafe bool EncodingBytesEqual(encoding_tag* _this, encoding_tag* cmp)
    {
        int length = *(ushort*)((byte*)_this + 16);
        int cmpLength = *(ushort*)((byte*)cmp + 16);
        // With length 0 the loop never runs and the method returns true.
        for (int i = 0; i < length; i++)
        {
            int cmpid = 0;
            while (cmpid < cmpLength && *((byte*)_this + i) != *((byte*)cmp + cmpid))
            {
                cmpid++;
            }

            if (cmpid >= cmpLength)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reads the field's 32-bit length at byte 12.
    /// </summary>
    internal static unsafe int GetRecordFieldLength(DatabaseRecordField* _this)
    {
        int result = *(int*)((byte*)_this + 12);
        return result;
    }

    internal static unsafe byte GetRecordFieldFlags(DatabaseRecordField* _this)
    {
        byte result = *((byte*)_this + 4);
        return result;
    }

    /// <summary>
    /// Tests only bit 0x80 of the flags byte at offset 4. For example, 0x81 is marked and 0x7F is
    /// not.
    /// </summary>
    internal static unsafe bool IsRecordFieldMarked(DatabaseRecordField* _this)
    {
        bool result;
        if ((*((byte*)_this + 4) & 128) != 0)
        {
            result = true;
        }
        else
        {
            result = false;
        }

        bool result2 = result;
        return result2;
    }

    /// <summary>
    /// The record layout holds the unique id as an int at 20, the handle as a ushort at 24, and
    /// bytes at 26 (dirty), 27 (version) and 28 (non-CP1252 flag). Each getter and setter here
    /// touches only its own offset.
    /// </summary>
    internal static unsafe byte GetRecordVersion(DatabaseRecord* _this)
    {
        byte result = *((byte*)_this + 27);
        return result;
    }

    internal static unsafe void SetRecordVersion(DatabaseRecord* _this, byte databaseVersion)
    {
        *((byte*)_this + 27) = databaseVersion;
    }

    internal static unsafe int GetRecordUniqueId(DatabaseRecord* _this)
    {
        int result = *(int*)((byte*)_this + 20);
        return result;
    }

    internal static unsafe void SetRecordUniqueId(DatabaseRecord* _this, int uniqueId)
    {
        *(int*)((byte*)_this + 20) = uniqueId;
    }

    internal static unsafe ushort GetRecordHandle(DatabaseRecord* _this)
    {
        ushort result = *(ushort*)((byte*)_this + 24);
        return result;
    }

    internal static unsafe void SetRecordHandle(DatabaseRecord* _this, ushort dbRecordHandle)
    {
        *(ushort*)((byte*)_this + 24) = dbRecordHandle;
    }

    internal static unsafe void SetRecordDirty(DatabaseRecord* _this, bool fDirty)
    {
        *(bool*)((byte*)_this + 26) = fDirty;
    }

    internal static unsafe bool IsRecordDirty(DatabaseRecord* _this)
    {
        // Any nonzero byte reads as true, not only 1.
        bool result = *((byte*)_this + 26) != 0;
        return result;
    }

    internal static unsafe void SetRecordNonCP1252(DatabaseRecord* _this, bool nonCP1252)
    {
        *(bool*)((byte*)_this + 28) = nonCP1252;
    }

    internal static unsafe bool IsRecordNonCP1252(DatabaseRecord* _this)
    {
        bool result = *((byte*)_this + 28) != 0;
        return result;
    }

    /// <summary>
    /// Callback for native summary enumeration. param must point to a summaryHandlerParams whose
    /// first word holds the SummaryHandle, and the delegate stored there gets the same summary and
    /// param.
    /// </summary>
    internal static unsafe bool InvokeSummaryHandler(SUMMARY* summary, void* param)
    {
        bool result;
        summaryHandlerParams* pParams = (summaryHandlerParams*)param;
        // If SetSummaryDelegateTarget was never called, the target is null and the Invoke throws.
        result = GetSummaryDelegateTarget((SummaryHandle*)pParams).Invoke(summary, param);
        return result;
    }

    /// <summary>
    /// Allocates an empty handle in the params' first word. The delegate must be attached with
    /// SetSummaryDelegateTarget before any native call reaches InvokeSummaryHandler, and
    /// FreeSummaryHandlerParams must follow afterwards.
    /// </summary>
    internal static unsafe summaryHandlerParams* AllocSummaryHandlerParams(summaryHandlerParams* pParams)
    {
        AllocSummaryDelegateHandle((SummaryHandle*)pParams);
        return pParams;
    }

    internal static unsafe void FreeSummaryHandlerParams(summaryHandlerParams* pParams)
    {
        FreeSummaryDelegateHandle((SummaryHandle*)pParams);
    }

    /// <summary>
    /// Record counterpart of InvokeSummaryHandler. It recovers the delegate from the RecordHandle2
    /// at the start of param and forwards the record, param and error code.
    /// </summary>
    internal static unsafe bool InvokeRecordHandler(DatabaseRecord* record, void* param, ddberror result)
    {
        bool result2;
        recordHandlerParams* pParams = (recordHandlerParams*)param;
        result2 = GetRecordDelegateTarget((RecordHandle2*)pParams).Invoke(record, param, result);
        return result2;
    }

    /// <summary>
    /// As with summaries, a handle is allocated empty here and filled by SetRecordDelegateTarget.
    /// It is released by FreeRecordHandlerParams.
    /// </summary>
    internal static unsafe recordHandlerParams* AllocRecordHandlerParams(recordHandlerParams* pParams)
    {
        AllocRecordDelegateHandle((RecordHandle2*)pParams);
        return pParams;
    }

    internal static unsafe void FreeRecordHandlerParams(recordHandlerParams* pParams)
    {
        FreeRecordDelegateHandle((RecordHandle2*)pParams);
    }

    /// <summary>
    /// Stores a handle already targeting the database access object. GetDatabaseAccess reads it
    /// back and FreeDatabaseAccessHandle releases it.
    /// </summary>
    internal static unsafe DatabaseAccessHandle* AllocDatabaseAccessHandle(DatabaseAccessHandle* _this, DatabaseAccess target)
    {
        *(IntPtr*)_this = (IntPtr)GCHandle.Alloc(target);
        return _this;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeDatabaseAccessHandle(DatabaseAccessHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Free();
        *(IntPtr*)_this = IntPtr.Zero;
    }

    internal static unsafe DatabaseAccess GetDatabaseAccess(DatabaseAccessHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        DatabaseAccess result = (DatabaseAccess)handle.Target;
        return result;
    }

    [DebuggerStepThrough]
    internal static unsafe SummaryHandle* AllocSummaryDelegateHandle(SummaryHandle* _this)
    {
        *(IntPtr*)_this = (IntPtr)GCHandle.Alloc(null);
        return _this;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeSummaryDelegateHandle(SummaryHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Free();
        *(IntPtr*)_this = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    internal static unsafe SummaryHandle* SetSummaryDelegateTarget(SummaryHandle* _this, handleSummaryDelegate target)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Target = target;
        return _this;
    }

    internal static unsafe handleSummaryDelegate GetSummaryDelegateTarget(SummaryHandle* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handleSummaryDelegate result = (handleSummaryDelegate)handle.Target;
        return result;
    }

    [DebuggerStepThrough]
    internal static unsafe RecordHandle2* AllocRecordDelegateHandle(RecordHandle2* _this)
    {
        *(IntPtr*)_this = (IntPtr)GCHandle.Alloc(null);
        return _this;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeRecordDelegateHandle(RecordHandle2* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Free();
        *(IntPtr*)_this = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    internal static unsafe RecordHandle2* SetRecordDelegateTarget(RecordHandle2* _this, handleRecordDelegate target)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handle.Target = target;
        return _this;
    }

    internal static unsafe handleRecordDelegate GetRecordDelegateTarget(RecordHandle2* _this)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)_this);
        handleRecordDelegate result = (handleRecordDelegate)handle.Target;
        return result;
    }

    /// <summary>
    /// Stores the modem connection in the slot at offset 32 before signalling the event at offset
    /// 40. Anything woken by the event can then read the connection already in place.
    /// </summary>
    internal static unsafe void OnRasConnectionNotify(TORRORARasConnectionNotifyProxy* _this, DataModemConnection connection)
    {
        SetDataModemConnection((DataModemHandleSlot*)((byte*)_this + 32), connection);
        GetRasEvent((RasEventSlot*)((byte*)_this + 40)).Set();
    }
}
