/*
 * Checks two Torrora.Common.Filesystem helpers against values the tests compute themselves.
 * FileChecksum over a stream built from two buffer segments must match the uppercase hex MD5 of
 * the joined bytes. JavaStringUtilities must hash, lowercase and count bytes the way the second
 * test does by hand.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Xunit;

namespace CalneVio.Tests.Filesystem
{
    public class ChecksumAndJavaStringTests
    {
        [Fact]
        public void ChecksumOfHeaderAndFooterStreamIsTheirMd5()
        {
            // 1024 bytes cycling through 0..255 four times, then 300 bytes of i*7 truncated to a
            // byte, so the two segments differ and their order matters.
            var header = Enumerable.Range(0, 1024).Select(i => (byte)i).ToArray();
            var footer = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
            var builder = new StreamBuilder();
            builder.AddSegment(new BufferSegment(header));
            builder.AddSegment(new BufferSegment(footer));

            string checksum;
            using (var stream = builder.ToStream())
            {
                checksum = new FileChecksum().GetChecksum(stream);
            }

            byte[] expected;
            using (var md5 = MD5.Create())
            {
                expected = md5.ComputeHash(header.Concat(footer).ToArray());
            }
            // X2 gives two uppercase hex digits per byte, so the expected string has 32
            // characters.
            Assert.Equal(string.Concat(expected.Select(b => b.ToString("X2"))), checksum);
        }

        [Fact]
        public void JavaHashCodeIsTheCaseInsensitiveJavaStringHash()
        {
            const string path = "/Music/Ärzte/Song.MP3";
            var lower = path.ToLowerInvariant();
            int expected = 0;
            foreach (var c in lower)
            {
                // The hash is h = 31*h + c over the lowercased text; unchecked lets it wrap on
                // overflow instead of throwing in a checked build.
                expected = unchecked(31 * expected + c);
            }

            Assert.Equal(expected, JavaStringUtilities.GetHashCode(path));
            // This compares against the hash of Substring(7, 5), so in the (path, 7, 12) overload
            // 12 is an end index, not a length.
            Assert.Equal(JavaStringUtilities.GetHashCode(lower.Substring(7, 5)), JavaStringUtilities.GetHashCode(path, 7, 12));
            Assert.Equal(lower, JavaStringUtilities.ToLowerInvariant(path));
            // The expected count is the UTF-8 byte count cast to short.
            Assert.Equal((short)Encoding.UTF8.GetByteCount(path), JavaStringUtilities.GetByteCount(path));
        }
    }
}
