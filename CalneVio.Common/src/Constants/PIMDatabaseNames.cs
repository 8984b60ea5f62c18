/*
 * Names of the PIM databases; the All variants append a suffix, so AddressAll is "Address Book -
 * All" and CalendarAll is "Calendar - All".
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExclude]
    public static class PIMDatabaseNames
    {
        public const string Messages = "Messages";
        public const string Address = "Address Book";
        public const string AddressAll = Address + " - All";
        public const string Calendar = "Calendar";
        public const string CalendarAll = Calendar + " - All";
        public const string Memos = "Memos";
        public const string Tasks = "Tasks";
    }
}
