using iAnywhere.SyncApi.Translators.WinVista.Internal;
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Translators.WinVista
{
    /// <summary>
    /// Translator Constant values
    /// </summary>
    [ComVisible(false)]
    public class TransConsts
    {
        /// <summary>
        /// Returns the shortname of the tranlator - this is used for identification purposes in Sync API, profiles in preference manager
        /// </summary>
        public static string TranslatorShortName
        {
            // The same name is used as the preference-manager key for every read and save in this
            // translator, so changing it moves where profile settings are stored.
            get { return TransConstsInternal.TRANS_SUBDIR_NAME; }
        }
    }
}
