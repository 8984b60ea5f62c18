using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorriRix
{
	// interface
#if NORRIRIX_OTHER_TYPELIB // this interface stands twice with another IID; the [ComImport] copy in Interop.NorriRix.cs is built
	
	// Declaration
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
	[Guid("1FCC6E75-E5A1-4E33-AF98-CE146AA4F90F")]
	public interface IRFilters
	{
		/// <summary>
		/// IRFilters is a subset of IRFilters2 with the same ids 3 to 8. A change to one of these
		/// signatures should be reflected in both.
		/// </summary>
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter get_Filter([In][MarshalAs(UnmanagedType.BStr)] string FieldId);
		/// <summary>
		/// From and To cross as OLE Automation DATE values.
		/// </summary>
		[DispId(4)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddDate([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In] DateTime From, [In] DateTime To, [In] int ApplyToRecurAlone);
		[DispId(5)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddText([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In][MarshalAs(UnmanagedType.BStr)] string Text, [In] int Contains);
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddBoolean([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In] int Data);
		/// <summary>
		/// FileSize and FileType are 32-bit ints passed by value.
		/// </summary>
		[DispId(7)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddFileSize([In] int FileSize);
		[DispId(8)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddFileType([In] int FileType);
	};
	
#endif
	// implementation
	
	// Declaration
	[ClassInterface(ClassInterfaceType.None)]
	[ComImport()]
	[Guid("CC870F1D-99FE-4A5C-8156-73CBC5FC0958")]
	public class FiltersClass : IRFilters, Filters
	{
		/// <summary>
		/// DispIds must equal those on IRFilters. There is no managed body; the runtime forwards
		/// each call to the COM class named by this GUID.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter get_Filter([In][MarshalAs(UnmanagedType.BStr)] string FieldId);
		/// <summary>
		/// The DateTime arguments are marshaled as OLE Automation DATE.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter AddDate([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In] DateTime From, [In] DateTime To, [In] int ApplyToRecurAlone);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter AddText([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In][MarshalAs(UnmanagedType.BStr)] string Text, [In] int Contains);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter AddBoolean([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In] int Data);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter AddFileSize([In] int FileSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter AddFileType([In] int FileType);
	};
	
}; // NorriRix
