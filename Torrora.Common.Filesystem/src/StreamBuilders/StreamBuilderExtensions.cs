/*
 * Helpers that cut a file or stream into consecutive fixed-size segments and append them to a
 * StreamBuilder. AddSegmentsToStreamBuilder computes offsets and sizes and hands each pair to a
 * delegate, which creates a FileSegment or StreamSegment. When a file's size cannot be read,
 * nothing is added and HasSizeError is set instead.
 */
using System;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem.StreamBuilders
{
    public static class StreamBuilderExtensions
    {
        public delegate void AddSegmentDelegate(long offset, int size);

        public static void AppendFile(this StreamBuilder streamBuilder, IFilePath filePath, int segmentSize)
        {
            long length;
            // The size is reloaded rather than cached, so segments match the file as it is now.
            if (filePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.ReloadAlways, out length))
            {
                AddSegmentDelegate addSegment = (offset, size) =>
                {
                    streamBuilder.AddSegment(new FileSegment(filePath, offset, size));
                };
                AddSegmentsToStreamBuilder(addSegment, length, segmentSize);
            }
            else
            {
                streamBuilder.HasSizeError = true;
            }
        }

        public static void AddTempFileForDeleteOnDispose(this StreamBuilder streamBuilder, IFilePath temporaryFilePath, int segmentSize)
        {
            long length;
            // The path is registered for deletion only after its size was read and its segments
            // added.
            if (temporaryFilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.ReloadAlways, out length))
            {
                AddSegmentDelegate addSegment = (offset, size) =>
                {
                    streamBuilder.AddSegment(new FileSegment(temporaryFilePath, offset, size));
                };
                AddSegmentsToStreamBuilder(addSegment, length, segmentSize);
                streamBuilder.AddTemporaryFilePath(temporaryFilePath);
            }
            else
            {
                streamBuilder.HasSizeError = true;
            }
        }

        public static void AppendStream(this StreamBuilder streamBuilder, IFilePath sourceFilePath, System.IO.Stream stream, int segmentSize)
        {
            AddSegmentDelegate addSegment = (offset, size) =>
            {
                streamBuilder.AddSegment(new StreamSegment(stream, offset, size, true));
            };
            // Uses stream.Length up front, so the stream must report a length when this is called.
            AddSegmentsToStreamBuilder(addSegment, stream.Length, segmentSize);
        }

        public static void AddSegmentsToStreamBuilder(AddSegmentDelegate addSegmentDelegate, long totalBytes, int segmentSize)
        {
            // Example: totalBytes 2500, segmentSize 1000 gives 3 segments at offsets 0, 1000 and
            // 2000, sizes 1000, 1000 and 500; totalBytes 2000 gives 2 full segments, and 0 bytes
            // adds none.
            var segmentCount = (int)Math.Ceiling((double) totalBytes/(double) segmentSize);
            var lastSegmentSize = (int) (totalBytes%segmentSize);
            for (long i = 0; i < segmentCount; i++)
            {
                long offset = i*segmentSize;
                int size = segmentSize;
                // A remainder of zero means the last segment is full-sized, so only a nonzero
                // remainder shortens it.
                if (i == segmentCount - 1 && lastSegmentSize != 0)
                {
                    size = lastSegmentSize;
                }
                addSegmentDelegate(offset, size);
            }
        }
    }
}
