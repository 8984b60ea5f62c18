/*
 * Reads fixed-width binary values from a caller-supplied stream, each call consuming bytes from
 * the stream's current position. Integers are read most significant byte first: ReadInt and
 * ReadUInt take four bytes from ReadBytes and parse them as a hex string, ReadLong joins two
 * ReadInt results, and ReadShort builds a value from two single bytes. Strings and GUIDs also come
 * from ReadBytes, which zero-fills whatever a short stream cannot supply. The reader holds no
 * state, so one instance can serve any number of streams.
 */
using System;
using System.Text;
using System.IO;
using Torrora.Common.Utilities;

namespace Torrora.Application.Utilities
{
    public class BigEndianStreamReader
    {
        /// <summary>
        /// Turns each byte into two uppercase hex digits in order, so {0x0A, 0xFF} gives "0AFF";
        /// parsing that text in base 16 yields the big-endian value.
        /// </summary>
        private string BytesToHexString(byte[] bytes)
        {
            var sb = new StringBuilder();

            for (int i = 0; i < bytes.Length; i++)
            {
                sb.Append(bytes[i].ToString("X2"));
            }

            return sb.ToString();
        }

        public int ReadInt(Stream inputStream)
        {
            byte[] bytes = ReadBytes(inputStream, 4);
            // Base-16 parsing treats eight hex digits as a two's-complement value, so FF FF FF FF
            // gives -1 and 00 00 01 00 gives 256.
            return Convert.ToInt32(BytesToHexString(bytes), 16);
        }

        public long ReadLong(Stream inputStream)
        {
            long firstBits = this.ReadInt(inputStream);
            // The mask drops the sign extension of the low half; without it, a low word of FF FF
            // FF FF would subtract 1 instead of adding 4294967295. For example, 00 00 00 01 00 00
            // 00 02 gives (1 << 32) + 2 = 4294967298.
            long second4Bytes = this.ReadInt(inputStream) & 0xFFFFFFFFL;
            return (firstBits << 32) + second4Bytes;
        }

        public byte[] ReadBytes(Stream inputStream, int numberOfBytes)
        {
            // A count of zero returns an empty array without reading, and a negative count makes
            // the allocation throw.
            var bytes = new byte[numberOfBytes];
           // Read is repeated until the array is full; only at end of stream does the tail of
           // the array stay zero.
           int offset = 0;
           while (offset < numberOfBytes)
           {
               int read = inputStream.Read(bytes, offset, numberOfBytes - offset);
               if (read <= 0)
               {
                   break;
               }
               offset += read;
           }
            return bytes;
        }

        public string ReadString(Stream inputStream, int numberOfBytes)
        {
            byte[] bytes = this.ReadBytes(inputStream, numberOfBytes);
            // Whitespace is trimmed first and NUL padding second; NUL is not whitespace, so spaces
            // that sit before the padding survive.
            return System.Text.Encoding.UTF8.GetString(bytes).Trim().TrimEnd(new char[] { '\0' });
        }

        public string ReadNullTerminatedUnicodeString(Stream inputStream)
        {
            var stringBuilder = new StringBuilder();
            // The loop also ends at end of stream, because ReadBytes then returns zero bytes,
            // which decode to '\0'.
            while (true)
            {
                char currentCharacter = this.ReadUnicodeChar(inputStream);
                if (currentCharacter == '\0')
                {
                    break;
                }
                stringBuilder.Append(currentCharacter);
            }

            return stringBuilder.ToString();
        }

        public char ReadUnicodeChar(Stream inputStream)
        {
            byte[] bytes = this.ReadBytes(inputStream, 2);
            // Encoding.Unicode is UTF-16 little-endian, so the bytes 41 00 decode to 'A'.
            char[] characters = Encoding.Unicode.GetChars(bytes);
            return characters[0];
        }

        public string ReadUnicodeString(Stream inputStream, int numberOfCharacters)
        {
            // Each character takes two little-endian bytes, and trailing NULs are removed from the
            // decoded text.
            byte[] bytes = this.ReadBytes(inputStream, numberOfCharacters*2);
            return System.Text.Encoding.Unicode.GetString(bytes).TrimEnd(new char[] { '\0' });
        }

        public Guid PeekAtGuid(Stream inputStream)
        {
            long startPos = inputStream.Position;
            Guid peekedValue = this.ReadGUID(inputStream);
            // Restoring the start position requires a seekable stream.
            inputStream.Seek(startPos, SeekOrigin.Begin);
            return peekedValue;
        }

        public Guid ReadGUID(Stream inputStream)
        {
            byte[] bytes = this.ReadBytes(inputStream, 16);
            // The Guid(byte[]) constructor reads its first three fields little-endian, so these
            // bytes are not taken in the big-endian order used by the integer reads.
            return new Guid(bytes);
        }

        public short ReadShort(Stream inputStream)
        {
            // Note: This is a big endian short
            int byte1 = BinaryHelpers.ReadByteNoEof(inputStream);
            int byte2 = BinaryHelpers.ReadByteNoEof(inputStream);
            // The bytes 0x12 0x34 give 0x1234, and 0xFF 0xFF give -1 after the cast.
            return (short)((byte1 << 8) | byte2);
        }

        /// <summary>
        /// Skips a specified number of bytes in the stream. Sets the streams
        /// position appropriately.
        /// </summary>
        /// <param name="bytesToSkip">Current position will be appropriately set 
        /// relative to SeekOrigin.Current</param>
        public void SkipBytes(Stream inputStream, int bytesToSkip)
        {
            inputStream.Seek(bytesToSkip, SeekOrigin.Current);
        }

        public uint ReadUInt(Stream inputStream)
        {
            byte[] bytes = this.ReadBytes(inputStream, 4);
            // Unlike ReadInt, all 32 bits stay positive here, so FF FF FF FF gives 4294967295.
            return Convert.ToUInt32(BytesToHexString(bytes), 16);
        }
    }
}
