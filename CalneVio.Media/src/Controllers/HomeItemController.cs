using System.Windows.Media.Imaging;
using CalneVio.Common.Utils;
using Torrora.Media;
using Torrora.Media.FileSystem;
using Torrora.Media.Library;
using Torrora.Media.Source;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncNodes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Tasks;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Home;

namespace CalneVio.Media.Controllers
{
    /// <summary>
    /// Base class for Device and Desktop media item controllers.
    /// </summary>
    public abstract class HomeItemController : ControllerBase
    {
        #region Constants

        /// <summary>
        /// Thumbnails are trimmed back to 80 only after the count goes past 200, so trimming does
        /// not run on every insert.
        /// </summary>
        private const int TruncateCountThreshold = 200;

        /// <summary>
        /// The amount of time in milliseconds to between notices.
        /// </summary>
        /// <see cref="EventThrottler{T}"/>
        private const int LibraryUpdatePeriodInMs = 2500;
        
        /// <summary>
        /// The amount of time in milliseconds the mode is determined to be idle.
        /// </summary>
        /// <see cref="EventThrottler{T}"/>
        private const int LibraryUpdateIdlePeriodInMs = 10000;

        #endregion
        
        #region Private and Protected Members

        /// <summary>
        /// Refrence to the <see cref="INode"/> state information.
        /// </summary>
        protected readonly INode _node;

        /// <summary>
        /// The <see cref="IDataSource"/> that will be used.
        /// </summary>
        protected IDataSource _dataSource;

        /// <summary>
        /// Default thumbnail image for Media item.
        /// </summary>
        private readonly DefaultThumbHelperBase _defaultThumbHelper;

        /// <summary>
        /// Task factory used for updating the <see cref="ViewModel"/>.
        /// </summary>
        protected readonly TaskFactory _taskFactory;

        /// <summary>
        /// Responsible for throttling library update events.
        /// </summary>
        private readonly EventThrottler<LibraryStructureChangeEventArgs> _libraryChangeThrottler;

        /// <summary>
        /// Used to determine if two files repersent the same file. (e.g. mixed/ in-accurate data 
        /// either within the device or desktop file system). 
        /// </summary>
        protected readonly LibraryPathEqualityComparer _pathEqualityComparer = new LibraryPathEqualityComparer();

        /// <summary>
        /// Used to lock <see cref="_isDirectLoad"/> property get and set;
        /// </summary>
        private readonly object _isDirectLoadLock = new object();

        /// <summary>
        /// Starts true, so the first library changes fill the row directly. It turns false for good
        /// once a recent-items change arrives or the desktop gets a most-recently-added list.
        /// </summary>
        private bool _isDirectLoad = true;

        /// <summary>
        /// Used to lock thumbnail modification for the <see cref="ViewModel"/>
        /// </summary>
        private readonly object _updateThumbnailsLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Each controller has its own FIFO scheduler, so thumbnail updates run in the order they
        /// are queued.
        /// </summary>
        internal HomeItemController(HomeItemViewModel viewModel, INode node, DefaultThumbHelperBase defaultThumbHelper): base(viewModel)
        {
            ViewModel = viewModel;
            _node = node;
            _defaultThumbHelper = defaultThumbHelper;
            var exclusiveScheduler = new TaskSchedulerFifo();
            _taskFactory = new TaskFactory(exclusiveScheduler);

            _dataSource = _node.GetDataSource<IDataSource>(ViewModel.MediaSource);

            // Library change events are coalesced: the first event is delayed, later ones are
            // batched on a 2500 ms period, and 10000 ms without events counts as idle.
            var options = new EventThrottlerOptions
            {
                Flags = EventThrottlerFlags.DelayInitialEvent | EventThrottlerFlags.AbsoluteTime,
                PeriodInMs = LibraryUpdatePeriodInMs,
                InitialCount = 80,
                SenderFilter = a => false,
                IdlePeriodInMs = LibraryUpdateIdlePeriodInMs
            };

            _libraryChangeThrottler = new EventThrottler<LibraryStructureChangeEventArgs>(OnMediaLibraryItemsChanged, options);

            SubscribeToDataSourceLoadingEvent();
            SubscribeToLibraryProgressEvents();

            // A device library exists only while connected, so structure events are wired on
            // connect; the desktop library is wired at once.
            if (_node is DeviceNode)
            {
                SubscribeToDeviceEvents();
            }
            else
            {
                SubscribeToLibraryStructureChangedEvent();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Thumbnail access to query for thumbnails.
        /// </summary>
        protected IThumbnailAccess ThumbnailAccess { get; set; }

        /// <summary>
        /// Reference to the <see cref="HomeItemViewModel"/>.
        /// </summary>
        public HomeItemViewModel ViewModel { get; set; }
        
        #endregion

        /// <summary>
        /// Runs on the throttler callback. Item counts are updated at once, while thumbnail work is
        /// queued on the FIFO task factory so removals and adds keep their order.
        /// </summary>
        private void OnMediaLibraryItemsChanged(object sender, LibraryStructureChangeEventArgs eventArgs)
        {
            var added = eventArgs.DetectedItemsChanges.AddedItems;
            var removed = eventArgs.DetectedItemsChanges.RemovedItems;

            if (IsUpdateToCountRequired(eventArgs))
            {
                ViewModel.AddItems(added);
                ViewModel.RemoveItems(removed);
            }

            // A direct load is only worth doing when something was added; an event with only
            // removals must not start a direct load.
            var isDirectLoad = UpdateDirectLoadState(eventArgs) && added.Count > 0;
            var isRecentItemsChange = eventArgs.IsRecentItemsChange;
            var areItemsRemoved = removed.Count > 0;

            if (isDirectLoad || isRecentItemsChange || areItemsRemoved)
            {
                _taskFactory.StartNew(() =>
                {
                    // Removals run before adds, so a file that was removed and then added again is
                    // not dropped as a duplicate.
                    if (areItemsRemoved)
                    {
                        RemoveThumbnails(removed);
                    }
                    
                    if (isDirectLoad)
                    {
                        AddThumbnails(added, true, eventArgs.IsFlush);
                    }
                    else if (isRecentItemsChange)
                    {
                        // the recent items removed offline are dropped first so that
                        // the recently added items are inserted in the correct order
                        if (eventArgs.DetectedRecentItemsRemovedOffline.Count > 0)
                        {
                            var removedRecentHash = new HashSet<IDiscreteMediaItem>(eventArgs.DetectedRecentItemsRemovedOffline);
                            RemoveThumbnails(removedRecentHash);
                        }
                        
                        AddThumbnails(eventArgs.DetectedRecentlyAddedItems, false, false);
                    }
                });
            }
        }

        /// <summary>
        /// Any recent-items change switches off direct loading for the rest of this controller's
        /// life. The lock keeps this in step with OnDataSourceLoadStarting.
        /// </summary>
        private bool UpdateDirectLoadState(LibraryStructureChangeEventArgs eventArgs)
        {
            lock (_isDirectLoadLock)
            {
                if (eventArgs.IsRecentItemsChange)
                {
                    _isDirectLoad = false;
                }

                return _isDirectLoad;
            }
        }

        /// <summary>
        /// For DocumentsFlat a list change alone also counts, even when no items were added or
        /// removed.
        /// </summary>
        private bool IsUpdateToCountRequired(LibraryStructureChangeEventArgs eventArgs)
        {
            return eventArgs.DetectedItemsChanges.RemovedItems.Count > 0 ||
                   eventArgs.DetectedItemsChanges.AddedItems.Count > 0 ||
                   (ViewModel.MediaSource == MediaSource.DocumentsFlat && eventArgs.DetectedListChanges.Count > 0);
        }

        /// <summary>
        /// Retrieves the default image for the passed item
        /// </summary>
        /// <param name="item">used to determine the default thumbnail image to be obtained.</param>
        /// <returns>icon default thumbnail image.</returns>
        protected BitmapImage GetDefaultImage(IDiscreteMediaItem item)
        {
            return _defaultThumbHelper.GetDefaultThumb(item.FilePath);
        }

        /// <summary>
        /// Removes MediaThumbnails for matching <paramref name="removedItems"/>.
        /// </summary>
        /// <param name="removedItems">collection of items that have been removed.</param>
        protected virtual void RemoveThumbnails(HashSet<IDiscreteMediaItem> removedItems)
        {
            lock (_updateThumbnailsLock)
            {
                // Subclasses turn removed items into the media ids that were actually shown. For
                // albums, one id can stand for many tracks.
                var removedItemIds = ProcessItemsToRemove(removedItems);
                if (removedItemIds.Count > 0)
                {
                    ViewModel.MediaThumbnails.RemoveWhere(item => removedItemIds.Contains(item.MediaId));
                }
            }
        }

        /// <summary>
        /// Adds MediaThumbnails for matching <paramref name="items"/>.
        /// </summary>
        /// <param name="items">collection of items that have been updated.</param>
        /// <param name="isDirectLoad">determines if the MediaThumbnails are being directly loaded.</param>
        /// <param name="isFlush">determines if all thumbnails are to be dropped.</param>
        protected virtual void AddThumbnails(IEnumerable<IDiscreteMediaItem> items, bool isDirectLoad, bool isFlush)
        {
            // Normalized outside the lock, since subclasses may sort or cap the items and update
            // their direct-load counter.
            var itemsToProcess = NormalizeItemsToBeAdded(items, isDirectLoad);

            lock (_updateThumbnailsLock)
            {
                // index is not reset between items, so the list of items should come newest first.
                // Each item is placed at or after the one before it.
                var index = 0;
                foreach (var item in itemsToProcess)
                {
                    if (FilterDuplicates(item))
                    {
                        // Duplicate
                        continue;
                    }

                    var ticks = GetDateAdded(item);
                    // Only the first 80 positions are searched. An item older than every shown
                    // thumbnail goes at the end when that end is within the first 80 positions;
                    // otherwise it is not inserted and HandleItemAddProcessed is not called for it.
                    for (; index <= ViewModel.MediaThumbnails.Count
                           && index < 80;
                           index++)
                    {
                        // Goes before the first thumbnail that is not newer. Example: with ticks
                        // 50, 40, 30 shown, an item with 45 goes in at index 1.
                        if (index == ViewModel.MediaThumbnails.Count || ticks >= ViewModel.MediaThumbnails[index].Ticks)
                        {
                            var defaultImage = GetDefaultImage(item);
                            var thumbnailViewModel = CreateThumbnailViewModel(item, ticks, _node.Pin, ThumbnailAccess, defaultImage, ViewModel.MediaType);
                            
                            if (thumbnailViewModel != null)
                            {
                                ViewModel.MediaThumbnails.Insert(index, thumbnailViewModel);
                                // Moves past the new entry, so the next item is compared with the
                                // thumbnail that used to be at this spot.
                                index++;
                            }
                            HandleItemAddProcessed(item, thumbnailViewModel != null);
                            break;
                        }
                    }
                }
            }

            // Cut the collection in case too many items, to minimize mem. ussage
            if (ViewModel.MediaThumbnails.Count > TruncateCountThreshold) 
            {
                ViewModel.MediaThumbnails.TrimToSize(80);
            }
        }

        /// <summary>
        /// A collection of items that are suitable to be added.
        /// For genres such as music, it is required to obtain "albums" instead of music tracks.
        /// additionally tracks may be filtered, as such the collection may be cut-down.
        /// </summary>
        /// <param name="items">collection of items to process.</param>
        /// <param name="isDirectLoad">determines if the collection is from a direct load of the library.</param>
        /// <returns>collection of filtered items</returns>
        protected abstract IEnumerable<IDiscreteMediaItem> NormalizeItemsToBeAdded(IEnumerable<IDiscreteMediaItem> items, bool isDirectLoad);

        /// <summary>
        /// Evaluates the <paramref name="item"/> and returns the correlating ticks. 
        /// <para/>for music; this represents the last time the media was added a resulting value from track.DateAdded.Ticks
        /// <para/>for documents/photos/goto; this represents the last time the media was modified resulting value from DateModiifed.Ticks
        /// </summary>
        /// <param name="item">item to be processed.</param>
        /// <returns>item represented in ticks.</returns>
        protected abstract long GetDateAdded(IDiscreteMediaItem item);

        /// <summary>
        /// Creates a thumbnail view model of the correct type - dependent upon media source.
        /// eg; Home Music -> HomeAlbumThumbnailViewModel.
        /// </summary>
        /// <param name="item">item in which to base the <see cref="HomeItemThumbnailViewModel"/> from.</param>
        /// <param name="ticks">normalized ticks (in debug.assert, base item must still match this value.</param>
        /// <param name="pin">pin reference.</param>
        /// <param name="thumbnailAcces">thumbnail provider.</param>
        /// <param name="defaultImage">the default image to use in case the thumbnail is not available.</param>
        /// <param name="mediaType">the media type the thumbnail will represent.</param>
        /// <returns></returns>
        protected abstract HomeItemThumbnailViewModel CreateThumbnailViewModel(
            IDiscreteMediaItem item, long ticks, uint pin, IThumbnailAccess thumbnailAcces, BitmapImage defaultImage, MediaType mediaType);

        /// <summary>
        /// For use if a particular item type needs to be stored in a collection as tertiary information
        /// music does this (tracks / albums and genres).
        /// </summary>
        /// <param name="item">item that has been processed.</param>
        /// <param name="isSuccess">result of the operation; if true the item was successfully added.</param>
        protected abstract void HandleItemAddProcessed(IDiscreteMediaItem item, bool isSuccess);

        /// <summary>
        /// To be used for eliminating duplicates, depending upon the scheme tht is used.
        /// for items (except music albums); indexing is straight forward; however because we are generating
        /// thumbnails for albums they require elemination of non album tracks. KBA3061829
        /// </summary>
        /// <param name="item">item that is to be effected by the filtering.</param>
        /// <returns>true to filter the item; false to keep it.</returns>
        protected abstract bool FilterDuplicates(IDiscreteMediaItem item);

        /// <summary>
        /// Prepares a collection of references to object ids to be used to locate corresponding
        /// view models to <paramref name="removedItems"/>. depending upon the uniqueness of the <paramref name="removedItems"/>;
        /// this method may be responsible for eliminating repeating values. eg; for MusicAlbum thumbnails; there
        /// may be many <see cref="IDiscreteMediaItem"/> tracks that have been removed that belong to the same album; in such
        /// and album should only be removed when all tracks from that album have been removed.
        /// </summary>
        /// <param name="removedItems">collection of items that have been removed.</param>
        /// <returns>hash set of all object ids to be removed</returns>
        /// <seealso cref="RemoveThumbnails"/>
        protected abstract HashSet<IMediaRef> ProcessItemsToRemove(HashSet<IDiscreteMediaItem> removedItems);

        #region Event Handlers

        /// <summary>
        /// <para>
        /// Handles <see cref="INode.DataSourceLoadStarting"/> event, to insert the most recently
        /// added media to the <see cref="ViewModel"/>.
        /// </para>
        /// </summary>
        private void OnDataSourceLoadStarting(object sender, MediaSourceLoadStartingEventArgs e)
        {
            // Every controller on the node gets this event, so only the one for its own media
            // source reacts.
            if (e.MediaSource == ViewModel.MediaSource)
            {
                // Data source might report a different thumb accesss for subsequent connections
                ThumbnailAccess = e.ThumbnailAccess;

                // The desktop handles only the first load start and then unsubscribes. A device
                // keeps listening, because each connection can bring a new thumbnail access.
                if (_node is DesktopNode)
                {
                    UnsubscribeFromDataSourceLoadingEvent();

                    if (e.MostRecentlyAdded.Count > 0)
                    {
                        lock (_isDirectLoadLock)
                        {
                            // A most-recently-added list takes the place of the direct load, so
                            // later bulk adds do not fill the row.
                            _isDirectLoad = false;
                        }
                        _taskFactory.StartNew(() => AddThumbnails(e.MostRecentlyAdded, false, false));
                    }
                }
            }
        }

        /// <summary>
        /// Clears LibraryHasContent only when the load is complete and the library is empty; it
        /// never sets the flag back to true.
        /// </summary>
        protected virtual void OnLibraryProgressUpdated(object sender, LibraryLoadProgressEventArgs e)
        {
            if (e.LibraryLoadProgress == LibraryLoadProgress.Loaded && !_dataSource.Library.HasContent())
            {
                ViewModel.LibraryHasContent = false;
            }
        }

        private void OnDeviceConnected(object sender, EventArgs e)
        {
            // A new connection can bring a new data source, so it is fetched again before its
            // structure event is subscribed.
            _dataSource = _node.GetDataSource<IDataSource>(ViewModel.MediaSource);
            SubscribeToLibraryStructureChangedEvent();
        }

        /// <summary>
        /// Unsubscribes first so no queued change fills the row again after ClearItems.
        /// </summary>
        private void OnDeviceDisconnected(object sender, EventArgs e)
        {
            UnsubscribeFromLibraryStructureChangedEvent();
            ViewModel.ClearItems();
        }

        #endregion

        #region Event Subscriptions

        private void SubscribeToDeviceEvents()
        {
            var node = (DeviceNode)_node;
            node.DeviceConnected += OnDeviceConnected;
            node.DeviceDisconnected += OnDeviceDisconnected;
        }

        private void UnsubscribeFromDeviceEvents()
        {
            var node = (DeviceNode)_node;
            node.DeviceConnected -= OnDeviceConnected;
            node.DeviceDisconnected -= OnDeviceDisconnected;
        }

        private void SubscribeToDataSourceLoadingEvent()
        {
            if (_node != null)
            {
                _node.DataSourceLoadStarting += OnDataSourceLoadStarting;
            }
        }

        private void UnsubscribeFromDataSourceLoadingEvent()
        {
            if (_node != null)
            {
                _node.DataSourceLoadStarting -= OnDataSourceLoadStarting;
            }
        }

        private void SubscribeToLibraryProgressEvents()
        {
            if (_dataSource != null)
            {
                _dataSource.LibraryLoadProgressUpdate += OnLibraryProgressUpdated;
            }
        }

        private void UnsubscribeFromLibraryProgressEvents()
        {
            if (_dataSource != null)
            {
                _dataSource.LibraryLoadProgressUpdate -= OnLibraryProgressUpdated;
            }
        }

        private void SubscribeToLibraryStructureChangedEvent()
        {
            if (_dataSource != null)
            {
                // The throttler's handler is used, so unsubscribing must remove exactly this
                // delegate.
                _dataSource.LibraryStructureChanged += _libraryChangeThrottler.OnEventRaised;
            }
        }

        private void UnsubscribeFromLibraryStructureChangedEvent()
        {
            if (_dataSource != null)
            {
                _dataSource.LibraryStructureChanged -= _libraryChangeThrottler.OnEventRaised;
            }
        }

        #endregion

        /// <summary>
        /// The throttler is disposed first so no batched event reaches handlers whose subscriptions
        /// are being removed.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                _libraryChangeThrottler.Dispose();

                if (_node is DeviceNode)
                {
                    UnsubscribeFromDeviceEvents();
                }

                UnsubscribeFromLibraryStructureChangedEvent();
                UnsubscribeFromDataSourceLoadingEvent();
                UnsubscribeFromLibraryProgressEvents();
            }

            base.Dispose(isDisposing);
        }
    }

    namespace Home
    {
        internal abstract class HomeVisualItemsController : HomeItemController
        {
            /// <summary>
            /// Used to keep track of items that have been added.
            /// maintained in RemoveThumbnails.
            /// </summary>
            protected readonly Dictionary<IFilePath, IMediaRef> _itemsInserted = new Dictionary<IFilePath, IMediaRef>();
            
            /// <summary>
            /// used to keep track of loaded items during a direct load - rather than a recent load.
            /// </summary>
            protected int _directLoadCount;

            internal HomeVisualItemsController(HomeVisualItemsViewModel viewModel, INode node, DefaultThumbHelperBase defaultThumbHelper) 
                    : base(viewModel, node, defaultThumbHelper)
            {
            }

            /// <summary>
            /// A direct load adds at most 80 items in total over all batches. Example: with 70
            /// already loaded, only 10 of the next batch are taken.
            /// </summary>
            protected override IEnumerable<IDiscreteMediaItem> NormalizeItemsToBeAdded(IEnumerable<IDiscreteMediaItem> items, bool isDirectLoad)
            {
                if (isDirectLoad)
                {
                    // we do not wan't to exceed for direct load;
                    var count = 80 - _directLoadCount;
                    if (count < 1)
                    {
                        return ReadOnlyList<IDiscreteMediaItem>.Empty;
                    }

                    // The list is copied so the count is known, and so a lazy sequence is not read
                    // twice.
                    var results = new List<IDiscreteMediaItem>(items.Take(count));
                    _directLoadCount += results.Count;
                    return results;
                }
                return items;
            }

            protected override HomeItemThumbnailViewModel CreateThumbnailViewModel(
                IDiscreteMediaItem item, 
                long ticks, 
                uint pin, 
                IThumbnailAccess thumbnailAcces, 
                BitmapImage defaultImage, 
                MediaType mediaType)
            {
                // The current ThumbnailAccess and the view model's media type are used, not the
                // pin, access and type passed in.
                return new HomeVisualThumbnailViewModel(item, ticks, _node.Pin, ThumbnailAccess, defaultImage, ViewModel.MediaType);
            }

            protected override void HandleItemAddProcessed(IDiscreteMediaItem item, bool isSuccess)
            {
                if (isSuccess)
                {
                    _itemsInserted.Add(item.FilePath, item.Id);
                }
            }

            protected override bool FilterDuplicates(IDiscreteMediaItem item)
            {
                return _itemsInserted.ContainsKey(item.FilePath);
            }

            /// <summary>
            /// Only ids for items that were shown are returned, and their paths are taken off the
            /// list so the same files can be added again.
            /// </summary>
            protected override HashSet<IMediaRef> ProcessItemsToRemove(HashSet<IDiscreteMediaItem> removedItems)
            {
                var removedItemIds = new HashSet<IMediaRef>();
                IMediaRef id;
                foreach (var item in removedItems)
                {
                    if (_itemsInserted.TryGetValue(item.FilePath, out id))
                    {
                        removedItemIds.Add(id);
                        _itemsInserted.Remove(item.FilePath);
                    }
                }

                return removedItemIds;
            }
        }

        internal class HomeDeviceVisualItemsController : HomeVisualItemsController
        {
            public HomeDeviceVisualItemsController(HomeVisualItemsViewModel viewModel, INode node, DefaultThumbHelperBase defaultThumbHelper) 
                : base(viewModel, node, defaultThumbHelper)
            {
            }

            /// <summary>
            /// A flush resets the direct-load cap so a new full load can fill the row again.
            /// </summary>
            protected override void AddThumbnails(IEnumerable<IDiscreteMediaItem> items, bool isDirectLoad, bool isFlush)
            {
                if (isFlush)
                {
                    _directLoadCount = 0;
                }
                base.AddThumbnails(items, isDirectLoad, isFlush);
            }

            protected override long GetDateAdded(IDiscreteMediaItem item)
            {
                // Device items are ordered by creation date; every item must be a DeviceMediaItem.
                var deviceItem = (Torrora.Media.Source.Device.DeviceMediaItem)item;
                return deviceItem.DateCreated.Ticks;
            }
        }

        internal class HomeDesktopVisualItemsController : HomeVisualItemsController
        {
            public HomeDesktopVisualItemsController(HomeVisualItemsViewModel viewModel, INode node, DefaultThumbHelperBase defaultThumbHelper) 
                : base(viewModel, node, defaultThumbHelper)
            {
            }

            protected override IEnumerable<IDiscreteMediaItem> NormalizeItemsToBeAdded(IEnumerable<IDiscreteMediaItem> items, bool isDirectLoad)
            {
                var nirtems = items;
                if (isDirectLoad)
                {
                    // A direct load is sorted newest first, because AddThumbnails only moves
                    // forward through the shown list.
                    var ordered = new List<IDiscreteMediaItem>(items);
                    ordered.Sort((x, y) => y.LastModified.CompareTo(x.LastModified));
                    nirtems = ordered;
                }

                return base.NormalizeItemsToBeAdded(nirtems, isDirectLoad);
            }

            protected override long GetDateAdded(IDiscreteMediaItem item)
            {
                return item.LastModified.Ticks;
            }
        }

        /// <summary>
        /// Base class for text based <see cref="HomeItemController"/> classes (documents, music and goto). 
        /// Custom logic is available to handle processing on <see cref="HomeItemController._dataSource"/> events 
        /// </summary>
        internal abstract class HomeAlbumsController : HomeItemController
        {
            /// <summary>
            /// Used to keep track of media view model references.
            /// </summary>
            protected readonly HashSet<IMatchSignature> _albumSignatures = new HashSet<IMatchSignature>();

            /// <summary>
            /// Albums are tracked by the match signature of the track's album, so many tracks give
            /// one thumbnail.
            /// </summary>
            protected HomeAlbumsController(HomeAlbumsViewModel viewModel, INode node, DefaultThumbHelperBase defaultThumbHelper) 
                    : base(viewModel, node, defaultThumbHelper)
            {
            }

            protected override IEnumerable<IDiscreteMediaItem> NormalizeItemsToBeAdded(IEnumerable<IDiscreteMediaItem> items, bool isDirectLoad)
            {
                return items;
            }

            protected override bool FilterDuplicates(IDiscreteMediaItem item)
            {
                return _albumSignatures.Contains(GetMatchSignature(item));
            }

            protected override void HandleItemAddProcessed(IDiscreteMediaItem item, bool isSuccess)
            {
                if (isSuccess)
                {
                    _albumSignatures.Add(GetMatchSignature(item));
                }
            }

            /// <summary>
            /// Returns the ticks of the date the music track was added.
            /// </summary>
            /// <param name="item"></param>
            /// <returns></returns>
            protected override long GetDateAdded(IDiscreteMediaItem item)
            {
                // Every item must be an IMusicTrack; the cast fails for anything else.
                var track = (Torrora.Media.Music.IMusicTrack)item;
                return track.DateAdded.Ticks;
            }

            /// <summary>
            /// The album thumbnail is removed on the first removed track whose album signature is
            /// tracked, and the signature is forgotten so the album can be added again.
            /// </summary>
            protected override HashSet<IMediaRef> ProcessItemsToRemove(HashSet<IDiscreteMediaItem> removedItems)
            {
                var removedItemIds = new HashSet<IMediaRef>();
                foreach(var item in removedItems)
                {
                    var signature = GetMatchSignature(item);
                    if (_albumSignatures.Contains(signature))
                    {
                        var track = (Torrora.Media.Music.IMusicTrack)item;
                        removedItemIds.Add(track.Album.Id);
                        _albumSignatures.Remove(signature);
                    }
                }

                return removedItemIds;
            }

            protected IMatchSignature GetMatchSignature(IDiscreteMediaItem item)
            {
                var track = (Torrora.Media.Music.IMusicTrack)item;
                return track.Album.MatchSignature;
            }
        }

    }
}
