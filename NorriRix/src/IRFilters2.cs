using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorriRix
{
	// interface
#if NORRIRIX_OTHER_TYPELIB // this interface stands twice with another IID; the [ComImport] copy in XCPSyncLib.cs is built
	
	// Declaration
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
	[Guid("F01C8EE8-A811-4B49-8C47-EDF3553084C5")]
	public interface IRFilters2
	{
		/// <summary>
		/// DispIds 3 to 8 repeat those of IRFilters with the same signatures. Keep the two
		/// interfaces aligned when editing either.
		/// </summary>
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter get_Filter([In][MarshalAs(UnmanagedType.BStr)] string FieldId);
		/// <summary>
		/// From and To are marshaled as OLE Automation DATE values, so only dates within that
		/// format's range can cross.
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
		/// FileSize is a 32-bit int, so it can be no larger than 2,147,483,647.
		/// </summary>
		[DispId(7)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddFileSize([In] int FileSize);
		[DispId(8)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddFileType([In] int FileType);
		/// <summary>
		/// Comparison and Operator are 16-bit shorts. An int argument needs an explicit cast and
		/// must fit in -32768 to 32767.
		/// </summary>
		[DispId(9)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddTextEx([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In][MarshalAs(UnmanagedType.BStr)] string Text, [In] short Comparison, [In] short Operator);
		[DispId(10)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddInstanceCounts([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In] int CountPastInstances, [In] int CountFutureInstances);
		/// <summary>
		/// Removal goes by integer index, while the Add methods and get_Filter take a field id.
		/// </summary>
		[DispId(11)]
		void RemoveItem([In] int Index);
		[DispId(12)]
		void RemoveAll();
		[DispId(13)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddNumeric([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In] double Data, [In] int CompOp);
		/// <summary>
		/// AddCustom and AddCustomEx share one parameter list but have DispIds 14 and 18. Calls
		/// bind by id, not by shape.
		/// </summary>
		[DispId(14)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddCustom([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In][MarshalAs(UnmanagedType.BStr)] string filterName, [In][MarshalAs(UnmanagedType.BStr)] string filterText, [In] int FldType, [In] int FldFlags, [In] short Operator, [In] int CompOperator);
		/// <summary>
		/// The custom filter names come back as one BSTR joined by the separator.
		/// </summary>
		[DispId(15)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string ListCustomFilters([In][MarshalAs(UnmanagedType.BStr)] string separator);
		/// <summary>
		/// Data is a double, so the numeric value crosses as a 64-bit float.
		/// </summary>
		[DispId(16)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddNumericEx([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In] double Data, [In] int CompOp, [In] short Operator);
		[DispId(17)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddBooleanEx([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In] int Data, [In] short Operator);
		[DispId(18)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddCustomEx([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In][MarshalAs(UnmanagedType.BStr)] string filterName, [In][MarshalAs(UnmanagedType.BStr)] string filterText, [In] int FldType, [In] int FldFlags, [In] short Operator, [In] int CompOperator);
	};
	
#endif
	// implementation
	
	// Declaration
	[ClassInterface(ClassInterfaceType.None)]
	[ComImport()]
	[Guid("8FDB6619-C379-4E69-BE3B-EA35257BDBDD")]
	public partial class Filters2Class : IRFilters2, Filters2
	{
		/// <summary>
		/// Every DispId here must match IRFilters2, and the extern bodies are forwarded by the
		/// runtime.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter get_Filter([In][MarshalAs(UnmanagedType.BStr)] string FieldId);
		/// <summary>
		/// DateTime parameters are converted to OLE Automation DATE on the way to the COM object.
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
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(9)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter AddTextEx([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In][MarshalAs(UnmanagedType.BStr)] string Text, [In] short Comparison, [In] short Operator);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter AddInstanceCounts([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In] int CountPastInstances, [In] int CountFutureInstances);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		public virtual extern void RemoveItem([In] int Index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		public virtual extern void RemoveAll();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(13)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter AddNumeric([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In] double Data, [In] int CompOp);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(14)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter AddCustom([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In][MarshalAs(UnmanagedType.BStr)] string filterName, [In][MarshalAs(UnmanagedType.BStr)] string filterText, [In] int FldType, [In] int FldFlags, [In] short Operator, [In] int CompOperator);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(15)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string ListCustomFilters([In][MarshalAs(UnmanagedType.BStr)] string separator);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(16)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter AddNumericEx([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In] double Data, [In] int CompOp, [In] short Operator);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(17)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter AddBooleanEx([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In] int Data, [In] short Operator);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(18)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Filter AddCustomEx([In][MarshalAs(UnmanagedType.BStr)] string FieldId, [In][MarshalAs(UnmanagedType.BStr)] string filterName, [In][MarshalAs(UnmanagedType.BStr)] string filterText, [In] int FldType, [In] int FldFlags, [In] short Operator, [In] int CompOperator);
	};
	
}; // NorriRix
