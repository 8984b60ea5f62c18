using System;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The interface for the device IT polity info.
    /// </summary>
    public interface IDeviceITPolicy
    {
        /// <summary>
        /// Gets the IT polity name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the IT polity time stamp.
        /// </summary>
        DateTime TimeStamp { get; }
    }
}
