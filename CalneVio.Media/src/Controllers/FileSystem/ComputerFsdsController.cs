/*
 * Runs the computer-side folder pane of a media sync view. It turns the folder lists reported by a
 * sync service into list view models, keeps the selected list and the shown content in step with
 * them, and starts syncs, folder adds and folder removals. Service events lead into UpdateFolders,
 * which reads all lists and the selected lists under a lock and builds one delta per list. It then
 * applies the deltas, reselects a list and rebuilds the content through the UI handler. Sync first
 * calls TryGetSyncInfo, which may wait for the coordinator in a modal dialog and may ask about
 * removing import originals. Initialize must run after construction to hook the service events;
 * Dispose unhooks them and disposes the list view models.
 */
namespace CalneVio.Media.Controllers.FileSystem
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using Torrora.Application.Logging;
    using Torrora.Application.Utilities;
    using Torrora.Application.Utilities.Configuration;
    using Torrora.Application.Utilities.Constants;
    using CalneVio.Common;
    using Torrora.Common.Filesystem;
    using CalneVio.Common.Commands;
    using CalneVio.Common.Configuration;
    using CalneVio.Common.Events;
    using CalneVio.Common.Extensions;
    using CalneVio.Common.Resources;
    using CalneVio.Common.Utils;
    using CalneVio.Common.View;
    using CalneVio.Common.ViewModel;
    using CalneVio.Media.Controllers.Common;
    using CalneVio.Media.ViewModel;
    using CalneVio.Media.ViewModel.FileSystem;
    using CalneVio.Services.Configuration;
    using CalneVio.Services.Tasks;
    using Torrora.Media;
    using Torrora.Media.Common;
    using Torrora.Media.CommandRunner;
    using Torrora.Media.Sync;
    using Torrora.Media.Sync.SyncProviders;
    using Task = System.Threading.Tasks.Task;

    public class ComputerFsdsController<TService> : FsdsMainControllerBase<TService> where TService : class, IFsdsSyncService
    {
        /// <summary>
        /// Serializes the whole update in UpdateFolders(object, EventArgs), so one event's reads of
        /// all lists and selected lists cannot interleave with another's.
        /// </summary>
        private readonly object _updateLock = new object();

        /// <summary>
        /// When true, pressing OK on an add-folder error reopens the folder picker. AddNewFolders
        /// sets it to false and AddNewFolder sets it back to true before each add.
        /// </summary>
        private bool _reshowFolderPickerOnError = true;
        /// <summary>
        /// Set by the refresh command. The next UpdateFolders run disposes every list view model
        /// before rebuilding and then clears the flag, so after a refresh every list comes back as
        /// a new delta.
        /// </summary>
        private bool _clearListsOnUpdate;

        private ComputerFsdsViewModel<TService> ViewModel { get; set; }

        /// <summary>
        /// Commands exist once construction finishes, but service events are not handled until
        /// Initialize subscribes them.
        /// </summary>
        internal ComputerFsdsController(ComputerFsdsViewModel<TService> viewModel)
            : base(viewModel, 5)
        {
            ViewModel = base.ViewModel as ComputerFsdsViewModel<TService>;
            _clearListsOnUpdate = false;
            CreateCommands();
        }

        private void CreateCommands()
        {
            // Disables the controls, flags the lists to be cleared and asks the service to
            // refresh. OnRefreshComplete then leads to UpdateFolders, which rebuilds the lists and
            // makes the service usable again.
            ViewModel.RefreshServiceCommand = new CommandBase(arg =>
                {
                    DisableServiceControls();
                    _clearListsOnUpdate = true;
                    Service.Refresh();
                });
        }

        /// <summary>
        /// Must be called before the service starts raising add, remove, delete or load events, or
        /// those events go unhandled.
        /// </summary>
        internal void Initialize()
        {
            SubscribeToEvents();
        }

        public override void Sync()
        {
            // When the service reports nothing to sync, an info box is raised without waiting and
            // the method returns without building any sync info.
            if (Service.WarnIfNothingToSync)
            {
                DesktopMessageBoxViewModel messageBoxViewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK)
                {
                    MessageText = Language.SynchronizationWarningsLabel,
                    ExplanationText = Language.___NoMediaSelected,
                    Image = "/CalneVio.Common;Component/Resources/info.png"
                };
                messageBoxViewModel.SetDialogStyle(DialogStyle.Yellow);
                Notifier.RaiseDesktopMessageBoxAsync(messageBoxViewModel, null);
                return;
            }

            SyncInfo info;
            // TryGetSyncInfo returns false when the coordinator wait or the remove-originals
            // prompt is cancelled.
            if (!TryGetSyncInfo(out info))
            {
                // The user canceled the operation so bail out!
                return;
            }

            // The sync runs inside a progress command bound to the view model's progress model.
            // The closure captures the info built above.
            ActionWithProgressCommand setContentCommand = new ActionWithProgressCommand(() => Service.ExecuteSync(info), ViewModel.ProgressModel, ViewModel.FsdsStrings.SyncingFileItems, Language.ProgressDisconnectLabel);
            setContentCommand.Execute(null);
        }

        /// <summary>
        /// Builds the sync options. Example: with albums kept together and no stored
        /// remove-originals setting, it waits for the sync loop, then prompts only if the
        /// coordinator is initialized and new import originals are selected. A Yes answer sets
        /// RemoveOriginalItems to true. With a stored value of false there is no sync-loop wait and
        /// no prompt, and RemoveOriginalItems is false. Any cancellation returns false and leaves
        /// info null.
        /// </summary>
        public bool TryGetSyncInfo(out Torrora.Media.CommandRunner.SyncInfo info)
        {
            // When this setting is off, the remove-originals value stays false and
            // WaitForAllSyncInformation is called without waiting for the sync loop.
            bool keepPictureVideoAlbumsTogether = RegistryManagerMediaSync.GetKeepPictureVideoAlbumsTogether();
            bool removeImportOriginals = false;
            bool fetchPromptSetting = false;
            info = null;

            if (keepPictureVideoAlbumsTogether)
            {
                // Because the getting the "Remove Originals" setting requires us to potentally display UI,
                // we really need to wait until we are sure that Sync Loop is initialized before doing this.
                // Other ugly things will happen if we don't. When Sync Loop is in process, it gets the sync information
                // off the UI thread. If the setting to remove originals is unset (null), we don't want
                // this asynchronous processing to get mixed up with the UI way of getting this
                // setting by simply checking it (in this class). If this happens, we get two sets of UI
                // for an action where only a single UI should be displayed.
                bool? removeImportOriginalsIfSet =
                    SimpleConfiguration.GetSetting<bool?>(MediaSyncApplication.Resolver,
                        MediaConfiguration.MediaSection, ConfigurationLevel.User,
                        MediaConfiguration.RemoveImportOriginalsOnSync);
                // A null setting means the user has never chosen. Only that case waits for the
                // sync loop and can lead to a prompt.
                fetchPromptSetting = !removeImportOriginalsIfSet.HasValue;

                if (!fetchPromptSetting)
                {
                    removeImportOriginals = removeImportOriginalsIfSet.Value;
                }
            }

            // A failed or cancelled wait ends here with info still null.
            if (!WaitForAllSyncInformation(fetchPromptSetting))
            {
                return false;
            }

            // If the coordinator failed to initialize during the wait, IsInitialized is false, so
            // there is no prompt and originals are kept.
            bool promptForRemoveOriginals =
                (keepPictureVideoAlbumsTogether &&
                 fetchPromptSetting &&
                 Coordinator.IsInitialized &&
                 Coordinator.AreNewImportOriginalsSelectedForSync);

            if (promptForRemoveOriginals)
            {
                if (!PromptForRemoveImportOriginals(out removeImportOriginals))
                {
                    return false;
                }
            }

            info = new SyncInfo(false, false)
            {
                SyncManagedItemsOnSource = keepPictureVideoAlbumsTogether,
                RemoveOriginalItems = removeImportOriginals
            };
            return true;
        }

        /// <summary>
        /// Shows a blocking Yes/No/Cancel box. Cancel returns false, which stops the sync. Yes or
        /// No sets the out flag, and the method returns true.
        /// </summary>
        private bool PromptForRemoveImportOriginals(out bool removeImportOriginals)
        {
            removeImportOriginals = false;
            DesktopMessageBoxViewModel viewModel =
                new DesktopMessageBoxViewModel(MessageBoxButton.YesNoCancel)
                {
                    MessageText = Language.___RemoveOriginalsMessageText,
                    ExplanationText = Language.___RemoveOriginalsExplanationText,
                    Image = "/CalneVio.Common;Component/Resources/warning.png",
                    CheckField = Language.___RemoveOriginalsCheckboxText
                };
            viewModel.SetDialogStyle(DialogStyle.Yellow);

            // Result and CheckFieldState are read right after this call to decide the outcome.
            Notifier.RaiseDesktopMessageBox(viewModel);

            if (viewModel.Result == MessageBoxResult.Cancel)
            {
                return false;
            }

            // Both No and a result other than Yes leave the flag false.
            removeImportOriginals = (viewModel.Result == MessageBoxResult.Yes);

            // Only a ticked checkbox stores the answer in user configuration. A stored value then
            // has HasValue true in TryGetSyncInfo, so later syncs skip the prompt.
            if (viewModel.CheckFieldState)
            {
                SimpleConfiguration.CommitSetting(
                    MediaSyncApplication.Resolver,
                    MediaConfiguration.MediaSection,
                    ConfigurationLevel.User,
                    MediaConfiguration.RemoveImportOriginalsOnSync,
                    removeImportOriginals);
            }

            return true;
        }

        public void DisplayAddFolderWarningMessage(string errorMessage)
        {
            // Cancel is offered only when OK would reopen the picker, so a multi-folder drop shows
            // OK alone.
            MessageBoxButton buttonStyle = _reshowFolderPickerOnError ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
            MessageBoxResult buttonClicked = FsdsListAddHelper.DisplayListAddErrorMessage(buttonStyle,
                ViewModel.FsdsStrings, Notifier, errorMessage);

            // Any result re-enables the controls here unless OK reopens the folder picker. In that
            // case the picker path takes over, and that path disables the controls and enables them again.
            if (buttonClicked == MessageBoxResult.OK)
            {
                if (_reshowFolderPickerOnError)
                {
                    ViewModel.AddNewFolderCommand.Execute(null);
                }
                else
                {
                    EnableServiceControls();
                }
            }
            else
            {
                EnableServiceControls();
            }
        }

        /// <summary>
        /// Adds dropped folders in order and stops at the first failure. For example, with three
        /// paths where the second fails, the third is never tried. On failure the controls stay
        /// disabled here; for an empty path, the warning dialog that AddFolder raises re-enables
        /// them.
        /// </summary>
        internal void AddNewFolders(IEnumerable<string> paths)
        {
            DisableServiceControls();

            // only set the reshowFolderPicker state to false if drag and drop with multiple folders
            // If there is a failure with multiple folders and we re-show, we would end up in an infinite loop
            _reshowFolderPickerOnError = false;

            bool success = true;
            foreach (string path in paths)
            {
                if (!AddFolder(path, true))
                {
                    success = false;
                    break;
                }
            }

            if (success)
            {
                EnableServiceControls();
            }
        }

        /// <summary>
        /// Adds a single folder. On an error, OK can reopen the picker because the flag is set back
        /// to true.
        /// </summary>
        internal void AddNewFolder(string path, bool allowRemovableMedia)
        {
            DisableServiceControls();

            _reshowFolderPickerOnError = true;

            if (AddFolder(path, allowRemovableMedia))
            {
                EnableServiceControls();
            }
        }

        /// <summary>
        /// A null or empty path makes no service call; it raises the error message through the UI
        /// handler and returns false. Otherwise the path is wrapped in a LibraryFolder and the
        /// result of the service's add call is returned.
        /// </summary>
        private bool AddFolder(string path, bool allowRemovableMedia)
        {
            if (!string.IsNullOrEmpty(path))
            {
                ILibraryFolder libraryFolder = new LibraryFolder(new FolderPath(path), true);
                return Service.InitiateAddListToDesktopLibrary(libraryFolder, allowRemovableMedia);
            }

            string errorMessage = string.Format(CalneVio.Common.Resources.Language.___FolderErrorWebFolder, path);
            InvokeHandler(() => DisplayAddFolderWarningMessage(errorMessage));
            return false;
        }

        /// <summary>
        /// Nothing happens unless the user confirms. On confirmation the content view is reset if
        /// it shows this list, and then the service is asked to remove it.
        /// </summary>
        internal void RemoveList(FsdsListViewModel model)
        {
            if (FsdsRemoveListHelper.ConfirmSingleFolderRemoval(model.DisplayName, true))
            {
                // Done before the removal starts, so the content pane no longer shows the list
                // being removed.
                EnsureListDetailsAreNotAvailable(model);
                Service.InitiateRemoveListFromDesktopLibrary(model.MediaList as IFsdsList);
            }
        }

        /// <summary>
        /// Wait for all the information needed to Sync the device.
        /// </summary>
        /// <param name="includingSyncLoop">If true, also wait for the sync loop (which provides Media Sync with the status of desktop file item changes and their related background thumbnail processing tasks).</param>
        protected virtual bool WaitForAllSyncInformation(bool includingSyncLoop)
        {
            // Returns true without showing anything when the sync loop is not requested or when
            // the coordinator is already initialized (no task view model comes back).
            bool isSuccessfulWait = true;
            if (includingSyncLoop)
            {
                TaskViewModel taskViewModel = GetTaskViewModelForCoordinator(TaskPriority.High);
                if (taskViewModel != null)
                {
                    List<TaskViewModel> taskViewModels = new List<TaskViewModel>{taskViewModel};

                    TaskProgressView taskDialog = new TaskProgressView(
                        taskViewModels,
                        CalneVio.Common.Resources.Language.___WaitForCoordinatorTitle,
                        true);

                    // A null dialog result counts as a failed wait, the same as false.
                    isSuccessfulWait = taskDialog.ShowModalWindow() ?? false;
                }
            }

            return isSuccessfulWait;
        }

        /// <summary>
        /// Returns null when the coordinator is already initialized. Otherwise it builds a task
        /// whose progress bar runs to 1500. It adds 1 about every 10 ms while the coordinator is
        /// not ready, which is at least about 15 s, and 10 per tick once it is initialized or has
        /// failed, which is at most 150 ticks.
        /// </summary>
        private TaskViewModel GetTaskViewModelForCoordinator(CalneVio.Common.ViewModel.TaskPriority taskPriority)
        {
            TaskViewModel taskViewModel = null;
            if (!Coordinator.IsInitialized)
            {
                const int progressMaxValue = 1500;
                // Captured by the cancel command and polled by the loop, so the cancel button ends
                // the operation on its next tick.
                bool isCancelled = false;
                ProgressViewModel progressViewModel = new ProgressViewModel()
                {
                    CancelCommand = new CommandBase(arg => isCancelled = true),
                    CancelEnabled = true,
                    Description = CalneVio.Common.Resources.Language.___WaitForCoordinatorTaskProgressText,
                    ProgressMaxValue = progressMaxValue
                };

                CalneVio.Services.Tasks.Task task = new CalneVio.Services.Tasks.Task(CalneVio.Common.Resources.Language.___WaitForCoordinatorTaskText)
                {
                    IsVerboseLoggingEnabled = false
                };
                task.AddOperation(new Operation(() =>
                {
                    // The loop ends only on cancel or when the bar is full. The coordinator
                    // becoming ready only speeds up the filling; it does not end the loop by
                    // itself.
                    while (!isCancelled && progressViewModel.ProgressValue < progressViewModel.ProgressMaxValue)
                    {
                        Thread.Sleep(10);

                        // If the Coordinator is initialized, we'll fill up the progress bar until the task is completed.
                        // If coordinator has failed to initialize, we'll let the progress bar run to the end. (don't want to appear as if nothing is happening).
                        bool coordinatorReady = Coordinator.IsInitialized || Coordinator.IsFailed;
                        // Failure also uses the fast step, so the dialog still finishes rather
                        // than hanging at the slow rate.
                        progressViewModel.ProgressValue += coordinatorReady ? 10 : 1;
                    }
                }));
                taskViewModel = new TaskViewModel(task, progressViewModel);
                taskViewModel.Priority = taskPriority;
            }
            return taskViewModel;
        }

        /// <summary>
        /// Routed through InvokeHandler so it can be called from service event threads.
        /// </summary>
        private void DisableServiceControls()
        {
            InvokeHandler(() =>
            {
                ViewModel.WaitCursorVisible = Visibility.Visible;
                ViewModel.IsSyncServiceUsable = false;
            });
        }

        /// <summary>
        /// Counterpart of DisableServiceControls, also routed through InvokeHandler.
        /// </summary>
        private void EnableServiceControls()
        {
            InvokeHandler(() =>
            {
                ViewModel.WaitCursorVisible = Visibility.Hidden;
                ViewModel.IsSyncServiceUsable = true;
            });
        }

        private void EnsureListDetailsAreNotAvailable(FsdsListViewModel model)
        {
            // If we have just removed the media list that is selected
            // contents then we need to reset the fsds contents.
            if (ViewModel.SelectedList == model)
            {
                SetContent();
            }
        }

        /// <summary>
        /// New lists are added whole. Existing lists get in-place updates, then removals, then
        /// additions. Lists that no longer exist are not removed here; RemoveDeadMediaLists does
        /// that when the selection is updated.
        /// </summary>
        protected override void ApplyListChangesToViewModel(IEnumerable<ListDelta> listDeltas)
        {
            foreach (ListDelta delta in listDeltas)
            {
                if (delta.IsNew)
                {
                    ViewModel.Lists.Add(delta.List);
                }
                else
                {
                    foreach (KeyValuePair<MediaItemViewModel, MediaItemViewModel> keyValuePair in delta.UpdatedItems)
                    {
                        // The key is the item already in the list and the value is the fresh data,
                        // so the instance in the collection stays the same.
                        keyValuePair.Key.Update(keyValuePair.Value);
                    }
                    foreach (MediaItemViewModel removedItem in delta.RemovedItems)
                    {
                        delta.List.Items.Remove(removedItem);
                    }
                    foreach (MediaItemViewModel newItem in delta.NewItems)
                    {
                        delta.List.Items.Add(newItem);
                    }
                }
            }
            UpdateLibraryFolders();
        }

        /// <summary>
        /// The two checks run in order. If there is at least one list and the content is not the
        /// library folder view, it switches to the library folders. If the library folders are
        /// shown with zero lists, it switches to an error with an add-folder hint. After the first
        /// switch the list count is still above zero, so the second check does not fire.
        /// </summary>
        private void UpdateLibraryFolders()
        {
            if (!(ViewModel.ActiveFolderContent is LibraryFoldersViewModel) &&
                ViewModel.Lists.Count() > 0)
            {
                ViewModel.ActiveFolderContent = ViewModel.LibraryFolders;
            }
            if (ViewModel.ActiveFolderContent is LibraryFoldersViewModel &&
                ViewModel.Lists.Count() == 0)
            {
                ViewModel.ActiveFolderContent = new FilterableItemsErrorViewModel<MediaItemViewModel>(
                    Language.___NoFolderInLibraryFormat,
                    string.Format(Language.___UseAddFolderButtonToAddContentFormat1, Language.___AddFolder));
            }
        }

        /// <summary>
        /// Removes the view models whose list is absent from allLists. It returns true when one of
        /// them has the selected list's id, so the caller picks another list.
        /// </summary>
        private bool RemoveDeadMediaLists(IList<IFsdsList> allLists, IMediaRef selectedListId)
        {
            // Materialized with ToList so that removing from ViewModel.Lists in the loop does not
            // change the sequence being enumerated.
            var newMediaLists = ViewModel.Lists.Where(x => !allLists.Contains(x.MediaList as IFsdsList)).ToList();
            var selectedListIsReplaced = false;
            foreach (var newMediaList in newMediaLists)
            {
                if (newMediaList.MediaList.Id.Equals(selectedListId))
                {
                    selectedListIsReplaced = true;
                }
                ViewModel.Lists.Remove(newMediaList);
            }
            UpdateLibraryFolders();
            return selectedListIsReplaced;
        }

        /// <summary>
        /// Shared handler for delete-completed, refresh and selection events. It reads the lists
        /// fresh from the service each time.
        /// </summary>
        private void UpdateFolders(object sender, EventArgs eventArgs)
        {
            //Make sure both of these data elements are gathered atomically.
            IList<IFsdsList> allLists, selectedLists;
            lock (_updateLock)
            {
                allLists = Service.GetLists();
                selectedLists = Service.GetSelectedLists();
                UpdateFolders(allLists, selectedLists);
            }
        }

        /// <summary>
        /// Overridable step that takes already-read lists. Selection, deltas and content are all
        /// derived from these two arguments.
        /// </summary>
        protected virtual void UpdateFolders(IList<IFsdsList> allLists, IList<IFsdsList> selectedLists)
        {
            List<ListDelta> listDeltas;
            // The id is captured before the lists may be disposed, because DisposeLists sets
            // SelectedList to null. UpdateSelectedList can then reselect the same list by id after
            // a refresh.
            IMediaRef selectedListId = ViewModel.SelectedList == null ? null : ViewModel.SelectedList.MediaList.Id;

            // The clear is done through SyncInvokeHandler, ahead of the loop that reads
            // ViewModel.Lists.
            SyncInvokeHandler(() =>
            {
                ViewModel.WaitCursorVisible = Visibility.Visible;

                if (_clearListsOnUpdate)
                {
                    DisposeLists();
                    _clearListsOnUpdate = false;
                }
            });

            listDeltas = new List<ListDelta>();
            // Each list gets a delta computed against its existing view model. That view model is
            // null for a list not shown yet, for example every list after a refresh clear.
            foreach (IFsdsList list in allLists)
            {
                bool isSelected = selectedLists.Contains(list);
                bool isSupportedNotMissing = list.IsSupported && !list.IsMissing;
                FsdsListViewModel listModel = ViewModel.Lists.FirstOrDefault(x => x.MediaList.Equals(list));
                listDeltas.Add(DetermineChangesToList(list, listModel, Service.GetFileItems(list), isSelected, isSupportedNotMissing));
            }

            // Deltas are applied first so that new lists exist before the selection is resolved,
            // and the selection is resolved before SetContent builds the pane.
            InvokeHandler(() =>
            {
                ApplyListChangesToViewModel(listDeltas);
                UpdateSelectedList(selectedListId, allLists);
                SetContent();

                // Pairs with DisableServiceControls and the refresh command, so any completed
                // update makes the service usable again.
                ViewModel.IsSyncServiceUsable = true;
                ViewModel.WaitCursorVisible = Visibility.Hidden;
                ViewModel.IsOptimizationOn = Service.IsOptimizationOn;
                UpdateLibraryFolders();
            });
        }

        /// <summary>
        /// Example: if the selected id is gone from allLists, its view model is removed and the
        /// first list is selected. If it is still present, the same list is selected again. With no
        /// previous selection, the first list is taken. With no lists, the selection becomes null.
        /// </summary>
        private void UpdateSelectedList(IMediaRef selectedListId, IList<IFsdsList> allLists)
        {
            bool selectedListRemoved = selectedListId != null && RemoveDeadMediaLists(allLists, selectedListId);

            if (ViewModel.Lists.Count == 0)
            {
                UpdateLibraryFolders();
                ViewModel.SelectedList = null;
                return;
            }
            else if (ViewModel.Lists.Count > 0 && selectedListId != null && !selectedListRemoved)
            {
                ViewModel.SelectedList =
                    ViewModel.Lists.Where(d => d.MediaList.Id.Equals(selectedListId)).FirstOrDefault();

                if (ViewModel.SelectedList != null)
                {
                    return;
                }
            }

            // If we are removing a list that was selected to show content,
            // select the first item in the list to show content.
            ViewModel.SelectedList = ViewModel.SelectedList = ViewModel.Lists[0];
        }

        /// <summary>
        /// A Yes answer retries the add as a single folder with removable media allowed. A No
        /// answer ends the add; the controls were already re-enabled by OnListAddFinished.
        /// </summary>
        private void WarnUserIfAddingRemovableMedia(string path, string errorMessage)
        {
            InvokeHandler(() =>
            {
                DesktopMessageBoxViewModel warningViewModel = new DesktopMessageBoxViewModel(MessageBoxButton.YesNo)
                {
                    MessageText = ViewModel.FsdsStrings.FolderWarningLabel,
                    ExplanationText = errorMessage,
                    Image = "/CalneVio.Common;Component/Resources/warning.png"
                };
                warningViewModel.SetDialogStyle(DialogStyle.Yellow);

                MessageBoxResult result = Notifier.RaiseDesktopMessageBox(warningViewModel);

                if (result == MessageBoxResult.Yes)
                {
                    AddNewFolder(path, true);
                }
            });
        }

        /// <summary>
        /// Returns true when it has placed an error view and false when none of the cases applies.
        /// The cases are no selection (empty error, plus a library folder check), a missing folder,
        /// and a folder with no file items.
        /// </summary>
        protected override bool SetFileItemsError()
        {
            FsdsListViewModel selectedList = ViewModel.SelectedList;
            if (selectedList == null)
            {
                ViewModel.ActiveContent = new FilterableItemsErrorViewModel<MediaItemViewModel>(string.Empty, string.Empty);
                UpdateLibraryFolders();
                return true;
            }

            IFsdsList fsdsList = selectedList.MediaList as IFsdsList;
            if (fsdsList != null && fsdsList.IsMissing)
            {
                ViewModel.ActiveContent = new FilterableItemsErrorViewModel<MediaItemViewModel>(Language.___FolderUnavailableTitle, Language.___FolderUnavailable);
                return true;
            }

            // The file items are read from the service again here, not taken from the list view
            // model.
            if (fsdsList != null && Service.GetFileItems(fsdsList).Count == 0)
            {
                ViewModel.ActiveContent = new FilterableItemsErrorViewModel<MediaItemViewModel>(ViewModel.FsdsStrings.NoFileItemsInFolder, null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Details and Content have their own views; any other ActiveView value gets thumbnails.
        /// Each view gets its own new filter instance.
        /// </summary>
        protected override void SetFileItemsContent()
        {
            switch (ViewModel.ActiveView)
            {
                case ActiveView.Details:
                    ViewModel.ActiveContent = new ItemsListViewViewModel(ViewModel.SelectedList,
                        new ComputerFsdsFilter());
                    break;
                case ActiveView.Content:
                    ViewModel.ActiveContent = new ItemsContentViewModel(ViewModel.SelectedList,
                        new ComputerFsdsFilter());
                    break;
                default:
                    ViewModel.ActiveContent = new ItemsThumbnailViewModel(ViewModel.SelectedList,
                        new ComputerFsdsFilter());
                    break;
            }
        }

        /// <summary>
        /// Only SyncMedia results are handled. The shared SyncResultHandler gets the first chance;
        /// only when it declines are Success and OutOfSpace handled here, and other statuses are
        /// ignored.
        /// </summary>
        protected override void HandleSyncResult(SyncResult e)
        {
            if (e.SyncMode != SyncMode.SyncMedia)
            {
                return;
            }

            SyncResultHandler handler = new SyncResultHandler();
            if (!handler.TryProcess(e, Notifier, Api))
            {
                switch (e.Status)
                {
                    case SyncResultStatus.Success:
                        HandleSyncCompleteOk(e,
                        Language.___ProgressCompleteLabel,
                        ViewModel.FsdsStrings.SyncCompletedSuccessfully,
                        ViewModel.FsdsStrings.FileItemsCouldNotBeTransferred);
                        break;

                    case SyncResultStatus.OutOfSpace:
                        DesktopMessageBoxViewModel messageBoxViewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK)
                        {
                            MessageText = Language.SynchronizationWarningsLabel,
                            ExplanationText = SyncResultHandler.GetOverflowMessage(e.SyncMediaSource),
                            Image = "/CalneVio.Common;Component/Resources/warning.png"
                        };
                        messageBoxViewModel.SetDialogStyle(DialogStyle.Yellow);
                        Notifier.RaiseDesktopMessageBoxAsync(messageBoxViewModel, null);
                        break;
                }
            }
        }

        /// <summary>
        /// Filters are cleared and the service is marked available before the lists are rebuilt.
        /// </summary>
        protected override void OnRefreshComplete(object sender, MediaSourceEventArgs eventArgs)
        {
            ViewModel.ClearFilters();
            ViewModel.ServiceAvailable = true;
            UpdateFolders(sender, eventArgs);
        }

        /// <summary>
        /// Only the two reasons listed produce a message; any other reason leaves the view
        /// unchanged.
        /// </summary>
        protected override void OnRefreshFailed(object sender, ServiceRefreshFailedEventArgs e)
        {
            string errorMessage = null;
            switch (e.Reason)
            {
                case ServiceRefreshFailedReason.ContentStoreReinit:
                    errorMessage = CalneVio.Common.Resources.Language.___ServiceUnavailableContentStore;
                    break;

                case ServiceRefreshFailedReason.MissingContentStoreFolders:
                    errorMessage = CalneVio.Common.Resources.Language.___ServiceUnavailableNoEmmcOrSdCard;
                    break;
            }

            if (errorMessage != null)
            {
                InvokeHandler(() =>
                    {
                        EnableViewNormalState(this, null);
                        ViewModel.ServiceUnavailableReason = errorMessage;
                        ViewModel.ServiceAvailable = false;
                    });
            }
        }

        /// <summary>
        /// A status of None is ignored. Any other change goes to the base first and then rebuilds
        /// the folders.
        /// </summary>
        protected override void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.SelectionChangedStatus != SelectionChangedStatus.None)
            {
                base.OnSelectionChanged(sender, args);
                UpdateFolders(sender, args);
            }
        }

        /// <summary>
        /// Reacts only to this view's media source. It leaves the controls disabled and replaces
        /// the content with a load-failed message.
        /// </summary>
        private void OnDataSourceLoadFailed(object sender, MediaSourceEventArgs eventArgs)
        {
            if (eventArgs.MediaSource == ViewModel.MediaSource)
            {
                DisableServiceControls();
                InvokeHandler(() => ViewModel.ActiveContent =
                    new MessageViewModel(ViewModel.FsdsStrings.NoFileItemsAvailable,
                        Language.___LibraryLoadFailed));
            }
        }

        private void OnListAddFinished(object sender, FsdsAddFolderResult e)
        {
            // Re-enabled before checking the result, since an add ends here whether it succeeds or
            // fails.
            EnableServiceControls();
            if (e.FailureReason == AddFolderFailureReason.None)
            {
                InvokeHandler(delegate()
                {
                    // Set the focus to the list that was just added
                    FsdsListViewModel listModel = ViewModel.Lists.FirstOrDefault(list => list.MediaList == e.AddedList);
                    if (listModel == null)
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                            "Added list was not found for folder: " + e.Folder);
                    }
                    else
                    {
                        ViewModel.SelectedList = listModel;
                    }
                });
            }
            else
            {
                // attempt to add the list but if there is a failure the failure reason can determine what to do.
                string errorMessage = FsdsListAddHelper.GetErrorMessageFromAddResult(ViewModel.FsdsStrings, e.FailureReason, e.FolderPath);
                // A removable folder gets a Yes/No offer to add it anyway. Other failures get the
                // error dialog, which may reopen the picker.
                if (e.FailureReason == AddFolderFailureReason.Removable)
                {
                    WarnUserIfAddingRemovableMedia(e.FolderPath, errorMessage);
                }
                else
                {
                    InvokeHandler(() => DisplayAddFolderWarningMessage(errorMessage));
                }
            }
        }

        /// <summary>
        /// Only disables the controls. They come back when a later UpdateFolders run finishes or an
        /// add completes.
        /// </summary>
        protected void OnDestinationChanging(object source, EventArgs args)
        {
            DisableServiceControls();
        }

        /// <summary>
        /// Sync enlistment tasks get no handling in this controller.
        /// </summary>
        protected override void HandleSyncEnlistment(List<TaskViewModel> tasks)
        {
        }

        protected override void Dispose(bool isDisposing)
        {
            // Lists are disposed and the service handlers unhooked only on explicit disposal, and
            // always before the base cleanup.
            if (isDisposing)
            {
                DisposeLists();
                UnsubscribeFromEvents();
            }

            base.Dispose(isDisposing);
        }

        private void DisposeLists()
        {
            // The copy lets the bound collection be emptied before any item is disposed, so the
            // view does not hold disposed items.
            ObservableCollection<FsdsListViewModel> clearableLists = new ObservableCollection<FsdsListViewModel>(ViewModel.Lists);
            ViewModel.Lists.Clear();
            foreach (FsdsListViewModel fsdsListViewModel in clearableLists)
            {
                fsdsListViewModel.Dispose();
            }
            // Cleared last; UpdateFolders captures the selected id before calling this method so
            // it can restore the selection.
            ViewModel.SelectedList = null;
        }

        /// <summary>
        /// Each subscription here has a matching removal in UnsubscribeFromEvents; an override of
        /// one must be kept in step with the other.
        /// </summary>
        protected virtual void SubscribeToEvents()
        {
            Service.MediaDeleteCompleted += UpdateFolders;
            Service.AddListFinished += OnListAddFinished;
            Service.AddListFinished += TaskWaitingStateHelper.TaskComplete;
            Service.AddListStarted += TaskWaitingStateHelper.TaskStarted;
            Service.RemoveListStarted += TaskWaitingStateHelper.TaskStarted;
            Service.RemoveListFinished += TaskWaitingStateHelper.TaskComplete;
            Service.DataSourceLoadFailed += OnDataSourceLoadFailed;
        }

        protected override void OnDeviceDisconnected(object sender, EventArgs eventArgs)
        {
            // Lists are disposed before the base handles the disconnect.
            DisposeLists();
            base.OnDeviceDisconnected(sender, eventArgs);
        }

        protected virtual void UnsubscribeFromEvents()
        {
            Service.MediaDeleteCompleted -= UpdateFolders;
            Service.AddListFinished -= OnListAddFinished;
            Service.AddListFinished -= TaskWaitingStateHelper.TaskComplete;
            Service.AddListStarted -= TaskWaitingStateHelper.TaskStarted;
            Service.RemoveListStarted -= TaskWaitingStateHelper.TaskStarted;
            Service.RemoveListFinished -= TaskWaitingStateHelper.TaskComplete;
            Service.DataSourceLoadFailed -= OnDataSourceLoadFailed;
            Api.DeviceDisconnected -= UpdateFolders;
        }
    }
}
