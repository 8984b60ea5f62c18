namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The interface for DeviceALXGroup.
    /// </summary>
    public interface IDeviceALXGroup
    {
        /// <summary>
        /// Gets the group uid.
        /// </summary>
        string Uid { get; }

        /// <summary>
        /// Gets the display name of the group.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the description of the ALX Group.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the version of the ALX Group.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets the vendor of the ALX Group.
        /// </summary>
        string Vendor { get; }

        /// <summary>
        /// Gets the copyright of the ALX Group.
        /// </summary>
        string Copyright { get; }

        /// <summary>
        /// Gets the dependencies of the ALX Group.
        /// </summary>
        string Dependencies { get; }

        /// <summary>
        /// Gets the modules in the ALX Group.
        /// </summary>
        string Modules { get; }
    }
}
