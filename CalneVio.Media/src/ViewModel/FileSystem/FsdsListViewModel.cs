/*
 * Wraps one folder list as a checkable list item that owns its item view models, a filter and its
 * own controller. The constructor stores the items, creates and initializes a FsdsListController
 * bound to this instance, and records the starting item count. The two commands route list check
 * changes and multi-item checks to that controller. Filter and UnfilteredItemCount are plain
 * notifying values that ItemsFilterableViewModel reads and writes. Dispose disposes the controller
 * and clears the items.
 */
namespace CalneVio.Media.ViewModel.FileSystem
{
    using System.Linq;
    using System.Windows.Input;
    using Torrora.Common.Filesystem;
    using CalneVio.Common;
    using CalneVio.Common.ViewModel;
    using CalneVio.Media.Controllers.FileSystem;
    using CalneVio.Common.Utils;
    using Torrora.Media;
    using Torrora.Media.Sync;

    /// <summary>
    /// Class that provides a two state checkbox to indicate additional info.
    /// </summary>
    public class FsdsListViewModel: MediaListItemViewModel<IVisualMediaItem>
    {
        #region Fields (1)

        readonly FsdsListController _controller;
        int _unfilteredItemCount;
        IFilter<MediaItemViewModel> _filter = null;

        #endregion Fields

        #region Constructors (1)

        internal FsdsListViewModel(
            SafeObservableCollection<MediaItemViewModel> mediaItemViewModelList,
            IFsdsList mediaList,
            bool isChecked,
            bool isEnabled,
            IFsdsService service,
            MediaSource mediaSource,
            ICommand command,
            string commandName)
            : base(mediaList, isChecked, isEnabled, commandName, command)
        {
            // Items and MediaSource are set before the controller is created, so both are in place
            // when Initialize runs.
            Items = mediaItemViewModelList;
            MediaSource = mediaSource;
            _controller = new FsdsListController(this, service);
            _controller.Initialize();
            // Starts equal to the full item count, so 12 items gives 12, until something writes a
            // filtered count.
            UnfilteredItemCount = Items.Count;
            _filter = null;
            ListCheckChangedCommand = new CommandBase(arg =>
                _controller.OnListCheckedChanged(Checked, MediaList as IFsdsList));

            CheckSelectedMediaCommand = new CommandBase(arg =>
                _controller.MultiItemCheck(arg as MediaItemViewModel));
        }

        #endregion Constructors

        #region Properties (8)

        public MediaSource MediaSource
        {
            get;
            private set;
        }

        public ICommand ListCheckChangedCommand
        {
            get;
            private set;
        }

        public ICommand CheckSelectedMediaCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the folder path.
        /// </summary>
        /// <value>The folder path.</value>
        public IFolderPath FolderPath
        {
            get
            {
                // The cast throws InvalidCastException if MediaList has been replaced through its
                // public setter with a list that is not an IFsdsList.
                return ((IFsdsList)MediaList).FolderPath;
            }
        }

        /// <summary>
        /// Gets or sets the filter to be applied to the child content.
        /// </summary>
        /// <value>The child content filter.</value>
        public IFilter<MediaItemViewModel> Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                _filter = value;
                OnPropertyChanged("Filter");
            }
        }

        /// <summary>
        /// Gets the count of unfiltered items.
        /// </summary>
        /// <value>The unfiltered items count.</value>
        public int UnfilteredItemCount
        {
            get
            {
                return _unfilteredItemCount;
            }
            set
            {
                _unfilteredItemCount = value;
                OnPropertyChanged("UnfilteredItemCount");
            }
        }

        public SafeObservableCollection<MediaItemViewModel> Items
        {
            get;
            set;
        }

        public object FolderThumbnailBitmap
        {
            get
            {
                // Returns the first item's thumbnail, loaded synchronously on the calling thread;
                // an empty list gives null.
                MediaItemViewModel firstItem = Items.FirstOrDefault();
                if (firstItem != null)
                {
                    return firstItem.ThumbnailBitmapSynchronous;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion Properties

        #region Methods (1)

        // Protected Methods (1)

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _controller.Dispose();
                // Items is the collection handed in by the creator, not a copy, so clearing it
                // also empties it for every other holder of that collection.
                Items.Clear();
            }

            base.Dispose(disposing);
        }
        #endregion Methods
    }
}
