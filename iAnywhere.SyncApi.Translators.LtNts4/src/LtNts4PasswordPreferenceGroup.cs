namespace iAnywhere.SyncApi.Translators.LtNts4
{
    using iAnywhere.SyncApi.Configuration;

    /// <summary>
    /// Password PreferenceGroup.  Manages Password interface element for the LtNts4 component.
    /// </summary>
    public class LtNts4PasswordPreferenceGroup : PreferenceGroupComponent
    {
        LtNts4GeneralProvider _ltNts4DataProvider;
        
        /// <summary>
        /// Processes the preference group. 
        /// </summary>
        public LtNts4PasswordPreferenceGroup()
            : base()
        {
        }

        /// <summary>
        /// Initialization method. Creates the general provider.
        /// </summary>
        public override void Initialize()
        {
            // GetDataProvider returns null until Initialize has run.
            _ltNts4DataProvider = new LtNts4GeneralProvider();
        }
        /// <summary>
        /// Access to the general data provider.
        /// </summary>
        /// <returns>The general provider.</returns>
        public override object GetDataProvider()
        {
            return _ltNts4DataProvider;
        }

        /// <summary>
        /// Saves the preference group.
        /// </summary>
        public override void SavePreferenceGroup()
        {
            // Writes whatever the Password and SavePassword setters staged. Those setters do not
            // save on their own.
            _ltNts4DataProvider.Save();
        }
    }
}
