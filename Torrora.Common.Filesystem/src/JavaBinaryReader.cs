using System;
using System.IO;
using System.Text;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Reads what JavaBinaryWriter writes: Java DataInput order, i.e. big-endian numbers and strings with a
    /// 2-byte length prefix followed by their UTF-8 bytes.
    /// </summary>
    public class JavaBinaryReader : BinaryReader
    {
        public JavaBinaryReader(Stream readerStream) : base(readerStream)
        {
        }

        public override short ReadInt16()
        {
            return (short)ReadUInt16();
        }

        public override ushort ReadUInt16()
        {
            return BinaryHelpers.GetUInt16(ReadExactly(2), true);
        }

        public override int ReadInt32()
        {
            return (int)ReadUInt32();
        }

        public override uint ReadUInt32()
        {
            return BinaryHelpers.GetUInt32(ReadExactly(4), true);
        }

        public override long ReadInt64()
        {
            return (long)ReadUInt64();
        }

        public override ulong ReadUInt64()
        {
            return BinaryHelpers.GetUInt64(ReadExactly(8), true);
        }

        public override float ReadSingle()
        {
            return BitConverter.ToSingle(ConvertGeneric<byte>.ReverseArray(ReadExactly(4)), 0);
        }

        public override double ReadDouble()
        {
            return BitConverter.ToDouble(ConvertGeneric<byte>.ReverseArray(ReadExactly(8)), 0);
        }

        /// <summary>A string written with Write2ByteStringLength and WriteString.</summary>
        public override string ReadString()
        {
            int length = ReadUInt16();
            return Encoding.UTF8.GetString(ReadExactly(length));
        }

        /// <summary>A string of the given number of UTF-8 bytes, with no length prefix.</summary>
        public string ReadString(int byteCount)
        {
            return Encoding.UTF8.GetString(ReadExactly(byteCount));
        }

        // Names the media sync engine (Torrora.Media.Sync) uses reading the device's change file.
        public string ReadUtf8StringFromBytes(int byteCount)
        {
            return ReadString(byteCount);
        }

        /// <summary>A big-endian varint in 7-bit groups (the device files' compressed int); a clear high bit ends it.</summary>
        public int ReadCompressedInt()
        {
            int value = 0;
            for (int count = 0; count < 5; count++)
            {
                byte current = ReadByte();
                value = (value << 7) | (current & 0x7f);
                if ((current & 0x80) == 0)
                {
                    return value;
                }
            }
            throw new FormatException();
        }

        /// <summary>
        /// Skips null bytes up to the last one before a non-null byte, so a two-byte length prefix that
        /// was padded with more null bytes reads as one (the BbThumbs geotag field).
        /// </summary>
        public void SkipNullBytes()
        {
            while (true)
            {
                int first = BaseStream.ReadByte();
                int second = BaseStream.ReadByte();
                if (second == -1)
                {
                    throw new ArgumentException("Nothing but null bytes up to the end of the stream.");
                }
                if (first != 0 || second != 0)
                {
                    BaseStream.Seek(-2, SeekOrigin.Current);
                    return;
                }
                BaseStream.Seek(-1, SeekOrigin.Current);
            }
        }

        private byte[] ReadExactly(int count)
        {
            var bytes = ReadBytes(count);
            if (bytes.Length < count)
            {
                throw new EndOfStreamException();
            }
            return bytes;
        }
    }
}
