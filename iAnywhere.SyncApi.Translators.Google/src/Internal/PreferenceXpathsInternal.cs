/*
 * Holds the element and preference names the Google translator reads and writes, and Preferences
 * and Settings forward to these getters. Changing a string changes the key under which stored
 * values are looked up. For the display name and URL, it also changes the XML element names that
 * GoogleDatasourceProvider.Datasources matches.
 */
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Translators.Google.Internal
{
    [ComVisible(false)]
    public class PreferenceXpathsInternal
    {
        public static string PREFMAN_XPATH_PREF_GOOGLE_DISPLAY_NAME
        {
            get { return "DisplayName"; }
        }

        public static string PREFMAN_XPATH_PREF_GOOGLE_URL
        {
            get { return "URL"; }
        }

        public static string PREFMAN_XPATH_PREF_GOOGLE_USERNAME
        {
            get { return "UserId"; }
        }
        
        public static string PREFMAN_XPATH_SETTING_GOOGLE_SHARED_CALENDARS_ALLOWED
        {
            get { return "SharedCalendarsAllowed"; }
        }

        public static string PREFMAN_XPATH_PREF_GOOGLE_PASSWORD
        {
            get { return "Password"; }
        }

        public static string PREFMAN_XPATH_PREF_GOOGLE_SAVE_PASSWORD
        {
            get { return "SavePassword"; }
        }
    }
}
