/*
 * Sends application log messages, exception chains and a one-time usage-data upload to one shared
 * log4net logger. Callers pass a numeric log id. WriteLogEntry turns the id's range into a
 * severity and hands both to WriteLogMessageWithId, which picks the matching ILog call. Each
 * exception is written as a single-line entry, the outer one first and then every inner one. If
 * writing fails, a warning goes to the Windows Application event log instead. Usage data is packed
 * into a DataSet and sent to servers listed in an XML file beside the executable.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using Torrora.Common.Filesystem;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Utilities;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;
using System.Data;
using System.Xml;
using System.Diagnostics;
using log4net;
using CalneVio.Services.Logging;

namespace Torrora.Application.Logging
{
  public class LogManager
  {
    /// <summary>
    /// All three static instances write to the same static Logger; each keeps only its own
    /// exception-log flag and upload flag.
    /// </summary>
    public static readonly LogManager FENRETOLogger = new LogManager();

    public static readonly LogManager UsageLogger = new LogManager();

    private static readonly LogManager ExceptionLogger = new LogManager();

    public static readonly ILog Logger = PlatformLogService.GetLogger("CalneVio.Media");

    /// <summary>
    /// Read from the registry once per instance, when it is created, so the three static instances
    /// read it during type initialization and later registry changes are not seen.
    /// </summary>
    private readonly bool _exceptionLogActive =
      Convert.ToBoolean(RegistryManagerMediaSync.GetLoggingValue(LogConstants.EXCEPTION_LOG, 1));

    /// <summary>
    /// Set only when an upload reports success; a failed or thrown upload leaves it false, so a
    /// later call tries again.
    /// </summary>
    private bool _usageDataUploaded;

    [NoThrow]
    public void WriteExceptionToLog(Exception ex, int logId)
    {
      // With the flag on, the chain is written once through ExceptionLogger and again through this
      // instance; both routes end in the same static Logger.
      if (_exceptionLogActive)
      {
        ExceptionLogger.WriteExceptionToLog(ex, logId, true);
      }
      WriteExceptionToLog(ex, logId, true);
    }

    [NoThrow]
    private void WriteExceptionToLog(Exception ex, int logId, bool isOuter)
    {
      // The prefix marks the top exception apart from the inner ones written by the recursive
      // calls.
      var msgTrailer = isOuter ? "EXCEPTION: " : "INNER EXCEPTION: ";
      var stackTrace = GetStackTraceAsEscapedString(ex);
      // A COMException also reports ErrorCode in decimal and in hex, e.g. 255 is written as "255
      // (FF)".
      var comEx = ex as COMException;
      if (comEx != null)
      {
        WriteLogEntry(
          String.Format("{0}{1} -- MESSAGE: {2} -- COM ERROR CODE: {3} ({3:X}) -- STACK: {4}",
            msgTrailer,
            ex.GetType(),
            EscapeNewLines(ex.Message),
            comEx.ErrorCode,
            stackTrace),
          logId,
          false);
      }
      else
      {
        WriteLogEntry(
          String.Format("{0}{1} -- MESSAGE: {2} -- STACK: {3}",
            msgTrailer,
            ex.GetType(),
            EscapeNewLines(ex.Message),
            stackTrace),
          logId,
          false);
      }

      // Recursion walks the whole InnerException chain under the same log id, one entry per
      // exception, outermost first.
      if (ex.InnerException != null)
      {
        WriteExceptionToLog(ex.InnerException, logId, false);
      }
    }

    [NoThrow]
    private static string GetStackTraceAsEscapedString(Exception ex)
    {
      string stackTrace = "No stack trace available.";
      if (ex.StackTrace != null)
      {
        stackTrace = EscapeNewLines(ex.StackTrace);
      }
      return stackTrace;
    }

    [NoThrow]
    private static string EscapeNewLines(string theString)
    {
      // A null message stays null, which String.Format writes as an empty string.
      if (theString == null) return theString;
      // Replacing line breaks keeps each entry on a single line of the log.
      return theString.Replace(Environment.NewLine, LogConstants.LOG_NEWLINE_ESCAPE_CODE);
    }

    [NoThrow]
    public void WriteToLog(int messageCode, params string[] details)
    {
      // GetMsg gives an empty text for unknown codes, so the entry is then just the details.
      var message = GetMsg(messageCode);
      if (details.Length > 0)
      {
        // A single null or empty detail leaves the text unchanged; otherwise the details are
        // appended with no separator, e.g. text "X" with details "a" and "b" gives "Xab".
        if (details.Length > 1 || !String.IsNullOrEmpty(details[0]))
        {
          StringBuilder tempString = new StringBuilder();
          tempString.Append(message);
          foreach (string detail in details)
          {
            tempString.Append(detail);
          }
          message = tempString.ToString();
        }
      }
      WriteLogEntry(message, messageCode, false);
    }

    /// <summary>
    /// Level 1 to 4 map to error, warn, info and debug; any other value, including the 5 produced
    /// for forced or 5xxxx ids, is logged as info.
    /// </summary>
    /// <summary>
    /// The LogLevel form (Torrora.Media.Transport CopyCommandEx): Error to Debug are levels 1 to 4.
    /// </summary>
    public void WriteLogMessageWithId(LogLevel level, int id, string message)
    {
      // A negative id wraps when cast to uint, e.g. -1 becomes 4294967295.
      WriteLogMessageWithId((int) level + 1, (uint) id, message);
    }

    public void WriteLogMessageWithId(int level, uint id, string message)
    {
      switch (level)
      {
        case 1:
          Logger.Error(id, message);
          break;
        case 2:
          Logger.Warn(id, message);
          break;
        case 3:
          Logger.Info(id, message);
          break;
        case 4:
          Logger.Debug(id, message);
          break;
        default:
          Logger.Info(id, message);
          break;
      }
    }

    [NoThrow]
    public void UploadUsageData(object dataObject)
    {
      // Once an upload has succeeded on this instance, later calls return at once.
      if (_usageDataUploaded)
      {
        return;
      }
      try
      {
        // A dataObject that is not a UsageData throws InvalidCastException here, which the catch
        // below logs.
        var usageDataObject = (UsageData) dataObject;
        using (var usageDataSet = CreateUsageDataSet(usageDataObject))
        {
          var destinations = GetUsageDataUrlList();
          var uploader = new
            DataUploader((string[]) destinations.ToArray(typeof (string)));
          // The result becomes the flag and is also logged, e.g. a false return writes "Data
          // communication succeeded: False". Status entries go through FENRETOLogger whichever
          // instance made the call.
          _usageDataUploaded = uploader.Upload(usageDataSet);
          FENRETOLogger.WriteToLog(LogConstants.LOG_ID_USAGE_DATA_UPLOAD_STATUS,
            String.Format("Data communication succeeded: {0}",
              _usageDataUploaded));
          FENRETOLogger.WriteToLog(LogConstants.LOG_ID_USAGE_DATA_UPLOAD_COMPLETE);
        }
      }
      catch (Exception ex)
      {
        // Failures in the cast, building the row, reading the config file or the upload all end
        // here and are logged as a status line plus the exception chain.
        FENRETOLogger.WriteToLog(LogConstants.LOG_ID_USAGE_DATA_UPLOAD_STATUS,
          "Exception thrown while communicating usage data.");
        FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
      }
    }

    [NoThrow]
    private static DataSet CreateUsageDataSet(UsageData data)
    {
      var dataSet = new DataSet("Media Sync Usage Data");
      var table = dataSet.Tables.Add("MediaSyncUsage");
      table.Columns.Add("PIN", Type.GetType("System.String"));
      table.Columns.Add("Time", Type.GetType("System.String"));
      table.Columns.Add("BbModel", Type.GetType("System.String"));
      table.Columns.Add("BbSoftwareVersion", Type.GetType("System.String"));
      table.Columns.Add("IsTorroraUser", Type.GetType("System.String"));
      table.Columns.Add("Product", Type.GetType("System.String"));
      table.Columns.Add("Version", Type.GetType("System.String"));
      table.Columns.Add("VendorId", Type.GetType("System.String"));
      // The PIN is sent as upper-case hex, e.g. 255 becomes "FF".
      var hexPin = string.Format("{0:x}", data.Pin).ToUpper();
      const string isTorroraUser = "n";
      // Only the local date is sent, in year-month-day form, with no time.
      var timestamp = DateTime.Now.ToString("yyyy-MM-dd");
      var installedVersionString = RegistryManager.GetInstalledVersion().ToString();
      // A missing vendor id is sent as "-1".
      var vendorId = data.VendorId == null ? "-1" : data.VendorId.ToString();
      try
      {
        // Values follow the column order above; the iTunes and media sync version values of
        // UsageData are not part of the row.
        table.Rows.Add(hexPin, timestamp, data.Model, data.JavaAppsVersion,
          isTorroraUser, "Win", installedVersionString, vendorId);
      }
      catch (Exception)
      {
        // On a row error the table is disposed and the exception is rethrown to UploadUsageData's
        // catch.
        table.Dispose();
        throw;
      }
      return dataSet;
    }

    /// <summary>
    /// Collects every text node between the TORRORAReportProcessingServers start and end tags; a
    /// missing file or missing element gives an empty list.
    /// </summary>
    private static ArrayList GetUsageDataUrlList()
    {
      var file = new FilePath(Path.Combine(System.Windows.Forms.Application.StartupPath,
        "DataUploaderConfig.xml"));
      var aList = new ArrayList();
      if (file.Exists)
      {
        using (var reader = new XmlTextReader(file.OpenRead()))
        {
          // A null resolver stops the reader from fetching external DTDs or entities.
          reader.XmlResolver = null;
          var insideServerList = false;
          while (reader.Read())
          {
            if (reader.NodeType == XmlNodeType.Element &&
              reader.Name == "TORRORAReportProcessingServers")
            {
              insideServerList = true;
            }
            // Reading stops at the first closing tag, so a second server list later in the file is
            // ignored.
            if (reader.NodeType == XmlNodeType.EndElement &&
              reader.Name == "TORRORAReportProcessingServers")
            {
              break;
            }
            // Only Text nodes are collected; indentation arrives as Whitespace nodes and CDATA as
            // CDATA nodes, so neither is added.
            if (insideServerList && reader.NodeType == XmlNodeType.Text)
            {
              aList.Add(reader.Value);
            }
          }
          reader.Close();
        }
      }
      return aList;
    }

    [NoThrow]
    private static string GetMsg(int intMsgCode)
    {
      // Known message ids map to fixed text; any other id returns this empty string.
      var strMsg = string.Empty;
      if (intMsgCode == LogConstants.LOG_ID_CLOSE_LOG)
      {
        strMsg = LogConstants.LOG_MSG_CLOSE_LOG;
      }
      else if (intMsgCode == LogConstants.LOG_ID_STOP_TRANSFER)
      {
        strMsg = LogConstants.LOG_MSG_STOP_TRANSFER;
      }
      else if (intMsgCode == LogConstants.LOG_ID_FILE_COPY_COMPLETE)
      {
        strMsg = LogConstants.LOG_MSG_FILE_COPY_COMPLETE;
      }
      else if (intMsgCode == LogConstants.LOG_ID_FILE_COPY_DISCONNECTED_ERROR)
      {
        strMsg = LogConstants.LOG_MSG_FILE_COPY_DISCONNECTED_ERROR;
      }
      else if (intMsgCode == LogConstants.LOG_ID_FILE_COPY_NOSPACE_ERROR)
      {
        strMsg = LogConstants.LOG_MSG_FILE_COPY_NOSPACE_ERROR;
      }
      else if (intMsgCode == LogConstants.LOG_ID_FILE_DELETE_COMPLETE)
      {
        strMsg = LogConstants.LOG_MSG_FILE_DELETE_COMPLETE;
      }
      else if (intMsgCode == LogConstants.LOG_ID_FOLDER_DELETE)
      {
        strMsg = LogConstants.LOG_MSG_FOLDER_DELETE;
      }
      else if (intMsgCode == LogConstants.LOG_ID_FOLDER_DELETE_COMPLETE)
      {
        strMsg = LogConstants.LOG_MSG_FOLDER_DELETE_COMPLETE;
      }
      else if (intMsgCode == LogConstants.LOG_ID_LOG_CLEANING_STARTED)
      {
        strMsg = LogConstants.LOG_MSG_LOG_CLEANING_STARTED;
      }
      else if (intMsgCode == LogConstants.LOG_ID_LOG_CLEANING_SUCCESSFUL)
      {
        strMsg = LogConstants.LOG_MSG_LOG_CLEANING_SUCCESSFUL;
      }
      else if (intMsgCode == LogConstants.LOG_ID_LOG_CLEANING_FAILED)
      {
        strMsg = LogConstants.LOG_MSG_LOG_CLEANING_FAILED;
      }
      return strMsg;
    }

    private static void WriteEventLogEntry(string strText, EventLogEntryType logEventType)
    {
      var oLog = new EventLog();
      try
      {
        // Creating an event source needs rights the process may lack; SecurityException and
        // InvalidOperationException are swallowed, and any other exception reaches the caller.
        if (!EventLog.SourceExists(LogConstants.LOG_APP_NAME))
        {
          EventLog.CreateEventSource(LogConstants.LOG_APP_NAME, "Application");
        }
        oLog.Source = LogConstants.LOG_APP_NAME;
        oLog.WriteEntry(strText, logEventType);
      }
      catch (InvalidOperationException)
      {
        // Ignore
      }
      catch (System.Security.SecurityException)
      {
        // Ignore
      }
      finally
      {
        // The EventLog is closed and disposed on every path, including the swallowed failures.
        oLog.Close();
        oLog.Dispose();
      }
    }

    private void WriteLogEntry(string message, int logId, bool forceLogging)
    {
      try
      {
        // Ids map by range: 10001-19999 error, 20001-29999 warn, 30001-39999 info, 40001-49999
        // debug, and 50001-59999 level 5, which is written as info. E.g. 25000 gives warn, while
        // 30000 falls in no range and is written as debug under the invalid-log id.
        int level;
        // Every caller in this class passes false. When it is true, the level is 5 and an id below
        // 0 or from 60000 up is replaced.
        if (forceLogging)
        {
          level = 5;
          if (logId < 0 || logId >= 60000)
          {
            logId = LogConstants.LOG_ID_INVALID_LOG_ID;
          }
        }
        else if (10001 <= logId && logId <= 19999)
        {
          level = 1;
        }
        else if (20001 <= logId && logId <= 29999)
        {
          level = 2;
        }
        else if (30001 <= logId && logId <= 39999)
        {
          level = 3;
        }
        else if (40001 <= logId && logId <= 49999)
        {
          level = 4;
        }
        else if (50001 <= logId && logId <= 59999)
        {
          level = 5;
        }
        else
        {
          level = 4;
          logId = LogConstants.LOG_ID_INVALID_LOG_ID;
        }

        WriteLogMessageWithId(level, (uint) logId, message);
      }
      catch (Exception ex)
      {
        // Any failure, including one from the logger itself, becomes a warning in the Windows
        // event log instead of reaching the caller.
        WriteEventLogEntry(string.Format("{0} - Error in WriteLogEntry={1}",
            LogConstants.LOG_APP_NAME, ex),
          EventLogEntryType.Warning);
      }
    }
  }
}
