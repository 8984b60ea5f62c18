/*
 * Runs the managed side of native C runtime startup and shutdown for this module, and supplies
 * copy, initialise and destroy helpers for the device agent's native structs. LoadNativeModule
 * counts the module in afi and keeps a stage message in a GCHandle slot, so a failure can be
 * reported with the step where loading stopped. OnDomainUnload and FinishUnloadAttempt undo that
 * count and call brv when it reaches zero. A reference-counted shared object (FiberCount) backs
 * the monitor helpers and the at-exit table setup. The struct helpers read fixed byte offsets
 * through 32-bit ints, and each Destroy* helper frees memory only when the low bit of delete_how
 * is set.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using std;

internal partial class Module1
{
	/// <summary>
	/// uint.MaxValue is the value these checks treat as "no DllMain reason recorded"; any other
	/// value counts as set.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasDllMainReason()
	{
		int num = ((__native_dllmain_reason != uint.MaxValue) ? 1 : 0);
		return num != 0;
	}

	/// <summary>
	/// True only when the recorded reason is 1; an unset reason (uint.MaxValue) gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllMainProcessAttach()
	{
		int num = ((__native_dllmain_reason == 1) ? 1 : 0);
		return num != 0;
	}

	/// <summary>
	/// Same test as the attach check, but for a recorded reason of 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllMainProcessDetach()
	{
		int num = ((__native_dllmain_reason == 0) ? 1 : 0);
		return num != 0;
	}

	/// <summary>
	/// Same sentinel test as HasDllMainReason, applied to the vcclrit reason.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasVcclritReason()
	{
		int num = ((__native_vcclrit_reason != uint.MaxValue) ? 1 : 0);
		return num != 0;
	}

	/// <summary>
	/// True in three cases, tested in order: no DllMain reason recorded, a vcclrit reason recorded,
	/// or a DllMain reason that is neither 1 nor 0. Example: a DllMain reason of 1 with vcclrit
	/// unset reaches the last test and returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeRuntimeUnset()
	{
		int num = ((__native_dllmain_reason != uint.MaxValue) ? 1 : 0);
		if (num == 0)
		{
			return true;
		}
		int num2 = ((__native_vcclrit_reason != uint.MaxValue) ? 1 : 0);
		if (num2 != 0)
		{
			return true;
		}
		int num3 = ((__native_dllmain_reason != 1 && __native_dllmain_reason != 0) ? 1 : 0);
		return num3 != 0;
	}

	/// <summary>
	/// Always returns 0; the cookie argument is not read.
	/// </summary>
	internal unsafe static int KeepCookieAlive(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when bra() holds and aff is clear, or when brb() holds, afh is clear and native startup
	/// is still uninitialized. ShutdownNativeRuntime clears both aff and afh.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CanRunNativeExit()
	{
		int num = ((bra() && !aff) || (brb() && !afh && __native_startup_state == __enative_startup_state.uninitialized) ? 1 : 0);
		return num != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessExiting()
	{
		return afg;
	}

	/// <summary>
	/// With RetryCount at 0, OnDomainUnload does nothing.
	/// </summary>
	internal static void ResetExitCounter()
	{
		RetryCount = 0;
	}

	/// <summary>
	/// Putting ProgressIndex back to 0 lets the one-shot exchange in OnDomainUnload fire again.
	/// </summary>
	internal static void ResetExitGuard()
	{
		ProgressIndex = 0;
	}

	internal static void ClearExitFlag()
	{
		IsInitialized = false;
	}

	/// <summary>
	/// Each of these four setters puts one progress field back to the uninitialized state.
	/// </summary>
	internal static void ResetFirstProgressState()
	{
		LastProgress = b.Progress.State.uninitialized;
	}

	internal static void ResetSecondProgressState()
	{
		NextProgress = b.Progress.State.uninitialized;
	}

	internal static void ResetThirdProgressState()
	{
		FinalProgress = b.Progress.State.uninitialized;
	}

	internal static void ResetFourthProgressState()
	{
		CurrentProgress = b.Progress.State.uninitialized;
	}

	/// <summary>
	/// Stores the failure message in the slot before calling bre, so a handler that reads the slot
	/// with GetGCHandleTarget after a throw reports this stage.
	/// </summary>
	internal unsafe static void ReportDefaultDomainLoadFailure(b.LanguageSupport* A_0)
	{
		SetGCHandleTarget((NativeHandleSlot*)A_0, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		bre();
	}

	/// <summary>
	/// Sets the stage message first and then subscribes OnDomainUnload through eff, so a failure
	/// during subscription is reported with this message.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadEvents(b.LanguageSupport* A_0)
	{
		SetGCHandleTarget((NativeHandleSlot*)A_0, "The C++ module failed to load during registration for the unload events.\n");
		eff(new EventHandler(OnDomainUnload));
	}

	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Order matters here. The exit callback runs before any flag is cleared, and _cexit runs only
	/// when afq is set. After _cexit, startup state returns to uninitialized, and with afh cleared
	/// at the end the brb branch of CanRunNativeExit can pass again. Always returns 0.
	/// </summary>
	internal unsafe static int ShutdownNativeRuntime(void* cookie)
	{
		_exit_callback();
		aff = false;
		if (afq)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.uninitialized;
			afq = false;
		}
		afh = false;
		return 0;
	}

	/// <summary>
	/// Runs its body at most once per arming: RetryCount must be non-zero and the exchange must
	/// move ProgressIndex from 0 to 1, so a second unload event finds 1 and returns.
	/// </summary>
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnDomainUnload(object source, EventArgs arguments)
	{
		if (RetryCount != 0 && Interlocked.Exchange(ref ProgressIndex, 1) == 0)
		{
			// The decrement result is captured before the callback, so only the caller that took
			// afi to zero calls brv, and it does so after the callback. Example: afi at 1 becomes
			// 0, and brv runs.
			int num = Interlocked.Decrement(ref afi);
			bool num2 = num == 0;
			_app_exit_callback();
			if (num2)
			{
				brv();
			}
		}
	}

	/// <summary>
	/// Undoes the afi increment that LoadNativeModule made before a failed load. Any exception
	/// thrown by this cleanup goes to efe together with the original load exception, or with null
	/// for a non-Exception throw.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void FinishUnloadAttempt(b.LanguageSupport* A_0, Exception innerException)
	{
		try
		{
			int num = Interlocked.Decrement(ref afi);
			int num2 = ((num == 0) ? 1 : 0);
			RunAppExitCallback();
			if (num2 != 0)
			{
				brv();
			}
		}
		catch (Exception ex)
		{
			efe(innerException, ex);
		}
		catch
		{
			efe(innerException, null);
		}
	}

	/// <summary>
	/// Sets the generic failure message, counts the module in afi, then calls brs. The increment
	/// sits in the finally of an empty try inside a constrained region, so an asynchronous abort
	/// cannot separate it from setting flag. The handlers then use flag to decide whether the count
	/// must be undone.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void LoadNativeModule(b.LanguageSupport* A_0)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetGCHandleTarget((NativeHandleSlot*)A_0, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref afi);
				flag = true;
			}
			brs(A_0);
		}
		catch (Exception ex)
		{
			// Undo the count only if it was taken, then report through efc with whatever stage
			// message the slot holds at that moment.
			if (flag)
			{
				FinishUnloadAttempt(A_0, ex);
			}
			efc(GetGCHandleTarget((NativeHandleSlot*)A_0), ex);
		}
		catch
		{
			if (flag)
			{
				FinishUnloadAttempt(A_0, null);
			}
			efc(GetGCHandleTarget((NativeHandleSlot*)A_0), (Exception)null);
		}
	}

	/// <summary>
	/// Gives the support object its GCHandle slot. This must run before any Set/GetGCHandleTarget
	/// call on the object; FreeNativeHandle releases the slot.
	/// </summary>
	internal unsafe static b.LanguageSupport* InitNativeHandle(b.LanguageSupport* A_0)
	{
		AllocGCHandleSlot((NativeHandleSlot*)A_0);
		return A_0;
	}

	internal unsafe static void FreeNativeHandle(b.LanguageSupport* A_0)
	{
		FreeGCHandleSlot((NativeHandleSlot*)A_0);
	}

	/// <summary>
	/// Allocates a handle with no target and stores its value in the first 4 bytes of the slot as
	/// an int.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static NativeHandleSlot* AllocGCHandleSlot(NativeHandleSlot* A_0)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)A_0 = (int)intPtr.ToPointer();
		return A_0;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot, so later reads see 0 instead of a freed handle value.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void FreeGCHandleSlot(NativeHandleSlot* A_0)
	{
		IntPtr intPtr = new IntPtr(*(int*)A_0);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)A_0 = 0;
	}

	/// <summary>
	/// Replaces the handle's target with the message; the handle keeps the string reachable until
	/// it is replaced or freed. Returns the slot for chaining.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static NativeHandleSlot* SetGCHandleTarget(NativeHandleSlot* A_0, string A_1)
	{
		IntPtr intPtr = new IntPtr(*(int*)A_0);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = A_1;
		return A_0;
	}

	/// <summary>
	/// Casts the target to string, so the slot must only ever hold a string or a null target; a
	/// null target comes back as null.
	/// </summary>
	internal unsafe static string GetGCHandleTarget(NativeHandleSlot* A_0)
	{
		IntPtr intPtr = new IntPtr(*(int*)A_0);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (string)gCHandle.Target;
	}

	/// <summary>
	/// Copies nothing and returns the destination, like the other empty Assign* helpers below.
	/// </summary>
	[SpecialName]
	internal unsafe static _Container_base_aux* AssignContainerBase(_Container_base_aux* A_0, _Container_base_aux* A_1)
	{
		return A_0;
	}

	/// <summary>
	/// Both message getters read the std string stored at offset 12 of the exception object and
	/// return its character pointer through efk.
	/// </summary>
	internal unsafe static sbyte* GetLogicErrorMessage(logic_error* A_0)
	{
		sbyte* ptr = efk((StdString*)((int)A_0 + 12));
		return ptr;
	}

	internal unsafe static sbyte* GetRuntimeErrorMessage(runtime_error* A_0)
	{
		sbyte* ptr = efk((StdString*)((int)A_0 + 12));
		return ptr;
	}

	/// <summary>
	/// Registers pf for this app domain's exit; a non-zero result from registration ends the
	/// process through abort.
	/// </summary>
	internal unsafe static void _AtModuleExit_m(delegate*<void> pf)
	{
		int num = _atexit_m_appdomain(pf);
		if (num != 0)
		{
			abort();
		}
	}

	/// <summary>
	/// A node is two 4-byte words: the next node at offset 0 and the facet at offset 4, the same
	/// layout RegisterFacet writes.
	/// </summary>
	internal unsafe static _Fac_node* InitFacetNode(_Fac_node* A_0, _Fac_node* A_1, locale.facet* A_2)
	{
		*(int*)A_0 = (int)A_1;
		*(int*)((int)A_0 + 4) = (int)A_2;
		return A_0;
	}

	/// <summary>
	/// Destroys every registered facet node. efm(num) runs in the finally of an empty try, so an
	/// asynchronous abort cannot skip it, and flag ensures efn(num) in the outer finally runs only
	/// if efm did.
	/// </summary>
	internal unsafe static void _Fac_tidy_m()
	{
		int num = 0;
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				efm(num);
				flag = true;
			}
			while (ahm != null)
			{
				// The head moves forward before the node is destroyed, because the next pointer
				// lives in the node's first word. Example: with list A then B, the head moves to B
				// and then A is destroyed.
				_Fac_node* ptr = ahm;
				ahm = (_Fac_node*)(*(int*)ahm);
				DestroyFacetNode(ptr, 1u);
			}
		}
		finally
		{
			if (flag)
			{
				efn(num);
			}
		}
	}

	/// <summary>
	/// Runs bsy on the node, then frees it only when the low bit of delete_how is set; returns the
	/// same pointer either way.
	/// </summary>
	internal unsafe static void* DestroyFacetNode(_Fac_node* A_0, uint delete_how)
	{
		bsy(A_0);
		if ((delete_how & 1) != 0)
		{
			delete((void*)A_0);
		}
		return (void*)A_0;
	}

	/// <summary>
	/// Pushes the facet onto the front of the ahm list in a new 8-byte node. The first push onto an
	/// empty list also registers _Fac_tidy_m for module exit, so after a tidy empties the list, the
	/// next push registers it again.
	/// </summary>
	internal unsafe static void RegisterFacet(locale.facet* A_0)
	{
		if (ahm == null)
		{
			_AtModuleExit_m(&_Fac_tidy_m);
		}
		_Fac_node* ptr = (_Fac_node*)@new(8u);
		bool flag = false;
		_Fac_node* ptr2;
		try
		{
			if (ptr != null)
			{
				*(int*)ptr = (int)ahm;
				*(int*)((int)ptr + 4) = (int)A_0;
				ptr2 = ptr;
				flag = true;
			}
			else
			{
				ptr2 = null;
				flag = true;
			}
		}
		finally
		{
			// flag stays false only if the try left early by an exception; in that case the fresh
			// node is freed here.
			if (!flag)
			{
				delete((void*)ptr);
			}
		}
		ahm = ptr2;
	}

	[SpecialName]
	internal unsafe static StdCopyable* AssignMemberHolder(StdCopyable* A_0, StdCopyable* A_1)
	{
		return A_0;
	}

	/// <summary>
	/// Wraps FiberData as a GCHandle when it is set, and returns null otherwise.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static ValueType GetSharedHandleValue()
	{
		if (FiberData != null)
		{
			IntPtr intPtr = new IntPtr(FiberData);
			return GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}

	/// <summary>
	/// Clears FiberData before handing the value to btf.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void SetSharedHandleValue(object value)
	{
		FiberData = null;
		btf(value);
	}

	/// <summary>
	/// True when btg returns a non-null object; EnsureSharedHandle and the Try* monitor helpers
	/// branch on this.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasSharedHandleTarget()
	{
		int num = ((btg() != null) ? 1 : 0);
		return num != 0;
	}

	/// <summary>
	/// Reference-counts the shared object. When none exists, a fresh object is installed through
	/// btf and FiberCount restarts at 0; every call then adds one. Example: the first call goes 0
	/// then 1, and a second call gives 2.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void EnsureSharedHandle()
	{
		if (!HasSharedHandleTarget())
		{
			object value = new object();
			FiberData = null;
			btf(value);
			FiberCount = 0;
		}
		FiberCount = FiberCount + 1;
	}

	/// <summary>
	/// Each exit pairs with one EnsureSharedHandle call, and the call that brings FiberCount to 0
	/// runs bth. LeaveSharedScope does the same thing.
	/// </summary>
	[DebuggerStepThrough]
	internal static void ExitSharedScope()
	{
		FiberCount--;
		if (FiberCount == 0)
		{
			bth();
		}
	}

	/// <summary>
	/// Locks the shared object. A null object from btg makes Monitor.Enter throw
	/// ArgumentNullException; the Try* forms avoid this by checking first.
	/// </summary>
	[DebuggerStepThrough]
	internal static void EnterSharedMonitor()
	{
		Monitor.Enter(btg());
	}

	[DebuggerStepThrough]
	internal static void ExitSharedMonitor()
	{
		Monitor.Exit(btg());
	}

	/// <summary>
	/// Returns whether the lock was taken, so a caller should release it with TryExitSharedMonitor
	/// only when this returned true.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterSharedMonitor()
	{
		bool result = false;
		if (HasSharedHandleTarget())
		{
			Monitor.Enter(btg());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitSharedMonitor()
	{
		bool result = false;
		if (HasSharedHandleTarget())
		{
			Monitor.Exit(btg());
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Takes a reference on the shared object and reports whether it now exists; the at-exit table
	/// setup below proceeds only on true.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureAndCheckShared()
	{
		EnsureSharedHandle();
		return HasSharedHandleTarget();
	}

	[DebuggerStepThrough]
	internal static void LeaveSharedScope()
	{
		FiberCount--;
		if (FiberCount == 0)
		{
			bth();
		}
	}

	/// <summary>
	/// Builds an empty exit table. The 128 bytes from the global heap hold 32 entries of 4 bytes
	/// each (128 / 4 = 32). Begin and end both point at the encoded start, and aiy records the
	/// capacity. Returns 1 on success and 0 when no shared object exists.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		bool flag = true;
		int result = 0;
		if (EnsureAndCheckShared() == flag)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			aiz = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			aja = aiz;
			aiy = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same table setup for the app-domain list, but it returns 1 even when the shared-object check
	/// fails and no table is built.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		bool flag = true;
		if (EnsureAndCheckShared() == flag)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	/// <summary>
	/// Handle of the module that defines b.ThisModule, used to resolve metadata tokens.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(b.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the pointer's value as a metadata method token, resolves it in this module, and
	/// returns the method's native entry point as a callable pointer.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		RuntimeMethodHandle runtimeMethodHandle = default(RuntimeMethodHandle);
		IntPtr intPtr = default(IntPtr);
		ModuleHandle moduleHandle = GetThisModuleHandle();
		runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
		intPtr = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)intPtr.ToPointer();
	}

	/// <summary>
	/// Copies through CopyEncodingTag and returns the destination.
	/// </summary>
	[SpecialName]
	internal unsafe static encoding_tag* AssignEncodingTag(encoding_tag* A_0, encoding_tag* A_1)
	{
		CopyEncodingTag(A_0, A_1);
		return A_0;
	}

	/// <summary>
	/// The ushort at offset 16 is the byte count. It is copied first and then bounds the loop.
	/// Example: a count of 5 copies bytes 0 to 4 and leaves the rest of the destination unchanged.
	/// </summary>
	internal unsafe static void CopyEncodingTag(encoding_tag* A_0, encoding_tag* A_1)
	{
		*(ushort*)((int)A_0 + 16) = *(ushort*)((int)A_1 + 16);
		int i;
		for (i = 0; i < *(ushort*)((int)A_0 + 16); i++)
		{
			*(sbyte*)((int)A_0 + i) = *(sbyte*)((int)A_1 + i);
		}
	}

	/// <summary>
	/// Field-by-field copy: a short at 0, a byte at 2, ints at 4 and 8, and a 32-byte block at 12.
	/// </summary>
	[SpecialName]
	internal unsafe static dbnames* AssignDbNames(dbnames* A_0, dbnames* A_1)
	{
		*(short*)(nint)(void*)A_0 = *(short*)A_1;
		*(sbyte*)((int)A_0 + 2) = *(sbyte*)((int)A_1 + 2);
		*(int*)((int)A_0 + 4) = *(int*)((int)A_1 + 4);
		*(int*)((int)A_0 + 8) = *(int*)((int)A_1 + 8);
		memcpy((void*)((int)A_0 + 12), (void*)((int)A_1 + 12), 32u);
		return A_0;
	}

	internal unsafe static void AssignDataBuffer(DataBuffer* A_0, DataBuffer* A_1)
	{
		CopyDataBuffer(A_0, A_1);
	}

	/// <summary>
	/// Deep copy: passes the source's data pointer (offset 4) and length (offset 8) to
	/// SetDataBufferContent, which allocates fresh storage, so the two buffers do not share bytes.
	/// </summary>
	internal unsafe static void CopyDataBuffer(DataBuffer* A_0, DataBuffer* A_1)
	{
		SetDataBufferContent(A_0, (byte*)(*(int*)((int)A_1 + 4)), (uint)(*(int*)((int)A_1 + 8)));
	}

	/// <summary>
	/// Frees the data through efl when a pointer is present, and always resets pointer and length
	/// to 0, so a cleared buffer reads as empty.
	/// </summary>
	internal unsafe static void ClearDataBuffer(DataBuffer* A_0)
	{
		if (*(int*)((int)A_0 + 4) != 0)
		{
			efl(*(int*)((int)A_0 + 4));
		}
		*(int*)((int)A_0 + 4) = 0;
		*(int*)((int)A_0 + 8) = 0;
	}

	/// <summary>
	/// Always clears first, so a null source or a zero length leaves the buffer empty. The length
	/// is stored only after egm returns non-null storage, so a failed allocation also leaves length
	/// 0. Example: 10 bytes from p allocates 10, copies them and stores 10.
	/// </summary>
	internal unsafe static void SetDataBufferContent(DataBuffer* A_0, byte* A_1, uint A_2)
	{
		ClearDataBuffer(A_0);
		if (A_1 != null && A_2 != 0)
		{
			byte* ptr = (byte*)egm(A_2);
			*(int*)((int)A_0 + 4) = (int)ptr;
			if (*(int*)((int)A_0 + 4) != 0)
			{
				memcpy((void*)(*(int*)((int)A_0 + 4)), (void*)A_1, A_2);
				*(int*)((int)A_0 + 8) = (int)A_2;
			}
		}
	}

	/// <summary>
	/// Returns the pointer at offset 4, which is 0 when the buffer is empty.
	/// </summary>
	internal unsafe static byte* GetDataBufferData(DataBuffer* A_0)
	{
		byte* result = (byte*)(*(int*)((int)A_0 + 4));
		return result;
	}

	internal unsafe static int GetDataBufferLength(DataBuffer* A_0)
	{
		int result = *(int*)((int)A_0 + 8);
		return result;
	}

	/// <summary>
	/// Compares the wide strings stored at the start of both modules with egk.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsHandheldModuleEqual(HandheldModule* A_0, HandheldModule* A_1)
	{
		bool result = egk((StdWString*)A_0, (StdWString*)A_1);
		return result;
	}

	/// <summary>
	/// egq on the strings at offset 40 picks the rule. When it is non-zero for both, those strings
	/// are compared. When only the first is non-zero the result is true, and when only the second
	/// is, false. When neither is, the strings at offset 12 decide.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsHandheldAlxGroupEqual(HandheldALXGroup* A_0, HandheldALXGroup* A_1)
	{
		bool result;
		if (egq((StdWString*)((int)A_0 + 40)) != 0 && egq((StdWString*)((int)A_1 + 40)) != 0)
		{
			result = egk((StdWString*)((int)A_0 + 40), (StdWString*)((int)A_1 + 40));
			return result;
		}
		if (egq((StdWString*)((int)A_0 + 40)) != 0)
		{
			result = true;
			return result;
		}
		if (egq((StdWString*)((int)A_1 + 40)) != 0)
		{
			result = false;
			return result;
		}
		result = egk((StdWString*)((int)A_0 + 12), (StdWString*)((int)A_1 + 12));
		return result;
	}

	/// <summary>
	/// Runs ego on the wide string at the start of the status; DestroyPolicyStatusStorage calls
	/// this before the optional delete.
	/// </summary>
	internal unsafe static void DestroyPolicyStatus(tagITPolicyStatus* A_0)
	{
		ego((StdWString*)A_0);
	}

	/// <summary>
	/// Zeroes the three leading ints and initializes the DataBuffer at offset 12 with bty;
	/// ClearHandheldCaps releases that buffer.
	/// </summary>
	internal unsafe static tagHandheldCaps* InitHandheldCaps(tagHandheldCaps* A_0)
	{
		*(int*)(nint)(void*)A_0 = 0;
		*(int*)((int)A_0 + 4) = 0;
		*(int*)((int)A_0 + 8) = 0;
		bty((DataBuffer*)((int)A_0 + 12));
		return A_0;
	}

	/// <summary>
	/// Zeroes each field. Offsets 16 and 32 hold 8-byte values, and the gaps at 12 and 28 are left
	/// untouched.
	/// </summary>
	internal unsafe static tagHandheldStatus* InitHandheldStatus(tagHandheldStatus* A_0)
	{
		*(int*)(nint)(void*)A_0 = 0;
		*(int*)((int)A_0 + 4) = 0;
		*(int*)((int)A_0 + 8) = 0;
		*(long*)((int)A_0 + 16) = 0L;
		*(int*)((int)A_0 + 24) = 0;
		*(long*)((int)A_0 + 32) = 0L;
		return A_0;
	}

	/// <summary>
	/// When egj holds for the strings at offset 8, the result is egk on the strings at offset 64;
	/// otherwise it is egk on the offset-8 strings.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsHandheldServiceBookEqual(HandheldServiceBook* A_0, HandheldServiceBook* A_1)
	{
		bool result;
		if (egj((StdWString*)((int)A_0 + 8), (StdWString*)((int)A_1 + 8)))
		{
			result = egk((StdWString*)((int)A_0 + 64), (StdWString*)((int)A_1 + 64));
		}
		else
		{
			result = egk((StdWString*)((int)A_0 + 8), (StdWString*)((int)A_1 + 8));
		}
		return result;
	}

	internal unsafe static void ClearHandheldCaps(tagHandheldCaps* A_0)
	{
		btz((DataBuffer*)((int)A_0 + 12));
	}

	/// <summary>
	/// GetACP returns the system's active ANSI code page identifier.
	/// </summary>
	internal static int GetAnsiCodePage()
	{
		int result = (int)GetACP();
		return result;
	}

	/// <summary>
	/// The stream's first word is its data pointer.
	/// </summary>
	internal unsafe static byte* GetTorroraStreamData(TORRORAStream* A_0)
	{
		byte* result = (byte*)(*(int*)(nint)(void*)A_0);
		return result;
	}

	internal unsafe static void* DestroyTorroraStream(TORRORAStream* A_0, uint delete_how)
	{
		egg(A_0);
		if ((delete_how & 1) != 0)
		{
			delete((void*)A_0);
		}
		return (void*)A_0;
	}

	/// <summary>
	/// Frees any existing data, allocates A_2 bytes through egm, copies A_2 bytes from A_1 and
	/// stores the length at offset 8. Returns true on every path.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetDeviceAgentItemData(DeviceAgent.CDeviceAgentItem* A_0, byte* A_1, int A_2)
	{
		bool result;
		if (*(int*)((int)A_0 + 4) != 0)
		{
			efl(*(int*)((int)A_0 + 4));
		}
		byte* ptr = (byte*)egm((uint)A_2);
		*(int*)((int)A_0 + 4) = (int)ptr;
		memcpy((void*)(*(int*)((int)A_0 + 4)), (void*)A_1, (uint)A_2);
		*(int*)((int)A_0 + 8) = A_2;
		result = true;
		return result;
	}

	internal unsafe static byte* GetDeviceAgentItemData(DeviceAgent.CDeviceAgentItem* A_0)
	{
		byte* result = (byte*)(*(int*)((int)A_0 + 4));
		return result;
	}

	internal unsafe static int GetDeviceAgentItemLength(DeviceAgent.CDeviceAgentItem* A_0)
	{
		int result = *(int*)((int)A_0 + 8);
		return result;
	}

	/// <summary>
	/// The device agent item sits at offset 4 of the holder.
	/// </summary>
	internal unsafe static void ClearDeviceAgentItem(ExItemHolder* A_0)
	{
		bvj((DeviceAgent.CDeviceAgentItem*)((int)A_0 + 4));
	}

	internal unsafe static void ReleaseExItem(ExItem* A_0)
	{
		bxz((ExItemBase*)A_0);
	}

	[SpecialName]
	internal unsafe static ext.noncopyable* AssignNonCopyable(ext.noncopyable* A_0, ext.noncopyable* A_1)
	{
		return A_0;
	}

	/// <summary>
	/// Zeroes the 8-byte field at offset 8 and initializes the capability block at offset 16 with
	/// byu.
	/// </summary>
	internal unsafe static void InitDeviceCapabilityInfo(DeviceCapabilityInfo* A_0)
	{
		*(long*)((int)A_0 + 8) = 0L;
		byu((DeviceCapabilityBlock*)((int)A_0 + 16));
	}

	internal unsafe static void ClearBlockWrapper(BlockWrapper* A_0)
	{
		bys((DeviceCapabilityBlock*)A_0);
	}

	/// <summary>
	/// Clears the std string held at offset 36.
	/// </summary>
	internal unsafe static void ClearModuleVersion(ModuleVersion* A_0)
	{
		efj((StdString*)((int)A_0 + 36));
	}

	/// <summary>
	/// The int at offset 28 is the component count, and ushort components start at offset 2.
	/// Example: index 1 with a count of 4 reads offset 4, while index 4 or higher returns 0.
	/// </summary>
	internal unsafe static ushort GetModuleVersionComponent(ModuleVersion* A_0, int nComponentIdx)
	{
		ushort result;
		if (nComponentIdx < *(int*)((int)A_0 + 28))
		{
			result = *(ushort*)((int)A_0 + 2 + nComponentIdx * 2);
		}
		else
		{
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Copies the wide string at offset 0 through efq, then the ints at 28 and 32.
	/// </summary>
	internal unsafe static tagITPolicyStatus* AssignPolicyStatus(tagITPolicyStatus* A_0, tagITPolicyStatus* A_1)
	{
		efq((StdWString*)A_0, (StdWString*)A_1);
		*(int*)((int)A_0 + 28) = *(int*)((int)A_1 + 28);
		*(int*)((int)A_0 + 32) = *(int*)((int)A_1 + 32);
		tagITPolicyStatus* result = A_0;
		return result;
	}

	internal unsafe static void* DestroyPolicyStatusStorage(tagITPolicyStatus* A_0, uint delete_how)
	{
		DestroyPolicyStatus(A_0);
		if ((delete_how & 1) != 0)
		{
			delete((void*)A_0);
		}
		return (void*)A_0;
	}

	/// <summary>
	/// Copies five ints and a byte, then eight wide strings 28 bytes apart (offsets 24 to 220). The
	/// FlaggedInt at 248 and the policy status at 260 each go through their own assign helper.
	/// </summary>
	internal unsafe static tagHandheldSoftware* AssignHandheldSoftware(tagHandheldSoftware* A_0, tagHandheldSoftware* A_1)
	{
		*(int*)(nint)(void*)A_0 = *(int*)A_1;
		*(int*)((int)A_0 + 4) = *(int*)((int)A_1 + 4);
		*(int*)((int)A_0 + 8) = *(int*)((int)A_1 + 8);
		*(int*)((int)A_0 + 12) = *(int*)((int)A_1 + 12);
		*(int*)((int)A_0 + 16) = *(int*)((int)A_1 + 16);
		*(sbyte*)((int)A_0 + 20) = *(sbyte*)((int)A_1 + 20);
		efq((StdWString*)((int)A_0 + 24), (StdWString*)((int)A_1 + 24));
		efq((StdWString*)((int)A_0 + 52), (StdWString*)((int)A_1 + 52));
		efq((StdWString*)((int)A_0 + 80), (StdWString*)((int)A_1 + 80));
		efq((StdWString*)((int)A_0 + 108), (StdWString*)((int)A_1 + 108));
		efq((StdWString*)((int)A_0 + 136), (StdWString*)((int)A_1 + 136));
		efq((StdWString*)((int)A_0 + 164), (StdWString*)((int)A_1 + 164));
		efq((StdWString*)((int)A_0 + 192), (StdWString*)((int)A_1 + 192));
		efq((StdWString*)((int)A_0 + 220), (StdWString*)((int)A_1 + 220));
		AssignFlaggedInt((FlaggedInt*)((int)A_0 + 248), (FlaggedInt*)((int)A_1 + 248));
		AssignPolicyStatus((tagITPolicyStatus*)((int)A_0 + 260), (tagITPolicyStatus*)((int)A_1 + 260));
		tagHandheldSoftware* result = A_0;
		return result;
	}

	internal unsafe static void* DestroyHandheldSoftware(tagHandheldSoftware* A_0, uint delete_how)
	{
		buv(A_0);
		if ((delete_how & 1) != 0)
		{
			delete((void*)A_0);
		}
		return (void*)A_0;
	}

	/// <summary>
	/// Copies the value (offset 4) and the has-value flag (offset 8); the word at offset 0 is not
	/// copied.
	/// </summary>
	internal unsafe static FlaggedInt* AssignFlaggedInt(FlaggedInt* A_0, FlaggedInt* A_1)
	{
		*(int*)((int)A_0 + 4) = *(int*)((int)A_1 + 4);
		*(sbyte*)((int)A_0 + 8) = *(sbyte*)((int)A_1 + 8);
		FlaggedInt* result = A_0;
		return result;
	}

	/// <summary>
	/// Copies ten ints and a byte at 40, deep-copies the DataBuffer at 44 so the copy owns its
	/// bytes, then copies six wide strings 28 bytes apart from 56 to 196.
	/// </summary>
	internal unsafe static tagHandheldHardware* AssignHandheldHardware(tagHandheldHardware* A_0, tagHandheldHardware* A_1)
	{
		*(int*)(nint)(void*)A_0 = *(int*)A_1;
		*(int*)((int)A_0 + 4) = *(int*)((int)A_1 + 4);
		*(int*)((int)A_0 + 8) = *(int*)((int)A_1 + 8);
		*(int*)((int)A_0 + 12) = *(int*)((int)A_1 + 12);
		*(int*)((int)A_0 + 16) = *(int*)((int)A_1 + 16);
		*(int*)((int)A_0 + 20) = *(int*)((int)A_1 + 20);
		*(int*)((int)A_0 + 24) = *(int*)((int)A_1 + 24);
		*(int*)((int)A_0 + 28) = *(int*)((int)A_1 + 28);
		*(int*)((int)A_0 + 32) = *(int*)((int)A_1 + 32);
		*(int*)((int)A_0 + 36) = *(int*)((int)A_1 + 36);
		*(sbyte*)((int)A_0 + 40) = *(sbyte*)((int)A_1 + 40);
		AssignDataBuffer((DataBuffer*)((int)A_0 + 44), (DataBuffer*)((int)A_1 + 44));
		efq((StdWString*)((int)A_0 + 56), (StdWString*)((int)A_1 + 56));
		efq((StdWString*)((int)A_0 + 84), (StdWString*)((int)A_1 + 84));
		efq((StdWString*)((int)A_0 + 112), (StdWString*)((int)A_1 + 112));
		efq((StdWString*)((int)A_0 + 140), (StdWString*)((int)A_1 + 140));
		efq((StdWString*)((int)A_0 + 168), (StdWString*)((int)A_1 + 168));
		efq((StdWString*)((int)A_0 + 196), (StdWString*)((int)A_1 + 196));
		tagHandheldHardware* result = A_0;
		return result;
	}

	internal unsafe static void* DestroyHandheldHardware(tagHandheldHardware* A_0, uint delete_how)
	{
		buu(A_0);
		if ((delete_how & 1) != 0)
		{
			delete((void*)A_0);
		}
		return (void*)A_0;
	}

	/// <summary>
	/// Copies three wide strings at 0, 28 and 56, then five ints from 84 to 100.
	/// </summary>
	internal unsafe static HandheldModule* AssignHandheldModule(HandheldModule* A_0, HandheldModule* A_1)
	{
		efq((StdWString*)A_0, (StdWString*)A_1);
		efq((StdWString*)((int)A_0 + 28), (StdWString*)((int)A_1 + 28));
		efq((StdWString*)((int)A_0 + 56), (StdWString*)((int)A_1 + 56));
		*(int*)((int)A_0 + 84) = *(int*)((int)A_1 + 84);
		*(int*)((int)A_0 + 88) = *(int*)((int)A_1 + 88);
		*(int*)((int)A_0 + 92) = *(int*)((int)A_1 + 92);
		*(int*)((int)A_0 + 96) = *(int*)((int)A_1 + 96);
		*(int*)((int)A_0 + 100) = *(int*)((int)A_1 + 100);
		HandheldModule* result = A_0;
		return result;
	}

	internal unsafe static void* DestroyHandheldModule(HandheldModule* A_0, uint delete_how)
	{
		bvw(A_0);
		if ((delete_how & 1) != 0)
		{
			delete((void*)A_0);
		}
		return (void*)A_0;
	}

	/// <summary>
	/// Copies three ints, then eight wide strings 28 bytes apart from 12 to 208. Offsets 12 and 40
	/// are the fields IsHandheldAlxGroupEqual compares.
	/// </summary>
	internal unsafe static HandheldALXGroup* AssignHandheldAlxGroup(HandheldALXGroup* A_0, HandheldALXGroup* A_1)
	{
		*(int*)(nint)(void*)A_0 = *(int*)A_1;
		*(int*)((int)A_0 + 4) = *(int*)((int)A_1 + 4);
		*(int*)((int)A_0 + 8) = *(int*)((int)A_1 + 8);
		efq((StdWString*)((int)A_0 + 12), (StdWString*)((int)A_1 + 12));
		efq((StdWString*)((int)A_0 + 40), (StdWString*)((int)A_1 + 40));
		efq((StdWString*)((int)A_0 + 68), (StdWString*)((int)A_1 + 68));
		efq((StdWString*)((int)A_0 + 96), (StdWString*)((int)A_1 + 96));
		efq((StdWString*)((int)A_0 + 124), (StdWString*)((int)A_1 + 124));
		efq((StdWString*)((int)A_0 + 152), (StdWString*)((int)A_1 + 152));
		efq((StdWString*)((int)A_0 + 180), (StdWString*)((int)A_1 + 180));
		efq((StdWString*)((int)A_0 + 208), (StdWString*)((int)A_1 + 208));
		HandheldALXGroup* result = A_0;
		return result;
	}

	internal unsafe static void* DestroyHandheldAlxGroup(HandheldALXGroup* A_0, uint delete_how)
	{
		bvx(A_0);
		if ((delete_how & 1) != 0)
		{
			delete((void*)A_0);
		}
		return (void*)A_0;
	}

	/// <summary>
	/// Copies three ints and deep-copies the DataBuffer at 12.
	/// </summary>
	internal unsafe static tagHandheldCaps* AssignHandheldCaps(tagHandheldCaps* A_0, tagHandheldCaps* A_1)
	{
		*(int*)(nint)(void*)A_0 = *(int*)A_1;
		*(int*)((int)A_0 + 4) = *(int*)((int)A_1 + 4);
		*(int*)((int)A_0 + 8) = *(int*)((int)A_1 + 8);
		AssignDataBuffer((DataBuffer*)((int)A_0 + 12), (DataBuffer*)((int)A_1 + 12));
		tagHandheldCaps* result = A_0;
		return result;
	}

	internal unsafe static void* DestroyHandheldCaps(tagHandheldCaps* A_0, uint delete_how)
	{
		ClearHandheldCaps(A_0);
		if ((delete_how & 1) != 0)
		{
			delete((void*)A_0);
		}
		return (void*)A_0;
	}

	internal unsafe static void* DestroyDeviceCapabilityInfo(DeviceCapabilityInfo* A_0, uint delete_how)
	{
		bwb(A_0);
		if ((delete_how & 1) != 0)
		{
			delete((void*)A_0);
		}
		return (void*)A_0;
	}

	/// <summary>
	/// Copies two ints, the wide strings at 8, 36 and 64, and the DataBuffer at 92. It then copies
	/// the ints at 104 and 108, the string at 112 and the ints at 140 and 144.
	/// </summary>
	internal unsafe static HandheldServiceBook* AssignHandheldServiceBook(HandheldServiceBook* A_0, HandheldServiceBook* A_1)
	{
		*(int*)(nint)(void*)A_0 = *(int*)A_1;
		*(int*)((int)A_0 + 4) = *(int*)((int)A_1 + 4);
		efq((StdWString*)((int)A_0 + 8), (StdWString*)((int)A_1 + 8));
		efq((StdWString*)((int)A_0 + 36), (StdWString*)((int)A_1 + 36));
		efq((StdWString*)((int)A_0 + 64), (StdWString*)((int)A_1 + 64));
		AssignDataBuffer((DataBuffer*)((int)A_0 + 92), (DataBuffer*)((int)A_1 + 92));
		*(int*)((int)A_0 + 104) = *(int*)((int)A_1 + 104);
		*(int*)((int)A_0 + 108) = *(int*)((int)A_1 + 108);
		efq((StdWString*)((int)A_0 + 112), (StdWString*)((int)A_1 + 112));
		*(int*)((int)A_0 + 140) = *(int*)((int)A_1 + 140);
		*(int*)((int)A_0 + 144) = *(int*)((int)A_1 + 144);
		HandheldServiceBook* result = A_0;
		return result;
	}

	internal unsafe static void* DestroyHandheldServiceBook(HandheldServiceBook* A_0, uint delete_how)
	{
		bvy(A_0);
		if ((delete_how & 1) != 0)
		{
			delete((void*)A_0);
		}
		return (void*)A_0;
	}

	/// <summary>
	/// Stores the value and sets the flag byte to 1 so HasFlaggedIntValue reports true. Returns a
	/// pointer to the stored value.
	/// </summary>
	internal unsafe static int* SetFlaggedIntValue(FlaggedInt* A_0, int A_1)
	{
		*(int*)((int)A_0 + 4) = A_1;
		*(sbyte*)((int)A_0 + 8) = 1;
		int* result = (int*)((int)A_0 + 4);
		return result;
	}

	internal unsafe static int GetFlaggedIntValue(FlaggedInt* A_0)
	{
		int result = *(int*)((int)A_0 + 4);
		return result;
	}

	/// <summary>
	/// Any non-zero flag byte counts as set.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasFlaggedIntValue(FlaggedInt* A_0)
	{
		bool result = *(sbyte*)((int)A_0 + 8) != 0;
		return result;
	}

	/// <summary>
	/// Fills A_1 through ccf from the word at offset 12 of the source, with the source as owning
	/// container, and returns A_1; the tail variant reads offset 16.
	/// </summary>
	internal unsafe static DaContainer* AssignDaFromDhHead(DhContainer* A_0, DaContainer* A_1)
	{
		ccf(A_1, *(int*)((int)A_0 + 12), (_Container_base_aux*)A_0);
		DaContainer* result = A_1;
		return result;
	}

	internal unsafe static DaContainer* AssignDaFromDhTail(DhContainer* A_0, DaContainer* A_1)
	{
		ccf(A_1, *(int*)((int)A_0 + 16), (_Container_base_aux*)A_0);
		DaContainer* result = A_1;
		return result;
	}

	/// <summary>
	/// Same pattern through cci: offset 12 here and offset 16 in the tail variant.
	/// </summary>
	internal unsafe static AlxGroupIterDb* AssignDbFromDiHead(DiContainer* A_0, AlxGroupIterDb* A_1)
	{
		cci(A_1, *(int*)((int)A_0 + 12), (_Container_base_aux*)A_0);
		AlxGroupIterDb* result = A_1;
		return result;
	}

	internal unsafe static AlxGroupIterDb* AssignDbFromDiTail(DiContainer* A_0, AlxGroupIterDb* A_1)
	{
		cci(A_1, *(int*)((int)A_0 + 16), (_Container_base_aux*)A_0);
		AlxGroupIterDb* result = A_1;
		return result;
	}

	/// <summary>
	/// Same pattern through ccl, using the word at offset 12.
	/// </summary>
	internal unsafe static DcContainer* AssignDcFromDk(DkContainer* A_0, DcContainer* A_1)
	{
		ccl(A_1, *(int*)((int)A_0 + 12), (_Container_base_aux*)A_0);
		DcContainer* result = A_1;
		return result;
	}
}
