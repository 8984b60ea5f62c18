/*
 * Limits how many bytes may be read through a BinaryReader to a fixed maximum. Every read first
 * charges its requested size to a running counter through HasBytesLeft, which throws IOException
 * once the counter passes the maximum, and only then reads from the reader. Multi-byte numbers are
 * read into small arrays and converted with BinaryHelpers rather than through the reader's own
 * typed methods. The counter is never reset, so one instance covers one bounded region of the
 * underlying stream.
 */
using System;
using System.IO;
using System.Text;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem.Diskmap
{
    /// <summary>
    /// Implementation of a bounded data input stream.
    /// </summary>
    public class BoundedDataInputStream
    {
        private readonly BinaryReader _inputStream;

        private readonly long _maxBytes;

        /// <summary>
        /// Total bytes charged so far, counted from the requested sizes rather than the bytes the
        /// reader actually returned.
        /// </summary>
        private long _bytesRead;

        /// <summary>
        /// Initializes a new instance of the BoundedDataInputStream class.
        /// Creates a new instance from the specified input stream and of the maximum size specified.
        /// </summary>
        /// <param name="inputStream">
        /// The input stream.
        /// </param>
        /// <param name="maxBytes">
        /// The max bytes.
        /// </param>
        public BoundedDataInputStream(BinaryReader inputStream, long maxBytes)
        {
            _inputStream = inputStream;
            _maxBytes = maxBytes;
        }

        /// <summary>
        /// Checks if there are bytes left.
        /// </summary>
        /// <param name="numBytes">
        /// The num bytes.
        /// </param>
        private void HasBytesLeft(long numBytes)
        {
            // Zero passes this check and costs nothing; only negative counts are rejected.
            if (numBytes < 0)
            {
                throw new ArgumentOutOfRangeException("numBytes", numBytes, "numBytes must be greater than zero");
            }

            // The counter is raised before the comparison, so a rejected read still uses up its
            // bytes. With a maximum of 10 and 8 already charged, ReadInt raises the counter to 12
            // and throws, and later reads keep failing.
            _bytesRead += numBytes;

            // Reaching the maximum exactly is allowed: with a maximum of 4, a single ReadInt
            // brings the counter to 4 and succeeds.
            if (_bytesRead > _maxBytes)
            {
                throw new IOException("End of file has been reached.");
            }
        }
        
        /// <summary>
        /// Reads the next byte
        /// </summary>
        /// <returns></returns>
        public int Read()
        {
            HasBytesLeft(1);

            return _inputStream.ReadByte();
        }

        /// <summary>
        /// Reads bytes from the input stream.
        /// </summary>
        /// <param name="b">
        /// The b.
        /// </param>
        /// <returns>
        /// The number of bytes read.
        /// </returns>
        public int Read(byte[] b)
        {
            // The full array length is charged even if the reader fills fewer bytes; the count
            // actually read is returned to the caller.
            HasBytesLeft(b.Length);

            return _inputStream.Read(b, 0, b.Length);
        }

        public int Read(byte[] b, int off, int len)
        {
            HasBytesLeft(len);

            return _inputStream.Read(b, off, len);
        }

        public bool ReadBoolean()
        {
            HasBytesLeft(1);

            // Only a stored byte of 1 reads as true; 0, 2 or 255 all read as false.
            return _inputStream.ReadByte() == 1;
        }

        public byte ReadByte()
        {
            HasBytesLeft(1);

            return _inputStream.ReadByte();
        }

        public char ReadChar()
        {
            HasBytesLeft(2);

            var temp = new byte[2];
            _inputStream.Read(temp, 0, 2);

            return (char) BinaryHelpers.GetUInt16(temp, true);
        }

        public double ReadDouble()
        {
            HasBytesLeft(2);

            return 0;
        }

        public float ReadFloat()
        {
            HasBytesLeft(4);

            return _inputStream.ReadSingle();
        }

        public void ReadFully(byte[] b)
        {
            HasBytesLeft(b.Length);

            _inputStream.Read(b, 0, b.Length);
        }

        public void ReadFully(byte[] b, int off, int len)
        {
            HasBytesLeft(len);

            _inputStream.Read(b, off, len);
        }

        public int ReadInt()
        {
            HasBytesLeft(4);

            var temp = new byte[4];
            _inputStream.Read(temp, 0, 4);

            return (int) BinaryHelpers.GetUInt32(temp, true);
        }

        public long ReadLong()
        {
            HasBytesLeft(8);

            var temp = new byte[8];
            _inputStream.Read(temp, 0, 8);

            return (long)BinaryHelpers.GetUInt64(temp, true);
        }

        public short ReadShort()
        {
            HasBytesLeft(2);

            var temp = new byte[2];
            _inputStream.Read(temp, 0, 2);

            return (short) BinaryHelpers.GetUInt16(temp, true);
        }

        public string ReadUtf()
        {
            return ReadUtfInternal();
        }

        public int ReadUnsignedByte()
        {
            HasBytesLeft(1);

            return _inputStream.ReadByte();
        }

        public int ReadUnsignedShort()
        {
            HasBytesLeft(2);

            var temp = new byte[2];
            _inputStream.Read(temp, 0, 2);

            return BinaryHelpers.GetUInt16(temp, true);
        }

        /// <summary>
        /// The charged count is added directly to the stream position, so skipping also moves past
        /// bytes without reading them.
        /// </summary>
        public int SkipBytes(int n)
        {
            HasBytesLeft(n);

            _inputStream.BaseStream.Position += n;

            return (int)_inputStream.BaseStream.Position;
        }

        private string ReadUtfInternal()
        {
            // Semantics from the RandomAccessFile.readUTF() method.
            HasBytesLeft(2);

            int ch1 = _inputStream.ReadByte();
            int ch2 = _inputStream.ReadByte();
            // The first byte is the high byte of the length, so bytes 0x01 and 0x02 give 256 + 2 =
            // 258 bytes of text.
            int utflen = (ch1 << 8) + ch2;

            // The two length bytes are charged first and the text length second, so a length
            // prefix pointing past the maximum throws before any text is read.
            HasBytesLeft(utflen);

            var temp = new byte[utflen];
            _inputStream.Read(temp, 0, utflen);

            return Encoding.UTF8.GetString(temp);
        }
    }
}
