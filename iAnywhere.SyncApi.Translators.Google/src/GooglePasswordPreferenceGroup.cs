/*
 * Preference group component that behaves like the data source group: Initialize builds a
 * GoogleDatasourceProvider, GetDataProvider returns it, and SavePreferenceGroup calls its Save.
 */
using iAnywhere.SyncApi.Configuration; // PreferenceGroup

using iAnywhere.SyncApi.DataSources;

namespace iAnywhere.SyncApi.Translators.Google
{
    public class GooglePasswordPreferenceGroup : PreferenceGroupComponent
    {
        private GoogleDatasourceProvider _googleDataProvider;

        public GooglePasswordPreferenceGroup()
        {
        }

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
            // Throws NullReferenceException if Initialize has not run. The status returned by Save
            // is discarded.
            _googleDataProvider.Save();
        }
    }
}
