using System;

using Torrora.Common.Utilities;
using CalneVio;
using CalneVio.Services.Logging;
using CalneVio.Services.Device;
using CalneVio.Services.Device.SoftwareLoading;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Version comparisons for choosing a software bundle to offer a device.
    /// </summary>
    public static class VersionNumberHelperExtensions
    {
        /// <summary>
        /// Determines whether this bundle is an upgrade for the device.
        /// If so, this bundle is a valid candidate for software download or update.
        /// </summary>
        /// <param name="bundle">the bundle to act on</param>
        /// <param name="device">the device to compare to</param>
        /// <returns><c>true</c> if the bundle represents an upgrade, <c>false</c> otherwise</returns>
        public static bool IsUpgradeFor(this IBundleInfo bundle, IDevice device)
        {
            // A device with no bundle version is compared on its apps version instead, for both
            // sides, so the two values always come from the same field.
            bool useOsVersion = !string.IsNullOrEmpty(device.BundleVersion);
            VersionInfo bundleVersion = new VersionInfo(useOsVersion ? bundle.BundleVersion : bundle.GallaViaAppsVersion);
            VersionInfo deviceVersion = new VersionInfo(useOsVersion ? device.BundleVersion : device.GallaViaAppsVersion);
            return bundleVersion > deviceVersion;
        }

        /// <summary>
        /// Gets the best bundle for device.
        /// </summary>
        /// <param name="bundleSummary">the bundle summary to act on</param>
        /// <param name="device">the device to compare to</param>
        public static IBundleInfo GetBestBundleForDevice(this IBundleSummary bundleSummary, IDevice device)
        {
            IBundleInfo bundle = null;
            
            foreach (var b in bundleSummary.Bundles)
            {
                LogService.Logger.InfoFormat("Check device software update - bundle version is {0}.", b.DisplayFullVersion);
                if (b.Preferred)
                {
                    LogService.Logger.InfoFormat("Check device software update - preferred bundle is {0}.", b.DisplayFullVersion);
                }

                if (!b.UpgradeEligible)
                {
                    LogService.Logger.InfoFormat("Check device software update - bundle is not eligible.");
                    continue;
                }

                // Bundles that are not newer than the device are skipped without logging.
                if (!b.IsUpgradeFor(device))
                    continue;
                LogService.Logger.InfoFormat("Check device software update - the bundle version ({0}) is an upgrade for current device version {1}.", 
                                             b.DisplayFullVersion, device.DisplayFullVersion);
                
                if (bundle == null)
                {
                    LogService.Logger.InfoFormat("Check device software update - current highest version is {0}.", b.DisplayFullVersion);
                    bundle = b;
                    continue;
                }

                LogService.Logger.InfoFormat("Check device software update - compare with the current highest bundle version.");
                
                // Candidates are ranked by bundle version even when the device was matched on apps
                // version. On a tie the first bundle seen is kept, since only a strictly greater
                // version replaces it.
                VersionInfo bb = new VersionInfo(bundle.BundleVersion);
                VersionInfo bv = new VersionInfo(b.BundleVersion);
                if (bv.CompareTo(bb) > 0)
                {
                    LogService.Logger.InfoFormat("Check device software update - current highest version is now {0}.", b.DisplayFullVersion);
                    bundle = b;
                }
            }

            return bundle;
        }
    }
}
