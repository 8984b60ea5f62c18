/*
 * Password prompt window for restore that binds to its view model and strips the system menu from
 * its native window style. It keeps the OK button disabled until the password box holds at least
 * one character.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Practices.Composite.Events;
using CalneVio.BackupRestore.ViewModel;

namespace CalneVio.BackupRestore.View
{
    public partial class RestorePasswordView : Window
    {
        private RestorePasswordViewModel ViewModel;
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        public RestorePasswordView(RestorePasswordViewModel viewModel)
        {
            InitializeComponent();
            this.ViewModel = viewModel;
            DataContext = this.ViewModel;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The handle exists only from OnSourceInitialized on; masking WS_SYSMENU out of the
            // current style keeps every other style bit and removes the title-bar system menu and
            // close button.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            int style = GetWindowLong(hwnd, GWL_STYLE);
            SetWindowLong(hwnd, GWL_STYLE, style & ~WS_SYSMENU);
        }

        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            okButton.IsEnabled = ((PasswordBox)sender).SecurePassword.Length > 0 ;
        }
    }
}
