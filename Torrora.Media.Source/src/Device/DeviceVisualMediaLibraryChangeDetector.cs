namespace Torrora.Media.Source.Device
{
    using System.Linq;

    using Torrora.Common.Filesystem;
    using CalneVio.Common.Extensions;
    using Torrora.Media.Common;
    using Torrora.Media.Library;
    using Torrora.Media.Music;

    /// <summary>
    /// A specialized change detector that is capable of comparing device libraries for changes.  Currently
    /// only meant to support pictures and videos, but other classes of media could be supported in the future.
    /// </summary>
    /// <typeparam name="T">Class of media item contained in the device library.</typeparam>
    public class DeviceVisualMediaLibraryChangeDetector<T> : ILibraryChangeDetector
        where T : class, IVisualMediaItem
    {
        /// <summary>
        /// Compares two device libraries for the given class of media, using an old library 
        /// as a baseline and the new library as the updated library.
        /// </summary>
        /// <param name="oldLibrary">Baseline library for comparison.</param>
        /// <param name="newLibrary">Updated library for comparison.</param>
        /// <returns><see cref="LibraryStructureChangeEventArgs"/> describing all changes detected.</returns>
        public LibraryStructureChangeEventArgs Diff(IMediaItemProvider oldLibrary, IMediaItemProvider newLibrary)
        {
            var eventArgs = new LibraryStructureChangeEventArgs
            {
                OldProvider = oldLibrary,
                UpdatedProvider = newLibrary,
            };

            // Both providers must really be DeviceVisualMediaLibrary<T>. Any other provider throws
            // InvalidCastException here.
            var oldDeviceVisualMediaLibrary = (DeviceVisualMediaLibrary<T>)oldLibrary;
            var newDeviceVisualMediaLibrary = (DeviceVisualMediaLibrary<T>)newLibrary;

            // Flatten library structures, getting leaf items in each library into two similar
            // dictionaries and list ids in each library into two lists.
            var allAlbumsOnDevice = this.GetAllAlbumsFromLibrary(oldDeviceVisualMediaLibrary);

            // Items are keyed by file path, and duplicate paths are tolerated. A path is the
            // identity of an item across the two libraries, and IDs are compared only to detect
            // updates.
            var updatedItemsDictionary = newDeviceVisualMediaLibrary
                .GetLeafMediaItems().ToDictionaryDuplicateKeysAllowed(item => item.FilePath);

            var itemsOnDeviceDictionary =
                oldDeviceVisualMediaLibrary.GetLeafMediaItems().ToDictionaryDuplicateKeysAllowed(item => item.FilePath);

            // Initialize our structure change.  This part will contain our lists of changes.
            eventArgs.DetectedItemsChanges = new ItemsStructureChange();

            // Build dictionary of unverified items that are restored to the updated library.
            var itemstoAddDict = new System.Collections.Generic.Dictionary<IMediaRef, IMediaItem>();

            // For each item in the updated library, we check to see if the file path matches
            // any item in the baseline library.  If no item matches, we record an add.  If an
            // item matches but its ID or last modified date differs, we record an update.
            foreach (var updatedItem in updatedItemsDictionary.Values)
            {
                IDiscreteMediaItem itemOnDevice;
                if (!itemsOnDeviceDictionary.TryGetValue(updatedItem.FilePath, out itemOnDevice))
                {
                    // A mapping was not found, record an add.
                    eventArgs.DetectedItemsChanges.AddedItems.Add(updatedItem);
                    continue;
                }

                // If we have a difference in either the ID of the file path element,
                // report this as a change.
                if (!itemOnDevice.Id.Equals(updatedItem.Id)
                    ||
                    !updatedItem.LastModified.IsEqualToRoundedToNearestSecond(
                        itemOnDevice.LastModified))
                {
                    eventArgs.DetectedItemsChanges.UpdatedItems.Add(updatedItem);
                }

                // At this point, the item is the same on both the device and updated library.
            }

            // The opposite case:  if an item was included in the device library, but is no longer
            // included in the updated library, it needs to be removed.  If it exists in the updated
            // library, we will ignore it (since it will have been covered during a previous loop).
            IDiscreteMediaItem matchingItem;
            foreach (var itemOnDevice in itemsOnDeviceDictionary.Values)
            {
                if (!updatedItemsDictionary.TryGetValue(itemOnDevice.FilePath, out matchingItem))
                {
                    // Verified items are reported as removed.  Unverified items are
                    // restored to the updated library instead.
                    if (itemOnDevice.IsVerified())
                    {
                        eventArgs.DetectedItemsChanges.RemovedItems.Add(itemOnDevice);
                    }
                    else
                    {
                        var newLibraryClone = (T)itemOnDevice;

                        // We have to add it to the library explicitly, since it's missing from newLibrary.
                        newDeviceVisualMediaLibrary.Add(newLibraryClone);

                        // Dictionary.Add throws on a repeated ID. Two unverified missing items
                        // that share an ID would abort the whole diff.
                        itemstoAddDict.Add(itemOnDevice.Id, itemOnDevice);
                    }
                }
            }

            // We now check to see if albums are added or removed, or items are added or removed
            // from albums.  Start by flattening our updated library hierarchy into a list.
            var updatedAlbumsOnDevice = this.GetAllAlbumsFromLibrary(newDeviceVisualMediaLibrary);
            
            // Turn the collections into dictionaries, to try looking up albums in each library.
            var updatedAlbumsDictionary =
                updatedAlbumsOnDevice.ToDictionaryDuplicateKeysAllowed(item => item.Id);

            // Album identity is the list ID, not the name. A renamed album with the same ID is
            // neither added nor removed.
            IMediaListTreeNode mappedAlbum;

            // Start by finding lists that are now missing.
            foreach (var albumOnDevice in allAlbumsOnDevice)
            {
                if (!updatedAlbumsDictionary.TryGetValue(albumOnDevice.Id, out mappedAlbum))
                {
                    eventArgs.DetectedListChanges.Add(new ListStructureChange
                    {
                        ListId = (IntegerMediaId)albumOnDevice.Id,
                        ChangeType = ListChangeType.ListRemoval,
                    });
                }
            }

            var albumsOnDeviceDictionary =
                allAlbumsOnDevice.Cast<DeviceAlbum<T>>().ToDictionaryDuplicateKeysAllowed(item => item.Id);

            DeviceAlbum<T> previousAlbum;

            // Then find lists that are new, and lists that have more or fewer items.
            foreach (DeviceAlbum<T> updatedAlbum in updatedAlbumsOnDevice)
            {
                if (!albumsOnDeviceDictionary.TryGetValue(updatedAlbum.Id, out previousAlbum))
                {
                    eventArgs.DetectedListChanges.Add(new ListStructureChange
                    {
                        ListId = (IntegerMediaId)updatedAlbum.Id,
                        ChangeType = ListChangeType.ListAddition,
                    });
                }
                else
                {
                    // Use comparer to see if the items are truly new - mapping could be wrong, if
                    // the files are deleted and replaced through some means.
                    var addedItems =
                        updatedAlbum.Items.
                            Except(previousAlbum.Items, new DiscreteMediaItemComparer<T>());

                    var removedItems =
                        previousAlbum.Items.
                            Except(updatedAlbum.Items, new DiscreteMediaItemComparer<T>()).
                            ToList();

                    // Unverified items removed from the album are not reported; they are
                    // added back to the updated album, so the library structure is restored.
                    for (var index = removedItems.Count - 1; index >= 0; index--)
                    {
                        var removedItem = removedItems[index];

                        if (!removedItem.IsVerified())
                        {
                            removedItems.RemoveAt(index);

                            // Add this item to the album, so it will be restored.  Note that
                            // this doesn't add it to the library structure change itself - that
                            // will be handled by the provider.
                            updatedAlbum.Add(removedItem, null);
                        }
                    }

                    // addedItems is a deferred Except query. It is evaluated here and again when
                    // ListDifference enumerates it, after the album has had items restored.
                    if (addedItems.Any() || removedItems.Any())
                    {
                        eventArgs.DetectedListChanges.Add(new ListStructureChange
                        {
                            ListId = (IntegerMediaId)updatedAlbum.Id,
                            ChangeType = ListChangeType.ItemsAddedAndRemoved,
                            ListDifference = new ListDifference(addedItems, removedItems)
                        });
                    }
                }
            }

            return eventArgs;
        }

        /// <summary>
        /// Given a library, compile a list of all albums in the library, including nested child albums.
        /// </summary>
        /// <param name="library">Library being analyzed.</param>
        /// <returns>List of the library's albums.</returns>
        private System.Collections.Generic.List<IMediaListTreeNode> GetAllAlbumsFromLibrary(DeviceVisualMediaLibrary<T> library)
        {
            var allAlbumsOnDevice = new System.Collections.Generic.List<IMediaListTreeNode>();
            allAlbumsOnDevice.AddRange(library.RootAlbums.Where(album => !album.Value.IsAllMediaList).
                Select(pair => pair.Value).ToList());
            // Children are taken only from the root albums gathered on the previous line, since
            // ToList snapshots them before AddRange. Each child's FlattenedChildLists is expected
            // to cover deeper levels.
            allAlbumsOnDevice.AddRange(allAlbumsOnDevice.SelectMany(album => album.FlattenedChildLists).ToList());

            return allAlbumsOnDevice;
        }
    }
}
