/*
 * Connects native device callbacks and data structures to managed objects. A RAS notify proxy
 * holds GCHandles at fixed byte offsets: a ManualResetEvent at 40, a DataModemConnection at 32 and
 * an event-notify object at 36. The Alloc/Set/Get/Free helpers create, fill, read and release
 * those handles, and the status callback turns native states into managed ones before passing them
 * on. A second group treats a native block as a vector of 0x880-byte file objects, with first,
 * last and capacity-end pointers at offsets 12, 16 and 20, plus checked iterators over that range.
 * A third group passes device-support progress to a managed delegate, and the slot helpers store
 * pointers and handles as four-byte ints.
 */
#pragma warning disable 1591

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using CalneVio.Services.Common;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.Support;
using desktop_device_connection;
using device_file_access;
using managed_objects;
using std;

internal partial class Module1
{
    /// <summary>
    /// Waits for the event, maps the native state to DataModemConnectionStatus, and logs the
    /// update. If the handle at offset 32 has a connection, a nonzero error becomes a
    /// DataModemException carrying the text from ras_error_string, and zero passes a null
    /// exception.
    /// </summary>
    internal static unsafe void RasNotifyStatusUpdate(TORRORARasConnectionNotifyProxy* e, IRIMRasConnectionNotify._connection_status internalStatus, uint error)
    {
        DataModemConnectionStatus status;
        DataModemException exception;
        // WaitOne has no timeout, so this callback thread stays blocked until the event at offset
        // 40 is signalled. No status reaches the connection before then.
        GetRasEventTarget((RasEventSlot*)((byte*)e + 40)).WaitOne();
        switch (internalStatus)
        {
            case IRIMRasConnectionNotify._connection_status.INTERNAL_RAS_STATE_OPEN_PORT:
            {
                status = DataModemConnectionStatus.OpenPort;
                break;
            }
            case IRIMRasConnectionNotify._connection_status.INTERNAL_RAS_STATE_PORT_OPENED:
            {
                status = DataModemConnectionStatus.PortOpened;
                break;
            }
            case IRIMRasConnectionNotify._connection_status.INTERNAL_RAS_STATE_CONNECT_DEVICE:
            {
                status = DataModemConnectionStatus.ConnectDevice;
                break;
            }
            case IRIMRasConnectionNotify._connection_status.INTERNAL_RAS_STATE_DEVICE_CONNECTED:
            {
                status = DataModemConnectionStatus.DeviceConnected;
                break;
            }
            case IRIMRasConnectionNotify._connection_status.INTERNAL_RAS_STATE_DISCONNECTED:
            {
                status = DataModemConnectionStatus.Disconnected;
                break;
            }
            case IRIMRasConnectionNotify._connection_status.INTERNAL_RAS_STATE_SUCCESS:
            {
                status = DataModemConnectionStatus.Success;
                break;
            }
            case IRIMRasConnectionNotify._connection_status.INTERNAL_RAS_STATE_CONNECTED:
            {
                status = DataModemConnectionStatus.Connected;
                break;
            }
            case IRIMRasConnectionNotify._connection_status.INTERNAL_RAS_STATE_AUTHENTICATING:
            {
                status = DataModemConnectionStatus.Authenticating;
                break;
            }
            case IRIMRasConnectionNotify._connection_status.INTERNAL_RAS_STATE_AUTHENTICATED:
            {
                status = DataModemConnectionStatus.Authenticated;
                break;
            }
            // Returning here skips the debug log and the connection update, so unknown states
            // never reach the managed side.
            default:
            {
                LogService.Logger.ErrorFormat("[TORRORARasConnectionNotifyProxy::status_update] Invalid input DataModem status. Status: {0}", (int) internalStatus);
                return;
            }
        }
        LogService.Logger.DebugFormat("[TORRORARasConnectionNotifyProxy::status_update] DataModem Status Update. Status: {0} Error: {1}", (int) internalStatus, (int) error);
        // A freshly allocated handle has a null target, so callbacks that arrive before
        // SetDataModemTarget are only logged.
        if (GetDataModemTarget((DataModemHandleSlot*)((byte*)e + 32)) != null)
        {
            if (error != 0)
            {
                // Example: state PortOpened with error 5 gives the message "Connection Exception.
                // Status: PortOpened Error:5" with code ConnectionError.
                exception = new DataModemException(string.Format("Connection Exception. Status: {0} Error:{1}", status, error), DataModemErrorCode.ConnectionError, ras_error_string(error));
            }
            else
            {
                exception = null;
            }
            DataModemFromHandle((DataModemHandleSlot*)((byte*)e + 32)).UpdateConnectionStatus(status, exception);
        }
    }

    /// <summary>
    /// Returns false when the handle at offset 36 has no target, and otherwise returns the target's
    /// answer. The &amp;&amp; short-circuits, so the target is only called when it exists.
    /// </summary>
    internal static unsafe bool RasNotifyConfirmGlobalRoaming(TORRORARasConnectionNotifyProxy* e)
    {
        return ((GetEventNotifyTarget((EventNotifySlot*)((byte*)e + 36)) != null) && EventNotifyFromHandle((EventNotifySlot*)((byte*)e + 36)).ConfirmGlobalRoamingConnectionRequest());
    }

    /// <summary>
    /// Zeroes the four-byte slot, so the Get helpers read a null pointer until something writes
    /// through GetStringAddress.
    /// </summary>
    internal static unsafe StringSlot* InitStringSlot(StringSlot* e)
    {
        *(int*)e = 0;
        return e;
    }

    /// <summary>
    /// GetStringHandle and GetStringPointer read the same four bytes and differ only in the pointer
    /// type they return.
    /// </summary>
    internal static unsafe StringHandle* GetStringHandle(StringSlot* e)
    {
        return (StringHandle*)*(int*)e;
    }

    internal static unsafe IString* GetStringPointer(StringSlot* e)
    {
        return (IString*)*(int*)e;
    }

    /// <summary>
    /// Returns the slot itself as a pointer-to-pointer, so a native call can write an interface
    /// pointer straight into the slot.
    /// </summary>
    internal static unsafe IString** GetStringAddress(StringSlot* e)
    {
        return (IString**)e;
    }

    /// <summary>
    /// The entry, entries, statistics and connection slots follow the string slot's pattern: zero
    /// to initialise, read the stored pointer, or hand out the slot's own address as an output
    /// parameter.
    /// </summary>
    internal static unsafe EntrySlot* InitEntrySlot(EntrySlot* e)
    {
        *(int*)e = 0;
        return e;
    }

    internal static unsafe EntryHandle* GetEntryHandle(EntrySlot* e)
    {
        return (EntryHandle*)*(int*)e;
    }

    internal static unsafe IRIMRasConnectionEntry* GetEntryPointer(EntrySlot* e)
    {
        return (IRIMRasConnectionEntry*)*(int*)e;
    }

    internal static unsafe IRIMRasConnectionEntry** GetEntryAddress(EntrySlot* e)
    {
        return (IRIMRasConnectionEntry**) e;
    }

    internal static unsafe EntriesSlot* InitEntriesSlot(EntriesSlot* e)
    {
        *(int*)e = 0;
        return e;
    }

    internal static unsafe IRIMRasConnectionEntries* GetEntriesPointer(EntriesSlot* e)
    {
        return (IRIMRasConnectionEntries*)*(int*)e;
    }

    internal static unsafe IRIMRasConnectionEntries** GetEntriesAddress(EntriesSlot* e)
    {
        return (IRIMRasConnectionEntries**) e;
    }

    internal static unsafe StatisticsSlot* InitStatisticsSlot(StatisticsSlot* e)
    {
        *(int*)e = 0;
        return e;
    }

    internal static unsafe IRIMRasConnectionStatistics* GetStatisticsPointer(StatisticsSlot* e)
    {
        return (IRIMRasConnectionStatistics*)*(int*)e;
    }

    internal static unsafe IRIMRasConnectionStatistics** GetStatisticsAddress(StatisticsSlot* e)
    {
        return (IRIMRasConnectionStatistics**) e;
    }

    /// <summary>
    /// Increments the count at offset 4 and reads it back while holding the critical section at
    /// offset 8. Concurrent callers therefore each get a distinct result until the 32-bit count
    /// wraps. The section must be initialised before the first call.
    /// </summary>
    internal static unsafe uint IncrementCriticalCounter(CriticalCounter* e)
    {
        uint count = 0u;
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)e + 8));
        *(int*)((byte*)e + 4) += 1;
        count = (uint)*(int*)((byte*)e + 4);
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)e + 8));
        return count;
    }

    /// <summary>
    /// Allocates a GCHandle with no target and stores its value in the slot's first four bytes.
    /// SetDataModemTarget fills it later and FreeDataModemHandle releases it. The event-notify, RAS
    /// event, file-system and support-progress slots repeat this Alloc, Set, Get, Free pattern.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe DataModemHandleSlot* AllocDataModemHandle(DataModemHandleSlot* e)
    {
        IntPtr handle = (IntPtr) GCHandle.Alloc(null);
        *(int*) e = (int) handle.ToPointer();
        return e;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot; afterwards the slot no longer names a handle and must
    /// not be read or freed again.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeDataModemHandle(DataModemHandleSlot* e)
    {
        GCHandle handle2 = (GCHandle) new IntPtr(*(int*) e);
        handle2.Free();
        *(int*) e = 0;
    }

    /// <summary>
    /// Replaces the target of an existing handle without allocating, so AllocDataModemHandle must
    /// have run first. Passing null clears the target, and GetDataModemTarget then returns null.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe DataModemHandleSlot* SetDataModemTarget(DataModemHandleSlot* A_0, DataModemConnection A_1)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(int*) A_0);
        handle.Target = A_1;
        return A_0;
    }

    /// <summary>
    /// Returns null when no target is set; a target of another type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    internal static unsafe DataModemConnection GetDataModemTarget(DataModemHandleSlot* e)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(int*) e);
        return (DataModemConnection) RuntimeHelpers.GetObjectValue(handle.Target);
    }

    /// <summary>
    /// Reads the handle exactly as GetDataModemTarget does; RasNotifyStatusUpdate calls it only
    /// after its null check.
    /// </summary>
    internal static unsafe DataModemConnection DataModemFromHandle(DataModemHandleSlot* e)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(int*) e);
        return (DataModemConnection) RuntimeHelpers.GetObjectValue(handle.Target);
    }

    /// <summary>
    /// This handle lives at offset 36 of the RAS proxy, where RasNotifyConfirmGlobalRoaming reads
    /// it.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe EventNotifySlot* AllocEventNotifyHandle(EventNotifySlot* e)
    {
        IntPtr handle = (IntPtr) GCHandle.Alloc(null);
        *(int*) e = (int) handle.ToPointer();
        return e;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeEventNotifyHandle(EventNotifySlot* e)
    {
        GCHandle handle2 = (GCHandle) new IntPtr(*(int*) e);
        handle2.Free();
        *(int*) e = 0;
    }

    [DebuggerStepThrough]
    internal static unsafe EventNotifySlot* SetEventNotifyTarget(EventNotifySlot* A_0, CalneVio.Services.Device.DataModem.IDataModemConnectionEventNotify A_1)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(int*) A_0);
        handle.Target = A_1;
        return A_0;
    }

    internal static unsafe CalneVio.Services.Device.DataModem.IDataModemConnectionEventNotify GetEventNotifyTarget(EventNotifySlot* e)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(int*) e);
        return (CalneVio.Services.Device.DataModem.IDataModemConnectionEventNotify)RuntimeHelpers.GetObjectValue(handle.Target);
    }

    internal static unsafe CalneVio.Services.Device.DataModem.IDataModemConnectionEventNotify EventNotifyFromHandle(EventNotifySlot* e)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(int*) e);
        return (CalneVio.Services.Device.DataModem.IDataModemConnectionEventNotify)RuntimeHelpers.GetObjectValue(handle.Target);
    }

    /// <summary>
    /// This handle lives at offset 40 of the RAS proxy and holds the ManualResetEvent that
    /// RasNotifyStatusUpdate waits on.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe RasEventSlot* AllocRasEventHandle(RasEventSlot* e)
    {
        IntPtr handle = (IntPtr) GCHandle.Alloc(null);
        *(int*) e = (int) handle.ToPointer();
        return e;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeRasEventHandle(RasEventSlot* e)
    {
        GCHandle handle2 = (GCHandle) new IntPtr(*(int*) e);
        handle2.Free();
        *(int*) e = 0;
    }

    [DebuggerStepThrough]
    internal static unsafe RasEventSlot* SetRasEventTarget(RasEventSlot* A_0, ManualResetEvent A_1)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(int*) A_0);
        handle.Target = A_1;
        return A_0;
    }

    /// <summary>
    /// SetRasEventTarget must run before any status update, because RasNotifyStatusUpdate calls
    /// WaitOne on this result without a null check.
    /// </summary>
    internal static unsafe ManualResetEvent GetRasEventTarget(RasEventSlot* e)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(int*) e);
        return (ManualResetEvent) RuntimeHelpers.GetObjectValue(handle.Target);
    }

    internal static unsafe ConnectionSlot* InitConnectionSlot(ConnectionSlot* e)
    {
        *(int*)e = 0;
        return e;
    }

    internal static unsafe ConnectionSlot* InitConnectionSlot(ConnectionSlot* e, int nNull)
    {
        *(int*)e = 0;
        return e;
    }

    internal static unsafe ConnectionHandle* GetConnectionHandle(ConnectionSlot* e)
    {
        return (ConnectionHandle*)*(int*)e;
    }

    internal static unsafe IRIMRasConnection* GetConnectionPointer(ConnectionSlot* e)
    {
        return (IRIMRasConnection*)*(int*)e;
    }

    internal static unsafe IRIMRasConnection** GetConnectionAddress(ConnectionSlot* e)
    {
        return (IRIMRasConnection**) e;
    }

    /// <summary>
    /// Returns the stored pointer and clears the slot, so the slot no longer refers to it and the
    /// caller holds the only copy.
    /// </summary>
    internal static unsafe IRIMRasConnection* DetachConnection(ConnectionSlot* e)
    {
        IRIMRasConnection* connectionPtr = (IRIMRasConnection*)*(int*) e;
        *(int*) e = 0;
        return connectionPtr;
    }

    internal static unsafe NotifierHandle* GetNotifierHandle(NotifierSlot* e)
    {
        return (NotifierHandle*)*(int*)e;
    }

    internal static unsafe TORRORARasConnectionNotifyProxy* GetNotifierPointer(NotifierSlot* e)
    {
        return (TORRORARasConnectionNotifyProxy*)*(int*)e;
    }

    internal static unsafe IDesktopChannelPacket* GetChannelPacketPointer(ChannelPacketSlot* e)
    {
        return (IDesktopChannelPacket*)*(int*)e;
    }

    /// <summary>
    /// Only the mass-storage block at offset 136 is initialised; all other bytes keep whatever they
    /// held.
    /// </summary>
    internal static unsafe device_properties* InitDeviceProperties(device_properties* e)
    {
        InitMassStorageInformation((_tag_mass_storage_information*)((byte*)e + 136));
        return e;
    }

    /// <summary>
    /// Counts elements as (last − first) / 0x880, with first at offset 12 and last at offset 16.
    /// Example: first 0x1000 and last 0x2980 give 0x1980 / 0x880 = 3.
    /// </summary>
    internal static unsafe uint FileVectorSize(std.FileVector* e)
    {
        return (uint) ((*(int*)((byte*)e + 16) - *(int*)((byte*)e + 12)) / 0x880);
    }

    /// <summary>
    /// Positions at or past the size go to _invalid_parameter_noinfo. Otherwise the element is at
    /// first + _Pos × 0x880; position 2 of the vector above is at 0x2100.
    /// </summary>
    internal static unsafe device_file_object* FileVectorAt(std.FileVector* e, uint _Pos)
    {
        if (_Pos >= FileVectorSize(e))
        {
            _invalid_parameter_noinfo();
        }
        return (device_file_object*)(*(int*)((byte*)e + 12) + ((int) (_Pos * 0x880)));
    }

    [DebuggerStepThrough]
    internal static unsafe FileSystemSlot* AllocFileSystemHandle(FileSystemSlot* e)
    {
        IntPtr handle = (IntPtr) GCHandle.Alloc(null);
        *(int*) e = (int) handle.ToPointer();
        return e;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeFileSystemHandle(FileSystemSlot* e)
    {
        GCHandle handle2 = (GCHandle) new IntPtr(*(int*) e);
        handle2.Free();
        *(int*) e = 0;
    }

    [DebuggerStepThrough]
    internal static unsafe FileSystemSlot* SetFileSystemTarget(FileSystemSlot* A_0, FileSystemService A_1)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(int*) A_0);
        handle.Target = A_1;
        return A_0;
    }

    internal static unsafe FileSystemService GetFileSystemTarget(FileSystemSlot* e)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(int*) e);
        return (FileSystemService) RuntimeHelpers.GetObjectValue(handle.Target);
    }

    /// <summary>
    /// Treats the slot as the container handle and passes it to DestroyFileContainer.
    /// </summary>
    internal static unsafe void ReleaseFileContainer(std.FileContainerSlot* e)
    {
        DestroyFileContainer((std.FileContainerHandle*) e);
    }

    /// <summary>
    /// A null first pointer means no storage and gives 0. Otherwise capacity reaches to the end
    /// pointer at offset 20, which can exceed the size.
    /// </summary>
    internal static unsafe uint FileVectorCapacity(std.FileVector* e)
    {
        int num;
        if (*(int*)((byte*)e + 12) == 0)
        {
            num = 0;
        }
        else
        {
            num = (*(int*)((byte*)e + 20) - *(int*)((byte*)e + 12)) / 0x880;
        }
        return (uint) num;
    }

    /// <summary>
    /// Binds the iterator to this vector, so the range checks in FileIteratorInit and
    /// FileIteratorAdvance compare against this vector's first and last pointers.
    /// </summary>
    internal static unsafe std.FileArray* FileVectorBegin(std.FileVector* e, std.FileArray* h)
    {
        FileArrayInit(h, (device_file_object*)*(int*)((byte*)e + 12), (std._Container_base_aux*) e);
        return h;
    }

    internal static unsafe std.FileArray* FileVectorEnd(std.FileVector* e, std.FileArray* h)
    {
        FileArrayInit(h, (device_file_object*)*(int*)((byte*)e + 16), (std._Container_base_aux*) e);
        return h;
    }

    /// <summary>
    /// Clears all three pointers first, so a zero capacity returns false and leaves an empty vector
    /// with null storage. A capacity above FileVectorMaxSize goes to ThrowFileVectorLength.
    /// Otherwise first and last both point at the new block, and the capacity end sits _Capacity ×
    /// 0x880 bytes later; a capacity of 4 puts it 0x2200 bytes past first.
    /// </summary>
    internal static unsafe bool FileVectorBuy(std.FileVector* e, uint _Capacity)
    {
        *(int*)((byte*)e + 12) = 0;
        *(int*)((byte*)e + 0x10) = 0;
        *(int*)((byte*)e + 20) = 0;
        if (_Capacity == 0)
        {
            return false;
        }
        if (FileVectorMaxSize(e) < _Capacity)
        {
            ThrowFileVectorLength();
        }
        else
        {
            *(int*)((byte*)e + 12) = (int) AllocateFileObjects((std.NativeSlot*)((byte*)e + 8), _Capacity);
            *(int*)((byte*)e + 0x10) = *(int*)((byte*)e + 12);
            *(int*)((byte*)e + 20) = *(int*)((byte*)e + 12) + ((int) _Capacity * 0x880);
        }
        return true;
    }

    /// <summary>
    /// Destroys the constructed elements in [first, last), then frees the block using its capacity
    /// in elements. It then zeroes all three pointers, so a second call does nothing.
    /// </summary>
    internal static unsafe void FileVectorTidy(std.FileVector* e)
    {
        if (*(int*)((byte*)e + 12) != 0)
        {
            FileVectorDestroyRange(e, (device_file_object*)*(int*)((byte*)e + 12), (device_file_object*)*(int*)((byte*)e + 0x10));
            DeallocateFileObjects((std.NativeSlot*)((byte*)e + 8), (device_file_object*)*(int*)((byte*)e + 12), (uint) ((*(int*)((byte*)e + 20) - *(int*)((byte*)e + 12)) / 0x880));
        }
        *(int*)((byte*)e + 12) = 0;
        *(int*)((byte*)e + 0x10) = 0;
        *(int*)((byte*)e + 20) = 0;
    }

    /// <summary>
    /// Copies *_Val into _Count uninitialised elements starting at _Ptr. It returns the address
    /// just past them, _Ptr + _Count × 0x880.
    /// </summary>
    internal static unsafe device_file_object* FileVectorFill(std.FileVector* e, device_file_object* _Ptr, uint _Count, device_file_object* _Val)
    {
        UninitializedFillFileObjects(_Ptr, _Count, _Val, (std.NativeSlot*)((byte*)e + 8));
        return (device_file_object*)((byte*)_Ptr + ((int) (_Count * 0x880)));
    }

    /// <summary>
    /// Both NativeSlotInit overloads do no work and return their first argument.
    /// </summary>
    internal static unsafe std.NativeSlot* NativeSlotInit(std.NativeSlot* A_0)
    {
        return A_0;
    }

    internal static unsafe std.NativeSlot* NativeSlotInit(std.NativeSlot* A_0, std.NativeSlot* A_1)
    {
        return A_0;
    }

    /// <summary>
    /// The limit comes from the allocator slot at offset 8.
    /// </summary>
    internal static unsafe uint FileVectorMaxSize(std.FileVector* e)
    {
        return NativeSlotMaxSize((std.NativeSlot*)((byte*)e + 8));
    }

    internal static unsafe void FileVectorDestroyRange(std.FileVector* e, device_file_object* _First, device_file_object* _Last)
    {
        DestroyFileObjectRange(_First, _Last, (std.NativeSlot*)((byte*)e + 8));
    }

    internal static unsafe void DeallocateFileObjects(std.NativeSlot* e, device_file_object* _Ptr, uint __unnamed001)
    {
        delete(_Ptr);
    }

    internal static unsafe device_file_object* AllocateFileObjects(std.NativeSlot* e, uint _Count)
    {
        return AllocateFileObjectArray(_Count, null);
    }

    internal static unsafe std.FileArray* FileArrayInit(std.FileArray* e, device_file_object* _Ptr, std._Container_base_aux* _Pvector)
    {
        FileIteratorInit((std.FileIterator*) e, _Ptr, _Pvector);
        return e;
    }

    /// <summary>
    /// The left iterator must be valid and both must share a container. The result counts elements:
    /// pointers 0x1100 bytes apart give 2, or −2 in the other order.
    /// </summary>
    internal static unsafe int FileIteratorDifference(std.FileIterator* e, std.FileIterator* _Right)
    {
        if (!IteratorBaseIsValid((std._Iterator_base_aux*) e) || !IteratorBaseEquals((std._Iterator_base_aux*) e, (std._Iterator_base_aux*) _Right))
        {
            _invalid_parameter_noinfo();
        }
        return (*(int*)((byte*)e + 4) - *(int*)((byte*)_Right + 4)) / 0x880;
    }

    internal static unsafe bool FileIteratorNotEquals(std.FileIterator* e, std.FileIterator* _Right)
    {
        bool flag;
        if (!FileIteratorEquals(e, _Right))
        {
            flag = true;
        }
        else
        {
            flag = false;
        }
        return (flag);
    }

    /// <summary>
    /// maxCount is a positive constant, so the method always returns it.
    /// </summary>
    internal static unsafe uint NativeSlotMaxSize(std.NativeSlot* e)
    {
        uint maxCount = 1973790u;
        uint result;
        if (0u < maxCount)
        {
            result = maxCount;
        }
        else
        {
            result = 1u;
        }
        return result;
    }

    internal static unsafe std.FileArray* FileArrayAdvance(std.FileArray* e, int _Off)
    {
        FileIteratorAdvance((std.FileIterator*) e, _Off);
        return e;
    }

    /// <summary>
    /// Clears the base fields, then requires the pointer to lie between the container's first and
    /// last pointers with unsigned comparisons. The end is inclusive, so an end iterator is
    /// accepted but nothing beyond it. It then links the iterator to the container and stores the
    /// pointer at offset 4.
    /// </summary>
    internal static unsafe std.FileIterator* FileIteratorInit(std.FileIterator* e, device_file_object* _Ptr, std._Container_base_aux* _Pvector)
    {
        FileIteratorBaseInit((std.FileIteratorBase*) e);
        if ((_Pvector == null) || ((uint)*(int*)((byte*)_Pvector + 12) > (uint)_Ptr) || ((uint)_Ptr > (uint)*(int*)((byte*)_Pvector + 16)))
        {
            _invalid_parameter_noinfo();
        }
        AssignIteratorBase((std._Iterator_base_aux*) e, _Pvector);
        *(int*)((byte*)e + 4) = (int) _Ptr;
        return e;
    }

    /// <summary>
    /// After checking that the left iterator is valid and both share a container, compares only the
    /// element pointers at offset 4.
    /// </summary>
    internal static unsafe bool FileIteratorEquals(std.FileIterator* e, std.FileIterator* _Right)
    {
        if (!IteratorBaseIsValid((std._Iterator_base_aux*) e) || !IteratorBaseEquals((std._Iterator_base_aux*) e, (std._Iterator_base_aux*) _Right))
        {
            _invalid_parameter_noinfo();
        }
        return *(int*)((byte*)e + 4) == *(int*)((byte*)_Right + 4);
    }

    internal static unsafe std.FileIteratorBase* FileIteratorBaseInit(std.FileIteratorBase* e)
    {
        FileIteratorCoreInit((std.FileIteratorCore*) e);
        return e;
    }

    internal static unsafe std.FileIteratorCore* FileIteratorCoreInit(std.FileIteratorCore* e)
    {
        ResetIteratorBase((std._Iterator_base_aux*) e);
        return e;
    }

    /// <summary>
    /// The moved pointer must stay within [first, last] of the owning container, with unsigned
    /// comparisons, before it is stored. Example: on a three-element vector, an offset of 3 from
    /// first reaches last and is allowed, while 4 is rejected.
    /// </summary>
    internal static unsafe std.FileIterator* FileIteratorAdvance(std.FileIterator* e, int _Off)
    {
        if (!IteratorBaseIsValid((std._Iterator_base_aux*) e))
        {
            _invalid_parameter_noinfo();
        }
        if ((uint)(*(int*)((byte*)e + 4) + _Off * 0x880) > (uint)*(int*)((byte*)GetIteratorContainer((std._Iterator_base_aux*) e) + 0x10) || (uint)(*(int*)((byte*)e + 4) + _Off * 0x880) < (uint)*(int*)((byte*)GetIteratorContainer((std._Iterator_base_aux*) e) + 12))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)((byte*)e + 4) = *(int*)((byte*)e + 4) + _Off * 0x880;
        return e;
    }

    /// <summary>
    /// Moves the range through the vector's allocator slot at offset 8, like the other element
    /// helpers.
    /// </summary>
    internal static unsafe device_file_object* FileVectorMove(std.FileVector* e, device_file_object* _First, device_file_object* _Last, device_file_object* _Ptr)
    {
        return MoveFileObjectRange(_First, _Last, _Ptr, (std.NativeSlot*)((byte*)e + 8));
    }

    internal static unsafe std.FileAllocatorRef* FileAllocatorRefInit(std.FileAllocatorRef* A_0, std.NativeSlot* A_1)
    {
        return A_0;
    }

    /// <summary>
    /// Passes a default tag to the overload that reads the raw element pointer out of the
    /// iterator's storage.
    /// </summary>
    internal static unsafe device_file_object* UncheckedFileObject(device_file_object** _It)
    {
        std._Unchanged_checked_iterator_base_type_tag tag = default(std._Unchanged_checked_iterator_base_type_tag);
        return UncheckedFileObject(_It, tag);
    }

    /// <summary>
    /// These tag helpers carry only type information and return either their first argument or a
    /// default tag value.
    /// </summary>
    internal static unsafe std.random_access_iterator_tag* FileIteratorCategory(std.random_access_iterator_tag* A_0, device_file_object** A_1, device_file_object** A_2)
    {
        return A_0;
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag FileIteratorPointerCategory(device_file_object** A_0, device_file_object** A_1)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Destroys each element from _First up to, but not including, _Last in 0x880-byte steps; equal
    /// pointers destroy nothing.
    /// </summary>
    internal static unsafe void DestroyFileObjectRange(device_file_object* _First, device_file_object* _Last, std.NativeSlot* _Al, std._Nonscalar_ptr_iterator_tag __unnamed003)
    {
        while (_First != _Last)
        {
            DestroyFileObject(_Al, _First);
            _First = (device_file_object*)((byte*)_First + 0x880);
        }
    }

    /// <summary>
    /// Assigns *_Val to each already constructed element in [_First, _Last).
    /// </summary>
    internal static unsafe void FillFileObjects(device_file_object* _First, device_file_object* _Last, device_file_object* _Val)
    {
        while (_First != _Last)
        {
            AssignFileObject(_First, _Val);
            _First = (device_file_object*)((byte*)_First + 0x880);
        }
    }

    internal static unsafe std._Undefined_move_tag FileIteratorMoveCategory(device_file_object** A_0)
    {
        return default(std._Undefined_move_tag);
    }

    /// <summary>
    /// Copies four 265-element ushort arrays, 530 bytes each, at offsets 8, 538, 1068 and 1598. It
    /// then copies the fields from offset 2128 through 2175. The target's first eight bytes and
    /// bytes 2148–2151 keep their values.
    /// </summary>
    internal static unsafe device_file_object* AssignFileObject(device_file_object* e, device_file_object* h)
    {
        byte* target = (byte*) e;
        byte* source = (byte*) h;
        for (uint num = 0; num < 265u; num++)
        {
            *(ushort*)(target + 8 + (int)(num * 2u)) = *(ushort*)(source + 8 + (int)(num * 2u));
        }
        for (uint num2 = 0; num2 < 265u; num2++)
        {
            *(ushort*)(target + 538 + (int)(num2 * 2u)) = *(ushort*)(source + 538 + (int)(num2 * 2u));
        }
        for (uint num3 = 0; num3 < 265u; num3++)
        {
            *(ushort*)(target + 1068 + (int)(num3 * 2u)) = *(ushort*)(source + 1068 + (int)(num3 * 2u));
        }
        for (uint num4 = 0; num4 < 265u; num4++)
        {
            *(ushort*)(target + 1598 + (int)(num4 * 2u)) = *(ushort*)(source + 1598 + (int)(num4 * 2u));
        }
        *(long*)(target + 2128) = *(long*)(source + 2128);
        *(long*)(target + 2136) = *(long*)(source + 2136);
        *(int*)(target + 2144) = *(int*)(source + 2144);
        *(long*)(target + 2152) = *(long*)(source + 2152);
        *(long*)(target + 2160) = *(long*)(source + 2160);
        *(long*)(target + 2168) = *(long*)(source + 2168);
        return e;
    }

    internal static unsafe void ConstructFileObjectAt(std.NativeSlot* e, device_file_object* _Ptr, device_file_object* _Val)
    {
        ConstructFileObject(_Ptr, _Val);
    }

    internal static unsafe void DestroyFileObject(std.NativeSlot* e, device_file_object* _Ptr)
    {
        DisposeFileObject(_Ptr);
    }

    internal static unsafe device_file_object* UncheckedFileObject(device_file_object** _It, std._Unchanged_checked_iterator_base_type_tag A_1)
    {
        return (device_file_object*)*(int*)_It;
    }

    /// <summary>
    /// Copies front to back and returns the destination position just past the last copied element.
    /// </summary>
    internal static unsafe device_file_object* CopyFileObjects(device_file_object* _First, device_file_object* _Last, device_file_object* _Dest, std.forward_iterator_tag A_3, std._Nonscalar_ptr_iterator_tag A_4, std._Range_checked_iterator_tag A_5)
    {
        while (_First != _Last)
        {
            AssignFileObject(_Dest, _First);
            _Dest = (device_file_object*)((byte*)_Dest + 0x880);
            _First = (device_file_object*)((byte*)_First + 0x880);
        }
        return _Dest;
    }

    internal static unsafe device_file_object* MoveFileObjects(device_file_object* _First, device_file_object* _Last, device_file_object* _Dest, std.NativeSlot* _Al, std._Undefined_move_tag A_4, std._Range_checked_iterator_tag A_5)
    {
        return UninitializedMoveFileObjects(_First, _Last, _Dest, _Al);
    }

    /// <summary>
    /// Runs placement new for one 2176-byte element at e and, if that gives a non-null address,
    /// copy-constructs it from h.
    /// </summary>
    internal static unsafe void ConstructFileObject(device_file_object* e, device_file_object* h)
    {
        void* voidPtr = (void*) e;
        device_file_object* created = (device_file_object*) PlacementNew(2176u, voidPtr);
        if (created != null)
        {
            CopyConstructFileObject(created, h);
        }
    }

    /// <summary>
    /// Walks both ranges from their ends toward the front and returns the first written element.
    /// When elements shift toward higher addresses within one overlapping range, each source
    /// element is read before it is overwritten.
    /// </summary>
    internal static unsafe device_file_object* CopyFileObjectsBackward(device_file_object* _First, device_file_object* _Last, device_file_object* _Dest, std.forward_iterator_tag A_3, std._Nonscalar_ptr_iterator_tag A_4, std._Range_checked_iterator_tag A_5)
    {
        while (_First != _Last)
        {
            _Last = (device_file_object*)((byte*)_Last - 2176);
            _Dest = (device_file_object*)((byte*)_Dest - 2176);
            AssignFileObject(_Dest, _Last);
        }
        return _Dest;
    }

    /// <summary>
    /// Returns DT_MSC whatever the instance holds.
    /// </summary>
    internal static unsafe IDevice.device_transport MscTransportType(ITransportInstanceImpl* e)
    {
        return IDevice.device_transport.DT_MSC;
    }

    /// <summary>
    /// DeviceSupportProxy holds three handles: the device at offset 4, the progress delegate at
    /// offset 8 and the support-progress object at offset 12.
    /// </summary>
    internal static unsafe void SetSupportDevice(DeviceSupportProxy* e, DeviceInternal device)
    {
        SetDeviceInternalTarget((DeviceInternalHandle*)((byte*)e + 4), device);
    }

    internal static unsafe void SetSupportProgressDelegate(DeviceSupportProxy* e, HandleProgressDelegate delegateProgress)
    {
        SetProgressDelegateTarget((ProgressDelegateHandle*)((byte*)e + 8), delegateProgress);
    }

    /// <summary>
    /// Returns true without touching the progress object when no delegate is set. Otherwise it maps
    /// the native operation to a DeviceSupportTask: application and system writes both become
    /// Writing, and unlisted operations keep the default value. It records the task and progress on
    /// the object at offset 12 and returns whatever the delegate returns for that object.
    /// </summary>
    internal static unsafe bool SupportProgress(DeviceSupportProxy* e, ushort* deviceID, IGallaViaDeviceSupportNotify.Operation operation, float progress)
    {
        DeviceSupportTask task = default(DeviceSupportTask);
        if (ProgressDelegateFromHandle((ProgressDelegateHandle*)((byte*)e + 8)) == null)
        {
            return true;
        }
        switch (operation)
        {
            case IGallaViaDeviceSupportNotify.Operation.OPERATION_IDLE:
                task = DeviceSupportTask.Idle;
                break;
            case IGallaViaDeviceSupportNotify.Operation.OPERATION_LOAD:
                task = DeviceSupportTask.Loading;
                break;
            case IGallaViaDeviceSupportNotify.Operation.OPERATION_VERIFY:
                task = DeviceSupportTask.Verifying;
                break;
            case IGallaViaDeviceSupportNotify.Operation.OPERATION_ERASE:
                task = DeviceSupportTask.Erasing;
                break;
            case IGallaViaDeviceSupportNotify.Operation.OPERATION_WRITE_APPLICATIONS:
                task = DeviceSupportTask.Writing;
                break;
            case IGallaViaDeviceSupportNotify.Operation.OPERATION_WRITE_SYSTEM:
                task = DeviceSupportTask.Writing;
                break;
            case IGallaViaDeviceSupportNotify.Operation.OPERATION_RESTART:
                task = DeviceSupportTask.Restarting;
                break;
            case IGallaViaDeviceSupportNotify.Operation.OPERATION_COMPLETE:
                task = DeviceSupportTask.Complete;
                break;
        }
        GetSupportProgressFromPointer((DeviceSupportHandle*)((byte*)e + 12)).SetProgressInformation(task, progress);
        return GetProgressDelegateTarget((ProgressDelegateHandle*)((byte*)e + 8)).Invoke(GetSupportProgressFromHandle((DeviceSupportHandle*)((byte*)e + 12)));
    }

    internal static unsafe void SupportLog(DeviceSupportProxy* e, IGallaViaDeviceSupportNotify.LogPriority priority, sbyte* log)
    {
    }

    /// <summary>
    /// Performs the same locked increment as IncrementCriticalCounter, with the count at offset 4
    /// and the critical section at offset 8.
    /// </summary>
    internal static unsafe uint IncrementSyncCounter(SyncCounter* e)
    {
        uint count = 0u;
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)e + 8));
        *(int*)((byte*)e + 4) += 1;
        count = (uint)*(int*)((byte*)e + 4);
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)e + 8));
        return count;
    }

    internal static unsafe ProgressHandle* GetProgressHandle(ProgressSlot* e)
    {
        return (ProgressHandle*)*(int*)e;
    }

    /// <summary>
    /// Returns null when no delegate is stored, which SupportProgress checks before reporting.
    /// </summary>
    internal static unsafe HandleProgressDelegate ProgressDelegateFromHandle(ProgressDelegateHandle* e)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(int*) e);
        return (HandleProgressDelegate) RuntimeHelpers.GetObjectValue(handle.Target);
    }

    /// <summary>
    /// This handle lives at offset 12 of DeviceSupportProxy, where SupportProgress reads it.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe DeviceSupportHandle* AllocSupportProgressHandle(DeviceSupportHandle* e)
    {
        IntPtr handle = (IntPtr) GCHandle.Alloc(null);
        *(int*) e = (int) handle.ToPointer();
        return e;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeSupportProgressHandle(DeviceSupportHandle* e)
    {
        GCHandle handle2 = (GCHandle) new IntPtr(*(int*) e);
        handle2.Free();
        *(int*) e = 0;
    }

    /// <summary>
    /// Must follow AllocSupportProgressHandle. The target set here is the object SupportProgress
    /// updates and passes to the delegate.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe DeviceSupportHandle* SetSupportProgressTarget(DeviceSupportHandle* A_0, DeviceSupportProgress A_1)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(int*) A_0);
        handle.Target = A_1;
        return A_0;
    }
}
