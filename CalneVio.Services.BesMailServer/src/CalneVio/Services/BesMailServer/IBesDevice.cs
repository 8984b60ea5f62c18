using System;

namespace CalneVio.Services.BesMailServer
{
    /// <summary>
    /// Describes a user device.
    /// </summary>
    public interface IBesDevice
    {
        /// <summary>
        /// Gets the PIN of the device.
        /// </summary>
        uint Pin
        {
            get;
        }

        /// <summary>
        /// Gets the type of radio.
        /// </summary>
        Enum Radio
        {
            get;
        }
    }
}
