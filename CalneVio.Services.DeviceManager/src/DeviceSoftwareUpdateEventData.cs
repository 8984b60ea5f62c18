using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;

namespace CalneVio.Services.DeviceManager
{
    /// <summary>
    /// Device Software Update event, used to encapsulate all three software update events.
    /// </summary>
    internal class DeviceSoftwareUpdateEventData : IDeviceSoftwareUpdateEventData
    {
        /// <summary>
        /// Constructor for the event type.
        /// </summary>
        /// <param name="device">Device object</param>
        /// <param name="type">Event type.</param>
        public DeviceSoftwareUpdateEventData(IDevice device, SoftwareUpdateEvent type)
        {
            // Neither argument is checked for null. Both are stored exactly as given and cannot be
            // changed afterwards, so a handler gets the same device and event type that were
            // passed in.
            this.Device = device;
            this.Event = type;
        }

        #region IDeviceSoftwareUpdateEventData Members

        /// <summary>
        /// Device Object
        /// </summary>
        public IDevice Device { get; private set; }

        /// <summary>
        /// Type of event.
        /// </summary>
        public SoftwareUpdateEvent Event { get; private set; }

        #endregion
    }
}
