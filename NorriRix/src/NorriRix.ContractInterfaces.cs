/*
 * Declares COM interop views of externally implemented objects: two applications' record
 * conflicts, contracts between the applications, a contract collection, and pending delete
 * confirmations. Each interface is marked ComImport with a fixed GUID and flagged dual and
 * dispatchable. The runtime therefore wraps an existing COM object and calls its members through
 * the vtable, while late-bound clients reach the same members by DispId. Contracts are fetched
 * from IRContracts by id. Conflicts and delete confirmations are addressed by application id and
 * record id string.
 */
namespace NorriRix {
    using System.Runtime.InteropServices;

    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("80D56386-24CD-4AC0-84AD-32F65CA08E64")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public partial interface IRConflictInformation {
        
        /// <summary>
        /// With no InterfaceType attribute, a ComImport interface is treated as dual, so the
        /// declaration order of members fixes their vtable slots after the IDispatch methods.
        /// Reordering, inserting or removing a member shifts every later slot, and calls would land
        /// on the wrong native method.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        int get_Action(int nAppId, string bstrRecId) ;
        
        /// <summary>
        /// Shares DispId 4 with get_Action because a COM property's get and put use one dispatch
        /// id, told apart by invoke flags. Here both are plain methods that take the application id
        /// and record id as the property's index arguments.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        void set_Action(int nAppId, string bstrRecId, int pVal) ;
        
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        int get_PossibleActions(int nAppId, string bstrRecId) ;
        
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        int get_RecordStatus(int nAppId, string bstrRecId) ;

        [System.Runtime.InteropServices.DispIdAttribute(7)]
        int IsConflictingRecord(
                        int nAppId,
                        string bstrRecId) ;

        /// <summary>
        /// The error code and message are state held by the COM object and read through separate
        /// calls rather than raised as exceptions. The message arrives as a BSTR and the marshaler
        /// turns it into a managed string.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        int GetLastErrorCode() ;
        
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetLastErrorMsg() ;
        
        /// <summary>
        /// Takes a record id and a status for each of the two applications, plus the possible and
        /// chosen action values, so one call supplies both sides at once. ClearConflicts at DispId
        /// 11 takes no arguments.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        void Add(
                        string bstrApp1RecId,
                        string bstrApp2RecId,
                        int nApp1RecStatus,
                        int nApp2RecStatus,
                        int nPossibleActions,
                        int nAction) ;

        [System.Runtime.InteropServices.DispIdAttribute(11)]
        void ClearConflicts() ;

        /// <summary>
        /// Returns its text through the ref BSTR pVal rather than a return value, so the caller
        /// passes a string variable that the call may replace. Unlike the other conflict members,
        /// it also takes a contract id, a record status and a line prefix.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(12)]  
        void GetRecordAsString(
                        int nAppId,
                        int nContractId,
                        string bstrRecId,
                        int nRecStatus,
                        string bstrLinePrefix,
                        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string pVal) ;

        /// <summary>
        /// Like Action, Resolved is a get/put pair that shares one DispId, 13, and is indexed by
        /// application id and record id.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        int get_Resolved(int nAppId, string bstrRecId) ;
        
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        void set_Resolved(int nAppId, string bstrRecId, int pVal) ;
        
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        int GoToConflictDbRecord(int nAppId, string bstrRecId) ;

        /// <summary>
        /// The four ref strings are marked In and Out, so their current values travel to the COM
        /// object and any values it writes come back in the same variables.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        int GetFirstFieldInfoAndValueAsString(
                                        [InAttribute, OutAttribute] ref string pName,
                                        [InAttribute, OutAttribute] ref string pFieldId,
                                        [InAttribute, OutAttribute] ref string pLinkedFieldId,
                                        [InAttribute, OutAttribute] ref string pValue) ;

        /// <summary>
        /// Has exactly the parameter list of GetFirstFieldInfoAndValueAsString, so a caller can
        /// pass the same four variables to both.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        int GetNextFieldInfoAndValueAsString(
                                        [InAttribute, OutAttribute] ref string pName,
                                        [InAttribute, OutAttribute] ref string pFieldId,
                                        [InAttribute, OutAttribute] ref string pLinkedFieldId,
                                        [InAttribute, OutAttribute] ref string pValue) ;
    }

    /// <summary>
    /// IRContract2 and IRContract3 are separate interfaces with their own GUIDs, not one derived
    /// from the other. Casting a contract object to either one performs a QueryInterface for that
    /// GUID.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("69166A74-DBBA-4159-8985-3877EA64D236")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IRContract2 {
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int Id { get ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        int App1Id { get ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        int App2Id { get ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        int Trans1Id { get ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        int Trans2Id { get ; }
        
        /// <summary>
        /// The setter's value carries an In attribute, so it is marshaled only toward the COM
        /// object and never copied back.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        string CustomData { get ; [param: System.Runtime.InteropServices.InAttribute()]
            set ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        int TransferMode { get ; [param: System.Runtime.InteropServices.InAttribute()]
            set ; }

        /// <summary>
        /// By default, COM interop marshals a System.DateTime as an OLE Automation DATE value.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        System.DateTime LastUsed { get; }

        [System.Runtime.InteropServices.DispIdAttribute(9)]
        string App1DisplayName { get; }
        
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        string App2DisplayName { get; }
    }

    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("BA2C5213-350A-4048-913A-661E9449694E")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public partial interface IRContract3 {
        /// <summary>
        /// Repeats IRContract2's ten members with the same names, types, order and DispIds, so
        /// those vtable slots line up between the two interfaces. Added members must come after
        /// them to keep that alignment.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int Id { get ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        int App1Id { get ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        int App2Id { get ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        int Trans1Id { get ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        int Trans2Id { get ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        string CustomData { get ; [param: System.Runtime.InteropServices.InAttribute()]
            set ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        int TransferMode { get ; [param: System.Runtime.InteropServices.InAttribute()]
            set ; }

        [System.Runtime.InteropServices.DispIdAttribute(8)]
        System.DateTime LastUsed { get; }

        [System.Runtime.InteropServices.DispIdAttribute(9)]
        string App1DisplayName { get; }
        
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        string App2DisplayName { get; }
        
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        int IsSelected { get ; [param: System.Runtime.InteropServices.InAttribute()]
            set ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        int SyncAppType { get ; [param: System.Runtime.InteropServices.InAttribute()]
            set ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        int SyncStatus { get ; [param: System.Runtime.InteropServices.InAttribute()]
            set ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        int GuiForceFullSync { get ; [param: System.Runtime.InteropServices.InAttribute()]
            set ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        int DevForceFullSync { get ; [param: System.Runtime.InteropServices.InAttribute()]
            set ; }
        
        /// <summary>
        /// DispIds jump from 15 to 30 here. The numbers must match the COM object's own dispatch
        /// ids, so they are not renumbered to close the gap.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        string SrcSubSelection { get ; [param: System.Runtime.InteropServices.InAttribute()]
            set ; }
        
        [System.Runtime.InteropServices.DispIdAttribute(31)]
        string DstSubSelection { get ; [param: System.Runtime.InteropServices.InAttribute()]
            set ; }
    }

    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("4FD58636-D616-441B-8E61-981BE8A4000A")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public partial interface IRContracts {
        /// <summary>
        /// Returns a Contract marshaled as an interface pointer, and DefMapFileName goes across as
        /// a BSTR like the other string parameters.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Contract Add(
                        int App1Id,
                        int App2Id,
                        int TransferMode,
                        string DefMapFileName) ;

        /// <summary>
        /// A get_ method taking a contract id that selects which Contract comes back. Remove at
        /// DispId 5 takes the same kind of id.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Contract get_Contract(
                        int ContractId) ;

        [System.Runtime.InteropServices.DispIdAttribute(5)]
        void Remove(int ContractId) ;
    }

    /// <summary>
    /// Every member is scoped by a contract id and an application id. Records are reached by
    /// position through GetCount and GetRecordId, and GetAction and SetAction then address them by
    /// the returned record id.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("A6AF25C3-3786-449E-A7B1-744042DF11D9")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IRDeleteConfirmation {
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int GetCount(int nContractId, int nAppId) ;
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetRecordId(int nContractId, int nAppId, int nIndex) ;
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        int GetAction(int nContractId, int nAppId, string bstrRecId) ;
        
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        void SetAction(int nContractId, int nAppId, string bstrRecId, int newval) ;
        
        /// <summary>
        /// SetAllActions and ClearActions take no record id, so each call applies to the whole
        /// contract and application pair rather than to one record.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        void SetAllActions(int nContractId, int nAppId, int newval) ;

        [System.Runtime.InteropServices.DispIdAttribute(6)]
        void ClearActions(int nContractId, int nAppId) ;
    }
}
