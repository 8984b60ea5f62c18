/*
 * Defines a sync log that takes messages at either an Int32 or an enum level and exposes its
 * settings; each getter returns a Boolean and hands its value back through a ref argument.
 */
using System;
using NorriRix;

namespace iAnywhere.SyncApi.General
{
    public interface ISyncLog
    {
        void LogMessage(Int32 logLevel, String logMessage);
        void LogMessage(SyncLog.SyncLogLevel logLevel, String logMessage);

        Boolean WriteLog();

        Boolean GetLogLevel(ref Int32 ReturnValue);
        Boolean GetSaveLogs(ref Boolean ReturnValue);
        Boolean GetSaveLogsNumberOfDays(ref Int32 ReturnValue);

        Boolean SetLogLevel(Int32 SetValue);
        Boolean SetSaveLogs(Boolean SetValue);
        Boolean SetSaveLogsNumberOfDays(Int32 SetValue);
   }
}
