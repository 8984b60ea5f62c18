/*
 * Gives the CertSync code one shared log4net logger named CalneVio.CertSync and maps numeric
 * levels onto its methods.
 */
using log4net;
using CalneVio.Services.Logging;


namespace CalneVio.CertSync
{
    internal class LogService
    {
        /// <summary>
        /// Created once when the class is first used and shared by every caller.
        /// </summary>
        private static ILog s_logger =
        PlatformLogService.GetLogger("CalneVio.CertSync");

        public static ILog Logger
        {
            get
            {
                return s_logger;
            }
        }

        /// <summary>
        /// Levels run from 0 for Fatal, the most severe, to 4 for Debug; any other number, negative
        /// or above 4, is also logged at Debug. Example: level 2 calls Warn.
        /// </summary>
        public void InsertLogLine(int level, string log)
        {
           switch (level)
          {
              case 0:
                // fatal
                  Logger.Fatal(log);
                  break;
              case 1:
                //error
                  Logger.Error(log);
                  break;
              case 2:
                //warning
                  Logger.Warn(log);
                  break;
              case 3:
                //info
                  Logger.Info(log);
                  break;
              case 4:
                //debug
                  Logger.Debug(log);
                  break;
              default:
                // just temparaily(Unknown level)
                  Logger.Debug(log);
                  break;
            }
        }
    }
}
