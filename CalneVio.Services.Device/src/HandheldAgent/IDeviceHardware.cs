namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The interface for the device hardware service.
    /// </summary>
    public interface IDeviceHardware
    {
        /// <summary>
        /// Gets the hardware id.
        /// </summary>
        uint HardwareId { get; }

        /// <summary>
        /// Gets the vendor id.
        /// </summary>
        uint VendorId { get; }

        /// <summary>
        /// Gets the flash size.
        /// </summary>
        ulong FlashSize { get; }

        /// <summary>
        /// Gets the color depth.
        /// </summary>
        uint ColorDepth { get; }

        /// <summary>
        /// Gets the horizontal resolution.
        /// </summary>
        uint ResolutionHorizontal { get; }

        /// <summary>
        /// Gets the vertical resolution.
        /// </summary>
        uint ResolutionVertical { get; }

        /// <summary>
        /// Gets the screen width.
        /// </summary>
        uint ScreenWidth { get; }

        /// <summary>
        /// Gets the screen height.
        /// </summary>
        uint ScreenHeight { get; }

        /// <summary>
        /// Gets a value indicating whether the bootrom is secured.
        /// </summary>
        bool SecureBootrom { get; }

        /// <summary>
        /// Gets the pin hex string.
        /// </summary>
        string Pin { get; }

        /// <summary>
        /// Gets the bootrom version.
        /// </summary>
        string BootromVersion { get; }

        /// <summary>
        /// Gets the model name.
        /// </summary>
        string ModelName { get; }

        /// <summary>
        /// Gets the network type.
        /// </summary>
        string NetworkType { get; }

        /// <summary>
        /// Gets the device imei.
        /// </summary>
        string Imei { get; }

        /// <summary>
        /// Gets the supported networks.
        /// </summary>
        string NetworksSupported { get; }

        /// <summary>
        /// Gets the board serial number.
        /// </summary>
        string BoardSerialNumber { get; }
    }
}
