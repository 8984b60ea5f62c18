/*
 * Extends BinaryWriter with writers that emit numbers in big-endian byte order, the order Java's
 * data streams use, instead of the little-endian order of BinaryWriter's Write overloads. Signed
 * integers are split into bytes with shifts and masks, while unsigned and floating-point values
 * reverse BitConverter's bytes. Strings are written as raw UTF-8 with no prefix, so a caller first
 * writes a length with Write2ByteStringLength or Write4ByteStringLength.
 */
using System;
using System.IO;
using System.Text;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
    public class JavaBinaryWriter : BinaryWriter
    {
        public JavaBinaryWriter(Stream writerStream): base(writerStream)
        {

        }

        /// <summary>
        /// One byte: 1 for true, 0 for false.
        /// </summary>
        public void WriteBoolean(bool val)
        {
            if (val)
            {
                Write((byte) 1);
            }
            else
            {
                Write((byte) 0);
            }
        }

        public void WriteInt16(short number)
        {
            var convert = new byte[2];
            convert[0] = (byte)(number >> 8);
            convert[1] = (byte)(number & 0xff);
            Write(convert);
        }

        /// <summary>
        /// Most significant byte first: 0x01020304 is written as 01 02 03 04 and -1 as FF FF FF FF,
        /// since each cast keeps only the low eight bits.
        /// </summary>
        public void WriteInt32(int number)
        {
            var convert = new byte[4];
            convert[0] = (byte)(number >> 24);
            convert[1] = (byte)((number & 0x00ff0000) >> 16);
            convert[2] = (byte)((number & 0x0000ff00) >> 8);
            convert[3] = (byte)(number & 0xff);
            Write(convert);
        }

        public void WriteInt64(long number)
        {
            var convert = new byte[8];
            convert[0] = (byte)(number >> 56);
            convert[1] = (byte)((number & 0x00ff000000000000L) >> 48);
            convert[2] = (byte)((number & 0x0000ff0000000000L) >> 40);
            convert[3] = (byte)((number & 0x000000ff00000000L) >> 32);
            convert[4] = (byte)((number & 0x00000000ff000000L) >> 24);
            convert[5] = (byte)((number & 0x0000000000ff0000L) >> 16);
            convert[6] = (byte)((number & 0x000000000000ff00L) >> 8);
            convert[7] = (byte)(number & 0xffL);
            Write(convert);
        }

        public void WriteUInt32(uint number)
        {
            // BitConverter follows the machine's byte order, so the reversal gives big-endian
            // output on a little-endian machine.
            byte[] convert = System.BitConverter.GetBytes(number);
            convert = ConvertGeneric<byte>.ReverseArray(convert);
            Write(convert);
        }

        public void WriteUInt64(ulong number)
        {
            byte[] convert = System.BitConverter.GetBytes(number);
            convert = ConvertGeneric<byte>.ReverseArray(convert);
            Write(convert);
        }

        /// <summary>
        /// Writes the IEEE 754 bit pattern, reversed in the same way as in the unsigned writers.
        /// </summary>
        public void WriteFloat(float number)
        {
            var convert = BitConverter.GetBytes(number);
            var output = new byte[4];
            for (var i = 0; i < 4; i++)
            {
                output[3 - i] = convert[i];
            }
            Write(output);
        }

        public void WriteDouble(double number)
        {
            var convert = BitConverter.GetBytes(number);
            var output = new byte[8];
            for (var i = 0; i < 8; i++)
            {
                output[7 - i] = convert[i];
            }
            Write(output);
        }

        /// <summary>
        /// Unlike BinaryWriter.Write(string), this adds no length prefix.
        /// </summary>
        public void WriteString(string str)
        {
            Write(Encoding.UTF8.GetBytes(str));
        }

        /// <summary>
        /// The two-byte count comes from JavaStringUtilities.GetByteCount, so the string's UTF-8
        /// length must fit in a short.
        /// </summary>
        public void Write2ByteStringLength(string str)
        {
            WriteInt16(JavaStringUtilities.GetByteCount(str));
        }

        public void Write4ByteStringLength(string str)
        {
            WriteInt32(Encoding.UTF8.GetByteCount(str));
        }
    }
}
