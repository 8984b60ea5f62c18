/*
 * Turns a desktop video that is being placed on the device into a DeviceVideo at the destination
 * path, for use by the shared visual media updater.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.Device;
using Torrora.Media.Source.Videos;

namespace Torrora.Media.Source.Device
{
    public class DeviceVideoLibraryUpdater : DeviceVisualMediaLibraryUpdater<DeviceVideo>
    {
        public DeviceVideoLibraryUpdater(DeviceVisualMediaLibrary<DeviceVideo> library, IGallaViaInfo device)
            : base(library, device)
        {
        }

        /// <summary>
        /// Called by the base updater with the desktop item, its destination on the device, the
        /// target album and a creation time.
        /// </summary>
        protected override DeviceVideo ConvertDesktopItemToDeviceItem(IMediaItem desktopMediaItem,
                                                              IFullPath destinationPath, IMediaItemProvider album,
                                                              System.DateTime timeCreated)
        {
            // A desktop item that is not a DesktopVideo yields null instead of throwing.
            var desktopVideo = desktopMediaItem as DesktopVideo;
            return desktopVideo == null
                       ? null
                       : DeviceVideo.BuildDeviceVideoFromDesktopMediaItem(desktopVideo, destinationPath, album, timeCreated);
        }
    }
}
