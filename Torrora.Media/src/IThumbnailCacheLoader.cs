/*
 * Disposable writer into a thumbnail cache: it adds or copies thumbnails for items, and marks or
 * reclaims entries by signature and id.
 */
using System.IO;

namespace Torrora.Media
{
    public interface IThumbnailCacheLoader<in T> : System.IDisposable
        where T : IMediaItem
    {
        void ForceAdd(T item, MemoryStream thumbnail);
        void ForceCopy(T sourceItem, T destinationItem);
        void MarkRemoved(IMatchSignature signature, IMediaRef itemId);
        void ReclaimRemoved(IMatchSignature signature, IMediaRef itemId);
    }
}
