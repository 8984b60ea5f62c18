/*
 * Help control for the automatic-sync option that binds to the main view model the caller passes
 * in.
 */
using System.Windows.Controls;
using CalneVio.DataSync.Organizer.ViewModel;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>The help text beside the automatic-sync option.</summary>
    public partial class AutoSyncHelpView : UserControl
    {
        internal AutoSyncHelpView(MainViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
