/*
 * User control for the keep-active choice, bound to the view model passed in.
 */
using System.Windows.Controls;
using CalneVio.IPModem.ViewModel;

namespace CalneVio.IPModem.View
{
    public partial class KeepActiveView : UserControl
    {
        public KeepActiveView(KeepActiveViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
