/*
 * Supplies "Google", which TransConsts exposes as the translator short name used in every
 * preference and data source call.
 */
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Translators.Google.Internal
{
    [ComVisible(false)]
    public class TransConstsInternal
    {
        public static string TRANS_SUBDIR_NAME
        {
            get { return "Google"; }
        }
    }
}
