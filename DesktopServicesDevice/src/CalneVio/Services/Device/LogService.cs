/*
 * Supplies one shared log4net logger for the device services, plus a helper for a custom log
 * level.
 */
using log4net;
using log4net.Core;

using CalneVio.Services.Logging;

namespace CalneVio.Services.Device
{
	internal class LogService
	{
		private static ILog s_logger = PlatformLogService.GetLogger("CalneVio.Services.Device");

		internal static ILog Logger
		{
			get
			{
				return s_logger;
			}
		}

		/// <summary>
		/// Reaches the underlying ILogger through ILoggerWrapper because ILog has no method taking
		/// a custom Level; LogService is passed as the stack boundary for caller location.
		/// </summary>
		public static void LogUberDebugMessage(string message)
		{
			((ILoggerWrapper)s_logger).Logger.Log(typeof(LogService), PlatformLogService.UberDebugLevel, message, null);
		}
	}
}
