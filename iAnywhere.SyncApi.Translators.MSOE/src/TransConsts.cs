/*
 * Republishes the internal subdirectory constant under a public static property, with the class
 * hidden from COM.
 */
using System.Runtime.InteropServices;

using iAnywhere.SyncApi.Translators.MSOE.Internal; 

namespace iAnywhere.SyncApi.Translators.MSOE {
    [ComVisible(false)]           
    public class TransConsts {
        /// <summary>
        /// Forwarding keeps the "MSOE" value defined in one place.
        /// </summary>
        public static string MSOE { get { return TransConstsInternal.TRANS_SUBDIR_NAME; } }
    }
}
