/*
 * Preference group wrapper around one MSOLDatasourceProvider. Initialize creates the provider for
 * a profile, contract and app and must run first; before that, GetDataProvider returns null.
 * SavePreferenceGroup calls SaveSelectedFolders without passing its status on.
 */
using System;
using iAnywhere.SyncApi.Configuration;

namespace iAnywhere.SyncApi.Translators.MSOL
{
    public class OutlookDatasourcePreferenceGroup : PreferenceGroupComponent
    {
        private MSOLDatasourceProvider _outlookDataProvider;

        public OutlookDatasourcePreferenceGroup()
            : base()
        {
        }

        public override void Initialize(int profileId, int contractId, int AppId)
        {
            _outlookDataProvider = new MSOLDatasourceProvider(profileId, contractId, AppId);
        }

        public override Object GetDataProvider()
        {
            return _outlookDataProvider;
        }

        public override void SavePreferenceGroup()
        {
            _outlookDataProvider.SaveSelectedFolders();
        }
    }
}
