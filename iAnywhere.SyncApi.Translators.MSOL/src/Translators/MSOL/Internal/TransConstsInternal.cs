/*
 * Supplies the translator short name "MSOL", which TransConsts exposes and MSOLDatasourceProvider
 * passes when it fetches its configuration data source info.
 */
namespace iAnywhere.SyncApi.Translators.MSOL.Internal
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TransConstsInternal
    {
        #region Constants
        public static string TRANS_SUBDIR_NAME { get { return "MSOL"; } }
        #endregion
    }
}
