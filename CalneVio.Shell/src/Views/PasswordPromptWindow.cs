/*
 * A password dialog that gives the entered SecurePassword to its view model and sets DialogResult
 * only when attempts remain. Caps lock state is refreshed when the dialog is created and after
 * every key release in the password box. The view model is marked active once the native window
 * exists.
 */
namespace CalneVio.Shell.Views
{
    using CalneVio.Common.View;
    using CalneVio.Shell;
    using CalneVio.Shell.ViewModel;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for PasswordPromptWindow.xaml
    /// </summary>
    internal partial class PasswordPromptWindow : Window
    {
        private readonly PasswordPromptViewModel _viewModel;

        public PasswordPromptWindow(PasswordPromptViewModel viewModel)
        {
            this.InitializeComponent();
            _viewModel = viewModel;
            HandleCapsLock();
            // When no attempts are left, OK starts out enabled; clicking it then just closes the
            // dialog without a result or a password.
            if (viewModel.RemainingAttempts == 0)
            {
                btnOK.IsEnabled = true;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.DLGSTYLE);
            _viewModel.IsActive = true;
        }
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // With zero attempts remaining, both assignments are skipped, so DialogResult stays
            // unset and a ShowDialog caller receives false.
            if (_viewModel != null && _viewModel.RemainingAttempts > 0)
            {
                DialogResult = true;

                _viewModel.Password = tbPassword.SecurePassword;
            }
            this.Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void tbPassword_KeyUp(object sender, KeyEventArgs e)
        {
            // OK is enabled only while the box holds at least one character. The length is read
            // from the SecurePassword, not from a plain string.
            btnOK.IsEnabled = (sender as PasswordBox).SecurePassword.Length > 0;
            HandleCapsLock();
        }

        private void HandleCapsLock()
        {
            if (_viewModel != null)
            {
                _viewModel.HandleCapsLock();
            }
        }

        private void OnContinueButtonClicked(object sender, RoutedEventArgs e)
        {
            // Clicking the continue button moves keyboard focus back to the password box.
            FocusManager.SetFocusedElement(this, tbPassword);
        }
    }
}
