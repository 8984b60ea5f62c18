using log4net;
using CalneVio.Services.Logging;

namespace CalneVio.AddinSync
{
   internal static class LogService
   {
      /// <summary>
      /// One shared logger for the module under the "CalneVio.AddInSync" name.
      /// </summary>
      internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.AddInSync");
   }
}
