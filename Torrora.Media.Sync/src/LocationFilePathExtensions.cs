using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Sync
{
    internal static class LocationFilePathExtensions
    {
        /// <summary>
        /// The file path behind a media item's location (its full path), or null for a location that is no file:
        /// the engine's older classes take a media item's location as the file path it is.
        /// </summary>
        internal static IFilePath AsFilePath(this ILocation location)
        {
            return location == null ? null : location.FullPath as IFilePath;
        }
    }
}
