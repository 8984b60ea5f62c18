/*
 * Binds to the main IP modem view model and builds the error line in code. The line is computed at
 * start and again whenever one of the three error properties changes. All other properties are
 * left to the bindings.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.IPModem.ViewModel;

namespace CalneVio.IPModem.View
{
    /// <summary>
    /// The IP modem's status in the main window (region "IPModem").
    /// </summary>
    public partial class IPModemTrayView : UserControl
    {
        public IPModemTrayView(IPModemMainViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "HasError" || e.PropertyName == "ErrorContent" || e.PropertyName == "ExtendedErrorContent")
                {
                    ShowError(viewModel);
                }
            };
            ShowError(viewModel);
        }

        private void ShowError(IPModemMainViewModel viewModel)
        {
            // With no ErrorContent only the extended text shows; otherwise the two are joined by
            // one space, e.g. "Failed" and "(timeout)" give "Failed (timeout)".
            errorText.Text = viewModel.ErrorContent == null ? viewModel.ExtendedErrorContent : viewModel.ErrorContent + " " + viewModel.ExtendedErrorContent;
            errorText.Visibility = closeError.Visibility = viewModel.HasError ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
