/*
 * Position number of the organizer sync log entry in the support menu.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExclude]
    public static class SupportResourcesMenuSequence
    {
        public const int OrganizerSyncLog = 1;
    }
}
