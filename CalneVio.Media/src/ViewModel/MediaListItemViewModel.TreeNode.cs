/*
 * Keeps a tree of media-list nodes for a sidebar view. Each node also keeps a flattened list of
 * leaf item view models, covering its own Items and those of its descendants. Changes to a node's
 * Items run through OnItemsChanged, which updates that node's flattened list under a lock. It then
 * re-raises the change through NestedItemsChanged, which each parent subscribes to, so the change
 * climbs the tree one level at a time. Each node also carries selection and expansion state,
 * import-folder flags and tooltip, a sync relationship that is dropped when its controller reports
 * deletion, and an album thumbnail that may load asynchronously through IThumbnailAccess.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Specialized;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Converters;
using CalneVio.Common.Resources;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Converters;
using Torrora.Media;
using System.Threading;
using System.Windows.Input;
using Torrora.Media.FileSystem;
using Torrora.Media.Music;
using Torrora.Media.Source.Device;
using Torrora.Media.Sync.SyncNodes;
using Torrora.Media.Sync.Controller.Sync.Desktop2Device;

#endregion

namespace CalneVio.Media.ViewModel
{
    /// <summary>
    /// TItem is the media item type held by MediaList; TViewModel is the leaf view model type
    /// stored in Items and FlattenedLeafItemVMs.
    /// </summary>
    public class
        MediaListItemViewModel<TItem, TViewModel> : CommandViewModel, IMediaListViewModel<TItem>,
                                                    IFilterableViewModel, ISelectableMediaViewModel
        where TItem : IMediaItem
        where TViewModel : IMediaItemViewModel
    {
        private object _thumbnail;
        private bool _isItemEnabled;
        private bool _isExpanded;
        private bool _isTreeViewSelected;
        private bool _isListViewSelected;
        /// <summary>
        /// Leaf view models of this node and all descendants; kept in step by OnItemsChanged,
        /// AddChild and RemoveChild, and read by IsListViewSelected.
        /// </summary>
        private SafeObservableCollection<TViewModel> _flattenedLeafItemVMs;
        private SafeObservableCollection<TViewModel> _itemViewModels;
        /// <summary>
        /// When true, Add changes skip leaf view models already in FlattenedLeafItemVMs; AddChild
        /// only drops repeats within the child's own list, not against what this node already
        /// holds.
        /// </summary>
        private bool _blockDuplicateItems;
        protected readonly IThumbnailAccess _thumbnailAccess;
        private bool _isCurrentImportFolder;
        private bool _isImportFolder;
        private ImportFolderInfoHelper _importFolderInfoHelper;
        private string _importFolderTooltip;
        private SyncRelationshipViewModel _syncRelationship;

        /// <summary>
        /// Runs the other constructor first, then stores the thumbnail access. HandleMusicAlbum
        /// must come after that assignment because it reads _thumbnailAccess to look up or queue
        /// device album art.
        /// </summary>
        internal MediaListItemViewModel(IMediaItemList<TItem> mediaList, String selectedFolderChangedCommandName,
                                        ICommand selectedFolderChangedCommand,
                                        SyncRelationshipViewModel syncRelationshipViewModel, MediaSource mediaSource,
                                        IThumbnailAccess thumbnailAccess,
                                        ImportFolderInfoHelper importFolderInfoHelper = null,
                                        bool blockDuplicateItems = false, ICommand addFolderCommand = null,
                                        ReaderWriterLockSlim syncLock = null)
            : this(
                  mediaList, selectedFolderChangedCommandName, selectedFolderChangedCommand, syncRelationshipViewModel,
                  mediaSource, importFolderInfoHelper, blockDuplicateItems, addFolderCommand, syncLock)
        {
            _thumbnailAccess = thumbnailAccess;
            

            HandleMusicAlbum();
        }

        /// <summary>
        /// Serializes the updates to FlattenedLeafItemVMs made in OnItemsChanged; it is separate
        /// from the collection's own SyncRoot, which AnyFlattenedLeafItemVMs uses.
        /// </summary>
        private readonly object _flattenedLeafItemVMsLock = new object();

        internal MediaListItemViewModel(IMediaItemList<TItem> mediaList, String selectedFolderChangedCommandName,
                                        ICommand selectedFolderChangedCommand,
                                        SyncRelationshipViewModel syncRelationshipViewModel, MediaSource mediaSource,
                                        ImportFolderInfoHelper importFolderInfoHelper = null,
                                        bool blockDuplicateItems = false, ICommand addFolderCommand = null,
                                        ReaderWriterLockSlim syncLock = null)
            : base(selectedFolderChangedCommandName, selectedFolderChangedCommand)
        {
            // All three collections share the optional syncLock; Items must exist before the
            // handler below is attached to it.
            Children = new SafeObservableCollection<MediaListItemViewModel<TItem, TViewModel>>(
                SafeObservableCollectionOptions.LowerPriority, syncLock);
            FlattenedLeafItemVMs = new SafeObservableCollection<TViewModel>(
                SafeObservableCollectionOptions.LowerPriority, syncLock);
            Items = new SafeObservableCollection<TViewModel>(
                SafeObservableCollectionOptions.LowerPriority, syncLock);
            // Every change to this node's own Items reaches OnItemsChanged synchronously, which
            // keeps FlattenedLeafItemVMs in step.
            Items.CollectionChangedSynchronous += OnItemsChanged;
            MediaSource = mediaSource;
            MediaList = mediaList;
            _importFolderInfoHelper = importFolderInfoHelper;
            // Must follow the MediaList assignment, since it reads MediaList's full path.
            SetImportFolderStatus(mediaSource);
            _blockDuplicateItems = blockDuplicateItems;
            AddFolderCommand = addFolderCommand;
            SortPriority = 50;
            _isTreeViewSelected = false;
            _isExpanded = false;
            this.SyncRelationship = syncRelationshipViewModel;
            if (this.SyncRelationship != null)
            {
                // Lets the node drop its sync relationship when the controller reports the
                // relationship deleted; Dispose removes this handler.
                this.SyncRelationship.Controller.RelationshipDeleted += RelationshipDeleted;
            }
        }

        /// <summary>
        /// Disposes the relationship and clears the property, which raises a change notification so
        /// bindings see null; returns at once if it was already cleared.
        /// </summary>
        private void RelationshipDeleted(object sender, EventArgs eventArgs)
        {
            if (this.SyncRelationship == null)
            {
                return;
            }

            this.SyncRelationship.Dispose();
            this.SyncRelationship = null;
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters",
            MessageId = "disposing")]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (SyncRelationship != null)
                {
                    SyncRelationship.Controller.RelationshipDeleted -= RelationshipDeleted;
                    SyncRelationship.Dispose();
                }

                if (SyncRelationshipLarge != null)
                {
                    SyncRelationshipLarge.Dispose();
                }

                if (_thumbnailAccess != null)
                {
                    // Removes the handler that SetThumbnailForDeviceMusicAlbum may have attached
                    // for this list's id.
                    _thumbnailAccess.Thumbnails[MediaList.Id].ThumbnailUpdated -= OnAlbumArtUpdated;
                }

                _flattenedLeafItemVMs.Clear();
                _itemViewModels.Clear();
            }

            base.Dispose(disposing);
        }

        #region properties

        public Object Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                _thumbnail = value;
                OnPropertyChanged("Thumbnail");
            }
        }

        // handles vm children changed
        protected void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Two kinds of sender arrive here: this node's own Items collection, and a child node
            // re-raising its change through NestedItemsChanged. Either way the change is applied
            // to this node's flattened list and then raised one level further up.
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_flattenedLeafItemVMsLock, ref lockTaken);

                // A Reset from this node's own Items rebuilds the flattened list from its direct
                // Items only. A Reset re-raised by a child adds that child's direct Items that are
                // not already present, without removing anything.
                if ((e.Action == NotifyCollectionChangedAction.Reset))
                {
                    if (sender == Items)
                    {
                        FlattenedLeafItemVMs.Clear();
                        FlattenedLeafItemVMs.AddRange(Items);
                    }
                    else if (sender is MediaListItemViewModel<TItem, TViewModel>)
                    {
                        var listVm = sender as MediaListItemViewModel<TItem, TViewModel>;
                        if (listVm != null)
                        {
                            HashSet<TViewModel> senderGrandChildrenSet;
                            bool gotLock = false;
                            try
                            {
                                // Builds the set from the child's Items while holding that
                                // collection's SyncRoot, so the copy is not taken while another
                                // holder of that lock changes it.
                                Monitor.Enter(((System.Collections.ICollection) listVm.Items).SyncRoot, ref gotLock);
                                senderGrandChildrenSet = new HashSet<TViewModel>(listVm.Items);
                            }
                            finally
                            {
                                if (gotLock)
                                {
                                    Monitor.Exit(((System.Collections.ICollection) listVm.Items).SyncRoot);
                                }
                            }

                            senderGrandChildrenSet.ExceptWith(FlattenedLeafItemVMs);
                            FlattenedLeafItemVMs.AddRange(senderGrandChildrenSet);
                        }
                    }
                }

                // New items are gathered into a set, so repeats within one event collapse even
                // when duplicates are not blocked. Example: NewItems [a, b, a] with flattened [b]
                // adds {a} when blocking and {a, b} when not.
                if ((e.Action == NotifyCollectionChangedAction.Add))
                {
                    var newItemsHashSet = new HashSet<TViewModel>(
                        e.NewItems.Cast<TViewModel>());

                    if (_blockDuplicateItems)
                    {
                        newItemsHashSet.ExceptWith(FlattenedLeafItemVMs);
                    }

                    FlattenedLeafItemVMs.AddRange(newItemsHashSet);
                }

                if ((e.Action == NotifyCollectionChangedAction.Remove))
                {
                    FlattenedLeafItemVMs.RemoveRange(e.OldItems.Cast<TViewModel>());
                }

                if ((e.Action == NotifyCollectionChangedAction.Replace))
                {
                    // A single item replaced at the same index is swapped in place in the
                    // flattened list. Any other Replace is treated as remove-then-add, which
                    // places the new items where AddRange puts them.
                    if (e.OldItems.Count == 1 && e.NewItems.Count == 1 && e.OldStartingIndex == e.NewStartingIndex)
                    {
                        TViewModel oldViewModel = e.OldItems.Cast<TViewModel>().First();
                        TViewModel newViewModel = e.NewItems.Cast<TViewModel>().First();
                        FlattenedLeafItemVMs.TryReplaceFirst(oldViewModel, newViewModel);
                    }
                    else
                    {
                        FlattenedLeafItemVMs.RemoveRange(e.OldItems.Cast<TViewModel>());
                        FlattenedLeafItemVMs.AddRange(e.NewItems.Cast<TViewModel>());
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_flattenedLeafItemVMsLock);
                }
            }

            // Raised after the lock is released, so a parent's OnItemsChanged runs without this
            // node's lock held; the parent receives this node as sender.
            if (NestedItemsChanged != null)
            {
                NestedItemsChanged(this, e);
            }
        }

        /// <summary>
        /// Public delegate field; a parent attaches its OnItemsChanged here in AddChild or in the
        /// VisualMediaItemListViewModel constructor.
        /// </summary>
        public NotifyCollectionChangedEventHandler NestedItemsChanged;

        public ICommand AddFolderCommand { get; set; }

        /// <summary>
        /// Subscribes before adding so later nested changes reach this node, then copies the
        /// child's current leaves once. Only this level is updated: the AddRange is not routed
        /// through OnItemsChanged, so ancestors do not receive these leaves through
        /// NestedItemsChanged.
        /// </summary>
        public void AddChild(MediaListItemViewModel<TItem, TViewModel> collectionViewModel)
        {
            collectionViewModel.NestedItemsChanged += OnItemsChanged;
            Children.Add(collectionViewModel);
            collectionViewModel.ParentList = this;
            FlattenedLeafItemVMs.AddRange(
                _blockDuplicateItems
                    ? collectionViewModel.FlattenedLeafItemVMs.Distinct()
                    : collectionViewModel.FlattenedLeafItemVMs);
        }

        /// <summary>
        /// Detaches the child and removes its leaves from this node's flattened list. If the child
        /// was selected, selection moves to this node, which through IsSelected also expands it.
        /// </summary>
        public void RemoveChild(MediaListItemViewModel<TItem, TViewModel> collectionViewModel)
        {
            collectionViewModel.ParentList = null;
            FlattenedLeafItemVMs.RemoveRange(collectionViewModel.FlattenedLeafItemVMs);
            if (collectionViewModel.IsSelected)
            {
                IsSelected = true;
            }
            Children.Remove(collectionViewModel);

            
            collectionViewModel.NestedItemsChanged -= OnItemsChanged;
        }

        

        /// <summary>
        /// These helpers change Items only; FlattenedLeafItemVMs and the ancestors are updated
        /// through the CollectionChangedSynchronous handler.
        /// </summary>
        public void AddItems(IEnumerable<TViewModel> itemsToAdd)
        {
            Items.AddRange(itemsToAdd);
        }

        public void RemoveItems(IEnumerable<TViewModel> itemsToRemove)
        {
            Items.RemoveRange(itemsToRemove);
        }

        public void RemoveItem(TViewModel viewModel)
        {
            Items.Remove(viewModel);
        }

        public void AddItem(TViewModel viewModel)
        {
            Items.Add(viewModel);
        }

        public void ClearItems()
        {
            Items.Clear();
        }

        /// <summary>
        /// Tears down the whole subtree. Each child's ParentList is cleared before its recursive
        /// call, so the assertion at the top holds at every level; this node's flattened list and
        /// Items are emptied last.
        /// </summary>
        public void RemoveAllChildren()
        {
            Validate.AssertIsNull(ParentList);
            foreach (var child in Children)
            {
                child.NestedItemsChanged -= OnItemsChanged;
                child.ParentList = null;
                child.RemoveAllChildren();
            }
            Children.Clear();
            FlattenedLeafItemVMs.Clear();
            ClearItems();
        }

        public MediaSource MediaSource { get; private set; }

        /// <summary>
        /// Set by AddChild and the VisualMediaItemListViewModel constructor, cleared by RemoveChild
        /// and RemoveAllChildren; null marks a root.
        /// </summary>
        public MediaListItemViewModel<TItem, TViewModel> ParentList { get; protected internal set; }

        public SafeObservableCollection<MediaListItemViewModel<TItem, TViewModel>> Children { get; protected set; }

        /// <summary>
        /// Depth-first, each node before its own children: a root with children A (holding A1) and
        /// B yields A, A1, B. Lazily evaluated over the list returned by SafeCopyToList.
        /// </summary>
        public IEnumerable<MediaListItemViewModel<TItem, TViewModel>> FlattenedChildren
        {
            get
            {
                foreach (var child in Children.SafeCopyToList())
                {
                    yield return child;
                    foreach (var grandChild in child.FlattenedChildren)
                    {
                        yield return grandChild;
                    }
                }
            }
        }

        /// <summary>
        /// Yields this list's items first, with no repeat check, then each descendant's items not
        /// yet seen. So a repeat inside this node's own MediaList.Items is yielded each time, while
        /// descendants' repeats are not.
        /// </summary>
        public virtual IEnumerable<TItem> FlattenedMediaItems
        {
            get
            {
                var uniqueItems = new HashSet<TItem>();
                foreach (TItem item in MediaList.Items)
                {
                    yield return item;
                    uniqueItems.Add(item);
                }

                foreach (var child in FlattenedChildren)
                {
                    foreach (TItem item in child.MediaList.Items)
                    {
                        if (!uniqueItems.Contains(item))
                        {
                            yield return item;
                            uniqueItems.Add(item);
                        }
                    }
                }
            }
        }

        public virtual SafeObservableCollection<TViewModel> Items
        {
            get { return _itemViewModels; }
            private set
            {
                _itemViewModels = value;
                OnPropertyChanged("Items");
            }
        }

        public int SortPriority { get; set; }

        /// <summary>
        /// Always null here; VisualMediaItemListViewModel hides it with a folder-backed version.
        /// </summary>
        public FolderPath FolderPath
        {
            get { return null; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public object Tooltip
        {
            // Computed through the virtual GetTooltip, so derived types decide the text; no change
            // notification is raised for it.
            get { return GetTooltip(); }
        }

        public object DeleteFolderString
        {
            get { return string.Format(Language.___DeleteMediaFolderFormat1, Tooltip); }
        }

        public IMediaItemList<TItem> MediaList { get; set; }

        public IMediaItem MediaItem
        {
            get { return (MediaList); }
        }

        public IFullPath FullPathForMediaItem
        {
            get
            {
                // Null when the list does not implement ISupportsShowInExplorer.
                var list = this.MediaList as ISupportsShowInExplorer;
                if (list != null)
                {
                    return list.ShowInExplorerFullPath;
                }

                return null;
            }
        }

        public string Name
        {
            get
            {
                // Falls back to an empty string when there is no list or no name.
                if (MediaList != null && MediaList.Name != null)
                {
                    return MediaList.Name;
                }

                return string.Empty;
            }
        }

        public String FilterText
        {
            get
            {
                return MediaList.FilterText;
            }
        }

        public bool IsFilteredOut { get; set; }
        
        public SyncRelationshipViewModel SyncRelationship
        {
            get { return _syncRelationship; }
            private set
            {
                _syncRelationship = value;
                OnPropertyChanged("SyncRelationship");
            }
        }

        /// <summary>
        /// Only set for device music albums, wrapping SyncRelationship; disposed in Dispose.
        /// </summary>
        public SyncRelationshipViewModel SyncRelationshipLarge { get; private set; }

        internal void SetImportFolderStatus(MediaSource mediaSource)
        {
            // Both flags are false when no helper was given. The current-import tooltip takes
            // precedence over the archived one, whose text includes the archive date from the
            // helper.
            this.IsCurrentImportFolder = _importFolderInfoHelper != null && _importFolderInfoHelper.GetIsCurrentImportFolder(
                    mediaSource,
                    this.MediaList.FullPathOrNull() as IFolderPath);

            this.IsImportFolder = _importFolderInfoHelper != null && _importFolderInfoHelper.GetIsImportFolder(
                mediaSource,
                this.MediaList.FullPathOrNull() as IFolderPath);

            if (this.IsCurrentImportFolder)
            {
                this.ImportFolderTooltip = string.Format(
                    Language.___ImportFolderToolTipCurrent,
                    Environment.NewLine,
                    this.MediaList.FullPathOrNull());
            }
            else if (this.IsImportFolder)
            {
                this.ImportFolderTooltip = _importFolderInfoHelper == null ? null : string.Format(
                    Language.___ImportFolderToolTipArchived,
                    this._importFolderInfoHelper.GetArchiveDateForImportFolder(mediaSource, this.MediaList.FullPathOrNull() as IFolderPath),
                    Environment.NewLine,
                    this.MediaList.FullPathOrNull());
            }
            else
            {
                this.ImportFolderTooltip = null;
            }
        }

        public string ImportFolderTooltip
        {
            get
            {
                return _importFolderTooltip;
            }
            private set
            {
                _importFolderTooltip = value;
                OnPropertyChanged("ImportFolderTooltip");
            }
        }

        public bool IsImportFolder
        {
            get
            {
                return _isImportFolder;
            }
            private set
            {
                // Notifies only on an actual change, as IsCurrentImportFolder does.
                if (_isImportFolder != value)
                {
                    _isImportFolder = value;
                    OnPropertyChanged("IsImportFolder");
                }
            }
        }

        public bool IsCurrentImportFolder
        {
            get
            {
                return _isCurrentImportFolder;
            }
            private set
            {
                if (_isCurrentImportFolder != value)
                {
                    _isCurrentImportFolder = value;
                    OnPropertyChanged("IsCurrentImportFolder");
                }
            }
        }

        public bool IsItemEnabled
        {
            get 
            { 
                return _isItemEnabled;
            }
            
            set
            {
                _isItemEnabled = value;               
                OnPropertyChanged("IsItemEnabled");
            }
        }

        public bool IsSelected
        {
            get { return _isTreeViewSelected; }
            set
            {
                // Selecting a node also expands it and deselecting collapses it; nothing happens
                // when the value is unchanged.
                if (_isTreeViewSelected != value)
                {
                    _isTreeViewSelected = value;
                    IsExpanded = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsListViewSelected
        {
            get { return _isListViewSelected; }
            set
            {
                // Pushes the new value to every leaf in the flattened list, so selecting a node in
                // the list view selects its items and those of its descendants.
                if (_isListViewSelected != value)
                {
                    _isListViewSelected = value;
                    foreach (var flattenedLeafItemVM in FlattenedLeafItemVMs)
                    {
                        flattenedLeafItemVM.IsSelected = value;
                    }

                    OnPropertyChanged("IsListViewSelected");
                }
            }
        }

        #endregion

        #region internal hieracrchy

        public virtual SafeObservableCollection<TViewModel> FlattenedLeafItemVMs
        {
            get { return _flattenedLeafItemVMs; }
            private set
            {
                _flattenedLeafItemVMs = value;
                OnPropertyChanged("FlattenedLeafItemVMs");
            }
        }

        public virtual bool AnyFlattenedLeafItemVMs
        {
            get
            {
                bool gotLock = false;
                try
                {
                    // Checks emptiness under the collection's SyncRoot rather than
                    // _flattenedLeafItemVMsLock.
                    Monitor.Enter(((System.Collections.ICollection) _flattenedLeafItemVMs).SyncRoot, ref gotLock);
                    return _flattenedLeafItemVMs.Any();
                }
                finally
                {
                    if (gotLock)
                    {
                        Monitor.Exit(((System.Collections.ICollection) _flattenedLeafItemVMs).SyncRoot);
                    }
                }
            }
        }

        protected virtual Object GetTooltip()
        {
            return MediaList.Name;
        }

        #endregion

        /// <summary>
        /// Shared fallback image for albums with no art, also shown for device albums while their
        /// art loads.
        /// </summary>
        private static readonly GenericThumb _genericAlbumThumb =
            new GenericThumb("pack://application:,,,/CalneVio.Common;Component/Resources/ic_default_audio_dark.png");

        public override string ToString()
        {
            // DisplayName followed by the tagged-for-sync state, or by a trailing space when there
            // is no relationship.
            return string.Format("{0} {1}", DisplayName,
                                 SyncRelationship != null ? SyncRelationship.TaggedForSyncState : string.Empty);
        }

        internal void Update(MediaListItemViewModel<TItem, TViewModel> updatedViewModel, bool isRenamed)
        {
            // Copies the public properties of a freshly built view model onto this instance, so
            // existing bindings see the new values; a rename also raises DisplayName.
            ObjectUpdater.UpdatePublicProperties(this, updatedViewModel);

            if (isRenamed)
            {
                OnPropertyChanged("DisplayName");
            }
        }

        internal void UpdateItem(TViewModel newItemVm)
        {
            TViewModel oldItemVm;
            // Matches on the underlying MediaItem, not on view model identity; the old view model
            // is disposed only when the call reports a replacement.
            if (Items.TryReplaceFirst(out oldItemVm, newItemVm, item => item.MediaItem.Equals(newItemVm.MediaItem)))
            {
                oldItemVm.Dispose();
            }
        }

        public virtual IEnumerable<IMediaItem> GetItemsForDeletion()
        {
            // Builds what deleting this node would cover, with the node's own list placed first.
            var itemsForDeletion = new List<IMediaItem>();

            if (MediaList is TopLevelMusicList)
            {
                //adding all recursive levels of the sidebar for TopLevelMusicList (Music+Device)
                foreach (var child in Children)
                {
                    itemsForDeletion.AddRange(child.GetItemsForDeletion());
                }
            }

            // For the Playlists node only what the top-level branch gathered is returned, so the
            // node itself and its items are never included.
            if (MediaList.Id.Equals(MusicLibraryConstants.PlaylistsId))
            {
                //Don't allow removal of the Playlists node
                return itemsForDeletion;
            }

            itemsForDeletion.AddRange(FlattenedMediaItems.Cast<IMediaItem>());
            // Inserted at index 0 so the list itself precedes its items.
            itemsForDeletion.Insert(0, MediaList);

            // Example: [playlist, track1, track2] becomes [playlist] when both tracks are
            // IDiscreteMediaItem and the playlist is not.
            if (MediaList is IMusicPlaylist && !MediaList.IsAllMediaList)
            {
                // when deleting a playlist item, we should not consider any child items as normal media items to be deleted.
                return itemsForDeletion.Where(item => !(item is IDiscreteMediaItem));
            }

            return itemsForDeletion;
        }

        /// <summary>
        /// Expands this node and every ancestor up to the root so the node becomes reachable in the
        /// tree.
        /// </summary>
        public void Expand()
        {
            IsExpanded = true;
            if (ParentList != null)
            {
                ParentList.Expand();
            }
        }

        private void HandleMusicAlbum()
        {
            // Device albums are checked first; they also get a second sync relationship view model
            // built from the first.
            var deviceMusicAlbum = MediaList as DeviceMusicAlbum;
            if (deviceMusicAlbum != null)
            {
                SetThumbnailForDeviceMusicAlbum(deviceMusicAlbum);
                SetLargeSyncRelationshipViewModel();
            }
            else if (MediaList is MusicAlbum)
            {
                var musicAlbum = (MusicAlbum) MediaList;
                if (musicAlbum.ArtFilePath != null)
                {
                    // A desktop album shows its art file path, or the generic thumbnail when it
                    // has none.
                    Thumbnail = musicAlbum.ArtFilePath.OriginalPath;
                }
                else
                {
                    Thumbnail = _genericAlbumThumb.Thumb;
                }
            }
        }

        private void SetLargeSyncRelationshipViewModel()
        {
            this.SyncRelationshipLarge = new SyncRelationshipViewModel(this.SyncRelationship);
        }

        /// <summary>
        /// Prefers the art of the desktop album the device album came from. Otherwise the generic
        /// thumbnail is shown and a cached device thumbnail replaces it if present. If none is
        /// cached, the node subscribes to ThumbnailUpdated and queues a load, and OnAlbumArtUpdated
        /// swaps the image in once it arrives.
        /// </summary>
        private void SetThumbnailForDeviceMusicAlbum(DeviceMusicAlbum deviceMusicAlbum)
        {
            if (deviceMusicAlbum.OriginalDesktopItem != null)
            {
                var albumArt = deviceMusicAlbum.OriginalDesktopItem as MusicAlbum;
                if (albumArt != null && albumArt.ArtFilePath != null)
                {
                    Thumbnail = albumArt.ArtFilePath.OriginalPath;
                    return;
                }
            }

            Thumbnail = _genericAlbumThumb.Thumb;

            // add thumbs for device items
            var id = deviceMusicAlbum.Id;

            if (_thumbnailAccess != null)
            {
                var bitmapSource = _thumbnailAccess.Thumbnails[id].Bitmap;
                if (bitmapSource == null)
                {
                    IThumbnail thumbnail = _thumbnailAccess.Thumbnails[id];
                    if (thumbnail != null)
                    {                     
                        _thumbnailAccess.Thumbnails[id].ThumbnailUpdated += OnAlbumArtUpdated;
                        bitmapSource = thumbnail.Bitmap;
                    }

                    if (bitmapSource == null)
                    {
                        //The album art is not loaded, so request a load.  This will raise
                        //the ThumbnailUpdated event eventually and call us back.
                        if (!IsDisposeRequested)
                        {
                            _thumbnailAccess.QueueThumbnailToLoad(deviceMusicAlbum);
                        }

                        return;
                    }

                    // The bitmap appeared between the two lookups, so it is used and the handler
                    // just attached is removed.
                    Thumbnail = bitmapSource;
                    thumbnail.ThumbnailUpdated -= OnAlbumArtUpdated;
                }

                Thumbnail = bitmapSource;
            }
        }

        /// <summary>
        /// One-shot: removes itself, then shows whatever bitmap the thumbnail for this list's id
        /// now holds.
        /// </summary>
        private void OnAlbumArtUpdated(object sender, EventArgs e)
        {
            IMediaRef mediaRef = MediaList.Id;
            if (_thumbnailAccess != null)
            {
                _thumbnailAccess.Thumbnails[mediaRef].ThumbnailUpdated -= OnAlbumArtUpdated;
                Thumbnail = _thumbnailAccess.Thumbnails[mediaRef].Bitmap;
            }
        }
    }
}
