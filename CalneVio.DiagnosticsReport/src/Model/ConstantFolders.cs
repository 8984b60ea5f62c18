/*
 * Builds the fixed folder paths that the diagnostics report reads logs from and writes reports to.
 * Each static readonly field is assembled once with String.Format from a special folder or
 * environment variable plus the constant folder names. Several fields read earlier fields:
 * LogFileLocation reads LocalApplicationData, BugReportLocation reads ApplicationData, and
 * PeerToPeerUserLogLocation reads LogFileLocation. Because static fields initialize in text order,
 * the order of declarations matters. BugReport uses these values as log source directories, as the
 * folder for queued reports and as the default place to save an archive.
 */
using System;
using System.IO;

namespace CalneVio.DiagnosticsReport.Model
{
    /// <summary>
    /// Per-user and machine-wide paths for the desktop product, computed once when the class is
    /// first used.
    /// </summary>
    public static class ConstantFolders
    {
        /// <summary>
        /// These three names form the middle of the per-user and machine-wide paths below. Renaming
        /// one moves every path built from it, so existing logs and queued reports would no longer
        /// be found at the new location.
        /// </summary>
        private const string WorkstationTorroraFolderName = "ZalroLia";
        private const string WorkstationProductFolderName = "GallaVia Desktop";
        private const string WorkstationCommonFolderName = "GallaVia Desktop";

        /// <summary>
        /// Public folder and file names that are joined into the paths below. BugReportLocation is
        /// built from this class's BugReportFolderName, not from BugReport's constant of the same
        /// value, so a change to one name does not change the other.
        /// </summary>
        public const string ModulesFolderName = "Modules";
        public const string DeviceCharacteristicsDataFolderName = "DeviceData";
        public const string LogFolderName = "Logs";
        public const string PeerToPeerFolderName = "PeerToPeer";
        public const string TunnelManagerFolderName = "Tunnel Manager";
        public const string BackupSubFolderName = "GallaVia";
        public const string BugReportFolderName = "BugReports";
        public const string RemoteAccessReportFolderName = "RemoteAccess";
        public const string NgixReportFolderName = "ngix";
        public const string ConfReportFolderName = "conf";
        public const string NgixFolderConfFileName = "folder_config.xml";
        public const string NgixConfReportFileName = "nginx.xml";

        /// <summary>
        /// Format arguments start at index 1 because {0} is reused as the separator; for example
        /// {1}\{2}\{3} gives &lt;LocalAppData&gt;\ZalroLia\GallaVia Desktop.
        /// </summary>
        public static readonly string LocalApplicationData = String.Format("{1}{0}{2}{0}{3}",
                                                                       "\\",
                                                                       Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                       WorkstationTorroraFolderName,
                                                                       WorkstationProductFolderName);

        /// <summary>
        /// Built the same way as LocalApplicationData but from the roaming AppData folder.
        /// BugReport reads environment.xml, DesktopManager.jpg, the Desktop*.dmp dumps and
        /// stacktrace.xml from this folder.
        /// </summary>
        public static readonly string ApplicationData  = String.Format("{1}{0}{2}{0}{3}",
                                                                       "\\",
                                                                       Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                       WorkstationTorroraFolderName,
                                                                       WorkstationProductFolderName);

        /// <summary>
        /// This field relies on LocalApplicationData already being set. If it were declared above
        /// that field, it would read null, and Format would turn the null into an empty string,
        /// giving a bare "\Logs" path. The PeerToPeerUserLogLocation path derived from it would
        /// move the same way.
        /// </summary>
        public static readonly string LogFileLocation = String.Format("{1}{0}{2}",
                                                                        "\\",
                                                                        LocalApplicationData,
                                                                        LogFolderName);

        /// <summary>
        /// Queued reports live under roaming application data, not local, so the queue is at
        /// &lt;AppData&gt;\ZalroLia\GallaVia Desktop\BugReports.
        /// </summary>
        public static readonly string BugReportLocation = String.Format("{1}{0}{2}",
                                                                        "\\",
                                                                        ApplicationData,
                                                                        BugReportFolderName);

        /// <summary>
        /// Joins four parts with backslashes, giving
        /// &lt;LocalAppData&gt;\&lt;vendor&gt;\&lt;product&gt;\RemoteAccess\ngix\Logs.
        /// </summary>
        public static readonly string NgixFileLocation = String.Format("{1}{0}{2}{0}{3}{0}{4}",
                                                                       "\\",
                                                                       LocalApplicationData,
                                                                       RemoteAccessReportFolderName,
                                                                       NgixReportFolderName,
                                                                       LogFolderName);

        /// <summary>
        /// These two values are full file paths, yet they are used as directory paths in the source
        /// list.
        /// </summary>
        public static readonly string NgixFolderConfFileLocation  = String.Format("{1}{0}{2}{0}{3}{0}{4}",
                                                                       "\\",
                                                                        LocalApplicationData,
                                                                       RemoteAccessReportFolderName,
                                                                       NgixReportFolderName,
                                                                       NgixFolderConfFileName);

        /// <summary>
        /// Uses the same base path as the field above but ends in nginx.xml. BugReport collects
        /// everything under it with a one-year age limit.
        /// </summary>
        public static readonly string NgixConfReportFileLocation  = String.Format("{1}{0}{2}{0}{3}{0}{4}",
                                                                       "\\",
                                                                       LocalApplicationData,
                                                                       RemoteAccessReportFolderName,
                                                                       NgixReportFolderName,
                                                                       NgixConfReportFileName);

        /// <summary>
        /// IAnywherePath and DebugIAnywherePath differ only in the SDK folder segment. BugReport
        /// collects .xml and .html files from both folders, with a two-day age limit.
        /// </summary>
        public static readonly string IAnywherePath  = String.Format("{1}{0}{2}{0}{3}{0}{4}",
                                                                       "\\",
                                                                       LocalApplicationData,
                                                                       "XCPCSync.OEM",
                                                                       "SyncSDK.209.604",
                                                                       "Log");

        public static readonly string DebugIAnywherePath  = String.Format("{1}{0}{2}{0}{3}{0}{4}",
                                                                       "\\",
                                                                       LocalApplicationData,
                                                                       "XCPCSync.OEM",
                                                                       "SyncSDK.209.603",
                                                                       "Log");

        /// <summary>
        /// If allusersprofile is unset, Format inserts an empty string and the result becomes a
        /// path rooted at "\".
        /// </summary>
        public static readonly string PeerToPeerCommonLogLocation = String.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}",
                                                                        "\\",
                                                                        Environment.GetEnvironmentVariable("allusersprofile"),
                                                                        WorkstationTorroraFolderName,
                                                                        WorkstationProductFolderName,
                                                                        LogFolderName,
                                                                        PeerToPeerFolderName);

        /// <summary>
        /// Per-user peer-to-peer logs sit under the user's log folder, for example
        /// &lt;LocalAppData&gt;\&lt;vendor&gt;\&lt;product&gt;\Logs\PeerToPeer. BugReport also
        /// reads the history subfolder beneath this path.
        /// </summary>
        public static readonly string PeerToPeerUserLogLocation = String.Format("{1}{0}{2}",
                                                                        "\\",
                                                                        LogFileLocation,
                                                                        PeerToPeerFolderName);

        /// <summary>
        /// Unlike PeerToPeerCommonLogLocation, this path has no product or Logs segment: it is
        /// &lt;allusersprofile&gt;\&lt;vendor&gt;\Tunnel Manager. When allusersprofile is unset,
        /// the result is rooted at "\" in the same way. BugReport reads both .log and .bugz files
        /// from here.
        /// </summary>
        public static readonly string TunnelManagerCommonLogLocation = String.Format("{1}{0}{2}{0}{3}",
                                                                        "\\",
                                                                        Environment.GetEnvironmentVariable("allusersprofile"),
                                                                        WorkstationTorroraFolderName,
                                                                        TunnelManagerFolderName);

        /// <summary>
        /// The x86 Program Files path is preferred on 64-bit Windows. The common files folder name
        /// is taken from the current process's view, and the trailing backslash makes
        /// GetDirectoryName return this folder itself.
        /// </summary>
        public static readonly string CommonProgramFilesTORRORA = String.Format(@"{0}\{1}\{2}\",
                Environment.GetEnvironmentVariable("PROGRAMFILES(X86)") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles)).Name,
                WorkstationTorroraFolderName); 

        /// <summary>
        /// When GenerateZip gets no file name, it joins this folder with the timestamped archive
        /// name, so each save lands directly on the user's desktop.
        /// </summary>
        public static readonly string DesktopLocation = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
    }
}
