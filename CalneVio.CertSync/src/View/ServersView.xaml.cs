/*
 * Code-behind for the modal dialog that lists LDAP, OCSP and CRL servers. Each list's selection
 * handler rebuilds a static selection collection on SyncOptionsViewModel from that list's
 * SelectedItems, and sets the matching selection flag on the instance passed to the constructor.
 * Double-clicking a row runs that instance's launch command for the row's server type in edit
 * mode. The window closes on its button or when any ConfigurationEvent is published.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
    /// Interaction logic for Serversview.xaml
    /// </summary>
    public partial class ServersView 
    {
        /// <summary>
        /// The selection flags and launch commands live on this instance. The selected-server
        /// collections are static members, reached through the type name.
        /// </summary>
        private readonly SyncOptionsViewModel _viewModel;
        
        public ServersView(SyncOptionsViewModel viewModel)
        {
            InitializeComponent();
            // Every ConfigurationEvent closes this window, whatever its payload.
            DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>().Subscribe(arg => Close());
            _viewModel = viewModel;
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
	        base.OnSourceInitialized(e);
	        WindowHelper.ResetWindow(this, WinStyle.NoResizeNoMinimizeNoMaximize);
        }

        #region Event Handler
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        
        private void LdapServerListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the static collection is null, the handler returns before the flag is set, so
            // IsLdapServerSelected keeps its old value.
            if (SyncOptionsViewModel.SelectedLdapServer == null)
                return;
            
            // Clearing and refilling from SelectedItems handles multi-select: after one of three
            // selected rows is deselected, the collection holds the other two.
            SyncOptionsViewModel.SelectedLdapServer.Clear();
            _viewModel.IsLdapServerSelected = (LdapServerListView.SelectedItems.Count > 0);
            foreach (var item in LdapServerListView.SelectedItems)
            {
                // The cast expects every item in the list to be a CertServer; any other item
                // throws InvalidCastException.
                SyncOptionsViewModel.SelectedLdapServer.Add((CertServer) item);
            }
        }

        private void OcspServerListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SyncOptionsViewModel.SelectedOcspServers == null)
                return;

            SyncOptionsViewModel.SelectedOcspServers.Clear();
            // As in the LDAP handler, the flag is true when one or more rows are selected.
            _viewModel.IsOcspServerSelected = (OcspServerListView.SelectedItems.Count > 0);
            foreach (var item in OcspServerListView.SelectedItems)
            {
                SyncOptionsViewModel.SelectedOcspServers.Add((CertServer) item);
            }
        }

        private void CrlServerListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SyncOptionsViewModel.SelectedCrlServers == null)
                return;

            SyncOptionsViewModel.SelectedCrlServers.Clear();
            var isCrlServerSelected = (CrlServerListView.SelectedItems.Count > 0);
            _viewModel.IsCrlServerSelected = isCrlServerSelected;
            
            // After the clear, leaving when nothing is selected gives the same result as an empty
            // loop.
            if (!isCrlServerSelected)
                return;

            foreach (var item in CrlServerListView.SelectedItems)
            {
                SyncOptionsViewModel.SelectedCrlServers.Add((CertServer)item);
            }
        }
        
        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The cast requires this handler to be attached to ListViewItem elements. Content that
            // is not a CertServer becomes null and ends the handler.
            var item = (ListViewItem) sender;
            var server = item.Content as CertServer;
            if (server == null)
                return;

            // The server's ServerType is cast to the enum, and values outside the three cases do
            // nothing. Each command receives only the string "Edit", not the clicked server.
            switch ((ServerType)server.ServerType)
            {
                case ServerType.LdapServer:
                    _viewModel.LaunchLdapServerCommand.Execute(CommandType.Edit.ToString());
                    break;

                case ServerType.OcspServer:
                    _viewModel.LaunchOcspServerCommand.Execute(CommandType.Edit.ToString());
                    break;

                case ServerType.CrlServer:
                    _viewModel.LaunchCrlServerCommand.Execute(CommandType.Edit.ToString());
                    break;
            }
        }
        #endregion
    }
}
