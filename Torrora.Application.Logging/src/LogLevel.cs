/*
 * Log severity levels, numbered from Error at zero up to Debug at three.
 */
namespace Torrora.Application.Logging
{
    public enum LogLevel
    {
        Error = 0,
        Warn = 1,
        Info = 2,
        Debug = 3,
    }
}
