using Microsoft.Practices.Prism.Events;

namespace CalneVio.Services.Device.Events
{
    /// <summary>
    /// This pub/sub event is published when the device reset.
    /// </summary>
    public class DeviceResetEvent : CompositePresentationEvent<IDeviceResetEventData>
    {
    }
}
