using System;
using System.IO;
using System.Text;

using Torrora.Common.Utilities;



namespace Torrora.Media.Format.BBThumbsMetadata
{
    public class BbThumbsBinaryReader : JavaBinaryReader
    {
        public BbThumbsBinaryReader(Stream metaDataStream)
            : base(metaDataStream)
        {
        }

        /// <summary>
        /// Strings are capped at MaxStringLength bytes and decoded as UTF-8.
        /// </summary>
        internal string Read4ByteString()
        {
            byte[] stringBytes = Read4ByteValue(MetaDataConstants.MaxStringLength);
            return Encoding.UTF8.GetString(stringBytes);
        }

        /// <summary>
        /// Reads a <code>uint</code> to determine the length of
        /// the incoming value, then reads <code>length</code>
        /// bytes.  The value is returned.
        /// </summary>
        /// <returns>a new byte array containing the bytes read</returns>
        internal byte[] Read4ByteValue(uint maxLength)
        {
            // The 4 length bytes are converted by BinaryHelpers.BytesToInt. A negative result
            // passes the max check only if it is not larger once compared as uint, and the
            // comparison is done in long.
            int valueLength = BinaryHelpers.BytesToInt(new[] { ReadByte(), ReadByte(), ReadByte(), ReadByte() });

            if (valueLength > maxLength)
            {
                throw new ArgumentException("Request to read an entry with length greater than the maximum (" + maxLength + "): " + valueLength);
            }

            return ReadBytes(valueLength);
        }

        /// <summary>
        /// Intended to read a variable length unsigned integer.
        /// 
        /// Read 4 bytes. If the 4th byte is 8, reads an 8 byte long
        /// and returns it; if it is 4, reads a 4 byte int and returns it,
        /// otherwise the value of the given length is skipped.
        /// </summary>
        /// <returns>the value read, or 0 if it was skipped</returns>
        internal ulong ReadULongParameter()
        {
            const ulong value = 0;
            var valueLengthBytes = ReadBytes(4);
            // Only the last length byte is checked. A length of exactly 8 or 4 is read as a value,
            // and any other length is skipped.
            if (valueLengthBytes[3] == 8)
            {
                return ReadUInt64();
            }

            if (valueLengthBytes[3] == 4)
            {
                return ReadUInt32();
            }

            var readAheadLength = BitConverter.ToUInt32(ConvertGeneric<byte>.ReverseArray(valueLengthBytes), 0);
            // A length larger than the whole stream is cut back to the bytes remaining. A length
            // that is smaller than the stream but past the current end is left unchanged.
            if (readAheadLength > BaseStream.Length)
            {
                readAheadLength = (uint)(BaseStream.Length - BaseStream.Position);
            }

            // The skipped bytes still count as consumed, and the method returns 0, so a real zero
            // value and a skipped field look the same.
            ReadBytes((int)readAheadLength);

            return value;
        }

        /// <summary>
        /// Either read 4 bytes returning the result or read a variable length unsigned integer and skip it.
        /// 
        /// Read 4 bytes. If the 4th byte is 4, reads a 4 byte int and returns it, otherwise
        /// the value of the given length is skipped.
        /// </summary>
        /// <returns>the value read, or 0 if it was skipped</returns>
        internal uint ReadUIntParameter()
        {
            const uint value = 0;
            var lengthBytes = ReadBytes(4);
            if (lengthBytes[3] == 4)
            {
                return ReadUInt32();
            }

            // The length bytes are reversed before BitConverter reads them, so they are taken as
            // big-endian on a little-endian machine.
            var readAheadLength = BitConverter.ToUInt32(ConvertGeneric<byte>.ReverseArray(lengthBytes), 0);
            if (readAheadLength > BaseStream.Length)
            {
                readAheadLength = (uint)(BaseStream.Length - BaseStream.Position);
            }

            // Skip past the read length uint
            ReadBytes((int)readAheadLength);

            return value;
        }
    }
}
