/*
 * Supplies the album-specific parts of the shared thumbnail cache loader. Album art comes from the
 * thumbnail service's album-art call, and each cache record is keyed only by the album's integer
 * id, with empty folder and file paths.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.Music;
using Torrora.Media.Source.DesktopThumbnailDb;

namespace Torrora.Media.Source
{
    public class AlbumArtThumbnailCacheLoader : ThumbnailCacheLoader<IMusicAlbum>
    {
        public AlbumArtThumbnailCacheLoader(IThumbnailService thumbnailService, IThumbnailDatabaseSession thumbnailDatabaseSession,
                                            IThumbnailLoaderClient thumbnailLoaderClient, IMediaLibrary mediaLibrary)
            : base(thumbnailService, thumbnailDatabaseSession, thumbnailLoaderClient, mediaLibrary)
        {
        }

        protected override IThumbnailRecord CreateThumbnailRecord(IMusicAlbum item, MemoryStream thumbnail)
        {
            // The id must be an IntegerMediaId or the cast throws; the stored time is
            // DateTime.MinValue.Ticks, which is 0.
            return new ThumbnailRecord(((IntegerMediaId)item.Id).AsInt64,
                string.Empty, string.Empty, (ulong)GetLastModifiedTime(item).Ticks, 0, thumbnail.ToArray());
        }

        protected override Stream GetThumbnailFromService(IMediaItem mediaItem)
        {
            return _thumbnailService.GetAlbumArt(mediaItem);
        }

        protected override DateTime GetLastModifiedTime(IMusicAlbum item)
        {
            // Every album reports the same fixed time, so the cache's expiry check gets no
            // per-album modification date.
            return DateTime.MinValue;
        }
    }
}
