namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The interface for the device software status.
    /// </summary>
    public interface IDeviceSoftware
    {
        /// <summary>
        /// Gets the application flash size.
        /// </summary>
        uint ApplicationFlashSize { get; }

        /// <summary>
        /// Gets the data flash size.
        /// </summary>
        uint DataFlashSize { get; }

        /// <summary>
        /// Gets the reserved flash size.
        /// </summary>
        uint ReservedFlashSize { get; }

        /// <summary>
        /// Gets a value indicating whether a password is required to unlock the device.
        /// </summary>
        bool HasPassword { get; }

        /// <summary>
        /// Gets the platform version number.
        /// </summary>
        string PlatformVersion { get; }

        /// <summary>
        /// Gets the gallavia version number.
        /// </summary>
        string GallaViaVersion { get; }

        /// <summary>
        /// Gets the owner's phone number.
        /// </summary>
        string PhoneNumber { get; }

        /// <summary>
        /// Gets the home network id.
        /// </summary>
        string HomeNetwork { get; }

        /// <summary>
        /// Gets the device cid.
        /// </summary>
        string Dcid { get; }

        /// <summary>
        /// Gets the it policy of the device.
        /// </summary>
        IDeviceITPolicy ITPolicy { get; }

        /// <summary>
        /// Gets the java runtime version.
        /// </summary>
        string JavaRuntimeVersion { get; }

        /// <summary>
        /// Gets the display locale.
        /// </summary>
        string DisplayLocale { get; }

        /// <summary>
        /// Gets the legal locale.
        /// </summary>
        string LegalLocale { get; }

        /// <summary>
        /// Gets the current network id.
        /// </summary>
        string CurrentNetwork { get; }

        /// <summary>
        /// Gets the bundle version.
        /// </summary>
        string BundleVersion { get; }

        /// <summary>
        /// Gets the bundle number.
        /// </summary>
        uint? BundleNumber { get; }

        /// <summary>
        /// Gets the SLS authentication token.
        /// </summary>
        string SlsAuthorizationToken { get; }

        /// <summary>
        /// Gets the Shortened Software Version.
        /// </summary>
        string DisplayShortVersion { get; }

        /// <summary>
        /// Gets the Full Software version, including branch name and buildstamp.
        /// </summary>
        string DisplayFullVersion { get; }
    }
}
