using System.ServiceModel;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Constants;
using CalneVio.Services.WindowState;

namespace CalneVio.Shell
{
    /// <summary>
    /// The Shell's module "CalneVio.Shell.DesktopHelperTrayApplication": the named-pipe service through which the
    /// helper's tray icon (CalneVioHelper.exe) asks the running desktop program to show itself or to exit. A request
    /// goes to the window-state service. Pipe calls run on worker threads.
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
    }
}
