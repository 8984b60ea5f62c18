/*
 * Backs the bug report window. The constructor binds itself as the view's data context, stores the
 * report details, picks the preamble text by report type and builds the destination list with a
 * default selection. Submitting sets ReportExecuting and runs BugReport.ReportIssue on the thread
 * pool through a task held by the task manager. When the task ends, CloseView clears the flag and
 * closes the window only if internal logs are enabled. The same policy flag also chooses the
 * submit button's text and is passed, negated, to ReportIssue.
 */
using System;
using System.Windows.Threading;
using CalneVio.Services.Tasks;
using CalneVio.DiagnosticsReport.Model;
using CalneVio.DiagnosticsReport.Resources;
using CalneVio.Common.ViewModel;
using System.Windows;
using Torrora.Common.Utilities;
using CalneVio.DiagnosticsReport.View;
using System.Collections.ObjectModel;
using System.Linq;


namespace CalneVio.DiagnosticsReport.ViewModel
{
    public class BugReportViewModel : ViewModelBase
    {
        #region Constructor

        public BugReportViewModel(BugReportView view, TorroraUserInformation userInfo, Version dsVersion, BugReport.ReportType type, string reportId, string bundleNumber, string source, string deviceInfo)
        {
            _view = view;

            _taskManager = new TaskManager("DiagnosticReportTaskManager");

            // We should always start with this conversion becase the bindings doesn't updates the connected property
            // until the view is shown.
            _view.DataContext = this;

            UserInfo = userInfo;
            Type = type;
            ReportId = reportId;
            DesktopVersion = dsVersion;
            BundleNumber = bundleNumber;
            Source = source;

            // The device info given to the constructor is captured here and passed as the
            // parameter that SubmitReportExecute casts back to string; the command's own parameter
            // p is ignored.
            SubmitReportCommand = new Command(p => SubmitReportExecute(deviceInfo), (p => SubmitReportCanExecute(p)));
            CancelCommand = new Command(CancelExecute);

            if (Type == BugReport.ReportType.Crash)
            {
                Preamble = Language.DiagnosticReporterToolCrashText;
            }
            else
            {
                Preamble = Language.DiagnosticReporterToolMainText;
            }

            AvailableReportDestinations = new ObservableCollection<BugReportDestinationViewModel>();

            // Internal beta is offered only when BugReport accepts the desktop version, and it is
            // then first in the list, so it becomes the default selection below.
            if (BugReport.IsDesktopVersionOkForBetaReport(DesktopVersion))
            {
                AvailableReportDestinations.Add(new BugReportDestinationViewModel(BugReport.ReportDestination.InternalBeta, Language.ToInternalBeta));
            }
            AvailableReportDestinations.Add(new BugReportDestinationViewModel(BugReport.ReportDestination.Self, Language.ToMyself));
            AvailableReportDestinations.Add(new BugReportDestinationViewModel(BugReport.ReportDestination.Desktop, Language.ToMyDesktop));

            // IsDevelopmentTeamMember returns false, so the else branch runs and selects
            // InternalBeta if it was added, otherwise Self.
            if (UserInfo.IsDevelopmentTeamMember)
            {
                var devTeamViewModel = new BugReportDestinationViewModel(BugReport.ReportDestination.DevelopmentTeam, Language.ToDevelopmentTeam);
                AvailableReportDestinations.Add(devTeamViewModel);
                ReportDestination = devTeamViewModel;
            }
            else
            {
                // Self and Desktop are always added above, so the list is never empty and First
                // cannot throw.
                ReportDestination = AvailableReportDestinations.First();
            }
            
            UserReport = Language.ReportFormat;
            ReportQualifier = Language.ReportQualifier;

                
        }

        #endregion

        private readonly BugReportView _view;
        private readonly TaskManager _taskManager;

        public string Preamble { get; set; }
        public string UserReport { get; set; }
        public string ReportId { get; set; }
        public string BundleNumber { get; set; }
        public string Source { get; set; }

        private bool _reportExecuting = false;
        public bool ReportExecuting 
        { 
            get
            {
                return _reportExecuting;
            }
            set
            {
                // Notifies only on a real change, so setting the same value twice raises no
                // PropertyChanged.
                if (value != _reportExecuting)
                {
                    _reportExecuting = value;
                    OnPropertyChanged("ReportExecuting");
                } 
            }
        }

        public Version DesktopVersion { get; private set; }
        public BugReport.ReportType Type { get; set; }
        public string ReportQualifier { get; set; }
        

        public BugReportDestinationViewModel ReportDestination { get; set; }
        public ObservableCollection<BugReportDestinationViewModel> AvailableReportDestinations { get; set; }

        public Command SubmitReportCommand { get; private set; }
        public Command CancelCommand { get; private set; }

        public TorroraUserInformation UserInfo { get; private set; }

        protected void SubmitReportExecute(object parameter)
        {
            ReportExecuting = true;
            string deviceInfo = (string)parameter;
            TaskDeprecated reportTask = new TaskDeprecated("ReportIssueTask");
            // The lambda captures this and deviceInfo and runs on a pool thread; ReportIssue
            // receives the negation of InternalLogsEnabled.
            reportTask.AddOperation(() => BugReport.ReportIssue(this, !InternalLogsEnabled, deviceInfo, null));
            // CloseView is registered before the task starts so it runs once the report operation
            // ends.
            reportTask.WhenEnded(CloseView);
            reportTask.RunOnThreadPool();
            reportTask.ThrowIfCancelRequested();
            
            _taskManager.Add(reportTask);

        }

        protected bool SubmitReportCanExecute(object parameter)
        {
            return true;
        }

        private void CloseView()
        {
            ReportExecuting = false;
            // With internal logs disabled the window stays open after the report finishes; only
            // the executing flag is cleared.
            if (_view != null && InternalLogsEnabled)
            {
                // Closing a WPF window has to happen on its UI thread, so the call goes through
                // the dispatcher.
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => _view.Close()));
            }
        }

        public string SubmitButtonText
        {
            get
            {
                if(!InternalLogsEnabled)
                {
                    return Language.Create;
                }
                else
                {
                    return Language.Submit;
                }
            }
        }

        public bool InternalLogsEnabled
        {
            get
            {
                // Nothing is cached; every get reads DesktopPolicyBase again, so SubmitButtonText,
                // CloseView and SubmitReportExecute each see the current policy value.
                return RegistryManager.DesktopPolicyBase.InternalLogsEnabled;
            }
        }

        protected void CancelExecute(object parameter)
        {
            // Closes at once, even while a submitted report task is still running.
            _view.Close();
        }

    }
}
