/*
 * Exposes one shared log4net logger, obtained from the platform logging service at type
 * initialization.
 */
using Log = log4net;
using CalneVio.Services.Logging;

namespace CalneVio.DataSync.Organizer
{
    internal static class LogService
    {
        internal static Log.ILog Logger = PlatformLogService.GetLogger(
             "CalneVio.DataSync.Organizer.");
    }
}
