/*
 * A popup window whose content comes from its XAML markup. Once its native window exists, a shared
 * helper restyles it as a popup.
 */
namespace CalneVio.Media.View.MobileSync {
    using System;
    using System.Windows;
    using CalneVio.Common.View;
    
    
    /// <summary>
    /// MobileSyncInstallationCompleteWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MobileSyncInstallationCompleteWindow : Window {
        
        /// <summary>
        /// MobileSyncInstallationCompleteWindow.Constructor
        /// </summary>
        public MobileSyncInstallationCompleteWindow() {
            this.InitializeComponent();
        }

        /// <summary>
        /// OnSourceInitialized
        /// </summary>
        /// <param name="e">event argument</param>
        protected override void OnSourceInitialized(System.EventArgs e) {
            base.OnSourceInitialized(e);
            // This runs after the base call, when WPF has created the underlying Win32 window, so
            // the helper has a real window to restyle. The constructor would be too early.
            WindowHelper.ResetWindow(this, WinStyle.PopupWindow);
        }
    }
}
