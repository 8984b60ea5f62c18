/*
 * Bit flags for PIM databases, each a distinct power of two, so OR combines them: DatabaseAddress
 * | DatabaseCalendar gives 6.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExclude]
    public static class PIMDatabaseSyncFlag
    {
        public const int DatabaseAll = 1;
        public const int DatabaseAddress = 2;
        public const int DatabaseCalendar = 4;
        public const int DatabaseTasks = 8;
        public const int DatabaseMemos = 16;
    }
}
