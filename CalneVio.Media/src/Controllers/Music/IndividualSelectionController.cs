/*
 * Keeps a per-track selection list and its header checkbox in step with the sync service. Refresh
 * events, and selection changes other than NoChanges, rebuild every track view model from the
 * service's tracks, their selected state and whether each is on the destination, then recompute
 * the header state. SetCheckState goes the other way: it sets the check on each enabled,
 * not-filtered-out track and sends one batch select or deselect to the service. The all-music
 * selection start and finish events switch the helper view model between waiting and normal state.
 * Handlers are attached in the constructor and detached when disposing.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using CalneVio.Media.ViewModel.Music;
using System.Linq;
using Torrora.Media;
using Torrora.Media.Music;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncProviders;

namespace CalneVio.Media.Controllers.Music
{
    public class IndividualSelectionController : MusicItemsControllerBase
    {
        readonly MusicItemsHelperViewModel _musicItemsHelperViewModel;

        internal IndividualSelectionController(MusicItemsHelperViewModel musicItemsHelperViewModel, IndividualSelectionViewModel viewModel, CollectionsViewModel collectionsViewModel) : base(viewModel)
        {
            _musicItemsHelperViewModel = musicItemsHelperViewModel;
            IndividualSelectionViewModel = viewModel;
            CollectionsViewModel = collectionsViewModel;
            // These checks come before SubscribeToEvents, so handlers are attached only after both
            // arguments have been validated.
            Validate.ParamNotNull(ViewModel, "IndividualSelectionViewModel");
            Validate.ParamNotNull(CollectionsViewModel, "CollectionsViewModel");
            SubscribeToEvents();

        }
        IndividualSelectionViewModel IndividualSelectionViewModel { get; set; }
        CollectionsViewModel CollectionsViewModel { get; set; }

        /// <summary>
        /// Pending when the service reports any deselected track, or any selected track is not on
        /// the destination; for example, three selected tracks all on the destination and nothing
        /// deselected gives false.
        /// </summary>
        public bool HasPendingTracksToSync
        {

            get
            {

                if (Service.GetDeselectedMediaItems<IMusicTrack>().Any())
                {
                    return true;
                }

                var selectedTracks = Service.GetSelectedMediaItems<IMusicTrack>();

                return selectedTracks.Any(t => !Service.IsItemOnDestination(t));
            }
        }

        void UpdateSelections()
        {
            // The track list is read before the delegate is passed to InvokeHandler; the delegate
            // uses that captured list.
            var tracks = Service.GetAllTracks();

            InvokeHandler(() =>
            {
                // Reset the tracks
                IndividualSelectionViewModel.Tracks.Clear();
                // Building a separate list and adding it with one AddRange call replaces the
                // per-track Add on the live collection.
                var vmTracks = new List<MusicTrackViewModel>();
                foreach (var track in tracks)
                {
                    var checkState = Service.IsItemSelected(track);
                    var isOnDevice = Service.IsItemOnDestination(track);

                    // Rebuild
                    var vmTrack = new MusicTrackViewModel(track, checkState, true, isOnDevice);
                    vmTracks.Add(vmTrack);
                }
                IndividualSelectionViewModel.Tracks.AddRange(vmTracks);

                
                // Runs after the rebuild so the header reflects the new check states.
                UpdateCollectionCheckbox();

            });
        }

        void OnSelectionChanged(object sender, SelectionChangedEventArgs eventArgs)
        {
            // NoChanges notifications skip the full rebuild.
            if (eventArgs.SelectionChangedStatus != SelectionChangedStatus.NoChanges)
            {
                UpdateSelections();
            }
        }

        void OnServiceRefreshed(object sender, EventArgs eventArgs)
        {
            UpdateSelections();
           
        }
        void OnAllMusicSelectionStarted(object source, EventArgs args)
        {

            // Waiting state is entered only while the feature view is active, but the finish
            // handler restores normal state unconditionally.
            if (IndividualSelectionViewModel.IsFeatureViewActive)
            {
                _musicItemsHelperViewModel.EnableViewWaitingStateCommand.Execute(args);
            }
        }

        void OnAllMusicSelectionFinished(object source, EventArgs args)
        {
            _musicItemsHelperViewModel.EnableViewNormalStateCommand.Execute(args);
        }

        /// <summary>
        /// Only true selects; both false and null take the deselect branch. Check flags are set
        /// without their command first, then a single batch call goes to the service.
        /// </summary>
        internal void SetCheckState(bool? isChecked)
        {

            var musicItems = GetFilteredInMusicItems();

            if (isChecked == true)
            {
                foreach (var i in musicItems)
                {
                    i.SetCheckedNoCommand(true);
                }

                SelectTracks(musicItems);
                
            }
            else
            {
                foreach (var i in musicItems)
                {
                    i.SetCheckedNoCommand(false);
                }
                DeselectTracks(musicItems);
            }
        }

        void SelectTracks(IEnumerable<MusicTrackViewModel> tracks)
        {
            Service.SelectItems(tracks.Select(track => track.Item), true);
        }

        void DeselectTracks(IEnumerable<MusicTrackViewModel> tracks)
        {
            Service.DeselectItems(tracks.Select(track => track.Item), true);
            
        }

        /// <summary>
        /// With 5 filtered-in tracks: 5 checked gives true, 2 checked uses the no-argument
        /// overload, and 0 gives false. An empty filtered set also gives false.
        /// </summary>
        internal void UpdateCollectionCheckbox()
        {
            var filteredInMusicItems = GetFilteredInMusicItems();
            
            var checkedCount = filteredInMusicItems.Where(track => track.Checked).Count();
            if (checkedCount > 0 && checkedCount == filteredInMusicItems.Count())
            {
                IndividualSelectionViewModel.UpdateChecked(true);
            }
            else if (checkedCount > 0)
            {
                IndividualSelectionViewModel.UpdateChecked();
            }
            else
            {
                IndividualSelectionViewModel.UpdateChecked(false);
            }
        }

        /// <summary>
        /// Returns a lazy query over the live Tracks collection, so it is evaluated again on each
        /// enumeration, as in SetCheckState's loop and its later batch call.
        /// </summary>
        internal IEnumerable<MusicTrackViewModel> GetFilteredInMusicItems()
        {
            var tracks = IndividualSelectionViewModel.Tracks;
            return tracks.Where(i => i.IsEnabled && !i.IsFilteredOut);
        }

        void SubscribeToEvents()
        {
            Service.RefreshComplete += OnServiceRefreshed;

            Service.SelectionChanged += OnSelectionChanged;
            Service.AllMusicSelectionStarted += OnAllMusicSelectionStarted;
            Service.AllMusicSelectionFinished += OnAllMusicSelectionFinished;
        }

        /// <summary>
        /// Removes the same four handlers that SubscribeToEvents adds.
        /// </summary>
        void UnsubscribeFromEvents()
        {
            Service.RefreshComplete -= OnServiceRefreshed;

            Service.SelectionChanged -= OnSelectionChanged;
            Service.AllMusicSelectionStarted -= OnAllMusicSelectionStarted;
            Service.AllMusicSelectionFinished -= OnAllMusicSelectionFinished;
        }
        #region Destructor

        /// <summary>
        /// Handlers are detached only on the disposing path, before the base class disposes.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }
            base.Dispose(isDisposing);

        }
        #endregion
    }
}
