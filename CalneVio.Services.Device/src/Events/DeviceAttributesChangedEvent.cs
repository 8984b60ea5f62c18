/*
 * Composite presentation event whose subscribers receive an IDeviceAttributeChangedEventData
 * payload when it is published.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;

namespace CalneVio.Services.Device.Events
{
    public class DeviceAttributesChangedEvent : CompositePresentationEvent<IDeviceAttributeChangedEventData>
    {
        public DeviceAttributesChangedEvent()
            : base()
        {
        }
    }
}
