using System;
using System.ServiceModel;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Configuration;
using CalneVio.Common.Constants;
using CalneVio.Common.Utils;
using CalneVio.Services.Configuration;
using CalneVio.Services.WindowState;

namespace CalneVio.Shell
{
    /// <summary>
    /// The Shell's module "CalneVio.Shell.DesktopHelperTrayApplication": the named-pipe service through which the
    /// helper's tray icon (CalneVioHelper.exe) asks the running desktop program to show itself or to exit. A request
    /// goes to the window-state service. Pipe calls run on worker threads. Minimizing the main window goes to the tray
    /// when the MinimizeToTray option is on, and each window state is handed to the helper over its pipe, which shows
    /// its tray icon and menu for it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DesktopHelperTrayApplication : ApplicationBase, IDesktopChannel
    {
        private ServiceHost _serviceHost;

        public DesktopHelperTrayApplication(IRegionManager regionManager, IUnityContainer unityContainer)
            : base(regionManager, unityContainer)
        {
        }

        public override void InitializeApplication()
        {
            InternalCommands.ApplicationMinimizedCommand.RegisterCommand(new DelegateCommand<object>(OnApplicationMinimized));
            UnityContainer.Resolve<IEventAggregator>().GetEvent<WindowStateChangeRequested>().Subscribe(NotifyDesktopHelper, ThreadOption.BackgroundThread, true);

            // The binding configuration NamedPipeBinding comes from CalneVio.exe.config.
            _serviceHost = new ServiceHost(this);
            _serviceHost.AddServiceEndpoint(typeof(IDesktopChannel),
                                            new NetNamedPipeBinding(WcfConstants.NamedPipeBinding),
                                            WcfConstants.DesktopApplicationNamedPipeAddress);
            _serviceHost.Open();
        }

        public void RequestWindowStateChange(DesktopWindowState requestedState)
        {
            UnityContainer.Resolve<IWindowStateService>().RequestWindowStateChange(requestedState);
        }

        private void OnApplicationMinimized(object arg)
        {
            if (SimpleConfiguration.GetConfigurationSetting(UnityContainer, "ApplicationOptions", ConfigurationLevel.User, ApplicationOptionsConfigurationSection.MinimizeToTray, false).GetValue(false))
            {
                UnityContainer.Resolve<IWindowStateService>().RequestWindowStateChange(DesktopWindowState.Tray);
            }
        }

        /// <summary>The helper may not be running: a failed pipe call is ignored, as the helper does with its calls.</summary>
        private static void NotifyDesktopHelper(DesktopWindowState windowState)
        {
            try
            {
                using (var clientProxy = new ChannelFactoryClient<IDesktopHelperChannel>(WcfConstants.DesktopHelperApplicationNamedPipeAddress))
                {
                    IDesktopHelperChannel helperChannel;
                    if (clientProxy.TryGetChannel(out helperChannel))
                    {
                        helperChannel.NotifyDesktopWindowStateChange(windowState);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
