/*
 * A mutable holder for a device's software values that implements IDeviceSoftware. Every member is
 * a plain auto-property that the caller sets.
 */
using CalneVio.Services.Device.HandheldAgent;

namespace CalneVio.Services.DeviceManager
{
    public class CachedDeviceSoftware : IDeviceSoftware
    {
        public uint ApplicationFlashSize { get; set; }
        public string GallaViaVersion { get; set; }
        /// <summary>
        /// Unlike the other numeric properties, this one is nullable, so "no bundle number" is kept
        /// apart from zero.
        /// </summary>
        public uint? BundleNumber { get; set; }
        public string BundleVersion { get; set; }
        public string DisplayShortVersion { get; set; }
        public string DisplayFullVersion { get; set; }
        public string CurrentNetwork { get; set; }
        public uint DataFlashSize { get; set; }
        public string Dcid { get; set; }
        public string DisplayLocale { get; set; }
        public string LegalLocale { get; set; }
        public bool HasPassword { get; set; }
        public string HomeNetwork { get; set; }
        /// <summary>
        /// The setter stores the reference it is given, so later changes to that IDeviceITPolicy
        /// object show through here.
        /// </summary>
        public IDeviceITPolicy ITPolicy { get; set; }
        public string JavaRuntimeVersion { get; set; }
        public string PhoneNumber { get; set; }
        public string PlatformVersion { get; set; }
        public uint ReservedFlashSize { get; set; }
        public string SlsAuthorizationToken { get; set; }
    }
}
