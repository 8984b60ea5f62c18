namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The interface for the device status info.
    /// </summary>
    public interface IDeviceStatus
    {
        /// <summary>
        /// Gets the Radio Signal Strength indicator value.
        /// </summary>
        uint RadioSignalStrengthIndicator { get; }

        /// <summary>
        /// Gets the free application space.
        /// </summary>
        ulong FreeApplicationSpace { get; }

        /// <summary>
        /// Gets the battery charge level.
        /// </summary>
        uint BatteryLevel { get; }

        /// <summary>
        /// Gets the device up time in milliseconds.
        /// </summary>
        ulong UpTime { get; }
    }
}
