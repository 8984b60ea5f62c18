/*
 * Public access to the translator short name "MSOL", which MSOLDatasourceProvider uses when
 * fetching its configuration data source info.
 */
using iAnywhere.SyncApi.Configuration;
using iAnywhere.SyncApi.Translators.MSOL.Internal;

namespace iAnywhere.SyncApi.Translators.MSOL
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TransConsts
    {
        public static string TranslatorShortName
        {
            get { return TransConstsInternal.TRANS_SUBDIR_NAME; }
        }
    }
}
