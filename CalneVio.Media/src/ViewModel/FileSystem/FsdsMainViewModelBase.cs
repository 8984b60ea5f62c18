using System;
using System.Windows.Input;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Services.Tasks;
using Torrora.Media;
using Torrora.Media.Sync;
using Task = CalneVio.Services.Tasks.Task;
using CalneVio.Media.ViewModel.Music;

namespace CalneVio.Media.ViewModel.FileSystem
{
    #region Generic Class

    /// <summary>
    ///   A view model that supports interfacing with a device to sync items.
    /// </summary>
    /// <typeparam name="TService">The service used for synching the items.</typeparam>
    public abstract class FsdsMainViewModelBase<TService> : ViewModelBase
        where TService : class, IFsdsService
    {
        #region Private Fields

        /// <summary>
        ///   Determines if the sync is usable/connected/alive.
        /// </summary>
        private bool _isSyncServiceUsable;

        /// <summary>
        /// Gets or sets a value indicating what active view is selected
        /// </summary>
        private ActiveView _activeView;

        #endregion

        #region Protected Fields

        /// <summary>
        ///   The controller that handles the logic of the view.
        /// </summary>
        protected FsdsMainControllerBase<TService> _controller;

        #endregion

        #region Private Fields

        /// <summary>
        ///   The currently selected media info to display certain properties for.
        /// </summary>
        private FsdsListViewModel _selectedList;

        /// <summary>
        ///   Whether an error has been displayed or not
        /// </summary>
        private bool _isErrorDisplayed;

        /// <summary>
        ///   The filter string for the list of media items.
        /// </summary>
        private string _filterString = string.Empty;

        /// <summary>
        /// The content shown in the video list, based on the selected tab
        /// </summary>
        private object _activeContent;

        #endregion

        /// <summary>
        /// The core list that will display the list of FileSyncDevice entries which
        /// are what the Fixup/View classes need to generate their lists of MediaItemViewModel instances for display.
        /// </summary>
        private ItemsFilterableViewModel _filteredList;

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref = "FsdsMainViewModelBase{TService}" /> class.
        /// </summary>
        /// <param name = "languageResources">The language resources.</param>
        /// <param name = "mediaSource">The media source.</param>
        internal FsdsMainViewModelBase(IFsdsStrings languageResources, MediaSource mediaSource)
        {
            FsdsStrings = languageResources;
            MediaSource = mediaSource;

            // The default view is Thumbnail; the setter also invalidates command requery, so sync
            // enablement is re-evaluated from the start.
            ActiveView = ActiveView.Thumbnail;

            // SyncCommand calls _controller lazily, so the derived constructor must assign
            // _controller before the command can run; CanExecute requires a usable sync service
            // and no task in progress.
            SyncCommand = new CommandBase(arg => _controller.Sync(), arg => CanEnableSyncControls());
            // Each view command sets ActiveView before telling the controller, so the controller
            // reads the new value, not the old one.
            DetailsViewCommand = new CommandBase(arg =>
            {
                ActiveView = ActiveView.Details;
                _controller.ChangeFileItemView(ActiveView);
            });
            ThumbnailViewCommand = new CommandBase(arg =>
            {
                ActiveView = ActiveView.Thumbnail;
                _controller.ChangeFileItemView(ActiveView);
            });
            ContentViewCommand = new CommandBase(arg =>
            {
                ActiveView = ActiveView.Content;
                _controller.ChangeFileItemView(ActiveView);
            });
            // Clearing through the property, rather than the field, runs UpdateFilters and raises
            // FilterString change notification.
            ResetFilterStringCommand = new CommandBase(arg => FilterString = String.Empty);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the object that should be displayed in the video tab
        /// </summary>
        public object ActiveContent
        {
            get
            {
                return _activeContent;
            }

            set
            {
                // The filters are applied to the new content before FilteredList is refreshed, so
                // bound lists never show the new content unfiltered.
                _activeContent = value;
                UpdateFilters();
                OnPropertyChanged("ActiveContent");
                // Content that is not an ItemsFilterableViewModel leaves FilteredList null.
                FilteredList = ActiveContent as ItemsFilterableViewModel;
            }
        }

        /// <summary>
        /// Gets or sets the string to use for filtering all media items
        /// </summary>
        public string FilterString
        {
            get
            {
                return _filterString;
            }
            set
            {
                // A null value throws here because Equals is called on it; setting the same text
                // again does nothing and skips refiltering.
                if (!value.Equals(_filterString))
                {
                    _filterString = value;
                    UpdateFilters();
                    OnPropertyChanged("FilterString");
                }
            }
        }

        /// <summary>
        ///   Gets the list of filtered items for the active tab
        /// </summary>
        public ItemsFilterableViewModel FilteredList
        {
            get
            {
                return _filteredList;
            }
            private set
            {
                _filteredList = value;
                OnPropertyChanged("FilteredList");
            }
        }

        /// <summary>
        /// Gets the message displayed when the current filters would result in no media items shown.
        /// </summary>
        public MessageViewModel FilterEmptyMessage
        {
            get
            {
                // A new message object is built on every read, so it always picks up the current
                // strings and command.
                return new MessageViewModel(FsdsStrings.NoFilesMatchSearch, null, Language.___NoItemsMatchSearchHint, ResetFilterStringCommand);
            }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether the sync is connected. That is,
        ///   whether it is valid to perform a native GallaVia sync.
        /// </summary>
        public bool IsSyncServiceUsable
        {
            get
            {
                return _isSyncServiceUsable;
            }

            set
            {
                // Changing usability can enable or disable sync commands, so their CanExecute
                // state is requeried after the change is raised.
                _isSyncServiceUsable = value;
                OnPropertyChanged("IsSyncServiceUsable");
                RequeryCommandProperties();
            }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether this instance is error displayed.
        /// </summary>
        public bool IsErrorDisplayed
        {
            get
            {
                return _isErrorDisplayed;
            }
            set
            {
                _isErrorDisplayed = value;
                OnPropertyChanged("IsErrorDisplayed");
            }
        }

        /// <summary>
        ///   Gets or sets the selected media info object.
        /// </summary>
        public FsdsListViewModel SelectedList
        {
            get
            {
                return _selectedList;
            }
            set
            {
                _selectedList = value;
                OnPropertyChanged("SelectedList");
            }
        }

        /// <summary>
        /// Gets or sets the active content view based on the tab
        /// </summary>
        public ActiveView ActiveView
        {
            get
            {
                return _activeView;
            }

            set
            {
                _activeView = value;

                // ReQuery the Command Manager so that the call to CanEnableSyncControls() gets evaluated and IsEnabled state of the sync control is corrected.
                CommandManager.InvalidateRequerySuggested();
                OnPropertyChanged("ActiveView");
            }
        }

        public IFsdsStrings FsdsStrings { get; private set; }

        /// <summary>
        ///   Gets the media source.
        /// </summary>
        public MediaSource MediaSource { get; private set; }

        /// <summary>
        ///   Gets or sets a value indicating whether a task is in progress.
        /// </summary>
        public abstract bool IsTaskInProgress { get; set; }

        #endregion

        #region Commands

        public ICommand DetailsViewCommand { get; private set; }
        public ICommand ThumbnailViewCommand { get; private set; }
        public ICommand ContentViewCommand { get; private set; }

        /// <summary>
        ///   Gets the sync command.
        /// </summary>
        public ICommand SyncCommand { get; private set; }

        /// <summary>
        ///   Gets the check all command.
        /// </summary>
        public ICommand CheckAllCommand { get; internal set; }

        /// <summary>
        ///   Gets the check none command.
        /// </summary>
        public ICommand CheckNoneCommand { get; internal set; }

        /// <summary>
        ///   Gets the command that clears the filter string.
        /// </summary>
        public ICommand ResetFilterStringCommand { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        ///   Applies the current filters to the active content.
        /// </summary>
        protected abstract void UpdateFilters();

        /// <summary>
        ///   Clears the filters (hide unselected and filter string).
        /// </summary>
        public void ClearFilters()
        {
            // Only content that implements the filterable interface is affected; other content is
            // left as is.
            IFilterableContent<MediaItemViewModel> content = ActiveContent as IFilterableContent<MediaItemViewModel>;

            if (content != null)
            {
                // A null filter shows every item, dropping both the text and the visibility
                // filters.
                content.Filter = null;
            }
        }

        /// <summary>
        ///   Determines if the sync controls are able to be enabled.
        /// </summary>
        /// <returns>True if they are enabled, false if otherwise.</returns>
        public bool CanEnableSyncControls()
        {
            // Both conditions must hold: a usable sync service and no running task.
            return IsSyncServiceUsable && !IsTaskInProgress;
        }

        /// <summary>
        ///   Requeries the command properties that could have been changed.
        /// </summary>
        public void RequeryCommandProperties()
        {
            // This makes WPF call CanExecute again on every command, including SyncCommand.
            CommandManager.InvalidateRequerySuggested();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Content is cleared first, which runs UpdateFilters once more, before the
                // controller it depends on is disposed.
                ActiveContent = null;
                // _controller must have been assigned by the derived constructor or this throws.
                _controller.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }

    #endregion
}
