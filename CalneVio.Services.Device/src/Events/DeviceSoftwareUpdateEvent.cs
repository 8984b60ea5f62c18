/*
 * Composite presentation event whose subscribers receive an IDeviceSoftwareUpdateEventData payload
 * when it is published.
 */
namespace CalneVio.Services.Device.Events
{
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Presentation.Events;

    public class DeviceSoftwareUpdateEvent : CompositePresentationEvent<IDeviceSoftwareUpdateEventData>
    {
        public DeviceSoftwareUpdateEvent()
            : base()
        { 
        }
    }
}
