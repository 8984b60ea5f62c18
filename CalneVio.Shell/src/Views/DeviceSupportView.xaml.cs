/*
 * Window that shows device support information for a DeviceSupportViewModel supplied by the
 * caller.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using CalneVio.Common.View;
using CalneVio.Common.IoC;
using CalneVio.Shell.Resources;
using CalneVio.Shell.ViewModel;
using CalneVio.Services.Logging;
using CalneVio.Services.Device;
using CalneVio.Services.WindowState;
using CalneVio.Services.Device.HandheldAgent;

namespace CalneVio.Shell.Views
{
    /// <summary>
    /// Interaction logic for DeviceSupportView.xaml
    /// </summary>
    public partial class DeviceSupportView : Window
    {
        private DeviceSupportViewModel _viewModel;

        public DeviceSupportView(DeviceSupportViewModel viewModel)
        {
            _viewModel = viewModel;

            // Insert code required on object creation below this point.
            this.DataContext = viewModel;
            // The data context is assigned before InitializeComponent, so the XAML is built with
            // the view model already in place.
            InitializeComponent();
        }



        /// <summary>
        /// The load handler does nothing.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

    }
}
