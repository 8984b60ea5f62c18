/*
 * Numeric string resource IDs, typed long, for the sync start and finish messages and the
 * full-sync delete confirmation.
 */
namespace iAnywhere.SyncApi
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class XCPCStrings
    {
        public const long STR_DELETE_CONFIRMATION = 265;
        public const long STR_FULL_SYNCHRONIZATION_TITLE = 546;
        public const long STR_SYNC_FINISHED = 162;
        public const long STR_SYNC_STARTED = 161;
    }
}
