/*
 * A device properties dialog that creates its own view model and gives itself the dialog window
 * style once its native window exists. Whenever a ConfigurationEvent is published through the
 * application's event aggregator, the dialog closes itself.
 */
namespace CalneVio.Shell.Views
{
    using CalneVio.Services.Configuration;
    using CalneVio.Common;
    using CalneVio.Common.Events;
    using CalneVio.Common.View;
    using CalneVio.Shell.ViewModel;
    using System;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
    using System.Windows;
    using System.Windows.Controls;



    public partial class DeviceProperties : Window
    {
       public DeviceProperties()
        {
            this.InitializeComponent();
            this.DataContext = new DevicePropertiesViewModel();
            // The aggregator is resolved through DesktopApplication.Resolver, which MainWindow
            // sets in its constructor, so this window has to be created after that.
            DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>().Subscribe(arg =>
                {
                    this.Close();
                });
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.DLGSTYLE);
        }
    }
}
