using System;

namespace Torrora.Common.Utilities
{
    public static class TypeConverter
    {
        /// <summary>
        /// Converts byte array to int.
        /// The bytes are interpreted big-endian: the first (leftmost) byte is the highest byte of the integer.
        /// </summary>
        public static int GetInt(byte[] b, int offset, int length)
        {
            // Length is not checked against the array; offset plus length beyond the array throws
            // IndexOutOfRangeException.
            if (length > 4)
                throw new ArgumentOutOfRangeException("length");

            int rtn = 0;
            for (int i = 0; i < length; i++)
                rtn |= ((int)b[i + offset]) << (8 * (length - i - 1));

            return rtn;
        }

        /// <summary>
        /// Converts byte array to long.
        /// The bytes are interpreted big-endian: the first (leftmost) byte is the highest byte of the integer.
        /// </summary>
        public static long GetLong(byte[] b, int offset, int length)
        {
            if (length > 8)
                throw new ArgumentOutOfRangeException("length");

            long rtn = 0;
            for (int i = 0; i < length; i++)
                rtn |= ((long)b[i + offset]) << (8 * (length - i - 1));

            return rtn;
        }

        /// <summary>
        /// Writes integer into byte array, from the offset position. The integer is split into 4 bytes,
        /// ordered as given by <paramref name="useBigEndian"/>.
        /// </summary>
        public static void WriteIntToByteArray(int l, ref byte[] b, int offset, bool useBigEndian)
        {
            for (int i = 0; i < 4; i++)
                if (useBigEndian)
                    b[3 - i + offset] = (byte)((l >> (i * 8)) & 0xFF);
                else
                    b[i + offset] = (byte)((l >> (i * 8)) & 0xFF);
        }

        /// <summary>
        /// Writes long integer into byte array, from the offset position. The integer is split into 8 bytes,
        /// ordered as given by <paramref name="useBigEndian"/>.
        /// </summary>
        public static void WriteLongToByteArray(long l, ref byte[] b, int offset, bool useBigEndian)
        {
            for (int i = 0; i < 8; i++)
                if (useBigEndian)
                    b[7 - i + offset] = (byte)((l >> (i * 8)) & 0xFF);
                else
                    b[i + offset] = (byte)((l >> (i * 8)) & 0xFF);
        }

        public static E[] ReverseArray<E>(E[] array)
        {
            // Returns a new array and leaves the input unchanged.
            int lengthArray = array.Length;
            E[] newArray = new E[lengthArray];
            for (int i = 0; i < lengthArray; ++i)
            {
                newArray[lengthArray - (i + 1)] = array[i];
            }

            return newArray;
        }
    }
}
