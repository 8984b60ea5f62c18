using System.Collections.Generic;
using CalneVio.Common.Utils;
using CalneVio.Media.Controllers.Music;
using Torrora.Media.Music;

namespace CalneVio.Media.ViewModel.Music
{
    /// <summary>
    /// A view model that represents a collection of selectable items. This class wraps MediaListItemViewModel 
    /// and provides functionality that is similar to TreeViewItem, such as binding to selection state.  
    /// </summary>
    public class MediaListItemCollectionViewModel : MusicItemsViewModelBase
    {
        private bool? _checked;

        private readonly MediaListItemCollectionsController _controller;

        private bool _suppressMediaItemUpdates;

        /// <summary>
        /// View model for a collection of MediaListItemViewModel objects.
        /// </summary>
        /// <param name="items">The collection of items used to construct this view model.</param>
        public MediaListItemCollectionViewModel(SafeObservableCollection<MediaListItemViewModel<IMusicTrack>> items)
            : base()
        {
            // The controller is created before Items is assigned, so it must not read Items while
            // it is being constructed.
            _controller = new MediaListItemCollectionsController(this);

            _checked = false;
            Items = items;
        }

        /// <summary>
        /// Gets the items associated with this instance.
        /// </summary>
        public SafeObservableCollection<MediaListItemViewModel<IMusicTrack>> Items
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the controller of this instance.
        /// </summary>
        internal MediaListItemCollectionsController Controller
        {
            get { return _controller; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not all items contained in this collection are checked.
        /// </summary>
        public bool? Checked
        {
            get
            {
                return _checked;
            }

            set
            {
                // The field is stored before the controller runs, so the controller sees the new
                // value even if it reads Checked back.
                _checked = value;
                // When the controller itself reports a new aggregate state, the value is set
                // without pushing it down to every item again. Otherwise each item change would
                // re-check the whole collection.
                if (!_suppressMediaItemUpdates)
                {
                    _controller.SetCheckState(value);
                }
                OnPropertyChanged("Checked");
            }
        }

        /// <summary>
        /// Addes items to the MediaItemsListViewModel
        /// </summary>
        /// <param name="list">The list of items to add</param>
        public void AddItems(IList<MediaListItemViewModel<IMusicTrack>> list)
        {
            Items.AddRange(list);
            // New items can change the aggregate state, for example from all checked to mixed, so
            // the tri-state box is recomputed after each add.
            _controller.UpdateCollectionCheckBox();
        }

        protected override void UpdateCollectionCheckBoxFilters()
        {
            _controller.UpdateCollectionCheckBox();
        }

        /// <summary>
        /// This is the entry point for the controller. It sets the displayed tri-state value
        /// without cascading it to the items. The flag is not reset if a PropertyChanged handler
        /// throws.
        /// </summary>
        internal void UpdateChecked(bool? checkedVal = null)
        {
            _suppressMediaItemUpdates = true;
            Checked = checkedVal;
            _suppressMediaItemUpdates = false;
        }
    }
}
