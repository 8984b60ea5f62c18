using System.Windows.Controls;
using CalneVio.DataSync.Organizer.ViewModel;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>The automatic-sync option (first-run wizard and options pages).</summary>
    public partial class AutoSyncView : UserControl
    {
        internal AutoSyncView(AutoSyncViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
