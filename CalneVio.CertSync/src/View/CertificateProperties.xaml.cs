/*
 * Properties dialog that closes itself on a configuration event and applies the device window
 * style once its native window exists; its button accepts the dialog.
 */
using System;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Services.Configuration;
using CalneVio.Common.Events;

namespace CalneVio.CertSync.View
{
	/// <summary>
	/// Interaction logic for CertificateProperties.xaml
	/// </summary>
	public partial class CertificateProperties : Window
	{
		public CertificateProperties()
		{
			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult also closes a window shown with ShowDialog, returning true to
			// the caller.
			DialogResult = true;
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			var configEvent = DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>();
			configEvent.Subscribe(delegate(ConfigurationActionEventArgs arg)
			{
				Close();
			});

			WindowHelper.ResetWindow(this, WinStyle.DeviceStyle);
		}
	}
}
