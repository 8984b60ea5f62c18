namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The action required for an application.
    /// </summary>
    public enum UpdateAction
    {
        /// <summary>
        /// None is zero, so an unset action means that nothing is done to the application.
        /// </summary>
        None,
        Remove,
        Install,
        /// <summary>
        /// The values are implicit, from None equal to zero up to Reload equal to five. Code that
        /// stores or compares them by number depends on this order.
        /// </summary>
        Upgrade,
        Downgrade,
        /// <summary>
        /// Reload is different from Upgrade and Downgrade: it reinstalls at an unchanged version.
        /// </summary>
        Reload,
        // Names the callers use.
        Required,
        UpgradeOrStay,
        AddDependency,
        UpdateOptionalDependency,
        NONE = None,
        NoAction = None,
        Uninstall = Remove,
        Update = Upgrade,
        Repair = Reload
    }

    /// <summary>
    /// The interface for IApplication.
    /// </summary>
    public interface IAppInfo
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
        /// Gets the byte size.
        /// </summary>
        uint ByteSize { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is required.
        /// </summary>
        bool Required { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        bool Selected { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is removable.
        /// </summary>
        bool Removable { get; }

        /// <summary>
        /// Gets the required action.
        /// </summary>
        UpdateAction RequiredAction { get; }

        /// <summary>
        /// Gets the children.
        /// </summary>
        IAppInfo[] Children { get; }

        /// <summary>
        /// Gets the device version.
        /// </summary>
        string DeviceVersion { get; }
    }
}
