using System;
using System.Collections.Generic;
using System.Linq;

using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;

using Torrora.Common.Filesystem;

namespace Torrora.Media.Sync.SyncProviders.Device.Destination
{
    /// <summary>
    /// MusicCollectionsMediaContent encapsulates the knowledge of the contents of the GallaVia device's Music support.
    /// </summary>
    public class MusicCollectionsMediaContent : DeviceMediaContent
    {
        /// <summary>
        /// Device collection IDs that extend the cached list as a pure suffix; set by Refresh and
        /// null until Refresh has run once.
        /// </summary>
        private IEnumerable<IntegerMediaId> _additionalDeviceCollections;
        private readonly IDestinationContent _deviceMediaContent;

        /// <summary>
        /// The constructor for the MusicCollectionsMediaContent class.
        /// </summary>
        /// <param name="cachedFenretoFile">The file that contains the inventory of the collections.</param>
        /// <param name="deviceFenretoFile">The file that contains the inventory of the device collections.</param>
        /// <param name="driveInfo">The object that knows about the drive structure on the GallaVia device.</param>
        /// <param name="libraryId">The ID of this collections library.</param>
        /// <param name="settingsFolder">The Gallavia's settings folder.</param>
        internal MusicCollectionsMediaContent(ISyncTransactionDataAccess cachedFenretoFile, ISyncTransactionDataAccess deviceFenretoFile,
            IGallaViaDriveInfo driveInfo, IntegerLibraryId libraryId, IFolderPath settingsFolder)
            : base(cachedFenretoFile, driveInfo, libraryId, settingsFolder)
        {
            // The device inventory is read through a separate content object so cache and device
            // can be queried independently.
            _deviceMediaContent = new DeviceMediaContent(deviceFenretoFile, driveInfo, libraryId, settingsFolder);
        }

        /// <summary>
        /// Determines if the specified media item is present on the device.
        /// </summary>
        /// <param name="mediaId">The ID of the media item.</param>
        /// <returns>True if the media item is present; false otherwise.</returns>
        public override bool IsMediaItemPresent(IMediaRef mediaId)
        {
            // An item counts as present if either the cached inventory or the device inventory
            // lists it.
            return base.IsMediaItemPresent(mediaId) || _deviceMediaContent.IsMediaItemPresent(mediaId);
        }

        /// <summary>
        /// Gets the path of an existing copy of the specified media item on the device.
        /// </summary>
        /// <param name="mediaId">The ID of the media item.</param>
        /// <returns>The path of the media item or null if none was found.</returns>
        public override IFullPath GetExistingPathForMedia(IMediaRef mediaId)
        {
            // The device copy is preferred over the cached one; a result that is not an IFilePath
            // is treated as not found.
            return (_deviceMediaContent.GetExistingPathForMedia(mediaId) as IFilePath) ?? (base.GetExistingPathForMedia(mediaId) as IFilePath);
        }

        /// <summary>
        /// Refreshes the contents of this MusicCollectionsMediaContent object
        /// </summary>
        public override void Refresh()
        {
            // The device content refreshes first so its IDs are current when the additional
            // collections are computed below.
            _deviceMediaContent.Refresh();
            base.Refresh();

            // This runs after base.Refresh because it compares the refreshed cache IDs with the
            // device IDs.
            _additionalDeviceCollections = GetAdditionalMediaItemsForSelection();
        }

        /// <summary>
        /// Gets the list of existing media ids.
        /// For music, both cache and device.  For all other items just cache.
        /// </summary>
        /// <typeparam name="T">The type of id to get.</typeparam>
        public override IEnumerable<T> GetExistingMediaIds<T>()
        {
            // Track IDs always merge cache and device, since tracks can sit on the device without
            // being in the cache.
            if (typeof(IntegerTrackId).IsAssignableFrom(typeof(T)))
            {
                return base.GetExistingMediaIds<T>().Union(_deviceMediaContent.GetExistingMediaIds<T>());
            }

            // Before the first Refresh this is null, so collection IDs come from the cache alone.
            if (_additionalDeviceCollections != null)
            {
                if (typeof(IntegerPlaylistId).IsAssignableFrom(typeof(T)) ||
                    typeof(IntegerAlbumId).IsAssignableFrom(typeof(T)) ||
                    typeof(IntegerArtistId).IsAssignableFrom(typeof(T)) ||
                    typeof(IntegerGenreId).IsAssignableFrom(typeof(T)))
                {
                    // The cast drops additional IDs of other collection types, so for example an
                    // album query never receives playlist IDs.
                    return base.GetExistingMediaIds<T>().Union(_additionalDeviceCollections.Select(coll => coll as T).Where(id => id != null));
                }
            }

            return base.GetExistingMediaIds<T>();
        }

        private IEnumerable<IntegerMediaId> GetAdditionalMediaItemsForSelection()
        {
            // While Refresh is running, _additionalDeviceCollections is still the previous value,
            // so collection IDs may include the old extras.
            List<IntegerMediaId> cacheCollections = this.GetExistingMediaIds<IntegerMediaId>().ToList();
            List<IntegerMediaId> deviceCollections = _deviceMediaContent.GetExistingMediaIds<IntegerMediaId>().ToList();

            // The device must hold strictly more IDs than the cache; otherwise there is nothing
            // extra to offer.
            if (deviceCollections.Count <= cacheCollections.Count)
            {
                return Enumerable.Empty<IntegerMediaId>();
            }

            // The cache must be an exact positional prefix of the device list; any mismatch yields
            // no extras. For example, a cache of [1,2] and a device of [1,2,5,7] give [5,7].
            for (int i = 0; i < cacheCollections.Count; i++)
            {
                if (cacheCollections[i] != deviceCollections[i])
                {
                    return Enumerable.Empty<IntegerMediaId>();
                }
            }

            return deviceCollections.Skip(cacheCollections.Count);
        }
    }
}
