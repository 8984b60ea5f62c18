/*
 * Computes a table-driven 32-bit cyclic redundancy check over a byte array, which
 * SerializableByteArray uses as its hash code. The constructor builds the 256-entry lookup table
 * once, and ComputeChecksum consumes one byte per step through it.
 */
using System;

namespace Torrora.Common.Filesystem.Diskmap.Helpers
{
    public class Crc32
    {
        private readonly UInt32[] _lookupTable;

        /// <summary>
        /// Starts from all ones, picks a table entry from the running value's low byte XOR the
        /// input byte, and inverts the result; an empty array gives 0.
        /// </summary>
        public UInt32 ComputeChecksum(byte[] bytes)
        {
            UInt32 crc = 0xffffffff;
            for (int i = 0; i < bytes.Length; ++i)
            {
                byte index = (byte) (((crc) & 0xff) ^ bytes[i]);
                crc = (UInt32) ((crc >> 8) ^ _lookupTable[index]);
            }
            return ~crc;
        }

        /// <summary>
        /// Byte order follows the running machine's BitConverter.IsLittleEndian.
        /// </summary>
        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            UInt32 crc = ComputeChecksum(bytes);
            return BitConverter.GetBytes(crc);
        }

        /// <summary>
        /// Each entry is its index shifted right eight times, XORed with the polynomial constant
        /// whenever a 1 bit is shifted out.
        /// </summary>
        public Crc32()
        {
            _lookupTable = new uint[256];
            for (uint i = 0; i < _lookupTable.Length; i++)
            {
                uint tmp = i;
                for (int j = 8; j > 0; j--)
                {
                    if ((tmp & 1) == 1)
                    {
                        tmp = (tmp >> 1) ^ 0x04c11db7;
                    }
                    else
                    {
                        tmp >>= 1;
                    }
                }
                _lookupTable[i] = tmp;
            }
        }
    }
}
