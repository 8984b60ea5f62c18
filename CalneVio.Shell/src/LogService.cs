/*
 * Holds the shell's shared logger, named CalneVio.Shell, and the numeric ids for lifetime and
 * environment log entries.
 */
using log4net;
using CalneVio.Services.Logging;

namespace CalneVio.Shell
{
	internal static class LogService
	{
		internal static ILog Logger = PlatformLogService.GetLogger("CalneVio.Shell");
	}

	internal static class LogId
	{
		public static uint Lifetime = 1;
		public static uint Environment = 2;
	}
}
