/*
 * Applies and reflects a header checkbox over a collection of media list items. SetCheckState sets
 * the check on each enabled, not-filtered-out item without its command, then sends one batch
 * select or deselect of the underlying items to the service. UpdateCollectionCheckBox derives the
 * header state from that same filtered set. The class subscribes to no service events itself.
 */
using System.Collections.Generic;
using System.Linq;
using CalneVio.Media.ViewModel.Music;
using Torrora.Media.Music;
using Torrora.Media.Sync;
using MediaListItemViewModel = CalneVio.Media.ViewModel.MediaListItemViewModel<Torrora.Media.Music.IMusicTrack>;

namespace CalneVio.Media.Controllers.Music
{
    public sealed class MediaListItemCollectionsController : MusicItemsControllerBase
    {
        /// <summary>
        /// The cast throws InvalidCastException if the argument is not a
        /// MediaListItemCollectionViewModel. The same instance is kept, typed, in ViewModel.
        /// </summary>
        internal MediaListItemCollectionsController(IMusicItemsViewModel viewModel) : base((MediaListItemCollectionViewModel)viewModel)
        {
            ViewModel = (MediaListItemCollectionViewModel)viewModel;
        }

        internal MediaListItemCollectionViewModel ViewModel { get; private set; }

        /// <summary>
        /// Only true selects; false and null both deselect.
        /// </summary>
        internal void SetCheckState(bool? isChecked)
        {
            var musicItems = GetFilteredMusicItems();

            if (isChecked == true)
            {
                foreach (var i in musicItems)
                {
                    i.SetCheckedNoCommand(true);
                }

                SelectItems(musicItems);

            }
            else
            {
                foreach (var i in musicItems)
                {
                    i.SetCheckedNoCommand(false);
                }
                DeselectItems(musicItems);
            }
        }

        void SelectItems(IEnumerable<MediaListItemViewModel> items)
        {
            Service.SelectItems(items.Select(track => track.Item), true);
        }

        void DeselectItems(IEnumerable<MediaListItemViewModel> items)
        {
            Service.DeselectItems(items.Select(track => track.Item), true);

        }

        /// <summary>
        /// With 4 filtered items: 4 checked gives true, 1 checked uses the no-argument overload,
        /// and 0 or an empty set gives false.
        /// </summary>
        internal void UpdateCollectionCheckBox()
        {
            var filteredMusicItems = GetFilteredMusicItems();

            var checkedCount = filteredMusicItems.Where(list => list.Checked).Count();
            if (checkedCount > 0 && checkedCount == filteredMusicItems.Count())
            {
                ViewModel.UpdateChecked(true);
            }
            else if (checkedCount > 0)
            {
                ViewModel.UpdateChecked();
            }
            else
            {
                ViewModel.UpdateChecked(false);
            }
        }

        /// <summary>
        /// A lazy query over the live Items collection, evaluated again on each enumeration.
        /// </summary>
        internal IEnumerable<MediaListItemViewModel> GetFilteredMusicItems()
        {
            var tracks = ViewModel.Items;
            return tracks.Where(i => i.IsEnabled && !i.IsFilteredOut);
        }

    }
}
