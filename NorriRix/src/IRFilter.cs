using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorriRix
{
	// interface
#if NORRIRIX_OTHER_TYPELIB // this interface stands twice with another IID; the [ComImport] copy in Interop.NorriRix.cs is built
	
	// Declaration
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
	[Guid("2F7A32E7-B2E8-4BBE-BF13-65F51DDE401F")]
	public interface IRFilter
	{
		/// <summary>
		/// DispIds jump from 11 to 18. They must match the type library, so the gap stays and the
		/// numbers are not packed.
		/// </summary>
		[DispId(11)]
		void Delete();
		/// <summary>
		/// The names come back as one BSTR joined by the separator the caller gives.
		/// </summary>
		[DispId(18)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetCustomFilterPropertyNames([In][MarshalAs(UnmanagedType.BStr)] string separator);
		[DispId(19)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetCustomFilterPropertyValue([In][MarshalAs(UnmanagedType.BStr)] string Name);
		/// <summary>
		/// Property names and values both cross as strings.
		/// </summary>
		[DispId(20)]
		void SetCustomFilterPropertyValue([In][MarshalAs(UnmanagedType.BStr)] string Name, [In][MarshalAs(UnmanagedType.BStr)] string newval);
		[DispId(21)]
		void ClearCustomFilterProperties();
	};
	
#endif
	// implementation
	
	// Declaration
	[ClassInterface(ClassInterfaceType.None)]
	[ComImport()]
	[Guid("CF93B6F5-446E-4D4C-B831-CEE0B7CB9105")]
	public partial class FilterClass : IRFilter, Filter
	{
		/// <summary>
		/// DispIds must equal those on IRFilter. The runtime dispatches by them to the COM object.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		public virtual extern void Delete();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(18)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetCustomFilterPropertyNames([In][MarshalAs(UnmanagedType.BStr)] string separator);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(19)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetCustomFilterPropertyValue([In][MarshalAs(UnmanagedType.BStr)] string Name);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(20)]
		public virtual extern void SetCustomFilterPropertyValue([In][MarshalAs(UnmanagedType.BStr)] string Name, [In][MarshalAs(UnmanagedType.BStr)] string newval);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(21)]
		public virtual extern void ClearCustomFilterProperties();
	};
	
}; // NorriRix
