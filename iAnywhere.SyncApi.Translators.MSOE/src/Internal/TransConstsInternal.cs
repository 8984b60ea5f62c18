/*
 * Returns the constant string "MSOE" through a static read-only property, with the class hidden
 * from COM.
 */
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Translators.MSOE.Internal {
    [ComVisible(false)]           
    public class TransConstsInternal {
        public static string TRANS_SUBDIR_NAME { get { return "MSOE"; } }
    }
}
