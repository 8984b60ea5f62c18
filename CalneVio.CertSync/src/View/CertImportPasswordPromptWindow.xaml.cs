/*
 * Modal prompt that collects a password as a SecureString for its view model and closes itself
 * when a configuration event is published. Key-ups keep the OK button's enabled state and the view
 * model's caps-lock flag current. OK copies the password and sets DialogResult to true, while
 * Cancel just closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;
using CalneVio.CertSync.ViewModel;
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Services.Configuration;
using CalneVio.Common.Events;

namespace CalneVio.CertSync.View
{
	/// <summary>
	/// Interaction logic for CertImportPasswordPromptWindow.xaml
	/// </summary>
	internal partial class CertImportPasswordPromptWindow : Window
	{
		private readonly CertImportPasswordPromptViewModel _viewModel;

		public CertImportPasswordPromptWindow(CertImportPasswordPromptViewModel viewModel)
		{
			InitializeComponent();
			_viewModel = viewModel;
			this.DataContext = viewModel;

			// Sets the caps-lock flag before any key is pressed, so the state is right when the
			// window first shows.
			HandleCapsLock();

			// With no attempts left, OK starts enabled even though the box is empty; otherwise it
			// waits for a key-up with a non-empty password.
			if (viewModel.RemainingAttempts == 0)
			{
				this.btnOK.IsEnabled = true;
			}

			var configEvent = DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>();
			configEvent.Subscribe(delegate(ConfigurationActionEventArgs arg)
			{
				Close();
			});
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
			_viewModel.IsActive = true;
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			// The password is handed over as the SecureString read from the box, not through a
			// binding.
			_viewModel.Password = this.tbPassword.SecurePassword;
			DialogResult = true;
			Close();
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void tbPassword_KeyUp(object sender, KeyEventArgs e)
		{
			this.btnOK.IsEnabled = (this.tbPassword.SecurePassword.Length > 0);
			HandleCapsLock();
		}

		private void HandleCapsLock()
		{
			if (_viewModel != null)
			{
				if (_viewModel.IsCapsLockOn == true)
				{
					// Sets or clears only the CapsOn bit, leaving any other flags in State as they
					// are.
					_viewModel.State = (_viewModel.State | PasswordState.CapsOn);
				}
				else
				{
					_viewModel.State = (_viewModel.State & ~PasswordState.CapsOn);
				}
			}
		}

		private void OnContinueButtonClicked(object sender, RoutedEventArgs e)
		{
			FocusManager.SetFocusedElement(this, this.tbPassword);
		}
	}
}
