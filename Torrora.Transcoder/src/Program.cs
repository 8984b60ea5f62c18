/*
 * Runs the transcoder worker in one of two modes chosen by Main. With arguments it makes a
 * thumbnail through CommandLineTranscoder and exits; without them it installs a native
 * unhandled-exception filter that logs and writes a minidump, sets up platform logging, and hosts
 * VideoTranscoderService on a local named pipe. The host signals the named InitializationEvent
 * once it is open and then blocks until the named TerminationEvent is set, so starting and
 * stopping are coordinated through those two system-wide events. SetErrorMode runs first in both
 * modes to keep Windows fault dialogs from appearing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using CalneVio.Common.Constants;
using CalneVio.Common.Utils;
using CalneVio.Services.Logging;
using Torrora.Media.Transcoder;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Videos.Transcoder;

namespace Torrora.Media.Transcoder
{
    static class Program
    {
        private static readonly string ConfigurationFileName = Assembly.GetExecutingAssembly().Location + ".config";
        /// <summary>
        /// Built from the assembly name rather than its location, so Path.GetFullPath in
        /// InitializeLoggingService resolves it against the current directory.
        /// </summary>
        private static readonly string _configurationFileName = Assembly.GetExecutingAssembly().GetName().Name + ".exe.config";
        private const string DesktopLogFileName = "Transcoder";
        private const string ExceptionLogFileName = "Torrora.Transcoder.Exception";
        private const string UsageLogFileName = "TranscoderUsage";

        private static UnhandledExceptionFilterDelegate _unhandledExceptionFilter;

        [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern UnhandledExceptionFilterDelegate SetUnhandledExceptionFilter(UnhandledExceptionFilterDelegate unhandledExceptionFilter);

        /// <summary>
        /// Flags lets these modes be combined with a bitwise or; Main passes only the
        /// general-protection-fault one.
        /// </summary>
        [Flags]
        public enum ErrorModes : uint
        {
            SystemDefault = 0x0,
            SemFailcriticalerrors = 0x0001,
            SemNoalignmentfaultexcept = 0x0004,
            SemNogpfaulterrorbox = 0x0002,
            SemNoopenfileerrorbox = 0x8000
        }

        [DllImport("kernel32.dll")]
        static extern ErrorModes SetErrorMode(ErrorModes uMode);

        [STAThread]
        static void Main()
        {
            //prevent GP fault error boxes from
            //showing
            SetErrorMode(ErrorModes.SemNogpfaulterrorbox);

            string[] commandLineArgs = Environment.GetCommandLineArgs();
            // Any argument selects the one-shot thumbnail mode; its exceptions are swallowed, and
            // no logging or crash filter is set up on that path.
            if (commandLineArgs.Length > 1)
            {
                try
                {
                    CommandLineTranscoder.ProcessCommandLine(commandLineArgs);
                }
                catch
                {
                }
            }
            else
            {
                //witness the revenge of delegates.  We must make sure this is a member
                //variable and not a stack variable or the garbage collector will remove
                //it after a while.
                _unhandledExceptionFilter = new UnhandledExceptionFilterDelegate(UnhandledExceptionFilter);
                // The filter is installed before the service starts, so a crash anywhere in
                // hosting reaches UnhandledExceptionFilter.
                SetUnhandledExceptionFilter(_unhandledExceptionFilter);
                StartServiceAndWait();
            }
        }

        private static void InitializeLoggingService()
        {
            // Initialize receives the config path, the log folder and the three file names; the
            // start-up and environment lines below are then written once per service run.
            PlatformLogService.Initialize(new FilePath(Path.GetFullPath(_configurationFileName)),
                ConstantFolders.LogFileLocation, DesktopLogFileName, UsageLogFileName, ExceptionLogFileName);

            LogService.Logger.InfoFormat(LogId.Lifetime, "Application Started");
            LogService.Logger.InfoFormat(LogId.Environment, "Commandline: {0}", Environment.CommandLine);
            LogService.Logger.InfoFormat(LogId.Environment, "Torrora.Transcoder.exe Version: {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            LogService.Logger.InfoFormat(LogId.Environment, "OS Version: {0} [{1}] {2}", SystemEnvironment.Instance.OsVersion, Environment.OSVersion.VersionString, Utilities.IsWow64Process ? "[x64]" : "");
            LogService.Logger.InfoFormat(LogId.Environment, "CLR Version: {0}", Environment.Version);
            LogService.Logger.InfoFormat(LogId.Environment, "AppLoader Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.GallaViaDesktop));
            LogService.Logger.InfoFormat(LogId.Environment, "Device Manager Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.DeviceManager));
            LogService.Logger.InfoFormat(LogId.Environment, "BBDevMgr Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.GallaViaDevHIDPipe));
            LogService.Logger.InfoFormat(LogId.Environment, "Serial USB Driver Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.GallaViaSerialUsbDriver));
            LogService.Logger.InfoFormat(LogId.Environment, "USB Driver Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.GallaViaWinChipUsbDriver));
        }

        private static void StartServiceAndWait()
        {
            try
            {
                InitializeLoggingService();

                using (var wcfStopHandle = new EventWaitHandle(false,
                                                         EventResetMode.ManualReset, "Torrora.Transcoder.TerminationEvent"))
                {
                    // A named event that already exists is opened with its current state and the
                    // initial-state argument is ignored, so Reset clears a signal left over before
                    // WaitOne is reached.
                    wcfStopHandle.Reset();

                    using (var wcfService = new ServiceHost(typeof(global::Videos.VideoTranscoderService)))
                    {
                        // Clients reach the service at this named-pipe address through
                        // IVideoTranscoder; the binding settings are looked up by the
                        // configuration name NamedPipeBinding.
                        wcfService.AddServiceEndpoint(typeof(Torrora.Media.Videos.Interface.IVideoTranscoder), new NetNamedPipeBinding("NamedPipeBinding"), "net.pipe://localhost/TorroraTranscoderWorkerProcess");
                        wcfService.Open();

                        LogService.Logger.Info("Opening WCF Out of process server");

                        using (var wcfStartHandle = new EventWaitHandle(false,
                                                               EventResetMode.AutoReset, "Torrora.Transcoder.InitializationEvent"))
                        {
                            // Signalled only after Open succeeds, so a process waiting on
                            // InitializationEvent knows the pipe endpoint is accepting calls.
                            wcfStartHandle.Set();
                        }

                        // Blocks this thread until some process sets TerminationEvent; the host is
                        // then closed and both handles disposed.
                        wcfStopHandle.WaitOne();

                        LogService.Logger.Info("Closing WCF Out of process server");
                        wcfService.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while starting or running the host are logged by message only, and Main
                // then returns.
                LogService.Logger.Error(ex.Message);
            }
        }

        public delegate int UnhandledExceptionFilterDelegate(IntPtr exceptionPointers);

        /// <summary>
        /// Called by Windows for an exception nothing else handled. Returning 1
        /// (EXCEPTION_EXECUTE_HANDLER) lets the process end without the system error dialog once
        /// the dump has been written.
        /// </summary>
        private static int UnhandledExceptionFilter(IntPtr exceptionPointers)
        {
            // Uses LogService.Logger, the logger this path sets up before the service starts.
            LogService.Logger.Error("An unhandled exception occured that is crashing the Transcoder.  A minidump has been created for this crash in Application Data.");
            // The dump is written under a fixed file name in the ApplicationData folder.
            ProcessDump.WriteMiniDump(ConstantFolders.ApplicationData.Combine<IFilePath>("TranscoderMiniDump.dmp").OriginalPath);
            return 1;
        }

        internal static class LogService
        {
            /// <summary>
            /// Fetched once when LogService is initialized and shared by every logging call in
            /// Program, the crash filter included.
            /// </summary>
            internal static log4net.ILog Logger = PlatformLogService.GetLogger("Torrora.Transcoder");
        }

        internal static class LogId
        {
            /// <summary>
            /// Passed as the first argument to InfoFormat: Lifetime marks the start-up line,
            /// Environment the lines describing the machine and installed components.
            /// </summary>
            public static uint Lifetime = 1;
            public static uint Environment = 2;
        }
    }
}
