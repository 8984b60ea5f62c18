namespace Torrora.Media.Source
{
    /// <summary>
    /// A factory class generating thumbnail cache loader objects.
    /// </summary>
    public class ThumbnailCacheLoaderFactory<T> : IThumbnailCacheLoaderFactory<T> where T : IMediaItem
    {
        #region "Public Interface Methods"

        /// <summary>
        /// Creates a thumbnail cache loader object.
        /// </summary>
        /// <returns>A new IThumbnailCacheLoader object</returns>
        public IThumbnailCacheLoader<T> CreateThumbnailCacheLoader(
            IThumbnailService thumbnailService,
            IThumbnailDatabaseSession thumbnailDatabaseSession,
            IThumbnailLoaderClient thumbnailLoaderClient,
            IMediaLibrary mediaLibrary)
        {
            var ret = new DesktopThumbnailCacheLoader(thumbnailService, thumbnailDatabaseSession, thumbnailLoaderClient, mediaLibrary);

            // The double cast compiles for any T. If T is not a type that
            // DesktopThumbnailCacheLoader satisfies as IThumbnailCacheLoader<T>, it throws
            // InvalidCastException at runtime.
            return (IThumbnailCacheLoader<T>)(object)ret;
        }
        #endregion
    }
}
