using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Configuration;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Helpers;
using CalneVio.Common.Utils;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.FileSystem;
using CalneVio.Services.Configuration;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Tasks.Runner;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Media.CommandRunner;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncProviders;
using IFsdsStrings = CalneVio.Media.Controllers.FileSystem.IFsdsStrings;
using Language = CalneVio.Common.Resources.Language;
using MediaConfiguration = Torrora.Application.Utilities.Configuration.MediaConfiguration;

namespace CalneVio.Media.Controllers.FileSystem
{
    public sealed partial class GallaViaFsdsController<TService> : FsdsMainControllerBase<TService>
        where TService : class, IFsdsImportService
    {
        private GallaViaFsdsItemSet _deviceFileItemSet;
        private readonly ProgressViewModel<ServiceStartupProgressController> _serviceStartupWaitProgress;
        private ItemsListViewViewModel _itemsListViewModel;
        private ItemsContentViewModel _itemsContentViewModel;
        private ItemsThumbnailViewModel _itemsThumbnailViewModel;

        /// <summary>
        /// Relies on the base class exposing the given view model unchanged so the cast on the next
        /// line succeeds. A null ViewModel would throw when ImportFolder is set.
        /// </summary>
        internal GallaViaFsdsController(GallaViaFsdsViewModel<TService> viewModel) : base(viewModel, 5)
        {
            ViewModel = base.ViewModel as GallaViaFsdsViewModel<TService>;
            ViewModel.ImportFolder = Service.ImportPath;
            _serviceStartupWaitProgress = new ProgressViewModel<ServiceStartupProgressController>();
            CreateCommands();
        }

        /// <summary>
        /// Create additional commands for importing.
        /// </summary>
        private void CreateCommands()
        {
            ViewModel.RefreshServiceCommand = new CommandBase(ObjectA => OnRefreshService());
            ViewModel.ViewImportFolderCommand = new CommandBase(ObjectA => ViewFolderInExplorer(ObjectA));
            ViewModel.CheckAllCommand = new CommandBase(ObjectA => SelectItems(GetItemsInView(), true));
            ViewModel.CheckNoneCommand = new CommandBase(ObjectA => SelectItems(GetItemsInView(), false));
            // Unlike the other commands, this one reads the new value from the view model, because
            // the UI has already flipped it. Calling SetContent re-runs the filters, since the
            // items in view depend on that flag.
            ViewModel.ToggleManagedItemVisibilityCommand = new CommandBase(arg =>
            {
                // toggle was already applied in the UI
                Service.IsManagedItemsVisible = ViewModel.IsManagedItemsVisible;
                // lists are the same, but items in view are differnet since content applies filters
                SetContent();
            });
        }

        internal void CheckImportPath()
        {

            var errorMessage = GetImportPathError();
            if (errorMessage != null)
            {
                DisplayImportPathError(errorMessage);
            }
        }

        /// <summary>
        /// Returns null when the folder is usable. An unavailable drive or folder is checked first,
        /// so that message takes priority over the GallaVia-drive message.
        /// </summary>
        private MessageViewModel GetImportPathError()
        {
            if (!Service.IsDestinationDriveAvailable || !Service.IsDestinationFolderAvailable)
            {
                return new MessageViewModel(Language.___NoImportFolder, Language.___ImportFolderUnavailable);
            }
            if (Service.IsDestinationDriveGallaViaDrive)
            {
                return new MessageViewModel(Language.___FolderErrorGallaVia, null);
            }
            return null;
        }

        /// <summary>
        /// Turns import off and replaces the content with the message. SetFileItemsError relies on
        /// this when it returns true.
        /// </summary>
        private void DisplayImportPathError(MessageViewModel errorMessage)
        {
            ViewModel.IsSyncServiceUsable = false;
            ViewModel.ActiveContent = errorMessage;
            ViewModel.IsErrorDisplayed = true;
        }

        /// <summary>
        /// A new list replaces the selection entirely. Otherwise items are updated first, then
        /// removed, then added, so a later update never touches an item that has been removed.
        /// </summary>
        protected override void ApplyListChangesToViewModel(IEnumerable<ListDelta> listDeltas)
        {
            foreach (var delta in listDeltas)
            {
                if (delta.IsNew)
                {
                    ViewModel.SelectedList = delta.List;
                }
                else
                {
                    foreach (var updatedItem in delta.UpdatedItems)
                    {
                        updatedItem.Key.Update(updatedItem.Value);
                        updatedItem.Key.UpdateMediaItem(updatedItem.Value.MediaItem);
                    }

                    foreach (var removedItem in delta.RemovedItems)
                    {
                        delta.List.Items.Remove(removedItem);
                    }

                    foreach (var newItem in delta.NewItems)
                    {
                        delta.List.Items.Add(newItem);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when a message was shown in place of the items. The checks run in this
        /// order: the import folder error first, then a missing item set, then an empty device,
        /// then no new items.
        /// </summary>
        protected override bool SetFileItemsError()
        {
            MessageViewModel errorMessage = GetImportPathError();
            if (errorMessage != null)
            {
                DisplayImportPathError(errorMessage);
                return true;
            }
            // display messages in window if there are no items on the device or all the items on the device are already imported.
            if (_deviceFileItemSet == null)
            {
                return true;
            }
            int itemCount = _deviceFileItemSet.GetItemCount(ViewModel.IsOnlyCameraItemsVisible);
            // if total count = 0, there are no files on the device
            if (ViewModel.IsManagedItemsVisible && itemCount == 0)
            {
                ViewModel.ActiveContent = new MessageViewModel(ViewModel.FsdsStrings.NoFilesOnDevice, null);
                return true;
            }
            // no new items left to manage
            int newItemCount = _deviceFileItemSet.GetNewItemCount(ViewModel.IsOnlyCameraItemsVisible);
            // With imported items hidden, zero new items means everything has already been
            // imported. The hint tells the user how to show imported files.
            if (!ViewModel.IsManagedItemsVisible && newItemCount == 0)
            {
                ViewModel.ActiveContent = new MessageViewModel(
                    ViewModel.FsdsStrings.NoFilesOnDeviceNew,
                    ViewModel.FsdsStrings.ShowImportedFilesHint);
                return true;
            }
            return false;
        }

        protected override void SetFileItemsContent()
        {
            switch (ViewModel.ActiveView)
            {
                case ActiveView.Details:
                    ViewModel.ActiveContent = _itemsListViewModel;
                    break;
                case ActiveView.Content:
                    ViewModel.ActiveContent = _itemsContentViewModel;
                    break;
                default:
                    ViewModel.ActiveContent = _itemsThumbnailViewModel;
                    break;
            }
        }

        /// <summary>
        /// Returns false on Cancel, which aborts the import. Yes or No only sets whether files are
        /// deleted after importing.
        /// </summary>
        private bool RaiseDeleteAfterSyncDialog()
        {
            var restoreWipeSyncQuestion = new DesktopMessageBoxViewModel(System.Windows.MessageBoxButton.YesNoCancel)
            {
                MessageText = Language.___DeleteAfterImport,
                ExplanationText = Language.___DeleteAfterImportQuestion,
                Image = @"/CalneVio.Common;Component/Resources/question_mark.png"
            };
            restoreWipeSyncQuestion.SetDialogStyle(DialogStyle.Default);

            Notifier.RaiseDesktopDialog(restoreWipeSyncQuestion);

            if (restoreWipeSyncQuestion.Result == System.Windows.MessageBoxResult.Cancel)
            {
                return false;
            }
            Service.DeleteFilesAfterImporting = restoreWipeSyncQuestion.Result == System.Windows.MessageBoxResult.Yes;
            return true;
        }

        protected override void AppendLinkToSyncCompleteDialog(SyncResult e)
        {
            base.AppendLinkToSyncCompleteDialog(e);
            // The imported-files link is added only when the result count is zero.
            if (e.Count == 0)
            {
                Dialog.Link(ViewModel.FsdsStrings.ViewImportedFiles, () => ProcessHelper.OpenFolderInExplorer(Service.ImportPath), FollowLinkOptions.Default);
            }
        }

        protected override void OnRefreshComplete(object sender, MediaSourceEventArgs args)
        {
            // Filters are cleared before the new items are applied, so stale filters from the
            // previous listing do not hide them.
            ViewModel.ClearFilters();
            // get current setting
            ViewModel.IsOnlyCameraItemsVisible = Service.IsOnlyCameraItemsVisible;
            UpdateItemsForImport(sender, args);
        }

        protected override void OnRefreshFailed(object sender, ServiceRefreshFailedEventArgs args)
        {
            if (args.Reason == ServiceRefreshFailedReason.ImportFolderUnavailable)
            {
                // The path is refreshed before the error is shown, because the service may now
                // report a different import folder.
                ViewModel.ImportFolder = Service.ImportPath;
                DisplayImportPathError(new MessageViewModel(Language.___NoImportFolder, Language.___ImportFolderUnavailable));
            }
        }

        protected override void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            base.OnSelectionChanged(sender, args);
            if (args.ItemsHaveChanged())
            {
                UpdateItemsForImport(sender, args);
            }
        }

        protected override void OnDeviceDisconnected(object sender, EventArgs eventArgs)
        {
            base.OnDeviceDisconnected(sender, eventArgs);
            DisposeListItemViewModels();
            DisposeLists();
        }

        private void SetImportEnabled()
        {
            // Import is enabled only when the current camera filter leaves at least one item on
            // the device, whether or not that item is new.
            ViewModel.IsSyncServiceUsable = _deviceFileItemSet != null && _deviceFileItemSet.GetItemCount(ViewModel.IsOnlyCameraItemsVisible) > 0;
        }

        /// <summary>
        /// Gets the main or sub window that is owned by parent window. This property returns the view model bound by the parent window.
        /// </summary>
        /// <remarks>This method is simply cast to a more specific version of a window view model so that it can communicate with the GallaViaFsdsController class.</remarks>
        private GallaViaFsdsViewModel<TService> ViewModel
        {
            get;
            set;
        }

        private void ViewFolderInExplorer(object arg)
        {
            ViewInExplorerHelper.ViewFolderPathInExplorer(ViewModel.ImportFolder, ViewModel.FsdsStrings.ImportPathLabel, Language.___ImportFolderUnavailable);
        }

        private void DisposeListItemViewModels()
        {
            if (_itemsThumbnailViewModel != null && _itemsThumbnailViewModel.Data != null)
            {
                _itemsThumbnailViewModel.Data.Dispose();
            }
            if (_itemsContentViewModel != null && _itemsContentViewModel.Data != null)
            {
                _itemsContentViewModel.Data.Dispose();
            }
            if (_itemsListViewModel != null && _itemsListViewModel.Data != null)
            {
                _itemsListViewModel.Data.Dispose();
            }
        }

        private void DisposeLists()
        {
            // The selection is cleared before disposal so that bindings never see a disposed list.
            var disposable = ViewModel.SelectedList;
            if (disposable != null)
            {
                ViewModel.SelectedList = null;
                disposable.Dispose();
            }
        }

        /// <summary>
        /// The item views and lists are released before the base class disposes, while ViewModel is
        /// still usable.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                DisposeListItemViewModels();
                DisposeLists();
                _serviceStartupWaitProgress.Dispose();
            }
            base.Dispose(isDisposing);
        }
    }

    /// <summary>
    /// Helper class to track items on a GallaVia device
    /// </summary>
    internal class GallaViaFsdsItemSet
    {
        /// <summary>
        /// Both lists are required and must not be null. The camera subsets are snapshots taken
        /// once, so later changes to items or newItems are not reflected in them.
        /// </summary>
        public GallaViaFsdsItemSet(IList<IFsdsFileItem> items, IList<IFsdsFileItem> newItems, Predicate<IFsdsFileItem> isInCameraRoll)
        {
            ItemsOnDevice = items;
            NewItemsOnDevice = newItems;
            CameraOnlyItemsOnDevice = items.Where(i => isInCameraRoll(i)).ToList();
            CameraOnlyNewItemsOnDevice = newItems.Where(i => isInCameraRoll(i)).ToList();
        }

        /// <summary>
        /// List of all items on the device
        /// </summary>
        public IList<IFsdsFileItem> ItemsOnDevice { get; private set; }

        /// <summary>
        /// List of all items on the device that have not been imported before
        /// </summary>
        public IList<IFsdsFileItem> NewItemsOnDevice { get; private set; }

        /// <summary>
        /// List of all camera roll items on the device
        /// </summary>
        public IList<IFsdsFileItem> CameraOnlyItemsOnDevice { get; private set; }

        /// <summary>
        /// List of all camera roll items on the device that have not been imported before
        /// </summary>
        public IList<IFsdsFileItem> CameraOnlyNewItemsOnDevice { get; private set; }

        /// <summary>
        /// Returns the count of all items on the device or all camera items on the device, depending on the parameter.
        /// </summary>
        /// <param name="cameraItemsOnly">Whether to base the count on camera items or all items on the device</param>
        /// <returns>Count of items on the device</returns>
        public int GetItemCount(bool cameraItemsOnly)
        {
            return cameraItemsOnly ? CameraOnlyItemsOnDevice.Count : ItemsOnDevice.Count;
        }

        /// <summary>
        /// Returns the count of all of the new items on the device or all of the new camera items on the device, depending on the parameter.
        /// </summary>
        /// <param name="cameraItemsOnly">Whether to base the count on camera items or all items on the device</param>
        /// <returns>Count of new items on the device</returns>
        public int GetNewItemCount(bool cameraItemsOnly)
        {
            return cameraItemsOnly ? CameraOnlyNewItemsOnDevice.Count : NewItemsOnDevice.Count;
        }
    }

    /// <summary>
    /// Helper for reporting failures when adding a folder to the FSDS list.
    /// </summary>
    internal class FsdsListAddHelper
    {
        /// <summary>
        /// Gets the error message that describes why a folder could not be added.
        /// </summary>
        /// <param name="fsdsStrings">The set of strings to use.</param>
        /// <param name="reason">The reason for the failure.</param>
        /// <param name="folderPath">The folder that could not be added.</param>
        /// <returns></returns>
        public static string GetErrorMessageFromAddResult(IFsdsStrings fsdsStrings, AddFolderFailureReason reason, string folderPath)
        {
            switch (reason)
            {
                case AddFolderFailureReason.PreviouslyAdded:
                    return string.Format(Language.___FolderErrorAlreadyExists, folderPath);
                case AddFolderFailureReason.GallaViaDrive:
                    return string.Format(Language.___FolderErrorGallaVia, folderPath);
                case AddFolderFailureReason.UNC:
                    return string.Format(Language.___FolderErrorUNC, folderPath);
                case AddFolderFailureReason.Root:
                    return string.Format(Language.___FolderErrorRoot, folderPath);
                case AddFolderFailureReason.AccessDenied:
                    return string.Format(Language.___FolderErrorAccessDenied, folderPath);
                case AddFolderFailureReason.PathTooLong:
                    return string.Format(Language.___FolderErrorPathTooLong, folderPath);
                case AddFolderFailureReason.SyncServiceNotAvailable:
                    return string.Format(Language.___FolderErrorServiceNotAvailable, folderPath);
                case AddFolderFailureReason.RemovableMedia:
                    return String.Format(Language.___RemovableMediaSelected, folderPath);
                default:
                    return string.Format(fsdsStrings.InvalidFolder, folderPath);
            }
        }

        public static System.Windows.MessageBoxResult DisplayListAddErrorMessage(System.Windows.MessageBoxButton buttons, IFsdsStrings fsdsStrings, DialogMessageNotifier notifier, string errorMessage)
        {
            var message = new DesktopMessageBoxViewModel(buttons)
            {
                MessageText = fsdsStrings.InvalidFolderLabel,
                ExplanationText = errorMessage,
                Image = @"/CalneVio.Common;Component/Resources/error.png"
            };
            message.SetDialogStyle(DialogStyle.FixedDialog);

            return notifier.RaiseDesktopMessageBox(message);
        }
    }

    public static class FsdsRemoveListHelper
    {
        public static bool ConfirmMultipleFolderRemoval()
        {
            return ConfirmFolderRemoval(Language.___ConfirmRemoveMultipleFolders, Language.___ConfirmRemoveMultipleFolderTitle, false);
        }

        /// <summary>
        /// The folder name fills both the prompt and the title format strings.
        /// </summary>
        public static bool ConfirmSingleFolderRemoval(string folderName, bool isMainWindow)
        {
            return ConfirmFolderRemoval(string.Format(Language.___ConfirmRemoveFolderFormat1, folderName), string.Format(Language.___ConfirmRemoveFolderTitleFormat1, folderName), isMainWindow);
        }

        private static bool ShouldShowWarningMessage()
        {
            return SimpleConfiguration.GetSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, ConfigurationLevel.User, MediaConfiguration.ShowFsdsRemoveWarning, true);
        }

        /// <summary>
        /// Returns true without asking once the user has turned off the warning. Returns true
        /// otherwise only when the user picks Yes.
        /// </summary>
        private static bool ConfirmFolderRemoval(string promptMessage, string titleMessage, bool isMainWindow)
        {
            if (!ShouldShowWarningMessage())
            {
                return true;
            }

            var notifier = MediaSyncApplication.Resolver.Resolve<DialogMessageNotifier>();
            using (var message = new DesktopMessageBoxYesNoViewModel
            {
                MessageText = titleMessage,
                CheckField = Language.DoNotShowMessageAgain,
                ExplanationText = string.Format(Language.___ConfirmRemoveFolderWarningFormat1, promptMessage),
                Image = @"/CalneVio.Common;Component/Resources/warning.png"
            })
            {
                System.Windows.MessageBoxResult result = isMainWindow ? notifier.RaiseDesktopMessageBox(message) : ShowNotificationWindow(message);

                // The "do not show again" choice is saved whatever button was pressed, including
                // No.
                if (message.CheckFieldState)
                {
                    SimpleConfiguration.CommitSetting(MediaSyncApplication.Resolver, MediaConfiguration.MediaSection, ConfigurationLevel.User, MediaConfiguration.ShowFsdsRemoveWarning, false);
                }

                return result == System.Windows.MessageBoxResult.Yes;
            }
        }

        /// <summary>
        /// Reports None unless the window closes with a true dialog result. Closing the window any
        /// other way counts as not confirmed.
        /// </summary>
        private static System.Windows.MessageBoxResult ShowNotificationWindow(DesktopDialogViewModel viewModel)
        {
            var dialogResult = System.Windows.MessageBoxResult.None;

            var window = new DesktopDialogWindow(viewModel)
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            };
            var result = window.ShowDialog();

            if (result.HasValue && result.Value)
            {
                dialogResult = (System.Windows.MessageBoxResult)viewModel.Result;
            }
            return dialogResult;
        }
    }

    /// <summary>
    /// Creates work collections for loading thumbnails, each backed by a leaky stack.
    /// </summary>
    public class LoadThumbnailWorkCollectionFactory : IWorkCollectionFactory
    {
        private int _numberOfThumbsPerBatch;

        public LoadThumbnailWorkCollectionFactory(int numberOfThumbsPerBatch)
        {
            _numberOfThumbsPerBatch = numberOfThumbsPerBatch;
        }

        public IWorkCollection Create()
        {
            // A cap of 25 bounds pending thumbnail requests. For example, with 100 requests queued
            // only the newest 25 are loaded, and the rest are forgotten.
            var stack = new LeakyStack<IWork>(25);
            return new LoadThumbnailWorkCollection(stack, _numberOfThumbsPerBatch);
        }
    }


    /// <summary>
    /// This work collection mimics, but does not implement, a Stack backed by a leaky stack.
    /// </summary>
    public class LoadThumbnailWorkCollection : IWorkCollection
    {
        private readonly object _stackLock = new object();
        private readonly LeakyStack<IWork> _stack;
        /// <summary>
        /// Holds one batch moved off the leaky stack. Popping this stack restores the original
        /// newest-first order.
        /// </summary>
        private readonly Stack<IWork> _reverseStack;

        public LoadThumbnailWorkCollection(LeakyStack<IWork> stack, int batchSize)
        {
            _stack = stack;
            _reverseStack = new Stack<IWork>(batchSize);
            BatchSize = batchSize;
        }

        public void Add(IWork item)
        {
            lock (_stackLock)
            {
                _stack.Push(item);
            }
        }

        public IEnumerable<IWork> Next()
        {
            IList<IWork> next = new List<IWork>(BatchSize);

            lock (_stackLock)
            {
                // The reverse stack is always empty here because each call drains it completely.
                // The check keeps a partially filled batch from being primed twice.
                if (_reverseStack.Count == 0)
                {
                    PrimeReverseStack();
                }
                while (_reverseStack.Count > 0)
                {
                    next.Add(_reverseStack.Pop());
                }
            }

            return next;
        }

        public int Count
        {
            get
            {
                int result;
                lock (_stackLock)
                {
                    result = _stack.Count;
                }
                return result;
            }
        }

        public int BatchSize { get; private set; }

        /// <summary>
        /// Moves up to BatchSize items, stopping early when the leaky stack has no tracked items.
        /// The Count check prevents LeakyStack.Pop from throwing on an empty stack.
        /// </summary>
        private void PrimeReverseStack()
        {
            int batch = BatchSize;
            // Each Pop may clear untracked overflow items once the last tracked one is taken.
            while ((batch-- > 0) && (_stack.Count > 0))
            {
                _reverseStack.Push(_stack.Pop());
            }
        }
    }

    /// <summary>
    /// An implementation of a stack that forgets it's elements after reaching a certian size.
    /// </summary>
    public class LeakyStack<T>
    {
        /// <summary>
        /// Lock for _count and _stack. LoadThumbnailWorkCollection also locks around its calls, so
        /// this only matters for other callers.
        /// </summary>
        private readonly object _stackLock = new object();
        /// <summary>
        /// Upper bound on _count, checked greater than zero in the constructor. The factory uses
        /// 25.
        /// </summary>
        private int _maximumNumberOfItems;
        /// <summary>
        /// Number of items still reachable by Pop, capped at _maximumNumberOfItems. The underlying
        /// stack keeps growing past this cap; the extra older entries are dropped only when _count
        /// returns to zero.
        /// </summary>
        private int _count;
        private Stack<T> _stack;

        public LeakyStack(int maximumNumberOfItems)
        {
            Validate.ParamGreaterThanZero(maximumNumberOfItems, "maximumNumberOfItems");
            _stack = new Stack<T>();
            _maximumNumberOfItems = maximumNumberOfItems;
            _count = 0;
        }

        /// <summary>
        /// Pushes an item onto the stack.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Push(T item)
        {
            lock (_stackLock)
            {
                _stack.Push(item);
                if (_count < _maximumNumberOfItems)
                {
                    _count++;
                }
            }
        }

        /// <summary>
        /// Removes and returns an element from the top of the stack. If the count is less than the total number of items pushed, then the stack
        /// becomes 'empty' upon removing the last element and the total number of items pushed is reset.
        /// </summary>
        /// <returns>The element just removed</returns>
        public T Pop()
        {
            lock (_stackLock)
            {
                if (_count > 0)
                {
                    _count--;
                    T nextItem = _stack.Pop();
                    if (_count == 0)
                    {
                        _stack.Clear();
                    }
                    return nextItem;
                }
                else
                {
                    // With nothing tracked, popping a new empty Stack<T> throws
                    // InvalidOperationException, the same behaviour as an empty Stack<T>. Callers
                    // check Count before popping.
                    return new Stack<T>().Pop();
                }
            }
        }

        /// <summary>
        /// Current count of tracked items in stack.
        /// </summary>
        public int Count
        {
            get
            {
                int result;
                lock (_stackLock)
                {
                    result = _count;
                }
                return result;
            }
        }

        /// <summary>
        /// Total count of items inserted into the stack. This is only reset when all of the tracked items have been popped.
        /// </summary>
        public int TotalCount
        {
            get
            {
                int result;
                lock (_stackLock)
                {
                    result = _stack.Count;
                }
                return result;
            }
        }
    }
}
