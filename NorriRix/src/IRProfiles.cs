/*
 * Declares two COM interfaces for a collection of profiles, which the runtime matches to a native
 * object through the interface GUIDs. IRProfiles exposes only Add and the id lookup get_Profile.
 * IRProfiles2 puts Count and the indexer ahead of those same two calls, which keep dispatch ids 3
 * and 4.
 */
namespace NorriRix
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Neither interface sets InterfaceTypeAttribute, so each is treated as dual: early-bound calls
    /// use vtable slots in declaration order after the IDispatch methods, and reordering or
    /// inserting members shifts every later slot.
    /// </summary>
    [GuidAttribute("A236DE86-2790-4E4C-8441-E085C61E87DA")]
    [ComImportAttribute()]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IRProfiles
    {
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.Interface)]
        Profile Add([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)] string ProfileName, [System.Runtime.InteropServices.InAttribute()] int DefProfile);
        
        /// <summary>
        /// Declared as a method because a C# property other than the indexer cannot take an
        /// argument; ProfileId goes to dispatch id 4.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.Interface)]
        Profile get_Profile([System.Runtime.InteropServices.InAttribute()] int ProfileId);
    }
    
    [GuidAttribute("9C7ABD8A-4E9F-4197-ACD7-B82F03CFF926")]
    [ComImportAttribute]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public partial interface IRProfiles2
    {
        
        /// <summary>
        /// Here Add and get_Profile come third and fourth, not first and second, so the two
        /// interfaces differ slot by slot.
        /// </summary>
        [DispIdAttribute(1)]
        int Count
        {
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        /// <summary>
        /// The indexer is emitted as a property named Item; it takes Index through dispatch id 2, a
        /// separate call from get_Profile.
        /// </summary>
        [DispIdAttribute(2)]
        Profile this[[InAttribute()] int Index]
        {
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.Interface)]
        Profile Add([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)] string ProfileName, [System.Runtime.InteropServices.InAttribute()] int DefProfile);
        
        [System.Runtime.CompilerServices.SpecialName]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.Interface)]
        Profile get_Profile([System.Runtime.InteropServices.InAttribute()] int ProfileId);
    }
}
