/*
 * Window asking for LDAP credentials, using the same view model type as the LDAP search window; on
 * accept the password box's SecureString is copied into the view model. A configuration event
 * closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using CalneVio.CertSync.ViewModel;
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Services.Configuration;
using CalneVio.Common.Events;

namespace CalneVio.CertSync.View
{
	/// <summary>
	/// Interaction logic for LdapAuthView.xaml
	/// </summary>
	public partial class LdapAuthView : Window
	{
		private SearchLDAPServersViewModel _viewModel;

		public LdapAuthView(SearchLDAPServersViewModel viewModel)
		{
			_viewModel = viewModel;
			this.DataContext = viewModel;
			InitializeComponent();

			var configEvent = DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>();
			configEvent.Subscribe(delegate(ConfigurationActionEventArgs arg)
			{
				Close();
			});
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// Applies the device style once the native window exists.
			WindowHelper.ResetWindow(this, WinStyle.DeviceStyle);
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Copied before DialogResult is set, because setting it closes the window.
			_viewModel.LDAPPassword = txtPassword.SecurePassword;
			DialogResult = true;
		}

		private void txtUserName_TextChanged(object sender, TextChangedEventArgs e)
		{
		}
	}
}
