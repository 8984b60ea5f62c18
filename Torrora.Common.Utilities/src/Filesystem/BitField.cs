namespace Torrora.Common.Utilities
{
    /// <summary>Tests of flag bits in a value.</summary>
    public static class BitField
    {
        /// <summary>True when every bit of bits is set in value.</summary>
        public static bool AllBitsIn(long bits, long value)
        {
            return (value & bits) == bits;
        }

        /// <summary>True when at least one bit of bits is set in value.</summary>
        public static bool AnyBitsIn(long bits, long value)
        {
            return (value & bits) != 0;
        }
    }
}
