namespace iAnywhere.SyncApi.Translators.WinVista.Internal {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Object that represents all available preferences.
    /// </summary>
    [ComVisible(false)]
    public class PreferenceXpathsInternal
    {

        /// <summary>
        /// configuration for CalFilename preference - in xpath notation
        /// </summary>
        /// <value>The CalFilename.</value>
        public static string PREFMAN_XPATH_PREF_WINVISTA_CAL_FILENAME
        {
            get
            {
                // The key stays in step with the CalendarFileName getter and setter; changing it
                // orphans values already stored under the old key.
                return "CalFilename";
            }
        }
    }
}
