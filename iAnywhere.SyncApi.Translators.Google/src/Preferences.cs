/*
 * Gives the public names of the Google translator's preference keys, each getter returning the
 * matching string from PreferenceXpathsInternal. GeneralPreferences and GoogleDatasourceProvider
 * pass these same keys to the preferences manager and the config data source info.
 */
using System.Runtime.InteropServices;
using iAnywhere.SyncApi.Translators.Google.Internal;

namespace iAnywhere.SyncApi.Translators.Google
{
    [ComVisible(false)]
    public class Preferences
    {
        public static string DisplayName
        {
            get { return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_GOOGLE_DISPLAY_NAME; }
        }

        public static string GoogleURL
        {
            get { return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_GOOGLE_URL; }
        }

        public static string UserID
        {
            get { return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_GOOGLE_USERNAME; }
        }

        /// <summary>
        /// Returns the same string as Settings.SharedCalendarsAllowed.
        /// </summary>
        public static string SharedCalendars
        {
            get { return PreferenceXpathsInternal.PREFMAN_XPATH_SETTING_GOOGLE_SHARED_CALENDARS_ALLOWED; }
        }

        public static string Password
        {
            get { return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_GOOGLE_PASSWORD; }
        }

        public static string SavePassword
        {
            get { return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_GOOGLE_SAVE_PASSWORD; }
        }

        public Preferences()
        {
        }
    }
    
}
