/*
 * Writes a string array and a long with JavaBinaryWriter, checks the leading bytes, then reads
 * both back through JavaBinaryReader. Each read is wrapped in a BoundedDataInputStream of exactly
 * the record's size. A last read with a bound too short for the array must throw IOException.
 */
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Diskmap;
using Torrora.Common.Filesystem.Diskmap.Helpers;
using Xunit;

namespace CalneVio.Tests.Filesystem
{
    /// <summary>
    /// The records DiskMap stores go through the Java-order writer and are read back by the bounded reader.
    /// </summary>
    public class DiskMapRecordTests
    {
        [Fact]
        public void RecordsWrittenInJavaOrderAreReadBackWithinTheirBounds()
        {
            var stream = new MemoryStream();
            var writer = new JavaBinaryWriter(stream);
            new SerializableStringArray(new[] { "Älbum", "" }).serialize(writer);
            new SerializableLong(0x0102030405060708L).serialize(writer);
            writer.Flush();
            var bytes = stream.ToArray();
            // The first four bytes hold the big-endian element count 2. The next two hold the
            // first string's byte length, 6, which is one more than the five characters of
            // "Älbum".
            Assert.Equal(new byte[] { 0, 0, 0, 2, 0, 6 }, new[] { bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5] });

            stream.Position = 0;
            var reader = new JavaBinaryReader(stream);
            var strings = new SerializableStringArray(null);
            // The bound is 14: 4 for the count, 2+6 for "Älbum", and 2 for the empty string's zero
            // length.
            strings.deSerialize(new BoundedDataInputStream(reader, 4 + 2 + 6 + 2));
            Assert.Equal(new SerializableStringArray(new[] { "Älbum", "" }), strings);
            var number = new SerializableLong(0);
            number.deSerialize(new BoundedDataInputStream(reader, 8));
            Assert.Equal(new SerializableLong(0x0102030405060708L), number);

            stream.Position = 0;
            // A 10-byte bound ends inside the first string, which needs bytes up to offset 12, so
            // reading past the bound throws.
            Assert.Throws<IOException>(() => new SerializableStringArray(null).deSerialize(new BoundedDataInputStream(reader, 10)));
        }
    }
}
