/*
 * Routes native log messages to LogService by level. Fatal, Error, Warn, Info and Debug each go to
 * the logger method of the same name, UberDebug goes to LogUberDebugMessage, and any other level
 * is logged as Debug.
 */
using CalneVio.Services.Device;
using System.Diagnostics;

internal class managed_native_logger
{
    public virtual void handleLog(DebugLog.Level level, string log)
    {
        switch (level)
        {
            case DebugLog.Level.Fatal:
                LogService.Logger.Fatal(log);
                break;
            case DebugLog.Level.Error:
                LogService.Logger.Error(log);
                break;
            case DebugLog.Level.Warn:
                LogService.Logger.Warn(log);
                break;
            case DebugLog.Level.Info:
                LogService.Logger.Info(log);
                break;
            case DebugLog.Level.Debug:
                LogService.Logger.Debug(log);
                break;
            case DebugLog.Level.UberDebug:
                LogService.LogUberDebugMessage(log);
                break;
            default:
                // Levels outside the named cases are still logged, at Debug, instead of being
                // dropped.
                LogService.Logger.Debug(log);
                break;
        }
    }
}
