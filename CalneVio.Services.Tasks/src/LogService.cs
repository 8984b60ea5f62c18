/*
 * Holds one shared log4net logger named after this namespace, for use inside this assembly.
 */
using CalneVio.Services.Logging;

using log4net;

namespace CalneVio.Services.Tasks
{
    static class LogService
    {
        internal static ILog Logger = PlatformLogService.GetLogger(typeof(LogService).Namespace);
    }
}
