/*
 * Holds one static log4net ILog. It starts as an EmptyLog instance, so Logger is set before any
 * SetDefaultLogger call replaces it.
 */
using log4net;

namespace Torrora.Common.Utilities.Log
{
    public static class LogUtility
    {
        static LogUtility()
        {
            // init
            Logger = new EmptyLog();
        }

        public static void SetDefaultLogger(ILog logger)
        {
            Logger = logger;
        }

        public static ILog Logger { get; private set; }
    }
}
