/*
 * Keeps three static loggers for general, usage and exception output, and all three point at one
 * shared EmptyLog until Initialize succeeds. Initialize registers the UBERDEBUG level, publishes
 * three log file paths and a default LogID as global properties, and loads the XML configuration.
 * Only then does it fetch and store the named loggers. The level and properties are set before
 * Configure so the configuration can refer to them. If the config file is missing or any step
 * throws, the loggers keep their previous values.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Util;
using Torrora.Common.Filesystem;

namespace CalneVio.Services.Logging
{
    public class PlatformLogService
    {
        private const string DesktopLoggerName = "CalneVio";
        private const string UsageLoggerName = "Usage";
        private const string ExceptionLoggerName = "Exception";
        private const string DesktopLogFileName = "Desktop";
        private const string UsageLogFileName = "Usage";
        private const string ExceptionLogFileName = "CalneVio.Exception";

        private const string LogExtension = ".log";

        public static Level UberDebugLevel;

        static PlatformLogService()
        {
            // Debug is 30000 in log4net, so this level is 29000. It is enabled only when a
            // logger's threshold is at or below that value.
            UberDebugLevel = new Level(Level.Debug.Value - 1000, "UBERDEBUG");
            DefaultLogger = UsageLogger = ExceptionLogger = new EmptyLog();
        }

        public static ILog DefaultLogger { get; private set; }

        public static ILog UsageLogger { get; private set; }

        public static ILog ExceptionLogger { get; private set; }

        public static void Initialize(IFullPath configFilePath, IFolderPath logFolderPath)
        {
            Initialize(configFilePath, logFolderPath, DesktopLogFileName, UsageLogFileName, ExceptionLogFileName);
        }

        public static void Initialize(IFullPath configFilePath, IFolderPath logFolderPath, string desktopLogFileName, string usageLogFileName, string exceptionLogFileName)
        {
            if (configFilePath.Exists)
            {
                // Any exception is swallowed here, leaving the three loggers as they were.
                try
                {
                    // Adding the level to the map lets the XML configuration name UBERDEBUG as a
                    // threshold.
                    LogManager.GetRepository().LevelMap.Add(UberDebugLevel);

                    IFolderPath appDataFolder = new FolderPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

                    GlobalContext.Properties["DesktopLogPath"] = logFolderPath.Combine<IFullPath>(desktopLogFileName + LogExtension).OriginalPath;
                    GlobalContext.Properties["UsageLogPath"] = logFolderPath.Combine<IFullPath>(usageLogFileName + LogExtension).OriginalPath;
                    // The exception log goes under the user's application data folder, not under
                    // logFolderPath.
                    GlobalContext.Properties["ExceptionLogPath"] = appDataFolder.Combine<IFullPath>(exceptionLogFileName + LogExtension).OriginalPath;
                    GlobalContext.Properties["LogID"] = 0u;

                    XmlConfigurator.Configure(new FileInfo(configFilePath.OriginalPath));

                    var desktopLogger = GetLogger(DesktopLoggerName);
                    var usageLogger = GetLogger(UsageLoggerName);
                    var exceptionLogger = GetLogger(ExceptionLoggerName);

                    // The loggers are assigned only after all three lookups succeed, so a failure
                    // never leaves a mix of old and new loggers.
                    DefaultLogger = desktopLogger;
                    UsageLogger = usageLogger;
                    ExceptionLogger = exceptionLogger;
                }
                catch (System.Exception)
                {
                }
            }
        }

        public static ILog GetLogger(string loggerName)
        {
            var logger = LogManager.GetLogger(loggerName);
            if (logger == null)
            {
                throw new InvalidOperationException(string.Format("No logger available with name {0}", loggerName));
            }

            return logger;
        }
    }
}
