/*
 * Code-behind for the licenses window: it only binds the window to a new AboutLicensesViewModel,
 * and unlike the other about windows it applies no window style.
 */
using System.Windows;
using System.Windows.Interop;

using CalneVio.Common.View;
using CalneVio.Shell.ViewModel;

namespace CalneVio.Shell.Views
{
    public partial class AboutLicensesView : Window
    {
        public AboutLicensesView()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            AboutLicensesViewModel viewModel = new AboutLicensesViewModel();

            this.DataContext = viewModel;

        }
    }
}
