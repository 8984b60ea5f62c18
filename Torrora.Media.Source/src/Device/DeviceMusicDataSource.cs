/*
 * Specializes the device data source for music by supplying a music library updater and by reading
 * each item's added date from its track.
 */
using System;
using Torrora.Media.Music;
using CalneVio.Services.Device.Interfaces;
using CalneVio.Services.Device.HttpControlChannel;
using Torrora.Common.Utilities;
using Torrora.Media.Device;

namespace Torrora.Media.Source.Device
{
    public class DeviceMusicDataSource : DeviceDataSource
    {
        public DeviceMusicDataSource(MediaSource mediaSource, 
                                    IDataSourceLoader libraryLoader, 
                                    IGallaViaInfo device, 
                                    IDataSourceChangeWatcher libraryWatcher,
                                    ILibraryChangeDetector libraryChangeDetector)
            : base(mediaSource, libraryLoader, device,  libraryWatcher, libraryChangeDetector)
        {
            

        }


        protected override IDeviceLibraryUpdater CreateLibraryUpdater()
        {
            
            // The as cast yields null when Library is not a DeviceMusicLibrary, and that null is
            // passed straight to the updater.
            return new DeviceMusicLibraryUpdater(Library as DeviceMusicLibrary);
        }


        protected override DateTime GetDateAdded(IDiscreteMediaItem item)
        {
            // The direct cast throws InvalidCastException for any item that is not a
            // DeviceMusicTrack.
            return ((DeviceMusicTrack) item).DateAdded;
        }
    }
}
