/*
 * Checks StreamBuilder, which joins segments from buffers and streams into one output, together
 * with StreamCopier, which copies it through a caller-given buffer. The tests cover segment bounds
 * and order, progress events per segment and for the whole file, splitting a segment when part of
 * it is replaced, copying into a deflate stream, and a cancel issued before copying.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Torrora.Common.Filesystem.StreamBuilders;
using Xunit;

namespace CalneVio.Tests.Filesystem
{
    public class StreamBuilderTests
    {
        [Fact]
        public void CopierWritesSegmentsInOrderAndReportsProgress()
        {
            var head = Encoding.ASCII.GetBytes("0123456789");
            var tail = new MemoryStream(Encoding.ASCII.GetBytes("abcdefghij"));
            var builder = new StreamBuilder { FriendlyName = "song.mp3" };
            // Offset 2 and length 5 of "0123456789" give "23456"; the stream segment that follows
            // takes 3 bytes from offset 4 of "abcdefghij", giving "efg".
            builder.AddSegment(new BufferSegment(head, 2, 5));
            builder.AddSegment(new StreamSegment(tail, 4, 3, false));
            var progress = new List<CopyEventArgs>();
            builder.StreamBuilderCopyProgress += (s, e) => progress.Add(e);

            var output = new MemoryStream();
            // The two-byte buffer takes several reads per segment. Progress is still expected as
            // one SegmentWrite per segment carrying its full length, 5 then 3, and a final
            // FileWrite of 8.
            using (var copier = new StreamCopier(new byte[2]))
            {
                copier.Copy(builder, output);
            }

            Assert.Equal("23456efg", Encoding.ASCII.GetString(output.ToArray()));
            Assert.Equal(new[] { 5L, 3L }, progress.Where(e => e.CopyState == CopyEventArgs.CopyType.SegmentWrite).Select(e => e.TotalLength));
            Assert.Equal(8, progress.Last().TotalLength);
            Assert.Equal(CopyEventArgs.CopyType.FileWrite, progress.Last().CopyState);
            Assert.All(progress, e => Assert.Equal("song.mp3", e.FilePath));
        }

        [Fact]
        public void ReplacingPartOfASegmentSplitsIt()
        {
            var data = Encoding.ASCII.GetBytes("abcdefgh");
            var builder = new StreamBuilder();
            var segment = new BufferSegment(data);
            builder.AddSegment(segment);

            // Replacing 3 bytes from offset 2 ("cde") with "XY" leaves three segments, "ab", "XY"
            // and "fgh", of lengths 2, 2 and 3.
            builder.ReplaceSegment(segment, 2, 3, new BufferSegment(Encoding.ASCII.GetBytes("XY")));

            var output = new MemoryStream();
            builder.CopyTo(output);
            Assert.Equal("abXYfgh", Encoding.ASCII.GetString(output.ToArray()));
            Assert.Equal(new[] { 2, 2, 3 }, builder.Segments.Select(s => s.Length));

            // An output without a length, as a pipe or network stream, takes the same copy.
            builder.CopyTo(new DeflateStream(new MemoryStream(), CompressionMode.Compress));
        }

        [Fact]
        public void CancelledCopierStopsCopying()
        {
            var copier = new StreamCopier(new byte[4]);
            // Calling Cancel before CopyStream is enough to make the copy throw
            // ThreadCancelledException.
            copier.Cancel();
            Assert.Throws<Torrora.Common.Utilities.ThreadCancelledException>(
                () => copier.CopyStream(new MemoryStream(new byte[16]), new MemoryStream()));
        }
    }
}
