/*
 * Declares a managed wrapper for a COM class identified by the GUID below. Creating it with new
 * makes the runtime create the COM object. Every method here is an extern with no managed body,
 * and the runtime forwards each call to that object through the implemented interfaces. Data
 * crosses the boundary as 32-bit ints, BSTR strings, VARIANTs, SAFEARRAYs and interface pointers,
 * converted according to the marshaling attributes on each parameter and return. The class
 * declares no fields, so all state lives in the COM object.
 */
namespace NorriRix
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ClassInterface((short) 0), TypeLibType(2), Guid("AF345A88-85EC-4DEB-8164-484D154C1538"), ComImport]
    public partial class SyncEngine2Class : IRSyncEngine2, SyncEngine2
    {
        // Methods
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        public virtual extern void Open();
        /// <summary>
        /// Each method without a SpecialName flag is an ordinary COM method, invoked through
        /// IDispatch by the DispId given here. A failing HRESULT surfaces in managed code as an
        /// exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern void Close();
        /// <summary>
        /// get_UpdateMode and set_UpdateMode share DispId 7, so through IDispatch they are the read
        /// and write halves of one property indexed by ContractId. SpecialName marks them as
        /// accessors, since C# cannot declare a property that takes arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(7)]
        public virtual extern int get_UpdateMode([In] int ContractId);
        /// <summary>
        /// The value to store comes last as pVal, after the index argument, following the COM
        /// convention for property puts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(7)]
        public virtual extern void set_UpdateMode([In] int ContractId, [In] int pVal);
        /// <summary>
        /// Only a getter is declared for DispId 8, so this indexed property is read-only from
        /// managed code.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(8)]
        public virtual extern int get_HostAppWnd([In] int TransId);
        /// <summary>
        /// The returned BSTR is copied into a managed string, and the marshaler frees the native
        /// copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(9)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_MachineId([In] int TransId);
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(10)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_MachineDisplayName([In] int TransId);
        /// <summary>
        /// This property is indexed by two arguments, AppId then ContractId. The setter below takes
        /// the same two arguments and then pVal.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(11)]
        public virtual extern int get_FirstRecordContainsFieldName([In] int AppId, [In] int ContractId);
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(11)]
        public virtual extern void set_FirstRecordContainsFieldName([In] int AppId, [In] int ContractId, [In] int pVal);
        /// <summary>
        /// The returned interface pointer is wrapped in a runtime callable wrapper. The COM
        /// reference stays held until that wrapper is collected or released with
        /// Marshal.ReleaseComObject.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(12)]
        public virtual extern Fields get_AppFields([In] int AppId, [In] int ContractId);
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(13)]
        public virtual extern Filters get_AppFilters([In] int AppId, [In] int ContractId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
        public virtual extern void ForceFullSync([In] int ContractId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(15)]
        public virtual extern void SaveSettings([In] int ContractId);
        /// <summary>
        /// 0x10 is DispId 16, following 15 on SaveSettings; the hex and decimal DispIds in this
        /// class are one numbering. UseReverseOrder is passed as a plain int with no boolean
        /// conversion.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10)]
        public virtual extern int TransferConvert([In] int ContractId, [In] int UseReverseOrder);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x11)]
        public virtual extern void TransferUpdate([In] int ContractId, [In] int UseReverseOrder);
        /// <summary>
        /// The four names go across as separate BSTRs. A null managed string is passed as a null
        /// BSTR rather than an empty one.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12)]
        public virtual extern int FileTransferConvert([In] int ContractId, [In] int UseReverseOrder, [MarshalAs(UnmanagedType.BStr), In] string SrcName, [MarshalAs(UnmanagedType.BStr), In] string SrcDispName, [MarshalAs(UnmanagedType.BStr), In] string DstName, [MarshalAs(UnmanagedType.BStr), In] string DstDispName);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x13)]
        public virtual extern void FileTransferUpdate([In] int ContractId, [In] int UseReverseOrder, [MarshalAs(UnmanagedType.BStr), In] string SrcName, [MarshalAs(UnmanagedType.BStr), In] string SrcDispName, [MarshalAs(UnmanagedType.BStr), In] string DstName, [MarshalAs(UnmanagedType.BStr), In] string DstDispName);
        /// <summary>
        /// GetSyncStatus2 at DispId 0x2c takes the same ContractId plus a HelpFile string and also
        /// returns an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(20)]
        public virtual extern int GetSyncStatus([In] int ContractId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x15)]
        public virtual extern int SyncConvert([In] int ContractId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x16)]
        public virtual extern void SyncUpdate([In] int ContractId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x17)]
        public virtual extern void ShowMapping([In] int ContractId, [In] int UseReverseOrder, [In] int ParentWnd, [In] int EnableShowData, [In] int UseApp2AsSrc, [In] int MaxRecCount);
        /// <summary>
        /// ContractIds is marshaled as a VARIANT. A managed int[] passed here therefore reaches the
        /// COM side as a VARIANT holding a SAFEARRAY, and a single int as a VARIANT holding one
        /// integer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x18)]
        public virtual extern int ResolveConflicts([MarshalAs(UnmanagedType.Struct), In] object ContractIds, [In] int ParentWnd);
        /// <summary>
        /// This uses the same VARIANT marshaling for ContractIds as ResolveConflicts. ReportErrors2
        /// at 0x25 adds a help file and a context id.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1a)]
        public virtual extern int ReportErrors([MarshalAs(UnmanagedType.Struct), In] object ContractIds, [In] int ParentWnd);
        /// <summary>
        /// DoChangeProcessing2 at DispId 0x33 takes the same six arguments but returns an int
        /// instead of a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1b)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string DoChangeProcessing([In] int AppId, [In] int ContractId, [In] int ProfileId, [In] int SourceApp, [MarshalAs(UnmanagedType.BStr), In] string Selection, [MarshalAs(UnmanagedType.BStr), In] string SubSelection);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1c)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string ValidateAppInfo([In] int AppId, [In] int ContractId, [In] int ProfileId, [In] int SourceApp, [MarshalAs(UnmanagedType.BStr), In] string Selection, [MarshalAs(UnmanagedType.BStr), In] string SubSelection);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1d)]
        public virtual extern void TranslatorSettings([In] int TransId, [In] int InitSettings);
        /// <summary>
        /// The returned SuppSelections object is wrapped like the other interface returns.
        /// Selection and SubSelection are passed in the same order as in DoChangeProcessing.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(30)]
        public virtual extern SuppSelections EnumSuppSelections([In] int TransId, [MarshalAs(UnmanagedType.BStr), In] string Selection, [MarshalAs(UnmanagedType.BStr), In] string SubSelection, [In] int SilentMode, [In] int ParentWnd);
        /// <summary>
        /// ShowMapping2 extends ShowMapping with WaitWnd, a help file and three context ids.
        /// ShowMapping3 at DispId 50 has the same parameter list but returns an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x22)]
        public virtual extern void ShowMapping2([In] int ContractId, [In] int UseReverseOrder, [In] int ParentWnd, [In] int WaitWnd, [In] int EnableShowData, [In] int UseApp2AsSrc, [In] int MaxRecCount, [MarshalAs(UnmanagedType.BStr), In] string HelpFile, [In] int EditMapContextId, [In] int EditSepContextId, [In] int ShowDataContextId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x23)]
        public virtual extern int ResolveConflicts2([MarshalAs(UnmanagedType.Struct), In] object ContractIds, [In] int ParentWnd, [MarshalAs(UnmanagedType.BStr), In] string HelpFile, [In] int HelpContextId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x25)]
        public virtual extern int ReportErrors2([MarshalAs(UnmanagedType.Struct), In] object ContractIds, [In] int ParentWnd, [MarshalAs(UnmanagedType.BStr), In] string HelpFile, [In] int HelpContextId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x26)]
        public virtual extern void EnableFullSyncDiscardOption([In] int AppId, [In] int ContractId, [In] int Enable);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x27)]
        public virtual extern void ConfigureSyncList([In] int SrcAppId, [In] int ContractId, [In] int UseUI, [In] int HideRecSplitUI, [In] int HideAddNewRecChk, [In] int ParentWnd, [MarshalAs(UnmanagedType.BStr), In] string HelpFile, [In] int HelpContextId, [In] int SplitDlgHelpContextId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(40)]
        public virtual extern void RemoveSyncList([In] int ContractId);
        /// <summary>
        /// get_AddNewRecordsToSyncList and set_AddNewRecordsToSyncList share DispId 0x29, which is
        /// 41, forming one read-write property indexed by ContractId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(0x29)]
        public virtual extern int get_AddNewRecordsToSyncList([In] int ContractId);
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(0x29)]
        public virtual extern void set_AddNewRecordsToSyncList([In] int ContractId, [In] int pVal);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2a)]
        public virtual extern void TransSaveSettings([In] int TransId);
        /// <summary>
        /// Only a getter is declared for 0x2b, so this property cannot be set from managed code.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(0x2b)]
        public virtual extern int get_IsSyncListConfigured([In] int ContractId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2c)]
        public virtual extern int GetSyncStatus2([In] int ContractId, [MarshalAs(UnmanagedType.BStr), In] string HelpFile);
        /// <summary>
        /// This has the same AppId and ContractId indexing as get_AppFilters, but it returns the
        /// Filters2 interface under its own DispId 0x2d.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName, DispId(0x2d)]
        public virtual extern Filters2 get_AppFilters2([In] int AppId, [In] int ContractId);
        /// <summary>
        /// pProceed is an out parameter, so the caller need not initialize it. The COM side writes
        /// it before the call returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2e)]
        public virtual extern void ConfirmDelRecordsForOneApp([In] int lContractId, [In] int lParentWnd, [MarshalAs(UnmanagedType.BStr), In] string HelpFile, [In] int lHelpContextId, out int pProceed);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x30)]
        public virtual extern void SaveSettingsEx([In] int ContractId, [In] int nCounter);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x31)]
        public virtual extern void ResetOps([In] int ContractId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(50)]
        public virtual extern int ShowMapping3([In] int ContractId, [In] int UseReverseOrder, [In] int ParentWnd, [In] int WaitWnd, [In] int EnableShowData, [In] int UseApp2AsSrc, [In] int MaxRecCount, [MarshalAs(UnmanagedType.BStr), In] string HelpFile, [In] int EditMapContextId, [In] int EditSepContextId, [In] int ShowDataContextId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x33)]
        public virtual extern int DoChangeProcessing2([In] int AppId, [In] int ContractId, [In] int ProfileId, [In] int SourceApp, [MarshalAs(UnmanagedType.BStr), In] string Selection, [MarshalAs(UnmanagedType.BStr), In] string SubSelection);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x34)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetStringFromResource([In] int ResourceID);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x35)]
        public virtual extern int TranslatorSettings2([In] int TransId, [In] int InitSettings);
        /// <summary>
        /// An out string[] in COM interop is marshaled by default as a SAFEARRAY of BSTRs. The
        /// runtime builds a new managed array from it, and the array is owned by the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x36)]
        public virtual extern void GetTrialRecordsFromPIM([In] int PIMAppId, [In] int ContractId, out string[] psaNameArray);
        /// <summary>
        /// The ref object[] travels both ways as a SAFEARRAY of VARIANTs. The COM side may replace
        /// the array, so read the result from the variable after the call, not from the array
        /// passed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x37)]
        public virtual extern void GetConnectedDevicesFromTrans([In] int TransId, [In] int ConfigurationMode, ref object[] psaDeviceArray);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x38)]
        public virtual extern void SetConnectedDeviceForTrans([In] int TransId, [MarshalAs(UnmanagedType.BStr), In] string bsDeviceID, [MarshalAs(UnmanagedType.BStr), In] string bsDeviceType);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x39)]
        public virtual extern int VerifyCurProfileDeviceId([In] int TransId);
        /// <summary>
        /// pMailFilter is passed as an interface pointer. A managed object that is not itself a COM
        /// object is exposed to the COM side through a COM callable wrapper.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3a)]
        public virtual extern void SetMailFilters([In] int MailFolder, [MarshalAs(UnmanagedType.Interface), In] MailFilterObj pMailFilter);
        /// <summary>
        /// This follows the same ref SAFEARRAY pattern as GetConnectedDevicesFromTrans. AppType
        /// selects which records are enumerated under TransId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3b)]
        public virtual extern void GetRecordIDsFromTrans([In] int TransId, [In] int AppType, ref object[] psaRecords);
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(60)]
        public virtual extern string GetRecordFromTrans([In] int TransId, [In] int AppType, [MarshalAs(UnmanagedType.BStr), In] string RecordId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3d)]
        public virtual extern void DeleteRecordFromTrans([In] int TransId, [In] int AppType, [MarshalAs(UnmanagedType.BStr), In] string RecordId);
        /// <summary>
        /// The returned BSTR is the only value handed back to the caller. The Record passed in is
        /// input only.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3e)]
        public virtual extern string AddRecordToTrans([In] int TransId, [In] int AppType, [MarshalAs(UnmanagedType.BStr), In] string Record);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f)]
        public virtual extern void UpdateRecordToTrans([In] int TransId, [In] int AppType, [MarshalAs(UnmanagedType.BStr), In] string RecordId, [MarshalAs(UnmanagedType.BStr), In] string Record);
        /// <summary>
        /// A ref string with BStr marshaling is sent in and then replaced by whatever BSTR the COM
        /// side leaves there. plErrorId is written back the same way, separately from any exception
        /// raised for a failing HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x40)]
        public virtual extern void GetStringValueFromTranslator([In] int lAppId, [In] int lContractId, [In] int lProfileId, [In] int lTransStrId, [MarshalAs(UnmanagedType.BStr)] ref string pVal, ref int plErrorId);
        /// <summary>
        /// pConfigString is marked In and Out explicitly, so the caller's string is sent and the
        /// updated one copied back. plErrorId and pbsErrorString return error details through ref
        /// parameters rather than the return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x41)]
        public virtual extern void GetConfigInfo([In] int lAppId, [In] int lContractId, [In] int lProfileId, [MarshalAs(UnmanagedType.BStr), In] string bsConfigGroupSelector, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string pConfigString, ref int plErrorId, [MarshalAs(UnmanagedType.BStr)] ref string pbsErrorString);
        /// <summary>
        /// This has the same signature and in/out behavior as GetConfigInfo, under the next DispId
        /// 0x42.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x42)]
        public virtual extern void ValidateConfigInfo([In] int lAppId, [In] int lContractId, [In] int lProfileId, [MarshalAs(UnmanagedType.BStr), In] string bsConfigGroupSelector, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string pConfigString, ref int plErrorId, [MarshalAs(UnmanagedType.BStr)] ref string pbsErrorString);
        /// <summary>
        /// This takes the same selector and error outputs as the two calls above but carries no
        /// config string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x43)]
        public virtual extern void SaveValidatedConfigInfo([In] int lAppId, [In] int lContractId, [In] int lProfileId, [MarshalAs(UnmanagedType.BStr), In] string bsConfigGroupSelector, ref int plErrorId, [MarshalAs(UnmanagedType.BStr)] ref string pbsErrorString);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x44)]
        public virtual extern void StartSync();
        /// <summary>
        /// The three int arguments are passed by value. The FieldMapping result is an interface
        /// wrapper like the other interface returns.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x45)]
        public virtual extern FieldMapping GetFieldMapping([In] int nContractId, [In] int bUseReverseOrder, [In] int nMaxRecordCount);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(70)]
        public virtual extern int IsTranslatorDllInitialized([In] int nTranslatorId);
        /// <summary>
        /// Here the in/out config string comes before lTranslatorType, unlike the per-contract
        /// config calls, which take ids first.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x47)]
        public virtual extern void GetGeneralConfigInfo([MarshalAs(UnmanagedType.BStr), In] string bsConfigGroupSelector, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string pConfigString, [In] int lTranslatorType);
    }
}
