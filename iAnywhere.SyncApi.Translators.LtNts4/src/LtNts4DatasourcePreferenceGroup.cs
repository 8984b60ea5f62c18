namespace iAnywhere.SyncApi.Translators.LtNts4
{
    using iAnywhere.SyncApi.Configuration;

    /// <summary>
    /// Preference group for the Database tab of the Lotus Notes administration console
    /// </summary>
    public class LtNts4DatasourcePreferenceGroup : PreferenceGroupComponent
    {
        LtNts4DatasourceProvider _ltNts4DataProvider;

        /// <summary>
        /// Constructor 
        /// </summary>
        public LtNts4DatasourcePreferenceGroup()
            : base()
        {
        }
        /// <summary>
        /// Initialization has been performed
        /// </summary>
        /// <param name="profileId">The ID of the profile to use.</param>
        /// <param name="contractId">The ID of the contract to use.</param>
        /// <param name="AppId">The ID of the SyncApp to use.</param>
        public override void Initialize(int profileId, int contractId, int AppId)
        {
            // GetDataProvider and SavePreferenceGroup use this provider, so the three-argument
            // Initialize must run before either of them.
            _ltNts4DataProvider = new LtNts4DatasourceProvider(profileId, contractId, AppId);
        }

        /// <summary>
        /// Parameterless initialization does nothing for this group.
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// Provides access to the LtNts4DatasourceProvider
        /// </summary>
        /// <returns>The datasource provider.</returns>
        public override object GetDataProvider()
        {
            return _ltNts4DataProvider;
        }

        /// <summary>
        /// Saves the data back into the datasource.
        /// </summary>
        public override void SavePreferenceGroup()
        {
            // The result is ignored because SaveDatabasePreferences always returns true.
            _ltNts4DataProvider.SaveDatabasePreferences();
        }
    }
}
