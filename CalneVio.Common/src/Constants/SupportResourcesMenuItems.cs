/*
 * Key string for the organizer sync log entry of the support resources menu.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExclude]
    public static class SupportResourcesMenuItems
    {
        public const string OrganizerSyncLog = "OrganizerSyncLog";
    }
}
