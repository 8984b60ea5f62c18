namespace iAnywhere.SyncApi.Configuration
{
    /// <summary>
    /// Base class for data to support profile preferences views
    /// This is a component in the PreferenceGroupComponent hierarchy and handles the data requirements
    /// of profile preferences
    /// </summary>
    public abstract class ProfileProvider : System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Set only by the constructor and readable through ProfileId, so the provider stays tied
        /// to one profile.
        /// </summary>
        private int _profileId;

        /// <summary>
        /// Get ProfileId
        /// </summary>
        public int ProfileId { get { return _profileId; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="profileId"></param>
        public ProfileProvider(int profileId)
        {
            // The id is kept as given, with no check for zero or negative values.
            _profileId = profileId;
        }

        private GeneralProvider _generalProvider;

        /// <summary>
        /// Constructor of the older provider shape, which keeps the general provider above it.
        /// </summary>
        public ProfileProvider(GeneralProvider generalProvider, int profileId)
            : this(profileId)
        {
            _generalProvider = generalProvider;
        }

        /// <summary>
        /// Get the general provider given to the constructor (null for the profile-id-only shape).
        /// </summary>
        public GeneralProvider GeneralProvider { get { return _generalProvider; } }

        #region IDataErrorInfo Members

        /// <summary>
        /// Returns the full errors for a property.
        /// </summary>
        public string Error 
        { 
            // Always empty, so whole-object validation never fails and errors come only from the
            // indexer.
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
