namespace Torrora.Common.Utilities
{
    /// <summary>
    /// StringUtils as extension methods, as the media hub (Torrora.Media MusicTrack) calls them.
    /// </summary>
    public static class StringExtensions
    {
        public static string TrimString(this string stringToTrim)
        {
            return StringUtils.TrimString(stringToTrim);
        }
    }
}
