using System.Collections.Generic;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The interface for the DeviceCapabilities service.
    /// </summary>
    public interface IDeviceCapabilities
    {
        /// <summary>
        /// Gets the device protocol.
        /// </summary>
        uint ServiceBookProtocol { get; }

        /// <summary>
        /// Gets the device's capability data.
        /// </summary>
        byte[] CapabilityData { get; }

        /// <summary>
        /// Gets a value indicating whether Web Software Loads are enabled.
        /// </summary>
        int IsWebSLEnabled { get; }

        /// <summary>
        /// Gets the update patch tpyes supported.
        /// </summary>
        IEnumerable<string> UpdatePatchTypesSupported { get; }
    }
}
