/*
 * Declares two COM interfaces imported with ComImport, so every call is forwarded to an external
 * COM object whose interface is identified by the Guid; nothing is implemented in .NET. IRFilters2
 * builds a filter collection: each Add method takes a field id and criteria and returns a Filter,
 * and RemoveItem and RemoveAll drop entries. IRFinalStatus is read-mostly, exposing a status
 * string, an error code and description, and counts addressed by an index and an nSrcDst value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorriRix
{
	
	[Guid("A6E9D72D-4907-497C-86B9-B2FF954B1B40")]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDual)]
	[ComImport]
	public partial interface IRFilters2
	{
		/// <summary>
		/// The DispId values must match the COM type library, because late-bound callers invoke
		/// members through IDispatch by id. Declaration order also fixes the vtable slots used by
		/// early-bound calls, so reordering or inserting members breaks the binding.
		/// </summary>
		[DispId(3)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter get_Filter([MarshalAs(UnmanagedType.BStr), In] string FieldId);

		/// <summary>
		/// Strings are marshaled as BSTRs. Integer parameters such as ApplyToRecurAlone cross as
		/// plain 32-bit values, not as marshaled booleans.
		/// </summary>
		[DispId(4)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddDate([MarshalAs(UnmanagedType.BStr), In] string FieldId, [In] DateTime From, [In] DateTime To, [In] int ApplyToRecurAlone);

		[DispId(5)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddText([MarshalAs(UnmanagedType.BStr), In] string FieldId, [MarshalAs(UnmanagedType.BStr), In] string Text, [In] int Contains);

		[DispId(6)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddBoolean([MarshalAs(UnmanagedType.BStr), In] string FieldId, [In] int Data);

		[DispId(7)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddFileSize([In] int FileSize);

		[DispId(8)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddFileType([In] int FileType);

		/// <summary>
		/// Comparison and Operator are 16-bit shorts, so values outside -32768..32767 cannot be
		/// passed.
		/// </summary>
		[DispId(9)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddTextEx([MarshalAs(UnmanagedType.BStr), In] string FieldId, [MarshalAs(UnmanagedType.BStr), In] string Text, [In] short Comparison, [In] short Operator);

		[DispId(10)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddInstanceCounts([MarshalAs(UnmanagedType.BStr), In] string FieldId, [In] int CountPastInstances, [In] int CountFutureInstances);

		/// <summary>
		/// The valid range for Index is enforced by the COM object, not by this declaration.
		/// </summary>
		[DispId(11)]
		void RemoveItem([In] int Index);

		[DispId(12)]
		void RemoveAll();

		[DispId(13)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddNumeric([MarshalAs(UnmanagedType.BStr), In] string FieldId, [In] double Data, [In] int CompOp);

		[DispId(14)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddCustom([MarshalAs(UnmanagedType.BStr), In] string FieldId, [MarshalAs(UnmanagedType.BStr), In] string filterName, [MarshalAs(UnmanagedType.BStr), In] string filterText, [In] int FldType, [In] int FldFlags, [In] short Operator, [In] int CompOperator);

		[DispId(15)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string ListCustomFilters([MarshalAs(UnmanagedType.BStr), In] string separator);

		[DispId(16)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddNumericEx([MarshalAs(UnmanagedType.BStr), In] string FieldId, [In] double Data, [In] int CompOp, [In] short Operator);

		[DispId(17)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddBooleanEx([MarshalAs(UnmanagedType.BStr), In] string FieldId, [In] int Data, [In] short Operator);

		[DispId(18)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filter AddCustomEx([MarshalAs(UnmanagedType.BStr), In] string FieldId, [MarshalAs(UnmanagedType.BStr), In] string filterName, [MarshalAs(UnmanagedType.BStr), In] string filterText, [In] int FldType, [In] int FldFlags, [In] short Operator, [In] int CompOperator);
	}

	[Guid("FE9317D9-BFC6-4F97-81BF-A733D3D96AC5")]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface IRFinalStatus
	{
		[DispId(1)]
		string LastSync { [DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(2)]
		int Count { [DispId(2)] get; }

		/// <summary>
		/// IndexerName exposes this indexer to COM as CountSyncedAt, while C# callers still write
		/// status[i].
		/// </summary>
		[IndexerName("CountSyncedAt")]
		[DispId(3)]
		int this[[In] int nIdx]
		{
			[DispId(3)]
			get;
		}

		/// <summary>
		/// This member and the get_*CountAt members that follow each take the same nIdx and nSrcDst
		/// pair to select an entry, and ResetCountsAt uses that pair as well.
		/// </summary>
		[DispId(4)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_AppNameAt([In] int nIdx, [In] int nSrcDst);

		[DispId(5)]
		int get_NewCountAt([In] int nIdx, [In] int nSrcDst);

		[DispId(6)]
		int get_ModCountAt([In] int nIdx, [In] int nSrcDst);

		[DispId(7)]
		int get_DelCountAt([In] int nIdx, [In] int nSrcDst);

		[DispId(8)]
		int get_ConflictCountAt([In] int nIdx, [In] int nSrcDst);

		[DispId(9)]
		int get_DelConfirmedCountAt([In] int nIdx, [In] int nSrcDst);

		[DispId(10)]
		int ErrorCode { [DispId(10)] get; }

		[DispId(11)]
		string ErrorDesc { [DispId(11)] [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(12)]
		void ResetCountSynced();

		[DispId(13)]
		void ResetCountsAt([In] int nIdx, [In] int nSrcDst);

		[DispId(14)]
		int ProfileId { [DispId(14)] get; }

		/// <summary>
		/// The getter and setter share DispId 15, and [param: In] marks the assigned value as input
		/// only.
		/// </summary>
		[DispId(15)]
		int KeepCounts { [DispId(15)] get; [param: In] [DispId(15)] set; }
	}
}
