/*
 * LDAP server search dialog whose first name, last name and e-mail boxes copy their text into the
 * view model on every change; the button accepts the dialog and a configuration event closes it.
 * The view model is set before InitializeComponent so bindings resolve against it.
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
	/// Interaction logic for SearchLDAPServers.xaml
	/// </summary>
	public partial class SearchLDAPServers : Window
	{
		private SearchLDAPServersViewModel _viewModel;

		public SearchLDAPServers(SearchLDAPServersViewModel viewModel)
		{
			_viewModel = viewModel;
			this.DataContext = viewModel;
			InitializeComponent();

			var configEvent = DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>();
			// Closes the dialog whenever a configuration action event is published, whatever its
			// argument.
			configEvent.Subscribe(delegate(ConfigurationActionEventArgs arg)
			{
				Close();
			});
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// Restyles the window after base initialization has run for the native window.
			WindowHelper.ResetWindow(this, WinStyle.DeviceStyle);
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult to true closes the dialog and reports acceptance to ShowDialog.
			DialogResult = true;
		}

		/// <summary>
		/// The text is copied on every change, so clearing the box also clears the value in the view
		/// model. The same holds for the last name and e-mail boxes.
		/// </summary>
		private void txtSearchFirstName_TextChanged(object sender, TextChangedEventArgs e)
		{
			var tx = sender as TextBox;
			// A sender that is not a TextBox is ignored and leaves the first name unchanged.
			if (tx != null)
			{
				if (tx.Text.Length > 0)
				{
					this._viewModel.SearchFirstName = tx.Text;
				}
				else
				{
					this._viewModel.SearchFirstName = string.Empty;
				}
			}
		}

		private void txtSearchLastName_TextChanged(object sender, TextChangedEventArgs e)
		{
			var tx = sender as TextBox;
			if (tx != null)
			{
				if (tx.Text.Length > 0)
				{
					this._viewModel.SearchLastName = tx.Text;
				}
				else
				{
					this._viewModel.SearchLastName = string.Empty;
				}
			}
		}

		private void txtSearchEmailAddress_TextChanged(object sender, TextChangedEventArgs e)
		{
			var tx = sender as TextBox;
			if (tx != null)
			{
				if (tx.Text.Length > 0)
				{
					// Same copy rule as the name boxes, for the e-mail filter.
					this._viewModel.SearchEmailAddress = tx.Text;
				}
				else
				{
					this._viewModel.SearchEmailAddress = string.Empty;
				}
			}
		}
	}
}
