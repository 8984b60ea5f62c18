/*
 * Color strings in #RRGGBB form for the memory bar's used-space and media-category segments, kept
 * as mutable static fields rather than constants.
 */
namespace CalneVio.Common.Constants
{
    public static class MemoryBarColors
    {
        public static string UsedSpaceMemoryBarColor = "#3C444B";
        public static string MusicMemoryBarColor = "#008EF4"; 
        public static string PictureMemoryBarColor = "#A30D7E";
        public static string VideoMemoryBarColor = "#CC3F10";
        public static string DocumentMemoryBarColor = "#96B800";
    }
}
