/*
 * Code-behind for the application options window. It binds a new ApplicationOptionsViewModel and
 * applies the OpenDialog style after the native window exists.
 */
using System;
using System.Windows;

using CalneVio.Common;
using CalneVio.Common.Events;
using CalneVio.Common.View;
using CalneVio.Services.Configuration;
using CalneVio.Shell.ViewModel;

namespace CalneVio.Shell.Views
{
    public partial class ApplicationOptionsWindow : Window
    {
        public ApplicationOptionsWindow()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            ApplicationOptionsViewModel viewModel = new ApplicationOptionsViewModel();
            this.DataContext = viewModel;

            // Closes this window whenever a ConfigurationEvent is published on the shared event
            // aggregator, whatever its argument.
            DesktopApplication.Resolver.Resolve<Microsoft.Practices.Composite.Events.IEventAggregator>().GetEvent<ConfigurationEvent>().Subscribe(arg => Close());
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.OpenDialog);
        }
    }
}
