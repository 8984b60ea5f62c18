/*
 * Exposes the shared calendars setting name, the same string that Preferences.SharedCalendars
 * returns, as a static property.
 */
using System.Runtime.InteropServices;
using iAnywhere.SyncApi.Translators.Google.Internal;

namespace iAnywhere.SyncApi.Translators.Google
{
    [ComVisible(false)]
    public class Settings
    {
        public static string SharedCalendarsAllowed
        {
            get { return PreferenceXpathsInternal.PREFMAN_XPATH_SETTING_GOOGLE_SHARED_CALENDARS_ALLOWED; }
        }

        public Settings()
        {
        }
    }
    
}
