/*
 * Code-behind for the main about window. It hands itself to AboutWindowViewModel, binds to it, and
 * applies the OpenDialog style after the native window is created.
 */
using System;
using System.Windows;

using CalneVio.Common.View;
using CalneVio.Shell.ViewModel;

namespace CalneVio.Shell.Views
{
    public partial class AboutWindowView : Window
    {
        public AboutWindowView()
        {
            this.InitializeComponent();
            AboutWindowViewModel viewModel = new AboutWindowViewModel(this);
            this.DataContext = viewModel;
        }


        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.OpenDialog);
        }

    }
}
