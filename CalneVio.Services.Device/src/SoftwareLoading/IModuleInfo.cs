namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The interface for IModuleInfo.
    /// </summary>
    public interface IModuleInfo
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the device version.
        /// </summary>
        string DeviceVersion { get; }

        /// <summary>
        /// Gets the source version.
        /// </summary>
        string SourceVersion { get; }

        /// <summary>
        /// Gets the source path.
        /// </summary>
        string SourcePath { get; }
    }
}
