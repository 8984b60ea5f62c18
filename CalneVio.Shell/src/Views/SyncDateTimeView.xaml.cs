/*
 * Control for the time-sync option. It binds to the given view model and hides itself when the
 * device lacks support; support is checked only once, at construction.
 */
using System.Windows;
using System.Windows.Controls;

using CalneVio.Shell.ViewModel;

namespace CalneVio.Shell.Views
{
    public partial class SyncDateTimeView : UserControl
    {
        public SyncDateTimeView(SyncDateTimeViewModel viewModel)
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.DataContext = viewModel;

            this.Visibility = viewModel.SyncDeviceTimeSupported ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
