/*
 * Wraps a COM status object that exposes per-index counts of new, modified, deleted and conflicted
 * items, plus record-by-record access to field names, ids, values and resolution actions. Every
 * member is extern, so the runtime forwards each call to the COM object, marshals strings as BSTRs
 * and turns failed HRESULTs into exceptions. Positioning methods take an index pair (a contract or
 * item index plus nSrcDst). Reads such as GetRecordId, GetFieldValue and MoveToNextRecord take no
 * index, so they act on a position kept inside the COM object from an earlier MoveToFirst or GoTo
 * call.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorriRix
{
    [ComImport, Guid("811A6ED7-0943-4D0A-ACA4-E2C737F0EDED"), ClassInterface(ClassInterfaceType.None)]
    public partial class FinalStatusClass : IRFinalStatusEx, FinalStatus, IRFinalStatus
    {
        // Methods
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_AppNameAt([In] int nIdx, [In] int nSrcDst);
        /// <summary>
        /// These get_*CountAt methods take the same (nIdx, nSrcDst) pair as get_AppNameAt above, so
        /// a caller reading one row of figures passes identical arguments to each; any range check
        /// on those indexes happens only in the COM object.
        /// </summary>
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int get_NewCountAt([In] int nIdx, [In] int nSrcDst);
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int get_ModCountAt([In] int nIdx, [In] int nSrcDst);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)]
        public virtual extern int get_DelCountAt([In] int nIdx, [In] int nSrcDst);
        [DispId(8), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int get_ConflictCountAt([In] int nIdx, [In] int nSrcDst);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(9)]
        public virtual extern int get_DelConfirmedCountAt([In] int nIdx, [In] int nSrcDst);
        /// <summary>
        /// Public counterparts of the explicit IRFinalStatus.ResetCountSynced and ResetCountsAt
        /// below: a FinalStatusClass-typed reference reaches these, an IRFinalStatus reference
        /// reaches the explicit ones, and both forward to the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(12)]
        public virtual extern void ResetCountSynced();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(13)]
        public virtual extern void ResetCountsAt([In] int nIdx, [In] int nSrcDst);
        /// <summary>
        /// Takes only the contract index, unlike GetAppIdIdAt, which also needs nSrcDst, so the
        /// contract id is the same whichever nSrcDst a caller later uses.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(17)]
        public virtual extern int GetContractIdAt([In] int nContractIdx);
        [DispId(18), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int GetAppIdIdAt([In] int nContractIdx, [In] int nSrcDst);
        /// <summary>
        /// The MoveToFirst*Record methods return nothing, so the effect of positioning can only be
        /// observed through later parameterless calls such as GetRecordId or HasRecordInfo.
        /// </summary>
        [DispId(19), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void MoveToFirstNewRecord([In] int nContractIdx, [In] int nSrcDst);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(20)]
        public virtual extern void MoveToFirstModRecord([In] int nContractIdx, [In] int nSrcDst);
        /// <summary>
        /// DispId values are written in mixed decimal and hex (0x15 is 21, and DispId(30) sits
        /// between 0x1d and 0x1f); each must match the identifier the COM object publishes, or
        /// late-bound calls reach a different member.
        /// </summary>
        [DispId(0x15), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void MoveToFirstDelRecord([In] int nContractIdx, [In] int nSrcDst);
        /// <summary>
        /// Takes no index, so it advances within whichever list the COM object currently holds, as
        /// selected by the last MoveToFirstNew, Mod or Del call.
        /// </summary>
        [DispId(0x16), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void MoveToNextRecord();
        /// <summary>
        /// Jumps to a record by id instead of walking the list; the id goes as a BSTR together with
        /// the same index pair the MoveToFirst methods take.
        /// </summary>
        [DispId(0x17), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GoToNewRecord([In] int nContractIdx, [In] int nSrcDst, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);
        [DispId(0x18), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GoToModRecord([In] int nContractIdx, [In] int nSrcDst, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);
        [DispId(0x19), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GoToDelRecord([In] int nContractIdx, [In] int nSrcDst, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1a)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetRecordId();
        /// <summary>
        /// A count as a plain int that the caller can use to bound the First/Next field walks
        /// below.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1b)]
        public virtual extern int GetFieldCount();
        /// <summary>
        /// The name, id, summary-name and summary-id First/Next pairs each return one string per
        /// call and each keep their own position in the COM object; their signatures carry no end
        /// flag, so a loop must stop on the returned value or on GetFieldCount.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1c)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetFirstFieldName();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1d)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetNextFieldName();
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(30), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern string GetFirstFieldId();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1f)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetNextFieldId();
        [DispId(0x20), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetFirstSummaryFieldName();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x21)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetNextSummaryFieldName();
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x22)]
        public virtual extern string GetFirstSummaryFieldId();
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(0x23), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern string GetNextSummaryFieldId();
        /// <summary>
        /// Looks up by field id, the kind of string GetFirstFieldId and GetNextFieldId return, not
        /// by display name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x24)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetFieldValue([In, MarshalAs(UnmanagedType.BStr)] string bsFieldId);
        /// <summary>
        /// Flags such as this and IsRecordMarkedForMerge come back as int, not bool; the wrapper
        /// applies no conversion, so callers test against zero.
        /// </summary>
        [DispId(0x25), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int HasRecordInfo();
        [DispId(0x26), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int IsRecordMarkedForMerge();
        [DispId(0x27), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int GetFieldResolutionAction([In, MarshalAs(UnmanagedType.BStr)] string bsFieldId);
        /// <summary>
        /// Pairs with GetFieldResolutionAction by field id; newval is passed through without any
        /// managed-side check, so the valid range is decided by the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(40)]
        public virtual extern void SetFieldResolutionAction([In, MarshalAs(UnmanagedType.BStr)] string bsFieldId, [In] int newval);
        [DispId(0x29), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void MoveToFirstActionDbRecord([In] int nContractIdx, [In] int nSrcDst);
        [DispId(0x2a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GoToActionDbRecord([In] int nContractIdx, [In] int nSrcDst, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(0x2b), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern string GetLinkedRecordId();
        /// <summary>
        /// Fills eight values in one call. Because they are ref rather than out, C# requires the
        /// caller to initialize every one, for example with null strings and zeros. Those values
        /// are sent in as BSTRs and ints, and the replaced values are read after the call. The int
        /// result is separate from the HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2c)]
        public virtual extern int GetFirstFieldInformation([MarshalAs(UnmanagedType.BStr)] ref string pName, [MarshalAs(UnmanagedType.BStr)] ref string pFieldId, [MarshalAs(UnmanagedType.BStr)] ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, [MarshalAs(UnmanagedType.BStr)] ref string pFieldType, ref int pFieldFlags);
        [DispId(0x2d), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int GetNextFieldInformation([MarshalAs(UnmanagedType.BStr)] ref string pName, [MarshalAs(UnmanagedType.BStr)] ref string pFieldId, [MarshalAs(UnmanagedType.BStr)] ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, [MarshalAs(UnmanagedType.BStr)] ref string pFieldType, ref int pFieldFlags);
        /// <summary>
        /// The diff list has its own MoveToNextDiffDbRecord, while the new, modified and deleted
        /// lists share MoveToNextRecord.
        /// </summary>
        [DispId(0x2e), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void MoveToFirstDiffDbRecord([In] int nContractIdx, [In] int nSrcDst);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x2f)]
        public virtual extern void MoveToNextDiffDbRecord();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x30)]
        public virtual extern void GoToDiffDbRecord([In] int nContractIdx, [In] int nSrcDst, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);
        [DispId(0x31), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void MoveToFirstMergeConflictDbRecord([In] int nContractIdx, [In] int nSrcDst);
        [DispId(50), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GoToMergeConflictDbRecord([In] int nContractIdx, [In] int nSrcDst, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);
        /// <summary>
        /// Four separate int flags describe the current record's state, and each needs its own call
        /// to the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x34)]
        public virtual extern int IsRecordModified();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x35)]
        public virtual extern int IsRecordNew();
        [DispId(0x36), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int IsRecordDeleted();
        [DispId(0x37), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int IsRecordUnchanged();
        /// <summary>
        /// Has the same eight ref parameters as GetFirstFieldInformation, with the same rule that
        /// each must be initialized before the call, but reads fields of the record reached through
        /// the DiffDb positioning methods.
        /// </summary>
        [DispId(0x38), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int GetFirstDiffDbFieldInformation([MarshalAs(UnmanagedType.BStr)] ref string pName, [MarshalAs(UnmanagedType.BStr)] ref string pFieldId, [MarshalAs(UnmanagedType.BStr)] ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, [MarshalAs(UnmanagedType.BStr)] ref string pFieldType, ref int pFieldFlags);
        [DispId(0x39), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int GetNextDiffDbFieldInformation([MarshalAs(UnmanagedType.BStr)] ref string pName, [MarshalAs(UnmanagedType.BStr)] ref string pFieldId, [MarshalAs(UnmanagedType.BStr)] ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, [MarshalAs(UnmanagedType.BStr)] ref string pFieldType, ref int pFieldFlags);
        /// <summary>
        /// Diff-record counterpart of GetFieldValue, keyed by field id in the same way.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(0x3a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern string GetDiffDbFieldValue([In, MarshalAs(UnmanagedType.BStr)] string bsFieldId);

        // Explicit interface methods
        extern string IRFinalStatus.LastSync
        {
            // Explicit implementations: LastSync, Count, the indexer, ErrorCode, ErrorDesc,
            // ProfileId and KeepCounts are reachable only through an IRFinalStatus reference,
            // never through a FinalStatusClass-typed variable.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        extern int IRFinalStatus.Count
        {
            // MethodImpl sits on each accessor because the accessors are the methods the runtime
            // forwards to the COM object.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
        /// <summary>
        /// The indexer takes nIdx like the *At methods and returns an int for that position.
        /// </summary>
        extern int IRFinalStatus.this[[In] int nIdx]
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
        extern int IRFinalStatus.ErrorCode
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
        extern string IRFinalStatus.ErrorDesc
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        extern void IRFinalStatus.ResetCountSynced();
        /// <summary>
        /// Shares the COM implementation with the public ResetCountsAt; this explicit one is chosen
        /// only for calls made through IRFinalStatus.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        extern void IRFinalStatus.ResetCountsAt([In] int nIdx, [In] int nSrcDst);
        extern int IRFinalStatus.ProfileId
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
        /// <summary>
        /// The only member here with both a getter and a setter, so a caller can change this value
        /// as well as read it.
        /// </summary>
        extern int IRFinalStatus.KeepCounts
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            // The attribute marks the implicit value parameter as in-only, so the int is sent to
            // the COM object and nothing is copied back.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            set;
        }
        
    }
}
