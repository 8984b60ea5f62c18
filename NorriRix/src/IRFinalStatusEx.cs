/*
 * Declares a COM interface whose calls the runtime forwards to an unmanaged object, with no
 * managed code behind any member. Name and count queries take an index plus an nSrcDst selector
 * and need no setup beforehand. Record access depends on state: a MoveToFirst*, MoveToNext* or
 * GoTo* call sets a position inside the object, and the parameterless getters then read from that
 * position. Field lists are walked the same way, where a GetFirst* call starts a sequence that the
 * matching GetNext* calls continue. The order of calls therefore matters.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorriRix
{
    [TypeLibType(4160), Guid("318F39B3-EF79-4142-A13C-A60350F7FCC0")]
    [ComImport]
    public partial interface IRFinalStatusEx
    {
        /// <summary>
        /// InternalCall together with ComImport makes the runtime dispatch this through COM under
        /// DispId 4, and the returned BSTR arrives as a managed string.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_AppNameAt([In] int nIdx, [In] int nSrcDst);

        /// <summary>
        /// Each count getter takes the same (nIdx, nSrcDst) pair as get_AppNameAt, so one pair
        /// addresses one row across DispIds 4 to 9.
        /// </summary>
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int get_NewCountAt([In] int nIdx, [In] int nSrcDst);

        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int get_ModCountAt([In] int nIdx, [In] int nSrcDst);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        int get_DelCountAt([In] int nIdx, [In] int nSrcDst);

        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int get_ConflictCountAt([In] int nIdx, [In] int nSrcDst);

        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int get_DelConfirmedCountAt([In] int nIdx, [In] int nSrcDst);

        /// <summary>
        /// Unlike ResetCountsAt below, this takes no index or side selector.
        /// </summary>
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ResetCountSynced();

        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ResetCountsAt([In] int nIdx, [In] int nSrcDst);

        /// <summary>
        /// This method and the record-positioning calls below name their index nContractIdx rather
        /// than nIdx, and it is their first argument.
        /// </summary>
        [DispId(17)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetContractIdAt([In] int nContractIdx);

        [DispId(18)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetAppIdIdAt([In] int nContractIdx, [In] int nSrcDst);

        /// <summary>
        /// MoveToFirst* calls return nothing, and the position they set is read back through
        /// GetRecordId, the field walkers and the IsRecord* tests, which all depend on a prior
        /// positioning call.
        /// </summary>
        [DispId(19)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void MoveToFirstNewRecord([In] int nContractIdx, [In] int nSrcDst);

        [DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void MoveToFirstModRecord([In] int nContractIdx, [In] int nSrcDst);

        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void MoveToFirstDelRecord([In] int nContractIdx, [In] int nSrcDst);

        /// <summary>
        /// Takes no arguments, so it continues from the position the last positioning call left,
        /// while the Diff set has its own MoveToNextDiffDbRecord further down.
        /// </summary>
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void MoveToNextRecord();

        /// <summary>
        /// GoTo* calls take the record id as a BSTR, the same marshaling GetRecordId uses for its
        /// result, together with the contract index and side.
        /// </summary>
        [DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GoToNewRecord([In] int nContractIdx, [In] int nSrcDst, [MarshalAs(UnmanagedType.BStr), In] string bstrRecId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(24)]
        void GoToModRecord([In] int nContractIdx, [In] int nSrcDst, [MarshalAs(UnmanagedType.BStr), In] string bstrRecId);

        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GoToDelRecord([In] int nContractIdx, [In] int nSrcDst, [MarshalAs(UnmanagedType.BStr), In] string bstrRecId);

        [DispId(26)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetRecordId();

        /// <summary>
        /// Two parallel first-then-next walks follow, one over field names and one over field ids,
        /// and GetFieldCount answers for the record currently positioned.
        /// </summary>
        [DispId(27)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetFieldCount();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(28)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFirstFieldName();

        [DispId(29)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetNextFieldName();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(30)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFirstFieldId();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(31)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetNextFieldId();

        /// <summary>
        /// The summary-field walks repeat the same first-then-next pattern as the plain field walks
        /// above, under their own DispIds 32 to 35.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(32)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFirstSummaryFieldName();

        [DispId(33)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetNextSummaryFieldName();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(34)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFirstSummaryFieldId();

        [DispId(35)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetNextSummaryFieldId();

        /// <summary>
        /// The parameter is a field id rather than a name, matching the ids returned by
        /// GetFirstFieldId, GetNextFieldId or the pFieldId output of the information walkers.
        /// </summary>
        [DispId(36)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFieldValue([MarshalAs(UnmanagedType.BStr), In] string bsFieldId);

        [DispId(37)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int HasRecordInfo();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(38)]
        int IsRecordMarkedForMerge();

        /// <summary>
        /// The resolution action is read and written per field id as a plain int, and
        /// SetFieldResolutionAction passes newval through with no managed range check.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(39)]
        int GetFieldResolutionAction([MarshalAs(UnmanagedType.BStr), In] string bsFieldId);

        [DispId(40)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetFieldResolutionAction([MarshalAs(UnmanagedType.BStr), In] string bsFieldId, [In] int newval);

        /// <summary>
        /// Action-db records have their own first and goto entry points, but this interface
        /// declares no next call dedicated to them.
        /// </summary>
        [DispId(41)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void MoveToFirstActionDbRecord([In] int nContractIdx, [In] int nSrcDst);

        [DispId(42)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GoToActionDbRecord([In] int nContractIdx, [In] int nSrcDst, [MarshalAs(UnmanagedType.BStr), In] string bstrRecId);

        [DispId(43)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetLinkedRecordId();

        /// <summary>
        /// One call fills all eight ref arguments. Each is marshaled in both directions, so C#
        /// requires the variables to be assigned before the call, and callers read the updated
        /// values afterwards, separately from the int result.
        /// </summary>
        [DispId(44)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetFirstFieldInformation([MarshalAs(UnmanagedType.BStr)] ref string pName, [MarshalAs(UnmanagedType.BStr)] ref string pFieldId, [MarshalAs(UnmanagedType.BStr)] ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, [MarshalAs(UnmanagedType.BStr)] ref string pFieldType, ref int pFieldFlags);

        [DispId(45)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetNextFieldInformation([MarshalAs(UnmanagedType.BStr)] ref string pName, [MarshalAs(UnmanagedType.BStr)] ref string pFieldId, [MarshalAs(UnmanagedType.BStr)] ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, [MarshalAs(UnmanagedType.BStr)] ref string pFieldType, ref int pFieldFlags);

        /// <summary>
        /// The DiffDb set has a full first, next and goto trio of positioning calls, each taking
        /// the same contract index and side arguments as the other sets.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(46)]
        void MoveToFirstDiffDbRecord([In] int nContractIdx, [In] int nSrcDst);

        [DispId(47)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void MoveToNextDiffDbRecord();

        [DispId(48)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GoToDiffDbRecord([In] int nContractIdx, [In] int nSrcDst, [MarshalAs(UnmanagedType.BStr), In] string bstrRecId);

        [DispId(49)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void MoveToFirstMergeConflictDbRecord([In] int nContractIdx, [In] int nSrcDst);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(50)]
        void GoToMergeConflictDbRecord([In] int nContractIdx, [In] int nSrcDst, [MarshalAs(UnmanagedType.BStr), In] string bstrRecId);

        /// <summary>
        /// The four IsRecord* queries take no arguments and return an int, so each answers for the
        /// currently positioned record.
        /// </summary>
        [DispId(52)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int IsRecordModified();

        [DispId(53)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int IsRecordNew();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(54)]
        int IsRecordDeleted();

        [DispId(55)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int IsRecordUnchanged();

        /// <summary>
        /// Has the same eight-argument shape and ref marshaling as GetFirstFieldInformation, under
        /// the DiffDb names and DispIds 56 and 57.
        /// </summary>
        [DispId(56)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetFirstDiffDbFieldInformation([MarshalAs(UnmanagedType.BStr)] ref string pName, [MarshalAs(UnmanagedType.BStr)] ref string pFieldId, [MarshalAs(UnmanagedType.BStr)] ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, [MarshalAs(UnmanagedType.BStr)] ref string pFieldType, ref int pFieldFlags);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(57)]
        int GetNextDiffDbFieldInformation([MarshalAs(UnmanagedType.BStr)] ref string pName, [MarshalAs(UnmanagedType.BStr)] ref string pFieldId, [MarshalAs(UnmanagedType.BStr)] ref string pLinkedFieldId, ref int pIsSummaryField, ref int pIsModified, ref int pIsConflicted, [MarshalAs(UnmanagedType.BStr)] ref string pFieldType, ref int pFieldFlags);

        /// <summary>
        /// Like GetFieldValue, this takes a field id as a BSTR and returns a BSTR, under its own
        /// DispId 58.
        /// </summary>
        [DispId(58)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDiffDbFieldValue([MarshalAs(UnmanagedType.BStr), In] string bsFieldId);
    }
}
