using log4net;
using CalneVio.Services.Logging;

namespace CalneVio.Services.BesIntegration
{
    /// <summary>
    /// Direct access to the Logging platform service
    /// </summary>
    internal static class LogService
    {
        /// <summary>
        /// The one logger shared by the module, keyed by the module name.
        /// </summary>
        internal static readonly ILog Logger = PlatformLogService.GetLogger("CalneVio.Services.BesIntegration");
    }
}
