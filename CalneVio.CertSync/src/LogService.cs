using log4net;
using CalneVio.Services.Logging;

namespace CalneVio.CertSync
{
    /// <summary>
    /// Globally accessible logger service defining the application-wide logger to use.
    /// </summary>
    internal static class LogService
    {
        /// <summary>
        /// Static, so every class in this assembly logs through this one named logger.
        /// </summary>
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.CertSync");
    }
}
