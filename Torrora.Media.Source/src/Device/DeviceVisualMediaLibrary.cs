using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.Library;


namespace Torrora.Media.Source.Device
{
    /// <summary>
    /// Library of device pictures grouped into root albums keyed by album id. The all-items album
    /// is always present as a root album, so code that walks the roots must skip it to avoid
    /// returning every item twice.
    /// </summary>
    public class DeviceVisualMediaLibrary<T> : DisposableBase, IDeviceLibrary<T> where T : IVisualMediaItem
    {
        #region Constructors and Destructor

        public DeviceVisualMediaLibrary( IMediaRef id, IGallaViaInfo device, string allItemsAlbumName )
        {
            // Placed first so that callers reading Id during construction already see it.
            Id = id;

            //Create the all-items album
            var virtualFolder = new LibraryFolderVirtual( device.Pin, allItemsAlbumName );
            // The all-items album gets a virtual-folder list id derived from the device PIN, so it
            // can never clash with an id generated from a real folder path.
            var virtualAlbumId = IntegerFsdsListId.GetIntegerMediaVirtualFolderListId( device.Pin, virtualFolder );
            var allItems = new AllItemsDeviceAlbum<T>( virtualAlbumId, allItemsAlbumName, this ) { IsAllMediaList = true };
            AllItemsAlbum = allItems;
            lock (_rootAlbumsLock)
            {
                // Registered as a root album so that lookups by id find it like any other album.
                _rootAlbums[allItems.Id] = allItems;                
            }
        }

        #endregion

        #region Properties

        public DeviceAlbum<T> AllItemsAlbum { get; private set; }

        public IMediaRef Id { get; private set; }

        public ILocation Location
        {
            // Albums come from many device folders, so there is no single location to report and
            // callers must not ask for one.
            get { throw new InvalidOperationException("Device Library has no single location."); }
        }

        public string Name
        {
            get { return "Device Picture Library"; }
        }

        public IEnumerable<TMedia> GetMediaItems<TMedia>() where TMedia : class, IMediaItem
        {
            // Only a request for IMediaItem itself flattens the albums; any narrower type gets
            // just the root albums that match it.
            var returnAll = typeof( IMediaItem ) == typeof( TMedia );
            foreach (var libraryRootAlbum in _rootAlbums.Values)
            {
                //If the requested item is an album, return it.
                var itemAsTMedia = libraryRootAlbum as TMedia;
                if (null != itemAsTMedia)
                    yield return itemAsTMedia;

                //If we're asking for any IMediaItem, then flatten the list of the library.
                if (returnAll && libraryRootAlbum != AllItemsAlbum)
                {
                    foreach (var flattenedChildList in libraryRootAlbum.FlattenedChildLists)
                    {
                        itemAsTMedia = (flattenedChildList as TMedia);
                        if (null != itemAsTMedia)
                            yield return itemAsTMedia;
                    }

                    foreach (var leafMediaItem in libraryRootAlbum.GetLeafMediaItems())
                    {
                        itemAsTMedia = (leafMediaItem as TMedia);
                        if (null != itemAsTMedia)
                            yield return itemAsTMedia;
                    }
                }
            }
        }

        public IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
        {
            // Return all items in all albums, excluding the "All-Items Album" which would mean requiring distinct.
            var listChildAlbums = _rootAlbums.Values.Except( new[] { AllItemsAlbum } );
            // Deferred query: the album set is read when the result is enumerated, not when this
            // method returns.
            var allItemsFromAllChildAlbums = listChildAlbums.SelectMany( album => album.GetLeafMediaItems() );
            return allItemsFromAllChildAlbums;
        }

        public IMediaItem this[ IMediaRef mediaItemId ]
        {
            get
            {
                IMediaItem mediaItem;
                // This just doesn't work for VML because we have no way to know a priori whether a given id is an id for an IVisualMediaItem or a IVisualMediaItemList.
                if (TryResolve( mediaItemId, out mediaItem ))
                    return mediaItem;

                // If the id doesn't match any virtual library album or any of our media items in their albums just return null;
                return null;
            }
        }

        public bool TryResolve( IMediaRef mediaItemId, out IMediaItem item )
        {
            item = null;

            // Check for null ids.
            if (null == mediaItemId)
                return false;

            // If the id is for a media item, look it up in the all-items album.
            var mediaTypedId = mediaItemId as IntegerFsdsFileItemId;
            // Item ids are checked against the all-items album first because every added item is
            // held there, whatever its folder.
            if (mediaTypedId != null && AllItemsAlbum.ContainsKey( mediaItemId ))
            {
                item = AllItemsAlbum[ mediaTypedId ];
                return true;
            }
            
            // Not a media id, so it's probably a list id. First, try to find a top level album,
            if (mediaItemId is IntegerFsdsListId || mediaItemId is IntegerLibraryFolderId)
            {
                DeviceAlbum<T> album;
                if (TryGetAlbum( mediaItemId, out album ))
                {
                    item = album;
                    return true;
                }
            }
            return false;
        }

        public long GetSizeInBytes()
        {
            // Sum yields a nullable long and Value is taken directly, so a null total makes this
            // throw.
            return _rootAlbums.Values.Sum( x => x.SizeOfContents ).Value;
        }

        public bool HasContent()
        {
            // Any stops at the first leaf, so it does not enumerate the whole library.
            return GetLeafMediaItems().Any();
        }

        public bool IsCached
        {
            get { return false; }
        }

        public bool TryGetMediaItemByPath( IFullPath path, out IMediaItem foundMediaItem )
        {
            foundMediaItem = null;
            // If we're searching for a folder, we want an album.
            var folderPath = path as IFolderPath;
            // Folder paths always resolve to albums, never to items.
            if (null != folderPath)
            {
                DeviceAlbum<T> foundAlbum;
                var itemFound = TryGetAlbum( folderPath, out foundAlbum );
                foundMediaItem = foundAlbum;
                return itemFound;
            }

            // ToList copies the albums first, so a concurrent album change cannot break this loop
            // partway through.
            foreach (var childAlbum in _rootAlbums.Values.Except( new[] { AllItemsAlbum } ).ToList())
            {                
                if (childAlbum.TryGetMediaItemByPath( path, out foundMediaItem ))
                {
                    return true;
                }
            }
            return false;

        }

        public IMediaItem FindMatchingMediaItem( IMediaItem mediaItem )
        {
            var list = mediaItem as IMediaItemList;
            // Any all-media list from another library matches this library's all-items album,
            // whatever its id.
            if (list != null && list.IsAllMediaList)
            {
                return AllItemsAlbum;
            }
            var itemWithPath = mediaItem as IVisualMediaItem;
            IVisualMediaItem foundMatch;
            // Items are matched through the indexer, which Add, Update and Remove keep in step
            // with the albums.
            if (itemWithPath != null && _itemIndexer.TryFindMatch( itemWithPath, out foundMatch ))
            {
                return foundMatch;
            }
            return null;
        }

        public IMediaItem GetAllMediaItemList()
        {
            return AllItemsAlbum;
        }

        public IDictionary<IMediaRef, DeviceAlbum<T>> RootAlbums
        {
            get
            {
                lock (_rootAlbumsLock)
                {
                    // Returns a copy made under the lock, so callers can enumerate it while albums
                    // are added or removed.
                    return new Dictionary<IMediaRef, DeviceAlbum<T>>( _rootAlbums );
                }
            }
        }

        public DateTime MostRecentCreationTime { get; private set; }

        /// <summary>
        /// Return true if there is an album that corresponds to the given path.
        /// checks for album and all subalbums. Returns the found subalbum and false if no album was found.
        /// </summary>
        /// <param name="albumFolderPath"></param>
        /// <param name="album"></param>
        /// <returns></returns>
        public bool TryGetAlbum( IFolderPath albumFolderPath, out DeviceAlbum<T> album )
        {
            var albumId = GenerateAlbumId( albumFolderPath );
            return TryGetAlbum( albumId, out album );
        }

        public static IMediaRef GenerateAlbumId(IFolderPath albumFolderPath)
        {
            // The same path always gives the same id, so lookups by path and by id find the same
            // album.
            return IntegerFsdsListId.GetIntegerMediaFolderListIdFromFolder( albumFolderPath, albumFolderPath );
        }

        /// <summary>
        /// Create an album for the given path. If the album already exists, it will be returned. Otherwise a new one is created and returned.
        /// </summary>
        /// <param name="albumFolderPath"></param>
        /// <returns></returns>
        public DeviceAlbum<T> CreateAlbum( IFolderPath albumFolderPath )
        {
            DeviceAlbum<T> vmlAlbum;
            // Reusing an existing album keeps this idempotent: creating the same folder twice
            // yields one album.
            if (!TryGetAlbum( albumFolderPath, out vmlAlbum ))
            {
                var id = GenerateAlbumId( albumFolderPath );
                vmlAlbum = new DeviceAlbum<T>( id, albumFolderPath );
                lock (_rootAlbumsLock)
                {
                    _rootAlbums[id] = vmlAlbum;
                }
            }
            return vmlAlbum;
        }

        /// <summary>
        /// Adds a media item to the library
        /// </summary>
        /// <param name="deviceMediaItem"></param>
        /// <param name="libraryStructureChangeEventArgs"></param>
        public void Add( T deviceMediaItem, LibraryStructureChangeEventArgs libraryStructureChangeEventArgs )
        {
            UpdateMostRecentAddTime( deviceMediaItem );

            DeviceAlbum<T> parentDeviceAlbum;
            // Items are filed under the root album of the top-level parent folder; for example, a
            // file in A/B/C goes to album A.
            var parentRoot = deviceMediaItem.FilePath.Parent.GetPathAtLevel( 0 );
            if (TryGetAlbum( parentRoot, out parentDeviceAlbum ))
            {
                parentDeviceAlbum.Add( deviceMediaItem, libraryStructureChangeEventArgs );
            }
            else
            {
                var newDeviceAlbum = CreateAlbum( parentRoot ); 
                // Reported only for a newly created album; the change args are optional and may be
                // null.
                if (null != libraryStructureChangeEventArgs)
                    libraryStructureChangeEventArgs.DetectedListChanges.Add( new ListStructureChange{ChangeType = ListChangeType.ListAdded, ListId = (IntegerMediaId)newDeviceAlbum.Id } );

                // Now that the album has been added, simply recall this function to add the item in the album.
                this.Add( deviceMediaItem, libraryStructureChangeEventArgs );
            }
            
            // Reached once per item even after the recursive call, so the index sees the item at
            // least once and matching stays in step with the albums.
            _itemIndexer.AddItem( deviceMediaItem );
        }


        /// <summary>
        /// Updates an already existing media item to the library
        /// </summary>
        /// <param name="deviceMediaItem"></param>
        /// <param name="libraryStructureChangeEventArgs"></param>
        public void Update( T deviceMediaItem, LibraryStructureChangeEventArgs libraryStructureChangeEventArgs )
        {
            UpdateMostRecentAddTime( deviceMediaItem );

            var parentPath = deviceMediaItem.FilePath.Parent;
            DeviceAlbum<T> parentDeviceAlbum;
            // Unlike Add, the full parent path is looked up and no album is created, so an item
            // whose album is gone is not updated or indexed.
            if (!TryGetAlbum( parentPath, out parentDeviceAlbum ))
            {
                return;
            }

            parentDeviceAlbum.Update( deviceMediaItem );
            // The change args are required here; passing null throws.
            libraryStructureChangeEventArgs.DetectedItemsChanges = new ItemsStructureChange();
            libraryStructureChangeEventArgs.DetectedItemsChanges.UpdatedItems.Add( deviceMediaItem );
            _itemIndexer.UpdateItem( deviceMediaItem );
        }

        public void Add( T deviceMediaItem )
        {
            Add( deviceMediaItem, null );
        }

        public void Remove( T mediaItem )
        {
            DeviceAlbum<T> parentList;
            if (TryGetAlbum( mediaItem.FilePath.Parent, out parentList ))
            {
                parentList.Remove( mediaItem );

                // If there are no more items in the current child list, throw it away as well.
                var removeEmptyPath = !parentList.HasItems;
                // Empty albums are pruned so the library never keeps album entries with nothing in
                // them.
                if (removeEmptyPath)
                {
                    Remove( parentList );
                }
            }
            
            // Runs even when no album was found, so the indexer forgets the item anyway.
            _itemIndexer.RemoveItem( mediaItem.Id );
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Return true if there is an album that corresponds to the given id.
        /// checks for album and all subalbums. Returns the found subalbum and false if no album was found.
        /// </summary>
        /// <param name="albumId"></param>
        /// <param name="album"></param>
        /// <returns></returns>
        public bool TryGetAlbum( IMediaRef albumId, out DeviceAlbum<T> album )
        {
            album = null;
            // Root albums are found by key first, before the slower walk through every sub-album.
            if (_rootAlbums.ContainsKey( albumId ))
            {
                album = _rootAlbums[albumId];
                return true;
            }
            foreach (var rootAlbum in _rootAlbums.Values)
            {
                foreach (var childAlbum in rootAlbum.FlattenedChildAlbums)
                {
                    if (childAlbum.Id.Equals( albumId ))
                    {
                        album = childAlbum;
                        return true;
                    }
                }
            }
            return false;
        }

        public bool TryGetRootAlbum( IFolderPath albumFolderPath, out DeviceAlbum<T> album )
        {
            album = null;
            var albumId = GenerateAlbumId( albumFolderPath );
            if (_rootAlbums.ContainsKey( albumId ))
            {
                album = _rootAlbums[ albumId ];
                return true;
            }
            return false;

        }

        /// <summary>
        /// Removes a device album and cleans up any parent album along the way if they're empty.
        /// </summary>
        /// <param name="deviceAlbum"></param>
        private void Remove( DeviceAlbum<T> deviceAlbum )
        {
            var childAlbum = deviceAlbum;
            // Walks up from the emptied album, so the whole chain of empty ancestors goes away,
            // not just the leaf.
            var parentAlbum = deviceAlbum.ParentList as DeviceAlbum<T>;

            // Walk up until we find an non-empty album or there's no album left
            while (null != parentAlbum)
            {
                // Break if the album has items.
                if (parentAlbum.HasItems)
                {
                    break;
                }

                // so the child album becomes the parent/grandparent so on
                childAlbum = parentAlbum;

                // Set the parent.
                parentAlbum = childAlbum.ParentList as DeviceAlbum<T>;
            }

            // If we've found an album, remove that child.
            if (parentAlbum != null)
            {
                // Cut below the first ancestor that still holds items, leaving that ancestor in
                // place.
                parentAlbum.RemoveChildList( childAlbum );
            }
            else
            {
                lock (_rootAlbumsLock)
                {
                    // No non-empty ancestor exists, so the topmost empty album is a root and is
                    // dropped from the root set.
                    _rootAlbums.Remove( childAlbum.Id );
                }
            }
        }

        private void UpdateMostRecentAddTime(T deviceMediaItem)
        {
            // Only ever moves forward, so removing items never lowers it.
            if (deviceMediaItem.DateCreated > MostRecentCreationTime)
                MostRecentCreationTime = deviceMediaItem.DateCreated;
        }

        #endregion

        #region Members

        /// <summary>
        /// Writes are also locked, so the copy taken in RootAlbums sees a consistent set.
        /// </summary>
        private readonly IDictionary<IMediaRef, DeviceAlbum<T>> _rootAlbums = new ConcurrentDictionary<IMediaRef, DeviceAlbum<T>>();
        private readonly object _rootAlbumsLock = new object();

        private readonly MediaItemMatchIndexer<IVisualMediaItem> _itemIndexer = new MediaItemMatchIndexer<IVisualMediaItem>();
        #endregion
    }
}
