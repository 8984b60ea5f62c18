/*
 * Code-behind for a window that shows an AppInfoViewModel through data binding. Once the native
 * window exists, WindowHelper.ResetWindow applies the fixed window style.
 */
using System;
using System.Windows;
using CalneVio.Common.View;

namespace CalneVio.AppManagement.View
{
    public partial class AppInfoView : Window
    {
        public AppInfoView(ViewModel.AppInfoViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowHelper.ResetWindow(this, WinStyle.Fixed);
        }
    }
}
