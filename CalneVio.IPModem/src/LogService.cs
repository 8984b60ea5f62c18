/*
 * Supplies one shared log4net logger, obtained by module name, for this module's code.
 */
using CalneVio.Services.Logging;
using log4net;

namespace CalneVio.IPModem
{
    static class LogService
    {
        internal static ILog Logger = CalneVio.Services.Logging.PlatformLogService.GetLogger("CalneVio.IPModem");
    }
}
