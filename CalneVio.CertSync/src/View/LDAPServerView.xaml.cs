/*
 * Code-behind for a modal dialog that edits an LDAP server entry. Edits in the server-name and
 * display-name boxes go to commands on the SyncOptionsViewModel set as DataContext, tagged with
 * ServerType.LdapServer so the view model can tell which server kind changed. The window closes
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
    /// Interaction logic for LDAPServerview.xaml
    /// </summary>
    public partial class LDAPServerView 
    {
        public LDAPServerView()
        {
            InitializeComponent();
            // Each published ConfigurationEvent closes this window, whatever its payload.
            DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>().Subscribe(arg => Close());
        }

		protected override void OnSourceInitialized(System.EventArgs e)
		{
			base.OnSourceInitialized(e);
			// This is done once the native handle exists, which is when OnSourceInitialized is
			// raised.
			WindowHelper.ResetWindow(this, WinStyle.NoResizeNoMinimizeNoMaximize);
		}

        #region Event Handler
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // For a window shown with ShowDialog, this closes it and returns true to the caller.
            DialogResult = true;
        }

        private void TextBox_ServerNameTextChanged(object sender, TextChangedEventArgs e)
        {
            // A DataContext of any other type makes the edit a no-op.
            if (DataContext is SyncOptionsViewModel && sender is TextBox)
            {
                var viewModel = (DataContext as SyncOptionsViewModel);
                var textBox = sender as TextBox;

                var text = "";
                if (textBox != null)
                {
                    text = textBox.Text;
                }

                // The payload keeps a fixed order: the server type first, then the box's whole
                // text, not just the changed characters.
                viewModel.ServerNameTextChangedCommand.Execute(new object[] { ServerType.LdapServer, text });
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

                viewModel.DisplayNameTextChangedCommand.Execute(new object[] { ServerType.LdapServer, text });
            }
        }
        #endregion
    }
}
