using System;
using System.Security;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;
using CalneVio.CertSync.ViewModel;
using CalneVio.Common;
using CalneVio.Common.Events;
using CalneVio.Common.View;
using CalneVio.Services.Configuration;

namespace CalneVio.CertSync.View
{
    /// <summary>
    /// Interaction logic for StorePasswordPromptWindow.xaml
    /// </summary>
    internal partial class StorePasswordPromptWindow : Window
    {
        private readonly StorePasswordPromptViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="StorePasswordPromptWindow"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public StorePasswordPromptWindow(StorePasswordPromptViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            // Sets the initial CapsOn flag before the user types anything.
            HandleCapsLock();

            // With no attempts left OK starts enabled, so the user can press it to close the
            // window.
            if (viewModel.RemainingAttempts == 0)
            {
                btnOK.IsEnabled = true;
            }

            // Any configuration event closes this prompt.
            DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>().Subscribe(
                arg =>
                {
                    Close();
                });
        }

        /// <summary>
        /// Called when [source initialized].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowHelper.ResetWindow(this, WinStyle.OK_CancelNoHelp);
            // The view model is marked active only once the window has a native handle and its
            // style is reset.
            _viewModel.IsActive = true;

        }

        /// <summary>
        /// Handles the Click event of the okButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // The password is always copied to the view model, even on the path that closes
            // without a dialog result.
            _viewModel.Password = tbPassword.SecurePassword;

            // With no attempts left and no new password being set, the window closes without
            // setting DialogResult, so the caller sees it as cancelled.
            if (_viewModel.RemainingAttempts > 0 || _viewModel.IsNewPassword)
            {
                DialogResult = true;                
            }

            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();

        }

        private void tbPassword_KeyUp(object sender, KeyEventArgs e)
        {
            // Four or more characters enable OK; for a new password the checks below can disable
            // it again.
            btnOK.IsEnabled = tbPassword.SecurePassword.Length > 3;
            HandleCapsLock();
            if (_viewModel.IsNewPassword)
            {
                PasswordState? flag = null;
                // Earlier validation flags are cleared first so a fixed problem stops showing;
                // CapsOn and other flags are left as they are.
                clearFlags();
                // Checks run in priority order and only the first failure is flagged: too short,
                // then cyclic, then mismatch.
                if (IsPasswordTooShort()) flag = PasswordState.TooShort;
                else
                    if (IsPasswordCyclic()) flag = PasswordState.Cyclic;
                    else
                        if (IsPasswordMismatch() || !IsPasswordContentEqual())
                            flag = PasswordState.Mismatch;
                if (flag == null)
                {
                    btnOK.IsEnabled = true;
                    _viewModel.IsError = false;

                }
                else
                {
                    btnOK.IsEnabled = false;
                    _viewModel.IsError = true;
                    // State is OR-ed in so CapsOn, LastTry or Wipe set elsewhere are kept.
                    _viewModel.State |= flag.Value;
                }
            }
        }

        /// <summary>
        /// Clears the flags.
        /// </summary>
        private void clearFlags()
        {
            _viewModel.State &= ~PasswordState.Mismatch;
            _viewModel.State &= ~PasswordState.TooShort;
            _viewModel.State &= ~PasswordState.Cyclic;
        }


        #region  Utility Functions

        /// <summary>
        /// Handles the caps lock.
        /// </summary>
        private void HandleCapsLock()
        {
            // Guards against a call before the view model field is assigned.
            if (_viewModel != null)
            {
                if(_viewModel.IsCapsLockOn)
                {
                    _viewModel.State |= PasswordState.CapsOn;
                    return;
                }
                _viewModel.State &= ~PasswordState.CapsOn;
            }
        }

        /// <summary>
        /// Called when [continue button clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnContinueButtonClicked(object sender, RoutedEventArgs args)
        {
            FocusManager.SetFocusedElement(this, tbPassword);
        }

        /// <summary>
        /// Determines whether [is password mismatch].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is password mismatch]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsPasswordMismatch()
        {
            return tbPassword.SecurePassword.Length != tbConfirmNewPassword.SecurePassword.Length;
        }

        /// <summary>
        /// Determines whether [is password too short].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is password too short]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsPasswordTooShort()
        {
            // Up to three characters counts as too short, matching the length test that enables
            // OK.
            return tbPassword.SecurePassword.Length <= 3;
        }

        /// <summary>
        /// Determines whether [is password content equal].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is password content equal]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsPasswordContentEqual()
        {
            return _viewModel.IsSecureStringsEqual(tbPassword.SecurePassword, tbConfirmNewPassword.SecurePassword);
        }

        /// <summary>
        /// Determines whether [is password cyclic].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is password cyclic]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsPasswordCyclic()
        {
            return _viewModel.IsPasswordCyclic(tbPassword.SecurePassword);
        }

        #endregion
    }
}
