using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Contains device settings items names.
    /// </summary>
    [CoverageExclude]
    public static class DeviceSettings
    {
        /// <summary>
        /// Setting names; a changed value stops matching anything keyed by the old string.
        /// </summary>
        public const string LastSyncTime = "LastSyncTime";
        public const string DeviceNamePrefix = "GallaVia";
    }
}
