/*
 * Provides one static log4net logger for this assembly's classes.
 */
using log4net;
using CalneVio.Services.Logging;

internal class LogService
{
	internal static ILog Logger {
		get {
			return s_logger;
		}
	}
	
	private static ILog s_logger = PlatformLogService.GetLogger( "CalneVio.DataSync.DeviceDbAccess" );
}
