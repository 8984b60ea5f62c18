namespace Torrora.Media.Source.DesktopThumbnailDb
{
    internal class ThumbnailConstants
    {
        /// <summary>
        /// The current thumbnail version, thumbnails written to the database must conform to a specific scheme.
        /// </summary>
        public const int CurrentThumbnailVersion = 100002;
    }
}
