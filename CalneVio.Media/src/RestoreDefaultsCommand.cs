/*
 * Resets groups of persisted media settings to their default values when the command runs with a
 * ResetToDefaultSection. The General section commits application-wide values in the media
 * configuration section. Tab selections return to index zero, several behaviours are switched on,
 * music sync stays enabled while picture and video sync and import are disabled, and the discovery
 * screens are shown again. The Notifications section re-enables warnings, both globally and for
 * each device known to the device manager, keyed by the device's PIN text. Any other section value
 * commits nothing.
 */
using System.Collections;
using Torrora.Application.Utilities.Configuration;
using CalneVio.Common.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Common;
using CalneVio.Services.Configuration;
using CalneVio.Common.Resources;

namespace CalneVio.Media
{
    public class RestoreDefaultsCommand : CommandBase
    {
        /// <summary>
        /// The second base argument accepts only ResetToDefaultSection values. RestoreDefaults
        /// casts its argument without a check, so any other argument, including null, throws there.
        /// </summary>
        public RestoreDefaultsCommand() : base(RestoreDefaults, arg => arg is ResetToDefaultSection)
        {

        }

        private static void RestoreDefaults(object resetToDefaultSection)
        {
            ResetToDefaultSection resetOption = (ResetToDefaultSection)resetToDefaultSection;
            // The known devices are fetched for every section, although only the Notifications
            // branch walks them.
            var deviceManagerService = MediaSyncApplication.Resolver.Resolve<IDeviceManager>();
            IEnumerable devices = deviceManagerService.KnownDevices;

            switch (resetOption)
            {
                case (ResetToDefaultSection.General):

                    // Each CommitSetting call here writes one value at global application level
                    // rather than per device.
                    SimpleConfiguration.CommitSetting(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        MediaConfiguration.ScanForThirdPartyTracks,
                        true);

                    SimpleConfiguration.CommitSetting(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        MediaConfiguration.PicturesTabSelectedIndex,
                        0);

                    // The picture and video tab indices both go back to 0, the first tab.
                    SimpleConfiguration.CommitSetting(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        MediaConfiguration.VideosTabSelectedIndex,
                        0);

                    SimpleConfiguration.CommitSetting(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        MediaConfiguration.LaunchiTunesForAlbumArt,
                        true);

                    // This commit and the ones after it in General address settings by literal key
                    // names with an explicit bool type argument, rather than by MediaConfiguration
                    // constants.
                    SimpleConfiguration.CommitSetting(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        MediaConfiguration.RemoteMediaSyncWarnOnExit,
                        true);

                    // Music FSDS
                    SimpleConfiguration.CommitSetting<bool>(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        "IsMusicSyncEnabled",
                        true);

                    // Picture Sync
                    SimpleConfiguration.CommitSetting<bool>(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        "IsPictureSyncEnabled",
                        false);

                    // Picture Import
                    SimpleConfiguration.CommitSetting<bool>(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        "IsPictureImportEnabled",
                        false);

                    // Video Sync
                    SimpleConfiguration.CommitSetting<bool>(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        "IsVideoSyncEnabled",
                        false);

                    // Video Import
                    SimpleConfiguration.CommitSetting<bool>(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        "IsVideoImportEnabled",
                        false);

                    // Music discovery screen
                    SimpleConfiguration.CommitSetting<bool>(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        "ShowMusicDiscoveryScreen",
                        true);

                    // Picture discovery screens
                    SimpleConfiguration.CommitSetting<bool>(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        "ShowPictureDiscoveryScreen",
                        true);

                    // Video discovery screens
                    SimpleConfiguration.CommitSetting<bool>(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        "ShowVideoSyncDiscoveryScreen",
                        true);

                    // General ends here, so it never touches the per-device warning flags that
                    // Notifications handles.
                    break;

                // Notifications first re-enables the pending-selections warning globally, whatever
                // the device list holds.
                case (ResetToDefaultSection.Notifications):
                    SimpleConfiguration.CommitSetting(
                        MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection,
                        ConfigurationLevel.GlobalApplication,
                        MediaConfiguration.ShowPendingSelectionsWarning,
                        true);

                    // The device list is a non-generic IEnumerable, so foreach casts each element
                    // to IDevice and throws on any other type; null entries are skipped by the
                    // check below.
                    foreach (IDevice device in devices)
                    {
                        if (device != null)
                        {
                            // Per-device flags are keyed by the PIN's string form. Setting these
                            // "don't show" flags to false lets the encryption, mobile library and
                            // transcode warnings appear again for that device.
                            SimpleConfiguration.CommitDeviceSetting(
                                MediaSyncApplication.Resolver,
                                MediaConfiguration.MediaSection,
                                device.PIN.ToString(),
                                MediaConfiguration.DontShowMediaEncryptionWarning,
                                false);

                            SimpleConfiguration.CommitDeviceSetting(
                                MediaSyncApplication.Resolver,
                                MediaConfiguration.MediaSection,
                                device.PIN.ToString(),
                                MediaConfiguration.DontShowMobileLibraryWarning,
                                false);

                            // This is the same setting name that TranscodeDisableHelper reads and
                            // writes, keyed by a device's Pin text.
                            SimpleConfiguration.CommitDeviceSetting(
                                MediaSyncApplication.Resolver,
                                MediaConfiguration.MediaSection,
                                device.PIN.ToString(), 
                                MediaConfiguration.DontShowTranscodeDisableWarning, 
                                false);

                            SimpleConfiguration.CommitSetting(
                                MediaSyncApplication.Resolver,
                                MediaConfiguration.MediaSection,
                                ConfigurationLevel.GlobalApplication,
                                MediaConfiguration.ShowFsdsRemoveWarning,
                                true);
                        }
                    }

                    break;
            }
        }

    }
}
