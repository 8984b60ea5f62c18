/*
 * Loads a device's video library from JSON metadata returned by the device's metadata service, in
 * the same way as the picture loader. Initialize creates an empty library and, on its first call
 * only, the thumbnail resource. LoadLibraryFromMetaData reads the SD card first when present, then
 * internal storage. Videos are grouped into albums by the top-level folder of each path, and only
 * the root folder is skipped. New videos and albums go through _itemsNotifier, and the thumbnail
 * fetcher is primed once both storages are loaded, so Initialize must come first.
 */
using System.Linq;
using System.Threading;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Constants;
using CalneVio.Common.Resources;
using Torrora.Media.Device;
using Torrora.Media.Format.JSON;
using Torrora.Media.Source.DesktopThumbnailDb;
using Torrora.Media.Videos;
using CalneVio.Services.Device.HttpControlChannel;

namespace Torrora.Media.Source.Device
{
    public class DeviceVideosDataSourceLoader : DeviceDataSourceLoader
    {
        public DeviceVideosDataSourceLoader(IGallaViaInfo device)
            : base(device)
        {
        }

        /// <summary>
        /// Returns a new empty library on every call, but the thumbnail resource is built only once
        /// and stays bound to the first library.
        /// </summary>
        public override IMediaLibrary Initialize(IThumbnailLoaderClient thumbnailLoaderClient)
        {
            var visualLibrary = CreateNewLibrary();
            if (_thumbnailResource == null)
            {
                var thumbnailDatabase =
                    new ThumbnailDatabase(
                        ConstantFolders.LocalApplicationData.Combine<IFolderPath>(string.Format(@"{0}\{1}",
                                                                                    "ThumbnailCache",
                                                                                    _device.Pin)),
                        ThumbnailSource.Videos);
                _thumbnailResource =
                    new DeviceVisualMediaLibraryThumbnailResource(thumbnailLoaderClient, thumbnailDatabase,
                        _device.ThumbnailService,
                        new DesktopVideoThumbnailService(SystemEnvironment.Instance.GetOsVersion()),
                        visualLibrary);
            }
            return visualLibrary;
        }

        protected override IMediaLibrary CreateNewLibrary()
        {
            // Fixed integer id for the video library, with the all-videos title.
            return new DeviceVisualMediaLibrary<DeviceVideo>(new IntegerLibraryId(5318008), _device, Language.___AllVideos);
        }

        protected override void LoadLibraryFromMetaData(IMediaLibrary mediaLibrary,
            CancellationToken cancellationToken, bool raiseLibraryChangeEvents)
        {
            // New notifications are allowed only when the caller asks for change events.
            _itemsNotifier.AllowNewNotifications = raiseLibraryChangeEvents;
            var videoLibrary = (DeviceVisualMediaLibrary<DeviceVideo>) mediaLibrary;
            // The all-items album is announced before any video.
            _itemsNotifier.Add(null, videoLibrary.AllItemsAlbum, null);
            if (_device.IsSdCardPresent)
            {
                // The SD card is read only when the device reports one; its videos are added
                // before those in internal storage.
                AddVideosToLibrary(videoLibrary, MetadataSource.SdCard, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
            }
            AddVideosToLibrary(videoLibrary, MetadataSource.InternalStorage, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            // Runs after both storages are loaded, so the fetcher sees every video.
            PrimeDeviceThumbnailFetcher(videoLibrary);
        }

        private void AddVideosToLibrary(DeviceVisualMediaLibrary<DeviceVideo> library,
                                        MetadataSource metadataSource, CancellationToken cancellationToken)
        {
            using (var resultsSream = _device.MetaDataService.GetVideosMetadata(metadataSource))
            {
                // A null stream ends the call only for the SD card; for internal storage it is
                // passed on to the reader.
                if ((resultsSream == null) &&
                    (metadataSource == MetadataSource.SdCard))
                {
                    return;
                }
                var jsonReader = new JsonMediaReader<JsonVideo>();
                var filestore = _device.UnifiedFolderPath;
                foreach (var jsonVideo in jsonReader.ReadList(resultsSream))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    IMediaItemProvider addedAlbum = null;
                    // The album is the first segment of BasePath: "Movies\Clips" gives album
                    // "Movies", so videos in nested folders join their top-level album.
                    var baseFolder = jsonVideo.BasePath.Split('\\')[0];
                    var albumFolderPath = filestore.CombineFolder(baseFolder);
                    // Only videos directly in the root are skipped; unlike the picture loader,
                    // there is no protected_media or music\.tmp check.
                    if (albumFolderPath.IsRoot)
                    {
                        continue;
                    }
                    DeviceAlbum<DeviceVideo> album;
                    // The album is created when its first video arrives, and addedAlbum is set
                    // only then, so each new album is reported once.
                    if (!library.TryGetAlbum(albumFolderPath, out album))
                    {
                        album = library.CreateAlbum(albumFolderPath);
                        addedAlbum = album;
                    }

                    // The full BasePath folder is the video's location, and the file name is added
                    // by BuildDeviceVideoFromJson.
                    var filePath = filestore.CombineFolder(jsonVideo.BasePath);
                    var video =
                        DeviceVideo.BuildDeviceVideoFromJson(jsonVideo, album, filePath,
                                                                  metadataSource);
                    library.Add(video);
                    _itemsNotifier.Add(video, addedAlbum, null);
                }
                // Flushed once per storage. A cancellation inside the loop throws before this
                // line, so pending notifications are not flushed.
                _itemsNotifier.Flush();
            }
        }

        private void PrimeDeviceThumbnailFetcher(DeviceVisualMediaLibrary<DeviceVideo> library)
        {
            // The cast requires the resource's fetcher to be a DeviceThumbnailFetcher of
            // IVisualMediaItem; any other fetcher throws InvalidCastException.
            var thumbnailFetcher = ((DeviceThumbnailFetcher<IVisualMediaItem>) _thumbnailResource.ThumbnailFetcher);
            thumbnailFetcher.Prime(library.GetLeafMediaItems().Cast<IVisualMediaItem>());
        }
    }
}
