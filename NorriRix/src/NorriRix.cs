/*
 * Declares managed wrappers for COM coclasses so .NET code can create native objects by their
 * class ids and call them. Each class is marked ComImport with a Guid, so constructing it with new
 * asks COM to create that coclass. Each extern InternalCall member has no body, and the runtime
 * forwards the call through the COM interface that member belongs to. ClassInterfaceType.None
 * means no class interface is generated, so callers reach the members through the listed
 * interfaces. Contracts hands out Contract objects from Add and get_Contract, while the other
 * classes take contract and app ids as plain integers.
 */
namespace NorriRix
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The CoContracts coclass implements the Contracts interface.
	/// </summary>	
	[ComImport, Guid("82CA15AF-C440-4977-A2F0-91A8C7AA23AB"), ClassInterface(ClassInterfaceType.None)]
	public partial class ContractsClass : IRContracts, Contracts
	{
		/// <summary>
		/// Late-bound callers invoke this member by dispatch id 3 rather than by name. The returned
		/// Contract crosses as a COM interface pointer, and DefMapFileName is sent in as a BSTR
		/// copy only.
		/// </summary>
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return : MarshalAs(UnmanagedType.Interface)]
		public virtual extern Contract Add([In] int App1Id, [In] int App2Id, [In] int TransferMode, [In, MarshalAs(UnmanagedType.BStr)] string DefMapFileName);
		/// <summary>
		/// The contract is looked up by ContractId and marshaled back as an interface pointer
		/// wrapped for managed use. A failing HRESULT from the native side surfaces as an
		/// exception, because PreserveSig is not set.
		/// </summary>
		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return : MarshalAs(UnmanagedType.Interface)]
		public virtual extern Contract get_Contract([In] int ContractId);
		/// <summary>
		/// Nothing is returned, so a failure can only show up as an exception raised from the
		/// HRESULT.
		/// </summary>
		[DispId(5)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Remove([In] int ContractId);
	}

	/// <summary>
	/// The CoContract coclass implements the Contract interfaces.
	/// </summary>
	[ComImport, Guid("761373D7-C7AD-4435-8FFF-EACD728D398E"), ClassInterface(ClassInterfaceType.None)]
	public partial class ContractClass : IRContract, Contract, IRContract2, IRContract3
	{
		/// <summary>
		/// Every member here is an explicit interface implementation, so callers reach it only
		/// after casting to IRContract2 or IRContract3. Where property names repeat, each interface
		/// still gets its own member, and calls dispatch through that interface.
		/// </summary>
		extern int IRContract2.Id
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		extern int IRContract2.App1Id 
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		extern int IRContract2.App2Id
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		extern int IRContract2.Trans1Id
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		extern int IRContract2.Trans2Id
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		/// <summary>
		/// The getter turns the returned BSTR into a managed string. The setter sends a copy in,
		/// and the In marker means no change flows back to the caller's value.
		/// </summary>
		extern string IRContract2.CustomData 
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return : MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param : In,  MarshalAs(UnmanagedType.BStr)]
			set;

		}
		extern int IRContract2.TransferMode 
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param : In]
			set;
		}
		/// <summary>
		/// LastUsed is read-only and has no MarshalAs. It therefore uses the default DateTime
		/// marshaling, which for COM is the OLE Automation DATE type.
		/// </summary>
		extern DateTime IRContract2.LastUsed
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		extern string IRContract2.App1DisplayName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return : MarshalAs(UnmanagedType.BStr)]
			get;
		}
		extern string IRContract2.App2DisplayName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return : MarshalAs(UnmanagedType.BStr)]
			get;
		}
		/// <summary>
		/// IRContract3 repeats every IRContract2 property and adds the selection and sync members
		/// below. The two sets are declared separately because an explicit implementation belongs
		/// to one interface only.
		/// </summary>
		extern int IRContract3.Id
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		extern int IRContract3.App1Id 
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		extern int IRContract3.App2Id
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		extern int IRContract3.Trans1Id
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		extern int IRContract3.Trans2Id
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		extern string IRContract3.CustomData 
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return : MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param : In,  MarshalAs(UnmanagedType.BStr)]
			set;
		}
		extern int IRContract3.TransferMode 
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param : In]
			set;
		}
		extern DateTime IRContract3.LastUsed
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		extern string IRContract3.App1DisplayName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return : MarshalAs(UnmanagedType.BStr)]
			get;
		}
		extern string IRContract3.App2DisplayName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return : MarshalAs(UnmanagedType.BStr)]
			get;
		}
		/// <summary>
		/// IsSelected, SyncAppType, SyncStatus and both force flags are typed int with plain In
		/// setters. Any value is passed as a 32-bit integer, with no conversion to bool or enum on
		/// this side.
		/// </summary>
		extern int IRContract3.IsSelected 
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param : In]
			set;
		}
		extern int IRContract3.SyncAppType 
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param : In]
			set;
		}
		extern int IRContract3.SyncStatus 
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param : In]
			set;
		}
		extern int IRContract3.GuiForceFullSync 
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param : In]
			set;
		}
		extern int IRContract3.DevForceFullSync 
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param : In]
			set;
		}
		/// <summary>
		/// Both sub-selection strings travel in each direction as BSTRs, with In on the setter so
		/// the native side's copy is never written back.
		/// </summary>
		extern string IRContract3.SrcSubSelection
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return : MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param : In, MarshalAs(UnmanagedType.BStr)]
			set;
		}
		extern string IRContract3.DstSubSelection
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return : MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param : In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

	}

	/// <summary>
	/// The CoDeleteConfirmation coclass implements the DeleteConfirmation interface.
	/// </summary>	
	[ComImport, Guid("48856C84-7337-4380-9759-3570D1C4FE7D"), ClassInterface(ClassInterfaceType.None)]
	public class DeleteConfirmationClass : IRDeleteConfirmation, DeleteConfirmation
	{
		/// <summary>
		/// Every call is keyed by a contract id and app id pair. Records are named by the BSTR id
		/// that GetRecordId returns, and GetAction and SetAction take that same id.
		/// </summary>
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern int GetCount([In] int nContractId, [In] int nAppId);
		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return : MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetRecordId([In] int nContractId, [In] int nAppId, [In] int nIndex);
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern int GetAction([In] int nContractId, [In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);
		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void SetAction([In] int nContractId, [In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId, [In] int newval);
		/// <summary>
		/// SetAllActions takes no record id, unlike SetAction, so it acts on the contract and app
		/// pair as a whole.
		/// </summary>
		[DispId(5)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void SetAllActions([In] int nContractId, [In] int nAppId, [In] int newval);
		[DispId(6)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void ClearActions([In] int nContractId, [In] int nAppId);
	}

	/// <summary>
	/// The CoErrorInformation coclass implements the ErrorInformation interface.
	/// </summary>
	[ComImport, Guid("6FB5D1ED-8CDF-4569-BE02-70F29BF771B2"), ClassInterface(ClassInterfaceType.None)]
	public class ErrorInformationClass : IRErrorInformation, ErrorInformation
	{
		/// <summary>
		/// The accessors below are written as get_ and set_ methods rather than C# properties
		/// because they take extra arguments, which is how COM indexed properties map into C#.
		/// </summary>
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern int get_ErrorCount([In] int nAppId);
		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern int get_WarningCount([In] int nAppId);
		[DispId(5)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return : MarshalAs(UnmanagedType.BStr)]
		public virtual extern string get_RecordId([In] int nAppId, [In] int nIndex);
		[DispId(6)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return : MarshalAs(UnmanagedType.BStr)]
		public virtual extern string get_ErrorRecordId([In] int nAppId, [In] int nIndex);
		[DispId(7)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return : MarshalAs(UnmanagedType.BStr)]
		public virtual extern string get_WarningRecordId([In] int nAppId, [In] int nIndex);
		/// <summary>
		/// get_ErrorString and set_ErrorString share DispId 8 because they are the two accessors of
		/// one dispatch property. Late-bound callers choose between them by the invoke kind, not by
		/// the id.
		/// </summary>
		[DispId(8)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return : MarshalAs(UnmanagedType.BStr)]
		public virtual extern string get_ErrorString([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);
		/// <summary>
		/// pVal is the value to store, and it goes last, in the position COM property setters use.
		/// </summary>
		[DispId(8)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void set_ErrorString([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId, [In, MarshalAs(UnmanagedType.BStr)] string pVal);
		[DispId(9)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern int get_ErrorAction([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);
		/// <summary>
		/// This setter shares DispId 9 with get_ErrorAction for the same reason as the ErrorString
		/// pair.
		/// </summary>
		[DispId(9)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void set_ErrorAction([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId, [In] int pVal);
		[DispId(10)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern int get_ErrorType([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);
		/// <summary>
		/// The text comes back through the ref pVal BSTR rather than a return value. The marshaler
		/// sends the caller's current string in and replaces it with whatever the native side
		/// writes, so the variable must be assigned, even to null, before the call and read
		/// afterwards.
		/// </summary>
		[DispId(11)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void GetRecordAsString([In] int nAppId, [In] int nContractId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId, [In] int nRecStatus, [In, MarshalAs(UnmanagedType.BStr)] string bstrLinePrefix, [MarshalAs(UnmanagedType.BStr)] ref string pVal);
		[DispId(12)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern int GetLastErrorCode();
		[DispId(13)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return : MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetLastErrorMsg();
		[DispId(14)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Add([In] int nAppId, [In] int nErrType, [In] int nErrAction, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId, [In, MarshalAs(UnmanagedType.BStr)] string bstrDescription);
		[DispId(15)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void ClearErrors([In] int nAppId);
		/// <summary>
		/// Clear takes no app id, unlike ClearErrors, and ClearAllNewFlags likewise lacks the id
		/// that ClearNewFlags takes.
		/// </summary>
		[DispId(16)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Clear();
		[DispId(17)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void ClearNewFlags([In] int nAppId);
		[DispId(18)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void ClearAllNewFlags();
		[DispId(19)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern int IsNew([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);
		[DispId(20)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern int GetRecordAppId([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);
	}

	/// <summary>
	/// The CoField coclass implements the Field interface.
	/// </summary>	
	[ComImport, Guid("3B120AAD-1545-47EC-99AE-7C9CE117E06A"), ClassInterface(ClassInterfaceType.None)]
	public partial class FieldClass : IRField, Field
	{
		/// <summary>
		/// ReloadFields is an int rather than a bool, so the caller passes the flag as a 32-bit
		/// integer in the form the native method declares.
		/// </summary>
		[DispId(6)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Save([In] int ReloadFields);
	}
}
