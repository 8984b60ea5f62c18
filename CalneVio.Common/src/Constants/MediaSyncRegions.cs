/*
 * Region name constants for the media toolbar and the copy-media wizard, each equal to its field
 * name.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExcludeAttribute]
    public static class MediaSyncRegions
    {
        public const string MediaToolbarRegion = "MediaToolbarRegion";
        public const string CopyMediaWizardRegion = "CopyMediaWizardRegion";
    }
}
