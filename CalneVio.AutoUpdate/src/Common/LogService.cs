/*
 * Provides the shared log4net logger that the update download and marker-file code writes to.
 */
using CalneVio.Services.Logging;
using CalneVio.Common.Constants;
using log4net;

namespace CalneVio.AutoUpdate.Common
{
    internal static class LogService
    {
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.AutoUpdate.Common");
    }
}
