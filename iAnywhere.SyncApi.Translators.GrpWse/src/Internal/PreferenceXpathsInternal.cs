/*
 * Supplies the preference key names for the user id, the password and the save-password flag. The
 * public Preferences class re-exposes them, and the profile and general preference classes read
 * and write under them.
 */
using System;

namespace iAnywhere.SyncApi.Translators.GrpWse.Internal
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PreferenceXpathsInternal
    {
        //The userId
        public static String PREFMAN_XPATH_PREF_GRPWSE_USERID
        {
            get { return "UserId"; }
        }
        //The password
        public static String PREFMAN_XPATH_PREF_GRPWSE_PASSWORD
        {
            get { return "Password"; }
        }
        //Whether or not to save the password
        public static String PREFMAN_XPATH_PREF_GRPWSE_SAVE_PASSWORD
        {
            get { return "SavePassword"; }
        }
    }
}
