/*
 * Keys for the bug report entry in the tools menu and for a separator.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExclude]
    public static class ToolsMenuItems
    {
        public const string ReportBugSeparator = "ReportBugSeparator";
        public const string ReportBugMenu = "ReportBug";
    }
}
