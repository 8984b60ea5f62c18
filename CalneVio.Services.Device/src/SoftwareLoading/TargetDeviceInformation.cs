using System;

namespace CalneVio.Services.Device.SoftwareLoading
{
	/// <summary>
	/// Represents the properties of a target device that will be loaded with software
	/// </summary>
	public class TargetDeviceInformation
	{
        /// <summary>
        /// PIN of the device
        /// </summary>
        public UInt32 Pin { get; set; }

        /// <summary>
        /// GUID of the device
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// Hardware identifier, as reported by the device, eg 9000
        /// </summary>
        public UInt32 HardwareID { get; set; }

        /// <summary>
        /// Vendor id, by zero, if too low an id is reported by the device.
        /// </summary>
        public UInt32 VendorID
        {
            // Returns 0 when the value assigned was below 100.
            get
            {
                return m_VendorID;
            }
            set
            {
                // Any value under 100 is stored as 0. For example 99 becomes 0, while 100 and 5000
                // are kept.
                m_VendorID = (value < 100) ? 0 : value;
            }
        }
        private UInt32 m_VendorID;

        /// <summary>
        /// The IMEI of the device, if available.
        /// </summary>
        public string IMEI { get; set; }

        /// <summary>
        /// The board serial number.
        /// </summary>
        public string BoardSerialNumber { get; set; }

        /// <summary>
        /// The device bundle version of the device, eg P9000-N-5.0.0.565
        /// </summary>
        public string BundleVersion { get; set; }

        /// <summary>
        /// The platform version of the devices.
        /// </summary>
        public string PlatformVersion { get; set; }

        /// <summary>
        /// The devices gallavia version
        /// </summary>
        public string GallaViaVersion { get; set; }

        /// <summary>
        /// The display locale of the device
        /// </summary>
        public string DisplayLocale { get; set; }

        /// <summary>
        /// The legal locale of the device
        /// </summary>
        public string LegalLocale { get; set; }

        // Determines if the security level is unsecure or if it is one of the secure security levels
        /// <summary>
        /// True if the device is unsecure, false if the device is secure level 1,2,3 or 4
        /// </summary>
        public bool BootromSecure { get; set; }

        /// <summary>
        /// If the device has a radio, this is the radio version string, eg: AT&amp;T_7.1.0.260
        /// </summary>
        public string DeviceRadioVersion { get; set; }

        /// <summary>
        /// If the device has a radio, this is the home networks supported string, eg: 113, 76, -1, 12, 175
        /// </summary>
        public string DeviceHomeNPC { get; set; }

        /// <summary>
        /// If the device has a radio, this is the Current networks supported string, eg: 113, 76, -1, 12, 175
        /// </summary>
        public string DeviceCurrentNPC { get; set; }

        /// <summary>
        /// Identity modulie
        /// </summary>
        public string Efgid1 { get; set; }

        /// <summary>
        /// Identity modulie
        /// </summary>
        public string Iccid { get; set; }

        /// <summary>
        /// Identity modulie
        /// </summary>
        public string Msisdn { get; set; }

        /// <summary>
        /// Identity modulie
        /// </summary>
        public string Imsi { get; set; }

        /// <summary>
        /// Identity modulie
        /// </summary>
        public string Bbid_id { get; set; }

        /// <summary>
        /// Identity modulie
        /// </summary>
        public string Bbid_ecoid { get; set; }

        /// <summary>
        /// Identity modulie
        /// </summary>
        public string BesSrpId { get; set; }

        /// <summary>
        /// Binary patch types supported by the device, string of form: {[patch type id] -> patch type version, ... }. For example,
        /// {2 -> 1.1.0.0}
        /// </summary>
        public string SupportedBinaryPatchTypes { get; set; }

        /// <summary>
        /// Access token provided to device for currently running load session, or empty string.
        /// </summary>
        public string slsAuthorizationToken { get; set; }

        /// <summary>
        /// True if the device is bricked
        /// </summary>
        public bool IsBricked { get; set; }

        /// <summary>
        /// True if the device is a network device
        /// </summary>
        public bool IsNetworkDevice { get; set; }
    }
}
