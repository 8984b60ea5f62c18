using System.Collections.Generic;
using Torrora.Media.Common;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Helper class to compare type <see cref="IMediaItem"/>.
    /// This is intended to be used by <see cref="IEnumerable{T}.Distinct"/>.
    /// </summary>
    public class MediaItemEqualityComparer : IEqualityComparer<IMediaItem>
    {
        /// <summary>
        /// Determines whether the specified <see cref="IMediaItem"/> are equal.
        /// </summary>
        public bool Equals(IMediaItem x, IMediaItem y)
        {
            // Covers the same reference and two nulls.
            if (x == y)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // Items with a path compare by path; only items without one fall back to Id.
            var xFile = x.FullPathOrNull();
            var yFile = y.FullPathOrNull();
            if (xFile != null || yFile != null)
            {
                return object.Equals(xFile, yFile);
            }
            return object.Equals(x.Id, y.Id);
        }

        /// <summary>
        /// Returns a hash code for specified <see cref="IMediaItem"/>.
        /// </summary>
        public int GetHashCode(IMediaItem obj)
        {
            // Null hashes to 0, the same value any other item whose path or Id hashes to 0 would
            // get.
            if (obj == null)
            {
                return 0;
            }

            // Items with a path compare by path; only items without one fall back to Id.
            var file = obj.FullPathOrNull();
            if (file != null)
            {
                return file.GetHashCode();
            }
            return obj.Id.GetHashCode(); // use Id hash for other types.
        }
    }
}
