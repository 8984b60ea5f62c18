using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// File information through a media item's location (the media format part, Torrora.Media.Format: TLEWriter).
    /// </summary>
    public static class LocationFileSizeExtensions
    {
        /// <summary>As below with the file path's own refresh policy (the media sources' libraries, Torrora.Media.Source).</summary>
        public static bool TryGetFileSizeInBytes(this ILocation location, out long size)
        {
            var filePath = location.FullPath as IFilePath;
            size = 0;
            return filePath != null && filePath.TryGetFileSizeInBytes(out size);
        }

        /// <summary>The size of the file behind the location; false (size 0) for a folder or an unreadable file.</summary>
        public static bool TryGetFileSizeInBytes(this ILocation location, FileInfoRefreshPolicy refreshPolicy, out long size)
        {
            var filePath = location.FullPath as IFilePath;
            if (filePath == null)
            {
                size = 0;
                return false;
            }
            return filePath.TryGetFileSizeInBytes(refreshPolicy, out size);
        }
    }
}
