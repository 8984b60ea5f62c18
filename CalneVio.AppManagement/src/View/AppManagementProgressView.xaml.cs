/*
 * Code-behind for a progress window bound to an AppManagementProgressViewModel. Once the native
 * window handle exists, WindowHelper.ResetWindow applies the fixed window style.
 */
using System;
using System.Windows;
using CalneVio.Common.View;
using CalneVio.AppManagement.ViewModel;

namespace CalneVio.AppManagement.View
{
    public partial class AppManagementProgressView : Window
    {
        public AppManagementProgressView(AppManagementProgressViewModel viewModel)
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
