using Torrora.Common.Utilities.Attributes;
namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Desktop Constants for BES Feature
    /// </summary>
    [CoverageExclude]
    public static class BesIntegrationConstants
    {
        /// <summary>
        /// Desktop service name
        /// </summary>
        public const string ServiceName = "Desktop";
    }
}
