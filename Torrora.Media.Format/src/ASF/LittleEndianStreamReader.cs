/*
 * Reads little-endian integers, GUIDs and strings from a stream one byte at a time through
 * BinaryHelpers.ReadByteNoEof. Byte counts are checked for sign before a buffer is allocated, and
 * on seekable streams also against the remaining length. Strings come as UTF-8 or UTF-16 with
 * trailing NULs trimmed, or as NUL-terminated UTF-16. PeekAtGuid needs a seekable stream.
 */
using System;
using System.Text;
using System.IO;
using Torrora.Common.Utilities;

namespace Torrora.Media.Format.ASF
{
    public class LittleEndianStreamReader
    {

        #region public methods
        public int ReadInt(Stream inputStream)
        {
            int byte1 = BinaryHelpers.ReadByteNoEof(inputStream);
            int byte2 = BinaryHelpers.ReadByteNoEof(inputStream);
            int byte3 = BinaryHelpers.ReadByteNoEof(inputStream);
            int byte4 = BinaryHelpers.ReadByteNoEof(inputStream);

            // The first byte is least significant: bytes 01 02 03 04 give 0x04030201. A last byte
            // of 0x80 or more yields a negative int.
            return byte4 << 24
                | byte3 << 16
                | byte2 << 8
                | byte1;
        }

        public long ReadLong(Stream inputStream)
        {
            // The low half is masked to unsigned so a negative int does not sign-extend into the
            // high half. A low half of 0xFFFFFFFF and a high half of 0 give 4294967295, not -1.
            long value1 = ReadInt(inputStream) & 0xFFFFFFFFL;
            long value2 = ReadInt(inputStream);

            return (value2 << 32) + value1;
        }

        public byte[] ReadBytes(Stream inputStream, int numberOfBytes)
        {
            if (numberOfBytes < 0)
            {
                throw new InvalidDataException("A negative byte count was read from the stream.");
            }
            // Checked before allocating, so a corrupt length such as two billion fails at once
            // instead of allocating a huge buffer. Non-seekable streams skip this check.
            if (inputStream.CanSeek && numberOfBytes > inputStream.Length - inputStream.Position)
            {
                throw new EndOfStreamException("The byte count read from the stream exceeds the remaining stream length.");
            }

            byte[] buffer = new byte[numberOfBytes];


            for (int i = 0; i < numberOfBytes; ++i)
            {
                byte nextByte = BinaryHelpers.ReadByteNoEof(inputStream);
                buffer[i] = nextByte;
            }
            return buffer;
        }

        public string ReadString(Stream inputStream, int numberOfBytes)
        {
            byte[] bytes = ReadBytes(inputStream, numberOfBytes);
            string result = Encoding.UTF8.GetString(bytes);
            return result.TrimEnd(new char[] { '\0' });
        }

        public string ReadUnicodeString(Stream inputStream, int numberOfCharacters)
        {
            // The character count is doubled into bytes, so a negative count reaches ReadBytes as
            // negative and throws.
            byte[] bytes = ReadBytes(inputStream, numberOfCharacters * 2);
            string result = Encoding.Unicode.GetString(bytes);
            return result.TrimEnd(new char[] { '\0' });
        }

        public string ReadNullTerminatedUnicodeString(Stream inputStream)
        {
            StringBuilder builder = new StringBuilder();
            while (true)
            {
                char c = ReadUnicodeChar(inputStream);
                // Stops at the first NUL, which is consumed but not returned. On a seekable stream
                // with no NUL before the end, ReadBytes throws EndOfStreamException.
                if (c == '\0')
                {
                    break;
                }
                builder.Append(c);
            }

            return builder.ToString();
        }

        public char ReadUnicodeChar(Stream inputStream)
        {
            byte[] bytes = ReadBytes(inputStream, 2);
            char[] result = Encoding.Unicode.GetChars(bytes);
            return result[0];
        }

        public Guid PeekAtGuid(Stream inputStream)
        {

            var curPosition = inputStream.Position;
            var guid = ReadGUID(inputStream);
            // Restores the saved position, so the next read starts at the same GUID.
            inputStream.Seek(curPosition, SeekOrigin.Begin);
            return guid;
        }
        public Guid ReadGUID(Stream inputStream)
        {
            var guid = new byte[16];

            for (int i = 0; i < 4; ++i)
            {
                // Four 4-byte groups produce the same 16 bytes as one read. Guid(byte[]) treats
                // the first three fields as little-endian, which matches how the GUID constants
                // are written.
                byte[] nextBytes = ReadBytes(inputStream, 4);
                nextBytes.CopyTo(guid, i * 4);
            }

            return new Guid(guid);
        }

        public short ReadShort(Stream inputStream)
        {
            int byte1 = BinaryHelpers.ReadByteNoEof(inputStream);
            int byte2 = BinaryHelpers.ReadByteNoEof(inputStream);

            // The result is signed: bytes FF 7F give 32767 and bytes 00 80 give -32768.
            return (short)(byte2 << 8
                | byte1);
        }

        #endregion public methods
    }
}
