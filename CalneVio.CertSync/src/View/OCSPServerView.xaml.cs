/*
 * Code-behind for a modal dialog that edits an OCSP server entry. Edits in the server-name and
 * display-name boxes go to commands on the SyncOptionsViewModel set as DataContext, tagged with
 * ServerType.OcspServer so the view model can tell which server kind changed. The window closes
 * when its button sets DialogResult, or when any ConfigurationEvent is published.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using CalneVio.CertSync.Model;
using CalneVio.CertSync.ViewModel;
using CalneVio.Common;
using CalneVio.Common.Events;
using CalneVio.Common.View;

namespace CalneVio.CertSync.View
{
    using Services.Configuration;

    /// <summary>
    /// Interaction logic for OCSPServerview.xaml
    /// </summary>
    public partial class OCSPServerView 
    {
        public OCSPServerView()
        {
            InitializeComponent();
            // Any published ConfigurationEvent closes this window; its argument is ignored.
            DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>().Subscribe(arg => Close());
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
	        base.OnSourceInitialized(e);
	        // It must wait for OnSourceInitialized, because only then does the native window
	        // handle exist.
	        WindowHelper.ResetWindow(this, WinStyle.NoResizeNoMinimizeNoMaximize);
        }

        #region Event Handler
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened by ShowDialog closes it, and ShowDialog
            // returns true.
            DialogResult = true;
        }

        private void TextBox_ServerNameTextChanged(object sender, TextChangedEventArgs e)
        {
            // The edit is dropped unless DataContext is a SyncOptionsViewModel.
            if (DataContext is SyncOptionsViewModel && sender is TextBox)
            {
                var viewModel = (DataContext as SyncOptionsViewModel);
                var textBox = sender as TextBox;

                var text = "";
                if (textBox != null)
                {
                    text = textBox.Text;
                }

                // The array's first element is always ServerType.OcspServer and its second the
                // current text, which is an empty string when the box is cleared.
                viewModel.ServerNameTextChangedCommand.Execute(new object[] { ServerType.OcspServer, text });
            }
        }

        private void TextBox_DisplayNameTextChanged(object sender, TextChangedEventArgs e)
        {
            if (DataContext is SyncOptionsViewModel && sender is TextBox)
            {
                var viewModel = (DataContext as SyncOptionsViewModel);
                var textBox = sender as TextBox;

                var text = "";
                if (textBox != null)
                {
                    text = textBox.Text;
                }

                viewModel.DisplayNameTextChangedCommand.Execute(new object[] { ServerType.OcspServer, text });
            }
        }
        #endregion
    }
}
