using Torrora.Common.Filesystem;

namespace Torrora.Media.Format
{
    /// <summary>
    /// Interface for comparing media formats.
    /// </summary>
    public interface IMediaItemComparer
    {
        /// <summary>
        /// Determines if two media files have identical content.
        /// </summary>
        bool MediaItemsAreIdentical(Torrora.Common.Filesystem.StreamBuilders.ILocation path1, Torrora.Common.Filesystem.StreamBuilders.ILocation path2, string fileExtension);
    }
}
