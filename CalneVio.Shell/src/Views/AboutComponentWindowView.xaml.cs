/*
 * Code-behind for the about-components window. It binds the window to a new
 * AboutComponentWindowViewModel and, once the native window exists, applies the OpenDialog window
 * style.
 */
using System;
using System.Windows;
using System.Windows.Interop;

using CalneVio.Common.View;
using CalneVio.Shell.ViewModel;

namespace CalneVio.Shell.Views
{
    public partial class AboutComponentWindowView : Window
    {
        public AboutComponentWindowView()
        {
            this.InitializeComponent();
            
            // Insert code required on object creation below this point.
            AboutComponentWindowViewModel viewModel = new AboutComponentWindowViewModel();
            this.DataContext = viewModel;
        }


        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Runs after base.OnSourceInitialized, when the window handle has been created.
            WindowHelper.ResetWindow(this, WinStyle.OpenDialog);
        }
    }
}
