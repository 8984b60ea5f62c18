/*
 * A status control whose data context is the view model passed in by its creator; the context is
 * set before the XAML loads.
 */
namespace CalneVio.Shell.Views
{
    using CalneVio.Shell.ViewModel;
    using System.Windows;
    using System.Windows.Controls;


    /// <summary>
    /// Interaction logic for DeviceStatusView.xaml
    /// </summary>
    public partial class DeviceStatusView : UserControl
    {
        internal DeviceStatusView(MyGallaViaViewModel viewModel)
        {
            this.DataContext = viewModel;
            this.InitializeComponent();
        }
    }
}
