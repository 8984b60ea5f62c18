/*
 * Pairs a report destination value with the text shown for it; BugReportViewModel builds a list of
 * these and keeps the selected one.
 */
using CalneVio.DiagnosticsReport.Model;

namespace CalneVio.DiagnosticsReport.ViewModel
{
    public class BugReportDestinationViewModel
    {
        public string DisplayName { get; set; }

        public BugReport.ReportDestination DestinationType { get; set; }

        public BugReportDestinationViewModel(BugReport.ReportDestination type, string displayName)
        {
            this.DestinationType = type;
            this.DisplayName = displayName;
        }
    }
}
