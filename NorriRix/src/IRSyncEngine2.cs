/*
 * Declares the managed view of a native COM dual interface for a sync engine, so each call goes
 * through the runtime callable wrapper to the native object identified by the Guid. The
 * TypeLibType value 4160 combines the FDual and FDispatchable flags. Every member is an
 * InternalCall stub with no managed body. The runtime binds each member by its position in the
 * declaration, which has to line up with the native vtable, while the DispId values serve
 * late-bound IDispatch callers. Strings cross as BSTRs, and a failing HRESULT surfaces as an
 * exception, so an int return is the native [out, retval] value and not a status code.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorriRix
{
	[Guid("1654BED9-723F-4F37-B664-FD5AB5504F0E")]
	[TypeLibType(4160)]
	[ComImport]
	public partial interface IRSyncEngine2
	{
		/// <summary>
		/// Open and Close take no arguments and return nothing, so any failure inside them reaches
		/// the caller only as an exception thrown by the wrapper.
		/// </summary>
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Open();

		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Close();

		/// <summary>
		/// This getter shares DispId 7 with set_UpdateMode because IDispatch treats the two as the
		/// get and put halves of one indexed property, with ContractId as the index. C# cannot
		/// declare a named parameterized property on an interface, so both halves appear as plain
		/// methods.
		/// </summary>
		[DispId(7)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int get_UpdateMode([In] int ContractId);

		/// <summary>
		/// The trailing pVal is the value being stored. The index argument comes first, so the
		/// signature is the getter's signature plus one parameter.
		/// </summary>
		[DispId(7)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void set_UpdateMode([In] int ContractId, [In] int pVal);

		[DispId(8)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int get_HostAppWnd([In] int TransId);

		[DispId(9)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_MachineId([In] int TransId);

		[DispId(10)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_MachineDisplayName([In] int TransId);

		/// <summary>
		/// This is the same get/put pairing as UpdateMode, but indexed by both AppId and
		/// ContractId. The setter at DispId 11 takes the same two indexes followed by the new
		/// value.
		/// </summary>
		[DispId(11)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int get_FirstRecordContainsFieldName([In] int AppId, [In] int ContractId);

		[DispId(11)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void set_FirstRecordContainsFieldName([In] int AppId, [In] int ContractId, [In] int pVal);

		/// <summary>
		/// The returned interface pointer is wrapped for the caller as Fields. Without
		/// Marshal.ReleaseComObject, the native object stays referenced until the wrapper is
		/// collected.
		/// </summary>
		[DispId(12)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Fields get_AppFields([In] int AppId, [In] int ContractId);

		[DispId(13)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filters get_AppFilters([In] int AppId, [In] int ContractId);

		[DispId(14)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ForceFullSync([In] int ContractId);

		[DispId(15)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SaveSettings([In] int ContractId);

		[DispId(16)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int TransferConvert([In] int ContractId, [In] int UseReverseOrder);

		[DispId(17)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void TransferUpdate([In] int ContractId, [In] int UseReverseOrder);

		/// <summary>
		/// This takes the same leading arguments as TransferConvert plus four names. Each string is
		/// converted to a BSTR for the duration of the call, so a null C# string arrives as a null
		/// BSTR.
		/// </summary>
		[DispId(18)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int FileTransferConvert([In] int ContractId, [In] int UseReverseOrder, [In][MarshalAs(UnmanagedType.BStr)] string SrcName, [In][MarshalAs(UnmanagedType.BStr)] string SrcDispName, [In][MarshalAs(UnmanagedType.BStr)] string DstName, [In][MarshalAs(UnmanagedType.BStr)] string DstDispName);

		[DispId(19)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void FileTransferUpdate([In] int ContractId, [In] int UseReverseOrder, [In][MarshalAs(UnmanagedType.BStr)] string SrcName, [In][MarshalAs(UnmanagedType.BStr)] string SrcDispName, [In][MarshalAs(UnmanagedType.BStr)] string DstName, [In][MarshalAs(UnmanagedType.BStr)] string DstDispName);

		[DispId(20)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetSyncStatus([In] int ContractId);

		[DispId(21)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int SyncConvert([In] int ContractId);

		[DispId(22)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SyncUpdate([In] int ContractId);

		/// <summary>
		/// Window handles such as ParentWnd are passed as plain ints, and the wrapper applies no
		/// handle conversion.
		/// </summary>
		[DispId(23)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ShowMapping([In] int ContractId, [In] int UseReverseOrder, [In] int ParentWnd, [In] int EnableShowData, [In] int UseApp2AsSrc, [In] int MaxRecCount);

		/// <summary>
		/// ContractIds is marshalled as a VARIANT, so the runtime picks the VARIANT type from the
		/// boxed value. For example, an int[] travels as a SAFEARRAY of 4-byte integers inside the
		/// VARIANT.
		/// </summary>
		[DispId(24)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int ResolveConflicts([In][MarshalAs(UnmanagedType.Struct)] object ContractIds, [In] int ParentWnd);

		[DispId(26)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int ReportErrors([In][MarshalAs(UnmanagedType.Struct)] object ContractIds, [In] int ParentWnd);

		[DispId(27)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string DoChangeProcessing([In] int AppId, [In] int ContractId, [In] int ProfileId, [In] int SourceApp, [In][MarshalAs(UnmanagedType.BStr)] string Selection, [In][MarshalAs(UnmanagedType.BStr)] string SubSelection);

		[DispId(28)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string ValidateAppInfo([In] int AppId, [In] int ContractId, [In] int ProfileId, [In] int SourceApp, [In][MarshalAs(UnmanagedType.BStr)] string Selection, [In][MarshalAs(UnmanagedType.BStr)] string SubSelection);

		[DispId(29)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void TranslatorSettings([In] int TransId, [In] int InitSettings);

		[DispId(30)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		SuppSelections EnumSuppSelections([In] int TransId, [In][MarshalAs(UnmanagedType.BStr)] string Selection, [In][MarshalAs(UnmanagedType.BStr)] string SubSelection, [In] int SilentMode, [In] int ParentWnd);

		/// <summary>
		/// This extends ShowMapping with WaitWnd after ParentWnd, and with a help file plus three
		/// help context ids at the end. Arguments are passed positionally, so their order must
		/// follow this declaration exactly.
		/// </summary>
		[DispId(34)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ShowMapping2([In] int ContractId, [In] int UseReverseOrder, [In] int ParentWnd, [In] int WaitWnd, [In] int EnableShowData, [In] int UseApp2AsSrc, [In] int MaxRecCount, [In][MarshalAs(UnmanagedType.BStr)] string HelpFile, [In] int EditMapContextId, [In] int EditSepContextId, [In] int ShowDataContextId);

		/// <summary>
		/// This keeps the two parameters of ResolveConflicts and appends HelpFile and
		/// HelpContextId, as ReportErrors2 below does for ReportErrors.
		/// </summary>
		[DispId(35)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int ResolveConflicts2([In][MarshalAs(UnmanagedType.Struct)] object ContractIds, [In] int ParentWnd, [In][MarshalAs(UnmanagedType.BStr)] string HelpFile, [In] int HelpContextId);

		[DispId(37)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int ReportErrors2([In][MarshalAs(UnmanagedType.Struct)] object ContractIds, [In] int ParentWnd, [In][MarshalAs(UnmanagedType.BStr)] string HelpFile, [In] int HelpContextId);

		[DispId(38)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void EnableFullSyncDiscardOption([In] int AppId, [In] int ContractId, [In] int Enable);

		[DispId(39)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ConfigureSyncList([In] int SrcAppId, [In] int ContractId, [In] int UseUI, [In] int HideRecSplitUI, [In] int HideAddNewRecChk, [In] int ParentWnd, [In][MarshalAs(UnmanagedType.BStr)] string HelpFile, [In] int HelpContextId, [In] int SplitDlgHelpContextId);

		[DispId(40)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void RemoveSyncList([In] int ContractId);

		/// <summary>
		/// This is another indexed get/put pair keyed on ContractId alone, and both halves share
		/// DispId 41.
		/// </summary>
		[DispId(41)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int get_AddNewRecordsToSyncList([In] int ContractId);

		[DispId(41)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void set_AddNewRecordsToSyncList([In] int ContractId, [In] int pVal);

		[DispId(42)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void TransSaveSettings([In] int TransId);

		[DispId(43)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int get_IsSyncListConfigured([In] int ContractId);

		[DispId(44)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetSyncStatus2([In] int ContractId, [In][MarshalAs(UnmanagedType.BStr)] string HelpFile);

		[DispId(45)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Filters2 get_AppFilters2([In] int AppId, [In] int ContractId);

		/// <summary>
		/// The method is declared void, so the result comes back through pProceed, which the
		/// wrapper fills from the native out value after the call.
		/// </summary>
		[DispId(46)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ConfirmDelRecordsForOneApp([In] int lContractId, [In] int lParentWnd, [In][MarshalAs(UnmanagedType.BStr)] string HelpFile, [In] int lHelpContextId, out int pProceed);

		[DispId(48)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SaveSettingsEx([In] int ContractId, [In] int nCounter);

		[DispId(49)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ResetOps([In] int ContractId);

		/// <summary>
		/// ShowMapping3 takes exactly the parameters of ShowMapping2 but returns an int, so callers
		/// that need a value back use this form.
		/// </summary>
		[DispId(50)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int ShowMapping3([In] int ContractId, [In] int UseReverseOrder, [In] int ParentWnd, [In] int WaitWnd, [In] int EnableShowData, [In] int UseApp2AsSrc, [In] int MaxRecCount, [In][MarshalAs(UnmanagedType.BStr)] string HelpFile, [In] int EditMapContextId, [In] int EditSepContextId, [In] int ShowDataContextId);

		/// <summary>
		/// This has the same parameters as DoChangeProcessing, but its result is an int instead of
		/// a BSTR.
		/// </summary>
		[DispId(51)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int DoChangeProcessing2([In] int AppId, [In] int ContractId, [In] int ProfileId, [In] int SourceApp, [In][MarshalAs(UnmanagedType.BStr)] string Selection, [In][MarshalAs(UnmanagedType.BStr)] string SubSelection);

		[DispId(52)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetStringFromResource([In] int ResourceID);

		[DispId(53)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int TranslatorSettings2([In] int TransId, [In] int InitSettings);

		/// <summary>
		/// With no MarshalAs on psaNameArray, the string[] uses default COM array marshalling as a
		/// SAFEARRAY of BSTRs, which the wrapper builds from what the native side returns.
		/// </summary>
		[DispId(54)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetTrialRecordsFromPIM([In] int PIMAppId, [In] int ContractId, out string[] psaNameArray);

		/// <summary>
		/// The ref object[] is marshalled in both directions as a SAFEARRAY of VARIANTs. The
		/// caller's array is sent in and may be replaced by the array the engine hands back.
		/// </summary>
		[DispId(55)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetConnectedDevicesFromTrans([In] int TransId, [In] int ConfigurationMode, ref object[] psaDeviceArray);

		[DispId(56)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetConnectedDeviceForTrans([In] int TransId, [In][MarshalAs(UnmanagedType.BStr)] string bsDeviceID, [In][MarshalAs(UnmanagedType.BStr)] string bsDeviceType);

		[DispId(57)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int VerifyCurProfileDeviceId([In] int TransId);

		[DispId(58)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetMailFilters([In] int MailFolder, [In][MarshalAs(UnmanagedType.Interface)] MailFilterObj pMailFilter);

		/// <summary>
		/// This uses the same in/out SAFEARRAY pattern as GetConnectedDevicesFromTrans. After the
		/// call, psaRecords holds whatever array the engine returned.
		/// </summary>
		[DispId(59)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetRecordIDsFromTrans([In] int TransId, [In] int AppType, ref object[] psaRecords);

		/// <summary>
		/// The get, delete, add and update record calls all address records by the same TransId and
		/// AppType pair, and records and ids cross as BSTRs.
		/// </summary>
		[DispId(60)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetRecordFromTrans([In] int TransId, [In] int AppType, [In][MarshalAs(UnmanagedType.BStr)] string RecordId);

		[DispId(61)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void DeleteRecordFromTrans([In] int TransId, [In] int AppType, [In][MarshalAs(UnmanagedType.BStr)] string RecordId);

		[DispId(62)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string AddRecordToTrans([In] int TransId, [In] int AppType, [In][MarshalAs(UnmanagedType.BStr)] string Record);

		[DispId(63)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void UpdateRecordToTrans([In] int TransId, [In] int AppType, [In][MarshalAs(UnmanagedType.BStr)] string RecordId, [In][MarshalAs(UnmanagedType.BStr)] string Record);

		/// <summary>
		/// Output arrives through two by-ref parameters: pVal receives the string and plErrorId
		/// receives an error id. That error id is separate from the HRESULT, so a call that does
		/// not throw can still report one.
		/// </summary>
		[DispId(64)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetStringValueFromTranslator([In] int lAppId, [In] int lContractId, [In] int lProfileId, [In] int lTransStrId, [MarshalAs(UnmanagedType.BStr)] ref string pVal, ref int plErrorId);

		/// <summary>
		/// pConfigString is [In][Out], so its current text is sent to the engine and whatever
		/// string the engine leaves there replaces the caller's variable. plErrorId and
		/// pbsErrorString return a numeric and a text error alongside it.
		/// </summary>
		[DispId(65)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetConfigInfo([In] int lAppId, [In] int lContractId, [In] int lProfileId, [In][MarshalAs(UnmanagedType.BStr)] string bsConfigGroupSelector, [MarshalAs(UnmanagedType.BStr)][In][Out] ref string pConfigString, ref int plErrorId, [MarshalAs(UnmanagedType.BStr)] ref string pbsErrorString);

		/// <summary>
		/// ValidateConfigInfo has the same signature as GetConfigInfo. SaveValidatedConfigInfo
		/// below drops the config string and keeps only the selector and the two error outputs.
		/// </summary>
		[DispId(66)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ValidateConfigInfo([In] int lAppId, [In] int lContractId, [In] int lProfileId, [In][MarshalAs(UnmanagedType.BStr)] string bsConfigGroupSelector, [MarshalAs(UnmanagedType.BStr)][In][Out] ref string pConfigString, ref int plErrorId, [MarshalAs(UnmanagedType.BStr)] ref string pbsErrorString);

		[DispId(67)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SaveValidatedConfigInfo([In] int lAppId, [In] int lContractId, [In] int lProfileId, [In][MarshalAs(UnmanagedType.BStr)] string bsConfigGroupSelector, ref int plErrorId, [MarshalAs(UnmanagedType.BStr)] ref string pbsErrorString);

		[DispId(68)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void StartSync();

		/// <summary>
		/// The result comes back as an interface pointer wrapped as FieldMapping.
		/// </summary>
		[DispId(69)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		FieldMapping GetFieldMapping([In] int nContractId, [In] int bUseReverseOrder, [In] int nMaxRecordCount);

		[DispId(70)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int IsTranslatorDllInitialized([In] int nTranslatorId);

		/// <summary>
		/// Unlike GetConfigInfo, this takes no application, contract or profile ids and has no
		/// error outputs. lTranslatorType comes last, after the in/out config string.
		/// </summary>
		[DispId(71)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetGeneralConfigInfo([In][MarshalAs(UnmanagedType.BStr)] string bsConfigGroupSelector, [MarshalAs(UnmanagedType.BStr)][In][Out] ref string pConfigString, [In] int lTranslatorType);
	}
}
