/*
 * Supplies the per-file parts of the shared thumbnail cache loader. Thumbnails come from the
 * thumbnail service, and each cache record stores the item's id, its parent folder path, its own
 * path and its last-modified time in ticks. On dispose it also deletes the bmp files in the
 * desktop thumbnail cache folder before the base cleanup runs.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media.Source.DesktopThumbnailDb;

namespace Torrora.Media.Source
{
    internal class DesktopThumbnailCacheLoader : ThumbnailCacheLoader<IDiscreteMediaItem>
    {
        public DesktopThumbnailCacheLoader(IThumbnailService thumbnailService, IThumbnailDatabaseSession thumbnailDatabaseSession,
                                            IThumbnailLoaderClient thumbnailLoaderClient, IMediaLibrary mediaLibrary)
             : base(thumbnailService, thumbnailDatabaseSession, thumbnailLoaderClient, mediaLibrary)
        {
        }
        protected override IThumbnailRecord CreateThumbnailRecord(IDiscreteMediaItem item, MemoryStream thumbnail)
        {
            // The parent's OriginalPath gives the containing folder; the modification time is
            // stored as unsigned ticks.
            return new ThumbnailRecord(item.Id.AsInt64, item.FilePath.Parent.OriginalPath, item.FilePath.OriginalPath,
                (ulong)item.LastModified.Ticks, 0, thumbnail.ToArray());
        }

        protected override Stream GetThumbnailFromService(IMediaItem mediaItem)
        {
            return _thumbnailService.GetThumbnail(mediaItem);
        }

        protected override DateTime GetLastModifiedTime(IDiscreteMediaItem item)
        {
            // Returning the file's real modification time lets the base loader's expiry check see
            // when a file changed after it was cached.
            return item.LastModified;
        }
        protected override void Dispose(bool disposing)
        {
            // Don't bother maintaining large amounts of the bmp's since we don't have a proper cleanup mechanism..
            foreach (var file in MediaSyncConstantFolders.DesktopThumbnailCache.GetChildFilesWithExtensions("bmp"))
            {
                // The loop goes on to the next file whatever this delete reports.
                file.TryDelete();
            }
            // Base disposal runs after the files are removed; it unsubscribes from the client and
            // cancels any running priority load.
            base.Dispose(disposing);
        }
    }
}
