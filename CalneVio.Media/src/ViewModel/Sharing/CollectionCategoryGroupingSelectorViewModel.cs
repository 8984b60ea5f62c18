/*
 * Holds the groupings supplied at construction and tracks which one is selected. A new non-null
 * selection raises SelectionChanged first and then PropertyChanged. The initial selection is
 * assigned before the CollectionCategoryGroupingSelectorController is created, so the controller
 * starts with a selection already in place. The controller is disposed with the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Sharing;

namespace CalneVio.Media.ViewModel.Sharing
{
    public class CollectionCategoryGroupingSelectorViewModel : ViewModelBase
    {
        private readonly ObservableCollection<CollectionCategoryGrouping> _collectionCategoryGroupings;
        private CollectionCategoryGrouping _selectedCollectionCategoryGrouping;
        private CollectionCategoryGroupingSelectorController _controller;

        /// <summary>
        /// This is a public delegate field rather than an event, so outside code can assign or
        /// invoke it directly.
        /// </summary>
        public EventHandler<EventArgs> SelectionChanged;

        public CollectionCategoryGroupingSelectorViewModel(IEnumerable<CollectionCategoryGrouping> groupings, int defaultGroupingIndex)
        {
            // The input sequence is copied into a new ObservableCollection, so later changes to
            // the caller's sequence are not reflected.
            _collectionCategoryGroupings = new ObservableCollection<CollectionCategoryGrouping>(groupings);
            // defaultGroupingIndex must lie in 0..Count-1, otherwise the indexer throws
            // ArgumentOutOfRangeException. An empty groupings sequence always throws here.
            SelectedCollectionCategoryGrouping = _collectionCategoryGroupings[defaultGroupingIndex];

            _controller = new CollectionCategoryGroupingSelectorController(this);
        }

        public ObservableCollection<CollectionCategoryGrouping> CollectionCategoryGroupings
        {
            get { return _collectionCategoryGroupings; }
        }

        public CollectionCategoryGrouping SelectedCollectionCategoryGrouping
        {
            get
            {
                return _selectedCollectionCategoryGrouping;
            }

            set
            {
                // Null values and values equal to the current selection are ignored and raise
                // nothing. CollectionCategoryGrouping does not override Equals, so two separate
                // instances with identical fields still count as different.
                if (value != null && !value.Equals(_selectedCollectionCategoryGrouping))
                {
                    _selectedCollectionCategoryGrouping = value;
                    RaiseSelectionChangedEvent();
                    OnPropertyChanged("SelectedCollectionCategoryGrouping");
                }
            }
        }

        private void RaiseSelectionChangedEvent()
        {
            Eventer.Raise(this, SelectionChanged, EventArgs.Empty);
        }

        public bool ShowGroupings
        {
            get
            {
                // True only when there are two or more groupings.
                return _collectionCategoryGroupings.Count > 1;
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                _controller.Dispose();
            }

            base.Dispose(isDisposing);
        }
    }
}
