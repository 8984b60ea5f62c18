/*
 * Public forwarder for the internal datastore display string id, 16385, which is also the key that
 * MSOLDatasourceProvider.DatastoreDisplayName looks up.
 */
using iAnywhere.SyncApi.Translators.MSOL.Internal;

namespace iAnywhere.SyncApi.DataSources.MSOL
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DataStore
    {
        public static int DatabaseDisplayNameId
        {
            get { return AvailableDataInternal.OL_TRANSLATOR_STRING_ID_DATASTOREDISPLAYSTRING; }
        }
    }
}
