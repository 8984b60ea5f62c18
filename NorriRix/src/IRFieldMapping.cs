using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorriRix
{
	// interface
#if NORRIRIX_OTHER_TYPELIB // this interface stands twice with another IID; the [ComImport] copy in Interop.NorriRix.cs is built
	
	// Declaration
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
	[Guid("5D3F7003-7DE9-11D5-B68A-009027DFA114")]
	public interface IRFieldMapping
	{
		/// <summary>
		/// The interface is dual, so declaration order sets the vtable slots. Insert or reorder
		/// members and early-bound callers reach the wrong method. Each DispId must match the type
		/// library for late-bound callers.
		/// </summary>
		[DispId(1)]
		int FieldsAreLinked([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		/// <summary>
		/// Returns a 32-bit int, not a bool, as do FieldsAreLinked and the other int results here.
		/// Leave the type as declared, or the signature no longer matches the COM method.
		/// </summary>
		[DispId(2)]
		int LinkIsValid([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		/// <summary>
		/// The Src and Dst methods come in separate pairs, so each side is counted, listed and
		/// moved through on its own.
		/// </summary>
		[DispId(3)]
		int GetSrcFieldCount();
		[DispId(4)]
		int GetDstFieldCount();
		/// <summary>
		/// Returns a Fields collection from the COM object, not a managed copy.
		/// </summary>
		[DispId(5)]
		Fields GetSrcFields();
		[DispId(6)]
		Fields GetDstFields();
		/// <summary>
		/// Takes an integer index, unlike the methods that take a field id string.
		/// GetSrcFieldIdxForFieldId turns an id into such an index.
		/// </summary>
		[DispId(7)]
		int GetSrcFieldPosition([In] int nIndex);
		[DispId(8)]
		int GetDstFieldPosition([In] int nIndex);
		/// <summary>
		/// Field ids cross as BSTRs. A null string goes over as a null BSTR, which is not the same
		/// as an empty one.
		/// </summary>
		[DispId(9)]
		int GetSrcLinkCount([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId);
		[DispId(10)]
		int GetDstLinkCount([In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[DispId(11)]
		Fields GetSrcLinkedFields([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId);
		[DispId(12)]
		Fields GetDstLinkedFields([In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[DispId(13)]
		int GetSrcFieldIdxForFieldId([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId);
		[DispId(14)]
		int GetDstFieldIdxForFieldId([In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		/// <summary>
		/// The order and separator belong to one source and destination pair, so both ids are
		/// needed to address a link.
		/// </summary>
		[DispId(15)]
		int GetLinkOrder([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[DispId(16)]
		void SetLinkOrder([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId, [In] int nVal);
		[DispId(17)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetSeparator([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		/// <summary>
		/// The separator value also crosses as a BSTR.
		/// </summary>
		[DispId(18)]
		void SetSeparator([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsVal);
		[DispId(19)]
		void CreateLink([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[DispId(20)]
		void RemoveLink([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[DispId(21)]
		void RemoveAllLinks();
		[DispId(22)]
		void LoadDefaultMapping();
		[DispId(23)]
		void RestoreCurrentMapping();
		[DispId(24)]
		void ArrangeLinks();
		[DispId(25)]
		void LoadFieldData();
		/// <summary>
		/// The source and destination record cursors are separate. Moving one does not move the
		/// other.
		/// </summary>
		[DispId(26)]
		int MoveFirstSrcRecord();
		[DispId(27)]
		int MoveFirstDstRecord();
		[DispId(28)]
		int MoveNextSrcRecord();
		[DispId(29)]
		int MoveNextDstRecord();
		/// <summary>
		/// The value comes back as a string whatever the field holds, because it is marshaled as a
		/// BSTR.
		/// </summary>
		[DispId(30)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetSrcFieldValue([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId);
		[DispId(31)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDstFieldValue([In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[DispId(32)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetSrcTransAppDisplayName();
		[DispId(33)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDstTransAppDisplayName();
		[DispId(34)]
		int GetSrcTransAppId();
		[DispId(35)]
		int GetDstTransAppId();
		/// <summary>
		/// SaveMapping returns an int result, while the other mapping changes return nothing.
		/// </summary>
		[DispId(36)]
		int SaveMapping();
	};
	
#endif
	// implementation
	
	// Declaration
	[ClassInterface(ClassInterfaceType.None)]
	[ComImport()]
	[Guid("9FF15978-D8D8-4704-A4A3-E6E3014E7039")]
	public class FieldMappingClass : IRFieldMapping, FieldMapping
	{
		/// <summary>
		/// The extern InternalCall methods have no managed body. The runtime forwards each call to
		/// the COM object that ComImport names by this GUID. Every DispId here must equal the one
		/// on the interface.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern int FieldsAreLinked([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		public virtual extern int LinkIsValid([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		public virtual extern int GetSrcFieldCount();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		public virtual extern int GetDstFieldCount();
		/// <summary>
		/// UnmanagedType.Interface hands back the COM interface pointer wrapped as Fields.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Fields GetSrcFields();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Fields GetDstFields();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		public virtual extern int GetSrcFieldPosition([In] int nIndex);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8)]
		public virtual extern int GetDstFieldPosition([In] int nIndex);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(9)]
		public virtual extern int GetSrcLinkCount([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		public virtual extern int GetDstLinkCount([In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Fields GetSrcLinkedFields([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Fields GetDstLinkedFields([In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(13)]
		public virtual extern int GetSrcFieldIdxForFieldId([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(14)]
		public virtual extern int GetDstFieldIdxForFieldId([In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(15)]
		public virtual extern int GetLinkOrder([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(16)]
		public virtual extern void SetLinkOrder([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId, [In] int nVal);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(17)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetSeparator([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(18)]
		public virtual extern void SetSeparator([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsVal);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(19)]
		public virtual extern void CreateLink([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(20)]
		public virtual extern void RemoveLink([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId, [In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(21)]
		public virtual extern void RemoveAllLinks();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(22)]
		public virtual extern void LoadDefaultMapping();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(23)]
		public virtual extern void RestoreCurrentMapping();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(24)]
		public virtual extern void ArrangeLinks();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(25)]
		public virtual extern void LoadFieldData();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(26)]
		public virtual extern int MoveFirstSrcRecord();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(27)]
		public virtual extern int MoveFirstDstRecord();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(28)]
		public virtual extern int MoveNextSrcRecord();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(29)]
		public virtual extern int MoveNextDstRecord();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(30)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetSrcFieldValue([In][MarshalAs(UnmanagedType.BStr)] string bsSrcFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(31)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetDstFieldValue([In][MarshalAs(UnmanagedType.BStr)] string bsDstFieldId);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(32)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetSrcTransAppDisplayName();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(33)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetDstTransAppDisplayName();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(34)]
		public virtual extern int GetSrcTransAppId();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(35)]
		public virtual extern int GetDstTransAppId();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(36)]
		public virtual extern int SaveMapping();
	};
	
}; // NorriRix
