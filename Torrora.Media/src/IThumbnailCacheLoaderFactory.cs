/*
 * Builds a thumbnail cache loader for one item type from a thumbnail service, a database session,
 * a loader client and a media library.
 */
namespace Torrora.Media
{
    public interface IThumbnailCacheLoaderFactory<T> where T : IMediaItem
    {
        IThumbnailCacheLoader<T> CreateThumbnailCacheLoader(IThumbnailService thumbnailService,
            IThumbnailDatabaseSession thumbnailDatabaseSession, IThumbnailLoaderClient thumbnailAccess,
            IMediaLibrary mediaLibrary);
    }
}
