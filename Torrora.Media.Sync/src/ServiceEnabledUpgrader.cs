/*
 * Helps restore sync settings. HasAnyDeviceSyncedMedia checks each known device's
 * "HasMediaEverBeenSynced" setting and caches the answer in a static nullable for the rest of the
 * process. EnableSyncServiceOnUpgrade leaves an enabled service alone. Otherwise it looks in the
 * service's settings folder on the device drive for a settings file whose name ends with the
 * service's formatted library id. A match enables and starts the service.
 */
using System.Linq;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Configuration;
using Torrora.Media.Device;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Configuration;
using Torrora.Media.Sync.SyncProviders;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Utility used to update the ServiceEnabled value based on the history of the devices.
    /// This allows us to restore a device's sync status
    /// from the previous settings if they exist.
    /// </summary>
    internal class ServiceEnabledUpgrader
    {
        /// <summary>
        /// Null means the answer has not been computed yet. Once it is set, later calls return it
        /// unchanged, even if device settings change.
        /// </summary>
        private static bool? DeviceHasSyncedMedia
        {
            get;
            set;
        }
        
        internal static bool HasAnyDeviceSyncedMedia(IUnityContainer container)
        {
            if (ServiceEnabledUpgrader.DeviceHasSyncedMedia != null) return ServiceEnabledUpgrader.DeviceHasSyncedMedia.Value;

            // Setting false first means that with no known devices the result is false. The loop
            // stops at the first device whose flag is true; for example, with devices whose flags
            // are false, true, false, it stops at the second and returns true.
            ServiceEnabledUpgrader.DeviceHasSyncedMedia = false;
            
            var deviceManager = container.Resolve<CalneVio.Services.DeviceManager.IDeviceManager>();
            foreach (var device in deviceManager.KnownDevices)
            {
               ServiceEnabledUpgrader.DeviceHasSyncedMedia = SimpleConfiguration.GetDeviceSetting(container, MediaConfiguration.MediaSection, device.PIN.ToString(),
                    "HasMediaEverBeenSynced", false);
                if (ServiceEnabledUpgrader.DeviceHasSyncedMedia ?? false)
                {
                    break;
                }
            }

            return ServiceEnabledUpgrader.DeviceHasSyncedMedia.Value;
        }

        internal static void EnableSyncServiceOnUpgrade(ISyncService syncService, IGallaViaInfo gallaViaInfo)
        {
            if(syncService.IsEnabled)
            {
                // Don't override valid behavior.
                return;
            }

            Validate.AssertNotNull(gallaViaInfo);
            
            // Find the settings directory and look for a previous Sync settings file.
            IFolderPath settingsFilePath = DestinationResources.GetSettingsFolder(syncService.MediaSource, gallaViaInfo.CurrentDrive);
            string libraryId = ServiceEnabledUpgrader.GetFormattedLibraryId(syncService);
            // Only files with the "fenreto" extension are candidates, and the id must appear at
            // the end of the name without its extension.
            var candidates = settingsFilePath.GetChildFilesWithExtensions("fenreto")
                                             .Where(p => p.FileNameWithoutExtension.EndsWith(libraryId));
            if (candidates.Any())
            {
                // Enable sync service.
                syncService.EnableAndStartUp();
            }
        }

        /// <summary>
        /// A Music service whose default source detector reports AccessGranted gives its library id
        /// in hexadecimal through the "x" format, so 255 becomes "ff". Any other case gives the
        /// MediaSource's integer value as a decimal string. Music services are assumed to be
        /// MusicService.
        /// </summary>
        private static string GetFormattedLibraryId(ISyncService service)
        {
            Validate.AssertNotNull(service);

            if (service.MediaSource == MediaSource.Music)
            {
                var musicService = (MusicService)service;
                MediaSource defaultMusicSource = musicService.DefaultMusicSource;
                if (musicService.DataSourceDetectors[defaultMusicSource].Status == DataSourceStatus.AccessGranted)
                {
                    return musicService.DataSourceDetectors[defaultMusicSource].LibraryInfo.LibraryId.ToString("x");
                }
            }

            return ((int)service.MediaSource).ToString();
        }
    }
}
