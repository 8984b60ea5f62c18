/*
 * Abstract base for a media list tied to a library folder, or a virtual all-media list with no
 * folder. It holds a set of file item ids and a tree of child lists, each guarded by its own lock.
 * Items are resolved from ids through the owning library and cached, along with an index from file
 * extension to ids. Adding or removing an id clears both caches and raises NodeItemsChanged.
 * Subclasses supply cloning and CreateChildList, which AddChildList and AddChildListHierarchy use
 * to build a child list for each subfolder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.TorroraMedia;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Reflection;
using CalneVio.Common.Resources;

using Torrora.Media.Library;

namespace Torrora.Media.FileSystem
{
    public abstract class FsdsList : FsdsItemBase, ISupportsShowInExplorer, IFsdsList
    {
        public abstract IFsdsList GetClone();
        public abstract IFsdsList GetClone(IFsdsLibrary owner);

        /// <summary>
        /// Guarded by _childLock; readers get a copy through ChildLists.
        /// </summary>
        private readonly IList<IMediaListTreeNode> _childLists;
        private readonly object _childLock = new object();

        /// <summary>
        /// This list's own file item ids, not those of child lists. Writes take _fileItemLock.
        /// </summary>
        private readonly HashSet<IMediaRef> _fileItemIds;
        private readonly object _fileItemLock = new object();

        private readonly ILibraryFolder _folderPath;

        private readonly string _name;

        // read-only version of the sub elements
        private ReadOnlyList<IFsdsFileItem> _fileItemsRo;

        private bool _isLoaded;
        /// <summary>
        /// Null until IsMissing is first read; after that it holds the last stored result.
        /// </summary>
        private bool? _isMissing;

        private bool _isSupported;

        private Dictionary<string, HashSet<IMediaRef>> _mapExtensionToFileItemIndex;

        #region constructor and derivations

        /// <summary>
        /// Clones each child list with the new owner, recursively through GetClone(owner), and
        /// copies the ids into a new set, so the clone and the source do not share collections.
        /// </summary>
        protected FsdsList( IFsdsLibrary owner, IFsdsList listToClone, bool isLoaded = true )
            : base( owner, listToClone.Id )
        {
            if ( listToClone.ChildLists.Any( ) )
            {
                _childLists = new List<IMediaListTreeNode>(listToClone.ChildLists.Cast<IFsdsList>( ).Select( fsdsList => fsdsList.GetClone( owner ) ));
            }
            else
            {
                _childLists = new List<IMediaListTreeNode>( );
            }

            _name = listToClone.Name;
            _folderPath = listToClone.FolderPath;
            _fileItemIds = new HashSet<IMediaRef>( );

            foreach ( IntegerFsdsFileItemId t in listToClone.FileItemIds )
            {
                _fileItemIds.Add( t );
            }

            // _isLoaded starts false, so passing true here goes through the setter's false-to-true
            // path that raises ListLoaded.
            IsLoaded = isLoaded;
        }

        /// <summary>
        /// The id is derived from the folder relative to the root folder. _name is set last because
        /// GetName reads _folderPath.
        /// </summary>
        protected FsdsList( IFsdsLibrary owner, ILibraryFolder folderPath, ILibraryFolder rootFolderPath, IFsdsList parentList, bool isLoaded = true )
            : base( owner, IntegerFsdsListId.GetIntegerMediaFolderListIdFromFolder( folderPath, rootFolderPath ) )
        {
            RootFolderPath = rootFolderPath;
            _folderPath = folderPath;
            _fileItemIds = new HashSet<IMediaRef>( );
            _childLists = new List<IMediaListTreeNode>( );
            ParentList = parentList;
            IsLoaded = isLoaded;
            _name = GetName( );
        }

        protected FsdsList( IFsdsLibrary owner, IntegerFsdsListId id, string name, bool isLoaded = true )
            : base( owner, id )
        {
            if ( string.IsNullOrEmpty( name ) )
            {
                // An empty or null name falls back to the id's text.
                name = id.ToString( );
            }
            _name = name;
            _fileItemIds = new HashSet<IMediaRef>( );
            _childLists = new List<IMediaListTreeNode>( );
            IsAllMediaList = true;
            IsLoaded = isLoaded;
        }

        #endregion constructor and derivations

        #region properties

        public FsdsLibrary Owner
        {
            get
            {
                // The owner given to the constructor must be an FsdsLibrary, or this cast throws
                // InvalidCastException.
                return ( FsdsLibrary )base.Owner;
            }
        }

        public bool IsMissing
        {
            get
            {
                // A virtual list has no real folder, so it is never missing.
                if ( IsVirtual )
                {
                    return false;
                }

                bool isMissingCurrent = !FolderPath.Exists;

                if ( _isMissing.HasValue && isMissingCurrent == false )
                {
                    // The folder was missing on an earlier read, now exists again and the list is
                    // empty, so the owner is asked to restore its contents. _isMissing is not
                    // updated on this path, so it stays true and a later read with a still-empty
                    // list asks again.
                    if ( _isMissing.Value == true && FileItemCount == 0 )
                    {
                        Owner.ResurrectMissingListContents( this, FolderPath.IncludeSubfolders );
                        // _isMissing.Value is true here, so this returns false.
                        return !_isMissing.Value;
                    }
                }
                _isMissing = isMissingCurrent;
                return _isMissing.Value;
            }
        }

        public IFullPath ShowInExplorerFullPath
        {
            get
            {
                return this.FullPathOrNull( );
            }
        }

        /// <summary>
        /// Lazily built map from extension to ids. AddFileItem and RemoveFileItem set it back to
        /// null so it is rebuilt.
        /// </summary>
        private Dictionary<string, HashSet<IMediaRef>> FileTypeMap
        {
            get
            {
                if ( null == _mapExtensionToFileItemIndex )
                {
                    _mapExtensionToFileItemIndex = BuildFileTypeMap( );
                }
                return _mapExtensionToFileItemIndex;
            }
        }

        #endregion properties

        #region ISPSongFolderListImplementation

        #region IFsdsList Implementation

        /// <summary>
        /// Set only by the folder-based constructor; null for the other two.
        /// </summary>
        public ILibraryFolder RootFolderPath
        {
            get;
            set;
        }

        #endregion IFsdsList Implementation

        #region Children (file and tree)

        public void AddChildList( IMediaListTreeNode child )
        {
            lock ( _childLock )
            {
                _childLists.Add( child );
            }

            // Runs after the lock is released, so the owner's cache is invalidated without holding
            // _childLock.
            Owner.InvalidateSubListCache( );
        }

        public void RemoveChildList( IMediaListTreeNode child )
        {
            lock ( _childLock )
            {
                _childLists.Remove( child );
            }

            Owner.InvalidateSubListCache( );
        }

        public IMediaListTreeNode ParentList
        {
            get;
            private set;
        }

        public IEnumerable<IMediaListTreeNode> ChildLists
        {
            get
            {
                IList<IMediaListTreeNode> children;
                lock ( _childLock )
                {
                    // A snapshot copy, so callers can enumerate while other threads add or remove
                    // children.
                    children = new List<IMediaListTreeNode>( _childLists );
                }
                return children;
            }
        }

        public bool IsLoaded
        {
            get
            {
                return _isLoaded;
            }
            set
            {
                // Only a false-to-true change raises ListLoaded; setting true twice raises it
                // once.
                var shouldRaiseEvent = ( !_isLoaded && value );

                _isLoaded = value;

                if ( shouldRaiseEvent )
                {
                    this.Raise( ListLoaded, new FsdsListLoadedEventArgs( this, Owner ) );
                }
            }
        }

        public event EventHandler<FsdsListLoadedEventArgs> ListLoaded;

        /// <summary>
        /// Depth-first, parent before descendants: if this list has child B, which has child C, and
        /// then child D, the order is B, C, D.
        /// </summary>
        public IEnumerable<IFsdsList> FlattenedChildFsdsLists
        {
            get
            {
                foreach ( IFsdsList childList in ChildLists )
                {
                    yield return childList;
                    if ( childList.ChildLists.Count( ) > 0 )
                    {
                        foreach ( IFsdsList grandchild in childList.FlattenedChildLists )
                        {
                            yield return grandchild;
                        }
                    }
                }
            }
        }

        public IEnumerable<IMediaListTreeNode> FlattenedChildLists
        {
            get
            {
                return FlattenedChildFsdsLists;
            }
        }

        public event EventHandler NodeItemsChanged;

        public bool ContainsChildListForFolder( IFolderPath folderPath )
        {
            // Also true when the folder is this list's own.
            return FolderPath.Equals( folderPath ) || FlattenedChildFsdsLists.Any( f => f.FolderPath.Equals( folderPath ) );
        }

        public bool TryFindMatchingListForFolderPath( IFolderPath folderPath, out IFsdsList matchingList )
        {
            // This list is checked before its descendants, and among descendants the first match
            // in flattened order wins.
            if ( FolderPath.Equals( folderPath ) )
            {
                matchingList = this;
            }
            else
            {
                matchingList = FlattenedChildFsdsLists.FirstOrDefault( f => f.FolderPath.Equals( folderPath ) );
            }

            return matchingList != null;
        }

        /// <summary>
        /// Walks up from path until the parent is this list's folder, so currentFolder becomes the
        /// direct child on the route to path. Example: FolderPath /m and path /m/a/b give
        /// currentFolder /m/a. If a list for /m/a exists, it repeats the step one level lower;
        /// otherwise /m/a is added with its whole subfolder tree. If path is not under FolderPath,
        /// the walk stops at the top ancestor.
        /// </summary>
        public void AddChildListHierarchy( IFolderPath path )
        {
            // this should maintain the hierarchy as opposed to 'assuming' that AddChildList only deals with one level deep
            IFolderPath currentLevelFolder = path.Parent;
            IFolderPath currentFolder = path;

            while ( currentLevelFolder != null && ( !currentLevelFolder.Equals( FolderPath ) ) )
            {
                currentFolder = currentLevelFolder;
                currentLevelFolder = currentLevelFolder.Parent;
            }

            IFsdsList folderList;
            if ( TryFindMatchingListForFolderPath( currentFolder, out folderList ) )
            {
                folderList.AddChildListHierarchy( path );
            }
            else
            {
                AddChildList( currentFolder );
            }
        }

        public void AddChildList( IFolderPath folderpath )
        {
            // Creates and attaches the child first, then recurses into each subfolder, so the
            // whole folder tree below folderpath gets lists.
            IFsdsList list = CreateAndAddChildList( folderpath );

            List<IFolderPath> childFolders = null;
            try
            {
                childFolders = folderpath.GetChildFolders( ).ToList( );
            }
            catch ( System.IO.DirectoryNotFoundException )
            {
            }

            if ( childFolders != null )
            {
                foreach ( IFolderPath childFolder in childFolders )
                {
                    list.AddChildList( childFolder );
                }
            }
        }

        public IFsdsList CreateAndAddChildList( IFolderPath folderPath )
        {
            // The subclass builds the list; AddChildList then attaches it under the lock and
            // invalidates the owner's sub-list cache.
            IFsdsList child = CreateChildList( folderPath );
            AddChildList( child );
            return child;
        }

        protected abstract IFsdsList CreateChildList( IFolderPath folderPath );

        #endregion Children (file and tree)

        #region ISPSongListImplementation

        public ILibraryFolder FolderPath
        {
            get
            {
                return _folderPath;
            }
        }

        IFolderPath IFolderOwner.FolderPath
        {
            get { return FolderPath; }
        }

        #endregion ISPSongListImplementation

        #region ISPSongList Implementation

        /// <summary>
        /// Counts only this list's own ids, not items in child lists.
        /// </summary>
        public int Count
        {
            get
            {
                return FileItemCount;
            }
        }

        public int FileItemCount
        {
            get
            {
                return _fileItemIds.Count;
            }
        }

        public IEnumerable<string> FileTypes
        {
            get
            {
                return FileTypeMap.Keys;
            }
        }

        public bool IsAllMediaList { get; set; }

        /// <summary>
        /// False for every list of this type, even when IsAllMediaList is true.
        /// </summary>
        public bool IsAllItemsProvider { get { return false; } }

        public virtual IEnumerable<IVisualMediaItem> Items
        {
            get
            {
                // The read-only list is built once under the lock and reused until AddFileItem or
                // RemoveFileItem clears it.
                lock ( _fileItemLock )
                {
                    if ( null == _fileItemsRo )
                    {
                        var fileItems = new List<IFsdsFileItem>( );
                        foreach ( IntegerFsdsFileItemId fileItemId in _fileItemIds )
                        {
                            IFsdsFileItem fileItem;
                            // Ids that fail to resolve, or that resolve to null, are dropped, so
                            // Items can hold fewer entries than FileItemCount.
                            if ( Owner.TryResolve( fileItemId, out fileItem ) )
                            {
                                if ( ( null != fileItem ) )
                                {
                                    fileItems.Add( fileItem );
                                }
                            }
                        }
                        _fileItemsRo = new ReadOnlyList<IFsdsFileItem>( fileItems );
                    }
                    return _fileItemsRo;
                }
            }
        }

        /// <summary>
        /// Gets the name of the song list.
        /// </summary>
        /// <value>
        /// The name of the song list.
        /// </value>
        public override string Name
        {
            get
            {
                return _name;
            }
        }

        public string FilterText
        {
            get
            {
                return Name;
            }
        }

        public IList<IMediaRef> FileItemIds
        {
            get
            {
                // A fresh copy made under the lock, so callers may change it without touching this
                // list.
                IList<IMediaRef> ids = new List<IMediaRef>( );
                lock ( _fileItemLock )
                {
                    foreach ( IntegerFsdsFileItemId fileItemId in _fileItemIds )
                    {
                        ids.Add( fileItemId );
                    }
                }
                return ids;
            }
        }

        public IntegerFsdsListId Id
        {
            get
            {
                return ( IntegerFsdsListId )( base.Id );
            }
        }

        public bool ContainsKey( IMediaRef mediaItemId )
        {
            bool val;
            lock ( _fileItemLock )
            {
                // Checks only this list's own ids; child lists are not searched.
                val = _fileItemIds.Contains( mediaItemId );
            }
            return val;
        }

        public bool IsSupported
        {
            get
            {
                return _isSupported;
            }
            set
            {
                _isSupported = value;
            }
        }

        public void AddFileItem( IMediaRef fileItemId, bool guaranteedUnique )
        {
            // The pre-check stops a duplicate from clearing the caches and raising
            // NodeItemsChanged. With guaranteedUnique true and an id already present, the set
            // stays the same but the caches are still cleared and the event still raised.
            if ( !guaranteedUnique )
            {
                if ( _fileItemIds.Contains( fileItemId ) )
                {
                    return;
                }
            }
            lock ( _fileItemLock )
            {
                _fileItemIds.Add( fileItemId );
                _fileItemsRo = null;
                _mapExtensionToFileItemIndex = null;
                // Listeners are notified while the lock is held, and after the cached items are
                // cleared.
                this.Raise( NodeItemsChanged );
            }
        }

        public bool RemoveFileItem( IMediaRef fileItemId )
        {
            // If this list holds the id, it is removed here and no child is searched.
            if ( _fileItemIds.Contains( fileItemId ) )
            {
                lock ( _fileItemLock )
                {
                    _fileItemIds.Remove( fileItemId );
                    _fileItemsRo = null;
                    _mapExtensionToFileItemIndex = null;
                    this.Raise( NodeItemsChanged );
                }
                return true;
            }
            // Otherwise each child is searched in turn, and recursively its children; Any stops at
            // the first list that removed it. Returns false when no list in the subtree held the
            // id.
            return ChildLists.Cast<IFsdsList>( ).Any( childList => childList.RemoveFileItem( fileItemId ) );
        }

        public virtual IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem
        {
            // Yields only when T is IFsdsFileItem or a type it can be assigned to, such as
            // IMediaItem; for any other T the sequence is empty. Because of yield, nothing runs
            // until enumeration.
            if ( typeof( T ).IsAssignableFrom( typeof( IFsdsFileItem ) ) )
            {
                foreach ( IFsdsFileItem fileItem in Items )
                {
                    yield return fileItem as T;
                }
            }
        }

        /// <summary>
        /// This list's own items first, then each child's leaf items, recursively and depth-first.
        /// </summary>
        public virtual IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
        {
            foreach ( IFsdsFileItem fileItem in this.Items )
            {
                yield return fileItem;
            }
            foreach ( IFsdsList childList in this.ChildLists )
            {
                foreach ( IDiscreteMediaItem mediaItem in childList.GetLeafMediaItems() )
                {
                    yield return mediaItem;
                }
            }
        }

        IMediaItem IMediaItemProvider.this[IMediaRef mediaItemId]
        {
            get
            {
                return this[mediaItemId];
            }
        }

        #endregion ISPSongList Implementation

        #region IPlayerListStreamBuilder

        public bool IsVirtual
        {
            get
            {
                // A list built from an id and a name has no folder, so it counts as virtual.
                if ( null == _folderPath )
                {
                    return true;
                }
                return _folderPath.IsVirtual;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is watchable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is watchable; otherwise, <c>false</c>.
        /// </value>
        public bool IsWatchable
        {
            get
            {
                // Reading IsMissing can trigger the owner's restore of contents described there.
                return !IsMissing && !IsVirtual;
            }
        }

        public IVisualMediaItem this[ IMediaRef mediaItemId ]
        {
            get
            {
                // Only integer file item ids can belong to this list; any other kind of id gives
                // null.
                if ( !( mediaItemId is IntegerFsdsFileItemId ) )
                {
                    return null;
                }

                IFsdsFileItem fileItem;

                if ( Owner.TryResolve( mediaItemId, out fileItem ) )
                {
                    // A resolved item is returned only when its parent folder passes one of these
                    // two checks against FolderPath; otherwise null.
                    if ( !( fileItem.FilePath.Parent.Equals( FolderPath ) || fileItem.FilePath.Parent.IsAncestor( FolderPath ) ) )
                    {
                        return null;
                    }
                }

                return fileItem;
            }
        }

        public override ILocation Location
        {
            get
            {
                if ( !IsAllMediaList )
                {
                    // An all-media list has no folder location, so it returns null.
                    return _folderPath.Location;
                }
                return null;
            }
        }

        #endregion IPlayerListStreamBuilder

        #endregion ISPSongFolderListImplementation

        #region private util functions

        private Dictionary<string, HashSet<IMediaRef>> BuildFileTypeMap()
        {
            var index = new Dictionary<string, HashSet<IMediaRef>>( );
            // Built from the resolved Items, so ids that do not resolve add no extension.
            foreach ( IFsdsFileItem fileItem in this.Items )
            {
                AddToFileTypes( fileItem, index );
            }
            return index;
        }

        private void AddToFileTypes( IFsdsFileItem fileItem, IDictionary<string, HashSet<IMediaRef>> map )
        {
            var fileExtension = fileItem.FilePath.FileExtension;

            HashSet<IMediaRef> songIds;

            // The first item with an extension creates that extension's set. For example, two
            // items with one extension and one with another give two keys, holding two ids and one
            // id.
            if ( !map.TryGetValue( fileExtension, out songIds ) )
            {
                songIds = new HashSet<IMediaRef>( );
                map[ fileExtension ] = songIds;
            }
            songIds.Add( fileItem.Id );
        }

        private string GetName()
        {
            // A non-root folder uses its own name. A root uses the volume label in the
            // DriveLabelFormat pattern, or only the drive text when there is no drive info or the
            // label is blank.
            if ( !_folderPath.IsRoot )
            {
                return _folderPath.Name;
            }

            ISystemDriveInfo driveInfo = _folderPath.Volume.GetDriveInfo( DriveRefreshPolicy.Refresh );

            // The trailing backslash is trimmed, so a root such as D:\ shows as D:.
            string driveLetter = _folderPath.Volume.RootFolder.NativePath.TrimEnd( '\\' );
            return driveInfo != null && !string.IsNullOrWhiteSpace( driveInfo.VolumeLabel ) ? string.Format( CultureInfo.CurrentCulture, Language.DriveLabelFormat, driveInfo.VolumeLabel, driveLetter ) : driveLetter;
        }

        #endregion private util functions
    }
}
