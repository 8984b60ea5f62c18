/*
 * Window for restore options that binds to its view model. Once its native window exists, it
 * subscribes to close on any ConfigurationEvent and restyles itself to show only a close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.BackupRestore.ViewModel;
using CalneVio.Common.Events;
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Services.Configuration;

namespace CalneVio.BackupRestore.View
{
    public partial class RestoreOptionsView : Window
    {
        public RestoreOptionsView(RestoreOptionsViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Subscribing here rather than in the constructor means the close hook is only set
            // once the window has a source.
            DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>().Subscribe(
                arg => Close());
            WindowHelper.ResetWindow(this, WinStyle.ONLY_CLOSE_BUTTON);
        }
    }
}
