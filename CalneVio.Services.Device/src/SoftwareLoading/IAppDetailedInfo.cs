namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The interface for the IApplicationDetailedInfo.
    /// </summary>
    public interface IAppDetailedInfo
    {
        /// <summary>
        /// Gets the ID.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets the vendor.
        /// </summary>
        string Vendor { get; }

        /// <summary>
        /// Gets the copyright.
        /// </summary>
        string CopyRight { get; }

        /// <summary>
        /// Gets the source.
        /// </summary>
        string Source { get; }

        /// <summary>
        /// Gets the modules.
        /// </summary>
        IModuleInfo[] Modules { get; }

        /// <summary>
        /// Gets the dependences.
        /// </summary>
        IAppDependency[] Dependencies { get; }
    }
}
