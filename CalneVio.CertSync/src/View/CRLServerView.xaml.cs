/*
 * Code-behind for a modal dialog that edits a CRL server entry. Edits in the server-name and
 * display-name boxes go to commands on the SyncOptionsViewModel set as DataContext, tagged with
 * ServerType.CrlServer so the view model can tell which server kind changed. The window closes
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
    /// Interaction logic for CRLServerview.xaml
    /// </summary>
    public partial class CRLServerView
    {
        public CRLServerView()
        {
            InitializeComponent();
            // The subscription closes this window for every ConfigurationEvent published, whatever
            // its payload.
            DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>().Subscribe(arg => Close());
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
	        base.OnSourceInitialized(e);
	        // This runs here and not in the constructor because OnSourceInitialized fires only
	        // after the native window handle exists.
	        WindowHelper.ResetWindow(this, WinStyle.NoResizeNoMinimizeNoMaximize);
        }

        #region Event Handler
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        private void TextBox_ServerNameTextChanged(object sender, TextChangedEventArgs e)
        {
            // If DataContext is not a SyncOptionsViewModel, the edit is ignored.
            if (DataContext is SyncOptionsViewModel && sender is TextBox)
            {
                var viewModel = (DataContext as SyncOptionsViewModel);
                var textBox = sender as TextBox;

                var text = "";
                if (textBox != null)
                {
                    text = textBox.Text;
                }

                // The command gets a two-element array with the server type first and then the
                // full current text, for example { CrlServer, "abc" } after typing "abc".
                viewModel.ServerNameTextChangedCommand.Execute(new object[] {ServerType.CrlServer, text});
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

                viewModel.DisplayNameTextChangedCommand.Execute(new object[] { ServerType.CrlServer, text });
            }
        }
        #endregion
    }
}
