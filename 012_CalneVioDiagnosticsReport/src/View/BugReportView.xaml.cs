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
        /// The window contains only a progress bar.
        /// </summary>
        public BugReportView()
        {
            InitializeComponent();
        }
    }
}
