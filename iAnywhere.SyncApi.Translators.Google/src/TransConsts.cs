/*
 * Publishes the translator short name, forwarded from TransConstsInternal, that keys all Google
 * preference and data source lookups.
 */
using System.Runtime.InteropServices;
using iAnywhere.SyncApi.Translators.Google.Internal;

namespace iAnywhere.SyncApi.Translators.Google
{
    [ComVisible(false)]
    public class TransConsts
    {
        public static string TranslatorShortName
        {
            get { return TransConstsInternal.TRANS_SUBDIR_NAME; }
        }
    }
}
