/*
 * Returns a media item's thumbnail as a stream and its album art as a memory stream.
 */
using System.IO;

namespace Torrora.Media
{
    public interface IThumbnailService
    {
        Stream GetThumbnail(IMediaItem mediaItem);

        MemoryStream GetAlbumArt(IMediaItem mediaItem);
    }
}
