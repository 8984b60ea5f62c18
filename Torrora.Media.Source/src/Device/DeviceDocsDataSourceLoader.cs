using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Constants;
using CalneVio.Common.Extensions;
using CalneVio.Common.Resources;
using CalneVio.Services.Device.HttpControlChannel;
using Torrora.Media.Device;
using Torrora.Media.Docs;
using Torrora.Media.Format.JSON;
using Torrora.Media.Images;
using Torrora.Media.Library;
using Torrora.Media.Source.DesktopThumbnailDb;

namespace Torrora.Media.Source.Device
{
    /// <summary>
    /// Device-specific implementation to retrieve/refresh the MyBB/Docs data source.
    ///
    /// This simply involves fetching the metadata and display using all the info in the file.
    /// </summary>
    public class DeviceDocsDataSourceLoader : DeviceDataSourceLoader
    {
        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public DeviceDocsDataSourceLoader(IGallaViaInfo device)
            : base(device)
        {
        }

        #region Initialize all the interfaces

        /// <summary>
        /// Initializes all the objects necessary for loading document
        /// information
        /// </summary>
        public override IMediaLibrary Initialize(IThumbnailLoaderClient thumbnailLoaderClient)
        {
            IMediaLibrary library = CreateNewLibrary();

            // The thumbnail resource is created once per loader; on later calls the existing
            // resource is kept, still tied to the library it was first given.
            if (_thumbnailResource == null)
            {
                // Thumbnails are cached per device under a folder named after its Pin, so two
                // handhelds never share a cache.
                IFolderPath thumbnailCacheRootFolder = ConstantFolders.LocalApplicationData.Combine("ThumbnailCache");
                var documentThumbnailDatabase =
                    new ThumbnailDatabase(thumbnailCacheRootFolder.Combine(_device.Pin.ToString()), ThumbnailSource.Docs);

                _thumbnailResource = new DeviceVisualMediaLibraryThumbnailResource(
                    thumbnailLoaderClient,
                    documentThumbnailDatabase,
                    _device.ThumbnailService,
                    new DesktopDocsThumbnailService(SystemEnvironment.Instance.GetOsVersion()),
                    library);
            }

            return library;
        }

        #endregion

        #region Library Management

        protected override IMediaLibrary CreateNewLibrary()
        {
            return new DeviceVisualMediaLibrary<DeviceDocument>(new IntegerLibraryId(7735L), _device, Language.___AllDocuments);
        }

        /// <summary>
        /// Does the actual work of loading the library
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"), SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        protected override void LoadLibraryFromMetaData(IMediaLibrary mediaLibrary, CancellationToken cancellationToken,
            bool raiseLibraryChangeEvents)
        {
            ((AddedItemsNotifier<IDiscreteMediaItem, IMediaItemProvider>)_itemsNotifier).AllowNewNotifications = raiseLibraryChangeEvents;
            // The all-items album is sent first with no provider, so listeners see it before any
            // document.
            var library = (DeviceVisualMediaLibrary<DeviceDocument>)mediaLibrary;
            _itemsNotifier.Add(null, library.AllItemsAlbum);

            // Parse the metadata (MetaDataService is specifically for Docs information)
            if (_device.IsSdCardPresent)
            {
                // The memory card is read before device memory. A missing card reader returns
                // silently, while a missing device reader is not special-cased.
                AddDocumentsToLibrary(library, MetadataSource.SdCard, cancellationToken);

                // if we are over the cancellationToken limit, bail
                cancellationToken.ThrowIfCancellationRequested();
            }

            AddDocumentsToLibrary(library, MetadataSource.Device, cancellationToken);

            // if we are over the cancellationToken limit, bail
            cancellationToken.ThrowIfCancellationRequested();
            // Priming happens only after both sources loaded without cancellation, so the fetcher
            // sees the complete leaf set.
            PrimeDeviceThumbnailFetcher(library);
        }

        /// <summary>
        /// Fills the specified library with the documents
        /// represented by the metadata
        /// </summary>
        /// <param name="library">The library to fill</param>
        /// <param name="metadataSource">The metadata source.</param>
        /// <param name="cancellationToken">Checks if the load operation has been cancelled</param>
        private void AddDocumentsToLibrary(DeviceVisualMediaLibrary<DeviceDocument> library,
            MetadataSource metadataSource, CancellationToken cancellationToken)
        {
            using (MetadataResultReader metaDataReader = _device.MetaDataService.GetDocumentsMetadata(metadataSource))
            {
                // This is a valid error condition. Right now not even loading
                // SD Card has visible error to the user, so just silently return
                if (metaDataReader == null && metadataSource == MetadataSource.SdCard)
                {
                    return;
                }

                var docJsonReader = new JsonMediaReader<JsonDocument>();

                IFolderPath basePath = _device.UnifiedFolderPath;
                IEnumerable<JsonDocument> docs = docJsonReader.ReadList(metaDataReader);

                foreach (JsonDocument docJson in docs)
                {
                    // if we are over the cancellationToken limit, bail
                    cancellationToken.ThrowIfCancellationRequested();

                    // Files whose names start with "~$" are skipped.
                    if (docJson.FileName.StartsWith("~$"))
                    {
                        continue;
                    }

                    IMediaItemProvider itemProvider = null;

                    // check if we're processing a standalone media item (top-level)
                    // or an item within an album.
                    string basePathFirstNode = docJson.BasePath.Split('\\')[0];

                    IFolderPath baseDocumentAlbumPath = basePath.CombineFolder(basePathFirstNode);

                    // Documents lying directly in the unified root belong to no album and are left
                    // out.
                    if (baseDocumentAlbumPath.IsRoot)
                    {
                        continue;
                    }

                    DeviceAlbum<DeviceDocument> album;
                    if (!library.TryGetAlbum(baseDocumentAlbumPath, out album))
                    {
                        album = library.CreateAlbum(baseDocumentAlbumPath);

                        // The provider is set only when the album is new, so each album is
                        // announced once, alongside its first document.
                        itemProvider = album;
                    }

                    IFolderPath documentPath = basePath.CombineFolder(docJson.BasePath);
                    DeviceDocument result = DeviceDocument.BuildDeviceDocumentFromJson(docJson, album, documentPath,
                                                                                       metadataSource);

                    // Add the item to the library
                    library.Add(result);
                    _itemsNotifier.Add(result, itemProvider);
                }
                
                // Flushed once per source, so notifications go out in one batch after that source
                // is parsed.
                _itemsNotifier.Flush();
            }
        }

        private void PrimeDeviceThumbnailFetcher(DeviceVisualMediaLibrary<DeviceDocument> library)
        {
            var thumbnailFetcher = (DeviceThumbnailFetcher<IVisualMediaItem>)_thumbnailResource.ThumbnailFetcher;
            thumbnailFetcher.Prime(library.GetLeafMediaItems().Cast<IVisualMediaItem>());
        }

        #endregion

    }
}
