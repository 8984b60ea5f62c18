/*
 * Code-behind for the wipe device data window; it applies the ClosedDialogNoMinMax style once its
 * native window has been created.
 */
using System;
using System.Windows;

using CalneVio.Common.View;

namespace CalneVio.Shell.Views
{
    public partial class WipeDeviceData : Window
    {
        public WipeDeviceData()
        {
            this.InitializeComponent();
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.ClosedDialogNoMinMax);
        }
    }
}
