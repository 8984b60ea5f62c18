/*
 * Installs a process-wide handler for unhandled exceptions and launches an external diagnostics
 * report executable that sits next to the running main module. InitializeDesktopDiagnosticReporter
 * has to run first: it stores the reporter path, may start the reporter to flush its queue, wires
 * a command that toggles extra log gathering, and subscribes to AppDomain.UnhandledException. On a
 * fatal exception the handler logs the whole exception chain and writes a minidump. When internal
 * logs are enabled, it also launches a crash report. Before starting the reporter, a launch
 * gathers registry and network output into TEMP, plus environment.xml, an optional stacktrace.xml
 * and a screenshot under application data, all tied to one new GUID.
 */
namespace CalneVio.Common.Utils
{
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Xml.Linq;
    using Torrora.Common.Filesystem;
    using CalneVio.Common.Commands;
    using CalneVio.Common.Constants;
    using CalneVio.Common.Extensions;
    using CalneVio.Common.Logger;
    using CalneVio.Common.Resources;
    using CalneVio.Services.Logging;
    using Torrora.Common.Utilities;
   
    using Microsoft.Win32;
    using ApplicationCommands = CalneVio.Common.Commands.ApplicationCommands;
    using LogService = CalneVio.Common.Logger.LogService;

    #endregion

    public static class DesktopDiagnosticsReporter
    {
        private static string _diagnosticReporterKeyGestureText = string.Empty;
        /// <summary>
        /// Stays null unless InitializeDesktopDiagnosticReporter finds the reporter executable, and
        /// while null every LaunchDesktopDiagnosticReporter call returns at once.
        /// </summary>
        private static IFilePath _desktopDrFilePath;
        /// <summary>
        /// When true, GatherConnectivityInformation runs msinfo32 and waits for it; when false, it
        /// deletes any existing .nfo file instead.
        /// </summary>
        private static bool _extraLogInfoEnabled;

        public static void InitializeDesktopDiagnosticReporter()
        {
            // MainModule gives the path of the running executable, and the reporter is looked for
            // in that same directory.
            var desktopFileInfo = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);

            IFilePath drPathCandidate = new FolderPath(desktopFileInfo.Directory.ToString()).Combine<IFilePath>("CalneVio.DiagnosticsReport.exe");
            if (drPathCandidate.Exists)
            {
                _desktopDrFilePath = drPathCandidate;

                // Flush the queue to remove any active bugs. Don't want to spawn
                // a Desktop DR process here if we're going to be crashing anyway.
                if (RegistryManager.DesktopPolicyBase.InternalLogsEnabled)
                {
                    // The flush run is started and not waited for; it happens only when the
                    // reporter exists and internal logs are enabled.
                    var flushStartInfo = new ProcessStartInfo { FileName = _desktopDrFilePath.OriginalPath, Arguments = "/flushqueueonly" };
                    new Process { StartInfo = flushStartInfo }.Start();
                }
            }

            // Each execution flips the flag and ignores the parameter, so running the command
            // twice restores the previous state.
            ApplicationCommands.GatherExtraLogInfo = new CommandBase(p => _extraLogInfoEnabled = !_extraLogInfoEnabled);

            // ThrowException keeps exceptions on Windows Forms threads from going to
            // Application.ThreadException, so they reach the AppDomain handler subscribed below;
            // the call must come before any Forms control is created, or it throws.
            System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = (Exception)e.ExceptionObject;

            LogService.Logger.Fatal("Fatal Application Error", exception);
            PlatformLogService.ExceptionLogger.Fatal("Fatal Error", exception);

            // Each inner level is logged to both loggers, outermost first, so an exception
            // wrapping one that wraps a third yields three pairs of Fatal entries.
            for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                LogService.Logger.Fatal("Fatal Application Error - Inner Exception", inner);
                PlatformLogService.ExceptionLogger.Fatal("Fatal Error - Inner Exception", inner);
            }

            // Write a minidump for the benefit of internal builds
            string minidumpFilename = ConstantFolders.ApplicationData.Combine<IFilePath>("DesktopCrash.dmp").OriginalPath;
            // The dump is written for every unhandled exception, independent of the policy check
            // below.
            ProcessDump.WriteMiniDump(minidumpFilename);

            // No log file or device info is passed, so the argument string becomes "/crashreport
            // /id <guid>", followed by a /source switch when the base exception has a Source.
            if (RegistryManager.DesktopPolicyBase.InternalLogsEnabled)
            {
                // Launch a DR if we have this build
                LaunchDesktopDiagnosticReporter(true, null, null, exception);
            }
        }

        public static string DiagnosticReporterKeyGestureText
        {
            get { return _diagnosticReporterKeyGestureText; }
            set { _diagnosticReporterKeyGestureText = value; }
        }

        /// <summary>
        /// Builds the reporter command line in the fixed order mode switch, optional /logreport and
        /// /deviceInfo, /id, optional /source, and writes the side files before starting the
        /// process. For example, a bug report with log file a"b.log and no device info gives:
        /// /bugreport /logreport "a\"b.log" /id &lt;guid&gt;.
        /// </summary>
        public static void LaunchDesktopDiagnosticReporter(bool crashReport, string logFileName, string deviceInfo, Exception e)
        {
            // Without a reporter path nothing is gathered or written, and no process starts.
            if (_desktopDrFilePath == null)
            {
                return;
            }

            var startInfo = new Process();
            startInfo.StartInfo.FileName = _desktopDrFilePath.OriginalPath;

            // Construct the argument list
            string args = crashReport ? "/crashreport " : "/bugreport ";
            // Embedded quotes become backslash-quote so the value stays one quoted argument; a
            // null value drops the switch entirely.
            args += logFileName != null ? string.Format("/logreport \"{0}\" ", logFileName.Replace("\"", "\\\"")) : "";
            args += deviceInfo != null ? string.Format("/deviceInfo \"{0}\" ", deviceInfo.Replace("\"", "\\\"")) : "";
            startInfo.StartInfo.Arguments = args;

            // Generate Bug ID
            string id = Guid.NewGuid().ToString();
            // The same id goes into environment.xml and stacktrace.xml below, tying the report's
            // files together.
            startInfo.StartInfo.Arguments += "/id " + id;

            // These steps run synchronously on the calling thread before Start, so the files exist
            // when the reporter runs; the msinfo32 wait and the dispatcher call can block here.
            GatherConnectivityInformation();

            EnvironmentReport(id);

            CaptureMainWindowScreenShot();

            var frameName = string.Empty;
            // GetBaseException returns the innermost exception, whose Source becomes the /source
            // value; bug reports and crashes without an exception skip both this and
            // stacktrace.xml.
            if (crashReport && e != null)
            {
                // extract the source from the exception
                frameName = e.GetBaseException().Source;

                // process the exception and save it somewhere
                ProcessCrashException(e, id);
            }

            if (!string.IsNullOrEmpty(frameName))
            {
                startInfo.StartInfo.Arguments += string.Format(" /source \"{0}\"", frameName);
            }

            // Launch the DiagnosticsReport
            if (startInfo != null)
            {
                startInfo.Start();
            }
        }

        private static void GatherConnectivityInformation()
        {
            // A key that does not exist on the machine is skipped.
            var regKeyPaths = new[]
                {
                    @"SYSTEM\CurrentControlSet\services\Winsock", 
                    @"SYSTEM\CurrentControlSet\services\Winsock2",
                    @"SYSTEM\CurrentControlSet\services\Tcpip\Parameters",
                    @"SYSTEM\CurrentControlSet\services\TorroraUsb\Parameters"
                };

            // The file lives in the directory named by the TEMP variable and is overwritten on
            // each call.
            using (var registryOutputStreamWriter = new StreamWriter(string.Format(@"{0}\ConnectivityRegistryKeys.txt", Environment.GetEnvironmentVariable("TEMP"))))
            {
                foreach (string path in regKeyPaths)
                {
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(path))
                    {
                        if (regKey == null)
                        {
                            continue;
                        }

                        var regKeyValueNames = regKey.GetValueNames();

                        // Each value is written as one line; Convert.ToString renders numbers as
                        // text but array values such as binary data only as their type name.
                        var regKeysHash = regKeyValueNames.ToDictionary(name => name, regKey.GetValue);

                        foreach (string regName in regKeysHash.Keys)
                        {
                            object regValue;
                            regKeysHash.TryGetValue(regName, out regValue);
                            registryOutputStreamWriter.WriteLine(string.Format(@"Registry Key: HKEY_LOCAL_MACHINE\{0}\{1} Value: {2}", path, regName, Convert.ToString(regValue)));
                        }
                    }
                }
            }
            using (var ipConfigProcess = new Process())
            {
                // Standard output is redirected, and ReadToEnd blocks until ipconfig closes it;
                // the file is written only if the process started.
                if (InitializeConnectivityInfoGatheringProcess(ipConfigProcess, "ipconfig", "/all", true))
                {
                    using (StreamWriter ipConfigStreamWriter = new StreamWriter(string.Format(@"{0}\BBLinkIPConfigAllOutput.txt", Environment.GetEnvironmentVariable("TEMP"))))
                    {
                        ipConfigStreamWriter.Write(ipConfigProcess.StandardOutput.ReadToEnd());
                    }
                }

                using (var routePrintProcess = new Process())
                {
                    // Same pattern as ipconfig: route PRINT output goes to its own TEMP file, and
                    // nothing is written if the process fails to start.
                    if (InitializeConnectivityInfoGatheringProcess(routePrintProcess, "route", "PRINT", true))
                    {
                        using (StreamWriter routePrintStreamWriter = new StreamWriter(string.Format(@"{0}\BBLinkRouteOutput.txt", Environment.GetEnvironmentVariable("TEMP"))))
                        {
                            routePrintStreamWriter.Write(routePrintProcess.StandardOutput.ReadToEnd());
                        }
                    }
                }

                string msInfoCompleteFilePath = string.Format(@"{0}\BBLinkMSInfo32.nfo", Environment.GetEnvironmentVariable("TEMP"));
                {
                    // msinfo32 writes the .nfo itself, so output is not redirected and WaitForExit
                    // blocks until the file is complete.
                    if (_extraLogInfoEnabled)
                    {
                        using (var msInfoProcess = new Process())
                        {
                            string msInfoArguments = "/nfo \"" + msInfoCompleteFilePath + "\"";

                            if (InitializeConnectivityInfoGatheringProcess(msInfoProcess, "msinfo32", msInfoArguments, false))
                            {
                                msInfoProcess.WaitForExit();
                            }
                        }
                    }
                    else if (File.Exists(msInfoCompleteFilePath))
                    {
                        // Deleting the file means no .nfo from an earlier run is left in TEMP when
                        // extra gathering is off.
                        File.Delete(msInfoCompleteFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// UseShellExecute must be false for redirection to work. Any failure to start, such as a
        /// missing executable, is logged at Info level and returns false so the caller skips
        /// reading output. True means only that Start did not throw.
        /// </summary>
        private static bool InitializeConnectivityInfoGatheringProcess(Process process, string fileName, string arguments, bool redirectStandardOutput)
        {
            bool processStarted = true;
            try
            {
                process.StartInfo.FileName = fileName;
                process.StartInfo.RedirectStandardOutput = redirectStandardOutput;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.Arguments = arguments;
                process.Start();
            }
            catch (Exception ex)
            {
                LogService.Logger.Info("Unable to start the external process", ex);
                processStarted = false;
            }

            return processStarted;
        }

        /// <summary>
        /// Recurses through InnerException; a null exception yields an empty element, so the
        /// innermost innerexception element is always empty. Frame offsets are written in hex, for
        /// example IL offset 26 becomes "1A".
        /// </summary>
        private static XElement ExceptionElement(string elementname, Exception e)
        {
            if (e == null)
            {
                return new XElement(elementname);
            }

            var stackTrace = new StackTrace(e);
            var frames = stackTrace.GetFrames();

            // A frame whose method has no ReflectedType, such as a dynamic method, gets an empty
            // type attribute.
            return new XElement(elementname,
                  new XAttribute("type", e.GetType().FullName),
                  new XAttribute("source", e.Source ?? string.Empty),
                  new XAttribute("message", e.Message),
                  ExceptionElement("innerexception", e.InnerException),
                  new XElement("stacktrace",
                               from frame in frames ?? new StackFrame[0]
                               let method = frame.GetMethod()
                               select new XElement("module",
                                      new XAttribute("module", method != null ? method.Module.Name : string.Empty),
                                      new XAttribute("type", method != null && method.ReflectedType != null ? method.ReflectedType.FullName ?? string.Empty : string.Empty),
                                      new XAttribute("method", method != null ? method.Name : string.Empty),
                                      new XAttribute("offset", frame.GetILOffset().ToString("X")))));
        }

        private static void ProcessCrashException(Exception e, string bugid)
        {
            var stackTrace = new StackTrace(e);
            var frames = stackTrace.GetFrames();

            // Only exceptions with frames produce stacktrace.xml, which is overwritten in
            // application data on each crash report.
            if (frames != null)
            {
                XDocument doc = new XDocument(
                   new XDeclaration("1.0", "utf-8", "yes"),
                   new XComment("Desktop Unhandled Exception Report"),
                   new XElement("exceptionreport", new XAttribute("id", bugid), EnvironmentElement(),
                       ExceptionElement("exception", e))
                   );

                doc.Save(ConstantFolders.ApplicationData.Combine<IFilePath>("stacktrace.xml").OriginalPath);
            }
        }

        private static XElement ComponentElement(Utilities.InstalledComponents component)
        {
            // The component's enum name is the name attribute; the version attribute is added only
            // when GetFileInfo returns non-null.
            XElement c = new XElement("component", new XAttribute("name", component.ToString()));

            string version = Utilities.GetFileInfo(component);
            if (version != null)
            {
                c.SetAttributeValue("version", version);
            }

            return c;
        }

        /// <summary>
        /// Shared by environment.xml and stacktrace.xml: the executing assembly's version, the main
        /// module path, OS and CLR versions, and six listed components.
        /// </summary>
        private static XElement EnvironmentElement()
        {
            return new XElement("environment",
                         new XElement("GallaViaLink.exe",
                             new XAttribute("version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version),
                             new XAttribute("path", Process.GetCurrentProcess().MainModule.FileName)
                         ),
                         new XElement("os", new XAttribute("version", Environment.OSVersion.VersionString)),
                         new XElement("clr", new XAttribute("version", Environment.Version)),
                         new XElement("components",
                             ComponentElement(Utilities.InstalledComponents.COMPONENT_RIMDEVICEMANAGER),
                             ComponentElement(Utilities.InstalledComponents.COMPONENT_LOADER),
                             ComponentElement(Utilities.InstalledComponents.COMPONENT_BBDEVMGR),
                             ComponentElement(Utilities.InstalledComponents.COMPONENT_USBDRIVER),
                             ComponentElement(Utilities.InstalledComponents.COMPONENT_USBSERIALDRIVER),
                             ComponentElement(Utilities.InstalledComponents.COMPONENT_TABLETDRIVER)
                         )
                     );
        }

        private static void EnvironmentReport(string bugid)
        {
            XDocument doc = new XDocument(
                             new XDeclaration("1.0", "utf-8", "yes"),
                             new XComment("Desktop Environment Report"),
                             new XElement("environmentreport",
                                          new XAttribute("id", bugid),
                                          EnvironmentElement()
                             )
                         );

            // Written for every report, bug or crash, under application data, replacing the
            // previous file.
            doc.Save(ConstantFolders.ApplicationData.Combine<IFilePath>("environment.xml").OriginalPath);
        }

        private static void CaptureMainWindowScreenShot()
        {
            if (RegistryManager.DesktopPolicyBase.InternalLogsEnabled)
            {
                // Invoke runs the capture on the UI thread and blocks the caller until it
                // finishes; failures are logged so the report still launches.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        WindowExtensions.GetAppScreenShot(ConstantFolders.ApplicationData.Combine<IFilePath>("DesktopManager.jpg").OriginalPath);
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.Info("Unable to capture the main window application window screen shot", ex);
                    }
                }));
            }
        }
    }
}
