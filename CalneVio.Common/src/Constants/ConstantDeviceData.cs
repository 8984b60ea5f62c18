/*
 * Holds one compile-time version string; other assemblies embed its value, so changing it requires
 * rebuilding them.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Device properties constants
    /// </summary>
    [CoverageExclude]
    public static class ConstantDeviceData
    {
        public const string DefaultDebugGallaViaVersion = "6.0.0.0";
    }

}
