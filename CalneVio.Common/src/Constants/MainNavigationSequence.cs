/*
 * Gives each main navigation entry a position number. Most values step by ten, while CertSync
 * (45), DocumentsDelineator (46) and Documents (48) sit between PimSync at 40 and
 * MediaSyncDelineator at 50.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Contains settings to control the sequence of the main navigation.
    /// </summary>
    [CoverageExclude]
    public static class MainNavigationSequence
    {
        public const int DeviceSummary = 10;
        public const int Applications = 20;
        public const int AddinSync = 30;
        public const int PimSync = 40;
        public const int CertSync = 45;
        public const int DocumentsDelineator = 46;
        public const int Documents = 48;
        public const int MediaSyncDelineator = 50;
        public const int MusicSync = 60;
        public const int PicturesSync = 70;
        public const int PodcastSync = 80;
        public const int VideoSync = 90;
    }
}
