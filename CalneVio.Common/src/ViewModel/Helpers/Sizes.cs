/*
 * Byte counts for each binary unit, each 1024 times the one before; long is needed because a
 * terabyte exceeds the range of int.
 */
namespace CalneVio.Common.ViewModel.Helpers
{
    public static class Sizes
    {
        // Bytes In Each Unit
        public const long BytesInKilobyte = 1024; // 2^10
        public const long BytesInMegabyte = 1048576; // 2^20
        public const long BytesInGigabyte = 1073741824; // 2^30
        public const long BytesInTerabyte = 1099511627776; // 2^40
    }
}
