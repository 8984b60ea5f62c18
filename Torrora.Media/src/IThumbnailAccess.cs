/*
 * Queues items for thumbnail loading, refreshes thumbnails for a given list, and exposes the
 * cache.
 */
using System.Collections.Generic;

namespace Torrora.Media
{
    public interface IThumbnailAccess
    {
        void QueueThumbnailToLoad(IMediaItem item);
        void UpdateThumbnailsInView(IList<IMediaItem> items);
        IThumbnailCache Thumbnails { get; }
    }
}
