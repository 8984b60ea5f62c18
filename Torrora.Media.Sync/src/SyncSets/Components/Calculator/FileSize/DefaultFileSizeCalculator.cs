using Torrora.Common.Filesystem;

namespace Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize
{
    /// <summary>
    /// Priovides a means for calculating the file size of items. Extracts the file size from 
    /// cache or retrieves a live reading if the size cannot be retrieved from the media item's
    /// cache.
    /// </summary>
    public class DefaultFileSizeCalculator : IFileSizeCalculator
    {
        /// <summary>
        /// Calculates the file size of a given media item.
        /// </summary>
        /// <param name="item">The media item whose size is to be calculated.</param>
        /// <param name="context">A file size context object.</param>
        /// <returns>The file size of the item.</returns>
        public long SizeOf(IMediaItem item, ISyncSetContext context)
        {
            long fileSize;
            // The result of TryGetFileSizeInBytes is ignored, so the returned size is whatever the
            // out value holds after a failed read.
            item.Location.TryGetFileSizeInBytes(FileInfoRefreshPolicy.UseCacheOrFileSystem, out fileSize);
            return fileSize;
        }
    }
}
