namespace iAnywhere.SyncApi.Translators.LtNts4
{
    using System;
    using iAnywhere.SyncApi.Configuration;

    /// <summary>
    /// Preference group for the IniLocation tab of the Admin Console.
    /// </summary>
    public class LtNts4IniLocationPreferenceGroup : PreferenceGroupComponent
    {
        LtNts4GeneralProvider _ltNts4DataProvider;

        /// <summary>
        /// Constructor
        /// </summary>
        public LtNts4IniLocationPreferenceGroup() : base()
        {
        }

        /// <summary>
        /// Initialization has been performed.
        /// </summary>
        public override void Initialize()
        {
            // Each Initialize call creates a fresh provider that reads preferences from the shared
            // preferences manager.
            _ltNts4DataProvider = new LtNts4GeneralProvider();
        }
        /// <summary>
        /// Provides access to the LtNts4GeneralProvider
        /// </summary>
        /// <returns>The general provider.</returns>
        public override object GetDataProvider()
        {
            return _ltNts4DataProvider;
        }

        /// <summary>
        /// Saves the data back into the datasource.
        /// </summary>
        public override void SavePreferenceGroup()
        {
            // The boolean result of Save is ignored, so a failed save is not reported from here.
            _ltNts4DataProvider.Save();
        }
    }
}
