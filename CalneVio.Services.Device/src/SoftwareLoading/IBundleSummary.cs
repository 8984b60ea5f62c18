namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The interface for IBundleSummary.
    /// </summary>
    public interface IBundleSummary
    {
        /// <summary>
        /// Gets the hardware identity.
        /// </summary>
        uint HardwareID { get; }

        /// <summary>
        /// Gets the vendor identity.
        /// </summary>
        uint VendorID { get; }

        /// <summary>
        /// Gets the bundles.
        /// </summary>
        IBundleInfo[] Bundles { get; }

        /// <summary>
        /// The bundle to load on the given device.
        /// </summary>
        IBundleInfo GetBestBundleForDevice(IDevice device);
    }
}
