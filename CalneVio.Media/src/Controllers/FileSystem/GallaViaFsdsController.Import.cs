/*
 * Imports selected device items into the import folder and keeps the device-side list current.
 * Sync checks, in order, that something is selected, that the import path has no error and that
 * the delete-after-sync dialog was accepted, then runs the service's import sync under a progress
 * command. HandleSyncResult reacts only to import results. OnRefreshService asks the service to
 * list the device again, and UpdateItemsForImport rebuilds the item set, the selected list and its
 * three view models, each with a filter from CreateFilter.
 */
using System;
using System.Collections.Generic;
using CalneVio.Common.Commands;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.FileSystem;
using Torrora.Media;
using System.Windows;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Common;
using Torrora.Media.CommandRunner;
using Torrora.Media.Sync;
using Language = CalneVio.Common.Resources.Language;

namespace CalneVio.Media.Controllers.FileSystem
{
    /// <summary>
    /// The import half of the device-side controller: "sync" here copies the selected device items to the import folder.
    /// </summary>
    public sealed partial class GallaViaFsdsController<TService>
    {
        public override void Sync()
        {
            // With nothing selected the user gets an info box and the sync stops here.
            if (Service.WarnIfNothingToSync)
            {
                DesktopMessageBoxViewModel messageBoxViewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK)
                {
                    MessageText = ViewModel.FsdsStrings.NoMediaSelectedForImportTitle,
                    ExplanationText = ViewModel.FsdsStrings.NoMediaSelectedForImport,
                    Image = "/CalneVio.Common;Component/Resources/info.png"
                };
                messageBoxViewModel.SetDialogStyle(DialogStyle.Yellow);
                Notifier.RaiseDesktopMessageBoxAsync(messageBoxViewModel, null);
                return;
            }

            // A non-null message means the import folder cannot be used.
            MessageViewModel importPathError = GetImportPathError();
            if (importPathError != null)
            {
                DisplayImportPathError(importPathError);
                return;
            }

            // A false answer from the delete-after-sync dialog stops the import.
            if (!RaiseDeleteAfterSyncDialog())
            {
                return;
            }

            // SyncMode.Import here is what HandleSyncResult later filters on.
            SyncInfo info = new SyncInfo(false, false, SyncMode.Import, 0, null);
            ActionWithProgressCommand importCommand = new ActionWithProgressCommand(() => Service.ExecuteSync(info), ViewModel.ProgressModel, ViewModel.FsdsStrings.ImportingFiles, Language.ProgressDisconnectLabel);
            importCommand.Execute(null);
        }

        protected override void HandleSyncResult(SyncResult e)
        {
            // Only imports concern the device-side view.
            if (e.SyncMode != SyncMode.Import)
            {
                return;
            }

            SyncResultHandler handler = new SyncResultHandler();
            // A result that TryProcess handles itself, or one that is not a success, gets no
            // completion message here.
            if (!handler.TryProcess(e, Notifier, Api) && e.Status == SyncResultStatus.Success)
            {
                HandleSyncCompleteOk(e, ViewModel.FsdsStrings.ImportFinished, ViewModel.FsdsStrings.ImportCompletedSuccessfully, ViewModel.FsdsStrings.ImportFinishedWithErrors);
            }
        }

        protected override void HandleSyncEnlistment(List<TaskViewModel> tasks)
        {
        }

        /// <summary>
        /// Asks the service to list the device again; OnRefreshComplete or OnRefreshFailed follows.
        /// </summary>
        private void OnRefreshService()
        {
            // The service counts as unusable in the view until the refresh ends.
            ViewModel.IsSyncServiceUsable = false;
            Service.Refresh();
        }

        /// <summary>
        /// Reads the device's items from the service into the one list the view shows (the camera-files group), keeps
        /// the item set the error checks count, and shows the content again.
        /// </summary>
        private void UpdateItemsForImport(object sender, EventArgs args)
        {
            IList<IFsdsFileItem> items = Service.GetAllFileItemsOnDevice();
            IList<IFsdsFileItem> newItems = Service.GetUnmanagedFileItemsOnDevice();
            _deviceFileItemSet = new GallaViaFsdsItemSet(items, newItems, Service.IsImportableItem);

            ListDelta delta = DetermineChangesToList(null, ViewModel.SelectedList, items, false, true);
            // A new list disposes the old item view models before the changes are applied, and
            // gets new list, content and thumbnail view models after.
            if (delta.IsNew)
            {
                DisposeListItemViewModels();
            }
            ApplyListChangesToViewModel(new[] { delta });
            if (delta.IsNew)
            {
                _itemsListViewModel = new ItemsListViewViewModel(ViewModel.SelectedList, CreateFilter());
                _itemsContentViewModel = new ItemsContentViewModel(ViewModel.SelectedList, CreateFilter());
                _itemsThumbnailViewModel = new ItemsThumbnailViewModel(ViewModel.SelectedList, CreateFilter());
            }

            SetImportEnabled();
            SetContent();
        }

        private GallaViaFsdsFilter CreateFilter()
        {
            // Each view gets its own filter, combining the filter text and visibility switches
            // with the service's managed and importable tests.
            return new GallaViaFsdsFilter(ViewModel.FilterString, ViewModel.IsManagedItemsVisible, ViewModel.IsOnlyCameraItemsVisible,
                Service.IsItemManaged, Service.IsImportableItem);
        }
    }
}
