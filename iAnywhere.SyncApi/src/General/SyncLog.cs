/*
 * Forwards log messages to the sync engine's logging interface. It also reads and writes the
 * logging preferences through a PreferencesManager: level, whether to save logs, days to keep, log
 * directory and log file names. Without an engine object the logging calls do nothing and WriteLog
 * reports false. Logging failures are swallowed, while the preference methods report failure
 * through their bool result and, for the days setting, through SyncAPI.Error. SetLogPath moves the
 * stored log file names into the new directory, and Uninitialize releases the engine reference.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

using NorriRix;
using iAnywhere.SyncApi.General;

namespace iAnywhere.SyncApi.General
{
    /// <summary>
    /// COM clients see only ISyncLog; no automatic class interface is generated.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISyncLog))]
    public class SyncLog : ISyncLog
    {
        IRXCPCSync3Log xcpcSyncLog;
        private readonly PreferencesManager PrefMgr;

        /// <summary>
        /// A null xcpcSync3 leaves logging disabled; otherwise the engine object is cast to its
        /// logging interface, and the cast throws if the object does not support it.
        /// </summary>
        internal SyncLog(XCPCSync3 xcpcSync3, PreferencesManager prefMan)
        {
            xcpcSyncLog = null;
            if (xcpcSync3 != null)
            {
                xcpcSyncLog = (IRXCPCSync3Log)xcpcSync3;
            }
            PrefMgr = prefMan;
        }

        internal void Uninitialize()
        {
            // Need to release the object here since SyncLog now lives in the same AppDomain that calls xcpcSync.Initialize.
            // If this isn't done, Uninitialize in CXCPCSync::~CXSCPCSync() will not get called, and VBScript
            // sessions in processes like Outlook will never exit.
            if (xcpcSyncLog != null)
            {
                EngineObject.Release(xcpcSyncLog);
            }
        }

        #region ISyncLog Members

        /// <summary>
        /// Numbered 0 to 4 in declaration order. The aliases share values: LogLevelError, Release,
        /// Warning, SYNC_LOG_ERROR and SYNC_LOG_INFO are all 1, SYNC_LOG_VERBOSE is 2 and DEBUG is
        /// 4. Because of these duplicates, ToString on a level may print any of its names.
        /// </summary>
        public enum SyncLogLevel
        {
            LogLevelNone = 0,
            LogLevelUser,
            LogLevelFull,
            LogLevelFullWithData,
            LogLevelDeveloper,
            // Names other callers use for the same levels.
            LogLevelError = LogLevelUser,
            Release = LogLevelUser,
            Warning = LogLevelUser,
            SYNC_LOG_ERROR = LogLevelUser,
            SYNC_LOG_VERBOSE = LogLevelFull,
            SYNC_LOG_INFO = LogLevelUser,
            DEBUG = LogLevelDeveloper
        }


        /// <summary>
        /// The int reaches the engine unchecked, so values outside SyncLogLevel pass straight
        /// through.
        /// </summary>
        public void LogMessage(int logLevel, string logMessage)
        {
            if (xcpcSyncLog != null)
            {
                try
                {
                    xcpcSyncLog.Log(logLevel, logMessage);
                }
                catch (System.Exception)
                {
                    // eat if logging has trouble since we don't discover this error until calling WriteLog
                }
            }
        }

        public void LogMessage(SyncLogLevel logLevel, string logMessage)
        {
            if (xcpcSyncLog != null)
            {
                try
                {
                    xcpcSyncLog.Log((int)logLevel, logMessage);
                }
                catch (System.Exception)
                {
                    // eat if logging has trouble since we don't discover this error until calling WriteLog
                }
            }
        }

        /// <summary>
        /// With no arguments, the format text is logged as is, so braces in it are not interpreted.
        /// Otherwise it goes through AppendFormat, e.g. Log(SyncLogLevel.LogLevelFull, "Synced {0}
        /// items", 5) logs "Synced 5 items" at level 2. A FormatException from a bad format is not
        /// caught here.
        /// </summary>
        public void Log(SyncLogLevel logLevel, string logFormat, params Object[] paramList)
        {
            if (paramList.Length == 0)
            {
                this.LogMessage(logLevel, logFormat);
            }
            else
            {

                string logString;
                StringBuilder sb = new StringBuilder();
                sb = sb.AppendFormat(logFormat, paramList);
                logString = sb.ToString();
                this.LogMessage(logLevel, logString);
            }
        }


        /// <summary>
        /// True only when an engine is present and RecycleLog did not throw; this is where earlier
        /// logging problems surface.
        /// </summary>
        public bool WriteLog()
        {
            bool bRetVal = false;
            if (xcpcSyncLog != null)
            {
                try
                {
                    xcpcSyncLog.RecycleLog();
                    bRetVal = true;
                }
                catch (System.Exception)
                {
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Returns PrefMgr's own result; unlike the other accessors, an exception from the read is
        /// not caught.
        /// </summary>
        public bool GetLogLevel(ref int ReturnValue)
        {
            return PrefMgr.GetInteger(PreferenceScope.PrefScope_General, "/Preferences/Logging/LogLevel", ref ReturnValue);
        }

        /// <summary>
        /// Reports false only when the read throws; the value read is left in ReturnValue.
        /// </summary>
        public bool GetSaveLogs(ref bool ReturnValue)
        {
            try
            {
                PrefMgr.GetBool(PreferenceScope.PrefScope_General, "/Preferences/Logging/SaveLogs", ref ReturnValue);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public bool GetSaveLogsNumberOfDays(ref int ReturnValue)
        {
            try
            {
                PrefMgr.GetInteger(PreferenceScope.PrefScope_General, "/Preferences/Logging/NumberOfDaysToSave", ref ReturnValue);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public bool SetLogLevel(int SetValue)
        {
            try
            {
                PrefMgr.SetInteger(PreferenceScope.PrefScope_General, "/Preferences/Logging/LogLevel", SetValue);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public bool SetSaveLogs(bool SetValue)
        {
            try
            {
                PrefMgr.SetBool(PreferenceScope.PrefScope_General, "/Preferences/Logging/SaveLogs", SetValue);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public bool SetSaveLogsNumberOfDays(int SetValue)
        {
            try
            {
                // Clearing first means a true result leaves no earlier error behind.
                SyncAPI.Error.ClearError();
                if (SetValue < 0)
                {
                    SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_NumberOfDaysToSaveNegative,
                         "The number of days to save the sync log cannot be negative");
                    return false;
                }
                // Valid range is 0 to 36523 inclusive; each bound records its own error code and
                // returns false without touching the preference.
                if (SetValue > 36523)
                {
                    SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_NumberOfDaysToSaveTooLarge,
                        "The number of days to save the sync log cannot be more than 36,523 days");
                    return false;
                }

                PrefMgr.SetInteger(PreferenceScope.PrefScope_General, "/Preferences/Logging/NumberOfDaysToSave", SetValue);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public bool GetLogPath(ref string sLogPath)
        {
            return PrefMgr.GetText(PreferenceScope.PrefScope_General, "/Preferences/Logging/LogPath", ref sLogPath);
        }

        /// <summary>
        /// Keeps the file names in LogFile and PreviousLogFile but points them at sLogPath, e.g.
        /// "C:\Logs\sync.log" with sLogPath "D:\Logs2" becomes "D:\Logs2\sync.log". Returns false,
        /// writing nothing, if either stored name has no backslash after its first character. A
        /// stored name that cannot be read, or that ends in a backslash, is written back as empty
        /// text.
        /// </summary>
        public bool SetLogPath(string sLogPath)
        {
            bool bRetVal = false;
            string sLogFile = "";
            string sPreviousLogFile = "";
            string sLogPathAndFile = "";
            string sPreviousLogPathAndFile = "";
            int iSlashPos;
            
            bRetVal = PrefMgr.GetText(PreferenceScope.PrefScope_General, "/Preferences/Logging/LogFile", ref sLogFile);
            if (bRetVal == true)
            {
                iSlashPos = sLogFile.LastIndexOf("\\");
                if (iSlashPos > 0)
                {
                    sLogPathAndFile = sLogFile.Substring(iSlashPos+1);
                    if (sLogPathAndFile.Length > 0)
                    {
                        sLogPathAndFile = sLogPath + "\\" + sLogPathAndFile;
                    }
                }
                else
                {
                    return false;
                }
            }
            bRetVal = PrefMgr.GetText(PreferenceScope.PrefScope_General, "/Preferences/Logging/PreviousLogFile", ref sPreviousLogFile);
            if (bRetVal == true)
            {
                iSlashPos = sPreviousLogFile.LastIndexOf("\\");
                if (iSlashPos > 0)
                {
                    sPreviousLogPathAndFile = sPreviousLogFile.Substring(iSlashPos + 1);
                    if (sPreviousLogPathAndFile.Length > 0)
                    {
                        sPreviousLogPathAndFile = sLogPath + "\\" + sPreviousLogPathAndFile;
                    }
                }
                else
                {
                    return false;
                }
            }

            // Check to see if path exists. If it doesn't, then create it.
            if (!Directory.Exists(sLogPath))
            {
                // The directory is created before any preference is written, so an exception here
                // propagates with the preferences unchanged.
                Directory.CreateDirectory(sLogPath);
            }
            
            // The three writes are not rolled back: if a later one fails, the earlier ones stay
            // saved and false is returned.
            bRetVal = PrefMgr.SetText(PreferenceScope.PrefScope_General, "/Preferences/Logging/LogPath", sLogPath);
            if (bRetVal == false)
            {                
                return bRetVal;
            }

            bRetVal = PrefMgr.SetText(PreferenceScope.PrefScope_General, "/Preferences/Logging/LogFile", sLogPathAndFile);
            if (bRetVal == false)
            {                
                return bRetVal;
            }
            bRetVal = PrefMgr.SetText(PreferenceScope.PrefScope_General, "/Preferences/Logging/PreviousLogFile", sPreviousLogPathAndFile);
            if (bRetVal == false)
            {                
                return bRetVal;
            }
            else
            {
                return bRetVal;
            }
        }
        #endregion
    }
}
