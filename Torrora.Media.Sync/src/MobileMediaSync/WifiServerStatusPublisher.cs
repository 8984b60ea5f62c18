using System.ServiceModel;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.MobileMediaSync;

namespace Torrora.Media.Sync.MobileMediaSync
{
    /// <summary>
    /// The one instance the media server's status host serves ("net.pipe://localhost/CalneVio.MediaServer"): the helper
    /// process publishes the Wi-Fi server's status through it, and it hands each status on as a WifiServerStatusChanged
    /// event of the program's event aggregator.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WifiServerStatusPublisher : DisposableBase, IWifiServerStatusPublisher
    {
        private readonly IEventAggregator _aggregator;

        public WifiServerStatusPublisher(IEventAggregator aggregator)
        {
            _aggregator = aggregator;
        }

        public void PublishStatus(WifiServerStatus status)
        {
            if (!IsDisposed)
            {
                _aggregator.GetEvent<WifiServerStatusChanged>().Publish(status);
            }
        }

        public bool IsDesktopRunning()
        {
            return !IsDisposed;
        }
    }
}
