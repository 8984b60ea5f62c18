using System;

using iAnywhere.SyncApi.Configuration;

namespace iAnywhere.SyncApi.Translators.WinVista
{
    /// <summary>
    /// Manager class for PreferenceGroup, registered with Sync API wizards.
    /// This class deligates all tasks to the consumer provider class.
    /// </summary>
    public class WinVistaDatasourcePreferenceGroup : PreferenceGroupComponent
    {
        /// <summary>
        /// Object to manage PreferenceGroup
        /// </summary>
        WinVistaDatasourceProvider _winvistaDataProvider;
        /// <summary>
        /// Default constructor
        /// </summary>
        public WinVistaDatasourcePreferenceGroup()
            : base()
        {

        }

        /// <summary>
        /// Initialises the preference grooup.
        /// This must be called before accessing GeneralProvider.
        /// </summary>
        /// <param name="profileId">A <see cref="System.Int32"/></param>
        /// <param name="contractId">A <see cref="System.Int32"/></param>
        /// <param name="AppId">A <see cref="System.Int32"/></param>
        public override void Initialize(int profileId, int contractId, int AppId)
        {
            // The data provider exists only after Initialize runs; GetDataProvider returns null
            // before then, and SavePreferenceGroup throws.
            _winvistaDataProvider = new WinVistaDatasourceProvider(profileId, contractId, AppId);
        }

        /// <summary>
        /// Gets the provider object
        /// </summary>
        /// <returns></returns>
        public override Object GetDataProvider()
        {
            return _winvistaDataProvider;
        }

        /// <summary>
        /// Save PreferenceGroup to Xml
        /// </summary>
        public override void SavePreferenceGroup()
        {
            // The int error code from Save is dropped here, so a failed save shows only in the
            // trace output.
            _winvistaDataProvider.Save();
        }
    }
}
