using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Resources;
using CalneVio.Media.Controllers;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Services.Tasks;
using Torrora.Media;
using Torrora.Media.Sync;
using System.Linq;

namespace CalneVio.Media.ViewModel.FileSystem
{
    #region Generic Class
    public abstract class GallaViaFsdsViewModel<TService> : FsdsMainViewModelBase<TService>
        where TService : class, IFsdsImportService
    {
        #region Private Fields

        /// <summary>
        ///   The import folder.
        /// </summary>
        private IFolderPath _importFolder;

        /// <summary>
        ///   Determines whether managed MEs are visible or not on camera
        /// </summary>
        private bool _isManagedItemsVisible;

        /// <summary>
        ///   Determines whether only camera MEs are visible or not on camera
        /// </summary>
        private bool _isOnlyCameraItemsVisible;

        /// <summary>
        ///   The count of new media items in the New tab
        /// </summary>
        private int _fileItemsNewCount;

        /// <summary>
        ///   The task is busy
        /// </summary>
        private bool _isTaskInProgress;

        #endregion

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref = "GallaViaFsdsViewModel{TService}" /> class.
        /// </summary>
        /// <param name = "appViewModel">The app view model.</param>
        /// <param name = "languageResources">The language resources.</param>
        /// <param name = "mediaSource">The media source.</param>
        public GallaViaFsdsViewModel(ApplicationContentViewModel appViewModel, IFsdsStrings languageResources, MediaSource mediaSource)
            : base(languageResources, mediaSource)
        {
            Validate.ParamNotNull(appViewModel, "appViewModel");
            ApplicationViewModel = appViewModel;
            // The controller is created after the base constructor, so no base command may run
            // before this point.
            _controller = new GallaViaFsdsController<TService>(this);
            ChangeImportFolderCommand = new CommandBase(arg => ChangeImportFolder());
            // The progress model is created once per view model and is never replaced.
            ProgressModel = new ProgressViewModel<SyncProgressController<TService>>();
        }

        #endregion

        protected GallaViaFsdsController<TService> Controller
        {
            get
            {
                // This is null if _controller holds a controller of some other type.
                return _controller as GallaViaFsdsController<TService>;
            }
        }

        protected override void UpdateFilters()
        {
            // Filter out incompatible media lists from receiving this filter, only the special "Content" view supports this.
            IFilterableContent<MediaItemViewModel> filterable = ActiveContent as IFilterableContent<MediaItemViewModel>;
            if (filterable != null)
            {
                // A new filter is built each time so it captures the current text and both
                // visibility flags; the lambdas query the service when items are tested, not now.
                filterable.Filter = new GallaViaFsdsFilter(FilterString, IsManagedItemsVisible, IsOnlyCameraItemsVisible,
                    i => Controller.Service.IsItemManaged(i),
                    i => Controller.Service.IsImportableItem(i));
            }
        }

        #region GallaVia Only Properties

        /// <summary>
        ///   Gets the application view model.
        /// </summary>
        public ApplicationContentViewModel ApplicationViewModel { get; private set; }

        /// <summary>
        ///   Gets the tasks to display in the status pane.
        /// </summary>
        public IEnumerable StatusPaneContent
        {
            get
            {
                // A fresh list is yielded on each enumeration, giving one SyncViewModel that holds
                // the import command and the global Sync All command.
                List<SyncMenuItemViewModel> syncCommands = new List<SyncMenuItemViewModel>();
                syncCommands.Add(new SyncMenuItemViewModel(SyncCommand, FsdsStrings.ImportFiles, SyncMenuItemImageType.ImportFile));
                // The last argument is passed as a literal string and is not localized.
                syncCommands.Add(new SyncMenuItemViewModel(ApplicationCommands.SyncAllCommand, Language.SyncAll, SyncMenuItemImageType.ExecuteSync, "Sync All"));
                yield return new SyncViewModel(syncCommands);
            }
        }

        /// <summary>
        ///   Gets or sets the count of new media items in the New tab
        /// </summary>
        public int FileItemsNewCount
        {
            get
            {
                return _fileItemsNewCount;
            }

            set
            {
                _fileItemsNewCount = value;
                OnPropertyChanged("FileItemsNewCount");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        ///   Gets or sets whether managed MEs are visible or not on camera
        /// </summary>
        public bool IsManagedItemsVisible
        {
            get
            {
                return _isManagedItemsVisible;
            }

            set
            {
                // Setting the same value does nothing, so no refiltering task is started.
                if (_isManagedItemsVisible != value)
                {
                    _isManagedItemsVisible = value;
                    // Filtering runs on the thread pool so the UI does not block; the change
                    // notification is raised right away, possibly before filtering ends.
                    Task task = new Task("Update Filters for Managed Items");
                    task.AddOperation(new Operation(UpdateFilters));
                    task.RunOnThreadPool();
                    OnPropertyChanged("IsManagedItemsVisible");
                }
            }
        }

        /// <summary>
        ///   Gets or sets whether only camera MEs are visible or not on camera
        /// </summary>
        public bool IsOnlyCameraItemsVisible
        {
            get
            {
                return _isOnlyCameraItemsVisible;
            }

            set
            {
                // As with managed items, only a real change starts a background refilter.
                if (_isOnlyCameraItemsVisible != value)
                {
                    _isOnlyCameraItemsVisible = value;
                    Task task = new Task("Update Filters for Camera Items");
                    task.AddOperation(new Operation(UpdateFilters));
                    task.RunOnThreadPool();
                    OnPropertyChanged("IsOnlyCameraItemsVisible");
                }
            }
        }

        #endregion

        #region Public Methods

        // Check the validity of the import path.
        public void CheckImportPath()
        {
            Controller.CheckImportPath();
        }

        #endregion

        #region Commands

        /// <summary>
        ///   Gets or sets the change Import folder command.
        /// </summary>
        public ICommand ChangeImportFolderCommand { get; internal set; }

        /// <summary>
        ///   Gets or sets the view import folder command.
        /// </summary>
        public ICommand ViewImportFolderCommand { get; internal set; }

        /// <summary>
        ///   Gets or sets the refresh service command.
        /// </summary>
        public ICommand RefreshServiceCommand { get; set; }

        /// <summary>
        ///   Gets or sets the command that toggles the visibility of managed item.
        /// </summary>
        public ICommand ToggleManagedItemVisibilityCommand { get; set; }

        #endregion

        #region Properties

        /// <summary>
        ///   Gets or sets the import folder.
        /// </summary>
        public IFolderPath ImportFolder
        {
            get
            {
                return _importFolder;
            }

            set
            {
                _importFolder = value;
                OnPropertyChanged("ImportFolder");
            }
        }

        public override bool IsTaskInProgress
        {
            get
            {
                return _isTaskInProgress;
            }
            set
            {
                // This does not requery commands itself; callers must call
                // RequeryCommandProperties for sync controls to update.
                _isTaskInProgress = value;
                OnPropertyChanged("IsTaskInProgress");
            }
        }

        public ProgressViewModel<SyncProgressController<TService>> ProgressModel { get; private set; } 
        #endregion

        #region Abstract Methods

        protected abstract void ChangeImportFolder();

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This runs before the base dispose, which still disposes the controller.
                ApplicationViewModel = null;
            }

            base.Dispose(disposing);
        }
    }

    #endregion
}
