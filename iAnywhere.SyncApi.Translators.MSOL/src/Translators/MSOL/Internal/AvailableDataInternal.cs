/*
 * Holds the numeric string ids of the Outlook translator as static getters with the values 1 to 9
 * and 16385. MSOLDatasourceProvider passes them to ConfigDataSourceInfo.GetStringValue to read
 * display names and mail folder ids, and the public AvailableData and DataStore classes forward
 * two of them.
 */
using System;

namespace iAnywhere.SyncApi.Translators.MSOL.Internal
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AvailableDataInternal
    {
        public static Int32 OL_TRANSLATOR_STRING_ID_HELPBUTTONTEXT { get { return 1; } }
        public static Int32 OL_TRANSLATOR_STRING_ID_DEFAULTMSGCLASSNAME { get { return 2; } }
        public static Int32 OL_TRANSLATOR_STRING_ID_ERRFORMNOTVALID { get { return 3; } }
        /// <summary>
        /// MSOLDatasourceProvider reads ids 4, 6 and 8 only after it has found a selected folder.
        /// </summary>
        public static Int32 OL_TRANSLATOR_STRING_ID_MAILINBOXID { get { return 4; } }
        public static Int32 OL_TRANSLATOR_STRING_ID_MAILINBOXNAME { get { return 5; } }
        public static Int32 OL_TRANSLATOR_STRING_ID_MAILSENTITEMSID { get { return 6; } }
        public static Int32 OL_TRANSLATOR_STRING_ID_MAILSENTITEMSNAME { get { return 7; } }
        public static Int32 OL_TRANSLATOR_STRING_ID_MAILDRAFTSID { get { return 8; } }
        public static Int32 OL_TRANSLATOR_STRING_ID_MAILDRAFTSNAME { get { return 9; } }
        public static Int32 OL_TRANSLATOR_STRING_ID_DATASTOREDISPLAYSTRING { get { return 16385; } }
    }
}
