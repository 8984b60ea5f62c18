/*
 * Each device PIN becomes its registry key name as eight uppercase, zero-padded hex digits, so PIN
 * 42 reads and writes key "0000002A". Every method hands its values straight to
 * RegistryManagerMediaSync, and GetWifiEnabledDevicePins turns those key names back into PINs. A
 * get and its set meet at the same key only because both format the PIN the same way.
 */
using System.Collections.Generic;
using System.Globalization;
using Torrora.Application.Utilities;

namespace Torrora.Media.Sync.MobileMediaSync
{
    /// <summary>
    /// The Wi-Fi music sync settings of devices that need not be connected, kept per device PIN ("X8") under the
    /// media sync WMS registry key (RegistryManagerMediaSync); the configuration migrator moves them here.
    /// </summary>
    public class MobileMediaSyncDisconnectedRegistryManager : IMobileMediaSyncDisconnectedConfigurationManager
    {
        public void GetLibraryHash(uint devicePin, out string md5Hash, out string deviceMd5Hash)
        {
            // The registry manager fills both out values; this method only formats the PIN.
            RegistryManagerMediaSync.GetWifiLibraryHashes(devicePin.ToString("X8"), out md5Hash, out deviceMd5Hash);
        }

        public void SetLibraryHash(uint devicePin, string md5Hash, string deviceMd5Hash)
        {
            RegistryManagerMediaSync.SetWifiLibraryHashes(devicePin.ToString("X8"), md5Hash, deviceMd5Hash);
        }

        public IEnumerable<uint> GetWifiEnabledDevicePins()
        {
            // Being an iterator, the method reads the registry only when the caller enumerates it.
            foreach (string pinKey in RegistryManagerMediaSync.GetWifiDevicePins())
            {
                uint pin;
                // A key name that is not hex, or that exceeds a uint, is skipped rather than
                // thrown on; "0000002A" yields 42.
                if (uint.TryParse(pinKey, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out pin))
                {
                    yield return pin;
                }
            }
        }

        public string GetBaselineIncrementalLibraryHash(uint devicePin)
        {
            return RegistryManagerMediaSync.GetWifiBaselineIncrementalHash(devicePin.ToString("X8"));
        }

        public void SetBaselineIncrementalLibraryHash(uint devicePin, string md5Hash)
        {
            RegistryManagerMediaSync.SetWifiBaselineIncrementalHash(devicePin.ToString("X8"), md5Hash);
        }

        public void SetJavaAppsVersion(uint devicePin, string javaAppsVersion)
        {
            RegistryManagerMediaSync.SetJavaAppsVersion(devicePin.ToString("X8"), javaAppsVersion);
        }

        public string GetJavaAppsVersion(uint devicePin)
        {
            return RegistryManagerMediaSync.GetJavaAppsVersion(devicePin.ToString("X8"));
        }
    }
}
