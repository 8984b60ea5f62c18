/*
 * Positions of the sync-by-type entries, running one by one from Organizer at 0 to Media at 3.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExclude]
    public static class SyncByTypeMenuSequence
    {
        public const int Organizer = 0;
        public const int Applications = 1;
        public const int AddIns = 2;
        public const int Media = 3;
    }
}
