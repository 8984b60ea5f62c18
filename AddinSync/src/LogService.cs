/*
 * Gives internal code one shared log4net logger, created once when this class is first used.
 */
using log4net;
using log4net.Repository.Hierarchy;
using CalneVio.Services.Logging;

internal class LogService
{
  private static ILog s_logger = PlatformLogService.GetLogger("CalneVio.DesktopChannelWrapper");
  internal static ILog Logger
  {
    get
    {
      return s_logger;
    }
  }
}
