/*
 * Holds one shared log4net logger for this assembly, obtained from PlatformLogService.
 */
using CalneVio.Services.Logging;
using log4net;

namespace CalneVio.DataSync.PiSynchFacade
{
    static class LogService
    {
        internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.DataSync.PiSynchFacade.");
    }
}
