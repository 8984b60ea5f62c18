/*
 * Checks that a window-state notice sent to the helper through its channel interface is
 * republished on the event aggregator registered in the Unity container, where a list subscribed
 * to WindowStateChangeRequested collects it.
 */
using System.Collections.Generic;
using CalneVio.Services.WindowState;
using CalneVioHelper;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Unity;
using Xunit;

namespace CalneVio.Tests.Helper
{
    public class HelperServiceTests
    {
        // The pipe itself (NetNamedPipeBinding) does not run under Mono; the call arrives here as the service host
        // hands it on.
        [Fact]
        public void AWindowStateNoticeFromTheDesktopProgramReachesTheHelpersSubscribers()
        {
            var container = new UnityContainer();
            var aggregator = new EventAggregator();
            container.RegisterInstance<IEventAggregator>(aggregator);
            var received = new List<DesktopWindowState>();
            // The true argument keeps the subscriber referenced strongly, so the list's Add
            // delegate cannot be collected before the notice arrives.
            aggregator.GetEvent<WindowStateChangeRequested>().Subscribe(received.Add, true);
            IDesktopHelperChannel channel = new DesktopHelperApplication(new RegionManager(), container);

            channel.NotifyDesktopWindowStateChange(DesktopWindowState.Exiting);

            // Exiting comes out as a single Close request, not as Exiting.
            Assert.Equal(new[] { DesktopWindowState.Close }, received.ToArray());
        }
    }
}
