/*
 * Bridges native structures and managed sync-database objects, and keeps the module's native load,
 * exit-list and unload bookkeeping. Native structs hold managed objects in GCHandle slots, one
 * pointer word each, which the Create, Set, Get and Free helpers allocate, retarget, read and
 * release. The SdbResult wrappers read four slots of a SyncDbApiImpl: the database service at +64,
 * the database information at +68, the open database access at +72 and the current record at +76.
 * OpenDatabase fills the access slot before record calls can work, an open or create call fills
 * the record slot before field calls can work, and CloseDatabase clears the information and access
 * slots.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using Microsoft.VisualC;
using System.Collections;
using System.Xml;
using CalneVio.DataSync;
using CalneVio.Services.Device.DatabaseAPI;
using LogService = CalneVio.Services.Logging.LogService;

internal partial class Module1
{
/// <summary>
/// The first OnAppDomainUnload call sets this to 1 through Interlocked.Exchange, and ResetExitGuard
/// puts it back to 0. FixedAddressValueType keeps a value-type static at one address for its whole
/// lifetime, so native code may hold a pointer to it.
/// </summary>
[FixedAddressValueType]
internal static int ExitGuard;
/// <summary>
/// ResetAppDomainState returns this to Uninitialized. It has fixed-address storage like the other
/// state fields here.
/// </summary>
[FixedAddressValueType]
internal static NativeBridge.Progress.State AppDomainState;
/// <summary>
/// ClearUnloadPending is the method here that writes this flag, always setting it to false.
/// </summary>
[FixedAddressValueType]
internal static bool UnloadPending;
/// <summary>
/// ResetDomainState returns this to Uninitialized.
/// </summary>
[FixedAddressValueType]
internal static NativeBridge.Progress.State DomainState;
/// <summary>
/// OnAppDomainUnload does nothing while this is 0, so the unload path stays closed until it is set.
/// ResetUnloadRegistration sets it back to 0.
/// </summary>
[FixedAddressValueType]
internal static int UnloadEventsRegistered;
/// <summary>
/// ResetProcessState returns this to Uninitialized.
/// </summary>
[FixedAddressValueType]
internal static NativeBridge.Progress.State ProcessState;
/// <summary>
/// ResetFinalState returns this to Uninitialized.
/// </summary>
[FixedAddressValueType]
internal static NativeBridge.Progress.State FinalState;
/// <summary>
/// Holds the capacity of the app-domain exit list in entries, not in bytes. _initatexit_app_domain
/// sets it to 32 for a 128-byte block.
/// </summary>
[FixedAddressValueType]
internal static uint __exit_list_size_app_domain;
/// <summary>
/// Stored in encoded form by _encode_pointer, so it must go through _decode_pointer before it can
/// be used as an address.
/// </summary>
[FixedAddressValueType]
internal static unsafe delegate*<void>* __onexitbegin_app_domain;
/// <summary>
/// Starts equal to the begin pointer, which marks the list as empty until entries are added.
/// </summary>
[FixedAddressValueType]
internal static unsafe delegate*<void>* __onexitend_app_domain;
/// <summary>
/// Holds the raw value of a GCHandle. GetManagedValue rebuilds the handle from it, while
/// SetManagedValue and EnsureLockObject set it to null before calling rx.
/// </summary>
[FixedAddressValueType]
internal static unsafe void* ManagedValueHandle;
/// <summary>
/// Counts how many callers hold the lock object. EnsureLockObject raises it, and ReleaseLockDepth
/// or DecrementLockDepth lower it; rz runs when it returns to zero.
/// </summary>
[FixedAddressValueType]
internal static int InitDepth;

/// <summary>
/// With MethodImplOptions.Unmanaged and no DllImport, the body is native code rather than IL.
/// PreserveSig keeps the signature exactly as declared.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void* _getFiberPtrId();
/// <summary>
/// SetLastError makes the runtime save the Win32 last-error value after each call, which
/// Marshal.GetLastWin32Error can read. With Cdecl, the caller removes the arguments from the stack.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void _amsg_exit(int code);
[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
public static extern void __security_init_cookie();
/// <summary>
/// StdCall matches the Win32 API convention, in which the callee removes its own arguments.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void Sleep(uint milliseconds);
/// <summary>
/// InitializeNativeModule calls this with the current stage text from the slot and the caught
/// exception as the inner exception.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void ThrowModuleLoadException(string message, System.Exception innerException);
/// <summary>
/// This overload takes only a message and carries no inner exception.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void ThrowModuleLoadException(string message);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void InvokeNativeRoutine();
/// <summary>
/// HandleUnloadException calls this when undoing a failed load itself throws. It passes the load
/// failure first and the undo failure second.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException);
/// <summary>
/// RegisterUnloadHandlers passes OnAppDomainUnload here, so that handler can run when the domain
/// unloads.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void RegisterModuleUninitializer(System.EventHandler handler);
/// <summary>
/// ShutdownNativeRuntime calls this only when gy is set.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void _cexit();
/// <summary>
/// Both terminate and abort take no arguments. _AtModuleExit_m calls abort when an exit
/// registration fails.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void terminate();
/// <summary>
/// ThisCall passes the first argument the way a C++ member function receives its object pointer, so
/// the pointer must address a live native object.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe NativeInterop.locale.facet* FacetDecref(NativeInterop.locale.facet* facet);
/// <summary>
/// The target and source are raw native addresses, and the caller owns the memory of both. The same
/// ThisCall rule as the other member-style imports applies.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe NativeInterop.ab* StringConstruct(NativeInterop.ab* target, NativeInterop.ab* source);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void StringDestruct(NativeInterop.ab* target);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe sbyte* StringCStr(NativeInterop.ab* target);
/// <summary>
/// The name is escaped with @ because new is a C# keyword. Memory from it must be released with
/// delete, as RegisterFacet and ReleaseFacetNode do for facet nodes.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void* @new(uint size);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void delete(void* pointer);
/// <summary>
/// This pairs with ArrayNew, each allocator needing its matching release.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void ArrayDelete(void* pointer);
/// <summary>
/// _Fac_tidy_m acquires and releases with the same kind value. A release must name the same kind
/// that was acquired.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void LockitAcquire(int kind);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void LockitRelease(int kind);
/// <summary>
/// This takes a target and a source like a copy constructor, with both given as raw addresses.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe NativeInterop.exception* ExceptionCopyConstruct(NativeInterop.exception* target, NativeInterop.exception* source);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void ExceptionDestruct(NativeInterop.exception* target);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void abort();
/// <summary>
/// _initatexit_m and _initatexit_app_domain pass the freshly allocated exit-list block through this
/// before storing it.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void* _encode_pointer(void* pointer);
/// <summary>
/// This reverses _encode_pointer. An encoded exit-list pointer has to pass through it before it is
/// dereferenced.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void* _decode_pointer(void* pointer);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void* _encoded_null();
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe sbyte* ExceptionWhat(NativeInterop.exception* target);
/// <summary>
/// srand seeds the sequence that later rand calls return, in the usual C way.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern int rand();
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern void srand(uint seed);
/// <summary>
/// This pairs with ArrayDelete.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void* ArrayNew(uint size);
/// <summary>
/// These four imports take raw exception pointers and storage addresses. The managed side only
/// forwards them, and their layout belongs to the native side.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void __CxxUnregisterExceptionObject(void* exceptionObject, int state);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern int __CxxQueryExceptionSize();
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe int __CxxDetectRethrow(void* exceptionPointers);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe int __CxxExceptionFilter(void* exceptionPointers, void* type, int flags, void* copy);
/// <summary>
/// GetCurrentTime64 wraps this import and ConvertToLocalTime wraps _localtime64.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe long _time64(long* time);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe tm* _localtime64(long* time);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void* memset(void* destination, int value, uint count);
/// <summary>
/// This copies at most destinationSize bytes and returns a non-zero error code instead of
/// overrunning the destination.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe int memcpy_s(void* destination, uint destinationSize, void* source, uint count);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe NativeInterop.co* WStringConstruct(NativeInterop.co* target);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void WStringDestruct(NativeInterop.co* target);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe NativeInterop.co* WStringAssign(NativeInterop.co* target, ushort* text, uint count);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe NativeInterop.co* WStringReplace(NativeInterop.co* target, uint offset, uint count, ushort* text);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe ushort* WStringAt(NativeInterop.co* target, uint index);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe ushort* WStringCStr(NativeInterop.co* target);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe uint WStringLength(NativeInterop.co* target);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe uint WStringFind(NativeInterop.co* target, ushort* text, uint offset);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe NativeInterop.cy* ValueCopyConstruct(NativeInterop.cy* target, NativeInterop.cy* source);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern int _purecall();
/// <summary>
/// MarshalAs U1 on the return treats the result as a one-byte C++ bool instead of the four-byte
/// Win32 BOOL that is the default for bool.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
public static extern unsafe bool GetWideEncFieldInfo(byte* wbEncodedFieldBuffer, uint wbEncodedFieldBufferSize, uint* nFieldSize, byte* nEncodeFlags, uint* nEncodedSize, bool* bUCS4FormatCompressed);
[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
public static extern unsafe bool TruncateWideEncFieldData(byte* wbEncodedFieldBuffer, uint wbEncodedFieldBufferSize, uint* nFieldSize);
/// <summary>
/// The caller supplies the output buffer pB and the flag outputs. This native routine fills them,
/// and success comes back as a one-byte bool.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
public static extern unsafe bool WideChar2WideEncFieldData(ushort* wcsString, int nStringLength, CBufferDynamic* pB, byte* pbWideEncodedStr, bool* pbCompressed, byte nEncodingFlags);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe int wcsncpy_s(ushort* destination, uint destinationSize, ushort* source, uint count);
/// <summary>
/// The result goes into a native wide-string object at target rather than a managed string.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
public static extern unsafe bool MBCS2WideChar(sbyte* source, int sourceLength, NativeInterop.co* target, uint options);
[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
public static extern unsafe bool WideEncFieldData2WideChar(byte* fieldData, uint fieldSize, NativeInterop.co* target, byte* encodingFlags);
/// <summary>
/// AppendToDynamicBuffer grows its data block with this and stores the returned pointer back at
/// +20.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void* realloc(void* pointer, uint size);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void* malloc(uint size);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void* memcpy(void* destination, void* source, uint count);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe void free(void* pointer);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe uint strnlen(sbyte* text, uint maxCount);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe NativeInterop.co* WStringAssignText(NativeInterop.co* target, ushort* text);
/// <summary>
/// This is a Win32 export and so uses StdCall, unlike the C runtime imports around it.
/// </summary>
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe int WideCharToMultiByte(uint codePage, uint flags, ushort* wideText, int wideLength, sbyte* multiByteText, int multiByteLength, sbyte* defaultChar, int* usedDefaultChar);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe NativeInterop.ab* StringConstruct(NativeInterop.ab* target);
[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
public static extern unsafe NativeInterop.ab* StringAssign(NativeInterop.ab* target, sbyte* text, uint count);
/// <summary>
/// This writes into a native narrow-string object at target, and its bool result is one byte as for
/// the other native helpers.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
public static extern unsafe bool HexEncode(NativeInterop.ab* target, byte* data, uint size);

/// <summary>
/// The reason checks only read __native_dllmain_reason and __native_vcclrit_reason and change
/// nothing, so they can be called in any order.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsDllMainReasonSet()
{
  // uint.MaxValue means no reason has been recorded yet. 1 is process attach and 0 is process
  // detach, as tested below.
  return __native_dllmain_reason != uint.MaxValue;
}
/// <summary>
/// This is true only for the exact value 1, so the unset marker uint.MaxValue counts as neither
/// attach nor detach.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsDllProcessAttach()
{
  return __native_dllmain_reason == 1u;
}
/// <summary>
/// Here 0 is a recorded reason and not the unset marker, which is uint.MaxValue.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsDllProcessDetach()
{
  return __native_dllmain_reason == 0u;
}
/// <summary>
/// This uses the same uint.MaxValue unset marker as the DllMain reason, applied to
/// __native_vcclrit_reason.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsVcclritReasonSet()
{
  return __native_vcclrit_reason != uint.MaxValue;
}
/// <summary>
/// For example, reason 1 with the vcclrit reason unset gives false. Reason 2 with it unset gives
/// true, because 2 is neither attach nor detach.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsNativeStateIndeterminate()
{
  // The state is indeterminate when no DllMain reason is set, when a vcclrit reason is set, or
  // when the reason is anything other than attach or detach.
  return __native_dllmain_reason == uint.MaxValue || __native_vcclrit_reason != uint.MaxValue || (__native_dllmain_reason != 1u && __native_dllmain_reason != 0u);
}
internal static unsafe int ReleaseCookieHold(void* cookie)
{
  // Always returns 0. The cookie is never read.
  GC.KeepAlive(int.MaxValue);
  return 0;
}
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsNativeStartupComplete()
{
  // Startup counts as complete when one of two flag pairs holds, the second needing the native
  // startup state still uninitialized.
  return (ps() && !gn) || (pt() && !gp && __native_startup_state == __enative_startup_state.__uninitialized);
}
/// <summary>
/// This returns the go flag as it stands. No lock is taken, so the value can change right after the
/// read.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsProcessInitialized()
{
  return go;
}
/// <summary>
/// Each Reset method writes one fixed-address field without a lock or interlocked call. Callers
/// must keep them in order with any readers themselves.
/// </summary>
internal static void ResetUnloadRegistration()
{
  UnloadEventsRegistered = 0;
}
internal static void ResetExitGuard()
{
  ExitGuard = 0;
}
internal static void ClearUnloadPending()
{
  UnloadPending = false;
}
/// <summary>
/// Like the other Reset methods, this sets a single state field to Uninitialized and touches
/// nothing else.
/// </summary>
internal static void ResetProcessState()
{
  ProcessState = NativeBridge.Progress.State.Uninitialized;
}
internal static void ResetDomainState()
{
  DomainState = NativeBridge.Progress.State.Uninitialized;
}
internal static void ResetFinalState()
{
  FinalState = NativeBridge.Progress.State.Uninitialized;
}
internal static void ResetAppDomainState()
{
  AppDomainState = NativeBridge.Progress.State.Uninitialized;
}
/// <summary>
/// The slot must already hold a handle from AllocGcHandleSlot, since SetSlotText only retargets an
/// existing handle. The failure text is stored before pw runs.
/// </summary>
internal static unsafe void ReportAppDomainInitFailure(NativeBridge.LanguageSupport* s)
{
  SetSlotText((NativeSlot*)s, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
  pw();
}
/// <summary>
/// The stage text is stored before the registration call, so if RegisterModuleUninitializer throws,
/// GetSlotText reports the unload-registration stage.
/// </summary>
[DebuggerStepThrough]
internal static unsafe void RegisterUnloadHandlers(NativeBridge.LanguageSupport* s)
{
  SetSlotText((NativeSlot*)s, "The C++ module failed to load during registration for the unload events.\n");
  RegisterModuleUninitializer(new System.EventHandler(OnAppDomainUnload));
}
/// <summary>
/// HandleUnloadException uses this wrapper. OnAppDomainUnload calls _app_exit_callback directly, so
/// both paths run the same callback.
/// </summary>
internal static void RunAppExitCallback()
{
  _app_exit_callback();
}
internal static unsafe int ShutdownNativeRuntime(void* cookie)
{
  // The exit callback runs first. The C runtime is shut down with _cexit only when gy is set, and
  // the startup state goes back to uninitialized so a later start can run again.
  _exit_callback();
  // gn is cleared whether or not gy is set.
  gn = false;
  if (gy) {
    _cexit();
    __native_startup_state = __enative_startup_state.__uninitialized;
    gy = false;
  }
  // gp is cleared whether or not gy is set. The cookie argument is never read, and the result is
  // always 0.
  gp = false;
  return 0;
}
/// <summary>
/// PrePrepareMethod and the reliability contract let the runtime prepare this handler ahead of
/// time, so it can run during unload without on-demand compilation.
/// </summary>
[PrePrepareMethod]
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
internal static void OnAppDomainUnload(object source, System.EventArgs arguments)
{
  // UnloadEventsRegistered must be non-zero, so nothing runs before registration. The Exchange on
  // ExitGuard lets only the first unload event through, even if several fire.
  if (UnloadEventsRegistered != 0 && Interlocked.Exchange(ref ExitGuard, 1) == 0) {
    // The decrement result is captured before the exit callback runs, so only the caller that
    // takes the count to zero goes on to call qn.
    bool r = Interlocked.Decrement(ref gq) == 0;
    // The exit callback runs even when other holders keep gq above zero; only qn waits for zero.
    // For example, gq at 2 drops to 1, so the callback runs and qn is skipped.
    _app_exit_callback();
    if (r) {
      qn();
    }
  }
}
/// <summary>
/// This is only called from InitializeNativeModule after its increment succeeded, so the decrement
/// here balances exactly one increment.
/// </summary>
[DebuggerStepThrough]
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
internal static unsafe void HandleUnloadException(NativeBridge.LanguageSupport* s, System.Exception innerException)
{
  // If rolling back the count itself throws, both exceptions are reported together as a nested
  // load failure.
  try {
    // If this takes gq from 1 to 0, qn runs after the exit callback, the same order as in
    // OnAppDomainUnload.
    bool r = Interlocked.Decrement(ref gq) == 0;
    RunAppExitCallback();
    if (r) {
      qn();
    }
  }
  catch (System.Exception ex) {
    ThrowNestedModuleLoadException(innerException, ex);
  }
}
/// <summary>
/// Call this with a slot already set up by CreateNativeSlot, because SetSlotText and GetSlotText
/// read its handle.
/// </summary>
[DebuggerStepThrough]
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
internal static unsafe void InitializeNativeModule(NativeBridge.LanguageSupport* s)
{
  bool internalExit = false;
  // The increment sits in an empty try's finally so that a thread abort cannot land between the
  // counter change and setting internalExit. The catch then knows exactly whether the count must
  // be undone.
  RuntimeHelpers.PrepareConstrainedRegions();
  try {
    // The slot holds the message for the current stage. Each stage overwrites it, so a failure
    // reports the last stage that was reached.
    SetSlotText((NativeSlot*)s, "The C++ module failed to load.\n");
    RuntimeHelpers.PrepareConstrainedRegions();
    try {
    } finally {
      Interlocked.Increment(ref gq);
      internalExit = true;
    }
    // qk runs only after the count is raised, so any exception from it finds internalExit true and
    // the count is rolled back.
    qk(s);
  }
  catch (System.Exception ex) {
    // The count is rolled back only if it was raised. The load failure is then rethrown with the
    // stage message and the original exception as inner.
    if (internalExit) {
      HandleUnloadException(s, ex);
    }
    // This runs for every caught exception, whether or not the count was raised, so a load failure
    // always ends in a thrown module-load exception.
    ThrowModuleLoadException(GetSlotText((NativeSlot*)s), ex);
  }
}
/// <summary>
/// Pair each call with FreeNativeSlot once the slot's text is no longer needed.
/// </summary>
internal static unsafe NativeBridge.LanguageSupport* CreateNativeSlot(NativeBridge.LanguageSupport* s)
{
  AllocGcHandleSlot((NativeSlot*)s);
  return s;
}
/// <summary>
/// This releases the handle made by CreateNativeSlot. After it, the slot must not be passed to
/// SetSlotText or GetSlotText.
/// </summary>
internal static unsafe void FreeNativeSlot(NativeBridge.LanguageSupport* s)
{
  ReleaseGcHandleSlot((NativeSlot*)s);
}
/// <summary>
/// GCHandle.Alloc with no type gives a Normal handle, so whatever SetSlotText stores later stays
/// alive until the handle is freed. The first pointer-sized word of the slot holds the handle
/// value.
/// </summary>
[DebuggerStepThrough]
internal static unsafe NativeSlot* AllocGcHandleSlot(NativeSlot* s)
{
  // The slot starts as an empty handle. SetSlotText fills it later, and ReleaseGcHandleSlot must
  // run exactly once before the memory goes away.
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
/// <summary>
/// After this the word is null, and the slot must be allocated again before its text is set or
/// read.
/// </summary>
[DebuggerStepThrough]
internal static unsafe void ReleaseGcHandleSlot(NativeSlot* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
/// <summary>
/// Only the target changes and no handle is allocated, so repeated stage messages do not add
/// handles.
/// </summary>
[DebuggerStepThrough]
internal static unsafe NativeSlot* SetSlotText(NativeSlot* s, string value)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Target = value;
  return s;
}
/// <summary>
/// This returns null when nothing has been stored since the slot was allocated, because the handle
/// starts with a null target.
/// </summary>
internal static unsafe string GetSlotText(NativeSlot* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (string)gcHandle.Target;
}
/// <summary>
/// param_1 is never read and param_0 comes back unchanged, so this assignment copies nothing.
/// </summary>
[SpecialName]
internal static unsafe NativeInterop._Container_base_aux* AssignContainerBase(NativeInterop._Container_base_aux* param_0, NativeInterop._Container_base_aux* param_1)
{
  return param_0;
}
/// <summary>
/// The returned pointer points inside the exception object, so it is valid only while that object
/// lives.
/// </summary>
internal static unsafe sbyte* LogicErrorWhat(NativeInterop.logic_error* __this)
{
  // The message string sits 12 bytes into the exception object, after the base exception data.
  sbyte* r = StringCStr((NativeInterop.ab*)((byte*)__this + 12));
  return r;
}
/// <summary>
/// This uses the same 12-byte offset as LogicErrorWhat, so both exception layouts must keep the
/// message string at that position.
/// </summary>
internal static unsafe sbyte* RuntimeErrorWhat(NativeInterop.runtime_error* __this)
{
  sbyte* r = StringCStr((NativeInterop.ab*)((byte*)__this + 12));
  return r;
}
internal static unsafe void _AtModuleExit_m(delegate*<void> pf)
{
  // A failed exit registration is treated as fatal and the process aborts, so no cleanup is
  // silently skipped.
  if (_atexit_m_appdomain(pf) != 0) {
    abort();
  }
}
/// <summary>
/// Offset 4 assumes 4-byte pointers. This is the same two-word layout that RegisterFacet writes and
/// _Fac_tidy_m walks.
/// </summary>
internal static unsafe NativeInterop._Fac_node* InitFacetNode(NativeInterop._Fac_node* s, NativeInterop._Fac_node* _Nextarg, NativeInterop.locale.facet* _Facptrarg)
{
  *(NativeInterop._Fac_node**)s = _Nextarg;
  *(NativeInterop.locale.facet**)((byte*)s + 4) = _Facptrarg;
  return s;
}
/// <summary>
/// The whole list is emptied under one lock hold, so a concurrent RegisterFacet that takes the same
/// lock cannot add nodes halfway through.
/// </summary>
internal static unsafe void _Fac_tidy_m()
{
  NativeInterop._Fac_node* p;
  int _Pfn;
  bool locked = false;
  _Pfn = 0;
  // The lock is taken inside a finally so an abort cannot leave it held without locked being true.
  // The outer finally releases it only if it was taken.
  RuntimeHelpers.PrepareConstrainedRegions();
  try {
    RuntimeHelpers.PrepareConstrainedRegions();
    try {
    } finally {
      LockitAcquire(_Pfn);
      locked = true;
    }
    // Pops the list one node at a time. The head is advanced before the node is released, so the
    // list never points at freed memory.
    while (iy != null) {
      p = iy;
      iy = *(NativeInterop._Fac_node**)iy;
      // Passing 1 makes ReleaseFacetNode delete the node memory after rq runs on it.
      ReleaseFacetNode(p, 1u);
    }
  }
  finally {
    if (locked) {
      LockitRelease(_Pfn);
    }
  }
}
/// <summary>
/// For _Delete, only bit 1 matters; for example, 3 deletes the node and 2 does not.
/// </summary>
internal static unsafe void* ReleaseFacetNode(NativeInterop._Fac_node* __this, uint _Delete)
{
  rq(__this);
  // Bit 1 of _Delete decides whether the node memory is freed. Without it, only rq runs on the
  // node.
  if ((_Delete & 1u) != 0u) {
    delete((void*)__this);
  }
  // The returned pointer equals __this even when its memory was just deleted, so it may be
  // compared but not read.
  return (void*)__this;
}
/// <summary>
/// RegisterFacet takes no lock while it reads and replaces the list head iy.
/// </summary>
internal static unsafe void RegisterFacet(NativeInterop.locale.facet* s)
{
  // The cleanup routine is queued only when the list is empty, so it is registered once per fill
  // of the list.
  if (iy == null) {
    _AtModuleExit_m(&_Fac_tidy_m);
  }
  // The node is 8 bytes: the next pointer at offset 0 and the facet pointer at offset 4. The new
  // node is pushed at the head.
  NativeInterop._Fac_node* p = (NativeInterop._Fac_node*)@new(8u);
  NativeInterop._Fac_node* node = null;
  bool constructed = false;
  try {
    // When @new returns null, nothing is written and node stays null.
    if (p != null) {
      *(NativeInterop._Fac_node**)p = iy;
      *(NativeInterop.locale.facet**)((byte*)p + 4) = s;
      node = p;
    }
    constructed = true;
  }
  finally {
    // If filling the node throws, the raw allocation is freed so it does not leak.
    if (!constructed) {
      delete((void*)p);
    }
  }
  // The head changes only after both words of the new node are written.
  iy = node;
}
/// <summary>
/// As with AssignContainerBase, param_1 is ignored and param_0 is returned unchanged.
/// </summary>
[SpecialName]
internal static unsafe NativeInterop.NativeClassHandle* AssignLocaleRef(NativeInterop.NativeClassHandle* param_0, NativeInterop.NativeClassHandle* param_1)
{
  return param_0;
}
/// <summary>
/// The returned GCHandle is boxed as a ValueType. Callers must unbox it and read Target to reach
/// the stored object.
/// </summary>
[DebuggerStepThrough]
internal static unsafe ValueType GetManagedValue()
{
  if (ManagedValueHandle != null) {
    IntPtr value = new IntPtr(ManagedValueHandle);
    // Returns the boxed GCHandle itself, not its target, or null when no handle is stored.
    return GCHandle.FromIntPtr(value);
  }
  return null;
}
[DebuggerStepThrough]
internal static unsafe void SetManagedValue(object value)
{
  // The stored handle is cleared before rx runs with the new value.
  ManagedValueHandle = null;
  rx(value);
}
/// <summary>
/// Every lock helper decides whether the lock object exists from ry returning non-null; no field
/// here records it.
/// </summary>
[DebuggerStepThrough]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool HasLockObject()
{
  return ry() != null;
}
[DebuggerStepThrough]
internal static unsafe void EnsureLockObject()
{
  // The lock object is created only once. Later calls just raise InitDepth, so each call must be
  // matched by one ReleaseLockDepth or DecrementLockDepth.
  if (!HasLockObject()) {
    object syncRoot = new object();
    ManagedValueHandle = null;
    rx(syncRoot);
    InitDepth = 0;
  }
  // For example, the first call creates the object, resets InitDepth to 0 and raises it to 1. A
  // second call raises it to 2, and two releases bring it back to 0, so rz runs once.
  InitDepth = InitDepth + 1;
}
[DebuggerStepThrough]
internal static void ReleaseLockDepth()
{
  InitDepth = InitDepth - 1;
  // rz runs only when the last matching holder lets go, that is when the depth returns to zero.
  if (InitDepth == 0) {
    rz();
  }
}
/// <summary>
/// Unlike TryEnterLock, this does not check for the object first. Monitor.Enter throws
/// ArgumentNullException on null, so call this only after EnsureLockObject.
/// </summary>
[DebuggerStepThrough]
internal static void EnterLock()
{
  Monitor.Enter(ry());
}
/// <summary>
/// Monitor.Exit throws SynchronizationLockException when the calling thread does not hold the
/// monitor, so this must run on the thread that entered.
/// </summary>
[DebuggerStepThrough]
internal static void ExitLock()
{
  Monitor.Exit(ry());
}
[DebuggerStepThrough]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool TryEnterLock()
{
  bool r = false;
  // When no lock object exists this neither enters nor throws and returns false. The caller must
  // call TryExitLock only after a true result.
  if (HasLockObject()) {
    Monitor.Enter(ry());
    r = true;
  }
  return r;
}
/// <summary>
/// A true result only means the lock object exists. It does not say whether this thread held the
/// monitor, and Monitor.Exit throws if it did not.
/// </summary>
[DebuggerStepThrough]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool TryExitLock()
{
  bool r = false;
  if (HasLockObject()) {
    Monitor.Exit(ry());
    r = true;
  }
  return r;
}
/// <summary>
/// EnsureLockObject raises InitDepth before the check, so each call counts as one holder, whatever
/// the check returns.
/// </summary>
[DebuggerStepThrough]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool InitAndCheckLockObject()
{
  EnsureLockObject();
  return HasLockObject();
}
/// <summary>
/// The body is the same as ReleaseLockDepth, so either one balances one EnsureLockObject call.
/// </summary>
[DebuggerStepThrough]
internal static void DecrementLockDepth()
{
  InitDepth = InitDepth - 1;
  if (InitDepth == 0) {
    rz();
  }
}
/// <summary>
/// This depends on InitAndCheckLockObject, so each call also raises InitDepth by one.
/// </summary>
[DebuggerStepThrough]
internal static unsafe int _initatexit_m()
{
  bool isGuarded = true;
  int hNotCreated = 0;
  if (InitAndCheckLockObject() == isGuarded) {
    // The 128 bytes hold 32 entries of 4-byte function pointers, which is why the size is set to
    // 32. The list is stored encoded and begin equals end, meaning it starts empty.
    IntPtr allocated = Marshal.AllocHGlobal(128);
    // Unlike the app-domain version, this returns 0 when the lock object could not be set up.
    kl = (delegate*<void>*)_encode_pointer(allocated.ToPointer());
    // km starts equal to kl, which marks the module exit list as empty, the same way as the
    // app-domain list.
    km = kl;
    kk = 32u;
    hNotCreated = 1;
  }
  return hNotCreated;
}
/// <summary>
/// Like _initatexit_m, this raises InitDepth through InitAndCheckLockObject before it allocates.
/// </summary>
[DebuggerStepThrough]
internal static unsafe int _initatexit_app_domain()
{
  bool isGuarded = true;
  if (InitAndCheckLockObject() == isGuarded) {
    // Memory from AllocHGlobal is not moved or collected by the garbage collector, so the encoded
    // pointer stays valid until Marshal.FreeHGlobal releases it.
    IntPtr allocated = Marshal.AllocHGlobal(128);
    __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(allocated.ToPointer());
    __onexitend_app_domain = __onexitbegin_app_domain;
    __exit_list_size_app_domain = 32u;
  }
  // This returns 1 even when the list was not allocated.
  return 1;
}
/// <summary>
/// Metadata tokens passed to ResolveMethodPointer are looked up in the module that declares
/// NativeBridge.ThisModule, and in no other.
/// </summary>
[DebuggerStepThrough]
internal static ModuleHandle GetThisModuleHandle()
{
  return typeof(NativeBridge.ThisModule).Module.ModuleHandle;
}
/// <summary>
/// The returned pointer takes no arguments and returns void*, so the resolved method must have that
/// shape.
/// </summary>
[DebuggerStepThrough]
internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
{
  IntPtr functionPointer;
  RuntimeMethodHandle handle;
  ModuleHandle moduleHandle = GetThisModuleHandle();
  // The token value is reused as a metadata token of this module and resolved to a callable native
  // address.
  handle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
  // ResolveMethodHandle throws when the token does not name a method in this module, so a bad
  // token fails here and never returns a pointer.
  functionPointer = handle.GetFunctionPointer();
  return (delegate*<void*>)functionPointer.ToPointer();
}
[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsFieldFlagSet(byte nFieldID)
{
  // The top bit (128) of a field ID is a flag and the low seven bits are the ID. For example, 0x85
  // has the flag set and strips to 5.
  return (nFieldID & 128) != 0;
}
internal static byte StripFieldFlag(byte nFieldID)
{
  // Clears only bit 7, so the result is always in the range 0 to 127.
  return (byte)(nFieldID & 127);
}
/// <summary>
/// SetFieldFlag and StripFieldFlag undo each other for IDs 0 to 127. For example, 5 becomes 133,
/// and 133 strips back to 5.
/// </summary>
internal static byte SetFieldFlag(byte nFieldID)
{
  // Setting the flag on an ID that already has it leaves the ID unchanged.
  return (byte)(nFieldID | 128);
}
/// <summary>
/// The caller's pointer is passed on unchanged. The returned tm belongs to the C runtime, and the
/// caller does not free it.
/// </summary>
internal static unsafe tm* ConvertToLocalTime(long* _Time)
{
  return _localtime64(_Time);
}
/// <summary>
/// As with the C time function, _time64 also writes the time through _Time when it is not null, and
/// returns the same value.
/// </summary>
internal static unsafe long GetCurrentTime64(long* _Time)
{
  return _time64(_Time);
}
internal static unsafe uint SafeStringLength(sbyte* _Str, uint _MaxCount)
{
  // A null string gives 0 instead of calling strnlen. Otherwise the result never exceeds
  // _MaxCount.
  return _Str != null ? strnlen(_Str, _MaxCount) : 0u;
}
internal static unsafe ushort SwapUInt16Bytes(CDataBuffer* __this, ushort value)
{
  // This swaps the two bytes, for example 0x1234 becomes 0x3412. The __this argument is never
  // read, so the result depends only on value.
  return (ushort)((uint)(value >> 8) | (uint)value << 8);
}
/// <summary>
/// As in SwapUInt16Bytes, __this is never read, and swapping a value twice gives back the original.
/// </summary>
internal static unsafe uint SwapUInt32Bytes(CDataBuffer* __this, uint value)
{
  // This reverses all four bytes. For example, 0x11223344 becomes 0x44332211. The masks 65280
  // (0xFF00) and 16711680 (0xFF0000) keep the two middle bytes from spilling into the wrong
  // position.
  return value >> 24 | (value >> 8) & 65280u | (value << 8) & 16711680u | value << 24;
}
/// <summary>
/// AppendToDynamicBuffer keeps the int at +8 equal to the used count at +12, so this reports the
/// bytes appended so far.
/// </summary>
internal static unsafe int GetBytesWritten(CDataBuffer* __this)
{
  return *(int*)((byte*)__this + 8);
}
/// <summary>
/// AppendToDynamicBuffer can replace this pointer through realloc, so a pointer read before an
/// append may no longer address the data afterwards.
/// </summary>
internal static unsafe byte* GetBufferData(CDataBuffer* __this)
{
  return *(byte**)((byte*)__this + 20);
}
/// <summary>
/// The buffer is read as fixed offsets: a 32-bit capacity at +4, the written count at +8, the used
/// count at +12 and the data pointer at +20. The size test compares unsigned values.
/// </summary>
internal static unsafe void AppendToDynamicBuffer(CBufferDynamic* __this, byte* buffer, uint dwBufferSize)
{
  // The value at +12 is the number of bytes used and the value at +4 is the capacity. Growth
  // happens only when used + new bytes exceeds the capacity, and then adds the new size plus 1024
  // spare bytes. For example, capacity 100, used 90 and 20 bytes to append gives 110 > 100, so the
  // buffer is reallocated to 100 + 1024 + 20 = 1144.
  if ((uint)(*(int*)((byte*)__this + 12) + (int)dwBufferSize) > (uint)*(int*)((byte*)__this + 4)) {
    *(byte**)((byte*)__this + 20) = (byte*)realloc(*(byte**)((byte*)__this + 20), (uint)(*(int*)((byte*)__this + 4) + 1024) + dwBufferSize);
    *(int*)((byte*)__this + 4) = *(int*)((byte*)__this + 4) + 1024 + (int)dwBufferSize;
  }
  // The copy lands right after the used bytes. The count at +8 then mirrors the new used count,
  // which is what GetBytesWritten reports.
  memcpy(*(byte**)((byte*)__this + 20) + *(int*)((byte*)__this + 12), buffer, dwBufferSize);
  *(int*)((byte*)__this + 12) = *(int*)((byte*)__this + 12) + (int)dwBufferSize;
  *(int*)((byte*)__this + 8) = *(int*)((byte*)__this + 12);
}
/// <summary>
/// The source is the native wide string at offset 4 of the SyncDbApiImpl, and the destination must
/// have room for 128 characters.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult GetDeviceId(SyncDbApiImpl* __this, NativeInterop2.WideCharBuffer* wcsDeviceId)
{
  ISyncDbApi.SdbResult r;
  // Copies into a 128-character buffer owned by the caller. Any non-zero result from the copy,
  // such as one from a source that does not fit, is reported as Error.
  if (wcsncpy_s((ushort*)wcsDeviceId, 128u, WStringCStr((NativeInterop.co*)((byte*)__this + 4)), uint.MaxValue) == 0) {
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// The value is read from whatever service is in the +64 slot at call time.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult GetProtocolVersion(SyncDbApiImpl* __this, short* rsVersion)
{
  ISyncDbApi.SdbResult r;
  // Version queries need a database service to be present. Otherwise the output is left unchanged
  // and Error is returned.
  if (GetDatabaseService((msclr.DatabaseServiceHandle*)((byte*)__this + 64)) != null) {
    *rsVersion = GetDatabaseServiceObject((msclr.DatabaseServiceHandle*)((byte*)__this + 64)).ProtocolVersionMajor;
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
internal static unsafe ISyncDbApi.SdbResult GetProtocolVersionMajor(SyncDbApiImpl* __this, short* rsVersion)
{
  ISyncDbApi.SdbResult r;
  if (GetDatabaseService((msclr.DatabaseServiceHandle*)((byte*)__this + 64)) != null) {
    *rsVersion = GetDatabaseServiceObject((msclr.DatabaseServiceHandle*)((byte*)__this + 64)).ProtocolVersionMajor;
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// This returns the 16-bit value stored at offset 60 of the struct instead of asking the service,
/// though an empty service slot still makes it fail.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult GetProtocolVersionRaw(SyncDbApiImpl* __this, ushort* rsVersion)
{
  ISyncDbApi.SdbResult r;
  if (GetDatabaseService((msclr.DatabaseServiceHandle*)((byte*)__this + 64)) != null) {
    *rsVersion = *(ushort*)((byte*)__this + 60);
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// This follows the same copy rule as GetDeviceId, with the wide string at offset 32 as the source.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult GetGallaViaVersion(SyncDbApiImpl* __this, NativeInterop2.WideCharBuffer* wcsGallaViaVersion)
{
  ISyncDbApi.SdbResult r;
  if (wcsncpy_s((ushort*)wcsGallaViaVersion, 128u, WStringCStr((NativeInterop.co*)((byte*)__this + 32)), uint.MaxValue) == 0) {
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
internal static unsafe ISyncDbApi.SdbResult OpenDatabase(SyncDbApiImpl* __this, IDatabaseInformation dbInfo, [MarshalAs(UnmanagedType.U1)] bool bSummaryMode)
{
  // The info is stored before any check so that the failure log below can report its name, service
  // and MCID.
  SetDatabaseInfo((msclr.DatabaseInfoHandle*)((byte*)__this + 68), dbInfo);
  if (GetDatabaseService((msclr.DatabaseServiceHandle*)((byte*)__this + 64)) != null && GetDatabaseInfo((msclr.DatabaseInfoHandle*)((byte*)__this + 68)) != null) {
    // Each open replaces the access object. Success needs Initialize and ReadRecords both to
    // return true, and ReadRecords is skipped if Initialize fails.
    SetDbAccess((msclr.DbAccessHandle*)((byte*)__this + 72), new DeviceDbAccess());
    // On failure the new access object and the info both stay in their slots, so CloseDatabase
    // still uninitializes the object and clears the info.
    if (GetDbAccess((msclr.DbAccessHandle*)((byte*)__this + 72)) != null && GetDbAccessObject((msclr.DbAccessHandle*)((byte*)__this + 72)).Initialize(GetDatabaseService((msclr.DatabaseServiceHandle*)((byte*)__this + 64)), GetDatabaseInfo((msclr.DatabaseInfoHandle*)((byte*)__this + 68))) && GetDbAccessObject((msclr.DbAccessHandle*)((byte*)__this + 72)).ReadRecords(bSummaryMode)) {
      return ISyncDbApi.SdbResult.Success;
    }
  }
  string name;
  string str2;
  string str1;
  // Logs the text "null" for each name when no info was supplied, so the message is always
  // complete.
  name = GetDatabaseInfo((msclr.DatabaseInfoHandle*)((byte*)__this + 68)) != null ? GetDatabaseInfoCurrent((msclr.DatabaseInfoHandle*)((byte*)__this + 68)).ServiceMCID : "null";
  str2 = GetDatabaseInfo((msclr.DatabaseInfoHandle*)((byte*)__this + 68)) != null ? GetDatabaseInfoCurrent((msclr.DatabaseInfoHandle*)((byte*)__this + 68)).ServiceName : "null";
  str1 = GetDatabaseInfo((msclr.DatabaseInfoHandle*)((byte*)__this + 68)) != null ? GetDatabaseInfoCurrent((msclr.DatabaseInfoHandle*)((byte*)__this + 68)).Name : "null";
  LogService.Logger.ErrorFormat("[SyncDbApiImpl::OpenDatabase] Failed to open sync db. Name: \"{0}\", service:\"{1}\", msscid: \"{2}\"", str1, str2, name);
  return ISyncDbApi.SdbResult.Error;
}
internal static unsafe ISyncDbApi.SdbResult CloseDatabase(SyncDbApiImpl* __this)
{
  // Closing is allowed in any state and always succeeds, so a repeat close is harmless.
  SetDatabaseInfo((msclr.DatabaseInfoHandle*)((byte*)__this + 68), null);
  if (GetDbAccess((msclr.DbAccessHandle*)((byte*)__this + 72)) != null) {
    // The access object is uninitialized before its slot is cleared, so it is never dropped while
    // still open.
    GetDbAccessObject((msclr.DbAccessHandle*)((byte*)__this + 72)).Uninitialize();
    SetDbAccess((msclr.DbAccessHandle*)((byte*)__this + 72), null);
  }
  return ISyncDbApi.SdbResult.Success;
}
internal static unsafe ISyncDbApi.SdbResult ClearDatabaseContents(SyncDbApiImpl* __this)
{
  ISyncDbApi.SdbResult r;
  // Error covers two cases: no open database, or CleanDatabase returning false. In both cases the
  // current record slot is kept.
  if (GetDbAccess((msclr.DbAccessHandle*)((byte*)__this + 72)) != null && GetDbAccessObject((msclr.DbAccessHandle*)((byte*)__this + 72)).CleanDatabase()) {
    // The current record is dropped after a clean because it no longer belongs to the database
    // contents.
    SetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76), null);
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// This needs only the info slot, not an open access object. It still answers after OpenDatabase
/// stored the info but failed to open, until CloseDatabase clears it.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult GetDatabaseVersion(SyncDbApiImpl* __this, byte* rucDbVersion)
{
  ISyncDbApi.SdbResult r;
  if (GetDatabaseInfo((msclr.DatabaseInfoHandle*)((byte*)__this + 68)) != null) {
    DatabaseVersion version = GetDatabaseInfoCurrent((msclr.DatabaseInfoHandle*)((byte*)__this + 68)).Version;
    *rucDbVersion = version.GetValueAsByte();
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// Like GetDatabaseVersion, this reads only the stored database information.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult GetDatabaseReadOnly(SyncDbApiImpl* __this, bool* rbReadOnly)
{
  ISyncDbApi.SdbResult r;
  if (GetDatabaseInfo((msclr.DatabaseInfoHandle*)((byte*)__this + 68)) != null) {
    *rbReadOnly = GetDatabaseInfoCurrent((msclr.DatabaseInfoHandle*)((byte*)__this + 68)).ReadOnly;
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// This always passes false to GetRecordCount. The count is written only when an access object is
/// present.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult GetRecordCount2(SyncDbApiImpl* __this, int* rnCount)
{
  ISyncDbApi.SdbResult r;
  if (GetDbAccess((msclr.DbAccessHandle*)((byte*)__this + 72)) != null) {
    *rnCount = GetDbAccessObject((msclr.DbAccessHandle*)((byte*)__this + 72)).GetRecordCount(false);
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// Error covers both a missing access object and ClearDirtyFlags returning false, so the caller
/// cannot tell them apart.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult ClearDatabaseDirtyFlags(SyncDbApiImpl* __this)
{
  ISyncDbApi.SdbResult r;
  if (GetDbAccess((msclr.DbAccessHandle*)((byte*)__this + 72)) != null && GetDbAccessObject((msclr.DbAccessHandle*)((byte*)__this + 72)).ClearDirtyFlags()) {
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
internal static unsafe ISyncDbApi.SdbResult OpenRecordByIndex(SyncDbApiImpl* __this, int nIndex)
{
  ISyncDbApi.SdbResult r;
  if (GetDbAccess((msclr.DbAccessHandle*)((byte*)__this + 72)) != null) {
    // The record slot is always overwritten. After a miss it holds null, so later record calls
    // return Error until another record is opened.
    SetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76), GetDbAccessObject((msclr.DbAccessHandle*)((byte*)__this + 72)).GetRecordAccessByIndex(nIndex));
    ISyncDbApi.SdbResult result;
    result = GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null ? ISyncDbApi.SdbResult.Success : ISyncDbApi.SdbResult.RecordNotFound;
    r = result;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
internal static unsafe ISyncDbApi.SdbResult OpenRecordByUid(SyncDbApiImpl* __this, int nRecordID)
{
  ISyncDbApi.SdbResult r;
  if (GetDbAccess((msclr.DbAccessHandle*)((byte*)__this + 72)) != null) {
    ISyncDbApi.SdbResult result;
    UniqueId uid;
    // The signed ID is reinterpreted as unsigned, so -1 becomes 4294967295.
    uid = new UniqueId((uint)nRecordID);
    SetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76), GetDbAccessObject((msclr.DbAccessHandle*)((byte*)__this + 72)).GetRecordAccessByUid(uid));
    result = GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null ? ISyncDbApi.SdbResult.Success : ISyncDbApi.SdbResult.RecordNotFound;
    r = result;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// Unlike the open calls, a failed create returns Error rather than RecordNotFound, and the record
/// slot is left as CreateRecordAccess returned it.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult CreateRecord(SyncDbApiImpl* __this, byte ucDbVersion, int* rnRecordID)
{
  if (GetDbAccess((msclr.DbAccessHandle*)((byte*)__this + 72)) != null) {
    SetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76), GetDbAccessObject((msclr.DbAccessHandle*)((byte*)__this + 72)).CreateRecordAccess(ucDbVersion));
    if (GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null) {
      UniqueId uid;
      uid = GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Uid;
      *rnRecordID = (int)uid.GetValueAsLong();
      return ISyncDbApi.SdbResult.Success;
    }
  }
  return ISyncDbApi.SdbResult.Error;
}
/// <summary>
/// The same unchecked narrowing to int as in CreateRecord applies here.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult GetCurrentRecordId(SyncDbApiImpl* __this, int* rnRecordID)
{
  ISyncDbApi.SdbResult r;
  // Record operations need an open record that reports Valid. Otherwise they return Error and
  // leave the outputs untouched.
  if (GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Valid) {
    UniqueId uid = GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Uid;
    *rnRecordID = (int)uid.GetValueAsLong();
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// This reports the Dirty flag of the open record only; ClearDatabaseDirtyFlags acts on the whole
/// database.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult IsCurrentRecordDirty(SyncDbApiImpl* __this, bool* rbDirty)
{
  ISyncDbApi.SdbResult r;
  if (GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Valid) {
    *rbDirty = GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Dirty;
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// Error is returned both when no valid record is open and when UpdateRecord returns false.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult UpdateCurrentRecord(SyncDbApiImpl* __this)
{
  ISyncDbApi.SdbResult r;
  if (GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Valid) {
    ISyncDbApi.SdbResult result;
    result = GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).UpdateRecord() ? ISyncDbApi.SdbResult.Success : ISyncDbApi.SdbResult.Error;
    r = result;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// The record slot still holds the record after a delete. Whether it still reports Valid is up to
/// DeviceDbRecordAccess.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult DeleteCurrentRecord(SyncDbApiImpl* __this)
{
  ISyncDbApi.SdbResult r;
  if (GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Valid) {
    r = GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).DeleteRecord() ? ISyncDbApi.SdbResult.Success : ISyncDbApi.SdbResult.Error;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
internal static unsafe ISyncDbApi.SdbResult HasRecordField(SyncDbApiImpl* __this, byte nFieldID, uint nPosition, int* rnDataLength)
{
  ISyncDbApi.SdbResult r;
  if (GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Valid) {
    // A missing field returns FieldNotFound rather than Error, so the caller can tell an absent
    // field from a failed call.
    r = GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).HasField(nFieldID, nPosition, rnDataLength) ? ISyncDbApi.SdbResult.Success : ISyncDbApi.SdbResult.FieldNotFound;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// pData and nDataLength pass straight to GetField, so the buffer size rules are those of GetField.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult GetRecordField(SyncDbApiImpl* __this, byte nFieldID, uint nPosition, byte* pData, int* nDataLength)
{
  ISyncDbApi.SdbResult r;
  if (GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Valid) {
    r = GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).GetField(nFieldID, nPosition, pData, nDataLength) ? ISyncDbApi.SdbResult.Success : ISyncDbApi.SdbResult.Error;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// Any false from SetField becomes Error, with no separate result for a missing field.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult SetRecordField(SyncDbApiImpl* __this, byte nFieldID, uint nPosition, byte* pData, int nDataLength)
{
  ISyncDbApi.SdbResult r;
  if (GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Valid) {
    r = GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).SetField(nFieldID, nPosition, pData, nDataLength) ? ISyncDbApi.SdbResult.Success : ISyncDbApi.SdbResult.Error;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
internal static unsafe ISyncDbApi.SdbResult DeleteRecordField(SyncDbApiImpl* __this, byte nFieldID, uint nPosition)
{
  ISyncDbApi.SdbResult r;
  if (GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Valid) {
    r = GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).DeleteField(nFieldID, nPosition) ? ISyncDbApi.SdbResult.Success : ISyncDbApi.SdbResult.Error;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// This passes only the field ID to DeleteFields, with no position, unlike DeleteRecordField.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult DeleteRecordFields(SyncDbApiImpl* __this, byte nFieldID)
{
  ISyncDbApi.SdbResult r;
  if (GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Valid) {
    r = GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).DeleteFields(nFieldID) ? ISyncDbApi.SdbResult.Success : ISyncDbApi.SdbResult.Error;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// Unlike HasRecordField, a false from GetStringField gives Error and not FieldNotFound.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult GetRecordStringField(SyncDbApiImpl* __this, byte nFieldID, uint nPosition, ushort* wcsData, int* rnDataLength)
{
  ISyncDbApi.SdbResult r;
  ISyncDbApi.SdbResult result;
  // An open, valid record is required here, as in the other field calls.
  if (GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Valid && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).GetStringField(nFieldID, nPosition, wcsData, rnDataLength)) {
    result = ISyncDbApi.SdbResult.Success;
  } else {
    result = ISyncDbApi.SdbResult.Error;
  }
  r = result;
  return r;
}
/// <summary>
/// nMaxBytes is handed unchanged to SetStringField, which applies the limit.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult SetRecordStringField(SyncDbApiImpl* __this, byte nFieldID, uint nPosition, uint nMaxBytes, ushort* wcsData, int* rnDataLength)
{
  ISyncDbApi.SdbResult r;
  ISyncDbApi.SdbResult result;
  if (GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).Valid && GetRecordAccessCurrent((msclr.RecordAccessHandle*)((byte*)__this + 76)).SetStringField(nFieldID, nPosition, nMaxBytes, wcsData, rnDataLength)) {
    result = ISyncDbApi.SdbResult.Success;
  } else {
    result = ISyncDbApi.SdbResult.Error;
  }
  r = result;
  return r;
}
/// <summary>
/// The count is written only when an access object is open; otherwise Error comes back and the
/// output stays untouched.
/// </summary>
internal static unsafe ISyncDbApi.SdbResult GetDuplicateUidRecordCount2(SyncDbApiImpl* __this, int* rnCount)
{
  ISyncDbApi.SdbResult r;
  if (GetDbAccess((msclr.DbAccessHandle*)((byte*)__this + 72)) != null) {
    *rnCount = GetDbAccessObject((msclr.DbAccessHandle*)((byte*)__this + 72)).GetDuplicateUidRecordCount();
    r = ISyncDbApi.SdbResult.Success;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
internal static unsafe ISyncDbApi.SdbResult OpenDuplicateUidRecordByIndex(SyncDbApiImpl* __this, int nIndex)
{
  ISyncDbApi.SdbResult r;
  if (GetDbAccess((msclr.DbAccessHandle*)((byte*)__this + 72)) != null) {
    // This follows the same rule as OpenRecordByIndex: a miss clears the current record and
    // returns RecordNotFound.
    SetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76), GetDbAccessObject((msclr.DbAccessHandle*)((byte*)__this + 72)).GetDuplicateUidRecordAccessByIndex(nIndex));
    ISyncDbApi.SdbResult result;
    result = GetRecordAccess((msclr.RecordAccessHandle*)((byte*)__this + 76)) != null ? ISyncDbApi.SdbResult.Success : ISyncDbApi.SdbResult.RecordNotFound;
    r = result;
  } else {
    r = ISyncDbApi.SdbResult.Error;
  }
  return r;
}
/// <summary>
/// _Ptr becomes the held pointer, which ReleaseStringPointer later deletes unless
/// DetachStringPointer takes it first.
/// </summary>
internal static unsafe NativeInterop.ef* AttachStringPointer(NativeInterop.ef* s, sbyte* _Ptr)
{
  *(sbyte**)s = _Ptr;
  return s;
}
internal static unsafe void ReleaseStringPointer(NativeInterop.ef* s)
{
  // Frees whatever the holder points to, so the pointer must have come from the matching allocator
  // or be null.
  delete(*(void**)s);
}
/// <summary>
/// Reading the pointer leaves ownership with the holder, so the caller must not delete it.
/// </summary>
internal static unsafe sbyte* GetStringPointer(NativeInterop.ef* s)
{
  return *(sbyte**)s;
}
/// <summary>
/// Ownership passes to the caller, and the holder is left null so ReleaseStringPointer does not
/// free the memory twice.
/// </summary>
internal static unsafe sbyte* DetachStringPointer(NativeInterop.ef* s)
{
  sbyte* _Tmp;
  _Tmp = *(sbyte**)s;
  *(sbyte**)s = null;
  return _Tmp;
}
[DebuggerStepThrough]
internal static unsafe msclr.DatabaseServiceHandle* CreateDatabaseServiceHandle(msclr.DatabaseServiceHandle* s)
{
  // Every handle slot follows the same rule. Create stores an empty or preset handle, Set and Get
  // read through it, and Free must run exactly once. After Free the slot is null and must not be
  // read.
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
/// <summary>
/// The same release rule as the other Free helpers applies: call it once per Create, then do not
/// read the slot again.
/// </summary>
[DebuggerStepThrough]
internal static unsafe void FreeDatabaseServiceHandle(msclr.DatabaseServiceHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
[DebuggerStepThrough]
internal static unsafe msclr.DatabaseServiceHandle* SetDatabaseService(msclr.DatabaseServiceHandle* s, IDatabaseService value)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Target = value;
  return s;
}
internal static unsafe IDatabaseService GetDatabaseService(msclr.DatabaseServiceHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (IDatabaseService)gcHandle.Target;
}
/// <summary>
/// This reads the same handle as GetDatabaseService and returns the same object.
/// </summary>
internal static unsafe IDatabaseService GetDatabaseServiceObject(msclr.DatabaseServiceHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (IDatabaseService)gcHandle.Target;
}
[DebuggerStepThrough]
internal static unsafe msclr.DatabaseInfoHandle* CreateDatabaseInfoHandle(msclr.DatabaseInfoHandle* s)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
/// <summary>
/// The handle is created already targeting value, so no separate SetDatabaseInfo call is needed.
/// </summary>
internal static unsafe msclr.DatabaseInfoHandle* CreateDatabaseInfoHandleWithValue(msclr.DatabaseInfoHandle* s, IDatabaseInformation value)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
[DebuggerStepThrough]
internal static unsafe void FreeDatabaseInfoHandle(msclr.DatabaseInfoHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
[DebuggerStepThrough]
internal static unsafe msclr.DatabaseInfoHandle* SetDatabaseInfo(msclr.DatabaseInfoHandle* s, IDatabaseInformation value)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Target = value;
  return s;
}
internal static unsafe IDatabaseInformation GetDatabaseInfo(msclr.DatabaseInfoHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (IDatabaseInformation)gcHandle.Target;
}
/// <summary>
/// This reads the same handle as GetDatabaseInfo. OpenDatabase and the version calls test with one
/// and read through the other.
/// </summary>
internal static unsafe IDatabaseInformation GetDatabaseInfoCurrent(msclr.DatabaseInfoHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (IDatabaseInformation)gcHandle.Target;
}
[DebuggerStepThrough]
internal static unsafe msclr.DbAccessHandle* CreateDbAccessHandle(msclr.DbAccessHandle* s)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
[DebuggerStepThrough]
internal static unsafe void FreeDbAccessHandle(msclr.DbAccessHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
/// <summary>
/// Setting null, as CloseDatabase does, keeps the handle allocated but lets the old access object
/// be collected.
/// </summary>
[DebuggerStepThrough]
internal static unsafe msclr.DbAccessHandle* SetDbAccess(msclr.DbAccessHandle* s, DeviceDbAccess value)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Target = value;
  return s;
}
internal static unsafe DeviceDbAccess GetDbAccess(msclr.DbAccessHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (DeviceDbAccess)gcHandle.Target;
}
internal static unsafe DeviceDbAccess GetDbAccessObject(msclr.DbAccessHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (DeviceDbAccess)gcHandle.Target;
}
[DebuggerStepThrough]
internal static unsafe msclr.RecordAccessHandle* CreateRecordAccessHandle(msclr.RecordAccessHandle* s)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
[DebuggerStepThrough]
internal static unsafe void FreeRecordAccessHandle(msclr.RecordAccessHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
[DebuggerStepThrough]
internal static unsafe msclr.RecordAccessHandle* SetRecordAccess(msclr.RecordAccessHandle* s, DeviceDbRecordAccess value)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Target = value;
  return s;
}
internal static unsafe DeviceDbRecordAccess GetRecordAccess(msclr.RecordAccessHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (DeviceDbRecordAccess)gcHandle.Target;
}
internal static unsafe DeviceDbRecordAccess GetRecordAccessCurrent(msclr.RecordAccessHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (DeviceDbRecordAccess)gcHandle.Target;
}
/// <summary>
/// The handle is created already pointing at value, and the Normal handle keeps the manager alive
/// until FreeServiceManagerHandle runs.
/// </summary>
internal static unsafe msclr.ServiceManagerHandle* CreateServiceManagerHandle(msclr.ServiceManagerHandle* s, DeviceDbServiceAccessManager value)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
[DebuggerStepThrough]
internal static unsafe void FreeServiceManagerHandle(msclr.ServiceManagerHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
internal static unsafe DeviceDbServiceAccessManager GetServiceManager(msclr.ServiceManagerHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (DeviceDbServiceAccessManager)gcHandle.Target;
}
internal static unsafe DeviceDbServiceAccessManager GetServiceManagerObject(msclr.ServiceManagerHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (DeviceDbServiceAccessManager)gcHandle.Target;
}
[DebuggerStepThrough]
internal static unsafe msclr.StringHandle* CreateStringHandle(msclr.StringHandle* s)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
/// <summary>
/// Like the other WithValue creators, this allocates the handle around value in one step.
/// </summary>
internal static unsafe msclr.StringHandle* CreateStringHandleWithValue(msclr.StringHandle* s, string value)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
[DebuggerStepThrough]
internal static unsafe void FreeStringHandle(msclr.StringHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
[DebuggerStepThrough]
internal static unsafe msclr.StringHandle* SetStringValue(msclr.StringHandle* s, string value)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Target = value;
  return s;
}
internal static unsafe string GetStringValue(msclr.StringHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (string)gcHandle.Target;
}
internal static unsafe string GetStringValueCurrent(msclr.StringHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (string)gcHandle.Target;
}
[DebuggerStepThrough]
internal static unsafe msclr.InfoListHandle* CreateInfoListHandle(msclr.InfoListHandle* s)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
[DebuggerStepThrough]
internal static unsafe void FreeInfoListHandle(msclr.InfoListHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
[DebuggerStepThrough]
internal static unsafe msclr.InfoListHandle* SetInfoList(msclr.InfoListHandle* s, IDatabaseInformationList value)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Target = value;
  return s;
}
internal static unsafe IDatabaseInformationList GetInfoList(msclr.InfoListHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (IDatabaseInformationList)gcHandle.Target;
}
internal static unsafe IDatabaseInformationList GetInfoListObject(msclr.InfoListHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (IDatabaseInformationList)gcHandle.Target;
}
/// <summary>
/// A Normal handle keeps the enumerator alive for as long as native code holds the slot, even with
/// no managed reference left.
/// </summary>
internal static unsafe msclr.EnumeratorHandle* CreateEnumeratorHandle(msclr.EnumeratorHandle* s, System.Collections.IEnumerator value)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
[DebuggerStepThrough]
internal static unsafe void FreeEnumeratorHandle(msclr.EnumeratorHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
internal static unsafe System.Collections.IEnumerator GetEnumerator(msclr.EnumeratorHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (System.Collections.IEnumerator)gcHandle.Target;
}
/// <summary>
/// Like the other WithValue creators, the handle targets value from the start and must be released
/// once with its Free method.
/// </summary>
internal static unsafe msclr.InfoManagerHandle* CreateInfoManagerHandle(msclr.InfoManagerHandle* s, SyncDbInfoManager value)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
[DebuggerStepThrough]
internal static unsafe void FreeInfoManagerHandle(msclr.InfoManagerHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
internal static unsafe SyncDbInfoManager GetInfoManager(msclr.InfoManagerHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (SyncDbInfoManager)gcHandle.Target;
}
internal static unsafe SyncDbInfoManager GetInfoManagerObject(msclr.InfoManagerHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (SyncDbInfoManager)gcHandle.Target;
}
internal static unsafe msclr.ChangeInfoHandle* CreateChangeInfoHandle(msclr.ChangeInfoHandle* s, SyncDbChangeInfo value)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
[DebuggerStepThrough]
internal static unsafe void FreeChangeInfoHandle(msclr.ChangeInfoHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
internal static unsafe SyncDbChangeInfo GetChangeInfo(msclr.ChangeInfoHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (SyncDbChangeInfo)gcHandle.Target;
}
internal static unsafe SyncDbChangeInfo GetChangeInfoObject(msclr.ChangeInfoHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (SyncDbChangeInfo)gcHandle.Target;
}
internal static unsafe msclr.SyncDbInfoHandle* CreateSyncDbInfoHandle(msclr.SyncDbInfoHandle* s, SyncDbInfo value)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
[DebuggerStepThrough]
internal static unsafe void FreeSyncDbInfoHandle(msclr.SyncDbInfoHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
internal static unsafe SyncDbInfo GetSyncDbInfo(msclr.SyncDbInfoHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (SyncDbInfo)gcHandle.Target;
}
internal static unsafe SyncDbInfo GetSyncDbInfoObject(msclr.SyncDbInfoHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (SyncDbInfo)gcHandle.Target;
}
internal static unsafe msclr.ServiceInfoHandle* CreateServiceInfoHandle(msclr.ServiceInfoHandle* s, SyncDbServiceInfo value)
{
  IntPtr gcHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value));
  *(void**)s = gcHandle.ToPointer();
  return s;
}
[DebuggerStepThrough]
internal static unsafe void FreeServiceInfoHandle(msclr.ServiceInfoHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  gcHandle.Free();
  *(void**)s = null;
}
internal static unsafe SyncDbServiceInfo GetServiceInfo(msclr.ServiceInfoHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (SyncDbServiceInfo)gcHandle.Target;
}
internal static unsafe SyncDbServiceInfo GetServiceInfoObject(msclr.ServiceInfoHandle* s)
{
  IntPtr handle = new IntPtr(*(void**)s);
  GCHandle gcHandle = (GCHandle)handle;
  return (SyncDbServiceInfo)gcHandle.Target;
}

/// <summary>
/// The element name doubles as an XPath expression in SelectSingleNode and as the tag name in
/// CreateElement, so it must be a plain, valid element name.
/// </summary>
internal static void WriteXmlValue(XmlElement xmlElem, string name, string value)
{
	XmlElement namenode = null;

	// SelectSingleNode treats name as an XPath expression. The loop removes every child that
	// matches, so exactly one element with that name remains after the append.
	namenode = (XmlElement)xmlElem.SelectSingleNode(name);
	while(namenode != null) {
		xmlElem.RemoveChild(namenode);
		namenode = (XmlElement)xmlElem.SelectSingleNode(name);
	}

	// Creating the element through OwnerDocument ties it to the same document so it can be
	// appended. Setting InnerText stores value as text, with any markup characters escaped.
	namenode = xmlElem.OwnerDocument.CreateElement(name);
	namenode.InnerText = value;
	xmlElem.AppendChild(namenode);
}

/// <summary>
/// Unlike WriteXmlValue, this touches no child elements; only the attribute on xmlElem changes.
/// </summary>
internal static void WriteXmlAttribute(XmlElement xmlElem, string name, string value)
{
	// SetAttribute replaces any existing value for that name.
	xmlElem.SetAttribute(name, value);
}
}
