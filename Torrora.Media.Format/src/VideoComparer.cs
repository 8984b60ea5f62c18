/*
 * Treats two media items as identical when the streams built from their locations report the same
 * length; if reading the second stream's length throws IOException, it becomes -1 and the items
 * compare unequal. Each location's StreamBuilder must be a StreamBuilder instance for the casts.
 */
using System.IO;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.Format.VideoRetrieval;

namespace Torrora.Media.Format
{
    public class VideoComparer : IMediaItemComparer
    {
        public bool MediaItemsAreIdentical(ILocation path1, ILocation path2, string fileExtension)
        {
            using (var s1 = new StreamWrapper((StreamBuilder)path1.StreamBuilder))
            using (var s2 = new StreamWrapper((StreamBuilder)path2.StreamBuilder))
            {
                long length2;
                try
                {
                    length2 = s2.Length;
                }
                catch (IOException)
                {
                    length2 = -1;
                }

                if (s1.Length != length2)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
