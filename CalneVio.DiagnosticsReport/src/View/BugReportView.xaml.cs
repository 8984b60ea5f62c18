using System.Windows;
using System.Windows.Controls;

namespace CalneVio.DiagnosticsReport.View
{
    /// <summary>
    /// Interaction logic for BugReportView.xaml
    /// </summary>
    public partial class BugReportView : Window
    {
        /// <summary>
        /// The window shows the preamble, the report text, the destination list, a progress bar while the report
        /// runs, and the submit and cancel buttons, all bound to BugReportViewModel.
        /// </summary>
        public BugReportView()
        {
            InitializeComponent();
        }
    }
}
