/*
 * Keeps the item rows of a file-list view model in step with a file sync service, and turns
 * check-box actions into select and deselect calls on that service. The constructor subscribes to
 * the service's item-update and refresh events. Each item update recomputes the matching row
 * through SetFileItemProperties, and a source refresh detaches that handler until the refresh
 * completes. Initialize and the update handler share one lock, and Dispose removes all three
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Controllers;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.FileSystem;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Media.FileSystem;
using Torrora.Media.Sync;
using System.Linq;
using Microsoft.Practices.Composite;

namespace CalneVio.Media.Controllers.FileSystem
{
    /// <summary>
    /// A BlackBirdMusicSyncApplication.Core Controller for the FsdsListView.
    /// </summary>
    internal class FsdsListController : ControllerBase
    {
        /// <summary>
        /// The reference to the <see cref="FsdsListViewModel"/>.
        /// </summary>
        private readonly FsdsListViewModel _viewModel;
        private readonly IFsdsService _service;
        /// <summary>
        /// Serialises the SetFileItemProperties passes made by Initialize and by
        /// OnFileItemInfoUpdated, so two passes cannot interleave on the same row.
        /// </summary>
        private readonly object _fileItemLocker = new object();

        internal FsdsListController(FsdsListViewModel viewModel, IFsdsService service) : base(viewModel)
        {
            this._viewModel = viewModel;
            this._service = service;

            // Subscribing here lets service events reach this controller as soon as it exists,
            // even before Initialize has run.
            SubscribeToEvents();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        internal void Initialize()
        {
            // Each row is recomputed from the list's current check state and the service; an empty
            // Items collection leaves nothing to do.
            lock (this._fileItemLocker)
            {
                foreach (var fileItem in this._viewModel.Items)
                {
                    SetFileItemProperties(fileItem, this._viewModel, this._service);
                }
            }
        }

        /// <summary>
        /// Handles 'Select' and 'Deselect' functionality when a check box is toggled.
        /// </summary>
        /// <param name="isChecked">checkbox is checked.</param>
        /// <param name="list">IFsdsList object</param>
        internal void OnListCheckedChanged(bool isChecked, IFsdsList list)
        {
            if (isChecked)
            {
                this._service.SelectItem(list, false);
            }
            else
            {
                this._service.DeselectItem(list, false);
            }
        }

        /// <summary>
        /// Invoked when some info for a file item changes.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">event arguments.</param>
        internal void OnFileItemInfoUpdated(object sender, FileItemInfoUpdatedEventArgs e)
        {
            // If the view model has no list, or its list is not an IFsdsList, fsdsList stays null
            // and updates from any list are applied.
            var fsdsList = this._viewModel.MediaList == null ? null : this._viewModel.MediaList as IFsdsList;

            if (fsdsList == null || fsdsList.Id == e.List.Id)
            {
                // Rows are matched on media item Id; an update for an item not shown in this list
                // is ignored.
                var itemViewModel = this._viewModel.Items.FirstOrDefault(vid => vid.MediaItem.Id == e.FileItem.Id);

                if (itemViewModel != null)
                {
                    // The row takes the new item first, so the support check below sees the
                    // updated data.
                    itemViewModel.UpdateMediaItem(e.FileItem);

                    lock (this._fileItemLocker)
                    {
                        SetFileItemProperties(itemViewModel, this._viewModel, this._service);  
                    }
                }
            }
        }

        /// <summary>
        /// The row is disabled while the whole list is checked, and its support status is asked of
        /// the service again. The transform flag is recomputed only when the status changed to
        /// something other than ExceedsMaxFileSize, so a row that gets the same status again keeps
        /// its old IsTransformRequired. Only a VideoSyncService can answer the transform question;
        /// any other service yields Unknown.
        /// </summary>
        internal static void SetFileItemProperties(MediaItemViewModel fileItemViewModel, FsdsListViewModel viewModel, IFsdsService service)
        {
            fileItemViewModel.IsEnabled = !viewModel.Checked;
            var previousSupportStatus = fileItemViewModel.SupportStatus;
            var supportStatus = service.IsItemSupportedForSync(fileItemViewModel.MediaItem);
            fileItemViewModel.SupportStatus = supportStatus;

            if (supportStatus == previousSupportStatus || supportStatus == MediaItemStatus.ExceedsMaxFileSize)
            {
                return;
            }

            var videoSyncService = service as VideoSyncService;
            fileItemViewModel.IsTransformRequired = videoSyncService != null
                              ? videoSyncService.IsTransformRequired(fileItemViewModel.MediaItem)
                              : TransformRequired.Unknown;
        }

        /// <summary>
        /// If the focused row is outside the selection, the selection is cleared and only the
        /// focused row's check command runs. Otherwise its Checked value is copied to the other
        /// selected rows, and all of them go to the service in one call. For example, with three
        /// selected rows and the focused one checked, the other two become checked and SelectItems
        /// receives three items.
        /// </summary>
        internal void MultiItemCheck(MediaItemViewModel focusedItemViewModel)
        {
            if (!focusedItemViewModel.IsSelected)
            {
                var selectedItems = this._viewModel.Items.Where(i => i.IsSelected).ToList();
                foreach (var item in selectedItems)
                {
                    item.IsSelected = false;
                }
                focusedItemViewModel.MediaCheckedCommand.Execute(focusedItemViewModel);
            }
            else
            {
                var selectedItems = this._viewModel.Items.Where(i => i.IsSelected).ToList();
                foreach (var item in selectedItems)
                {
                    if (item != focusedItemViewModel)
                        item.Checked = focusedItemViewModel.Checked;
                }
                var items = selectedItems.Select(i => i.MediaItem).ToList();
                if (focusedItemViewModel.Checked)
                {
                    this._service.SelectItems(items, true);
                }
                else
                {
                    this._service.DeselectItems(items, true);
                }
            }
        }

        private void OnSourceRefreshStarting(object sender, EventArgs e)
        {
            // Detaching here keeps per-item updates off the rows while the source reloads;
            // OnRefreshComplete attaches the handler again, so the two events are expected in
            // pairs.
            this._service.FileItemInfoUpdated -= OnFileItemInfoUpdated;
        }

        private void OnRefreshComplete(object sender, MediaSourceEventArgs e)
        {
            this._service.FileItemInfoUpdated += OnFileItemInfoUpdated;
        }

        /// <summary>
        /// Subscribes to the file item event from the <see cref="IFsdsService" />.
        /// </summary>
        private void SubscribeToEvents()
        {
            this._service.FileItemInfoUpdated += OnFileItemInfoUpdated;
            this._service.SourceRefreshStarting += OnSourceRefreshStarting;
            this._service.RefreshComplete += OnRefreshComplete;
        }

        /// <summary>
        /// Unsubscribe to the LibraryService updates.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            this._service.FileItemInfoUpdated -= OnFileItemInfoUpdated;
            this._service.SourceRefreshStarting -= OnSourceRefreshStarting;
            this._service.RefreshComplete -= OnRefreshComplete;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Removing the handlers drops the service's references to this controller, which
                // would otherwise keep it reachable for as long as the service lives.
                UnsubscribeFromEvents();
            }
            base.Dispose(isDisposing);
        }
    }
}
