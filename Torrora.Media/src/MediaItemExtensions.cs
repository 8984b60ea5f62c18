/*
 * Reports a media item's last known status, read from its status tracking when it has any.
 */
namespace Torrora.Media
{
    public static class MediaItemExtensions
    {
        /// <summary>
        /// A null item also gets UNKNOWN, because the as cast turns null into null without
        /// throwing.
        /// </summary>
        public static MediaItemStatus GetLastKnownStatus(this IMediaItem item)
        {
            // Items without status tracking report UNKNOWN.
            var status = item as IMediaItemStatus;

            return status == null ? MediaItemStatus.UNKNOWN : status.LastKnownStatus;
        }
    }
}
