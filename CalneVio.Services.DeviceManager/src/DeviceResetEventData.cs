namespace CalneVio.Services.DeviceManager
{
    using CalneVio.Services.Device;
    using CalneVio.Services.Device.Events;

    /// <summary>
    /// Device reset event arguments.
    /// </summary>
    public class DeviceResetEventData : IDeviceResetEventData
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="device">Device instance.</param>
        public DeviceResetEventData(IDevice device)
        {
            // Device is assigned only here, since its setter is private.
            this.Device = device;
        }

        /// <summary>
        /// Device instance.
        /// </summary>
        public IDevice Device { get; private set; }
    }
}
