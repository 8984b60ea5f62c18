using Torrora.Common.Utilities;

namespace Torrora.Media.Format
{
    public partial class TrackComparer
    {
        /// <summary>True when both byte ranges read from the two files are the same.</summary>
        private static bool ArraysAreIdentical(byte[] buffer1, byte[] buffer2)
        {
            return ConvertGeneric<byte>.AreEqual(buffer1, buffer2);
        }
    }
}
