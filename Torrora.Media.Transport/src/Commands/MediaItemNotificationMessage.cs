/*
 * Notification message carrying a media item, with a null-safe way to read that item's full file
 * path.
 */
namespace Torrora.Media.Transport.Commands
{
    #region usings

    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities.Notification;

    #endregion

    public class MediaItemNotificationMessage : NotificationMessage
    {
        public IFullPath FileTarget
        {
            get
            {
                // Returns null rather than throwing when the item, its location or its full path
                // is missing.
                if (!HasValidPath)
                {
                    return null;
                }

                return MediaItem.Location.FullPath;
            }
        }

        public bool HasValidPath
        {
            get { return MediaItem != null && MediaItem.Location != null && MediaItem.Location.FullPath != null; }
        }

        public IMediaItem MediaItem { get; set; }
    }
}
