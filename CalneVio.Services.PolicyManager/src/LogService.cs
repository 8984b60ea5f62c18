/*
 * Supplies the single log4net logger that the policy classes here write through.
 */
using log4net;
using CalneVio.Services.Logging;

namespace CalneVio.Services.PolicyManager
{
    static class LogService
    {
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.Services.PolicyManager");
    }
}
