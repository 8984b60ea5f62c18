/*
 * An image kind marker with only two values: Unsupported (0) and Unknown (1).
 */
using CalneVio.Common.Diagnostics;

namespace CalneVio.Media.Converters
{
    public enum ImageType
    {
        Unsupported,
        Unknown
    }
}
