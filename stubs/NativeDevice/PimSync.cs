// Stand-in for the native device library: the PIM sync helper the data-sync session starts, and the progress
// values the native sync engine reports (same numbers as CalneVio.DataSync.DeviceDbAccess's ProgressType, ProgressState and ServiceType).
namespace BBNative
{
    public static class HelperMethodsClass
    {
        /// <summary>How the sync helper reaches the device: through the desktop's device manager or directly.</summary>
        public static bool Initialized { get; private set; }
        public static bool DirectConnection { get; private set; }

        public static void initHelperSync()
        {
            Initialized = true;
            DirectConnection = false;
        }

        public static void initHelperSyncDirectConnection()
        {
            Initialized = true;
            DirectConnection = true;
        }
    }
}

public enum pim_progress_type { PT_UNDEFINED = 0, PT_GET_RECORDS = 1, PT_GET_RECORDS_LOCAL = 2, PT_PUT_RECORDS = 3 }

public enum pim_progress_state { PS_PROGRESS = 0, PS_START = 1, PS_END = 2, PS_INTERRUPTED = 3 }

public enum pim_service { PIM_SERVICE_NONE = 0, PIM_SERVICE_CONTACTS = 1, PIM_SERVICE_CALENDAR = 2 }
