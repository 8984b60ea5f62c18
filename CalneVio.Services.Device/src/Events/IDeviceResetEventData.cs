namespace CalneVio.Services.Device.Events
{
    /// <summary>
    /// Defines the event data of the DeviceReset event.
    /// </summary>
    public interface IDeviceResetEventData
    {
        /// <summary>
        /// Device that was reset.
        /// </summary>
        IDevice Device { get; }
    }

}
