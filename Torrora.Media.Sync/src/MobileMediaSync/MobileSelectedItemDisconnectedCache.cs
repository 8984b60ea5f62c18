using System.Linq;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.DataAccess;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.MobileMediaSync
{
    /// <summary>
    /// The music tracks selected for a device, kept on the device in the library's transaction file so that Wi-Fi
    /// syncs made while the device is not connected know the selection. The selection is the music service's while
    /// the device is the connected one; for another device nothing is known and the file is left empty.
    /// </summary>
    internal class MobileSelectedItemDisconnectedCache
    {
        private readonly uint _devicePin;
        private readonly IMusicLibrary _library;
        private readonly IUnityContainer _container;

        public MobileSelectedItemDisconnectedCache(uint devicePin, IMusicLibrary library, IUnityContainer container)
        {
            _devicePin = devicePin;
            _library = library;
            _container = container;
        }

        /// <summary>Writes the selected tracks of the library into the transaction file, replacing its content.</summary>
        public void SaveNewCacheFile(IFilePath cacheFilePath)
        {
            var api = _container.Resolve<IBBMusicSyncAPI>();
            var dataAccess = _container.Resolve<AccessorCachedTransactionFiles>()
                .GetDataAccess<SyncTransactionDataAccessForImport>(cacheFilePath, null);
            dataAccess.Clear();

            var device = api.DeviceManager.CurrentDevice;
            if (device != null && device.Pin == _devicePin)
            {
                foreach (IMusicTrack track in api.GetService<IMusicService>().GetSelectedMediaItems<IMusicTrack>()
                             .Where(selected => _library.Tracks.Contains(selected)))
                {
                    long size;
                    track.Location.TryGetFileSizeInBytes(FileInfoRefreshPolicy.Cached, out size);
                    dataAccess.Add(typeof(IMusicTrack), track.Id, track.Location.FullPath, size, 0, null);
                }
            }
            dataAccess.Commit();
        }
    }
}
