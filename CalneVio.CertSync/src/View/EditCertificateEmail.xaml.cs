/*
 * Dialog for editing a certificate's e-mail address: each text change is pushed into the view
 * model and then its text-changed command, and the button accepts the dialog. A configuration
 * event closes it.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using CalneVio.CertSync.ViewModel;
using CalneVio.Common;
using CalneVio.Services.Configuration;
using CalneVio.Common.Events;

namespace CalneVio.CertSync.View
{
	/// <summary>
	/// Interaction logic for EditCertificateEmail.xaml
	/// </summary>
	public partial class EditCertificateEmail : Window
	{
		private CertificatePropertiesViewModel _viewModel;

		public EditCertificateEmail(CertificatePropertiesViewModel viewModel)
		{
			// Field and DataContext are set before InitializeComponent, so the XAML bindings
			// resolve against the view model when they are created.
			this.DataContext = _viewModel = viewModel;
			InitializeComponent();

			var configEvent = DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>();
			configEvent.Subscribe(delegate(ConfigurationActionEventArgs arg)
			{
				Close();
			});
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void TextBox_txtCertificateEmail(object sender, TextChangedEventArgs e)
		{
			if (DataContext is CertificatePropertiesViewModel && sender is TextBox)
			{
				var textBox = sender as TextBox;
				string username = "";
				if (textBox != null) username = (textBox).Text;
				// The property is set before the command runs, so the view model already holds the
				// new address when the command executes.
				_viewModel.NewEmailAddress = username;
				_viewModel.EmailTextChangedCommand.Execute(username);
			}
		}
	}
}
