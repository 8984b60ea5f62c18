using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Translators.WinVista.Internal {

    /// <summary>
    /// Translator Constant values
    /// </summary>
    [ComVisible(false)]
    public class TransConstsInternal
    {
        /// <summary>
        /// Windows Vista translater NAME.
        /// </summary>
        public static string TRANS_SUBDIR_NAME
        {
            // Backing value for TransConsts.TranslatorShortName; the public property only forwards
            // to it.
            get { return "WinVista"; }
        }
    }
}
