/*
 * Preference group component that builds a GoogleDatasourceProvider in Initialize, hands it out as
 * the group's data provider and saves through it.
 */
using iAnywhere.SyncApi.Configuration;

using iAnywhere.SyncApi.DataSources;

namespace iAnywhere.SyncApi.Translators.Google
{
    public class GoogleDatasourcePreferenceGroup: PreferenceGroupComponent
    {
        private GoogleDatasourceProvider _googleDataProvider;

        public GoogleDatasourcePreferenceGroup()
        {
        }

        /// <summary>
        /// Must run before the other overrides: until then the provider field is null, so
        /// GetDataProvider returns null and SavePreferenceGroup throws.
        /// </summary>
        public override void Initialize(int profileId, int contractId, int AppId)
        {
            _googleDataProvider = new GoogleDatasourceProvider(profileId, contractId, AppId);
        }

        public override object GetDataProvider()
        {
            return (_googleDataProvider);
        }

        public override void SavePreferenceGroup()
        {
            _googleDataProvider.Save();
        }
    }
}
