namespace Torrora.Media
{
    public static class MediaItemExtensions
    {
        public static MediaItemStatus GetLastKnownStatus(this IMediaItem item)
        {
            // Items without status tracking report UNKNOWN.
            var s = item as IMediaItemStatus;

            return s == null ? MediaItemStatus.UNKNOWN : s.LastKnownStatus;
        }
    }
}
