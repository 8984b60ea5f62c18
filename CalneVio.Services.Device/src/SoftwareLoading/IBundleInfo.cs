namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The source type of a device software bundle.
    /// </summary>
    public enum SourceType
    {
        /// <summary>
        /// WebSL is zero, so an unset SourceType reads as a web bundle, not a local one.
        /// </summary>
        WebSL,
        /// <summary>
        /// Local bundles come from sources on the desktop. GetBundleSummary's allowWebSL flag
        /// controls whether WebSL bundles are considered at all.
        /// </summary>
        Local,
        // Names the callers use.
        Net = WebSL
    }

    /// <summary>
    /// The interface for IBundleInfo.
    /// </summary>
    public interface IBundleInfo
    {
        /// <summary>
        /// Gets the bundle source type.
        /// </summary>
        SourceType Type { get; }

        /// <summary>
        /// Gets the bundle identity.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Gets the name of the bundle.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the description of the bundle.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the version of the bundle.
        /// </summary>
        string BundleVersion { get; }

        /// <summary>
        /// Gets the version of the OS image.
        /// </summary>
        string PlatformVersion { get; }

        /// <summary>
        /// Gets the versions of the apps in the bundle.
        /// </summary>
        string GallaViaAppsVersion { get; }

        /// <summary>
        /// Gets the full software version, including branch name and build stamp.
        /// </summary>
        string DisplayFullVersion { get; }

        /// <summary>
        /// Gets a value indicating whether the bundle already exists.
        /// </summary>
        bool Current { get; }

        /// <summary>
        /// Gets a value indicating whether the bundle is the most preferred OS bundle available. (current or target bundle).
        /// </summary>
        bool Preferred { get; }

        /// <summary>
        /// Gets a value indicating whether previous installs of the bundle have failed.
        /// </summary>
        bool BackLevel { get; }

        /// <summary>
        /// Gets a value indicating whether this software bundle is upgrade eligible.
        /// </summary>
        bool UpgradeEligible { get; }

        /// <summary>
        /// True when loading the bundle also upgrades the radio.
        /// </summary>
        bool RadioUpgrade { get; }
    }
}
