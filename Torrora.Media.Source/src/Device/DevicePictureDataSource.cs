/*
 * Picture data source for a device; it differs from DeviceDataSource only in supplying a
 * picture-specific library updater.
 */
using Torrora.Media.Device;

namespace Torrora.Media.Source.Device
{
    public class DevicePictureDataSource : DeviceDataSource
    {
        public DevicePictureDataSource(MediaSource mediaSource, IDataSourceLoader libraryLoader, IGallaViaInfo device,
                                       IDataSourceChangeWatcher libraryWatcher,
                                       ILibraryChangeDetector libraryChangeDetector)
            : base(mediaSource, libraryLoader, device, libraryWatcher, libraryChangeDetector)
        {
        }

        protected override IDeviceLibraryUpdater CreateLibraryUpdater()
        {
            // The as cast yields null when Library is not a picture library, and the updater then
            // receives null.
            return new DevicePictureLibraryUpdater(Library as DeviceVisualMediaLibrary<DevicePicture>, Device);
        }
    }
}
