/*
 * Provides the two fixed-width encodings that TLE field headers use: a one-byte tag and a
 * four-byte big-endian length. Both are shared static instances. Each Read and Write returns
 * FixedLength, so callers advance their buffer index by exactly 1 or 4 bytes.
 */
using System;

using Torrora.Media.Format.TLE;

namespace Torrora.Media.Format.TLE
{
    public static class TleEncoding
    {
        /// <summary>
        /// TleFormat's constructor takes this instance for the tag byte at the start of every
        /// field.
        /// </summary>
        public static readonly IFixedLengthEncoding<byte> TagSingleByteEncoding = new SingleByteEncoding();

        public static readonly IFixedLengthEncoding<int> LengthBigEndianEncoding = new BigEndianInt32Encoding();

        private sealed class SingleByteEncoding : FixedLengthEncoding<byte>
        {
            public SingleByteEncoding()
                : base(1) { }

            public override int Read(byte[] buffer, int offset, int availableLength, out byte value)
            {
                // The base-class check runs before any buffer byte is read or written.
                this.ValidateSufficientForMinimumLength(availableLength);

                // The byte is passed through unchanged, and the call reports 1 byte consumed.
                value = buffer[offset];
                return this.FixedLength;
            }

            public override int Write(byte value, byte[] buffer, int offset, int availableLength)
            {
                this.ValidateSufficientForMinimumLength(availableLength);

                buffer[offset] = value;
                return this.FixedLength;
            }
        }

        private sealed class BigEndianInt32Encoding : FixedLengthEncoding<Int32>
        {
            public BigEndianInt32Encoding()
                : base(4) { }

            public override int Read(byte[] buffer, int offset, int availableLength, out int value)
            {
                this.ValidateSufficientForMinimumLength(availableLength);

                // The most significant byte sits at offset, so the bytes 00 00 01 02 decode to
                // 0x00000102 = 258. A first byte of 0x80 or more lands in the sign bit and gives a
                // negative value.
                unchecked {
                    value = 0;
                    value |= buffer[offset + 3];
                    value |= buffer[offset + 2] << 8;
                    value |= buffer[offset + 1] << 16;
                    value |= buffer[offset] << 24;
                }

                return this.FixedLength;
            }

            public override int Write(int value, byte[] buffer, int offset, int availableLength)
            {
                this.ValidateSufficientForMinimumLength(availableLength);

                unchecked {
                    // Mirrors Read: 258 is written as 00 00 01 02, and -1 as FF FF FF FF.
                    buffer[offset + 3] = (byte)(value & 0xFF);
                    buffer[offset + 2] = (byte)((value >> 8) & 0xFF);
                    buffer[offset + 1] = (byte)((value >> 16) & 0xFF);
                    buffer[offset] = (byte)((value >> 24) & 0xFF);
                }

                return this.FixedLength;
            }
        }
    }
}
