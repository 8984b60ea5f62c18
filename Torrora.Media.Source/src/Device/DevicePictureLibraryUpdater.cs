/*
 * Turns a desktop picture that is being placed on the device into a DevicePicture at the
 * destination path, for use by the shared visual media updater.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.Device;
using Torrora.Media.Source.Pictures;

namespace Torrora.Media.Source.Device
{
    internal class DevicePictureLibraryUpdater : DeviceVisualMediaLibraryUpdater<DevicePicture>
    {
        public DevicePictureLibraryUpdater(DeviceVisualMediaLibrary<DevicePicture> library, IGallaViaInfo device)
            : base(library, device)
        {
        }

        /// <summary>
        /// Called by the base updater with the desktop item, its destination on the device, the
        /// target album and a creation time.
        /// </summary>
        protected override DevicePicture ConvertDesktopItemToDeviceItem(IMediaItem desktopMediaItem,
                                                              IFullPath destinationPath, IMediaItemProvider album,
                                                              System.DateTime timeCreated)
        {
            // A desktop item that is not a DesktopPicture yields null instead of throwing.
            var desktopPicture = desktopMediaItem as DesktopPicture;
            return desktopPicture == null ? null : DevicePicture.BuildDevicePictureFromDesktopMediaItem(
                desktopPicture, 
                destinationPath,
                album,
                timeCreated);
        }
    }
}
