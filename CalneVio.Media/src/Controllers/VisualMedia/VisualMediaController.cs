/*
 * Keeps a visual media library view in step with one source node's data source. It listens to the
 * node's load-start, unload, load-failed, update-complete, load-complete and library-change
 * events, and turns them into changes on the shared VisualMediaViewModel. Library structure
 * changes pass through an event throttler, then run as tasks on a FIFO task factory: list changes
 * are applied first, the list-id mapping is extended, and then item removals, additions and
 * updates follow. Changes bound to the UI go through InvokeHandler or SyncInvokeHandler.
 * SetContent picks the thumbnail or details view model, each cached per media source, as the
 * active content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Tasks;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.FileSystem;
using CalneVio.Media.ViewModel.VisualMedia;
using Torrora.Media;
using Torrora.Media.Device;
using Torrora.Media.Import;
using Torrora.Media.Library;
using Torrora.Media.Source;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncNodes;
using Microsoft.Practices.Unity;
using System.Windows.Controls;
using CalneVio.Media.ViewModel.Video;
using Torrora.Media.Sync.SyncEngine;
using Torrora.Media.Videos;
using Torrora.Media.Common;

namespace CalneVio.Media.Controllers.VisualMedia
{
    /// <summary>
    /// Controller for one VisualMediaViewModel bound to one source node; derived classes can
    /// override the sync relationship lookup, how list view models are created and the
    /// disconnection check.
    /// </summary>
    public class VisualMediaController : ControllerBase
    {
        private const int LibraryUpdatePeriodInMs = 2500;      // Must be >= 500ish, because that's the amount of time it seems to take for MediaSync to recognize a new folder
        private const int LibraryUpdateIdlePeriodInMs = 10000; // Do not normalize items as they come in; wait this number of milliseconds until all the data has come in
        
        /// <summary>
        /// Supplies the default thumbnail for each item view model, looked up by the item's file
        /// path in CreateMediaItemViewModel.
        /// </summary>
        private readonly DefaultThumbHelperBase _defaultThumbHelper;
        /// <summary>
        /// Thumbnail and details view models are built once per media source and reused. SetContent
        /// detaches the data from whichever one is not shown, and OnDataSourceUnloaded clears both
        /// caches.
        /// </summary>
        private Dictionary<MediaSource, ItemsThumbnailViewModel> _thumbnailViewModelCache;
        private Dictionary<MediaSource, ItemsListViewViewModel> _listViewViewModelCache;
        /// <summary>
        /// Set once the data source reports load completion for this view's media source;
        /// SetErrorContent shows its empty-list messages only after that, so an empty list during
        /// loading is not reported as empty.
        /// </summary>
        private bool _isDatasourceLoaded;

        /// <summary>
        /// Collects the node's library change events and calls OnLibraryStructureChanged according
        /// to the period, edge, count and idle options set in the constructor.
        /// </summary>
        private readonly EventThrottler<LibraryStructureChangeEventArgs> _libraryChangeThrottler;
        /// <summary>
        /// Tasks for structure changes and for update completion are all started through this
        /// factory, so they share one FIFO scheduler instead of the default pool.
        /// </summary>
        private readonly TaskFactory _taskFactory;

        /// <summary>
        /// Resolved only when the source node is a DesktopNode; for other nodes it stays null, list
        /// view models receive null, and ImportPathChanged is not subscribed.
        /// </summary>
        private readonly ImportFolderInfoHelper _importFolderInfoHelper;

        private ReaderWriterLockSlim _syncLock = null;

        /// <summary>
        /// Created on first read and passed to every list view model made by
        /// CreateMediaListViewModel, so they share one lock; recursion is allowed, so a thread that
        /// already holds it may enter again.
        /// </summary>
        public ReaderWriterLockSlim SyncLock
        {
            get
            {
                if (this._syncLock == null)
                    this._syncLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
                return this._syncLock;
            }
        }

        // We must construct the view model outside of this method so that we can create the media item list with the view model present
        internal VisualMediaController(VisualMediaViewModel viewModel, INode sourceNode, DefaultThumbHelperBase defaultThumbHelper)
            : base(viewModel)
        {
            // viewModel and sourceNode are required; defaultThumbHelper is stored as given.
            Validate.ParamNotNull(viewModel, "viewModel");
            Validate.ParamNotNull(sourceNode, "sourceNode");

            _defaultThumbHelper = defaultThumbHelper;

            _thumbnailViewModelCache = new Dictionary<MediaSource, ItemsThumbnailViewModel>();
            _listViewViewModelCache = new Dictionary<MediaSource, ItemsListViewViewModel>();

            // Variable to determine the time interval between library updates
            EventThrottlerOptions libraryUpdateThrottleOptions = new EventThrottlerOptions()
            {
                Flags = EventThrottlerFlags.RaisePeriodically | EventThrottlerFlags.RaiseChangesOnEdges,
                PeriodInMs = LibraryUpdatePeriodInMs,
                InitialCount = 80, //backup option. We can't have MORE than this amount of data coming in at once from the source unless this count is exceeded.
                SenderFilter = GetFilterForLibraryChangedEvents(),
                IdlePeriodInMs = LibraryUpdateIdlePeriodInMs
            };

            // The sender filter is built before ViewModel is assigned, but its closure reads
            // ViewModel only when an event arrives, and events only arrive after SubscribeToEvents
            // at the end of the constructor.
            _libraryChangeThrottler = new EventThrottler<LibraryStructureChangeEventArgs>(OnLibraryStructureChanged, libraryUpdateThrottleOptions);

            // Variable to place library updates in a queue
            var taskScheduler = new TaskSchedulerFifo();
            // Both OnLibraryStructureChanged and OnDataSourceUpdateComplete queue their work here,
            // so a structure update and a refresh of the all-items list run in the order they were
            // started.
            _taskFactory = new TaskFactory(taskScheduler);

            ViewModel = viewModel;

            SourceNode = sourceNode;

            // Only a DesktopNode resolves the import folder helper from the application container.
            if (SourceNode is DesktopNode)
            {
                _importFolderInfoHelper = MediaSyncApplication.Resolver.Resolve<ImportFolderInfoHelper>();
            }

            // Subscribing last means every field the handlers read is already set before any event
            // can reach them.
            SubscribeToEvents();
        }

        public VisualMediaViewModel ViewModel { get; private set; }

        internal INode SourceNode { get; private set; }

        /// <summary>
        /// Looked up again on each read, from the node and by the current ViewModel.MediaSource, so
        /// it follows a change of source and may be null; HandleListChanges checks for null.
        /// </summary>
        protected IDataSource DataSource
        {
            get { return SourceNode.GetDataSource<IDataSource>(ViewModel.MediaSource); }
        }

        // DO NOT put this into the ViewModel; byref!
        protected IThumbnailAccess ThumbnailAccess { get; set; }

        /// <summary>
        /// Builds the callback used by the folder command of every list view model. Whatever the
        /// parameter, it clears the filter text and rebuilds the content on the dispatcher at
        /// Background priority without forcing a data refresh.
        /// </summary>
        protected Action<object> SelectedFolderChangeAction()
        {
            return param => InvokeHandler(() =>
            {
                ViewModel.FilterString = string.Empty;
                SetContent(false);
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// This method sets the active content to one of the two content views
        /// </summary>
        private void SetContent(bool forceDataUpdate = true)
        {
            // Error content is recomputed first, from the selection as it is before the fallback
            // below.
            SetErrorContent();

            // Assumes the selected collection is a VisualMediaItemListViewModel; the cast throws
            // for any other list view model type.
            VisualMediaItemListViewModel<IVisualMediaItem> selectedContent = (VisualMediaItemListViewModel<IVisualMediaItem>)ViewModel.SelectedCollection;

            if (selectedContent == null)
            {
                //This might happen at startup when library view is accessed without the user pressing on any tree node and therefore VisualMediaItemListViewModel (aka SelectedCollection) doesn't get set.
                selectedContent = ViewModel.AllItemsCollection;
                if (selectedContent == null) 
                    return; // If null, then there's some other problem and we don't have an active content to show so better to just exit.
                ViewModel.SelectedCollection = selectedContent;
            }

            // Target list view model for this node's pin; it is only passed to content view models
            // when they are first created.
            var currentDevice = MediaSyncApplication.Application.TargetListViewModelRegistry.GetTargetListViewModel(SourceNode.Pin);

            // Reads whether the filtered collection is empty from the content shown before the
            // switch and copies it onto the new content, so that state carries over when the view
            // changes.
            bool isFilteredCollectionEmpty = false;
            var itemsFilterableContent = ViewModel.ActiveContent as ItemsFilterableViewModel;
            if (itemsFilterableContent != null)
            {
                isFilteredCollectionEmpty = itemsFilterableContent.IsFilteredCollectionEmpty;
            }

            ItemsThumbnailViewModel thumbVm;
            ItemsListViewViewModel listVm;

            // Details uses the list view model, and every other ActiveView value falls to the
            // thumbnail view model.
            switch (ViewModel.ActiveView)
            {
                case ActiveView.Details:
                {
                    // remove list data from thumbnail view
                    if (_thumbnailViewModelCache.TryGetValue(ViewModel.MediaSource, out thumbVm))
                    {
                        thumbVm.Data = null;
                    }

                    // Created once per media source with the filter string current at that moment;
                    // later calls reuse the cached instance, so that filter is only the initial
                    // one.
                    if (!_listViewViewModelCache.TryGetValue(ViewModel.MediaSource, out listVm))
                    {
                        listVm = new ItemsListViewViewModel(selectedContent,
                            new VisualMediaFilter(ViewModel.FilterString),
                            currentDevice, ViewModel);
                        _listViewViewModelCache.Add(ViewModel.MediaSource, listVm);
                    }

                    if (forceDataUpdate)
                    {
                        listVm.Data = null; // Assigning the same list but can sometimes not update, in this case we need to null
                    }

                    listVm.Data = selectedContent;
                    listVm.IsFilteredCollectionEmpty = isFilteredCollectionEmpty;
                    ViewModel.ActiveContent = listVm;
                    break;
                }
                default:
                {
                    // remove list data from list view
                    if (_listViewViewModelCache.TryGetValue(ViewModel.MediaSource, out listVm))
                    {
                        // Only the details view model for the current media source is detached;
                        // caches for other sources are left alone.
                        listVm.Data = null;
                    }

                    if (!_thumbnailViewModelCache.TryGetValue(ViewModel.MediaSource, out thumbVm))
                    {
                        // The thumbnail view model takes no parent view model, unlike the details
                        // one.
                        thumbVm = new ItemsThumbnailViewModel(selectedContent,
                            new VisualMediaFilter(ViewModel.FilterString), currentDevice);
                        _thumbnailViewModelCache.Add(ViewModel.MediaSource, thumbVm);
                    }

                    if (forceDataUpdate)
                    {
                        thumbVm.Data = null; // Assigning the same list but can sometimes not update, in this case we need to null 
                    }

                    thumbVm.Data = selectedContent;
                    thumbVm.IsFilteredCollectionEmpty = isFilteredCollectionEmpty;
                    ViewModel.ActiveContent = thumbVm;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets at most one error view model. With no selection it shows a prompt to add folders.
        /// With a filesystem list whose folder is missing it shows the folder-unavailable message.
        /// With an empty selected list after loading it shows a text that depends on whether the
        /// list is the all-items list and whether the source is on the desktop. Otherwise no error
        /// is shown.
        /// </summary>
        private void SetErrorContent()
        {
            // Cleared first so a stale message does not remain when none of the cases below apply.
            ViewModel.LibraryErrorContent = null;
            var activeLibrary = ViewModel.SelectedCollection;
            if (activeLibrary == null)
            {
                ViewModel.LibraryErrorContent =
                    new FilterableItemsErrorViewModel<VisualMediaItemViewModel>(
                        string.Format(Language.___NoPicturesInLibraryFormat2, ViewModel.Strings.FileItemsLowerCase,
                            ViewModel.Strings.FileItem),
                        string.Format(Language.___UseAddFolderButtonToAddContentFormat1,
                            Language.___AddFolder));
            }
            else if (activeLibrary.MediaList is IFsdsList)
            {
                // Handle the situation where an item's parent folder has been deleted externally
                var folder = ((IFsdsList)activeLibrary.MediaList).FolderPath;
                if (folder != null && folder.IsMissing)
                {
                    ViewModel.LibraryErrorContent =
                        new FilterableItemsErrorViewModel<VisualMediaItemViewModel>(Language.___FolderUnavailableTitle,
                            Language.___FolderUnavailable);
                    return;
                }
            }

            // Reached with a null selection too, when the cast gives null and no empty message
            // follows.
            var controller = ViewModel.SelectedCollection as VisualMediaItemListViewModel<IVisualMediaItem>;
            // The empty-list messages wait for _isDatasourceLoaded, so a list still filling during
            // load is not reported as empty.
            if (controller != null && !controller.FlattenedMediaItems.Any() &&
                _isDatasourceLoaded)
            {
                // The all-items list gets a message based on its source, and a folder list gets
                // the empty-folder text.
                if (controller.MediaList.IsAllMediaList)
                {
                    if (IsOnDesktop(controller.MediaSource))
                    {
                        ViewModel.LibraryErrorContent =
                            new FilterableItemsErrorViewModel<VisualMediaItemViewModel>(
                                ViewModel.Strings.NoFileItemsInAllItemsList, null);
                    }
                    else //on device
                    {
                        // GetNoItemsOnDeviceMessage returns null for sources other than the four
                        // device sources, and that null is passed on as the title.
                        ViewModel.LibraryErrorContent =
                            new FilterableItemsErrorViewModel<VisualMediaItemViewModel>(
                                GetNoItemsOnDeviceMessage(controller.MediaSource), null);
                    }
                }
                else
                {
                    ViewModel.LibraryErrorContent =
                        new FilterableItemsErrorViewModel<VisualMediaItemViewModel>(
                            ViewModel.Strings.NoFileItemsInFolder, null);
                }
            }
        }

        /// <summary>
        /// Switching the view always forces a data refresh, so the newly shown content view model
        /// is bound again to the selected collection.
        /// </summary>
        public void ChangeFileItemView(ActiveView activeView)
        {
            ViewModel.ActiveView = activeView;
            SetContent(true);
        }

        #region Interaction Logic
        /// <summary>
        /// Removal goes through the filesystem data source; when DataSource is not one, nothing is
        /// removed. If the list, or any list in its FlattenedChildren, is tagged for sync on a
        /// connected device, the user must confirm in a dialog embedded for this node first, and
        /// the removal then runs on a background task that logs its exceptions.
        /// </summary>
        public void RemoveList(VisualMediaItemListViewModel<IVisualMediaItem> viewModel)
        {
            var fsds = DataSource as IFilesystemDataSource;

            // if removed list has a conflict rule, give confirmation message
            // for conflict, we should take into account any sub folders it may have
            if (ListHasExistingSyncRelationship(viewModel))
            {
                var embeddedView = SourceNode.Container.Resolve<IDesktopEmbeddedViewService>();

                var dialog = new MessageBoxViewModel(MessageBoxType.Information, MessageBoxButton.OKCancel, 
                    (sender, result) =>
                    {
                        if (result.HasValue && result == MessageBoxResult.OK)
                        {
                            // fsds was captured when RemoveList ran; it is not read again after
                            // the dialog closes.
                            Task.Factory.StartNew(() => { if (fsds != null) fsds.InitiateRemoveList(viewModel.MediaList as IFsdsList); }).LogExceptions();
                        }
                    }, "ExistingSyncRelationship");
                dialog.HeaderText = Language.___RemoveFolderWithSyncRelationshipTitle;
                dialog.MessageText = Language.___RemoveFolderWithSyncRelationshipMessage;

                embeddedView.RaiseDeviceEmbeddedView(SourceNode.Pin, dialog);
                // Returns here so the direct removal below never runs while the dialog is open;
                // only an OK result removes the list.
                return;
            }

            if (fsds != null) fsds.InitiateRemoveList(viewModel.MediaList as IFsdsList);
        }

        /// <summary>
        /// Returns true at the first device whose sync engine reports the list, or one of its
        /// flattened children, as tagged; with no connected device it returns false without asking
        /// any sync engine.
        /// </summary>
        private bool ListHasExistingSyncRelationship(VisualMediaItemListViewModel<IVisualMediaItem> viewModel)
        {
            // is there a connected device?
            if (Api.DeviceManager.Devices.Count > 0)
            {
                // Device nodes for every connected device are collected into a list before any
                // sync engine is queried.
                var deviceNodes = Api.DeviceManager.Devices.Values.Select(gallaViaInfo => Api.NodeRegistry.GetDeviceNode(gallaViaInfo)).ToList();

                foreach (var deviceNode in deviceNodes)
                {
                    //is the list tagged for sync on this device?
                    var syncEngine = Api.SyncEngineRegistry.GetSyncEngine(deviceNode);
                    if (syncEngine.GetSyncRelationship(viewModel.MediaSource, viewModel.MediaList).IsTagged)
                    {
                        return true;
                    }

                    //If list has sub folders, and a sub-folder is selected, we must check if they have a conflict rule
                    foreach (var child in viewModel.FlattenedChildren)
                    {
                        if (syncEngine.GetSyncRelationship(viewModel.MediaSource, child.MediaList).IsTagged)
                        {
                            return true;
                        }
                    }
                }
            }

            // no conflict rule for top level node and none of its sub levels is found
            return false;
            
        }
        #endregion

        #region Update Logic
        /// <summary>
        /// Finds the list's view model through a freshly built id mapping of AllCollections and
        /// detaches it from its parent. A list that is not in the mapping, or has no parent, is
        /// left as is. The all-items list is never in the mapping, so it cannot be removed here.
        /// </summary>
        private void RemoveSubLevelCollection(IMediaRef listId)
        {
            if (listId == null)
            {
                return;
            }

            Dictionary<IMediaRef, VisualMediaItemListViewModel<IVisualMediaItem>> collectionVievModelMapping = CreateIdMappingOfCollectionViewModels(this.ViewModel.AllCollections);
            if (collectionVievModelMapping.ContainsKey(listId))
            {
                VisualMediaItemListViewModel<IVisualMediaItem> listVm = collectionVievModelMapping[listId];
                MediaListItemViewModel<IVisualMediaItem, VisualMediaItemViewModel> parentList = listVm.ParentList;
                if (parentList != null)
                {
                    parentList.Children.Remove(listVm);
                }
            }
        }

        /// <summary>
        /// Events for other media sources on the same node are ignored. A matching load start
        /// stores the thumbnail access that later view models receive, and clears any earlier error
        /// message.
        /// </summary>
        private void OnDataSourceLoadStarting(object sender, MediaSourceLoadStartingEventArgs e)
        {
            if (e.MediaSource == ViewModel.MediaSource)
            {
                ThumbnailAccess = e.ThumbnailAccess;

                ViewModel.LibraryErrorContent = null;
            }
        }

        /// <summary>
        /// Drops every collection and both cached content view models for this source, then
        /// recomputes the error content from the current selection.
        /// </summary>
        private void OnDataSourceUnloaded(object sender, MediaSourceEventArgs e)
        {
            if (e.MediaSource == ViewModel.MediaSource)
            {
                ViewModel.TopLevelCollections.Clear();
                _thumbnailViewModelCache.Clear();
                _listViewViewModelCache.Clear();
                // View models built after this point get null thumbnail access until the next load
                // start.
                ThumbnailAccess = null;

                SetErrorContent();
            }
        }

        private void OnDataSourceLoadFailed(object sender, MediaSourceEventArgs e)
        {
            if (e.MediaSource == ViewModel.MediaSource)
            {
                SetLibraryLoadFailedMessage();
            }
        }

        private void OnDataSourceUpdateComplete(object sender, MediaSourceEventArgs e)
        {
            // Disconnection is checked twice: once before the task is queued and again inside it,
            // since the node can disconnect while the task waits behind earlier ones.
            if (e.MediaSource == ViewModel.MediaSource && !IsNodeDisconnected())
            {
                _taskFactory.StartNew(() =>
                    {
                        if (IsNodeDisconnected())
                            return;

                        var source = SourceNode.GetDataSource<IDataSource>(ViewModel.MediaSource);
                        var allList = ViewModel.AllItemsCollection;
                        if (allList != null)
                        {
                            // The all-items view model is pointed at the library's current
                            // all-media list, replacing the list object it held before.
                            allList.MediaList = (IMediaItemList<IVisualMediaItem>)source.Library.GetAllMediaItemList();
                        }

                        // Runs on the task thread, after the all-items list has been replaced, so
                        // the empty-library check sees the new list.
                        SetErrorContent();
                    }).LogExceptions();
            }
        }

        /// <summary>
        /// Marks loading finished for this source, so SetErrorContent may now report empty lists; a
        /// disconnected node leaves the flag unset.
        /// </summary>
        private void OnDataSourceLoadComplete(object sender, MediaSourceEventArgs e)
        {
            if (
                ViewModel.MediaSource == e.MediaSource
                && !IsNodeDisconnected()
                )
            {
                _isDatasourceLoaded = true;
                SetErrorContent();
            }
        }
        
        /// <summary>
        /// Maps the three desktop folder sources and the three matching device sources to a title
        /// and message; any other source, such as music, leaves both as empty strings, and a
        /// MessageViewModel with them is still set.
        /// </summary>
        private void SetLibraryLoadFailedMessage()
        {
            string title = string.Empty;
            string message = string.Empty;
            switch (ViewModel.MediaSource)
            {
                case MediaSource.PicturesFolder:
                    title = Language.___LibraryLoadFailedPicturesTitle;
                    message = Language.___LibraryLoadFailedDesktopMessage;
                    break;
                case MediaSource.DevicePictures:
                    title = Language.___LibraryLoadFailedPicturesTitle;
                    message = Language.___LibraryLoadFailedDeviceMessage;
                    break;
                case MediaSource.VideoFolder:
                    title = Language.___LibraryLoadFailedVideosTitle;
                    message = Language.___LibraryLoadFailedDesktopMessage;
                    break;
                case MediaSource.DeviceVideos:
                    title = Language.___LibraryLoadFailedVideosTitle;
                    message = Language.___LibraryLoadFailedDeviceMessage;
                    break;
                case MediaSource.DocumentFolder:
                    title = Language.___LibraryLoadFailedDocsTitle;
                    message = Language.___LibraryLoadFailedDesktopMessage;
                    break;
                case MediaSource.DeviceDocuments:
                    title = Language.___LibraryLoadFailedDocsTitle;
                    message = Language.___LibraryLoadFailedDeviceMessage;
                    break;
            }

            ViewModel.LibraryErrorContent = new MessageViewModel(title, message);
        }

        /// <summary>
        /// Skips batches where ChangesFound is false; otherwise queues the whole update as one task
        /// on the FIFO factory, with exceptions logged.
        /// </summary>
        private void OnLibraryStructureChanged(object sender, LibraryStructureChangeEventArgs e)
        {
            if (!e.ChangesFound())
                return;

            _taskFactory.StartNew(() =>
            {
                // The mapping is taken before list changes are applied, so lists removed in this
                // batch can still be found when their removed items are handled.
                var oldCollectionViewMapping = CreateIdMappingOfCollectionViewModels(ViewModel.AllCollections);

                HandleListChanges(e);

                // New lists are merged into the old mapping without replacing its entries, so a
                // list that stayed keeps its old view model, and a list added in this batch can
                // receive its items.
                PopulateIdMappingOfCollectionViewModels(ViewModel.AllCollections, oldCollectionViewMapping);

                HandleItemChanges(e, oldCollectionViewMapping);
            }).LogExceptions();
        }

        /// <summary>
        /// Applies each detected list change in order. Added and ChildAdded look the list up in the
        /// library by id. Removed and Updated treat the list as top-level when a top-level
        /// collection has that id, and as a sub-level list otherwise. Updated is done as a remove
        /// followed by a re-add, which builds a new view model for the list.
        /// </summary>
        private void HandleListChanges(LibraryStructureChangeEventArgs args)
        {
            var dataSource = DataSource;
            if (dataSource == null)
                return;

            var library = dataSource.Library;

            if (args.DetectedListChanges == null || library == null)
                return;

            foreach (var listChange in args.DetectedListChanges)
            {
                switch (listChange.ChangeType)
                {
                    case ListChangeType.Added:
                        // Maps every change in the batch to a library node and keeps the one whose
                        // id matches this change; nodes that are not IMediaListTreeNode become
                        // null and are skipped.
                        var detectedLists = args.DetectedListChanges.Select(c => ((IMediaItemProvider)library)[c.ListId] as IMediaListTreeNode);
                        var addedList = detectedLists.Where(n => n != null && ((IMediaItem)n).Id.Equals(listChange.ListId)).FirstOrDefault();
                        // Only root lists become top-level collections; an Added list that has a
                        // parent is not added in this case.
                        if (addedList != null && addedList.ParentList == null)
                        {
                            AddTopLevelCollection(addedList);
                        }
                        break;
                    case ListChangeType.ChildAdded:
                        var addedChildLists = args.DetectedListChanges.Select(c => ((IMediaItemProvider)library)[c.ListId] as IMediaListTreeNode);
                        var detectedChildList = addedChildLists.Where(n => n != null && ((IMediaItem)n).Id.Equals(listChange.ListId)).FirstOrDefault();
                        if (detectedChildList != null)
                        {
                            AddSubLevelCollection(detectedChildList);
                        }
                        break;
                    case ListChangeType.Removed:
                        // Determine whether the list that was removed was a top-level list or a sub-level list
                        if (ViewModel.TopLevelCollections.Any(view => ((IMediaItem)view.MediaList).Id.Equals(listChange.ListId)))
                        {
                            RemoveTopLevelCollection(listChange.ListId);
                        }
                        else
                        {
                            RemoveSubLevelCollection((listChange.ListId));
                        }
                        break;
                    case ListChangeType.Updated:
                        // Looked up before the old view model is removed, so if the library no
                        // longer holds it as a tree node, the list is only removed.
                        var updatedList = ((IMediaItemProvider)library)[listChange.ListId] as IMediaListTreeNode;
                        if (ViewModel.TopLevelCollections.Any(view => ((IMediaItem)view.MediaList).Id.Equals(listChange.ListId)))
                        {
                            RemoveTopLevelCollection(listChange.ListId);
                            // A top-level list that now has a parent is removed here but not
                            // re-added.
                            if (updatedList != null && updatedList.ParentList == null)
                            {
                                AddTopLevelCollection(updatedList);
                            }
                        }
                        else
                        {
                            RemoveSubLevelCollection(listChange.ListId);
                            if (updatedList != null)
                            {
                                AddSubLevelCollection(updatedList);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The all-items list is inserted at index 0 and recorded as AllItemsCollection; any other
        /// list is appended. Selection is then set on the dispatcher: with an add helper, the new
        /// list is selected only when folders were added since launch, and the all-items list
        /// otherwise; without a helper, the all-items list is selected when it exists.
        /// </summary>
        private void AddTopLevelCollection(IMediaListTreeNode mediaItemList)
        {
            if (mediaItemList == null)
            {
                return;
            }

            VisualMediaItemListViewModel<IVisualMediaItem> collectionViewModel;
            if (mediaItemList.IsAllMediaList)
            {
                collectionViewModel = CreateAllMediaListViewModel(mediaItemList);
                ViewModel.AllItemsCollection = collectionViewModel;
                ViewModel.TopLevelCollections.Insert(0, collectionViewModel);
            }
            else
            {
                collectionViewModel = CreateMediaListViewModel(mediaItemList);
                ViewModel.TopLevelCollections.Add(collectionViewModel);
            }

            InvokeHandler(() =>
            {
                if (ViewModel.FsdsListAddHelper != null)
                    ViewModel.SelectedCollection = ViewModel.FsdsListAddHelper.NewFoldersAddedSinceLaunch ? collectionViewModel : ViewModel.AllItemsCollection;
                else if (ViewModel.AllItemsCollection != null)
                    ViewModel.SelectedCollection = ViewModel.AllItemsCollection;
            }, DispatcherPriority.Normal);
        }

        private void RemoveTopLevelCollection(IMediaRef removedListId)
        {
            if (removedListId == null)
            {
                return;
            }

            // Searches a snapshot list of the top-level collections for the first one with this
            // id; with no match, nothing changes.
            var viewModel = ViewModel.TopLevelCollections.SafeCopyToList().Where(
                viewModel1 => viewModel1.MediaList.Id.Equals(removedListId)).FirstOrDefault();
            if (viewModel == null)
            {
                return;
            }

            // The selection is read before the removal, so the check below compares against the
            // list that was selected.
            var currentCollection = ViewModel.SelectedCollection;

            ViewModel.TopLevelCollections.Remove(viewModel);

            if (currentCollection != null && currentCollection.MediaList.Id.Equals(removedListId))
            {
                // When the removed list was selected, the first remaining top-level collection, or
                // null if none are left, becomes the selection, and the content is rebuilt with a
                // forced refresh.
                SyncInvokeHandler(() =>
                {
                    ViewModel.SelectedCollection = ViewModel.TopLevelCollections.FirstOrDefault();
                    SetContent(true);
                }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Items are handled in the order removals, additions, updates. Removed items are filtered
        /// by type with OfType. Added items are cast with as, so other types become nulls that
        /// CreateMediaItemViewModels logs and skips. Updated items are cast directly with Cast, so
        /// each of them must be an IVisualMediaItem.
        /// </summary>
        private void HandleItemChanges(LibraryStructureChangeEventArgs args, Dictionary<IMediaRef, VisualMediaItemListViewModel<IVisualMediaItem>> collectionViewModelMapping)
        {
            if (args.DetectedItemsChanges == null)
                return;

            RemoveItems(args.DetectedItemsChanges.RemovedItems.OfType<IVisualMediaItem>().Select(item => item).ToList(), collectionViewModelMapping);
            AddItems(args.DetectedItemsChanges.AddedItems.Select(item => item as IVisualMediaItem).ToList(), collectionViewModelMapping);
            UpdateItems(args.DetectedItemsChanges.UpdatedItems.Cast<IVisualMediaItem>(), collectionViewModelMapping);
        }

        /// <summary>
        /// Builds view models for the new items, grouped by the id of their owning list. For a
        /// mapped list, only items not already in it are added. For an unmapped list, the owner is
        /// first attached to the tree, the mapping is rebuilt, and the whole group is added.
        /// Content is refreshed once at the end.
        /// </summary>
        private void AddItems(IEnumerable<IVisualMediaItem> itemsToAdd, IDictionary<IMediaRef, VisualMediaItemListViewModel<IVisualMediaItem>> collectionViewModels)
        {
            if (itemsToAdd == null || !itemsToAdd.Any() || collectionViewModels == null || !collectionViewModels.Any())
            {
                return;
            }

            var visualMediaItems = CreateMediaItemViewModels(itemsToAdd);

            foreach (var group in visualMediaItems)
            {
                VisualMediaItemListViewModel<IVisualMediaItem> model;
                if (collectionViewModels.TryGetValue(group.Key, out model))
                {
                    // Depends on VisualMediaItemViewModel equality; for example, a group of 3
                    // where 2 equal items already in the list adds 1.
                    var extraItems = new HashSet<VisualMediaItemViewModel>(group);
                    extraItems.ExceptWith(model.Items);

                    VisualMediaItemListViewModel<IVisualMediaItem> viewModel = model;
                    SyncInvokeHandler(() =>
                    {
                        // The items collection's SyncRoot is locked while adding on the
                        // dispatcher; RemoveItems takes the same lock for its removals.
                        lock (((ICollection)viewModel.Items).SyncRoot)
                        {
                            viewModel.Items.AddRange(extraItems);
                        }
                    }, DispatcherPriority.Background);
                }
                else
                {
                    // Every item in a group has the same owner id, so the first item's owner
                    // stands for the group.
                    var ownerList = (group.First().MediaItem as IVisualMediaItem).Owner as IMediaListTreeNode;
                    if (ownerList != null)
                    {
                        AddSubLevelCollection(ownerList);
                        // The mapping is rebuilt so the list just attached can be found, and it
                        // replaces the caller's mapping for the rest of this loop.
                        collectionViewModels = CreateIdMappingOfCollectionViewModels(ViewModel.AllCollections);

                        VisualMediaItemListViewModel<IVisualMediaItem> viewModel;
                        if (collectionViewModels.TryGetValue(group.Key, out viewModel))
                        {
                            var extraItems = group;
                            SyncInvokeHandler(() =>
                            {
                                lock (((ICollection)viewModel.Items).SyncRoot)
                                {
                                    viewModel.Items.AddRange(extraItems);
                                }
                            }, DispatcherPriority.Background);
                        }
                    }
                }
            }

            // Content is rebuilt once with a forced refresh after every group has been handled.
            SyncInvokeHandler(() =>
            {
                SetContent(true);
            }, DispatcherPriority.Background);
        }

        /// <summary>
        ///     This method works by taking a media list, extracting its parents and adding them if they are present in 
        ///     AllCollections
        /// </summary>
        /// <param name="missingList">The media list to insert</param>
        private void AddSubLevelCollection(IMediaListTreeNode missingList, IDictionary<IMediaRef, VisualMediaItemListViewModel<IVisualMediaItem>> currentListViewModels = null)
        {
            // When the caller passes no mapping, one is built from AllCollections.
            if (currentListViewModels == null)
            {
                currentListViewModels = CreateIdMappingOfCollectionViewModels(ViewModel.AllCollections);
            }

            var currentList = missingList;
            var parentList = missingList.ParentList; 

            // Walks up the ancestors until one has a view model. Example: a list C with parent B
            // and grandparent A, where only A is mapped. The first pass misses B and moves to B
            // with parent A. The second pass finds A, creates a view model for B, adds it under A
            // and returns.
            while (parentList != null)
            {
                VisualMediaItemListViewModel<IVisualMediaItem> listViewModel;
                if (currentListViewModels.TryGetValue(parentList.Id, out listViewModel))
                {
                    var collectionViewModel = CreateMediaListViewModel(currentList);
                    var model = listViewModel;
                    // A child with the same list id already present blocks a duplicate.
                    if (!listViewModel.Children.Any(c => c.MediaList.Id.Equals(currentList.Id)))
                    {
                        SyncInvokeHandler(() => model.AddChild(collectionViewModel), DispatcherPriority.Background);
                    }

                    return;
                }
                else
                {
                    currentList = parentList;
                    parentList = currentList.ParentList;

                    // If the parent is going to be null, then the list got lost somewhere along the way and should just be treated
                    // like a top-level list
                    if (parentList == null)
                    {
                        // When the walk reaches a root that has no view model, the root is offered
                        // as a top-level collection, and the loop ends because parentList is null.
                        var topLevelCollectionViewModel = CreateMediaListViewModel(currentList);

                        // Contains compares against a newly built view model, so whether a
                        // duplicate is caught depends on the view model's equality.
                        if (!ViewModel.TopLevelCollections.Contains(topLevelCollectionViewModel))
                        {
                            SyncInvokeHandler(() => ViewModel.TopLevelCollections.Add(topLevelCollectionViewModel), DispatcherPriority.Normal);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups removed items by owner id and removes the matching view models from each mapped
        /// list under the items lock. Afterwards a missing selection falls back to the all-items
        /// list, and content is rebuilt only when the all-items list is selected. When there are
        /// items but no mapped lists, content is rebuilt and nothing else happens.
        /// </summary>
        private void RemoveItems(IEnumerable<IVisualMediaItem> itemsToRemove, IDictionary<IMediaRef, VisualMediaItemListViewModel<IVisualMediaItem>> collectionViewModels)
        {
            bool itemsExist = itemsToRemove.Any();
            bool collectionViewModelsExist = collectionViewModels.Any();

            if (itemsToRemove == null || !itemsExist || collectionViewModels == null || !collectionViewModelsExist)
            {
                if (itemsExist && !collectionViewModelsExist)
                {
                    SetContent(true);
                }

                return;
            }

            // Every item's Owner must be set, since its id is the key into the mapping.
            var itemsGroupedByOwner = itemsToRemove.GroupBy(x => x.Owner.Id);

            foreach (var grouping in itemsGroupedByOwner)
            {
                VisualMediaItemListViewModel<IVisualMediaItem> model;

                if (collectionViewModels.TryGetValue(grouping.Key, out model))
                {
                    SafeObservableCollection<VisualMediaItemViewModel> items = model.Items;
                    // This query is lazy: it is evaluated only when model.RemoveItems enumerates
                    // it inside the lock below, and grouping.Contains compares the media items.
                    var removedItems = items.Where(item => grouping.Contains(item.MediaItem));

                    lock (((ICollection)model.Items).SyncRoot)
                    {
                        model.RemoveItems(removedItems);

                        // Only an emptied list that is currently selected triggers the empty-state
                        // message.
                        if (model.Items.Count == 0 && model.IsSelected)
                        {
                            // if the library is empty, show message
                            SetErrorContent();
                        }
                    }
                }
            }

            // A missing selection falls back to the all-items list, which may itself be null.
            MediaListItemViewModel<IVisualMediaItem, VisualMediaItemViewModel> selectedCollection = ViewModel.SelectedCollection;
            if (selectedCollection == null)
            {
                ViewModel.SelectedCollection = ViewModel.AllItemsCollection;
                selectedCollection = ViewModel.AllItemsCollection;
            }

            // Other selections are not rebuilt by this method.
            if (selectedCollection != null && selectedCollection.Equals(ViewModel.AllItemsCollection))
            {
                SetContent(true);
            }
        }

        /// <summary>
        /// Builds fresh view models for the updated items. Each one is copied into the existing
        /// view model with the same media item id in its owner's list, and then disposed. Lists
        /// that are not in the mapping are skipped.
        /// </summary>
        private void UpdateItems(IEnumerable<IVisualMediaItem> itemsToUpdate,
            IDictionary<IMediaRef, VisualMediaItemListViewModel<IVisualMediaItem>> collectionViewModels)
        {
            if (itemsToUpdate == null || !itemsToUpdate.Any() || collectionViewModels == null ||
                !collectionViewModels.Any())
            {
                return;
            }

            var visualMediaItems = CreateMediaItemViewModels(itemsToUpdate);
            foreach (var group in visualMediaItems)
            {
                VisualMediaItemListViewModel<IVisualMediaItem> model;

                if (collectionViewModels.TryGetValue(group.Key, out model))
                {
                    var updatedItems = new HashSet<VisualMediaItemViewModel>(group);

                    VisualMediaItemListViewModel<IVisualMediaItem> viewModel = model;
                    // ToDictionary requires the media item ids to be unique within one list.
                    Dictionary<IMediaRef, VisualMediaItemViewModel> currentItems = viewModel.Items.ToDictionary(item => item.MediaItem.Id);
                    foreach (VisualMediaItemViewModel updatedItem in updatedItems)
                    {
                        VisualMediaItemViewModel currentItem;
                        // Updated items that are not currently in their list are skipped.
                        if (!currentItems.TryGetValue(updatedItem.MediaItem.Id, out currentItem))
                        {
                            continue;
                        }

                        currentItem.Update(updatedItem);
                        // The temporary view model only carries the new values, so it is disposed
                        // once they are copied.
                        updatedItem.Dispose();
                    }
                }
            }

            // Content is rebuilt once with a forced refresh so the views show the copied values.
            SyncInvokeHandler(() =>
            {
                SetContent(true);
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Builds a map from list id to view model over the given collections; the all-items list
        /// is left out, and the first view model seen for an id wins.
        /// </summary>
        private Dictionary<IMediaRef, VisualMediaItemListViewModel<IVisualMediaItem>> CreateIdMappingOfCollectionViewModels(IEnumerable<MediaListItemViewModel<IVisualMediaItem, VisualMediaItemViewModel>> collections)
        {
            Dictionary<IMediaRef, VisualMediaItemListViewModel<IVisualMediaItem>> mapping = new Dictionary<IMediaRef, VisualMediaItemListViewModel<IVisualMediaItem>>();
            PopulateIdMappingOfCollectionViewModels(collections, mapping);
            return mapping;
        }

        private void PopulateIdMappingOfCollectionViewModels(IEnumerable<MediaListItemViewModel<IVisualMediaItem, VisualMediaItemViewModel>> collections,
            Dictionary<IMediaRef, VisualMediaItemListViewModel<IVisualMediaItem>> collectionViewModelMapping)
        {
            foreach (var collectionViewModel in collections)
            {
                VisualMediaItemListViewModel<IVisualMediaItem> viewModel;
                // Casts assume each collection's MediaItem is an IMediaItemList and each
                // collection is a VisualMediaItemListViewModel.
                if (!((IMediaItemList)collectionViewModel.MediaItem).IsAllMediaList && !collectionViewModelMapping.TryGetValue(collectionViewModel.MediaList.Id, out viewModel))
                {
                    collectionViewModelMapping[collectionViewModel.MediaList.Id] = (VisualMediaItemListViewModel<IVisualMediaItem>)collectionViewModel;
                }
            }
        }

        /// <summary>
        /// Should return true if the given source is content stored on to the desktop OS and false if the
        /// source is content stored on the device (and when we aren't sure).
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private static bool IsOnDesktop(MediaSource source)
        {
            // Only the four desktop folder sources return true; device sources and any other value
            // return false.
            switch (source)
            {
                case MediaSource.PicturesFolder:
                case MediaSource.MusicFolder:
                case MediaSource.VideoFolder:
                case MediaSource.DocumentFolder:
                    return true;
            }
            return false;
        }

        private static string GetNoItemsOnDeviceMessage(MediaSource source)
        {
            // Joins title and message as "Title. Message"; sources other than the four device
            // sources get null.
            switch (source)
            {
                case MediaSource.DevicePictures:
                    return String.Format("{0}. {1}", Language.___NoPicturesInDeviceLibraryTitle, Language.___NoPicturesInDeviceLibraryMessage);
                case MediaSource.DeviceMusic:
                    return String.Format("{0}. {1}", Language.___NoSongsInDeviceLibraryTitle, Language.___NoSongsInDeviceLibraryMessage);
                case MediaSource.DeviceVideos:
                    return String.Format("{0}. {1}", Language.___NoVideosInDeviceLibraryTitle, Language.___NoVideosInDeviceLibraryMessage);
                case MediaSource.DeviceDocuments:
                    return String.Format("{0}. {1}", Language.___NoDocsInDeviceLibraryTitle, Language.___NoDocsInDeviceLibraryMessage);
            }
            return null;
        }
        #endregion

        #region Content Creation

        /// <summary>
        /// The default gives no sync relationship. It is passed as a delegate into every list view
        /// model, so a derived controller can supply one for each item.
        /// </summary>
        protected virtual SyncRelationshipViewModel GetSyncRelationshipViewModel(IMediaItem visualMediaItem)
        {
            return null;
        }

        /// <summary>
        /// Wires the list to this controller's media source, folder change command, node pin, the
        /// thumbnail access from the latest load start, the import helper and the shared SyncLock.
        /// </summary>
        protected virtual VisualMediaItemListViewModel<IVisualMediaItem> CreateMediaListViewModel(
            IMediaListTreeNode mediaItemList)
        {
            var viewModel = new
                VisualMediaItemListViewModel<IVisualMediaItem>(mediaItemList,
                    GetSyncRelationshipViewModel,
                    ViewModel.MediaSource, // source that drills into items placed on device
                    new CommandBase(SelectedFolderChangeAction()), mediaItemList.Name,
                    SourceNode.Pin, ThumbnailAccess, _importFolderInfoHelper, null, SyncLock);
            return viewModel;
        }

        /// <summary>
        /// The base controller treats the node as always connected; the update handlers skip their
        /// work when an override returns true.
        /// </summary>
        protected virtual bool IsNodeDisconnected()
        {
            return false;
        }

        /// <summary>
        /// Unlike other lists, the all-items view model receives the parent view model and, when an
        /// add helper exists, its add-folder command, but no import helper or SyncLock.
        /// </summary>
        private VisualMediaItemListViewModel<IVisualMediaItem> CreateAllMediaListViewModel(
            IMediaListTreeNode mediaItemList)
        {
            ICommand addCommand = ViewModel.FsdsListAddHelper != null ? ViewModel.FsdsListAddHelper.AddFolderCommand : null;

            var viewModel = new AllVisualMediaItemListViewModel<IVisualMediaItem>(ViewModel, mediaItemList, GetSyncRelationshipViewModel,
                    ViewModel.MediaSource, // source that drills into items placed on device
                    new CommandBase(SelectedFolderChangeAction()),
                    mediaItemList.Name, SourceNode.Pin, ThumbnailAccess, addCommand);
            return viewModel;
        }

        /// <summary>
        /// Null items are logged and skipped. Grouping uses the id of each item's Owner, so every
        /// Owner must be an IMediaItemList, and the keys match those of the id mapping.
        /// </summary>
        private IEnumerable<IGrouping<IMediaRef, VisualMediaItemViewModel>> CreateMediaItemViewModels(
            IEnumerable<IVisualMediaItem> visualMediaItems)
        {
            List<VisualMediaItemViewModel> mediaItemViewModels = new List<VisualMediaItemViewModel>();
            foreach (IVisualMediaItem visualMediaItem in visualMediaItems)
            {
                if (visualMediaItem != null)
                {
                    var mediaItemViewModel = CreateMediaItemViewModel(visualMediaItem);

                    mediaItemViewModels.Add(mediaItemViewModel);
                }
                else
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_GENERAL_ERROR, "visualMediaItem is null in VisualMediaController.CreateMediaItemViewModels(). Unable to create a VisualMediaItemViewModel.");
                }
            }

            return
                mediaItemViewModels.GroupBy(
                    item => ((IMediaItemList)((IVisualMediaItem)item.MediaItem).Owner).Id);
        }

        private VisualMediaItemViewModel CreateMediaItemViewModel(IVisualMediaItem visualMediaItem)
        {
            // The default thumbnail is chosen by file path, so each item must also be an
            // IDiscreteMediaItem.
            return new VisualMediaItemViewModel(visualMediaItem, _defaultThumbHelper.GetDefaultThumb(((IDiscreteMediaItem)visualMediaItem).FilePath), ViewModel.Strings, ThumbnailAccess);
        }

        /// <summary>
        /// Turns a failed folder add into a media notification. Aborted or cancelled adds, and any
        /// reason not listed, leave the message empty, and then nothing is shown.
        /// </summary>
        private void OnAddListFinished(object sender, FsdsAddFolderResult result)
        {
            string message = "";
            string title = Language.___ErrorAddingFolderTitle;

            switch (result.FailureReason)
            {
                case AddFolderFailureReason.UnknownError:
                    message = ViewModel.Strings.GetUnexpectedFailureString(result.Folder.OriginalPath);
                    break;
                case AddFolderFailureReason.AddListFromRemoveableMedia:
                    message = ViewModel.Strings.GetAddListFromRemoveableMediaFailedString(result.Folder.OriginalPath);
                    break;
                case AddFolderFailureReason.AddListUnAuthorizedAccess:
                    message = ViewModel.Strings.GetAddListUnAuthorizedAccessFailedString(result.Folder.OriginalPath);
                    break;
                case AddFolderFailureReason.AddListAlreadyExists:
                    message = ViewModel.Strings.GetAddListAlreadyExistsFailedString(result.Folder.OriginalPath);
                    break;
                case AddFolderFailureReason.AddListGallaViaFolder:
                    message = ViewModel.Strings.GetAddListGallaViaFolderFailedString(result.Folder.OriginalPath);
                    break;
                case AddFolderFailureReason.PathTooLong:
                    message = Language.___ParentFolderAlreadyExists;
                    break;
                case AddFolderFailureReason.OperationAborted:
                    break;
                case AddFolderFailureReason.UserCancelled:
                    break;
            }

            if (message != "")
                SetMediaNotification(title, message);
        }

        private void OnImportPathChanged(object sender, ImportPathChangedEventArgs e)
        {
            // Reacts only when the first desktop source related to the event's source is this
            // view's source. The previously marked top-level folder, if a path is given, and the
            // newly marked one are found by full path, and their import folder status is refreshed
            // on the dispatcher.
            if (MediaSources.RelatedDesktopSources(e.MediaSource).First() == ViewModel.MediaSource)
            {
                if (e.OriginalPath != null)
                {
                    // Matched by comparing the original path with each list's full path; a list
                    // whose full path is null never matches.
                    var oldMediaListItemViewModel = (VisualMediaItemListViewModel<IVisualMediaItem>)ViewModel.TopLevelCollections.Where(listVM => e.OriginalPath.Equals(listVM.MediaList.FullPathOrNull())).FirstOrDefault();
                    InvokeHandler(() =>
                    {
                        if (oldMediaListItemViewModel != null)
                            oldMediaListItemViewModel.SetImportFolderStatus(ViewModel.MediaSource);
                    }, DispatcherPriority.Normal);
                }

                var newMediaListItemViewModel = (VisualMediaItemListViewModel<IVisualMediaItem>)ViewModel.TopLevelCollections.Where(listVM => e.NewPath.Equals(listVM.MediaList.FullPathOrNull())).FirstOrDefault();
                InvokeHandler(() =>
                {
                    if (newMediaListItemViewModel != null)
                        newMediaListItemViewModel.SetImportFolderStatus(ViewModel.MediaSource);
                }, DispatcherPriority.Normal);
            }
        }

        private void SetMediaNotification(string title, string message)
        {
            // The notification is sent for this media source and node pin.
            var mediaFeatureNotification = MediaSyncApplication.Resolver.Resolve<IMediaFeatureNotification>();
            mediaFeatureNotification.SetNotificationMessage(ViewModel.MediaSource, SourceNode.Pin, message, title);
        }
        #endregion

        #region Event Handling
        private Predicate<object> GetFilterForLibraryChangedEvents()
        {
            // Returns true for a null sender or for a data source of another media source, and
            // false for this view's own source; ViewModel is read when the predicate runs.
            return (object sender) =>
            {
                // The cast requires every non-null sender to be an IDataSource.
                IDataSource changedSource = (IDataSource)sender;
                return changedSource == null || !(changedSource.MediaSource == ViewModel.MediaSource);
            };
        }

        /// <summary>
        /// Library change events go to the throttler, not straight to OnLibraryStructureChanged.
        /// UnsubscribeFromEvents has a matching removal for each subscription here.
        /// </summary>
        private void SubscribeToEvents()
        {
            SourceNode.DataSourceLoadStarting += OnDataSourceLoadStarting;
            SourceNode.DataSourceLibraryChanged += _libraryChangeThrottler.OnEventRaised;
            SourceNode.DataSourceUnloaded += OnDataSourceUnloaded;
            SourceNode.DataSourceLoadFailed += OnDataSourceLoadFailed;
            SourceNode.DataSourceUpdateComplete += OnDataSourceUpdateComplete;
            SourceNode.DataSourceLoadComplete += OnDataSourceLoadComplete;

            if (ViewModel.FsdsListAddHelper != null)
            {
                ViewModel.FsdsListAddHelper.AddListFinished += OnAddListFinished;
            }

            if (_importFolderInfoHelper != null) _importFolderInfoHelper.ImportPathChanged += OnImportPathChanged;
        }

        /// <summary>
        /// FsdsListAddHelper is read again here, so it must be the same instance as at subscription
        /// for its handler to be removed.
        /// </summary>
        public void UnsubscribeFromEvents()
        {
            SourceNode.DataSourceLoadStarting -= OnDataSourceLoadStarting;
            SourceNode.DataSourceLibraryChanged -= _libraryChangeThrottler.OnEventRaised;
            SourceNode.DataSourceUnloaded -= OnDataSourceUnloaded;
            SourceNode.DataSourceLoadFailed -= OnDataSourceLoadFailed;
            SourceNode.DataSourceUpdateComplete -= OnDataSourceUpdateComplete;
            SourceNode.DataSourceLoadComplete -= OnDataSourceLoadComplete;

            if (ViewModel.FsdsListAddHelper != null)
            {
                ViewModel.FsdsListAddHelper.AddListFinished -= OnAddListFinished;
            }

            if (_importFolderInfoHelper != null) _importFolderInfoHelper.ImportPathChanged -= OnImportPathChanged;
        }

        /// <summary>
        /// On explicit disposal only: disposes the throttler, then the active content, then
        /// detaches from all events, before the base class disposes.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                _libraryChangeThrottler.Dispose();
                DisposeActiveContent();
                UnsubscribeFromEvents();
            }
            base.Dispose(isDisposing);
        }

        private void DisposeActiveContent()
        {
            // Only ViewModel.ActiveContent is disposed, and only when it implements IDisposable.
            var disposable = ViewModel.ActiveContent as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
        #endregion
    }
}
