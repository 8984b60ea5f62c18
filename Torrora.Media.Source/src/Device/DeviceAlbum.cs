using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using System.Linq;
using Torrora.Media.Common;
using Torrora.Media.Library;

namespace Torrora.Media.Source.Device
{
  /// <summary>
  /// DeviceAlbum represents an album on a device and contains information about its items and it's device paths.
  /// </summary>
  [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors"),
   SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Was refactored from existing code.")]
  public class DeviceAlbum<T> : ISupportsShowInExplorer, IMediaListTreeNode, IMediaItemList<T>, IMediaItemList, IMediaItemProvider, IMediaItem where T : IVisualMediaItem
  {
    /// <summary>
    /// Items that live directly in this album; _mediaItemCache also holds every leaf of the child
    /// albums.
    /// </summary>
    private readonly IDictionary<IMediaRef, T> _mediaItems;
    private readonly object _mediaItemsLock = new object();
    private readonly string _name;

    private readonly IList<IMediaListTreeNode> _childLists;
    private readonly IDictionary<IFullPath, IMediaItem> _mediaItemByFullPathIndex;

    private readonly object _childLock = new object();

    private readonly IDictionary<IMediaRef, T> _mediaItemCache;
    /// <summary>
    /// Lock order when both are taken: _cacheLock, then _mediaItemsLock, as in Add,
    /// RebuildCache, Remove and Update.
    /// </summary>
    private object _cacheLock = new object();

    #region Ctor

    /// <summary>
    /// Without a Location every added item is stored directly in this album and no child folders
    /// are created.
    /// </summary>
    public DeviceAlbum(IMediaRef id, string name)
    {
      _name = name;
      Id = id;
      _mediaItemByFullPathIndex = new Dictionary<IFullPath, IMediaItem>();
      _mediaItems = new Dictionary<IMediaRef, T>();
      _mediaItemCache = new Dictionary<IMediaRef, T>();

      _childLists = new List<IMediaListTreeNode>();
    }

    public DeviceAlbum(IMediaRef id, IFolderPath albumFolderPath)
    {
      _name = albumFolderPath.FolderName;
      Location = new FolderLocation(albumFolderPath);
      Id = id;
      _mediaItems = new Dictionary<IMediaRef, T>();
      _mediaItemCache = new Dictionary<IMediaRef, T>();

      _childLists = new List<IMediaListTreeNode>();
      _mediaItemByFullPathIndex = new Dictionary<IFullPath, IMediaItem>();
    }

    #endregion

    /// <summary>
    /// Event raised whenever the node's items have changed.
    /// </summary>
    public event EventHandler NodeItemsChanged;

    /// <summary>
    /// Sums this album's file sizes plus every child album recursively; each child must be a
    /// DeviceAlbum or the cast throws.
    /// </summary>
    public long? SizeOfContents
    {
      get
      {
        lock (_mediaItemsLock)
        {
          var sumFileSizes = _mediaItems.Values.Sum(x => x.FileSize);
          var sumPlaylistSize =
            ChildLists.Cast<DeviceAlbum<T>>()
              .Sum(
                x => x.SizeOfContents
              );

          return sumFileSizes + sumPlaylistSize;
        }
      }
    }

    #region IMediaItemList (non-devcontrol) Implementation

    public IMediaRef Id { get; private set; }

    public ILocation Location { get; private set; }

    public string Name
    {
      get { return _name; }
    }

    #region IMediaItemProvider Implementation

    public virtual IEnumerable<TMediaType> GetMediaItems<TMediaType>() where TMediaType : class, IMediaItem
    {
      IEnumerable<TMediaType> newEnumerable;
      lock (_mediaItemsLock)
      {
        // We can't return 'yield return' values from inside of a lock
        // because the returning process may never release the lock, so we will still possibly yield items
        // but outside of the lock
        newEnumerable = _mediaItems.Values.Cast<TMediaType>().ToList();
      }
      return newEnumerable;
    }

    public virtual IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
    {
      // The copy is taken under the lock, so callers can enumerate the result while the album
      // changes.
      var materializedCollection = new List<T>(); // prevent possible modification from other accessors
      lock (_cacheLock)
      {
        materializedCollection.AddRange(_mediaItemCache.Values);
      }
      return materializedCollection.Select(item => (IDiscreteMediaItem) item);
    }

    /// <summary>
    /// Iterates through contents (recursively) and fills up the leaf cache.
    /// </summary>
    private void RebuildCache()
    {
      // Rebuilt from scratch because any child may have gained, lost or moved items since the last
      // build.
      lock (_cacheLock)
      {
        // clear completely out, and rebuild
        // can't eliminate the 'Clear' step, because of the structure of the struct changes possible
        _mediaItemCache.Clear();
        _mediaItemByFullPathIndex.Clear();

        // Add all the items in _mediaItems
        lock (_mediaItemsLock)
        {
          foreach (var kvp in _mediaItems)
          {
            AddItemToCache(kvp.Value);
          }
        }

        // Get all items of child lists
        foreach (DeviceAlbum<T> list in ChildLists)
        {
          // Child leaves come from each child's own cache, which already includes that child's
          // descendants.
          foreach (var item in list.GetLeafMediaItems())
          {
            AddItemToCache((T) item);
          }
        }
      }
    }

    private void AddItemToCache(T mediaItem)
    {
      // A later item with the same path or id replaces the earlier entry in the index.
      _mediaItemByFullPathIndex[(IFullPath) mediaItem.FilePath] = mediaItem;
      _mediaItemCache[mediaItem.Id] = mediaItem;
    }

    #endregion

    #region IMediaItemList<T> Implementation

    #region Access/Query

    public virtual bool ContainsKey(IMediaRef mediaItemId)
    {
      bool contains;
      lock (_mediaItemsLock)
      {
        contains = _mediaItems.ContainsKey(mediaItemId);
      }
      return contains;
    }

    public virtual T this[IMediaRef mediaItemId]
    {
      get
      {
        T mediaItem;
        lock (_mediaItemsLock)
        {
          mediaItem = _mediaItems[mediaItemId];
        }
        return mediaItem;
      }
    }

    #endregion

    public int Count
    {
      get
      {
        int count;
        lock (_mediaItemsLock)
        {
          count = _mediaItems.Keys.Count;
        }
        return count;
      }
    }

    public bool HasItems
    {
      get { return GetLeafMediaItems().Any(); }
    }

    public virtual IEnumerable<T> Items
    {
      get
      {
        IEnumerable<T> values;
        lock (_mediaItemsLock)
        {
          // Returns a copy taken under the lock; it does not reflect later changes.
          values = new List<T>(_mediaItems.Values);
        }
        return values;
      }
    }

    #endregion

    #region IMediaItemList<T> Not Implemented Methods & Properties

    public bool IsSupported
    {
      get { return true; }
      set { }
    }

    public string FilterText
    {
      get { return string.Empty; }
    }

    public IEnumerable<string> FileTypes
    {
      get { return ReadOnlyList<string>.Empty; }
    }

    public bool IsAllMediaList { get; set; }

    public bool IsVirtual
    {
      get
      {
        return IsAllMediaList;
      }
    }

    public bool IsAllItemsProvider
    {
      get { return false; }
    }

    #endregion

    #endregion

    #region IMediaItemProvider (non-device) Implementation

    IMediaItem IMediaItemProvider.this[IMediaRef mediaItemId]
    {
      get
      {
        IMediaItem mediaItem;
        lock (_mediaItemsLock)
        {
          mediaItem = _mediaItems[mediaItemId];
        }
        return mediaItem;
      }
    }

    #endregion

    #region ISupportsShowInExplorer Implementation

    public IFullPath ShowInExplorerFullPath
    {
      get { return this.FullPathOrNull(); }
    }

    #endregion

    #region MediaItem Count Modification

    /// <summary>
    /// Adds the specified media item to the device album.
    /// </summary>
    /// <param name="mediaItem">The media item.</param>
    /// <param name="libraryStructureChangeEventArgs">The library structure change event args.</param>
    public void Add(T mediaItem, LibraryStructureChangeEventArgs libraryStructureChangeEventArgs = null)
    {
      // The item's parent folder decides which nested album it lands in, starting from level zero.
      Add(mediaItem, ((IFullPath) mediaItem.FilePath).Parent, 0, libraryStructureChangeEventArgs);
    }

    private void Add(T mediaItem, IFolderPath albumPath, int level, LibraryStructureChangeEventArgs libraryStructureChangeEventArgs)
    {
      // Contents are defined by folder relative path, check to make sure we really go it
      // if we are at the same level as the location here, that means we are in the same place
      if (Location == null)
      {
        lock (_cacheLock)
        {
          lock (_mediaItemsLock)
          {
            // Dictionary.Add throws if an item with the same id is already present; use Update to
            // replace an item.
            _mediaItems.Add(mediaItem.Id, mediaItem);
          }
          AddItemToCache(mediaItem);
        }
        Eventer.Raise(this, NodeItemsChanged); // inform cache to rebuild
      }
      else if (albumPath.Equals(Location.FullPath))
      {
        lock (_cacheLock)
        {
          // Owner is set only for albums with a location; location-less albums leave the item's
          // owner untouched.
          mediaItem.Owner = this;
          lock (_mediaItemsLock)
          {
            _mediaItems.Add(mediaItem.Id, mediaItem);
          }
          AddItemToCache(mediaItem);
        }
        Eventer.Raise(this, NodeItemsChanged); // inform cache to rebuild
      }
      else
      {
        // jump to next level
        level++;
        
        // if a child exists with that parent folder that is at the level we want, add to that one
        // if it doesn't exist create it first, then add to it
        var childFolderPath = albumPath.GetPathAtLevel(level);
        // Needs every child to have a Location; a child without one would throw here.
        var existingAlbum = ChildLists.Cast<DeviceAlbum<T>>().FirstOrDefault(x => x.Location.FullPath.Equals(childFolderPath));
        if(existingAlbum != null)
        {
          // the child album exists already add the item to that one
          existingAlbum.Add(mediaItem, albumPath, level, libraryStructureChangeEventArgs);
        }
        else
        {
          // the child album does not exist, we need to create it
          var childAlbum = new DeviceAlbum<T>(DeviceVisualMediaLibrary<T>.GenerateAlbumId(childFolderPath), childFolderPath) { ParentList = this };
          // The child is attached before the item goes in, so its NodeItemsChanged reaches this
          // album and rebuilds the cache.
          AddChildList(childAlbum);
          if (libraryStructureChangeEventArgs != null)
          {
            // New folder albums are recorded in the caller's change set when one is given; the
            // cast requires an integer id.
            libraryStructureChangeEventArgs.DetectedListChanges.Add(new ListStructureChange(){ChangeType = ListChangeType.Added, ListId = (IntegerMediaId) childAlbum.Id});
          }
          childAlbum.Add(mediaItem, albumPath, level, libraryStructureChangeEventArgs);
        }
      }
    }

    /// <summary>
    /// Only removes from this album's own items; items held by a child album are left in place.
    /// </summary>
    internal void Remove(T mediaItem)
    {
      lock (_cacheLock)
      lock (_mediaItemsLock)
      {
        _mediaItems.Remove(mediaItem.Id);
        lock (_cacheLock)
        {
          _mediaItemCache.Remove(mediaItem.Id);
          _mediaItemByFullPathIndex.Remove((IFullPath) mediaItem.FilePath);
        }
      }
      Eventer.Raise(this, NodeItemsChanged); // inform cache to rebuild
    }

    internal void Update(T mediaItem)
    {
      lock (_cacheLock)
      lock (_mediaItemsLock)
      {
        T existingMediaItem;
        var itemExists = _mediaItems.TryGetValue(mediaItem.Id, out existingMediaItem);
        // Inserts or replaces; the old entry's cache and path-index entries are cleared first so a
        // changed path leaves no stale index entry.
        _mediaItems[mediaItem.Id] = mediaItem;
        mediaItem.Owner = this;
        lock (_cacheLock)
        {
          if (itemExists)
          {
            _mediaItemCache.Remove(existingMediaItem.Id);
            _mediaItemByFullPathIndex.Remove((IFullPath) existingMediaItem.FilePath);
          }
          AddItemToCache(mediaItem);
        }
      }
      Eventer.Raise(this, NodeItemsChanged); // inform cache to rebuild
    }

    #endregion

    #region IMediaItemTreeNode Implementation

    /// <summary>
    /// Gets a list of child IMediaItemLists for this list.
    /// </summary>
    public IEnumerable<IMediaListTreeNode> ChildLists
    {
      get
      {
        IList<IMediaListTreeNode> children;
        lock (_childLock)
        {
          children = new List<IMediaListTreeNode>(_childLists);
        }
        return children;
      }
    }
    /// <summary>
    /// Add a child IMediaItemList to this node.
    /// Added as part of a potential for playlists containing playlists.
    /// </summary>
    public void AddChildList(IMediaListTreeNode child)
    {
      lock (_childLock)
      {
        // Subscribed so any change in the child bubbles up and rebuilds every ancestor's leaf
        // cache.
        child.NodeItemsChanged += OnChildItemsChanged;
        _childLists.Add(child);
      }
      lock (_cacheLock)
      {
        RebuildCache();
      }
      Eventer.Raise(this, NodeItemsChanged); // inform cache to rebuild
    }

    /// <summary>
    /// Called when [child items changed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void OnChildItemsChanged(object sender, EventArgs e)
    {
      lock (_cacheLock)
      {
        RebuildCache();
      }
      Eventer.Raise(this, NodeItemsChanged); // inform cache to rebuild
    }

    /// <summary>
    /// Remove a child IMediaItemList from this node.
    /// Added as part of a potential for playlists containing playlists.
    /// </summary>
    public void RemoveChildList(IMediaListTreeNode child)
    {
      lock (_childLock)
      {
        // Unsubscribe before removal so a detached child no longer triggers rebuilds here.
        child.NodeItemsChanged -= OnChildItemsChanged;
        _childLists.Remove(child);
      }
      lock (_cacheLock)
      {
        RebuildCache();
      }
      Eventer.Raise(this, NodeItemsChanged); // inform cache to rebuild
    }

    #region Flattened Child Lists

    /// <summary>
    /// Recursively gets a list of all the child albums of this album.
    /// </summary>
    internal IEnumerable<DeviceAlbum<T>> FlattenedChildAlbums
    {
      get
      {
        // Depth-first, parent before its descendants; every child must be a DeviceAlbum.
        foreach (DeviceAlbum<T> childList in ChildLists)
        {
          yield return childList;
          if (childList.ChildLists.Count() > 0)
          {
            foreach (DeviceAlbum<T> grandchild in childList.FlattenedChildLists)
            {
              yield return grandchild;
            }
          }
        }
      }
    }

    public IEnumerable<IMediaListTreeNode> FlattenedChildLists
    {
      get { return FlattenedChildAlbums; }
    }

    #endregion

    public IMediaListTreeNode ParentList { get; private set; }

    #region Cache
    /// <summary>
    /// Looks up only the path index, which covers this album and all descendants as of the last
    /// cache update.
    /// </summary>
    public bool TryGetMediaItemByPath(IFullPath path, out IMediaItem foundMediaItem)
    {
      bool itemFound;
      lock (_cacheLock)
      {
        itemFound = _mediaItemByFullPathIndex.TryGetValue(path, out foundMediaItem);
      }
      return itemFound;
    }
    #endregion
    #endregion
  }
}
