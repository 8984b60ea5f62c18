/*
 * Declares managed proxies for two COM classes, one over a collection of profile objects and one
 * over a status window with text lines, a progress bar, animation files and icons. Because both
 * classes are ComImport with a Guid, `new` activates the native COM class with that CLSID, and
 * every extern InternalCall member is forwarded by the runtime to the native object. No managed
 * state or logic exists here, so results, ranges and the handling of bad input all come from the
 * native side. ClassInterfaceType.None means no class interface is generated, so callers reach
 * members through the interfaces each class lists.
 */
namespace NorriRix
{
	using System;
	[System.Runtime.InteropServices.Guid("A5EBE2B0-4522-476B-83E8-4441739376AA")]
	[System.Runtime.InteropServices.ComImport()]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public partial class ProfilesClass : NorriRix.IRProfiles, NorriRix.Profiles, NorriRix.IRProfiles2
	{
		
		/// <summary>
		/// Creates a profile through the native object and returns it as a COM interface pointer
		/// wrapped in a Profile; the name is marshaled as a BSTR and both arguments are in-only.
		/// DispId 3 is the dispatch number late-bound callers use, so it must match the native type
		/// library, not this declaration order.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.InteropServices.DispId(3)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		public virtual extern NorriRix.Profile Add([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string ProfileName, [System.Runtime.InteropServices.In()] int DefProfile);

		/// <summary>
		/// Looks a profile up by ProfileId, which is a separate parameter from the Index taken by
		/// the IRProfiles2 indexer, so an id and an index should not be treated as the same number.
		/// It is declared as a plain method marked SpecialName rather than as a property, and
		/// carries DispId 4.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.CompilerServices.SpecialName()]
		[System.Runtime.InteropServices.DispId(4)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		public virtual extern NorriRix.Profile get_Profile([System.Runtime.InteropServices.In()] int ProfileId);
		
		/// <summary>
		/// Count is declared only as an explicit IRProfiles2 member, so it is reachable only by
		/// casting a ProfilesClass to IRProfiles2; the getter is read-only and any valid index
		/// range it implies is defined by the native object.
		/// </summary>
		extern int NorriRix.IRProfiles2.Count
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}
		
		/// <summary>
		/// The indexer is bound only to IRProfiles2 and returns the element as a marshaled
		/// interface; what happens on an out-of-range Index is decided by the native collection,
		/// surfacing in managed code as whatever the COM call reports.
		/// </summary>
		extern NorriRix.Profile NorriRix.IRProfiles2.this[[System.Runtime.InteropServices.In()] int Index]
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
		
		/// <summary>
		/// This second Add has the same signature as the public DispId 3 Add but is bound only to
		/// IRProfiles2, so a call made through that interface goes through this declaration; a
		/// signature change must be made on each copy, since the two are independent.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		extern NorriRix.Profile NorriRix.IRProfiles2.Add([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string ProfileName, [System.Runtime.InteropServices.In()] int DefProfile);
	}
	
	[System.Runtime.InteropServices.Guid("A2B6A6EF-9603-4C94-B2C2-1E99DCDD0490")]
	[System.Runtime.InteropServices.ComImport()]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public partial class StatusWndClass : NorriRix.IRStatusWnd, NorriRix.StatusWnd, NorriRix.IRHostedStatusWnd, NorriRix.IRStatusWnd2, NorriRix.IRStatusWndInfo
	{
		
		/// <summary>
		/// Start takes two int arguments passed through unchanged; the public members from here to
		/// UpdateProgressBar carry DispIds 6, 7 and 9 to 12, which must stay in step with the
		/// native type library for late-bound calls to reach the right method.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.InteropServices.DispId(6)]
		public virtual extern void Start([System.Runtime.InteropServices.In()] int ShowAVI, [System.Runtime.InteropServices.In()] int EnableProgressBar);

		/// <summary>
		/// End takes no arguments; the same operation is also declared separately for IRStatusWnd2
		/// and IRStatusWndInfo further down, each bound to its own interface.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.InteropServices.DispId(7)]
		public virtual extern void End();

		/// <summary>
		/// Each line update pairs an int resource id with a BSTR string; how the native window
		/// chooses between or combines the two is not decided in managed code.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.InteropServices.DispId(9)]
		public virtual extern void UpdateLine1Text([System.Runtime.InteropServices.In()] int nResourceId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string Line1Text);

		/// <summary>
		/// Same shape as UpdateLine1Text but with its own DispId (10); the three line methods
		/// differ only in which line and dispatch number they target.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.InteropServices.DispId(10)]
		public virtual extern void UpdateLine2Text([System.Runtime.InteropServices.In()] int nResourceId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string Line2Text);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.InteropServices.DispId(11)]
		public virtual extern void UpdateLine3Text([System.Runtime.InteropServices.In()] int nResourceId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string Line3Text);

		/// <summary>
		/// Passes the total and completed unit counts straight to the native window; any clamping,
		/// division or handling of a zero total happens on the native side.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.InteropServices.DispId(12)]
		public virtual extern void UpdateProgressBar([System.Runtime.InteropServices.In()] int TotalUnits, [System.Runtime.InteropServices.In()] int CompletedUnits);
		
		/// <summary>
		/// Show and Move carry no DispId, unlike Start through UpdateProgressBar above, so only
		/// their declaration attributes distinguish them for late-bound use.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		public virtual extern void Show([System.Runtime.InteropServices.In()] int nCmdShow);

		/// <summary>
		/// The four ints are passed in the order left, top, width, height; swapping arguments at a
		/// call site is not caught here since all four share one type.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		public virtual extern void Move([System.Runtime.InteropServices.In()] int left, [System.Runtime.InteropServices.In()] int top, [System.Runtime.InteropServices.In()] int width, [System.Runtime.InteropServices.In()] int height);
		
		/// <summary>
		/// The animation file properties are string properties marshaled as BSTR both ways: the
		/// getter converts the returned BSTR to a managed string and the setter sends the value in
		/// as a BSTR.
		/// </summary>
		extern string NorriRix.IRStatusWnd2.LeftToRightAVIFile
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		extern string NorriRix.IRStatusWnd2.RightToLeftAVIFile
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		extern string NorriRix.IRStatusWnd2.BiDirectionAVIFile
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		/// <summary>
		/// AVIDirection and AVIMode are plain int properties with no marshaling attributes beyond
		/// In on the setter; the meaning of each value is set by the native object.
		/// </summary>
		extern int NorriRix.IRStatusWnd2.AVIDirection
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			set;
		}
		
		extern int NorriRix.IRStatusWnd2.AVIMode
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			set;
		}
		
		/// <summary>
		/// IRStatusWnd2 repeats Start, End and the update methods as explicit members, so a call
		/// made through that interface binds here rather than to the public members above, even
		/// though the signatures match.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		extern void NorriRix.IRStatusWnd2.Start([System.Runtime.InteropServices.In()] int ShowAVI, [System.Runtime.InteropServices.In()] int EnableProgressBar);
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		extern void NorriRix.IRStatusWnd2.End();
		
		/// <summary>
		/// IsActive is get-only and exists solely on the IRStatusWnd2 and IRStatusWndInfo views;
		/// the public class surface has no such member, so a cast is needed to read it.
		/// </summary>
		extern int NorriRix.IRStatusWnd2.IsActive
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}
		
		/// <summary>
		/// These explicit update methods mirror the public ones parameter for parameter but have no
		/// DispId attribute of their own in this declaration.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		extern void NorriRix.IRStatusWnd2.UpdateLine1Text([System.Runtime.InteropServices.In()] int nResourceId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string Line1Text);
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		extern void NorriRix.IRStatusWnd2.UpdateLine2Text([System.Runtime.InteropServices.In()] int nResourceId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string Line2Text);
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		extern void NorriRix.IRStatusWnd2.UpdateLine3Text([System.Runtime.InteropServices.In()] int nResourceId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string Line3Text);
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		extern void NorriRix.IRStatusWnd2.UpdateProgressBar([System.Runtime.InteropServices.In()] int TotalUnits, [System.Runtime.InteropServices.In()] int CompletedUnits);
		
		/// <summary>
		/// The icon file name properties are declared only through the interfaces, using the same
		/// BSTR marshaling on get and set as the animation file properties.
		/// </summary>
		extern string NorriRix.IRStatusWnd2.LeftIconFileName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		extern string NorriRix.IRStatusWnd2.RightIconFileName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		/// <summary>
		/// IRStatusWndInfo declares the same set of animation properties, Start, End, IsActive,
		/// update methods and icon properties as IRStatusWnd2, each again as a separate explicit
		/// declaration, so editing one interface block does not change the other.
		/// </summary>
		extern string NorriRix.IRStatusWndInfo.LeftToRightAVIFile
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		extern string NorriRix.IRStatusWndInfo.RightToLeftAVIFile
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		extern string NorriRix.IRStatusWndInfo.BiDirectionAVIFile
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		extern int NorriRix.IRStatusWndInfo.AVIDirection
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			set;
		}
		
		extern int NorriRix.IRStatusWndInfo.AVIMode
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			set;
		}
		
		/// <summary>
		/// Bound only to IRStatusWndInfo; a caller holding the object through that interface, such
		/// as the result of Clone, reaches Start here.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		extern void NorriRix.IRStatusWndInfo.Start([System.Runtime.InteropServices.In()] int ShowAVI, [System.Runtime.InteropServices.In()] int EnableProgressBar);
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		extern void NorriRix.IRStatusWndInfo.End();
		
		/// <summary>
		/// Same read-only IsActive as on IRStatusWnd2 but declared separately for this interface.
		/// </summary>
		extern int NorriRix.IRStatusWndInfo.IsActive
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			get;
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		extern void NorriRix.IRStatusWndInfo.UpdateLine1Text([System.Runtime.InteropServices.In()] int nResourceId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string Line1Text);
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		extern void NorriRix.IRStatusWndInfo.UpdateLine2Text([System.Runtime.InteropServices.In()] int nResourceId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string Line2Text);
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		extern void NorriRix.IRStatusWndInfo.UpdateLine3Text([System.Runtime.InteropServices.In()] int nResourceId, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string Line3Text);
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		extern void NorriRix.IRStatusWndInfo.UpdateProgressBar([System.Runtime.InteropServices.In()] int TotalUnits, [System.Runtime.InteropServices.In()] int CompletedUnits);
		
		extern string NorriRix.IRStatusWndInfo.LeftIconFileName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		extern string NorriRix.IRStatusWndInfo.RightIconFileName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.In()]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			set;
		}
		
		/// <summary>
		/// Takes the same TotalUnits and CompletedUnits pair as UpdateProgressBar and returns an
		/// int computed by the native object; no arithmetic is done in managed code, so any
		/// rounding or zero-total handling is native.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		public virtual extern int ProgressBarPercentComplete([System.Runtime.InteropServices.In()] int TotalUnits, [System.Runtime.InteropServices.In()] int CompletedUnits);

		/// <summary>
		/// Returns the status through the IRFinalStatus interface as a marshaled interface pointer,
		/// unlike GetFinalStatusEx below, which returns the FinalStatus type.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		public virtual extern NorriRix.IRFinalStatus GetFinalStatus();

		/// <summary>
		/// Ends with an int error code and a BSTR message, both in-only.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		public virtual extern void EndWithError([System.Runtime.InteropServices.In()] int nError, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string bstrError);

		/// <summary>
		/// Returns an IRStatusWndInfo interface pointer, so the caller sees only the members bound
		/// to that interface, such as the explicit block above, not the public class surface.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		public virtual extern NorriRix.IRStatusWndInfo Clone();

		/// <summary>
		/// A second way to fetch the final status, returning FinalStatus instead of IRFinalStatus;
		/// both are plain forwards with no managed logic between them.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		public virtual extern NorriRix.FinalStatus GetFinalStatusEx();
	}
}
