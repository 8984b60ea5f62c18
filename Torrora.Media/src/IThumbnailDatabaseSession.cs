/*
 * Declares a disposable session over the thumbnail cache that pairs a key file with a data file
 * and checks their versions together. Lookups take a media id and a last-modified time, and an out
 * flag reports whether the stored thumbnail is stale. Other members save, replace, reuse and clean
 * up thumbnails, or format the whole cache.
 */
using System;
using System.Collections.Generic;
using Torrora.Media.Common;

namespace Torrora.Media
{
    public interface IThumbnailDatabaseSession : IDisposable
    {
        IThumbnailKeyFile KeyFile { get; }

        IThumbnailDatFile DatFile { get; }

        bool AreValidVersions(IThumbnailKeyFile keyfile, IThumbnailDatFile datfile);

        bool SaveThumbnail(IThumbnailRecord record);

        IThumbnailRecord GetThumbnail(long mediaId, DateTime lastModified, out bool isExpired);

        void ReplaceThumbnail(IThumbnailRecord record);

        bool DoesCachedThumbnailExist(long mediaId);

        void CleanThumbnails(IList<IntegerMediaId> list);

        void FormatThumbnailCache();

        bool DoesThumbnailCacheRequireCleanup();

        bool CanSave(IEnumerable<IThumbnailRecord> thumbs);

        bool TryReuseThumbnail(long existingId, long newId);
    }
}
