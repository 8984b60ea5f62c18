/*
 * Reads command-line switches to choose a run mode and collect report settings, then creates the
 * user information. It resends any reports still queued on disk from earlier runs, whatever the
 * mode. Crash and bug modes build a BugReportViewModel around a BugReportView and show the window,
 * so the application keeps running until that window closes. Log mode writes the zip straight away
 * and shuts down. Flush-only mode, and any other mode, shut down once the queue has been sent.
 * CreateReport reads the fields that the argument loop filled in, so the loop must finish before
 * it runs.
 */
using System;

using CalneVio.DiagnosticsReport.Model;
using CalneVio.DiagnosticsReport.View;
using CalneVio.DiagnosticsReport.ViewModel;

namespace CalneVio.DiagnosticsReport
{
    public partial class App
    {
        #region Private Members

        /// <summary>
        /// Created once in OnStartup. The same instance is used to resend queued issues and is
        /// passed into the new report's view model.
        /// </summary>
        private TorroraUserInformation UserInfo { get; set; }

        /// <summary>
        /// No command-line switch selects Interactive, so that value only ever reaches the default
        /// branch, which shuts down.
        /// </summary>
        private enum OperationMode
        {
            CrashReport,
            BugReport,
            LogReport,
            Interactive,
            FlushQueueOnly
        }

        #endregion

        #region Protected Methods

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
            // Bug report is the mode when no switch is given. Switches are read left to right, so
            // a later mode switch overrides an earlier one.
            _opMode = OperationMode.BugReport;

            string[] args = Environment.GetCommandLineArgs();
            // parse the args for operating mode

            for (int i = 1; i < args.Length; ++i)
            {
                string arg = args[i];
                if (arg == "/crashreport")
                {
                    _opMode = OperationMode.CrashReport;
                }
                else if (arg == "/bugreport")
                {
                    _opMode = OperationMode.BugReport;
                }
                else if (arg == "/logreport")
                {
                    // Switches that take a value use ++i to consume the next argument, so it is
                    // not read again as a switch. When the switch is the last argument it is
                    // ignored: "/logreport" with no file name leaves the mode as it was.
                    if ((i + 1) < args.Length)
                    {
                        _opMode = OperationMode.LogReport;
                        _logFileName = args[++i];
                    }
                }
                else if (arg == "/deviceInfo")
                {
                    if ((i + 1) < args.Length)
                    {
                        _deviceInfo = args[++i];
                    }
                }
                else if (arg == "/flushqueueonly")
                {
                    _opMode = OperationMode.FlushQueueOnly;
                }
                else if (arg == "/id")
                {
                    if ((i + 1) < args.Length)
                    {
                        _reportid = args[++i];
                    }
                }
                else if (arg == "/dsversion")
                {
                    if ((i + 1) < args.Length)
                    {
                        _dsVersion = args[++i];
                    }
                }
                else if (arg == "/source")
                {
                    if ((i + 1) < args.Length)
                    {
                        _source = args[++i];
                    }
                }
            }

            // Must exist before the queue flush below, which sends mail on behalf of this user.
            UserInfo = new TorroraUserInformation();

            // Runs before any new report is built, so older queued reports are attempted first in
            // every mode, including log-only runs.
            BugReport.ReportQueuedIssues(UserInfo);

            switch (_opMode)
            {
                case OperationMode.CrashReport:
                case OperationMode.BugReport:
                {
                    // Only shows the window. There is no Shutdown here, so the process lives on
                    // until the window is closed.
                    CreateReport(false);
                    break;
                }

                case OperationMode.LogReport:
                {
                    // The zip is written synchronously inside CreateReport, so shutting down right
                    // after does not cut the work short.
                    CreateReport(true);
                    Shutdown();
                    break;
                }

                case OperationMode.FlushQueueOnly:
                {
                    Shutdown();
                    break;
                }

                default:
                {
                    Shutdown();
                    break;
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Fills in a report id, desktop version and bundle number, then builds the view model.
        /// With log set it writes a zip to the file named on the command line. Otherwise it shows
        /// the report window.
        /// </summary>
        private void CreateReport(bool log)
        {
            // The id names the Report-{id} folder and ends the mail subject, so a fresh GUID is
            // made when none came from "/id".
            if (string.IsNullOrEmpty(_reportid))
            {
                _reportid = Guid.NewGuid().ToString();
            }

            BugReportView view = new BugReportView();
            Version desktopVersion = null;
            String bundle = "";
            if (_dsVersion != null)
            {
                try
                {
                    desktopVersion = new Version(_dsVersion);
                }
                catch
                {
                }
            }
            if (desktopVersion == null)
            {
                desktopVersion = BugReport.GetDesktopExeVersion();
            }
            // A bundle number is looked up only for a known version that passes the beta check. A
            // null version or version 0.x gets an empty bundle.
            if (desktopVersion != null && BugReport.IsDesktopVersionOkForBetaReport(desktopVersion))
            {
                bundle = BugReport.GetDesktopBundleNumber();
            }
            else
            {
                bundle = String.Empty;
            }
            // Only BugReport mode produces a User report. CrashReport and LogReport both produce
            // Crash.
            BugReportViewModel vm = new BugReportViewModel(view, UserInfo, desktopVersion,
                                            (_opMode == OperationMode.BugReport ? BugReport.ReportType.User : BugReport.ReportType.Crash), _reportid, bundle, _source,
                                            _deviceInfo);

            if (log)
            {
                // Log mode forces the Desktop destination and takes the zip path, never the mail
                // path, through ReportIssue.
                vm.ReportDestination.DestinationType = BugReport.ReportDestination.Desktop;

                BugReport.ReportIssue(vm, true, _deviceInfo, _logFileName);
            }
            else
            {
                view.Show();
            }
        }
        #endregion

        #region Private Fields

        private OperationMode _opMode;
        private string _reportid = null;
        private string _dsVersion = null;
        private string _source = null;

        private string _logFileName = null;
        private string _deviceInfo = null;

        #endregion

    }
}
