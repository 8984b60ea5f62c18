/*
 * Drives the tab that lists a sync service's desktop-library folders and lets the user add, remove
 * and share them. The constructor resolves the TService instance from Api, hooks its list events,
 * binds the view model's commands and fills the list. User actions call the service's Initiate and
 * Update methods. The service's start events mark the view busy. Its finish and load-complete
 * events rebuild the folder list through LoadOptions, which also clears the busy flag. Folders
 * shown in the view are matched back to service lists by original path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Torrora.Application.Utilities;
using Torrora.Common.Filesystem;
using CalneVio.Common;
using CalneVio.Common.Behaviors;
using CalneVio.Common.Resources;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.ViewModel.Sharing;
using Torrora.Media;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers.Sharing
{
    internal class SharedFsdsTabController<TService> : ControllerBase
        where TService : class, IFsdsSyncService
    {
        /// <summary>
        /// Order matters here. ViewModel must be set before CreateCommands and LoadOptions use it.
        /// Events are hooked before the first load so that later service changes trigger reloads.
        /// </summary>
        public SharedFsdsTabController(SharedFsdsTabViewModel<TService> viewModel)
            : base(viewModel)
        {
            ViewModel = viewModel;
            SyncService = Api.GetService<TService>();
            SubscribeToEvents();
            CreateCommands();
            LoadOptions();
        }

        private void SubscribeToEvents()
        {
            SyncService.DataSourceLoadComplete += OnWaitingComplete;
            SyncService.AddListFinished += OnWaitingComplete;
            SyncService.AddListStarted += OnWaitingStarted;
            SyncService.RemoveListStarted += OnWaitingStarted;
            SyncService.RemoveListFinished += OnWaitingComplete;
        }

        private void UnsubscribeFromEvents()
        {
            SyncService.DataSourceLoadComplete -= OnWaitingComplete;
            SyncService.AddListFinished -= OnWaitingComplete;
            SyncService.AddListStarted -= OnWaitingStarted;
            SyncService.RemoveListStarted -= OnWaitingStarted;
            SyncService.RemoveListFinished -= OnWaitingComplete;
        }

        /// <summary>
        /// Add and remove starts set IsBusy; only LoadOptions clears it, which runs on the matching
        /// finish event.
        /// </summary>
        private void OnWaitingStarted(object sender, EventArgs e)
        {
            InvokeHandler(() => ViewModel.IsBusy = true);
        }

        private void OnWaitingComplete(object sender, EventArgs e)
        {
            LoadOptions();
        }

        public SharedFsdsTabViewModel<TService> ViewModel { get; set; }
        public IFsdsSyncService SyncService { get; set; }

        private void CreateCommands()
        {
            // Commands are executed on the UI thread
            ViewModel.AddCommand = new CommandBase(arg => AddFolder());
            ViewModel.LoadOptionsCommand = new CommandBase(arg => LoadOptions());
            ViewModel.RemoveListViewItemCommand = new CommandBase(RemoveFolder);
            // Enabled only for a KeyCommandParameter that KeyCommandParameter.CanExecute accepts;
            // any other argument leaves the key command disabled.
            ViewModel.RemoveKeyCommand = new CommandBase(arg => RemoveSelectedFolders(), arg => arg is KeyCommandParameter && KeyCommandParameter.CanExecute(arg, false));
            ViewModel.FolderCheckBoxCommand = new CommandBase(CheckFolder);
        }

        /// <summary>
        /// The selection is copied first so the loop works from a snapshot. One folder goes through
        /// RemoveFolder and its single-folder confirmation. Two or more get one confirmation for
        /// the batch and no per-folder prompt.
        /// </summary>
        private void RemoveSelectedFolders()
        {
            if (ViewModel.SelectedItems == null || ViewModel.SelectedItems.Count == 0)
            {
                return;
            }

            var folders = new List<SharedFsdsFolder>(ViewModel.SelectedItems);
            if (folders.Count == 1)
            {
                RemoveFolder(ViewModel.SelectedItems[0]);
            }
            else if (FsdsRemoveListHelper.ConfirmMultipleFolderRemoval())
            {
                foreach (var folder in folders)
                {
                    RemoveSharedFolder(folder);
                }
            }
        }

        /// <summary>
        /// Copies a folder's checkbox state into the service's shared flag. Nothing happens if the
        /// argument is not a SharedFsdsFolder or no service list has the same original path.
        /// </summary>
        private void CheckFolder(object obj)
        {
            var folder = obj as SharedFsdsFolder;
            if (folder == null)
            {
                return;
            }

            var list = GetListFromService(folder);

            if (list == null)
            {
                return;
            }

            var originalFolderPath = (ILibraryFolder)list.FolderPath;
            // Updates only when the flag actually changed. For an unshared folder the user ticks,
            // IsShared false differs from IsSelected true, so a new LibraryFolder keeping the old
            // IncludeSubfolders with shared set true is sent. The cast above throws if the list's
            // FolderPath is not an ILibraryFolder.
            if (originalFolderPath.IsShared != folder.IsSelected)
            {
                ILibraryFolder modifiedFolderPath = new LibraryFolder(originalFolderPath, originalFolderPath.IncludeSubfolders, folder.IsSelected);

                SyncService.UpdateListInDesktopLibrary(modifiedFolderPath);
            }
        }

        private void RemoveFolder(object argument)
        {
            var folder = argument as SharedFsdsFolder;
            if (folder != null && FsdsRemoveListHelper.ConfirmSingleFolderRemoval(folder.FolderPath.FolderName, false))
            {
                RemoveSharedFolder(folder);
            }
        }

        private void RemoveSharedFolder(SharedFsdsFolder folder)
        {
            var list = GetListFromService(folder);

            if (list != null)
            {
                SyncService.InitiateRemoveListFromDesktopLibrary(list);
            }
        }

        private IFsdsList GetListFromService(SharedFsdsFolder folder)
        {
            // The first list whose OriginalPath equals the folder's, or null when none matches.
            return SyncService.GetLists().FirstOrDefault(list => list.FolderPath.OriginalPath == folder.FolderPath.OriginalPath);
        }

        /// <summary>
        /// Clears and refills Items from the service's current lists inside one InvokeHandler call,
        /// then clears IsBusy; every reload discards the previous items.
        /// </summary>
        private void LoadOptions()
        {
            InvokeHandler(
                () =>
                    {
                        ViewModel.Items.Clear();
                        foreach (var fsdsList in SyncService.GetLists())
                        {
                            ViewModel.AddSharedFolder(fsdsList.FolderPath.NativePath, ((ILibraryFolder)fsdsList.FolderPath).IsShared);
                        }

                        ViewModel.IsBusy = false;
                    });
        }

        private void AddFolder()
        {
            using (var folderDiag = new FolderBrowserDialog())
            {
                folderDiag.Description = ViewModel.FsdsStrings.AddFolderDescription;
                DialogResult result = folderDiag.ShowDialog();

                // Cancelling the dialog does nothing.
                if (result == DialogResult.OK)
                {
                    ////Note that each individual sync service will validate the directory and return an error code if invalid
                    if (!string.IsNullOrEmpty(folderDiag.SelectedPath))
                    {
                        IFolderPath folderPath = new FolderPath(folderDiag.SelectedPath);
                        ILibraryFolder library = new LibraryFolder(folderPath, true);
                        SyncService.InitiateAddListToDesktopLibrary(library, false);
                    }
                    else
                    {
                        // Selected path is invalid, likely because the user selected a web folder.
                        string errorMessage = string.Format(Language.___FolderErrorWebFolder, folderDiag.SelectedPath);
                        InvokeHandler(() => DisplayAddFolderWarningMessage(errorMessage));
                    }
                }
            }
        }

        private void DisplayAddFolderWarningMessage(string errorMessage)
        {
            MessageBoxResult result = FsdsListAddHelper.DisplayListAddErrorMessage(MessageBoxButton.OKCancel, ViewModel.FsdsStrings, Notifier, errorMessage);

            // OK re-runs AddCommand, which reopens the folder dialog, so the user can keep
            // retrying until a non-empty path is picked or Cancel is chosen.
            if (result == MessageBoxResult.OK)
            {
                ViewModel.AddCommand.Execute(null);
            }
        }

        /// <summary>
        /// Removes the five handlers added in SubscribeToEvents, so the service stops calling into
        /// this controller.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }

            base.Dispose(isDisposing);
        }
    }
}
