/*
 * Loads a device's picture library from JSON metadata returned by the device's metadata service.
 * Initialize creates an empty library and, on its first call only, the thumbnail resource.
 * LoadLibraryFromMetaData then reads the SD card first when one is present, then internal storage.
 * It groups pictures into albums named after the top-level folder of each path and skips pictures
 * in unsupported folders. Every added picture goes through _itemsNotifier, together with its album
 * when that album is new. Once both storages are read, the thumbnail fetcher is primed with every
 * leaf item. Initialize must run before loading, because priming reads _thumbnailResource.
 */
using System.Linq;
using System.Threading;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Constants;
using CalneVio.Common.Resources;
using Torrora.Media.Device;
using Torrora.Media.Format.JSON;
using Torrora.Media.Pictures;
using Torrora.Media.Source.DesktopThumbnailDb;
using CalneVio.Services.Device.HttpControlChannel;

namespace Torrora.Media.Source.Device
{
    public class DevicePicturesDataSourceLoader : DeviceDataSourceLoader
    {
        public DevicePicturesDataSourceLoader(IGallaViaInfo device)
            : base(device)
        {
        }

        /// <summary>
        /// Returns a new empty library on every call, but the thumbnail resource is built only
        /// once, so later calls keep the resource bound to the first library.
        /// </summary>
        public override IMediaLibrary Initialize(IThumbnailLoaderClient thumbnailLoaderClient)
        {
            var visualLibrary = CreateNewLibrary();
            if (_thumbnailResource == null)
            {
                // Thumbnails are cached per device: a ThumbnailCache folder under local
                // application data, with one subfolder named after the device's Pin.
                var rootFolderPath = ConstantFolders.LocalApplicationData.Combine<IFolderPath>("ThumbnailCache");
                var thumbnailDatabase =
                    new ThumbnailDatabase(rootFolderPath.Combine<IFolderPath>(_device.Pin.ToString()),
                        ThumbnailSource.Pictures);
                _thumbnailResource =
                    new DeviceVisualMediaLibraryThumbnailResource(thumbnailLoaderClient, thumbnailDatabase,
                        _device.ThumbnailService,
                        new DesktopPictureThumbnailService(SystemEnvironment.Instance.GetOsVersion()),
                        visualLibrary);
            }
            return visualLibrary;
        }

        protected override IMediaLibrary CreateNewLibrary()
        {
            // Fixed integer id for the picture library, with the all-pictures title.
            return new DeviceVisualMediaLibrary<DevicePicture>(new IntegerLibraryId(0x0539), _device, Language.___AllPictures);
        }

        protected override void LoadLibraryFromMetaData(IMediaLibrary mediaLibrary,
            CancellationToken cancellationToken, bool raiseLibraryChangeEvents)
        {
            // New notifications are allowed only when the caller asks for change events.
            _itemsNotifier.AllowNewNotifications = raiseLibraryChangeEvents;
            var pictureLibrary = (DeviceVisualMediaLibrary<DevicePicture>) mediaLibrary;
            // The all-items album is announced before any picture.
            _itemsNotifier.Add(null, pictureLibrary.AllItemsAlbum, null);
            if (_device.IsSdCardPresent)
            {
                // The SD card is read only when the device reports one; its pictures are added
                // before those in internal storage.
                AddPicturesToLibrary(pictureLibrary, MetadataSource.SdCard, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
            }
            AddPicturesToLibrary(pictureLibrary, MetadataSource.InternalStorage, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            // Runs after both storages are loaded, so the fetcher sees every picture.
            PrimeDeviceThumbnailFetcher(pictureLibrary);
        }

        private void AddPicturesToLibrary(DeviceVisualMediaLibrary<DevicePicture> library,
                                          MetadataSource metadataSource, CancellationToken cancellationToken)
        {
            using (var resultsSream = _device.MetaDataService.GetPicturesMetadata(metadataSource))
            {
                // A null stream ends the call only for the SD card; for internal storage it is
                // passed on to the reader.
                if ((resultsSream == null) &&
                    (metadataSource == MetadataSource.SdCard))
                {
                    return;
                }
                var jsonReader = new JsonMediaReader<JsonPicture>();
                var filestore = _device.UnifiedFolderPath;
                var protectedPath = filestore.CombineFolder("protected_media");
                var playbookTemporaryMusicFolderPath = filestore.CombineFolder(@"music\.tmp\");
                // Each path below is a folder under the device's unified folder path.
                foreach (var jsonPicture in jsonReader.ReadList(resultsSream))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    IMediaItemProvider addedAlbum = null;
                    // The album is the first segment of BasePath: "Camera\Trip" gives album folder
                    // "Camera", so pictures in nested folders join their top-level album.
                    var baseFolder = jsonPicture.BasePath.Split('\\')[0];
                    var albumFolderPath = filestore.CombineFolder(baseFolder);
                    var sourcePath = filestore.CombineFolder(jsonPicture.BasePath);
                    // Skips the root, the protected_media album and pictures sitting directly in
                    // music\.tmp.
                    if (IsAlbumPathUnsupported(protectedPath, albumFolderPath, playbookTemporaryMusicFolderPath,
                        sourcePath))
                    {
                        continue;
                    }

                    DeviceAlbum<DevicePicture> album;
                    // The album is created when its first picture arrives; addedAlbum is set only
                    // then, so the notifier reports each new album once.
                    if (!library.TryGetAlbum(albumFolderPath, out album))
                    {
                        album = library.CreateAlbum(albumFolderPath);
                        addedAlbum = album;
                    }

                    // The full BasePath folder, not the album folder, is used as the picture's
                    // location.
                    var filePath = filestore.CombineFolder(jsonPicture.BasePath);
                    var picture =
                        DevicePicture.BuildDevicePictureFromJson(jsonPicture, album, filePath,
                                                                  metadataSource);
                    library.Add(picture);
                    _itemsNotifier.Add(picture, addedAlbum, null);
                }
                // Flushed once per storage. A cancellation inside the loop throws before this
                // line, so pending notifications are not flushed.
                _itemsNotifier.Flush();
            }
        }

        private static bool IsAlbumPathUnsupported(IFolderPath protectedPath, IFolderPath albumPath, IFolderPath playbookTemporaryMusicFolderPath, IFolderPath sourcePath)
        {
            if(albumPath.IsRoot) // unsupported root album
            {
                return true;
            }
            if(protectedPath.Equals(albumPath)) // unsupported protected album
            {
                return true;
            }
            // Compares the picture's full folder, so subfolders of music\.tmp are not skipped
            // here.
            if(playbookTemporaryMusicFolderPath.Equals(sourcePath)) // unsupported music/.tmp album
            {
                return true;
            }
            return false;
        }

        private void PrimeDeviceThumbnailFetcher(DeviceVisualMediaLibrary<DevicePicture> library)
        {
            // The cast requires the resource's fetcher to be a DeviceThumbnailFetcher of
            // IVisualMediaItem; any other fetcher throws InvalidCastException.
            var thumbnailFetcher = ((DeviceThumbnailFetcher<IVisualMediaItem>) _thumbnailResource.ThumbnailFetcher);
            thumbnailFetcher.Prime(library.GetLeafMediaItems().Cast<IVisualMediaItem>());
        }
    }
}
