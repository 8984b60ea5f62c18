/*
 * Exposes datasource preferences as a preference group. The three-argument Initialize builds a
 * GrpWseDatasourceProvider for one profile, contract and app, GetDataProvider hands that provider
 * out, and SavePreferenceGroup forwards to its Save.
 */
using iAnywhere.SyncApi.Configuration;
using iAnywhere.SyncApi.Translators.GrpWse;

namespace iAnywhere.SyncApi.Translators.GrpWse
{
    public class GrpWseDatasourcePreferenceGroup : PreferenceGroupComponent
    {
        //The GRPWSE Datasource Provider.
        private GrpWseDatasourceProvider _GrpWseDatasourceProvider;

        public GrpWseDatasourcePreferenceGroup()
            : base()
        {
        }

        /// <summary>
        /// Builds nothing, so the provider stays null until the three-argument overload runs.
        /// </summary>
        public override void Initialize()
        {

        }

        public override void Initialize(int profileId, int contractId, int AppId)
        {
            _GrpWseDatasourceProvider = new GrpWseDatasourceProvider(profileId, contractId, AppId);
        }

        public override object GetDataProvider()
        {
            return _GrpWseDatasourceProvider;
        }

        public override void SavePreferenceGroup()
        {
            _GrpWseDatasourceProvider.Save();
        }
       
    }

}
