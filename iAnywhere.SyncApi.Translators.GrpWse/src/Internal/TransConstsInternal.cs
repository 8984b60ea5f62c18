/*
 * Supplies the subdirectory name that TransConsts exposes as the translator short name.
 */
namespace iAnywhere.SyncApi.Translators.GrpWse.Internal
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TransConstsInternal
    {
        public static string TRANS_SUBDIR_NAME
        {
            get { return "GrpWse"; }
        }
     }
}
