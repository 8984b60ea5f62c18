/*
 * Window for adding a profile, with all of its bindings resolved against the view model passed in.
 */
using System.Windows;
using CalneVio.IPModem.ViewModel;

namespace CalneVio.IPModem.View
{
    public partial class IPModemAddProfileView : Window
    {
        public IPModemAddProfileView(IPModemAddProfileViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
