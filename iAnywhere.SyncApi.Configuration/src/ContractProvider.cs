namespace iAnywhere.SyncApi.Configuration
{
    /// <summary>
    /// Base class for data to support contract preferences views
    /// This is a component in the PreferenceGroupComponent hierarchy and handles the data requirements
    /// of contract preferences
    /// </summary>
    public abstract class ContractProvider : System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Both ids are set once by the constructor and exposed read-only, so a provider stays
        /// bound to one profile and contract for its lifetime.
        /// </summary>
        private int _profileId = 0;
        private int _contractId = 0;

        /// <summary>
        /// Get ProfileId.
        /// </summary>
        public int ProfileId { get { return _profileId; } }

        /// <summary>
        /// Get ContractId.
        /// </summary>
        public int ContractId { get { return _contractId; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ContractProvider(int profileId, int contractId)
        {
            // No range check is made here; whatever ids the caller passes, including zero, are
            // kept as given.
            _profileId = profileId;
            _contractId = contractId;
        }

        private ProfileProvider _profileProvider;

        /// <summary>
        /// Constructor of the older provider shape, which keeps the profile provider above it.
        /// </summary>
        public ContractProvider(ProfileProvider profileProvider, int profileId, int contractId)
            : this(profileId, contractId)
        {
            _profileProvider = profileProvider;
        }

        /// <summary>
        /// Get the profile provider given to the constructor (null for the id-only shape).
        /// </summary>
        public ProfileProvider ProfileProvider { get { return _profileProvider; } }

        #region IDataErrorInfo Members

        /// <summary>
        /// Returns the full errors for a property.
        /// </summary>
        public string Error
        {
            // An empty object-level error tells WPF binding the object as a whole never fails
            // validation; only per-property lookups report text.
            get { return string.Empty; }
        }

        /// <summary>
        /// Returns a textual description of the error in case of failure. 
        /// </summary>
        public string this[string columnName]
        {
            // Currently we just return the Native Error Description
            get { return SyncAPI.Error.Description; }
        }

        #endregion
    }
}
