/*
 * Shows a fixed dialog that stays open until a ResetDoneEvent is published through the event
 * aggregator, which then closes it.
 */
namespace CalneVio.Shell.Views
{
    using System;
    using System.Windows;

    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Unity;

    using CalneVio.Common;
    using CalneVio.Common.View;
    using CalneVio.Services.Interfaces;
    using CalneVio.Shell.ViewModel;

    /// <summary>
    /// Interaction logic for ResetApplicationOptions.xaml
    /// </summary>
    public partial class ResetApplicationOptions : Window
    {
        public ResetApplicationOptions()
        {
            this.InitializeComponent();

            // wait until the reset is done to close
            var resetdone = DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ResetDoneEvent>();
            resetdone.Subscribe(arg => Close());
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Runs after the base call, when the window's native handle exists, so the
            // fixed-dialog style can be applied to it.
            WindowHelper.ResetWindow(this, WinStyle.FixedDialog);
        }
    }
}
