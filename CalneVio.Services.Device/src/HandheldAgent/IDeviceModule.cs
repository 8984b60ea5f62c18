namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The interface for the device module info.
    /// </summary>
    public interface IDeviceModule
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the full version string.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets the module group.
        /// </summary>
        string Group { get; }

        /// <summary>
        /// Gets the module size.
        /// </summary>
        uint Size { get; }

        /// <summary>
        /// Gets the flags.
        /// </summary>
        uint Flags { get; }

        /// <summary>
        /// Gets the code signing data.
        /// </summary>
        uint CodeSigningData { get; }
    }
}
