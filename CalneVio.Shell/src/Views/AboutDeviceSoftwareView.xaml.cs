/*
 * Code-behind for the device software about window. It passes itself to its view model, uses that
 * model as its data context, and applies the OpenDialog style once the native window exists.
 */
using System;
using System.Windows;

using CalneVio.Common.View;
using CalneVio.Shell.ViewModel;

namespace CalneVio.Shell.Views
{
    public partial class AboutDeviceSoftwareView : Window
    {
        private AboutDeviceSoftwareViewModel ViewModel { get; set; }

        public AboutDeviceSoftwareView()
        {
            InitializeComponent();
            this.ViewModel = new AboutDeviceSoftwareViewModel(this);
            this.DataContext = ViewModel;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.OpenDialog);
        }

    }
}
