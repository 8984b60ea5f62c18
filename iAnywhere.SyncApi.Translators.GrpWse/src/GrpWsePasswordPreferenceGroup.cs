/*
 * Exposes username and password preferences as a preference group. Initialize builds a general
 * provider and a profile provider on it, GetDataProvider returns the profile provider, and
 * SavePreferenceGroup saves through it.
 */
using iAnywhere.SyncApi.Configuration;

namespace iAnywhere.SyncApi.Translators.GrpWse
{
    public class GrpWsePasswordPreferenceGroup : PreferenceGroupComponent
    {
        //The GRPWSE General Provider
        private GrpWseGeneralProvider _GrpWseGeneralProvider;

        //The GRPWSE Profile Provider.
        private GrpWseProfileProvider _GrpWseProfileProvider;

        public GrpWsePasswordPreferenceGroup()
            : base()
        {
        }

        public override void Initialize()
        {
            _GrpWseGeneralProvider = new GrpWseGeneralProvider();
            // Must run before GetDataProvider or SavePreferenceGroup; the profile provider takes
            // whichever profile is active at this moment.
            _GrpWseProfileProvider = new GrpWseProfileProvider(_GrpWseGeneralProvider);
        }

        public override object GetDataProvider()
        {
            return _GrpWseProfileProvider;
        }

        public override void SavePreferenceGroup()
        {
                _GrpWseProfileProvider.Save();                    
        }
    }
}
