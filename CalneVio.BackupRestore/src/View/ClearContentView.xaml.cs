/*
 * Code-behind for a window that binds to a ClearContentViewModel and turns password and file-name
 * edits into validation bits on it. Each change in either password box runs one comparison that
 * updates the model's Validate flags and then its error message. Each file-name edit sets or
 * clears the missing-name bit before asking the model to refresh that error. The window closes
 * itself whenever a ConfigurationEvent is published.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.BackupRestore.ViewModel;
using CalneVio.Common;
using CalneVio.Common.Events;
using CalneVio.Common.View;
using CalneVio.Services.Configuration;

namespace CalneVio.BackupRestore.View
{
    public partial class ClearContentView
    {
        private ClearContentViewModel ViewModel;

        public ClearContentView(ClearContentViewModel viewModel)
        {
            InitializeComponent();
            // Any ConfigurationEvent publication closes this window, whatever its argument.
            DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>().Subscribe(
                arg => Close());
            ViewModel = viewModel;
            DataContext = ViewModel;
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.ONLY_CLOSE_BUTTON);
        }

        private void password_confirm_PasswordChanged(object sender, RoutedEventArgs e)
        {
            password_Compare();
        }

        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            password_Compare();
        }

        /// <summary>
        /// Both password handlers call this, so the check always sees the current pair of boxes;
        /// two empty boxes count as no password rather than as a mismatch.
        /// </summary>
        private void password_Compare()
        {
            if (ViewModel != null)
            {
                if (password.SecurePassword.Length == 0 && password_confirm.SecurePassword.Length == 0)
                    ViewModel.Validate |= BackupOptionsValidate.NO_PASSWORD;
                else if (BackupOptionsViewModel.SecureStringsEqual(password.SecurePassword, password_confirm.SecurePassword))
                    ViewModel.Validate &= BackupOptionsValidate.FILENAME_NOT_EXISTED;
                else
                    ViewModel.Validate |= BackupOptionsValidate.PASSWORD_NOT_MATCH;
                ViewModel.UpdateErrorMessage();
            }
        }

        /// <summary>
        /// Only the FILENAME_NOT_EXISTED bit is changed, so other bits survive: with Validate at
        /// 0x05 (no password, no name), typing a name leaves 0x01.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                if (string.IsNullOrEmpty(filename.Text))
                {
                    ViewModel.IsFileNameMissing = true;
                    ViewModel.Validate |= BackupOptionsValidate.FILENAME_NOT_EXISTED;
                }
                else
                {
                    ViewModel.IsFileNameMissing = false;
                    ViewModel.Validate &= ~BackupOptionsValidate.FILENAME_NOT_EXISTED;
                }
                ViewModel.FilenameError();
            }
        }
    }
}
