/*
 * Gathers diagnostic files into a zip and either mails it or leaves it on disk. Each report gets a
 * Report-{id} folder under the bug report location holding BugReport.xml, two inventory XML files
 * and DesktopLogs.zip. GenerateEmail fills that folder and deletes it only after a successful
 * send. ReportQueuedIssues later rereads any folder left behind and tries again, so the element
 * names written in GenerateEmail must match the ones read there. GenerateZip builds the same kind
 * of archive at a chosen path with no mail step. The static source lists are built once when the
 * type is initialized, so environment variables are read only then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.IO.Packaging;
using System.Diagnostics;

using CalneVio.DiagnosticsReport.ViewModel;

namespace CalneVio.DiagnosticsReport.Model
{
    public static class BugReport
    {
        public const string DesktopExe = "CalneVio.exe";
        public const string BugReportFolderName = "BugReports";
        public const string LogZipFileName = "DesktopLogs.zip";
        public const string BugReportFileName = "BugReport.xml";
        public const string BugReportDirPrefix = "Report-";
        public const string BugReportSourcesFileName = "BugReportSources.xml";
        public const string BugReportAssemblyVersionsFileName = "BugReportAssemblyVersions.xml";

        /// <summary>
        /// The name changes every second, so each local save gets a new timestamped file, for
        /// example GallaVia_Link_2024_01_31_09_05_07.zip.
        /// </summary>
        public static string DesktopLogZipFileName
        {
            get
            {
                return "GallaVia_Link_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".zip";
            }
        }

        /// <summary>
        /// GetEmailReportAddress turns each value into the destination string stored in
        /// BugReport.xml.
        /// </summary>
        public enum ReportDestination
        {
            Self,
            InternalBeta,
            DevelopmentTeam,
            Desktop
        }

        public enum ReportType
        {
            Crash,
            User
        }

        #region Private Fields

        /// <summary>
        /// Each entry gives a folder, a file pattern and a maximum age that is written out as
        /// maxAgeInMinutes. 1*60 is one hour, 24*60 is one day, 7*24*60 = 10080 is one week, and
        /// 365*24*60 is one year. TEMP and WINDIR are read only once, when these static fields are
        /// first initialized.
        /// </summary>
        private static LogFileSource[] _sources =
        {
            new LogFileSource(ConstantFolders.ApplicationData, "environment.xml", 1*24*60),
            new LogFileSource(Environment.GetEnvironmentVariable("TEMP"), "Loader*.log", 2*24*60),
            new LogFileSource(Environment.GetEnvironmentVariable("TEMP"), "GallaVia_10_Desktop_Software*.log", 7*24*60),
            new LogFileSource(Environment.GetEnvironmentVariable("TEMP"), "torrora_usb_install_log*.log", 14*24*60),
            new LogFileSource(Environment.GetEnvironmentVariable("TEMP"), "gallaviancm_log*.log", 14*24*60),
            new LogFileSource(Environment.GetEnvironmentVariable("TEMP"), "ConnectivityRegistryKeys.txt", 1*60),
            new LogFileSource(Environment.GetEnvironmentVariable("TEMP"), "BBLinkIPConfigAllOutput.txt", 1*60),
            new LogFileSource(Environment.GetEnvironmentVariable("TEMP"), "BBLinkRouteOutput.txt", 1*60),
            new LogFileSource(Environment.GetEnvironmentVariable("TEMP"), "BBLinkMSInfo32.nfo", 1*60),
            new LogFileSource(Environment.GetEnvironmentVariable("WINDIR")+"\\inf", "setupapi.dev.log", 7*24*60 ),
            new LogFileSource(Environment.GetEnvironmentVariable("WINDIR"), "setupapi.log", 7*24*60 ),
            new LogFileSource(ConstantFolders.LogFileLocation, "*.log*", 24*60),
            new LogFileSource(ConstantFolders.LogFileLocation, "*.pb", 24*60),
            new LogFileSource(ConstantFolders.PeerToPeerCommonLogLocation, "*.log", 7*24*60),
            new LogFileSource(Path.Combine(ConstantFolders.PeerToPeerCommonLogLocation, "history"), "*.log", 7*24*60),
            new LogFileSource(ConstantFolders.PeerToPeerUserLogLocation, "*.log", 7*24*60),
            new LogFileSource(Path.Combine(ConstantFolders.PeerToPeerUserLogLocation, "history"), "*.log", 7*24*60),
            new LogFileSource(ConstantFolders.TunnelManagerCommonLogLocation, "*.log", 7*24*60),
            new LogFileSource(ConstantFolders.TunnelManagerCommonLogLocation, "*.bugz", 7*24*60),
            new LogFileSource(ConstantFolders.ApplicationData, "DesktopManager.jpg", 24*60),
            new LogFileSource("ngix", "*",  7 * 24 * 60),
            new LogFileSource(ConstantFolders.NgixFolderConfFileLocation, "*",  365 * 24 * 60),
            new LogFileSource(ConstantFolders.NgixConfReportFileLocation, "*",  365 * 24 * 60),
            new LogFileSource(ConstantFolders.IAnywherePath, "*.xml", 2 * 24 * 60),
            new LogFileSource(ConstantFolders.IAnywherePath, "*.html", 2 * 24 * 60),
            new LogFileSource(ConstantFolders.DebugIAnywherePath, "*.xml", 2 * 24 * 60),
            new LogFileSource(ConstantFolders.DebugIAnywherePath, "*.html", 2 * 24 * 60)
        };

        /// <summary>
        /// Static fields initialize in textual order, so this list is built after _sources and
        /// before _crashsources. It is built once per process.
        /// </summary>
        private static List<LogFileSource> _externalcrashsources = GetExternalCrashSources();

        /// <summary>
        /// Crash dumps and stack traces are kept to a one-hour window, so only recent crash output
        /// is gathered.
        /// </summary>
        private static LogFileSource[] _crashsources =
        {
            new LogFileSource(ConstantFolders.ApplicationData, "Desktop*.dmp", 1*60),
            new LogFileSource(ConstantFolders.ApplicationData, "stacktrace.xml", 1*60),
        };

        #endregion

        #region Send Bugreports or Crash Reports

        /// <summary>
        /// A zip request goes to GenerateZip with the given file name. Otherwise the report goes to
        /// GenerateEmail, which is the only path that uses deviceInfo.
        /// </summary>
        public static void ReportIssue(BugReportViewModel vm, bool zipformat, string deviceInfo, string logsFileName)
        {
            if (zipformat)
            {
                GenerateZip(vm, logsFileName);
            }
            else
            {
                GenerateEmail(vm, deviceInfo);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Writes BugReport.xml, a list of the base log sources and a list of assembly versions
        /// into the report folder, and zips them with the collected logs. It then tries to mail the
        /// zip. On failure the folder stays on disk as a queued issue.
        /// </summary>
        public static void GenerateEmail(BugReportViewModel vm, string deviceInfo)
        {
            // Create a BugReports folder to store bug reports and log files
            DirectoryInfo directory = new DirectoryInfo(ConstantFolders.BugReportLocation);

            if (!directory.Exists)
            {
                directory.Create();
            }

            // Create Report-GUID folder to store current bug report and log files
            DirectoryInfo reportDir = new DirectoryInfo(directory + "\\" + BugReportDirPrefix + vm.ReportId);
            if (!reportDir.Exists)
            {
                reportDir.Create();
            }

            string prefix = (vm.Type == BugReport.ReportType.Crash) ? "GallaVia Link Crash Report" : "GallaVia Link Bug Report";

            // Add the desktop version and bundle number to the report subject (if we have the version info)
            if (vm.DesktopVersion != null)
            {
                string bundle = !String.IsNullOrEmpty(vm.BundleNumber) ? String.Format(" Bundle {0}", vm.BundleNumber) : "";
                prefix += string.Format(" [{0}{1}]",
                    vm.DesktopVersion.ToString(),
                    bundle);
            }
            if (!String.IsNullOrEmpty(vm.Source))
            {
                prefix = prefix + String.Format(" - {0}", vm.Source);
            }
            if (!String.IsNullOrEmpty(vm.ReportId))
            {
                prefix = prefix + String.Format(" - {0}", vm.ReportId);
            }

            // Get the email address to send the report
            CalneVio.DiagnosticsReport.Model.BugReport.ReportDestination destType = vm.ReportDestination.DestinationType;
            string emailAddress = GetEmailReportAddress(destType);

            // vm.ReportQualifier is used as a format string: {0} is the executable name, {1} the
            // version or "n/a", and {2} the bundle or "n/a".
            string reportQualifier = String.Format(vm.ReportQualifier,
                                                    DesktopExe,
                                                    (vm.DesktopVersion == null) ? "n/a" :vm.DesktopVersion.ToString(),
                                                    String.IsNullOrEmpty(vm.BundleNumber) ? "n/a" : vm.BundleNumber);
  
            string bugReportDescription = String.Format("{0}{1}{2}",
                                                                 reportQualifier,
                                                                 deviceInfo,
                                                                 vm.UserReport );

            // This XML file is used later when we send the email to mailbody.QueuedIssue

            XDocument doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XComment("Desktop Diagnostics Report"),
                new XElement("bugreport",
                    new XAttribute("version", "1.0"),
                    new XAttribute("id", vm.ReportId),
                    new XElement("type", vm.Type), 
                    new XElement("desktopversion", vm.DesktopVersion ),
                    new XElement("destination", emailAddress),
                    new XElement("subject", prefix),
                    new XElement("description", bugReportDescription)
                    ));

            string zipLogsFileName = string.Format(reportDir.FullName + "\\" + LogZipFileName);
            FileInfo fileLogsInfo = new FileInfo(zipLogsFileName);
            string bugReportXml = string.Format(reportDir.FullName + "\\" + BugReportFileName);
            FileInfo fileInfo = new FileInfo(bugReportXml);
            string sources = string.Format(reportDir.FullName + "\\" + BugReportSourcesFileName);
            FileInfo bugReportSources = new FileInfo(sources);

            string assemblyVersions = string.Format(reportDir.FullName + "\\" + BugReportAssemblyVersionsFileName);
            FileInfo bugReportAssemblyVersions = new FileInfo(assemblyVersions);

            // Saved before any send is attempted, so a failed send leaves a complete
            // BugReport.xml. ReportQueuedIssues reads subject, description and destination back
            // from this file.
            doc.Save(fileInfo.FullName);
            doc = null;

            doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XComment("Desktop Diagnostics Report"),
                new XElement("reportSources")
                    );
            // Only the base _sources are listed here. The external and crash sources are collected
            // but not written to this file.
            foreach (LogFileSource source in _sources)
            {
                doc.Root.Add(new XElement("reportSource",
                    new XAttribute("directoryPath", source.DirectoryPath.FullName),
                    new XAttribute("filenamePattern", source.Pattern),
                    new XAttribute("maxAgeInMinutes", source.MaxAge )
                    ));
            }

            doc.Save(bugReportSources.FullName);
            doc = null;

            doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XComment("Desktop Diagnostics Report"),
                new XElement("assemblies")
                    );
            List<FileVersionInfo> versions = BugReport.GetAssemblyVersions();
            if (versions != null)
            {
                if (versions.Count > 0)
                {
                    string previousFileVersionString = String.Empty;
                    // previousFileVersionString is reset after every entry, so an assembly with no
                    // FileVersion is written with an empty fileVersion instead of the previous
                    // entry's value.
                    foreach (FileVersionInfo versionInfo in versions)
                    {
                        if (versionInfo.FileVersion != null)
                        {
                            previousFileVersionString = versionInfo.FileVersion;
                        }

                        doc.Root.Add(new XElement("assembly",
                            new XAttribute("fileName", versionInfo.FileName),
                            new XAttribute("fileVersion", previousFileVersionString)
                            ));

                        previousFileVersionString = String.Empty;
                    }
                }

                // Saved even when the list is empty, which gives an empty assemblies element.
                doc.Save(bugReportAssemblyVersions.FullName);
            }

            FileInfo[] otherFiles = {
                                        new FileInfo(fileInfo.FullName), // this BugReport.xml file
                                        new FileInfo(bugReportSources.FullName), // BugReportSources.xml file
                                        new FileInfo(bugReportAssemblyVersions.FullName) // BugReportAssemblyVersions.xml file
                                    };

            // Sources are passed in the order base, external, crash. The three XML files are added
            // alongside them, and everything goes into DesktopLogs.zip inside the report folder.
            List<LogFileSource> logSources = new List<LogFileSource>(_sources);
            logSources.AddRange(_externalcrashsources);
            logSources.AddRange(_crashsources);
            LogFileCollector.CollectLogFiles(logSources, otherFiles, fileLogsInfo.FullName);

            bool sent = false;
            // Any exception during sending counts as not sent, so the folder is kept for a later
            // retry.
            try
            {
                sent = SMTPMailer.SendReport(vm.UserInfo, emailAddress, prefix, bugReportDescription, fileLogsInfo.FullName);
            }
            catch (Exception)
            {
                sent = false;
            }

            // The folder is removed only after a successful send. If deletion hits an IOException
            // it is ignored, and the folder is found again by ReportQueuedIssues.
            if (sent)
            {
                try
                {
                    reportDir.Delete(true);
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// Builds the archive without mailing it. The report folder is created, but this method
        /// writes none of the three XML files that it passes to the collector.
        /// </summary>
        public static void GenerateZip(BugReportViewModel vm, String zipLogsFileName = null)
        {
            // Create a BugReports folder to store bug reports and log files
            DirectoryInfo directory = new DirectoryInfo(ConstantFolders.BugReportLocation);

            if (!directory.Exists)
            {
                directory.Create();
            }

            // Create Report-GUID folder to store current bug report and log files
            DirectoryInfo reportDir = new DirectoryInfo(directory + "\\" + BugReportDirPrefix + vm.ReportId);
            if (!reportDir.Exists)
            {
                reportDir.Create();
            }

            // With no name given, the zip goes to the desktop folder under a time-stamped name, so
            // repeated saves do not overwrite each other unless they fall in the same second.
            if (zipLogsFileName == null)
            {
                zipLogsFileName = ConstantFolders.DesktopLocation + "\\" + DesktopLogZipFileName;
            }
            FileInfo fileLogsInfo = new FileInfo(String.Format(zipLogsFileName));
            String bugReportXml = string.Format(reportDir.FullName + "\\" + BugReportFileName);
            FileInfo fileInfo = new FileInfo(bugReportXml);
            String sources = string.Format(reportDir.FullName + "\\" + BugReportSourcesFileName);
            FileInfo bugReportSources = new FileInfo(sources);

            String assemblyVersions = string.Format(reportDir.FullName + "\\" + BugReportAssemblyVersionsFileName);
            FileInfo bugReportAssemblyVersions = new FileInfo(assemblyVersions);

            FileInfo[] otherFiles = {
                                        new FileInfo(fileInfo.FullName), // BugReport.xml file
                                        new FileInfo(bugReportSources.FullName), // BugReportSources.xml file
                                        new FileInfo(bugReportAssemblyVersions.FullName) // BugReportAssemblyVersions.xml file
                                    };

            List<LogFileSource> logSources = new List<LogFileSource>(_sources);
            logSources.AddRange(_externalcrashsources);
            logSources.AddRange(_crashsources);
            LogFileCollector.CollectLogFiles(logSources, otherFiles, fileLogsInfo.FullName);
        }

        /// <summary>
        /// Retries every Report-* folder left by earlier runs. A folder is deleted when its XML
        /// cannot be read, when it has no zip, or when the resend succeeds. It is kept only when a
        /// zip exists and sending fails.
        /// </summary>
        public static void ReportQueuedIssues(TorroraUserInformation userInfo)
        {
            DirectoryInfo directory = new DirectoryInfo(ConstantFolders.BugReportLocation);

            DirectoryInfo[] issues = null;
            try
            {
                // A missing bug report folder raises DirectoryNotFoundException, which is an
                // IOException, so it ends here with nothing to send.
                issues = directory.GetDirectories(BugReportDirPrefix + "*", SearchOption.TopDirectoryOnly);
            }
            catch (IOException) { }
            

            if (issues == null)
            {
                return;
            }

            foreach (DirectoryInfo issue in issues)
            {
                // if we fail, assume corruption, delete and move on.
                bool delete = true;

                XDocument doc = null;
                try
                {
                    doc = XDocument.Load(issue.FullName + "\\" + BugReportFileName);
                }
                catch (IOException)
                {
                    delete = true;
                }
                catch (XmlException)
                {
                    delete = true;
                }

                // A failed load leaves doc null, so this folder skips sending and is deleted as
                // corrupt.
                XElement bugReportElement = doc != null ? doc.Element("bugreport") : null;

                if (bugReportElement != null)
                {
                    #region Email

                    // email information
                    XElement subjectElement = bugReportElement.Element("subject");
                    XElement descriptionElement = bugReportElement.Element("description");
                    XElement destinationElement = bugReportElement.Element("destination");

                    string subject = (subjectElement != null) ? subjectElement.Value : "";
                    string body = (descriptionElement != null) ? descriptionElement.Value : "";
                    string destination = (destinationElement != null) ? destinationElement.Value : "";

                    FileInfo fileLogsInfo = new FileInfo(string.Format(issue.FullName + "\\" + LogZipFileName));
                    // With no zip present, delete stays true and the folder is discarded. With a
                    // zip, the folder survives only when sending fails.
                    if (fileLogsInfo.Exists)
                    {
                        bool sent = false;
                        try
                        {
                            sent = SMTPMailer.SendReport(userInfo, destination, subject, body, fileLogsInfo.FullName);
                        }
                        catch (Exception)
                        {
                            sent = false;
                        }
                        delete = sent;
                    }
                    #endregion
                }

                // An IOException on delete is ignored. The folder stays and is retried on the next
                // run.
                if (delete)
                {
                    try
                    {
                        issue.Delete(true);
                    }
                    catch (IOException) { }
                }
            }
        }

        /// <summary>
        /// InternalBeta maps to a fixed mailbox and Desktop to the literal "desktop".
        /// DevelopmentTeam, Self and any unlisted value give an empty string.
        /// </summary>
        private static string GetEmailReportAddress(ReportDestination destType)
        {
            string emailAddress = "";
            switch (destType)
            {
                case ReportDestination.InternalBeta:
                {
                    emailAddress = "BugReport@diagnostics.example";
                    break;
                }

                case ReportDestination.DevelopmentTeam:
                {
                    emailAddress = "";
                    break;
                }

                case ReportDestination.Self:
                {
                    emailAddress = "";
                    break;
                }

                case ReportDestination.Desktop:
                {
                    emailAddress = "desktop";
                    break;
                }
            }

            return emailAddress;
        }

        public static Version GetDesktopExeVersion()
        {
            Version version = null;
            // CodeBase is a URI. LocalPath turns it into a file path, so the executable is looked
            // for beside this assembly.
            Uri url = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            string path = System.IO.Path.GetDirectoryName(url.LocalPath);
            path = path + "\\" + BugReport.DesktopExe;

            try
            {
                // GetAssemblyName reads the version from the file's metadata. Any failure, such as
                // a missing file, returns null.
                version = System.Reflection.AssemblyName.GetAssemblyName(path).Version;
            }
            catch (Exception)
            {
            }

            return version;
        }

        public static bool IsDesktopVersionOkForBetaReport(Version desktopVersion)
        {
            if (desktopVersion == null)
            {
                return true;
            }
            if (desktopVersion.Major == 0)
            {
                return false;
            }
            // version checks against revision
            if (desktopVersion.MinorRevision == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an empty string when the registry key or subkey is missing or reading it fails.
        /// </summary>
        public static String GetDesktopBundleNumber()
        {
            String bundle = "";
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Research In Motion\\Common\\Installations");
                if (key != null)
                {
                    Microsoft.Win32.RegistryKey tkey = key.OpenSubKey("Desktop 10");
                    if (tkey != null)
                    {
                        // A missing BundleNumber value defaults to 0, giving "0". A value that is
                        // not an int fails the cast, and the catch returns an empty string.
                        bundle = ((int)tkey.GetValue("BundleNumber", 0)).ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return bundle;
        }

        /// <summary>
        /// Collects version information for every dll and exe beneath this assembly's folder, then
        /// adds those beneath the directory part of the shared common files path. Files whose
        /// version cannot be read are skipped. The list returned is never null, though it can be
        /// empty.
        /// </summary>
        public static List<FileVersionInfo> GetAssemblyVersions()
        {
            // 1. in the same directory as this assembly (DiagnosticsReport.exe)
            Uri url = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);

            DirectoryInfo directory = new DirectoryInfo(Path.GetDirectoryName(url.LocalPath));

            FileInfo[] files = null;
            FileInfo[] filesShared = null;
            FileInfo[] filesSharedExe = null;

            FileInfo[] filesSub = null;
            FileInfo[] filesSubExe = null;

            // dlls and exes
            try
            {
                filesSub = directory.GetFiles("*.dll", SearchOption.AllDirectories);
                filesSubExe = directory.GetFiles("*.exe", SearchOption.AllDirectories);
                
                // The combined array holds the dlls first, then the exes.
                files = new FileInfo[filesSub.Length + filesSubExe.Length];

                filesSub.CopyTo(files, 0);
                filesSubExe.CopyTo(files, filesSub.Length);
            }
            catch (IOException) { }
            
                

            // 2. Check the shared 32bit common files folder of the vendor and the folders beneath it.
            directory = new DirectoryInfo(Path.GetDirectoryName(ConstantFolders.CommonProgramFilesTORRORA));
            try
            {
                filesSharedExe = directory.GetFiles("*.dll", SearchOption.AllDirectories);
                filesShared = directory.GetFiles("*.exe", SearchOption.AllDirectories);

                // The local files come first, followed by the two shared result arrays in the
                // order they were fetched.
                filesSub = new FileInfo[files.Length + filesSharedExe.Length + filesShared.Length];

                files.CopyTo(filesSub, 0);
                filesSharedExe.CopyTo(filesSub, files.Length);
                filesShared.CopyTo(filesSub, (files.Length + filesSharedExe.Length));
            }
            catch (IOException)
            {
                // When the shared folder cannot be listed, the result falls back to the local
                // files alone.
                filesSub = files;
            }
            
            
            List<FileVersionInfo> fileVersions = new List<FileVersionInfo>();
            if (filesSub != null)
            {
                FileVersionInfo version;
                foreach (FileInfo info in filesSub)
                {
                    try
                    {
                        version = FileVersionInfo.GetVersionInfo(info.FullName);
                        fileVersions.Add(version);
                    }
                    catch (Exception)
                    { 
                    }                  
                }
            }
                

            return fileVersions;
        }

        /// <summary>
        /// age is 1*30*24*60 = 43200 minutes, about 30 days. Three components contribute up to six
        /// sources each, so up to 18 in all.
        /// </summary>
        public static List<LogFileSource> GetExternalCrashSources()
        {
            const int age = 1 * 30*24*60;

            List<LogFileSource> allsources = new List<LogFileSource>();

            allsources.AddRange(GetExternalComponentCrashSources("TORRORADeviceManager", "TorroraDeviceManager", age));
            allsources.AddRange(GetExternalComponentCrashSources("AppLoader", "Loader", age));
            allsources.AddRange(GetExternalComponentCrashSources("Tunnel Manager", "PeerManager", age));
            return allsources;
        }

        /// <summary>
        /// For process "Loader" the patterns are Loader_CRASH.DMP and Loader_ERRORLOG.TXT. Each of
        /// TEMP, CommonProgramFiles and CommonProgramFiles(x86) that is set adds both patterns,
        /// which gives zero to six sources.
        /// </summary>
        public static List<LogFileSource> GetExternalComponentCrashSources(string commonPathFolder, string process, int age)
        {
            string crash  = process + "_CRASH.DMP";
            string error = process + "_ERRORLOG.TXT";
            List<LogFileSource> sources = new List<LogFileSource>();
            string path = GetEnvironmentVariable("TEMP");
            if (!string.IsNullOrEmpty(path))
            {
                sources.Add(new LogFileSource(path, crash, age));
                sources.Add(new LogFileSource(path, error, age));
            }
            path = GetEnvironmentVariable("CommonProgramFiles");
            if (!string.IsNullOrEmpty(path))
            {
                sources.Add(new LogFileSource(Path.Combine(path,"Research In Motion", commonPathFolder), crash, age));
                sources.Add(new LogFileSource(Path.Combine(path,"Research In Motion", commonPathFolder), error, age));
            }
            path = GetEnvironmentVariable("CommonProgramFiles(x86)");
            if (!string.IsNullOrEmpty(path))
            {
                sources.Add(new LogFileSource(Path.Combine(path,"Research In Motion", commonPathFolder), crash, age));
                sources.Add(new LogFileSource(Path.Combine(path,"Research In Motion", commonPathFolder), error, age));
            }
            return sources;
        }

        /// <summary>
        /// Any exception from the lookup is swallowed and gives null, which callers treat the same
        /// as an unset variable.
        /// </summary>
        private static string GetEnvironmentVariable(string environmentSetting)
        {
            string foundPath = null;

            try
            {
                foundPath = Environment.GetEnvironmentVariable(environmentSetting);
            }
            catch
            {
            }

            return foundPath;
        }

        #endregion
    }
}
