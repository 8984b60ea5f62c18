/*
 * Connects a native device-connection and plugin layer to managed services, and runs the module's
 * own load and unload bookkeeping. Initialize raises the shared user count mr and runs acd;
 * DomainUnload and CleanupInitializationFailure lower it again. Whichever caller takes it to zero
 * runs acg. Many helpers store a managed object as a GCHandle integer inside a native struct, so
 * native code can reach a plugin event handler, device, channel, packet or context later. Each
 * such slot must be created before it is set or read, and freed once. The IManagedDesktopChannel
 * functions forward native calls to managed IDesktopChannel and IDesktopChannelPacket objects,
 * turn their results into dcerror values and log failures with the device PIN.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CalneVio.Services.Logging;

internal partial class Module1
{
    /// <summary>
    /// Declared with MethodImplOptions.Unmanaged and no DllImport, so the body is bound as native
    /// code rather than through P/Invoke marshalling; the same pattern recurs for the other entries
    /// without a DllImport attribute.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// SuppressUnmanagedCodeSecurity on these entries skips the per-call security stack walk for
    /// unmanaged code, which keeps the many small native calls in this class cheap.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void _amsg_exit(int p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void __security_init_cookie();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void Sleep(uint p0);

    /// <summary>
    /// Takes the stored load error message plus the inner exception; Initialize calls this overload
    /// after any cleanup has run.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ThrowModuleLoadException(string p0, Exception p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ThrowModuleLoadException(string p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ThrowModuleLoadFailure();

    /// <summary>
    /// CleanupInitializationFailure calls this when cleanup itself throws, passing the original
    /// failure and the cleanup failure together so neither is lost.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ThrowNestedModuleLoadException(Exception p0, Exception p1);

    /// <summary>
    /// InitializeUninitializer hands DomainUnload to this routine, which ties the managed unload
    /// path to the module's teardown.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void RegisterModuleUninitializer(EventHandler p0);

    /// <summary>
    /// UninitializeDefaultDomain calls this only while mz is set, after the exit callbacks have
    /// run.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void _cexit();

    /// <summary>
    /// _initatexit_m and _initatexit_app_domain pass the start of each new exit list through this
    /// before storing it, so the stored begin pointers hold encoded values.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* _encode_pointer(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* _decode_pointer(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* _encoded_null();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void terminate();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern unsafe std.locale.facet* FacetDecref(std.locale.facet* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern unsafe std.ac* CopyConstructString(std.ac* p0, std.ac* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern unsafe void DestroyString(std.ac* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern unsafe sbyte* GetStringChars(std.ac* p0);

    /// <summary>
    /// RegisterFacet asks this routine for 8 bytes per list node and handles a null result; delete
    /// at the next entry frees those nodes.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* @new(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void delete(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void DeleteBuffer(void* p0);

    /// <summary>
    /// _Fac_tidy_m enters with id 0 and calls LockitLeave with the same id only if the enter
    /// completed.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void LockitEnter(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void LockitLeave(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern unsafe std.exception* CopyConstructException(std.exception* p0, std.exception* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern unsafe void DestroyException(std.exception* p0);

    /// <summary>
    /// _AtModuleExit_m calls this when an exit function cannot be registered, ending the process
    /// instead of continuing without the cleanup.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void abort();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyAtlMixedCheck(
        Inconsistent_definition_of_symbol__ATL_MIXED._Please_define_it_the_same_throughout_your_project* p0
    );

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe Inconsistent_definition_of_symbol__ATL_MIXED._Please_define_it_the_same_throughout_your_project* ConstructAtlMixedCheck(
        Inconsistent_definition_of_symbol__ATL_MIXED._Please_define_it_the_same_throughout_your_project* p0
    );

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyAtlModule(ATL.CAtlModule* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int AtlModuleInit(ATL.CAtlModule* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int AtlModuleLock(ATL.CAtlModule* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int AtlModuleUnlock(ATL.CAtlModule* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int AtlModuleGetGlobalInterfaceTable(ATL.CAtlModule* p0, IGlobalInterfaceTable** p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CAtlDllModule* ConstructAtlDllModule(CAtlDllModule* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyAtlDllModule(CAtlDllModule* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DeleteAtlDllModule(CAtlDllModule* p0, uint p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int AddRegistrarReplacements(ATL.fg* p0, IRegistrarBase* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int SetThreadLocale(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern uint GetThreadLocale();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int UuidFromStringW(ushort* p0, _GUID* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int RegisterTypeLib(ITypeLib* p0, char* p1, char* p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int UnRegisterTypeLib(_GUID* p0, ushort p1, ushort p2, uint p3, tagSYSKIND p4);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int LoadTypeLib(char* p0, ITypeLib** p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int RegQueryInfoKeyW(HKEY__* p0, char* p1, uint* p2, uint* p3, uint* p4, uint* p5,
        uint* p6, uint* p7, uint* p8, uint* p9, uint* p10, _FILETIME* p11);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint GetModuleFileNameW(HINSTANCE__* p0, char* p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int RegOpenKeyExW(HKEY__* p0, char* p1, uint p2, uint p3, HKEY__** p4);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int RegCloseKey(HKEY__* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int RegDeleteKeyW(HKEY__* p0, char* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe HINSTANCE__* GetModuleHandleW(char* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void CoUninitialize();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int CoInitialize(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe char* CharNextW(char* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int CoCreateInstance(_GUID* p0, IUnknown* p1, uint p2, _GUID* p3, void** p4);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe char* SysAllocStringByteLen(sbyte* p0, uint p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint SysStringByteLen(char* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe uint SysStringLen(char* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int StringFromGUID2(_GUID* p0, char* p1, int p2);

    /// <summary>
    /// IncrementReferenceCount uses EnterCriticalSection and LeaveCriticalSection on a section
    /// stored inside the counted object, so that section must be set up with
    /// InitializeCriticalSection before any increment.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int wcscpy_s(char* p0, uint p1, char* p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern uint GetLastError();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void RaiseException(uint p0, uint p1, uint p2, uint* p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe char* SysAllocString(char* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe void SysFreeString(char* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int wcscat_s(char* p0, uint p1, char* p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int lstrlenW(char* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int wcsncpy_s(char* p0, uint p1, char* p2, uint p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void* memset(void* p0, int p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int InterlockedDecrement(int* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern unsafe int InterlockedIncrement(int* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int memcmp(void* p0, void* p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void free(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern unsafe std.ju* CopyConstructNode(std.ju* p0, std.ju* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int _purecall();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern unsafe sbyte* GetExceptionMessage(std.exception* p0);

    /// <summary>
    /// The three desktop API entries form a startup, access and shutdown set; InitializeDesktopApi
    /// returns its success flag as a one-byte boolean.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ShutdownDesktopApi();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe DesktopApiClientMgmt.DesktopApiManager* GetDesktopApiManager();

    [return: MarshalAs(UnmanagedType.U1)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern bool InitializeDesktopApi(DesktopApiClientMgmt.InitOption p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int __CxxQueryExceptionSize();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int __CxxDetectRethrow(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int memcpy_s(void* p0, uint p1, void* p2, uint p3);

    /// <summary>
    /// Set to 1 by the first DomainUnload that gets past the readiness check; the interlocked
    /// exchange makes any later unload call skip the teardown. FixedAddressValueType keeps each of
    /// these statics at one fixed address for the life of the domain.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitializeStarted;

    /// <summary>
    /// Each progress state starts at Value0, and the matching Reset helper puts it back there.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress.State vtableInitState;

    /// <summary>
    /// Cleared by ResetVtablesReady.
    /// </summary>
    [FixedAddressValueType]
    internal static bool vtablesReady;

    [FixedAddressValueType]
    internal static b.Progress.State nativeInitState;

    /// <summary>
    /// DomainUnload does nothing while this is zero, so the unload path stays inactive until it is
    /// set; ResetDefaultDomainReady clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int defaultDomainReady;

    [FixedAddressValueType]
    internal static b.Progress.State processInitState;

    [FixedAddressValueType]
    internal static b.Progress.State appDomainInitState;

    /// <summary>
    /// Capacity of the per-domain exit list, set to 32 entries when the list is allocated.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Begin and end of the per-domain exit list; they start equal when the list is allocated,
    /// which is the empty state. The begin value is stored encoded.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value for the lock; GetLockHandle treats null as no handle, and SetLockObject
    /// and AddLockReference reset it to null before calling acs.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* lockHandle;

    /// <summary>
    /// Number of outstanding lock references; acu runs when the count falls back to zero.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// uint.MaxValue in __native_dllmain_reason stands for no DllMain call in progress, so any
    /// other value means execution is inside DllMain.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInDllMain()
    {
        return (byte)((__native_dllmain_reason != uint.MaxValue) ? 1 : 0) != 0;
    }

    /// <summary>
    /// Reason 1 is DLL_PROCESS_ATTACH, the loader notification for a module being mapped into the
    /// process.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInProcessAttach()
    {
        return (byte)((__native_dllmain_reason == 1) ? 1 : 0) != 0;
    }

    /// <summary>
    /// Reason 0 is DLL_PROCESS_DETACH, the notification for the module being unloaded.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInProcessDetach()
    {
        return (byte)((__native_dllmain_reason == 0) ? 1 : 0) != 0;
    }

    /// <summary>
    /// Same uint.MaxValue test as IsInDllMain, applied to the vcclrit reason field.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInVcclrit()
    {
        return (byte)((__native_vcclrit_reason != uint.MaxValue) ? 1 : 0) != 0;
    }

    /// <summary>
    /// Decides whether managed code may run right now by ruling out the loader's attach and detach
    /// calls.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSafeForManagedCode()
    {
        // No DllMain call is active, so nothing blocks managed code.
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }

        // A vcclrit reason is recorded, which this code accepts regardless of the DllMain reason.
        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return true;
        }

        // Only attach (1) and detach (0) are refused; for example, reason 2 (thread attach) falls
        // through and yields true.
        return __native_dllmain_reason != 1 && __native_dllmain_reason != 0;
    }

    /// <summary>
    /// Matches the void-pointer cookie to int shape of UninitializeDefaultDomain and always returns
    /// 0 without using the cookie.
    /// </summary>
    internal static unsafe int DoNothing(void* cookie)
    {
        GC.KeepAlive(2147483647);
        return 0;
    }

    /// <summary>
    /// Reports whether startup work is still pending by combining abl, abm, mo, mq and the native
    /// startup state.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        // The second test needs both mq clear and the native state still uninitialized.
        // UninitializeDefaultDomain clears mo and mq, and resets the state when mz was set, so
        // after it this can report true again.
        return (abl() && !mo)
            || (abm() && !mq && __native_startup_state == __enative_startup_state.__uninitialized);
    }

    /// <summary>
    /// Returns mp unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsUninitialization()
    {
        return mp;
    }

    /// <summary>
    /// These Reset helpers return a flag or progress state to zero or Value0 and touch nothing
    /// else.
    /// </summary>
    internal static void ResetDefaultDomainReady()
    {
        defaultDomainReady = 0;
    }

    internal static void ResetUninitializeStarted()
    {
        uninitializeStarted = 0;
    }

    internal static void ResetVtablesReady()
    {
        vtablesReady = false;
    }

    internal static void ResetProcessInitState()
    {
        processInitState = b.Progress.State.Value0;
    }

    internal static void ResetNativeInitState()
    {
        nativeInitState = b.Progress.State.Value0;
    }

    internal static void ResetAppDomainInitState()
    {
        appDomainInitState = b.Progress.State.Value0;
    }

    internal static void ResetVtableInitState()
    {
        vtableInitState = b.Progress.State.Value0;
    }

    /// <summary>
    /// Each startup stage records its own failure text before doing its work, so an error raised
    /// inside abp can be reported with the stage it happened in.
    /// </summary>
    internal static unsafe void InitializeDefaultAppDomain(b.LanguageSupport* t)
    {
        // The message goes into the handle slot at the start of the LanguageSupport object, which
        // is where Initialize's catch block reads it back.
        SetLoadErrorMessage((g*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        abp();
    }

    /// <summary>
    /// Registers DomainUnload for unload notifications, after setting the message that describes
    /// this stage.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void InitializeUninitializer(b.LanguageSupport* t)
    {
        SetLoadErrorMessage((g*)t, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(DomainUnload));
    }

    /// <summary>
    /// Runs the domain-level exit callbacks; CleanupInitializationFailure uses this to undo a
    /// partial load.
    /// </summary>
    internal static void UninitializeAppDomain()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Undoes default-domain startup with the same cookie-taking shape as DoNothing, and always
    /// returns 0.
    /// </summary>
    internal static unsafe int UninitializeDefaultDomain(void* cookie)
    {
        // Exit callbacks run before _cexit so that registered functions still see the module state
        // they expect.
        _exit_callback();
        mo = false;
        // mz gates the C runtime shutdown; clearing it after _cexit together with resetting the
        // startup state means a second call skips _cexit.
        if (mz)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            mz = false;
        }

        // mq is cleared whether or not the C runtime was shut down.
        mq = false;
        return 0;
    }

    /// <summary>
    /// Unload handler registered by InitializeUninitializer.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void DomainUnload(object source, EventArgs arguments)
    {
        // Both conditions must hold: the default domain must be marked ready, and this must be the
        // first call to swap uninitializeStarted from 0 to 1, so repeated unload events do the
        // work only once.
        if (defaultDomainReady != 0 && Interlocked.Exchange(ref uninitializeStarted, 1) == 0)
        {
            // The decrement result is captured before the callbacks run. For example, with mr at 2
            // the first unloading domain sees 1 and skips acg, and the second sees 0 and runs it.
            bool isLastUser = Interlocked.Decrement(ref mr) == 0;
            _app_exit_callback();
            // Only the caller that takes mr to zero runs acg.
            if (isLastUser)
            {
                acg();
            }
        }
    }

    /// <summary>
    /// Reverses the increment made by Initialize when loading fails partway.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void CleanupInitializationFailure(b.LanguageSupport* t, Exception innerException)
    {
        try
        {
            // Same last-user rule as DomainUnload: the decrement result decides whether acg runs
            // after the domain exit callbacks.
            bool isLastUser = Interlocked.Decrement(ref mr) == 0;
            UninitializeAppDomain();
            if (isLastUser)
            {
                acg();
            }
        }
        catch (Exception nestedException)
        {
            // A second failure during cleanup is reported together with the first instead of
            // replacing it.
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
    }

    /// <summary>
    /// Loads the module for this domain by raising the user count and then running acd.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void Initialize(b.LanguageSupport* t)
    {
        // Records whether mr was raised, so the catch block undoes the increment only when it
        // happened.
        bool incremented = false;
        // The empty try with a finally places the increment in a constrained region whose finally
        // cannot be cut off partway, so the counter change and the flag update happen together.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetLoadErrorMessage((g*)t, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref mr);
                incremented = true;
            }

            // Any exception from acd reaches the catch below, carrying the most recent message
            // stored in the handle slot at t.
            acd(t);
        }
        catch (Exception innerException)
        {
            // If the failure came before the increment, there is nothing to roll back, and cleanup
            // is skipped.
            if (incremented)
            {
                CleanupInitializationFailure(t, innerException);
            }

            // The stored message names the failing stage, for example the default-appdomain text
            // set by InitializeDefaultAppDomain.
            ThrowModuleLoadException(GetLoadErrorMessage((g*)t), innerException);
        }
    }

    /// <summary>
    /// Gives a LanguageSupport object its message slot by allocating an empty GCHandle in its first
    /// bytes, and returns the same pointer.
    /// </summary>
    internal static unsafe b.LanguageSupport* ConstructLanguageSupport(b.LanguageSupport* t)
    {
        AllocateMessageHandle((g*)t);
        return t;
    }

    /// <summary>
    /// Releases the message slot; this must happen exactly once for each ConstructLanguageSupport.
    /// </summary>
    internal static unsafe void DestroyLanguageSupport(b.LanguageSupport* t)
    {
        FreeMessageHandle((g*)t);
    }

    /// <summary>
    /// GCHandle.Alloc(null) creates a normal handle with no target yet. SetLoadErrorMessage later
    /// changes only the target, so the handle value written here stays valid until
    /// FreeMessageHandle.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe g* AllocateMessageHandle(g* t)
    {
        // The handle is stored as a 32-bit integer in the first four bytes at t; every reader
        // rebuilds it from those four bytes.
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)t = intPtr.ToInt32();
        return t;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot. Converting a zero IntPtr back to a GCHandle throws
    /// InvalidOperationException, so a second free or a read after free fails at that cast.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeMessageHandle(g* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        // Freeing drops the reference to the stored string, which can then be collected.
        gCHandle.Free();
        *(int*)t = 0;
    }

    /// <summary>
    /// Swaps the handle's target to the new message and returns the same pointer.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe g* SetLoadErrorMessage(g* return_value_buffer, string t)
    {
        IntPtr intPtr = new IntPtr(*(int*)return_value_buffer);
        GCHandle gCHandle = (GCHandle)intPtr;
        // Replacing the target keeps only the latest message; earlier stage messages become
        // unreachable.
        gCHandle.Target = t;
        return return_value_buffer;
    }

    /// <summary>
    /// Returns null if no message was ever set, because the handle was allocated with a null
    /// target.
    /// </summary>
    internal static unsafe string GetLoadErrorMessage(g* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        return (string)gCHandle.Target;
    }

    /// <summary>
    /// Returns the GCHandle rebuilt from lockHandle, boxed, or null when lockHandle is null.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe ValueType GetLockHandle()
    {
        // A null lockHandle means no handle value is stored, so there is nothing to rebuild.
        if (lockHandle != null)
        {
            IntPtr intPtr = new IntPtr(lockHandle);
            return (ValueType)GCHandle.FromIntPtr(intPtr);
        }

        return null;
    }

    /// <summary>
    /// Clears the raw handle before passing the new object to acs.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void SetLockObject(object value)
    {
        lockHandle = null;
        acs(value);
    }

    /// <summary>
    /// Tests whether act returns a lock object; the Try methods and AcquireLock use this check.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockCreated()
    {
        return (byte)((act() != null) ? 1 : 0) != 0;
    }

    /// <summary>
    /// Counts a new user of the lock and creates the lock object on first use.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void AddLockReference()
    {
        // When no lock object exists yet, a fresh one is installed and the count restarts at 0, so
        // any earlier count is discarded.
        if (!IsLockCreated())
        {
            object value = new object();
            lockHandle = null;
            acs(value);
            lockRefCount = 0;
        }

        // The first call thus leaves the count at 1 and a second call leaves it at 2.
        lockRefCount++;
    }

    /// <summary>
    /// Lowers the reference count; acu runs when the count reaches zero.
    /// </summary>
    [DebuggerStepThrough]
    internal static void RemoveLockReference()
    {
        lockRefCount--;
        if (lockRefCount == 0)
        {
            acu();
        }
    }

    /// <summary>
    /// Monitor.Enter throws ArgumentNullException when act returns null, so these two calls need
    /// the lock object to exist; TryEnterLock and TryExitLock check first.
    /// </summary>
    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        Monitor.Enter(act());
    }

    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(act());
    }

    /// <summary>
    /// Enters the lock only if the lock object exists, and reports whether it did.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool result = false;
        // Without a lock object, the method returns false and never calls Monitor.
        if (IsLockCreated())
        {
            Monitor.Enter(act());
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Mirror of TryEnterLock for leaving; callers should pair it with a successful enter.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool result = false;
        if (IsLockCreated())
        {
            Monitor.Exit(act());
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Adds a reference, creating the lock object if needed, then reports whether a lock object
    /// exists afterwards.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AcquireLock()
    {
        AddLockReference();
        return IsLockCreated();
    }

    /// <summary>
    /// Same decrement-and-release step as RemoveLockReference.
    /// </summary>
    [DebuggerStepThrough]
    internal static void ReleaseLock()
    {
        lockRefCount--;
        if (lockRefCount == 0)
        {
            acu();
        }
    }

    /// <summary>
    /// Sets up the module exit list and returns 1 on success, or 0 when AcquireLock reports no
    /// lock.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        bool flag = true;
        int result = 0;
        if (AcquireLock() == flag)
        {
            // AllocHGlobal takes unmanaged memory the garbage collector does not track; 128 bytes
            // against the recorded capacity of 32 gives 4 bytes per entry.
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            // ne and nf both point at the encoded start, which marks the list as empty.
            ne = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            nf = ne;
            // nd holds the capacity in entries, not in bytes.
            nd = 32u;
            // Success is reported only when the list was actually set up.
            result = 1;
        }

        return result;
    }

    /// <summary>
    /// Same setup as _initatexit_m for the per-domain list, but it returns 1 even when AcquireLock
    /// fails and no list is created.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        bool flag = true;
        if (AcquireLock() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            // Begin equal to end marks an empty list.
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }

        // Callers cannot tell from this result whether the list was allocated.
        return 1;
    }

    /// <summary>
    /// Writes nothing and returns the destination pointer unchanged.
    /// </summary>
    [SpecialName]
    internal static unsafe std._Container_base_aux* ConstructContainerBaseAux(std._Container_base_aux* return_value_buffer,
        std._Container_base_aux* _Base)
    {
        return return_value_buffer;
    }

    /// <summary>
    /// Returns the message characters held in the object at t.
    /// </summary>
    internal static unsafe sbyte* GetLogicErrorMessage(std.logic_error* t)
    {
        // The embedded object passed to GetStringChars sits 12 bytes into the logic_error object;
        // GetRuntimeErrorMessage uses the same offset for runtime_error.
        sbyte* result = GetStringChars((std.ac*)((IntPtr)t + 12));
        return result;
    }

    /// <summary>
    /// Same lookup at offset 12 as GetLogicErrorMessage.
    /// </summary>
    internal static unsafe sbyte* GetRuntimeErrorMessage(std.runtime_error* t)
    {
        sbyte* result = GetStringChars((std.ac*)((IntPtr)t + 12));
        return result;
    }

    /// <summary>
    /// Queues pf to run when the module exits.
    /// </summary>
    internal static unsafe void _AtModuleExit_m(delegate*<void> pf)
    {
        // A nonzero return from _atexit_m_appdomain means registration failed, and abort then ends
        // the process.
        if (_atexit_m_appdomain(pf) != 0)
        {
            abort();
        }
    }

    /// <summary>
    /// Fills a list node: the next pointer goes at offset 0 and the facet pointer at offset 4, an
    /// 8-byte node that matches the size RegisterFacet asks for.
    /// </summary>
    internal static unsafe std._Fac_node* ConstructFacNode(std._Fac_node* return_value_buffer, std._Fac_node* _Nextarg,
        std.locale.facet* _Facptrarg)
    {
        *(std._Fac_node**)return_value_buffer = _Nextarg;
        *(std.locale.facet**)((IntPtr)return_value_buffer + 4) = _Facptrarg;
        return return_value_buffer;
    }

    /// <summary>
    /// Frees every node registered by RegisterFacet while holding the lock with id 0.
    /// </summary>
    internal static unsafe void _Fac_tidy_m()
    {
        // lockId 0 is passed to both LockitEnter and LockitLeave, so the enter and the leave
        // always name the same lock.
        int lockId = 0;
        bool locked = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // Taking the lock inside a constrained finally means that once LockitEnter
                // returns, locked is also set, so the outer finally always releases a lock it
                // holds.
                LockitEnter(lockId);
                locked = true;
            }

            // Pops nodes from the head until pc is null, leaving an empty list that RegisterFacet
            // will register again on its next call.
            while (pc != null)
            {
                std._Fac_node* node = pc;
                // The next pointer is read before the node is deleted, because the node's memory
                // is freed by DeleteFacNode.
                pc = *(std._Fac_node**)pc;
                DeleteFacNode(node, 1u);
            }
        }
        finally
        {
            // Releases the lock only when it was entered, so a failure before entry does not leave
            // a lock that was never held.
            if (locked)
            {
                LockitLeave(lockId);
            }
        }
    }

    /// <summary>
    /// Calls ady on the node, then frees it only if bit 0 of flags is set; _Fac_tidy_m passes 1, so
    /// the node is freed.
    /// </summary>
    internal static unsafe void* DeleteFacNode(std._Fac_node* t, uint flags)
    {
        ady(t);
        // For example, flags 0 runs ady alone, while flags 1 runs ady and then delete.
        if ((flags & 1) != 0)
        {
            delete(t);
        }

        // The pointer is returned even after delete, so with bit 0 set it must not be
        // dereferenced.
        return t;
    }

    /// <summary>
    /// Pushes a new node holding _Facptr onto the head of the list at pc.
    /// </summary>
    internal static unsafe void RegisterFacet(std.locale.facet* _Facptr)
    {
        // An empty list means no cleanup is queued yet, so _Fac_tidy_m is scheduled exactly when
        // the first node of a new list is added.
        if (pc == null)
        {
            _AtModuleExit_m(&_Fac_tidy_m);
        }

        // Allocates 8 bytes: a 4-byte next pointer followed by a 4-byte facet pointer, the same
        // layout as ConstructFacNode.
        std._Fac_node* ptr = (std._Fac_node*)@new(8u);
        bool flag = false;
        std._Fac_node* result;
        try
        {
            // A null allocation yields a null result instead of writing through a null pointer.
            if (ptr != null)
            {
                *(std._Fac_node**)ptr = pc;
                *(std.locale.facet**)((IntPtr)ptr + 4) = _Facptr;
                result = ptr;
            }
            else
            {
                result = null;
            }

            flag = true;
        }
        finally
        {
            // flag is set only after the node is filled, so the node is deleted only if an
            // exception escaped before that point.
            if (!flag)
            {
                delete(ptr);
            }
        }

        // The new node becomes the head; it links to the previous head at offset 0.
        pc = result;
    }

    /// <summary>
    /// Writes nothing and returns the destination pointer unchanged.
    /// </summary>
    [SpecialName]
    internal static unsafe std.ax* ConstructAx(std.ax* return_value_buffer, std.ax* __that)
    {
        return return_value_buffer;
    }

    /// <summary>
    /// Uses the module that defines b.ThisModule, so method tokens are resolved against this
    /// assembly's metadata.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(b.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the value passed in as a metadata method token rather than a callable address.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = GetThisModuleHandle();
        // The pointer is cast to int to get the token; ResolveMethodHandle throws if this module
        // has no method with that token.
        RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
        // GetFunctionPointer returns the native entry address of the resolved method, which
        // becomes the usable function pointer.
        IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }

    /// <summary>
    /// Passes the object at t to DestroyAtlModule, treating it as a CAtlModule.
    /// </summary>
    internal static unsafe void DestroyModule(ATL.fg* t)
    {
        DestroyAtlModule((ATL.CAtlModule*)t);
    }

    /// <summary>
    /// Reads the cancel flag stored as one byte at offset 12 of the progress object; any nonzero
    /// value counts as cancelled.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsCancelled(ProcessPluginProgress* t)
    {
        // The same byte is written by SetCancelled, so the two must keep the same offset.
        bool result = *(byte*)((IntPtr)t + 12) != 0;
        return result;
    }

    /// <summary>
    /// Raises an eUpdateProgress event with the given value and message, and returns true in every
    /// case, because RaisePluginEvent always returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ReportProgress(ProcessPluginProgress* t, float fValue, sbyte* szMessage)
    {
        // The progress object keeps the sender handle at offset 4 and the event handler handle at
        // offset 8; both slots must hold live handles or these reads fail.
        bool result = RaisePluginEvent(t, GetSender((jp*)((IntPtr)t + 4)), GetEventHandler((jq*)((IntPtr)t + 8)),
            CalneVio.AddinSync.IPluginEvent.EventType.eUpdateProgress, fValue, szMessage);
        return result;
    }

    /// <summary>
    /// Builds a PluginEventImpl and calls the handler synchronously; nothing is built when there is
    /// no handler.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool RaisePluginEvent(ProcessPluginProgress* t, object sender,
        CalneVio.AddinSync.IPluginManager.OnPluginEvent pluginEventHandler,
        CalneVio.AddinSync.IPluginEvent.EventType eventType, float fValue, sbyte* szMessage)
    {
        PluginEventImpl pluginEventImpl = null;
        // With a null handler the event is dropped, and the result is still true.
        if (pluginEventHandler != null)
        {
            pluginEventImpl = new PluginEventImpl(eventType);
            // new string(sbyte*) reads a null-terminated ANSI string; a null message leaves
            // Description unset.
            if (szMessage != null)
            {
                pluginEventImpl.Description = new string(szMessage);
            }

            pluginEventImpl.Value = fValue;
            // Any exception thrown by the handler propagates to the caller of this method.
            pluginEventHandler.Invoke(sender, pluginEventImpl);
        }

        // The result does not reflect whether a handler ran or what it did.
        bool result = true;
        return result;
    }

    /// <summary>
    /// Writes the cancel flag into the byte at offset 12, the same byte that IsCancelled reads.
    /// </summary>
    internal static unsafe void SetCancelled(ProcessPluginProgress* t, [MarshalAs(UnmanagedType.U1)] bool bCancelled)
    {
        *(bool*)((IntPtr)t + 12) = bCancelled;
    }

    /// <summary>
    /// Sends the content-protection state as an event value: true maps to 1 and false to 0, with no
    /// message attached.
    /// </summary>
    internal static unsafe void SetContentProtection(ProcessPluginProgress* t, [MarshalAs(UnmanagedType.U1)] bool enable)
    {
        float fValue;
        // The flag is encoded as a float because the event carries only a float Value and an
        // optional Description.
        if (enable)
        {
            fValue = 1f;
        }
        else
        {
            fValue = 0f;
        }

        RaisePluginEvent(t, GetSender((jp*)((IntPtr)t + 4)), GetEventHandler((jq*)((IntPtr)t + 8)),
            CalneVio.AddinSync.IPluginEvent.EventType.eContentProtectionEvent, fValue, null);
    }

    /// <summary>
    /// Device arrival callback; the body is empty, so the event has no effect.
    /// </summary>
    internal static unsafe void OnDeviceArrived(DesktopChannelCallback* t, desktop_device_connection.IDevice* device)
    {
    }

    /// <summary>
    /// Device removal callback; the body is empty, so the event has no effect.
    /// </summary>
    internal static unsafe void OnDeviceRemoved(DesktopChannelCallback* t, desktop_device_connection.IDevice* device)
    {
    }

    /// <summary>
    /// Does not touch the password buffer and always answers with dcerror_no_data_source.
    /// </summary>
    internal static unsafe desktop_device_connection.dcerror OnPasswordRequired(DesktopChannelCallback* t,
        desktop_device_connection.IDevice* device, desktop_device_connection.ITransportInstance* instance,
        uint attempts_remaining, uint max_attempts, a.je* password)
    {
        desktop_device_connection.dcerror result = desktop_device_connection.dcerror.dcerror_no_data_source;
        return result;
    }

    /// <summary>
    /// Pins nothing: GCHandle.Alloc makes a normal handle that keeps value reachable until
    /// FreeSenderHandle, and stores its 32-bit value in the first four bytes at t.
    /// </summary>
    internal static unsafe jp* CreateSenderHandle(jp* t, object value)
    {
        // Unlike the slots allocated with a null target, this handle holds value from the start.
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(value);
        *(int*)t = intPtr.ToInt32();
        return t;
    }

    /// <summary>
    /// Frees the sender handle and zeroes the slot; a later GetSender on the zeroed slot throws at
    /// the GCHandle cast.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeSenderHandle(jp* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)t = 0;
    }

    /// <summary>
    /// Returns the stored sender object; ReportProgress and SetContentProtection read it from
    /// offset 4.
    /// </summary>
    internal static unsafe object GetSender(jp* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        return gCHandle.Target;
    }

    /// <summary>
    /// Same handle pattern as CreateSenderHandle, holding the plugin event delegate so native code
    /// can keep it alive.
    /// </summary>
    internal static unsafe jq* CreateEventHandlerHandle(jq* t, CalneVio.AddinSync.IPluginManager.OnPluginEvent value)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(value);
        *(int*)t = intPtr.ToInt32();
        return t;
    }

    /// <summary>
    /// Frees the delegate handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeEventHandlerHandle(jq* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)t = 0;
    }

    /// <summary>
    /// Returns the stored delegate, or null if the handle's target is null, which RaisePluginEvent
    /// then treats as no handler.
    /// </summary>
    internal static unsafe CalneVio.AddinSync.IPluginManager.OnPluginEvent GetEventHandler(jq* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        return (CalneVio.AddinSync.IPluginManager.OnPluginEvent)gCHandle.Target;
    }

    /// <summary>
    /// Zeroes the 4-byte connection pointer slot so GetConnection returns null until the slot is
    /// filled.
    /// </summary>
    internal static unsafe jr* InitializeConnectionPointer(jr* t)
    {
        *(int*)t = 0;
        return t;
    }

    /// <summary>
    /// Reads the raw native connection pointer stored in the slot; no reference counting happens
    /// here.
    /// </summary>
    internal static unsafe desktop_device_connection.IDesktopChannelConnection* GetConnection(jr* t)
    {
        desktop_device_connection.IDesktopChannelConnection* result =
            *(desktop_device_connection.IDesktopChannelConnection**)t;
        return result;
    }

    /// <summary>
    /// Returns the slot's own address, so a native call can write a connection pointer straight
    /// into it.
    /// </summary>
    internal static unsafe desktop_device_connection.IDesktopChannelConnection** GetConnectionAddress(jr* t)
    {
        desktop_device_connection.IDesktopChannelConnection** result =
            (desktop_device_connection.IDesktopChannelConnection**)t;
        return result;
    }

    /// <summary>
    /// Compares pointer identity only, not the connections' contents.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsSameConnection(jr* t, desktop_device_connection.IDesktopChannelConnection* pT)
    {
        bool result = *(desktop_device_connection.IDesktopChannelConnection**)t == pT;
        return result;
    }

    /// <summary>
    /// The packet object lives in the handle slot at offset 32 of the wrapper.
    /// </summary>
    internal static unsafe void ResetPacket(IManagedDesktopChannelPacket* t)
    {
        GetPacket((msclr.lf*)((IntPtr)t + 32)).Reset();
    }

    /// <summary>
    /// Maps the managed packet type onto the native type.
    /// </summary>
    internal static unsafe desktop_device_connection.IDesktopChannelPacket.packet_type GetPacketType(IManagedDesktopChannelPacket* t)
    {
        desktop_device_connection.IDesktopChannelPacket.packet_type result;
        // Only eApplication counts as a data packet; every other managed type becomes
        // packet_type_control.
        if (GetPacket((msclr.lf*)((IntPtr)t + 32)).Type == CalneVio.Services.Device.DesktopChannel.PacketType.eApplication)
        {
            result = desktop_device_connection.IDesktopChannelPacket.packet_type.packet_type_data;
        }
        else
        {
            result = desktop_device_connection.IDesktopChannelPacket.packet_type.packet_type_control;
        }

        return result;
    }

    internal static unsafe uint GetPacketLength(IManagedDesktopChannelPacket* t)
    {
        uint length = GetPacket((msclr.lf*)((IntPtr)t + 32)).Length;
        return length;
    }

    /// <summary>
    /// Returns the packet's data pointer, or null for anything that is not a data packet.
    /// </summary>
    internal static unsafe byte* GetPacketData(IManagedDesktopChannelPacket* t)
    {
        byte* result;
        // The type test comes first, so control packets never expose the pointer at offset 36.
        if (GetPacket((msclr.lf*)((IntPtr)t + 32)).Type != CalneVio.Services.Device.DesktopChannel.PacketType.eApplication)
        {
            result = null;
        }
        else
        {
            // The data pointer is stored directly at offset 36, next to the packet handle at
            // offset 32.
            result = *(byte**)((IntPtr)t + 36);
        }

        return result;
    }

    /// <summary>
    /// Returns the packet's Reply value unchanged.
    /// </summary>
    internal static unsafe ushort GetPacketReply(IManagedDesktopChannelPacket* t)
    {
        ushort reply = GetPacket((msclr.lf*)((IntPtr)t + 32)).Reply;
        return reply;
    }

    /// <summary>
    /// Returns the packet's IsComplete value unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsPacketComplete(IManagedDesktopChannelPacket* t)
    {
        bool isComplete = GetPacket((msclr.lf*)((IntPtr)t + 32)).IsComplete;
        return isComplete;
    }

    /// <summary>
    /// Returns the packet's current Offset unchanged.
    /// </summary>
    internal static unsafe uint GetPacketOffset(IManagedDesktopChannelPacket* t)
    {
        uint offset = GetPacket((msclr.lf*)((IntPtr)t + 32)).Offset;
        return offset;
    }

    /// <summary>
    /// Moves the read position, either from the start or from the current offset depending on
    /// from_beginning.
    /// </summary>
    internal static unsafe desktop_device_connection.dcerror SeekPacket(IManagedDesktopChannelPacket* t, uint position,
        [MarshalAs(UnmanagedType.U1)] bool from_beginning)
    {
        desktop_device_connection.dcerror result;
        // Seeking is allowed only on data packets; any other type is logged and rejected with
        // dcerror_invalid_parameters.
        if (GetPacket((msclr.lf*)((IntPtr)t + 32)).Type != CalneVio.Services.Device.DesktopChannel.PacketType.eApplication)
        {
            object[] array = new object[0];
            LogService.Logger.ErrorFormat("[IManagedDesktopChannelPacket::seek] Attempting to seek on non data packet.",
                array);
            result = desktop_device_connection.dcerror.dcerror_invalid_parameters;
        }
        else
        {
            // The managed Seek result is cast numerically to dcerror, so the two sets of error
            // codes must share values.
            result = (desktop_device_connection.dcerror)(int)GetPacket((msclr.lf*)((IntPtr)t + 32)).Seek(position, from_beginning);
        }

        return result;
    }

    /// <summary>
    /// Opens a managed desktop channel for the device held at offset 32 and stores it at offset 36.
    /// </summary>
    internal static unsafe void Connect(IManagedDesktopChannelConnection* t)
    {
        LogService.Logger.InfoFormat("[IManagedDesktopChannelConnection::Connect|{0}] Connecting to device.",
            GetDeviceInstance((msclr.lh*)((IntPtr)t + 32)).PIN);
        // The event handler is built from the device and the int at offset 48 and stored at offset
        // 40 before the channel is requested, because GetDesktopChannel receives that stored
        // handler.
        SetChannelEventHandler((msclr.lj*)((IntPtr)t + 40),
            new DesktopChannelEventHandler(GetDevice((msclr.lh*)((IntPtr)t + 32)), *(int*)((IntPtr)t + 48)));
        try
        {
            // Uses the context object at offset 44 together with the handler; the channel slot
            // must already exist for SetChannel to store the result.
            SetChannel((msclr.li*)((IntPtr)t + 36),
                GetDeviceInstance((msclr.lh*)((IntPtr)t + 32)).GetDesktopChannel(
                    GetContext((msclr.lk*)((IntPtr)t + 44)),
                    (CalneVio.Services.Device.DesktopChannel.IDesktopChannelEventHandler)GetChannelEventHandler((msclr.lj*)((IntPtr)t + 40))));
        }
        catch (Exception ex)
        {
            LogService.Logger.Error(
                (object)string.Format("[IManagedDesktopChannelConnection::Connect|{0}] Error occured acquiring device connection.",
                    GetDeviceInstance((msclr.lh*)((IntPtr)t + 32)).PIN), ex);
            // Rethrows after logging, so Connect's caller sees the original exception; the channel
            // slot is not set in that case.
            throw;
        }
    }

    /// <summary>
    /// Logs and then disconnects the stored channel; the channel slot must already hold a channel,
    /// or the call fails.
    /// </summary>
    internal static unsafe void Disconnect(IManagedDesktopChannelConnection* t)
    {
        LogService.Logger.InfoFormat("[IManagedDesktopChannelConnection::disconnect|{0}] Disconnecting from device.",
            GetDeviceInstance((msclr.lh*)((IntPtr)t + 32)).PIN);
        GetChannelInstance((msclr.li*)((IntPtr)t + 36)).Disconnect();
    }

    /// <summary>
    /// Copies the native buffer into a managed array and sends it over the stored channel,
    /// returning the channel's status as a dcerror.
    /// </summary>
    internal static unsafe desktop_device_connection.dcerror Send(IManagedDesktopChannelConnection* t, byte protocol, byte* buffer, uint length)
    {
        desktop_device_connection.dcerror result;
        byte[] array = null;
        try
        {
            // length is a byte count. A value above int.MaxValue makes the array allocation or the
            // copy throw, and the catch below turns that into dcerror_no_data_source.
            array = new byte[length];
            // Marshal.Copy reads exactly length bytes from buffer, so buffer must hold at least
            // that many.
            Marshal.Copy((IntPtr)buffer, array, 0, (int)length);
            result = (desktop_device_connection.dcerror)(int)GetChannelInstance((msclr.li*)((IntPtr)t + 36)).Send(protocol, array);
            // A non-success status is logged with the device PIN but is still returned as is.
            if (result != desktop_device_connection.dcerror.dcerror_no_error)
            {
                LogService.Logger.ErrorFormat(
                    "[IManagedDesktopChannelConnection::send|{0}] Channel Send failed. Error: {1}",
                    GetDeviceInstance((msclr.lh*)((IntPtr)t + 32)).PIN, (int)result);
            }

            return result;
        }
        catch (Exception ex)
        {
            LogService.Logger.ErrorFormat(
                "[IManagedDesktopChannelConnection::send|{0}] Fatal error in sending data to device",
                GetDeviceInstance((msclr.lh*)((IntPtr)t + 32)).PIN);
            LogService.Logger.Error((object)"Exception:", ex);
        }

        // Reached only after an exception; the failure is reported as dcerror_no_data_source.
        desktop_device_connection.dcerror failure = desktop_device_connection.dcerror.dcerror_no_data_source;
        return failure;
    }

    /// <summary>
    /// Sends a reply code over the stored channel, with the same logging and exception handling as
    /// Send.
    /// </summary>
    internal static unsafe desktop_device_connection.dcerror SendReply(IManagedDesktopChannelConnection* t, ushort reply)
    {
        desktop_device_connection.dcerror dcerror;
        try
        {
            // The managed status is cast numerically to dcerror.
            dcerror = (desktop_device_connection.dcerror)(int)GetChannelInstance((msclr.li*)((IntPtr)t + 36)).SendReply(reply);
            if (dcerror != desktop_device_connection.dcerror.dcerror_no_error)
            {
                LogService.Logger.ErrorFormat(
                    "[IManagedDesktopChannelConnection::send_reply|{0}] Channel SendReply failed. Error: {1}",
                    GetDeviceInstance((msclr.lh*)((IntPtr)t + 32)).PIN, (int)dcerror);
            }

            return dcerror;
        }
        catch (Exception ex)
        {
            // Exceptions are logged and absorbed, then reported as dcerror_no_data_source.
            LogService.Logger.ErrorFormat(
                "[IManagedDesktopChannelConnection::send_reply|{0}] Fatal error in sending reply to device",
                GetDeviceInstance((msclr.lh*)((IntPtr)t + 32)).PIN);
            LogService.Logger.Error((object)"Exception:", ex);
        }

        // Reached only after an exception from the channel call.
        desktop_device_connection.dcerror result = desktop_device_connection.dcerror.dcerror_no_data_source;
        return result;
    }

    /// <summary>
    /// Asks the channel for the core application version and copies it out only on success.
    /// </summary>
    internal static unsafe desktop_device_connection.dcerror GetCoreAppVersion(IManagedDesktopChannelConnection* t, ushort* version)
    {
        ushort coreVersion = 0;
        // Unlike Send and SendReply, this call has no try block, so channel exceptions propagate
        // to the caller.
        desktop_device_connection.dcerror dcerror =
            (desktop_device_connection.dcerror)(int)GetChannelInstance((msclr.li*)((IntPtr)t + 36)).CoreApplicationVersion(ref coreVersion);
        desktop_device_connection.dcerror result;
        // On failure, *version keeps whatever the caller put there.
        if (dcerror != desktop_device_connection.dcerror.dcerror_no_error)
        {
            LogService.Logger.ErrorFormat(
                "[IManagedDesktopChannelConnection::get_core_app_version|{0}] Channel CoreApplicationVersion failed. Error: {1}",
                GetDeviceInstance((msclr.lh*)((IntPtr)t + 32)).PIN, (int)dcerror);
            result = dcerror;
        }
        else
        {
            *version = coreVersion;
            result = dcerror;
        }

        return result;
    }

    /// <summary>
    /// Looks up a protocol's numeric id by name and copies it to *id only on success.
    /// </summary>
    internal static unsafe desktop_device_connection.dcerror GetProtocolId(IManagedDesktopChannelConnection* t, sbyte* protocol, byte* id)
    {
        desktop_device_connection.dcerror dcerror;
        // The protocol name is read as a null-terminated ANSI string, so protocol must not be
        // null.
        string protocolName = new string(protocol);
        byte protocolId = 0;
        // protocolId starts at 0, but that value reaches the caller only when the lookup succeeds.
        dcerror = (desktop_device_connection.dcerror)(int)GetChannelInstance((msclr.li*)((IntPtr)t + 36)).GetProtocolId(protocolName, ref protocolId);
        desktop_device_connection.dcerror result;
        if (dcerror != desktop_device_connection.dcerror.dcerror_no_error)
        {
            LogService.Logger.ErrorFormat(
                "[IManagedDesktopChannelConnection::get_protocol_id|{0}] Channel GetProtocolId failed. Error: {1}",
                GetDeviceInstance((msclr.lh*)((IntPtr)t + 32)).PIN, (int)dcerror);
            result = dcerror;
        }
        else
        {
            *id = protocolId;
            result = dcerror;
        }

        return result;
    }

    /// <summary>
    /// Returns the stored channel's IsConnected value.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsConnected(IManagedDesktopChannelConnection* t)
    {
        bool isConnected = GetChannelInstance((msclr.li*)((IntPtr)t + 36)).IsConnected;
        return isConnected;
    }

    /// <summary>
    /// Writes nothing to max_packet_size and always returns dcerror_invalid_handle.
    /// </summary>
    internal static unsafe desktop_device_connection.dcerror GetMaxPacketSize(IManagedDesktopChannelConnection* t, uint* max_packet_size)
    {
        desktop_device_connection.dcerror result = desktop_device_connection.dcerror.dcerror_invalid_handle;
        return result;
    }

    /// <summary>
    /// Writes nothing to device and always returns dcerror_invalid_handle.
    /// </summary>
    internal static unsafe desktop_device_connection.dcerror GetNativeDevice(IManagedDesktopChannelConnection* t,
        desktop_device_connection.IDevice** device)
    {
        desktop_device_connection.dcerror result = desktop_device_connection.dcerror.dcerror_invalid_handle;
        return result;
    }

    /// <summary>
    /// The count at offset 4 is guarded by the critical section at offset 8; the method increments
    /// it and returns the new value, for example 1 becomes 2 and 2 is returned.
    /// </summary>
    internal static unsafe uint IncrementReferenceCount(le* t)
    {
        uint result = 0;
        // The section must already be initialized before this call.
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)((IntPtr)t + 8));
        *(int*)((IntPtr)t + 4) = *(int*)((IntPtr)t + 4) + 1;
        // The value is read back while the section is still held, so the caller gets the count
        // produced by this increment and not one changed by another thread in between.
        result = (uint)*(int*)((IntPtr)t + 4);
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((IntPtr)t + 8));
        uint count = result;
        return count;
    }

    /// <summary>
    /// Allocates an empty handle slot for a packet; SetPacket fills it later.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe msclr.lf* CreatePacketHandle(msclr.lf* t)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)t = intPtr.ToInt32();
        return t;
    }

    /// <summary>
    /// Frees the packet handle and zeroes the slot; a later GetPacket then throws at the cast.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreePacketHandle(msclr.lf* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)t = 0;
    }

    /// <summary>
    /// Replaces the stored packet without reallocating the handle, so the slot value stays the
    /// same.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe msclr.lf* SetPacket(msclr.lf* t,
        CalneVio.Services.Device.DesktopChannel.IDesktopChannelPacket value)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Target = value;
        return t;
    }

    /// <summary>
    /// Every packet accessor above reads through this method from offset 32.
    /// </summary>
    internal static unsafe CalneVio.Services.Device.DesktopChannel.IDesktopChannelPacket GetPacket(msclr.lf* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        return (CalneVio.Services.Device.DesktopChannel.IDesktopChannelPacket)gCHandle.Target;
    }

    /// <summary>
    /// Same counting scheme as the other IncrementReferenceCount: the count at offset 4, guarded by
    /// the critical section at offset 8, with the new value returned.
    /// </summary>
    internal static unsafe uint IncrementReferenceCount(lg* t)
    {
        uint result = 0;
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)((IntPtr)t + 8));
        *(int*)((IntPtr)t + 4) = *(int*)((IntPtr)t + 4) + 1;
        result = (uint)*(int*)((IntPtr)t + 4);
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((IntPtr)t + 8));
        uint count = result;
        return count;
    }

    /// <summary>
    /// Allocates an empty device slot; SetDevice must store a device before Connect or the send
    /// methods read its PIN.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe msclr.lh* CreateDeviceHandle(msclr.lh* t)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)t = intPtr.ToInt32();
        return t;
    }

    /// <summary>
    /// Frees the device handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeDeviceHandle(msclr.lh* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)t = 0;
    }

    /// <summary>
    /// Changes the handle's target in place.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe msclr.lh* SetDevice(msclr.lh* t, CalneVio.Services.Device.IDevice value)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Target = value;
        return t;
    }

    /// <summary>
    /// Returns the stored device, or null if none has been set yet.
    /// </summary>
    internal static unsafe CalneVio.Services.Device.IDevice GetDevice(msclr.lh* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        return (CalneVio.Services.Device.IDevice)gCHandle.Target;
    }

    /// <summary>
    /// Reads the same slot as GetDevice; the connection methods use it to log the device PIN.
    /// </summary>
    internal static unsafe CalneVio.Services.Device.IDevice GetDeviceInstance(msclr.lh* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        return (CalneVio.Services.Device.IDevice)gCHandle.Target;
    }

    /// <summary>
    /// Allocates an empty channel slot; Connect fills it through SetChannel.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe msclr.li* CreateChannelHandle(msclr.li* t)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)t = intPtr.ToInt32();
        return t;
    }

    /// <summary>
    /// Frees the channel handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeChannelHandle(msclr.li* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)t = 0;
    }

    /// <summary>
    /// Changes the handle's target in place.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe msclr.li* SetChannel(msclr.li* t,
        CalneVio.Services.Device.DesktopChannel.IDesktopChannel value)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Target = value;
        return t;
    }

    /// <summary>
    /// Returns the stored channel, or null before Connect succeeds.
    /// </summary>
    internal static unsafe CalneVio.Services.Device.DesktopChannel.IDesktopChannel GetChannel(msclr.li* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        return (CalneVio.Services.Device.DesktopChannel.IDesktopChannel)gCHandle.Target;
    }

    /// <summary>
    /// Reads the same slot as GetChannel; the send, reply, version and protocol calls fail if it is
    /// still empty.
    /// </summary>
    internal static unsafe CalneVio.Services.Device.DesktopChannel.IDesktopChannel GetChannelInstance(msclr.li* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        return (CalneVio.Services.Device.DesktopChannel.IDesktopChannel)gCHandle.Target;
    }

    /// <summary>
    /// Allocates an empty slot for the channel event handler that Connect creates.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe msclr.lj* CreateChannelEventHandlerHandle(msclr.lj* t)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)t = intPtr.ToInt32();
        return t;
    }

    /// <summary>
    /// Frees the handler handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeChannelEventHandlerHandle(msclr.lj* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)t = 0;
    }

    /// <summary>
    /// Holding the handler here keeps it reachable for as long as the channel may call it.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe msclr.lj* SetChannelEventHandler(msclr.lj* t, DesktopChannelEventHandler value)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Target = value;
        return t;
    }

    /// <summary>
    /// Connect casts this result to IDesktopChannelEventHandler when it requests the channel.
    /// </summary>
    internal static unsafe DesktopChannelEventHandler GetChannelEventHandler(msclr.lj* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        return (DesktopChannelEventHandler)gCHandle.Target;
    }

    /// <summary>
    /// Allocates an empty slot for the context object passed to GetDesktopChannel.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe msclr.lk* CreateContextHandle(msclr.lk* t)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)t = intPtr.ToInt32();
        return t;
    }

    /// <summary>
    /// Frees the context handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeContextHandle(msclr.lk* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(int*)t = 0;
    }

    /// <summary>
    /// Stores the context object in place; any object is accepted.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe msclr.lk* SetContext(msclr.lk* t, object value)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Target = value;
        return t;
    }

    /// <summary>
    /// Returns the stored context, or null if none was set.
    /// </summary>
    internal static unsafe object GetContext(msclr.lk* t)
    {
        IntPtr intPtr = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)intPtr;
        return gCHandle.Target;
    }
}
