/*
 * Window showing a configuration message, with every binding resolved against the view model given
 * to its constructor.
 */
using System.Windows;
using CalneVio.IPModem.ViewModel;

namespace CalneVio.IPModem.View
{
    public partial class IPModemConfigurationMessageView : Window
    {
        public IPModemConfigurationMessageView(IPModemConfigurationMessageViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
