/*
 * Base controller for a file-system media view. It binds one sync service of type TService to a
 * view model, turns the service's file items into item view models, and keeps the view in step
 * with the service's selection, refresh, sync and device events. Derived controllers supply the
 * content, error checks, list changes and sync handling. The constructor builds the shared
 * thumbnail pool and memory manager before subscribing, and Dispose detaches every handler before
 * releasing them. DetermineChangesToList compares old and new items so that a refresh can be
 * applied as a delta rather than a full rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Presentation.Commands;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Events;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Commands;
using CalneVio.Media.Controllers.Common;
using CalneVio.Media.Controllers.Pictures;
using CalneVio.Media.Controllers.Videos;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.FileSystem;
using CalneVio.Services.Tasks.Runner;
using Torrora.Media;
using Torrora.Media.CommandRunner;
using Torrora.Media.Device;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncProviders;

namespace CalneVio.Media.Controllers.FileSystem
{
    /// <summary>
    /// TService is resolved from the API in the constructor, so the API must be able to provide a
    /// service of that type, or validation throws.
    /// </summary>
    public abstract class FsdsMainControllerBase<TService> : ControllerBase, IFsdsMainController, IDisposable where TService : class, IFsdsService
    {
        #region Fields

        /// <summary>
        /// Source of selection state, destination checks and every subscribed service event; the
        /// same instance is passed to each item view model.
        /// </summary>
        private readonly TService _service;
        private readonly FsdsMainViewModelBase<TService> _viewModel;

        /// <summary>
        /// Wraps the abstract HandleSyncEnlistment and is registered on the shared enlistment
        /// composite command, so running that command reaches every live controller.
        /// </summary>
        private readonly DelegateCommand<List<TaskViewModel>> _syncEnlistmentCommand;

        /// <summary>
        /// Shared by every item view model this controller creates, so thumbnail loading for the
        /// whole view runs on one set of worker threads.
        /// </summary>
        private readonly RunnerPool _loadThumbnailRunnerPool;
        private readonly ThumbnailMemoryManager _thumbnailMemoryManager;
        private readonly TaskWaitingStateHelper _taskWaitingStateHelper;
        private readonly IEmbeddedInfoProvider _embeddedInfoProvider;

        /// <summary>
        /// Holds the most recent sync-complete dialog; each sync result replaces it, and
        /// OnDeviceDisconnected closes it if it is still open.
        /// </summary>
        private DesktopMessageBoxViewModel _dialog;

        #endregion

        #region Public methods
        public abstract void Sync();
        #endregion

        #region Overridable methods

        protected abstract void SetFileItemsContent();
        /// <summary>
        /// Returns true when the view should show an error; SetContent then skips
        /// SetFileItemsContent.
        /// </summary>
        protected abstract bool SetFileItemsError();

        protected abstract void ApplyListChangesToViewModel(IEnumerable<ListDelta> listDeltas);

        protected abstract void HandleSyncResult(SyncResult syncResult);

        protected abstract void HandleSyncEnlistment(List<TaskViewModel> tasks);

        protected abstract void OnRefreshComplete(object sender, MediaSourceEventArgs args);

        protected abstract void OnRefreshFailed(object sender, ServiceRefreshFailedEventArgs args);

        #endregion

        #region Constructors
        /// <summary>
        /// numberOfThreadsForThumbnails sizes both the runner pool and its work collection factory.
        /// </summary>
        internal FsdsMainControllerBase(FsdsMainViewModelBase<TService> viewModel, int numberOfThreadsForThumbnails) : base (viewModel)
        {
            // The base constructor has already resolved Api, so it can be used here.
            _service = this.Api.GetService<TService>();
            _viewModel = viewModel;

            Validate.ParamNotNull(_service, "Service");
            Validate.ParamNotNull(_viewModel, "viewModel");

            _taskWaitingStateHelper = new TaskWaitingStateHelper(_service);
            // Needs a validated view model because the provider is chosen from its MediaSource.
            _embeddedInfoProvider = GetEmbeddedDataProvider(_viewModel.MediaSource);

            // Passed to the runner pool together with the factory.
            var throttler = new Throttler(200);
            var thumbnailWorkCollectionFactory = new LoadThumbnailWorkCollectionFactory(numberOfThreadsForThumbnails);

            _loadThumbnailRunnerPool = new RunnerPool("LoadThumbnailsTask", numberOfThreadsForThumbnails, thumbnailWorkCollectionFactory, throttler);

            _thumbnailMemoryManager = new ThumbnailMemoryManager();

            _syncEnlistmentCommand = new DelegateCommand<List<TaskViewModel>>(HandleSyncEnlistment);
            
            // Must come after the helper and the enlistment command are created, because
            // SubscribeToEvents attaches to both.
            SubscribeToEvents();
            CreateCommands();
        }

        #endregion

        #region Private Methods

        private void CreateCommands()
        {
            // Both commands act only on items that pass the current filter, and can run only while
            // a list is selected and the service does not report that list's MediaList itself as
            // selected.
            ViewModel.CheckAllCommand = new CommandBase(arg => SelectItems(GetItemsInView(), true), arg => ViewModel.SelectedList != null && !Service.IsItemSelected(ViewModel.SelectedList.MediaList));
            ViewModel.CheckNoneCommand = new CommandBase(arg => SelectItems(GetItemsInView(), false), arg => ViewModel.SelectedList != null && !Service.IsItemSelected(ViewModel.SelectedList.MediaList));
        }

        #endregion

        #region IFsdsMainController

        /// <summary>
        /// The content is rebuilt for the new view straight away; the error check runs again first.
        /// </summary>
        public void ChangeFileItemView(ActiveView activeView)
        {
            _viewModel.ActiveView = activeView;
            SetContent();
        }

        #endregion

        #region Protected methods

        protected void SetContent()
        {
            // The error check always runs first, so the view's error flag is refreshed even when
            // the content is not.
            bool isError = SetFileItemsError();
            ViewModel.IsErrorDisplayed = isError;

            if (!isError)
            {
                SetFileItemsContent();
            }
        }

        /// <summary>
        /// Compares the list view model's current items with fresh file items. For example,
        /// existing {A, B} and files {B, C} give UpdatedItems {B -&gt; new B}, RemovedItems {A} and
        /// NewItems {C}. When no list view model exists yet, a new one holding all converted items
        /// is built and returned with IsNew set and empty item collections.
        /// </summary>
        protected ListDelta DetermineChangesToList(IFsdsList list, FsdsListViewModel associatedListViewModel, IList<IFsdsFileItem> fileItems, bool isChecked, bool isEnabled)
        {
            // Copied before any change so the loop below reads a fixed snapshot of the old items.
            HashSet<MediaItemViewModel> existingViewModels = associatedListViewModel != null ?
                new HashSet<MediaItemViewModel>(associatedListViewModel.Items) : new HashSet<MediaItemViewModel>();

            var convertedFilesToViewModels = CreateMediaItemViewModels(fileItems);

            if (associatedListViewModel == null)
            {
                // With no IFsdsList, the list is named with the camera files string from
                // FsdsStrings.
                associatedListViewModel = new FsdsListViewModel(convertedFilesToViewModels, list, isChecked, isEnabled, Service, ViewModel.MediaSource, new CommandBase(SelectedFolderChangeAction()), list != null ? list.Name : ViewModel.FsdsStrings.GallaViaCameraFiles);
                return new ListDelta(associatedListViewModel, true);
            }

            var listDelta = new ListDelta(associatedListViewModel);

            associatedListViewModel.Checked = isChecked;
            associatedListViewModel.IsEnabled = isEnabled;

            // Keyed by the view model itself, so old and new items are matched by
            // MediaItemViewModel equality; two converted items that compare equal make
            // ToDictionary throw.
            IDictionary<MediaItemViewModel, MediaItemViewModel> newFileItems = convertedFilesToViewModels.ToDictionary(itemViewModel => itemViewModel);

            foreach (var existingItem in existingViewModels)
            {
                MediaItemViewModel newItem;
                if (newFileItems.TryGetValue(existingItem, out newItem))
                {
                    FsdsListController.SetFileItemProperties(newItem, associatedListViewModel, Service);
                    // Items of a checked list are disabled, and the user's earlier selection is
                    // carried over to the replacement.
                    newItem.IsEnabled = !isChecked;
                    newItem.IsSelected = existingItem.IsSelected;

                    listDelta.UpdatedItems.Add(existingItem, newItem);

                    // Matched items are removed, so only unmatched new items remain for the loop
                    // below.
                    newFileItems.Remove(existingItem);
                }
                else
                {
                    listDelta.RemovedItems.Add(existingItem);
                }
            }
            
            // Items still in the dictionary had no existing counterpart and are reported as new.
            foreach(var newItem in newFileItems.Keys)
            {
                listDelta.NewItems.Add(newItem);
                FsdsListController.SetFileItemProperties(newItem, associatedListViewModel, Service);
            }

            return listDelta;
        }

        /// <summary>
        /// Used by each list view model created here: picking a folder clears the filter and
        /// rebuilds the content on the handler's thread.
        /// </summary>
        private Action<object> SelectedFolderChangeAction()
        {
            return arg => InvokeHandler(() =>
            {
                ViewModel.FilterString = string.Empty;
                SetContent();
            });
        }


        /// <summary>
        /// Each item's checked and on-destination flags are read from the service at creation time,
        /// one query of each per item.
        /// </summary>
        protected SafeObservableCollection<MediaItemViewModel> CreateMediaItemViewModels(IEnumerable<IFsdsFileItem> sourceFileItems)
        {
            var mediaItemViewModels = new SafeObservableCollection<MediaItemViewModel>();
            foreach (var item in sourceFileItems)
            {
                bool isChecked = Service.IsItemSelected(item);
                bool isItemOnDestination = Service.IsItemOnDestination(item);
                var itemViewModel = CreateMediaItemViewModel(item, isChecked, isItemOnDestination);
                mediaItemViewModels.Add(itemViewModel);
            }

            return mediaItemViewModels;
        }

        private MediaItemViewModel CreateMediaItemViewModel(IFsdsFileItem fileItem, bool isChecked, bool isItemOnDestination)
        {
            return new MediaItemViewModel(fileItem, isChecked, isItemOnDestination, _service, _embeddedInfoProvider, _viewModel.FsdsStrings, _loadThumbnailRunnerPool, _thumbnailMemoryManager);
        }

        /// <summary>
        /// Marks/Unmarks file items for sync
        /// </summary>
        /// <param name="fileItems">Collection of file items</param>
        /// <param name="selectItems">Mark/Unmark</param>
        protected void SelectItems<T>(IEnumerable<T> fileItems, bool selectItems) where T : class, IMediaItem
        {
            // An empty collection returns without calling the service; Count() enumerates the
            // input once.
            if (fileItems.Count() == 0)
            {
                return;
            }

            IEnumerable<IMediaItem> fileItemsList = ConvertGeneric<IMediaItem>.FromEnumerable(fileItems);

            if (selectItems)
            {
                Service.SelectItems(fileItemsList, false);
            }
            else
            {
                Service.DeselectItems(fileItemsList, false);
            }
        }

        /// <summary>
        /// Mirrors a selection change onto the checked flags of matching view models in the
        /// selected list. It returns early when there is no selected list, the list is empty, or no
        /// items are given.
        /// </summary>
        protected void CheckItems(IEnumerable<IFsdsFileItem> fileItems, bool checkItems)
        {
            if (this.ViewModel.SelectedList == null || this.ViewModel.SelectedList.Items.Count == 0 || fileItems.Count() == 0)
            {
                return;
            }

            // Sets make the membership test constant time; matching uses IFsdsFileItem equality.
            var mediaItemSet = new HashSet<IFsdsFileItem>(fileItems);
            var modelSet = new HashSet<MediaItemViewModel>(this.ViewModel.SelectedList.Items);

            var models = modelSet.Where(itemViewModel => mediaItemSet.Contains(itemViewModel.MediaItem));
            foreach (var model in models)
            {
                model.Checked = checkItems;
            }
        }

        /// <summary>
        /// A null IsFilteredOut counts as visible, so only items explicitly filtered out are
        /// skipped. SelectedList must not be null.
        /// </summary>
        protected IEnumerable<IFsdsFileItem> GetItemsInView()
        {
            return ViewModel.SelectedList.Items
                .Where(item => item.IsFilteredOut == null || (item.IsFilteredOut != null && !item.IsFilteredOut.Value))
                .Select(item => item.MediaItem);
        }

        private void OnSyncCompleted(object sender, SyncResult e)
        {
            // Service events can arrive off the handler's thread, so the derived handler is run
            // through InvokeHandler.
            InvokeHandler(() =>
            {
                HandleSyncResult(e);
            });
        }

        /// <summary>
        /// The order matters: the dialog must exist before the link step writes to it, and it is
        /// raised only once fully built.
        /// </summary>
        protected void HandleSyncCompleteOk(SyncResult e, string messageText, string successExplanation, string failedExplanationFormatted)
        {
            CreateSyncCompletedDialog(e, successExplanation, failedExplanationFormatted, messageText);
            AppendLinkToSyncCompleteDialog(e);
            Notifier.RaiseDesktopMessageBoxAsync(_dialog, null);
        }

        private void CreateSyncCompletedDialog(SyncResult e, string successExplanation, string failedExplanationFormatted, string messageText)
        {
            _dialog = new DesktopMessageBoxViewModel();

            string explanation;
            // The result's Count is treated as the number of failed items. With Count 3 and a
            // format of "{0} failed", the explanation becomes "3 failed"; with 0 the success text
            // is used.
            int numberOfFailed = e.Count;
            if (numberOfFailed > 0)
            {
                explanation = string.Format(failedExplanationFormatted, numberOfFailed);
            }
            else
            {
                explanation = successExplanation;
            }

            _dialog.MessageText = messageText;
            _dialog.ExplanationText = explanation;
            _dialog.Image = @"/CalneVio.Common;Component/Resources/Checkmark_Frame_32x32.png";
            // The success style and checkmark are set whether or not some items failed.
            _dialog.SetDialogStyle(DialogStyle.Success);
        }

        /// <summary>
        /// Adds the view of files not transferred only when there were failures; derived
        /// controllers may replace this.
        /// </summary>
        protected virtual void AppendLinkToSyncCompleteDialog(SyncResult e)
        {
            if (e.Count > 0)
            {
                var filesNotTransferred = new FilesNotTransferredViewModel(e);
                filesNotTransferred.AddLink(_viewModel.FsdsStrings.ViewUnsynchronizedFileItems);

                _dialog.ExplanationContent = filesNotTransferred;
            }
        }


        protected virtual void OnDeviceDisconnected(object sender, EventArgs eventArgs)
        {
            // Acts only when a dialog exists, is not disposed and has a close handler attached, so
            // a dialog that is closed or was never shown is left alone.
            if (_dialog != null && !_dialog.IsDisposed && _dialog.CloseNow != null)
            {
                InvokeHandler(() => _dialog.CloseNow(this, null));
                _dialog.Dispose();
            }
        }

        /// <summary>
        /// Empty hook for derived controllers.
        /// </summary>
        protected virtual void OnDeviceConnected(object sender, DeviceStatusEventArgs args)
        {
        }

        /// <summary>
        /// Raised by the task waiting state helper; clears the busy flag and asks the view model to
        /// requery its commands. It does not set IsSyncServiceUsable itself.
        /// </summary>
        protected void EnableViewNormalState(object sender, EventArgs e)
        {
            InvokeHandler(() =>
            {
                _viewModel.IsTaskInProgress = false;
                _viewModel.RequeryCommandProperties();
            });
        }

        /// <summary>
        /// Marks the view as busy and the sync service as unusable while a task of the service
        /// runs.
        /// </summary>
        protected void EnableViewWaitingState(object sender, EventArgs e)
        {
            InvokeHandler(() =>
            {
                _viewModel.IsTaskInProgress = true;
                _viewModel.IsSyncServiceUsable = false;
            });
        }

        /// <summary>
        /// Keeps the checked flags in the view in step with selections made through the service,
        /// whatever their source.
        /// </summary>
        protected virtual void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            CheckItems(args.SelectedItems<IFsdsFileItem>(), true);
            CheckItems(args.DeselectedItem<IFsdsFileItem>(), false);
        }

        #endregion

        #region Private Methods

        private static IEmbeddedInfoProvider GetEmbeddedDataProvider(MediaSource mediaSource)
        {
            // Picture and Image sources read embedded picture data; any other source gets the
            // video thumbnail provider.
            if (mediaSource == MediaSource.Picture || mediaSource == MediaSource.Image)
            {
                return new PictureExifInfoProvider();
            }
            else
            {
                return new VideoThumbProvider();
            }
        }

        #endregion

        #region Protected properties

        protected DesktopMessageBoxViewModel Dialog
        {
            get { return _dialog; }
        }

        /// <summary>
        /// Fetched from the API on every read rather than stored.
        /// </summary>
        public FsdsServiceCoordinator Coordinator
        {
            get
            {
                return Api.GetFsdsServiceCoordinator<TService>();
            }
        }

        public TService Service
        {
            get { return _service; }
        }

        protected FsdsMainViewModelBase<TService> ViewModel
        {
            get { return _viewModel; }
        }

        protected TaskWaitingStateHelper TaskWaitingStateHelper
        {
            get { return _taskWaitingStateHelper; }
        }

        #endregion

        
        #region Events 

        /// <summary>
        /// Subscribes to relevant events.
        /// </summary>
        private void SubscribeToEvents()
        {
            // Each handler attached here has a matching detach in UnsubscribeFromEvents; both
            // lists must stay in step, or Dispose would leave handlers attached.
            _service.SelectionChanged += OnSelectionChanged;
            _service.RefreshFailed += OnRefreshFailed;
            _service.RefreshComplete += OnRefreshComplete;

            _service.SyncCompleted += OnSyncCompleted;

            this.Api.DeviceConnected += this.OnDeviceConnected;
            this.Api.DeviceDisconnected += this.OnDeviceDisconnected;

            _taskWaitingStateHelper.EnableNormalState += EnableViewNormalState;
            _taskWaitingStateHelper.EnableWaitingState += EnableViewWaitingState;

            MediaSyncCommands.EnlistSyncAllCommand.RegisterCommand(_syncEnlistmentCommand);
        }

        /// <summary>
        /// Unsubscribes from all events.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            _service.SelectionChanged -= OnSelectionChanged;
            _service.RefreshFailed -= OnRefreshFailed;
            _service.RefreshComplete -= OnRefreshComplete;

            _service.SyncCompleted -= OnSyncCompleted;

            this.Api.DeviceConnected -= this.OnDeviceConnected;
            this.Api.DeviceDisconnected -= this.OnDeviceDisconnected;

            _taskWaitingStateHelper.EnableNormalState -= EnableViewNormalState;
            _taskWaitingStateHelper.EnableWaitingState -= EnableViewWaitingState;

            MediaSyncCommands.EnlistSyncAllCommand.UnregisterCommand(_syncEnlistmentCommand);
        }

        protected override void Dispose(bool isDisposing)
        {
            // Handlers are detached before the pool and memory manager are disposed, because the
            // item view models share those two objects.
            if (isDisposing)
            {
                UnsubscribeFromEvents();

                _loadThumbnailRunnerPool.Dispose();
                _thumbnailMemoryManager.Dispose();
            }

            base.Dispose(isDisposing);
        }



        #endregion

        #region ListDelta

        /// <summary>
        /// Result of DetermineChangesToList, applied by derived controllers through
        /// ApplyListChangesToViewModel.
        /// </summary>
        protected class ListDelta
        {
            public ListDelta(FsdsListViewModel list)
            {
                this.List = list;
                this.NewItems = new List<MediaItemViewModel>();
                this.RemovedItems = new List<MediaItemViewModel>();
                this.UpdatedItems = new Dictionary<MediaItemViewModel, MediaItemViewModel>();
            }
            
            /// <summary>
            /// Used only for a freshly built list; the other constructor leaves IsNew false.
            /// </summary>
            public ListDelta(FsdsListViewModel list, bool isNew) : this (list)
            {
                this.IsNew = isNew;
            }

            public bool IsNew { get; private set; }
            public FsdsListViewModel List { get; private set; }
            public IList<MediaItemViewModel> NewItems { get; private set; }
            public IList<MediaItemViewModel> RemovedItems { get; private set; }
            /// <summary>
            /// Maps each existing item view model to the new view model that replaces it.
            /// </summary>
            public IDictionary<MediaItemViewModel, MediaItemViewModel> UpdatedItems { get; private set; }
        }

        #endregion
    }
}
