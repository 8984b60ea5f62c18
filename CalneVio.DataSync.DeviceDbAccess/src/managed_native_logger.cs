/*
 * Maps each native log level to a log service call of comparable severity, so native messages land
 * in the managed log.
 */
using CalneVio.Services.Logging;

/// <summary>
/// Forwards native log messages to the log service.
/// </summary>
internal class managed_native_logger
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public managed_native_logger()
	{
	}

	public virtual void handleLog( DebugLog.Level level, string log )
	{
		switch( level )
		{
		case DebugLog.Level.fatality:
			LogService.Logger.Fatal( log );
			break;

		case DebugLog.Level.error:
			LogService.Logger.Error( log );
			break;

		case DebugLog.Level.warning:
			LogService.Logger.Warn( log );
			break;

		// Trace messages are written at Info severity.
		case DebugLog.Level.trace:
			LogService.Logger.Info( log );
			break;
			
		case DebugLog.Level.debug:
			LogService.Logger.Debug( log );
			break;

		// The total level skips the Logger and goes through LogUberDebugMessage.
		case DebugLog.Level.total:
			LogService.LogUberDebugMessage( log );
			break;

		// uber and any level not listed fall back to Debug.
		case DebugLog.Level.uber:
		default:
			LogService.Logger.Debug( log );
			break;
		}
	}
}
