namespace NorriRix
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Declaration order sets the vtable order for early-bound calls. Insert no member between
    /// existing ones, even where DispIds skip numbers, as they do from 21 to 25.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("52A159EE-31C4-44D2-B2C4-CE11BC60B272")]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public partial interface IRProfile4
    {

        /// <summary>
        /// Gets the profile ID.
        /// </summary>
        [DispIdAttribute(1)]
        int Id
        {
            // Each accessor repeats its property's DispId so that late-bound get and put calls
            // reach the same dispatch member.
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }

        /// <summary>
        /// Gets or sets the profile name.
        /// </summary>
        [DispIdAttribute(2)]
        string Name
        {
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            // The string is marshaled as a BSTR, and a null string goes across as a null BSTR.
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [param: In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Gets whether this profile is the default profile.
        /// </summary>
        [DispIdAttribute(3)]
        int DefaultProfile
        {
            // This is read-only here. The default flag changes only through SetAsDefaultProfile.
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
        }

        /// <summary>
        /// Gets or sets the custom data of the profile.
        /// </summary>
        [DispIdAttribute(4)]
        string CustomData
        {
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [param: In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Sets this profile as the default profile.
        /// </summary>
        [DispIdAttribute(5)]
        void SetAsDefaultProfile();

        /// <summary>
        /// Gets the contracts.
        /// </summary>
        [DispIdAttribute(6)]
        Contracts Contracts
        {
            // The returned Contracts object is a COM wrapper and must be used like any other COM
            // reference.
            [System.Runtime.InteropServices.DispIdAttribute(6)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Saves the Profile.
        /// </summary>
        [DispIdAttribute(7)]
        void Save();

        /// <summary>
        /// Deletes the profile.
        /// </summary>
        [DispIdAttribute(8)]
        void Delete();

        /// <summary>
        /// Gets or sets the ID of the data source.
        /// </summary>
        [DispIdAttribute(9)]
        string DataSourceId
        {
            [System.Runtime.InteropServices.DispIdAttribute(9)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            // The setter alone may not persist the change, since Save is a separate call on this
            // interface.
            [System.Runtime.InteropServices.DispIdAttribute(9)]
            [param: In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Gets or sets whether to force full synchronization.
        /// </summary>
        [DispIdAttribute(10)]
        int GuiForceFullSync
        {
            // Typed as int rather than bool, so the raw value crosses the boundary unchanged.
            [System.Runtime.InteropServices.DispIdAttribute(10)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(10)]
            [param: In()]
            set;
        }

        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        [DispIdAttribute(11)]
        int UserId
        {
            [System.Runtime.InteropServices.DispIdAttribute(11)]
            get;
            // UserId uses the same int marshaling as the other numeric properties and has no BSTR
            // conversion.
            [System.Runtime.InteropServices.DispIdAttribute(11)]
            [param: In()]
            set;
        }

        /// <summary>
        /// Verifies the specified app type.
        /// </summary>
        [DispIdAttribute(12)]
        int IsValidAppType([In()] int nAppType);

        /// <summary>
        /// Verifies whether the specified app is selected.
        /// </summary>
        [DispIdAttribute(13)]
        int IsSelectedAppType([In()] int nAppType);

        /// <summary>
        /// Clears the valid application types of this profile.
        /// </summary>
        [DispIdAttribute(14)]
        void ClearValidAppTypes();

        /// <summary>
        /// Adds a linked profile.
        /// </summary>
        [DispIdAttribute(15)]
        void AddLinkedProfile([In()] int newval);

        /// <summary>
        /// Removes the linked profile.
        /// </summary>
        [DispIdAttribute(16)]
        void RemoveLinkedProfile([In()] int newval);

        /// <summary>
        /// Determines if the profile has linked profiles.
        /// </summary>
        [DispIdAttribute(17)]
        int HasLinkedProfiles();

        /// <summary>
        /// Finds the linked profile.
        /// </summary>
        [DispIdAttribute(18)]
        int FindLinkedProfile([In()] int newval);

        /// <summary>
        /// Gets the number of linked profiles.
        /// </summary>
        [DispIdAttribute(19)]
        int GetLinkedProfileCount();

        /// <summary>
        /// Gets the linked profile ID at the specified index.
        /// </summary>
        [DispIdAttribute(20)]
        int GetLinkedProfileIdAt([In()] int newval);

        /// <summary>
        /// Determines whether the profile is deleted.
        /// </summary>
        [DispIdAttribute(21)]
        int IsDeleted();

        /// <summary>
        /// Resets all contracts
        /// </summary>
        [DispIdAttribute(25)]
        void ResetContracts();
    }
}
