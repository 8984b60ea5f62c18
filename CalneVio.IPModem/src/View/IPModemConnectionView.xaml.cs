/*
 * Connection window whose bindings all resolve against the view model passed to the constructor.
 */
using System.Windows;
using CalneVio.IPModem.ViewModel;

namespace CalneVio.IPModem.View
{
    public partial class IPModemConnectionView : Window
    {
        public IPModemConnectionView(IPModemConnectionViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
