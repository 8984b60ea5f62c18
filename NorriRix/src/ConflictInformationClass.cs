using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorriRix
{
    /// <summary>
    /// Reference to object class ConflictInformation
    /// <para><b>FQN:</b> XCPCSYNC.ConflictInformation</para>
    /// <para><b>MetaComment:</b> A CoClass that is created when you want to use a ConflictInformation property.</para>
    /// </summary>
    [ComImport]
    [Guid("D4254C32-A44A-4445-893C-F44F922EF08B")]
    [ClassInterface(ClassInterfaceType.None)]
    public partial class ConflictInformationClass : IRConflictInformation, ConflictInformation
    {
        /// <summary>
        /// Member GetAction
        /// <para>GetAction</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern int get_Action([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);

        /// <summary>
        /// Member SetAction
        /// <para>SetAction</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern void set_Action([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId, [In] int pVal);

        /// <summary>
        /// Member PossibleActions
        /// <para>PossibleActions</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern int get_PossibleActions([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);

        /// <summary>
        /// Member RecordStatus
        /// <para>RecordStatus</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern int get_RecordStatus([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);

        /// <summary>
        /// Member IsConflictingRecord
        /// <para>IsConflictingRecord</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern int IsConflictingRecord([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);

        /// <summary>
        /// Member GetLastErrorCode
        /// <para>GetLastErrorCode</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern int GetLastErrorCode();

        /// <summary>
        /// Member GetLastErrorMsg
        /// <para>GetLastErrorMsg</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetLastErrorMsg();

        /// <summary>
        /// Member Add
        /// <para>Add</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern void Add([In, MarshalAs(UnmanagedType.BStr)] string bstrApp1RecId, [In, MarshalAs(UnmanagedType.BStr)] string bstrApp2RecId, [In] int nApp1RecStatus, [In] int nApp2RecStatus, [In] int nPossibleActions, [In] int nAction);

        /// <summary>
        /// Member ClearConflicts
        /// <para>ClearConflicts</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern void ClearConflicts();

        /// <summary>
        /// Member GetRecordAsString
        /// <para>GetRecordAsString</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern void GetRecordAsString([In] int nAppId, [In] int nContractId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId, [In] int nRecStatus, [In, MarshalAs(UnmanagedType.BStr)] string bstrLinePrefix, [MarshalAs(UnmanagedType.BStr)] ref string pVal);

        /// <summary>
        /// Member Resolved
        /// <para>Resolved</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern int get_Resolved([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);

        /// <summary>
        /// Member Resolved
        /// <para>Resolved</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern void set_Resolved([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId, [In] int pVal);

        /// <summary>
        /// Member GoToConflictDbRecord
        /// <para>GoToConflictDbRecord</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern int GoToConflictDbRecord([In] int nAppId, [In, MarshalAs(UnmanagedType.BStr)] string bstrRecId);

        /// <summary>
        /// Member GetFirstFieldInfoAndValueAsString
        /// <para>GetFirstFieldInfoAndValueAsString</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        public virtual extern int GetFirstFieldInfoAndValueAsString([MarshalAs(UnmanagedType.BStr)] ref string pName, [MarshalAs(UnmanagedType.BStr)] ref string pFieldId, [MarshalAs(UnmanagedType.BStr)] ref string pLinkedFieldId, [MarshalAs(UnmanagedType.BStr)] ref string pValue);

        /// <summary>
        /// Member GetNextFieldInfoAndValueAsString
        /// <para>GetNextFieldInfoAndValueAsString</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        public virtual extern int GetNextFieldInfoAndValueAsString([MarshalAs(UnmanagedType.BStr)] ref string pName, [MarshalAs(UnmanagedType.BStr)] ref string pFieldId, [MarshalAs(UnmanagedType.BStr)] ref string pLinkedFieldId, [MarshalAs(UnmanagedType.BStr)] ref string pValue);
    }
}
