/*
 * Region name constant for the first-launch media settings area, excluded from coverage.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExcludeAttribute]
    public static class FirstLaunchRegions
    {
        public const string MediaSettingsRegion = "MediaSettingsRegion";
    }
}
