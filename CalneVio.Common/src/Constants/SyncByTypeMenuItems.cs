/*
 * Keys for sync-by-type menu entries, whose positions are in SyncByTypeMenuSequence under the same
 * names.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExclude]
    public static class SyncByTypeMenuItems
    {
        public const string Organizer = "Organizer";
        public const string AddIns = "AddIns";
        public const string Media = "Media";
    }
}
