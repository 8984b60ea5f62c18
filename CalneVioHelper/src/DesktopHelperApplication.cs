/*
 * Hosts the helper's named-pipe WCF endpoint. Each incoming window-state notification becomes a
 * WindowStateChangeRequested event on the shared event aggregator, where the hidden window reacts
 * to it.
 */
using System.ServiceModel;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.Constants;
using CalneVio.Services.WindowState;
using CalneVioHelper.Common;

namespace CalneVioHelper
{
 /// <summary>
 /// Passing this object to ServiceHost requires single-instance mode. With multiple concurrency,
 /// calls from several clients may run on this one instance at the same time.
 /// </summary>
 [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
 public class DesktopHelperApplication : ApplicationBase, IDesktopHelperChannel
 {
  public DesktopHelperApplication(IRegionManager regionManager, IUnityContainer unityContainer) : base(regionManager,
                                                                                                       unityContainer)
  {
   _eventAggregator = UnityContainer.Resolve<IEventAggregator>();
  }

  public override void InitializeApplication()
  {
   _serviceHost = new ServiceHost(this);
   // The binding settings are read from the configuration section named NamedPipeBinding.
   _serviceHost.AddServiceEndpoint(typeof(IDesktopHelperChannel),
                                   new NetNamedPipeBinding("NamedPipeBinding"),
                                   WcfConstants.DesktopHelperApplicationNamedPipeAddress);
   _serviceHost.Open();
  }

  public void NotifyDesktopWindowStateChange(DesktopWindowState windowState)
  {
   _eventAggregator.GetEvent<WindowStateChangeRequested>().Publish(windowState);
  }

  private ServiceHost _serviceHost;
  private readonly IEventAggregator _eventAggregator;
 }
}
