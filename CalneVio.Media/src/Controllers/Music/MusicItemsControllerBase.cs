using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Utilities;
using CalneVio.Media.ViewModel.Music;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers.Music
{
    /// <summary>
    /// Constructs a controller to manipulate music view models.
    /// </summary>
    public class MusicItemsControllerBase : ControllerBase
    {
        /// <summary>
        /// Throws if there is no registered music service or the view model is null.
        /// </summary>
        internal MusicItemsControllerBase(MusicItemsViewModelBase viewModel)
            : base(viewModel)
        {
            Service = Api.GetService<MusicService>();

            ViewModel = viewModel;

            Validate.ParamNotNull(Service, "Service");
            Validate.ParamNotNull(ViewModel, "ViewModel");
        }

        protected IMusicService Service { get; set; }

        protected MusicItemsViewModelBase ViewModel { get; private set; }
        
        /// <summary>
        /// Handles when the user choose to change the selection of items.
        /// </summary>
        /// <param name="focusedItemViewModel">The focused item being checked or unchecked.</param>
        /// <param name="selectedItems">The selected items that will be checked or unchecked based on focused item.</param>
        internal virtual void ChangeSelection(IMusicViewModel focusedItemViewModel, IEnumerable<IMusicViewModel> selectedItems)
        {
            Validate.ParamNotNull(focusedItemViewModel, "focusedItemViewModel");

            // When the focused item is outside the selection, the selection is dropped and only
            // the focused item changes.
            if (!focusedItemViewModel.IsSelected)
            {
                // Focused item is not one of the selected items.
                // Make sure we don't have any items selected
                foreach (var selected in selectedItems)
                {
                    selected.IsSelected = false;
                }

                // Then change the selection only on the focused item.
                if (focusedItemViewModel.Checked)
                {
                    Service.SelectItem(focusedItemViewModel.Item, true);
                }
                else
                {
                    Service.DeselectItem(focusedItemViewModel.Item, true);
                }
                return;
            }

            // Focused item is one of the selected items.
            // Change Checked flag on all selected items.
            foreach (var selected in selectedItems)
            {
                // SetCheckedNoCommand updates the check mark without triggering the per-item
                // command; the service is told once below in a single batch.
                selected.SetCheckedNoCommand(focusedItemViewModel.Checked);
            }

            // Format the selected view model list into a MediaItem list.
            var mediaItems = (from selected in selectedItems
                                where selected.IsSelected
                                select selected.Item).ToList();

            if (focusedItemViewModel.Checked)
            {
                Service.SelectItems(mediaItems, true);
            }
            else
            {
                Service.DeselectItems(mediaItems, true);
            }
        }
    }
}
