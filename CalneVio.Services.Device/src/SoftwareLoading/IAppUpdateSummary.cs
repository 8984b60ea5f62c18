namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The interface for IApplicationUpdateSummary.
    /// </summary>
    public interface IAppUpdateSummary
    {
        /// <summary>
        /// Gets the platform version of the device.
        /// </summary>
        string DevicePlatformVersion { get; }

        /// <summary>
        /// Gets the gallavia version of the device.
        /// </summary>
        string DeviceGallaViaVersion { get; }

        /// <summary>
        /// Gets the platform version of the source.
        /// </summary>
        string SourcePlatformVersion { get; }

        /// <summary>
        /// Gets the gallavia version of the source.
        /// </summary>
        string SourceGallaViaVersion { get; }

        /// <summary>
        /// Gets the total required space.
        /// </summary>
        uint TotalRequiredSpace { get; }

        /// <summary>
        /// Gets the total size of hidden applications, data files, and email.
        /// </summary>
        uint TotalHiddenAppsSize { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is system update.
        /// </summary>
        bool IsSystemUpdate { get; }

        /// <summary>
        /// Gets the required action.
        /// </summary>
        UpdateAction RequiredAction { get; }

        /// <summary>
        /// Gets the applications.
        /// </summary>
        IAppInfo[] Applications { get; }
    }
}
