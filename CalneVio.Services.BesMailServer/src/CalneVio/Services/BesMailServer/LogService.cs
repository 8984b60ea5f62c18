using log4net;

namespace CalneVio.Services.BesMailServer
{
	/// <summary>
	/// Acts as the singleton logger for CalneVio.Services.BesMailServer.
	/// </summary>
	internal class LogService
	{
        internal static ILog Logger
        {
            get
            {
                return s_logger;
            }
        }

		/// <summary>
		/// Created once per process by the static initializer, so every class in this assembly logs
		/// under the same name.
		/// </summary>
		static ILog s_logger = CalneVio.Services.Logging.PlatformLogService.GetLogger("CalneVio.Services.BesMailServer");
	}
}
