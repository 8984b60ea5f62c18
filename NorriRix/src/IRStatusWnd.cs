/*
 * Declares three COM interfaces for a status window with three text lines, a progress bar, and AVI
 * and icon file settings. IRStatusWnd lists only the start, end, line-text and progress calls,
 * bound late by dispatch id. IRStatusWnd2 and IRStatusWndInfo repeat dispatch ids 1 through 14
 * with the same names and signatures, in the same order. IRStatusWndInfo also adds calls at ids 25
 * to 31 for a progress percentage, final status, ending with an error and cloning. Nothing here
 * enforces an order between Start, the update calls and End.
 */
namespace NorriRix
{
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Only a subset of the window members is declared here. Because DispIds start at 6, late
    /// binding finds Start at the same dispatch id as in the wider interfaces. Calls go through
    /// IDispatch by dispatch id, so no vtable slot position is relied on.
    /// </summary>
    [GuidAttribute("D35F623B-B197-402B-A71F-7596E5816CE5")]
    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IRStatusWnd
    {
        
        /// <summary>
        /// ShowAVI and EnableProgressBar are declared as 32-bit integers, not bool, so no
        /// VARIANT_BOOL conversion happens and the values go out unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        void Start([System.Runtime.InteropServices.InAttribute()] int ShowAVI, [System.Runtime.InteropServices.InAttribute()] int EnableProgressBar);
        
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        void End();
        
        /// <summary>
        /// Id 8 is skipped after End because this subset leaves out IsActive, which holds id 8 in
        /// the wider interfaces. nResourceId and Line1Text are both sent on every call, and managed
        /// code does not choose between them.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        void UpdateLine1Text([System.Runtime.InteropServices.InAttribute()] int nResourceId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)] string Line1Text);
        
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        void UpdateLine2Text([System.Runtime.InteropServices.InAttribute()] int nResourceId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)] string Line2Text);
        
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        void UpdateLine3Text([System.Runtime.InteropServices.InAttribute()] int nResourceId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)] string Line3Text);
        
        /// <summary>
        /// The two counts are sent as raw values and no ratio is computed on the managed side, so
        /// 40 of 200 units goes out as the pair 200, 40.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        void UpdateProgressBar([System.Runtime.InteropServices.InAttribute()] int TotalUnits, [System.Runtime.InteropServices.InAttribute()] int CompletedUnits);
    }
    
    /// <summary>
    /// Without InterfaceTypeAttribute this interface is dual, so the member order below fixes the
    /// vtable slots. Each property accessor takes its own slot in the order written, get before
    /// set, and moving a member would make early-bound calls reach a different native method.
    /// </summary>
    [GuidAttribute("4647EC41-F028-4590-8F28-A24A12052952")]
    [ComImportAttribute()]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IRStatusWnd2
    {
        
        /// <summary>
        /// The AVI file properties at ids 1 to 3 are read and written as BSTR strings, and a null
        /// string crosses as a null BSTR.
        /// </summary>
        [DispIdAttribute(1)]
        string LeftToRightAVIFile
        {
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            // The [In] on the setter value marks it as passed to the object only, so the
            // marshaller copies nothing back after the call.
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
        
        [DispIdAttribute(2)]
        string RightToLeftAVIFile
        {
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
        
        [DispIdAttribute(3)]
        string BiDirectionAVIFile
        {
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// AVIDirection and AVIMode are plain integers with no enum type, so the compiler checks no
        /// range on the values callers assign.
        /// </summary>
        [DispIdAttribute(4)]
        int AVIDirection
        {
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        [DispIdAttribute(5)]
        int AVIMode
        {
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Start through UpdateProgressBar keep the ids 6, 7, 9, 10, 11 and 12 used by IRStatusWnd,
        /// with IsActive filling id 8 between End and the line-text calls.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        void Start([System.Runtime.InteropServices.InAttribute()] int ShowAVI, [System.Runtime.InteropServices.InAttribute()] int EnableProgressBar);
        
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        void End();
        
        /// <summary>
        /// Only a getter is declared, so this takes a single vtable slot, and it returns an int
        /// rather than bool.
        /// </summary>
        [DispIdAttribute(8)]
        int IsActive
        {
            [System.Runtime.InteropServices.DispIdAttribute(8)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        void UpdateLine1Text([System.Runtime.InteropServices.InAttribute()] int nResourceId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)] string Line1Text);
        
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        void UpdateLine2Text([System.Runtime.InteropServices.InAttribute()] int nResourceId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)] string Line2Text);
        
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        void UpdateLine3Text([System.Runtime.InteropServices.InAttribute()] int nResourceId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)] string Line3Text);
        
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        void UpdateProgressBar([System.Runtime.InteropServices.InAttribute()] int TotalUnits, [System.Runtime.InteropServices.InAttribute()] int CompletedUnits);
        
        /// <summary>
        /// The icon file name properties at ids 13 and 14 follow the same BSTR get-and-set pattern
        /// as the AVI file properties and end the block that IRStatusWndInfo repeats member for
        /// member.
        /// </summary>
        [DispIdAttribute(13)]
        string LeftIconFileName
        {
            [System.Runtime.InteropServices.DispIdAttribute(13)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(13)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
        
        [DispIdAttribute(14)]
        string RightIconFileName
        {
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
    }
    
    [GuidAttribute("49572385-EF58-4C2D-8534-386EA2E4A0B4")]
    [ComImportAttribute()]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public partial interface IRStatusWndInfo
    {
        
        /// <summary>
        /// IRStatusWndInfo restates ids 1 to 14 in the same order as IRStatusWnd2, so its first
        /// fourteen members line up with that interface slot for slot. Its added members start at
        /// id 25, and no member here uses ids 15 to 24.
        /// </summary>
        [DispIdAttribute(1)]
        string LeftToRightAVIFile
        {
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
        
        [DispIdAttribute(2)]
        string RightToLeftAVIFile
        {
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
        
        [DispIdAttribute(3)]
        string BiDirectionAVIFile
        {
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
        
        [DispIdAttribute(4)]
        int AVIDirection
        {
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        [DispIdAttribute(5)]
        int AVIMode
        {
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        void Start([System.Runtime.InteropServices.InAttribute()] int ShowAVI, [System.Runtime.InteropServices.InAttribute()] int EnableProgressBar);
        
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        void End();
        
        [DispIdAttribute(8)]
        int IsActive
        {
            [System.Runtime.InteropServices.DispIdAttribute(8)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        void UpdateLine1Text([System.Runtime.InteropServices.InAttribute()] int nResourceId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)] string Line1Text);
        
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        void UpdateLine2Text([System.Runtime.InteropServices.InAttribute()] int nResourceId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)] string Line2Text);
        
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        void UpdateLine3Text([System.Runtime.InteropServices.InAttribute()] int nResourceId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)] string Line3Text);
        
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        void UpdateProgressBar([System.Runtime.InteropServices.InAttribute()] int TotalUnits, [System.Runtime.InteropServices.InAttribute()] int CompletedUnits);
        
        [DispIdAttribute(13)]
        string LeftIconFileName
        {
            [System.Runtime.InteropServices.DispIdAttribute(13)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(13)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
        
        [DispIdAttribute(14)]
        string RightIconFileName
        {
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Takes the same pair of counts as UpdateProgressBar but returns an integer produced by
        /// the COM object. With TotalUnits 200 and CompletedUnits 40, managed code only sends the
        /// two numbers and receives the returned value, doing no arithmetic itself.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        int ProgressBarPercentComplete([System.Runtime.InteropServices.InAttribute()] int TotalUnits, [System.Runtime.InteropServices.InAttribute()] int CompletedUnits);
        
        /// <summary>
        /// GetFinalStatus returns a pointer typed as IRFinalStatus, while GetFinalStatusEx at id 31
        /// returns one typed as FinalStatus, and interop wraps each as its declared type.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.Interface)]
        IRFinalStatus GetFinalStatus();
        
        /// <summary>
        /// Sends an error number and a BSTR message together at id 27, whereas End takes no
        /// arguments.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        void EndWithError([System.Runtime.InteropServices.InAttribute()] int nError, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)] string bstrError);
        
        /// <summary>
        /// The returned pointer is wrapped as IRStatusWndInfo. The caller gets a separate runtime
        /// callable wrapper only when the pointer refers to a different COM object from the one
        /// Clone was called on.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.Interface)]
        IRStatusWndInfo Clone();
        
        /// <summary>
        /// Declared last, after Clone at id 30, so it takes the final vtable slot, and no member
        /// here uses ids 28 and 29.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(31)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.Interface)]
        FinalStatus GetFinalStatusEx();
    }
}
