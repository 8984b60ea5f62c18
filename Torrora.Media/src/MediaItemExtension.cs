/*
 * Resolves a media item's full path, preferring the file path of Fsds file items, then of desktop
 * shell items, then the item's location; the result is null when none of these applies.
 */
using Torrora.Common.Filesystem;

namespace Torrora.Media
{
    public static class MediaItemExtension
    {
        public static IFullPath FullPathOrNull(this IMediaItem mediaItem)
        {
            var fsdsMediaItem = mediaItem as IFsdsFileItem;
            if (fsdsMediaItem != null)
            {
                return fsdsMediaItem.FilePath;
            }
            var shellItem = mediaItem as IDesktopShellMediaItem;
            if (shellItem != null)
            {
                return shellItem.FilePath;
            }
            // An item of neither file type with no location gets null instead of an exception.
            if (mediaItem.Location == null)
            {
                return null;
            }

            return mediaItem.Location.FullPath;
        }
    }
}
