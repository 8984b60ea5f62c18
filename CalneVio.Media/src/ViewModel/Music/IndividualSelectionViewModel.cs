/*
 * Lets individual tracks of a collection be selected and ties their selection to the collection's
 * tri-state checkbox through an IndividualSelectionController. The controller pushes checkbox
 * states in through UpdateChecked, and user changes to CollectionChecked flow back out to the
 * controller.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CalneVio.Common;
using CalneVio.Common.Utils;
using CalneVio.Media.Controllers.Music;
using Torrora.Media.Music;

namespace CalneVio.Media.ViewModel.Music
{
    public class IndividualSelectionViewModel : MusicItemsViewModelBase
    {
        #region -- Private Members --

        private readonly IndividualSelectionController _controller;
        private bool? _checked;
        private bool _suppressTrackUpdates;

        #endregion

        #region -- Constructors --

        internal IndividualSelectionViewModel(CollectionsViewModel collectionsViewModel, MusicItemsHelperViewModel musicItemsHelperViewModel)
        {            
            _controller = new IndividualSelectionController(musicItemsHelperViewModel, this, collectionsViewModel);

            Filters = new ObservableCollection<Predicate<IMusicViewModel>>();
            Tracks = new SafeObservableCollection<MusicTrackViewModel>();
            TrackSelectionCommand = new CommandBase(arg =>
                {
                    // Only selected, enabled tracks are passed as the selection, and the
                    // collection checkbox is refreshed afterwards.
                    var selectedTracks = Tracks.Where(t => t.IsSelected && t.IsEnabled).Select(t => (IMusicViewModel)t);
                    _controller.ChangeSelection(arg as IMusicViewModel, selectedTracks);
                    _controller.UpdateCollectionCheckbox();
                });
        }

        #endregion

        #region -- Public Properties --

        public override bool HasPendingSelections
        {
            get { return _controller.HasPendingTracksToSync; }
        }

        public SafeObservableCollection<MusicTrackViewModel> Tracks { get; set; }

        public ICommand TrackSelectionCommand { get; private set; }

        public bool? CollectionChecked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;

                // Skipped during UpdateChecked so a state set by the controller is not sent back
                // to it.
                if (!_suppressTrackUpdates)
                {
                    _controller.SetCheckState(value);
                }                
                OnPropertyChanged("CollectionChecked");
            }
        }
        #endregion

        protected override void UpdateCollectionCheckBoxFilters()
        {
            _controller.UpdateCollectionCheckbox();
        }

        internal void UpdateChecked(bool? checkedVal = null)
        {
            // The flag is set only for the duration of this one assignment, so later user changes
            // reach the controller again.
            _suppressTrackUpdates = true;
            CollectionChecked = checkedVal;
            _suppressTrackUpdates = false;
        }
    }
}
