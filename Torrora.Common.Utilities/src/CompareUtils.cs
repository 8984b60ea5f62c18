namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Comparisons of byte ranges (the media format part, Torrora.Media.Format: MP4 atom headers, encoding preambles).
    /// </summary>
    public static class CompareUtils
    {
        /// <summary>True when count bytes of first from firstStart equal count bytes of second from secondStart.</summary>
        public static bool ByteArraysAreEqual(byte[] first, int firstStart, byte[] second, int secondStart, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (first[firstStart + i] != second[secondStart + i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>True when both arrays have the same length and bytes (Torrora.Wms.Sync: the Wi-Fi client's device token).</summary>
        public static bool ByteArraysAreEqual(byte[] first, byte[] second)
        {
            return first.Length == second.Length && ByteArraysAreEqual(first, 0, second, 0, first.Length);
        }
    }
}
