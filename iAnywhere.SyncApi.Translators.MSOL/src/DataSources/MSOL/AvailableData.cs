/*
 * Public forwarders to the internal string ids. DefaultMsgClassnameId gives 2, and
 * SelectedFolderName gives 16385, the same id that DataStore.DatabaseDisplayNameId returns.
 */
using iAnywhere.SyncApi.Translators.MSOL.Internal;

namespace iAnywhere.SyncApi.DataSources.MSOL
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AvailableData
    {
        public static int DefaultMsgClassnameId
        {
            get { return AvailableDataInternal.OL_TRANSLATOR_STRING_ID_DEFAULTMSGCLASSNAME; }
        }

        public static int SelectedFolderName
        {
            get { return AvailableDataInternal.OL_TRANSLATOR_STRING_ID_DATASTOREDISPLAYSTRING; }
        }
    }
}
