/*
 * Base for content that exposes one FsdsListViewModel's filter and counts through
 * IFilterableContent, forwarding Filter and UnfilteredItemCount to that list. With no list, reads
 * return null and 0 and writes are ignored.
 */
namespace CalneVio.Media.ViewModel.FileSystem
{
    using CalneVio.Common.ViewModel;

    public abstract class ItemsFilterableViewModel: ViewModelBase, IFilterableContent<MediaItemViewModel>
    {
        #region Fields (3)

        bool _isFilteredCollectionEmpty;

        #endregion Fields

        #region Constructors (1)

        public ItemsFilterableViewModel(FsdsListViewModel fsdsListViewModel, IFilter<MediaItemViewModel> defaultFilter)
        {
            Data = fsdsListViewModel;
            // Goes through the Filter setter, so the default filter is written into the list's own
            // Filter.
            Filter = defaultFilter;
        }

        #endregion Constructors

        #region Properties (3)

        public FsdsListViewModel Data { get; private set; }

        public IFilter<MediaItemViewModel> Filter
        {
            get
            {
                return Data == null ? null : Data.Filter;
            }
            set
            {
                if (Data != null)
                {
                    Data.Filter = value;
                    OnPropertyChanged("Filter");
                }
            }
        }

        public int UnfilteredItemCount
        {
            get
            {
                return Data == null ? 0 : Data.UnfilteredItemCount;
            }
            set
            {
                if (Data != null)
                {
                    Data.UnfilteredItemCount = value;
                    // True only when the list has items but none pass the filter: 5 items with 0
                    // unfiltered gives true, and an empty list gives false.
                    IsFilteredCollectionEmpty = Data.Items.Count > 0 && UnfilteredItemCount == 0;
                    OnPropertyChanged("UnfilteredItemCount");
                }
            }
        }

        public bool IsFilteredCollectionEmpty
        {
            get
            {
                return _isFilteredCollectionEmpty;
            }

            set
            {
                _isFilteredCollectionEmpty = value;
                OnPropertyChanged("IsFilteredCollectionEmpty");
            }
        }

        #endregion Properties
    }
}
