using System.Diagnostics.CodeAnalysis;
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Constants for various windows registry paths.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    //Agreed as false positive because constants are used in other project.
    [CoverageExclude]
    //To be excluded because constants do not need to go through code coverage.
    public static class RegistryPaths
    {
        /// <summary>
        /// The device manager settings path
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502")]
        public const string DeviceManagerSettingsPath = @"Software\ZalroLia\Device Manager\Device Settings";

        /// <summary>
        /// The device manager bluetooth path
        /// </summary>
        public const string DeviceManagerBluetoothSettingsPath =
            @"Software\ZalroLia\Device Manager\Bluetooth";

        /// <summary> 
        /// Device manager bluetooth enabled key
        /// </summary>
        public const string DeviceManagerBluetoothEnabledKey = "Enabled";

        /// <summary>
        /// The auto update settings path
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502")]
        public const string AutoUpdateSettingsPath = @"Software\ZalroLia\DesktopAutoUpdate";

        /// <summary>
        /// Auto update enabled key
        /// </summary>
        public const string AutoUpdateEnabledKey = @"AutoUpdateEnabled";

        /// <summary>
        /// Indicate if update is currently performed.
        /// </summary>
        public const string AutoUpdateInProgressKey = @"UpdateInProgress";

        /// <summary>
        /// First time logon constant for Synchronize module
        /// </summary>
        public const string SynchronizePath = @"Software\ZalroLia\GallaVia\Synchronize";

        /// <summary>
        /// To report restore success state.
        /// </summary>
        public const string Restored = "Restored";

        /// <summary>
        /// Installer path.
        /// </summary>
        public const string InstallerPath = @"Software\ZalroLia\Common\Installations";

        /// <summary>
        /// Installer Desktop.
        /// </summary>
        public const string InstallerDesktop = @"Desktop";

        /// <summary>
        /// Installer software description key in registry.
        /// </summary>
        public const string InstallerDeviceSoftwareDescription = @"Description";

        /// <summary>
        /// Installer Desktop bundle.
        /// </summary>
        public const string InstallerDesktopBundle = @"BundleNumber";

        /// <summary>
        /// Installer Desktop Product Directory key in registry.
        /// </summary>
        public const string InstallerDesktopProductDirectory = @"Directory";

        /// <summary>
        /// Installer Desktop Variant key in registry.
        /// </summary>
        public const string InstallerDesktopVariant = @"ProductVariant";

        /// <summary>
        /// Installer Media Sync.
        /// </summary>
        public const string InstallerMediaSync = @"Media Sync";

        /// <summary>
        /// Path for getting organizer data.
        /// </summary>
        public const string OrganizerDataPath = @"Software\ZalroLia\GallaVia\";

        /// <summary>
        /// Organizer data key for App Data Path.
        /// </summary>
        public const string OrganizerDataKey = @"App Data Path";

        /// <summary>
        /// Location of installation capabilities, such as Extension Media Sync status and installation path.
        /// </summary>
        public const string CommonInstallations = @"SOFTWARE\ZalroLia\Common\Installations\Desktop";

        /// <summary>
        /// Path for CertSync Operations
        /// </summary>
        public const string CertSyncPath = @"Software\ZalroLia\GallaVia\CertSync";

        /// <summary>
        /// First time logon constant for SDK
        /// </summary>
        public const string FirstLaunchOptionsPath = @"Software\ZalroLia\GallaVia\";

        /// <summary>
        /// FirstLaunchKey
        /// </summary>
        public const string FirstLaunchKey = @"FirstLaunch";

        /// <summary>
        /// Returns PIN specific data path.
        /// </summary>
        /// <param name="pin">PIN of the device.</param>
        /// <returns>Registry Path of SDK first time logon constant</returns>
        public static string GetPinDataPath(uint pin)
        {
            // The pin is written as eight uppercase hex digits with zero padding. For example, pin
            // 6699 (0x1A2B) gives "Software\...\PINData\00001A2B". Keys written by other code must
            // use the same format to match.
            return string.Format("{0}\\{1:X8}", @"Software\ZalroLia\GallaVia\PINData", pin);
        }

        /// <summary>
        /// Gets the device manager settings path.
        /// </summary>
        /// <param name="pin">The pin.</param>
        /// <returns></returns>
        public static string GetDeviceManagerSettingsPath(uint pin)
        {
            // Same eight-digit hex key under DeviceManagerSettingsPath. Pin 255 gives "...\Device
            // Settings\000000FF".
            return string.Format("{0}\\{1:X8}", DeviceManagerSettingsPath, pin);
        }
    }
}
