using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Media.Format.MP3;

namespace Torrora.Media.Format
{
    /// <summary>
    /// Implements <see cref="IMediaItemComparer"/> to compare a track file to a track file.
    /// </summary>
    public partial class TrackComparer : IMediaItemComparer
    {
        /// <summary>
        /// Indicates whether two tracks on the filesystem are the same.
        /// </summary>
        /// <param name="sourcePath">The location of the first track file.</param>
        /// <param name="destinationPath">The location of the second track file.</param>
        /// <param name="fileExtension">The extension for the both locations.</param>
        /// <returns>true if track files are the same; otherwise, false.</returns>
        public bool MediaItemsAreIdentical(ILocation sourcePath, ILocation destinationPath, string fileExtension)
        {
            // Both locations must have a StreamBuilder of type StreamBuilder, or the cast throws.
            using (StreamWrapper sourceStream = new StreamWrapper((StreamBuilder)sourcePath.StreamBuilder))
            using (StreamWrapper destinationStream = new StreamWrapper((StreamBuilder)destinationPath.StreamBuilder)) {
                long destinationStreamLength;
                try {
                    // A destination that is not there yet gets length -1, which never equals a
                    // real source length, so it counts as different.
                    destinationStreamLength = destinationStream.Length;
                }
                catch (System.IO.IOException)
                {
                    // Handle case when cannot get length since File isn't yet there
                    destinationStreamLength = -1;
                }

                // first compare length
                if (sourceStream.Length != destinationStreamLength)
                {
                    return false;
                }
                
                long sourceRangeStart = 0;
                long sourceRangeEnd;
                
                // special handling of MP3-files where we compare from end of tags
                if (sourceStream.Length < FILE_LENGTH_THRESHOLD)
                {
                    // compare entire file
                    sourceRangeEnd = sourceStream.Length - 1;
                }
                else
                {
                    string extension = FilePathExtensions.NormalizeExtension(fileExtension);
                    if (extension.Equals("mp3"))
                    {
                        // For MP3 and MP4/M4A only the range found in the source is compared, and
                        // the destination is read over the same offsets; the equal lengths checked
                        // above make this line up.
                        MP3Comparer.FindID3Tags(sourceStream, out sourceRangeStart, out sourceRangeEnd);
                    } 
                    else if (extension.Equals("mp4") || extension.Equals("m4a"))
                    {
                        M4A.MP4Comparer.FindTags(sourceStream, out sourceRangeStart, out sourceRangeEnd);
                    } 
                    else
                    {
                        // compare first and last 10 KB to be fairly certain about the content.
                        return 
                            // Start: always compare first 10 kb
                            AreIdentical(sourceStream, destinationStream, 0, FILE_LENGTH_THRESHOLD) 
                            // End: always compare last 10 kb
                            && AreIdentical(sourceStream, destinationStream, sourceStream.Length - FILE_LENGTH_THRESHOLD, sourceStream.Length - 1);
                    }
                }
                
                return AreIdentical(sourceStream, destinationStream, sourceRangeStart, sourceRangeEnd);
            }
        }
        
        /// <summary>
        /// Checks the streams for identical bits.
        /// </summary>
        private static bool AreIdentical(System.IO.Stream stream1, System.IO.Stream stream2, long start, long end)
        {
            // The end is inclusive, so the buffer length is end - start + 1. One Read call is
            // assumed to fill the buffer; the ranges must fit in an int.
            byte[] buffer1 = new byte[end - start + 1];
            stream1.Seek(start, System.IO.SeekOrigin.Begin);
            stream1.Read(buffer1, 0, (int) (end - start + 1));

            byte[] buffer2 = new byte[end -start + 1];
            stream2.Seek(start, System.IO.SeekOrigin.Begin);
            stream2.Read(buffer2, 0, (int) (end - start + 1 ));

            return ArraysAreIdentical(buffer1, buffer2);
        }
        
        private const long FILE_LENGTH_THRESHOLD = 10 * 1024; // 10 KB
    }
}
