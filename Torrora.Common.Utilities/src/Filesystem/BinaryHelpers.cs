using System;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Byte-level helpers: filling arrays and reading unsigned integers from byte arrays in either byte order.
    /// </summary>
    public static class BinaryHelpers
    {
        /// <summary>The number of bits set in the value (the media feature module counts visible columns by it, CalneVio.Media).</summary>
        public static int NumberOfSetBits(int value)
        {
            int count = 0;
            for (uint bits = (uint)value; bits != 0; bits &= bits - 1)
            {
                count++;
            }
            return count;
        }

        public static void FillArray<T>(T[] array, T value)
        {
            FillArray(array, value, 0, array.Length);
        }

        /// <summary>Sets count elements from startIndex on to value.</summary>
        public static void FillArray<T>(T[] array, T value, int startIndex, int count)
        {
            for (int i = startIndex; i < startIndex + count; i++)
            {
                array[i] = value;
            }
        }

        public static ushort GetUInt16(byte[] bytes, bool bigEndian)
        {
            return (ushort)GetUInt(bytes, 2, bigEndian);
        }

        public static uint GetUInt32(byte[] bytes, bool bigEndian)
        {
            return (uint)GetUInt(bytes, 4, bigEndian);
        }

        /// <summary>The first four bytes, most significant first (the Java and file-header order).</summary>
        public static uint GetUInt32(byte[] bytes)
        {
            return GetUInt32(bytes, true);
        }

        /// <summary>The first four bytes as a signed int, most significant first (Java's DataInput order).</summary>
        public static int BytesToInt(byte[] bytes)
        {
            return (int)GetUInt32(bytes, true);
        }

        public static ulong GetUInt64(byte[] bytes, bool bigEndian)
        {
            return GetUInt(bytes, 8, bigEndian);
        }

        /// <summary>Reads one byte; the end of the stream is an error here, not -1.</summary>
        public static byte ReadByteNoEof(System.IO.Stream stream)
        {
            int value = stream.ReadByte();
            if (value == -1)
            {
                throw new System.IO.EndOfStreamException();
            }
            return (byte)value;
        }

        /// <summary>Joins the first size bytes, most significant first when bigEndian.</summary>
        private static ulong GetUInt(byte[] bytes, int size, bool bigEndian)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                value = (value << 8) | bytes[bigEndian ? i : size - 1 - i];
            }
            return value;
        }
    }
}
