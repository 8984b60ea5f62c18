/*
 * Configures log4net from an XML file and exposes one static ILog named Transcoder through Log.
 * Initialze must run before Log is used; if configuration or logger lookup fails, the exception is
 * swallowed and Log keeps its previous value, which is null at first.
 */
using System;
using Torrora.Common.Filesystem;
using CalneVio.Common.Constants;
using log4net;

namespace Torrora.Media.Transcoder
{
    public class Logger
    {
        private const string DefaultLoggerName = "Transcoder";
        private const string LogExtension = ".log";

        public static ILog Log { get; private set; }

        public static void Initialze(IFilePath configFilePath)
        {
            try
            {
                // Set before Configure so the XML configuration can refer to TranscoderLogPath
                // when it builds its appenders.
                log4net.GlobalContext.Properties["TranscoderLogPath"] = ConstantFolders.LogFileLocation.Combine<IFilePath>("Transcoder.log").OriginalPath;
                log4net.Config.XmlConfigurator.Configure(configFilePath.OpenRead());
                Log = CreateLogger(DefaultLoggerName);
            }
            catch (Exception )
            {
            }
        }

        private static ILog CreateLogger(string loggerName)
        {
            var result = LogManager.GetLogger(loggerName);
            if (null == result)
            {
                // This exception is caught in Initialze, leaving Log unassigned.
                throw new InvalidOperationException(string.Format("No logger available with name {0}", loggerName));
            }
            return result;
        }
    }
}
