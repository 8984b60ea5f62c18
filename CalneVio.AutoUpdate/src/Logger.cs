/*
 * Holds the shared log4net logger for the app. Each Initialze overload points the
 * AutoUpdateLogPath global property either at the standard log folder or at a folder the caller
 * gives, loads the XML configuration, and publishes the logger named AutoUpdate through Log. Any
 * exception is swallowed, so Log keeps its previous value, null if no call ever succeeded. Code
 * that runs before or without initialization must allow for that.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;
using Torrora.Common.Filesystem;
using CalneVio.Common.Constants;

namespace CalneVio.AutoUpdate
{
    /// <summary>
    /// Static class to encapsulate logging.
    /// </summary>
    public class Logger
    {
        #region Methods

        /// <summary>
        /// Initializes the logger using the given configuration file
        /// </summary>
        /// <param name="configFilePath">Config file path</param>
        public static void Initialze(IFullPath configFilePath)
        {
            try
            {
                // The property is set before Configure runs, so a configuration that refers to it
                // sees this value: AutoUpdate.log in the standard log folder.
                log4net.GlobalContext.Properties["AutoUpdateLogPath"] = ConstantFolders.LogFileLocation.Combine<IFilePath>("AutoUpdate.log").OriginalPath;
                XmlConfigurator.Configure(new FileInfo(configFilePath.OriginalPath));

                var logger = CreateLogger(Logger.DefaultLoggerName);

                Log = logger;
            }
            catch (Exception)
            {
            }
        }

        public static void Initialze(IFullPath configFilePath, string logFilePath)
        {
            try
            {
                // Example: C:\data\Logs gives C:\data\Logs\AutoUpdate.log.
                log4net.GlobalContext.Properties["AutoUpdateLogPath"] = logFilePath + @"\AutoUpdate.log";
                XmlConfigurator.Configure(new FileInfo(configFilePath.OriginalPath));

                var logger = CreateLogger(Logger.DefaultLoggerName);

                Log = logger;
            }
            catch (Exception)
            {
            }
        }
        #endregion Methods

        #region Properties
        /// <summary>
        /// Log is null until an Initialze call succeeds.
        /// </summary>
        public static ILog Log { get; private set; }

        #endregion Properties

        #region Fields
        private const string DefaultLoggerName = "AutoUpdate";
        private const string LogExtension = ".log";
        #endregion Fields

        /// <summary>
        /// Check the loggers and creates if necessary
        /// </summary>
        /// <param name="loggerName">Name of log</param>
        /// <returns>Logger instance</returns>
        private static ILog CreateLogger(string loggerName)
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
