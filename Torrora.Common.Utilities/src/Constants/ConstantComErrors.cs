/*
 * Holds integer result codes for COM calls; S_OK is zero, the COM success value.
 */
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Utilities.Constants
{
    [CoverageExclude]
    public static class ConstantComErrors
    {
        public const int S_OK = 0;
        public const int FileNotFound = -2147467259;
    }
}
