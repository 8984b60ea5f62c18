/*
 * View model for the computer-side tab of a file-system sync feature: it holds the folder list
 * view models, the item filter commands, the memory and progress sub-models, and commands that
 * call into a ComputerFsdsController. The controller is stored in the base class's _controller
 * field and read through a casting property, so it has to be assigned before any command runs.
 * Filtering is pushed into whichever ActiveContent implements IFilterableContent, using
 * FilterString and the hide-unselected flag. Drag-and-drop is set up separately by
 * CreateDragDropHandlers, and Dispose unhooks that handler before disposing the controller and
 * sub-models.
 */
namespace CalneVio.Media.ViewModel.FileSystem
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Input;
    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities;
    using CalneVio.Common;
    using CalneVio.Common.Behaviors;
    using CalneVio.Common.Commands;
    using CalneVio.Common.Handlers;
    using CalneVio.Common.Resources;
    using CalneVio.Common.Utils;
    using CalneVio.Common.ViewModel;
    using CalneVio.Common.ViewModel.Helpers;
    using CalneVio.Media.Controllers.FileSystem;
    using CalneVio.Media.Utils;
    using Torrora.Media;
    using Torrora.Media.Sync;
    using Constants = CalneVio.Common.Resources.Language;

    /// <summary>
    /// TService is the sync service type shared by the controller, the memory model and the
    /// progress model.
    /// </summary>
    public class ComputerFsdsViewModel<TService>: FsdsMainViewModelBase<TService>, IComputerFsdsViewModel
        where TService: class, IFsdsSyncService
    {
        #region Fields (4)

        /// <summary>
        /// Currently chosen entry of FileItemFilters. The constructor starts it at the all-items
        /// entry.
        /// </summary>
        CommandViewModel _activeFileItemFilter;
        /// <summary>
        /// Starting folder for the Add Folder dialog. It is seeded from My Pictures or My Videos,
        /// then moved to the parent of the last folder chosen, and it stays null for other media
        /// sources.
        /// </summary>
        string _browseDialogLastPath;
        /// <summary>
        /// When true, only selected items are shown; UpdateFilters reads it.
        /// </summary>
        bool _hideUnselected;
        bool _isEnabled;
        bool _isOptimizationOn;
        bool _isOptimizationSupported;
        bool _serviceAvailable;
        string _serviceUnavailableReason;
        Visibility _waitCursorVisible;
        object _activeFolderContent;

        #endregion Fields

        #region Constructors (1)

        public ComputerFsdsViewModel(ApplicationContentViewModel appViewModel, IFsdsStrings languageResources, MediaSource mediaSource)
            : base(languageResources, mediaSource)
        {
            Validate.ParamNotNull(appViewModel, "appViewModel");
            ApplicationViewModel = appViewModel;
            // Only the Picture and Video sources get a default browse path. Any other source
            // leaves the dialog's initial path unset.
            if (mediaSource == MediaSource.Picture)
            {
                _browseDialogLastPath = SpecialFolders.MyPictures.OriginalPath;
            }
            else if (mediaSource == MediaSource.Video)
            {
                _browseDialogLastPath = SpecialFolders.MyVideos.OriginalPath;
            }

            ActiveView = ActiveView.Thumbnail;
            IsOptimizationSupported = true;
            ServiceAvailable = true;
            Lists = new SafeObservableCollection<FsdsListViewModel>();
            LibraryFolders = new LibraryFoldersViewModel(this);
            // The library folders view is the first content pane, and it keeps a reference back to
            // this view model.
            ActiveFolderContent = LibraryFolders;
            FileItemFilters = new ObservableCollection<CommandViewModel>();
            // Opens a folder picker. On OK it remembers where to start next time, then asks the
            // controller to add the chosen folder, turning a NotSupportedException into a warning
            // message instead of letting it escape the command.
            AddNewFolderCommand = new CommandBase(arg =>
                {
                    using (var folderBrowser = new FolderBrowserDialog())
                    {
                        folderBrowser.Description = FsdsStrings.AddFolderDescription;
                        folderBrowser.SelectedPath = _browseDialogLastPath;
                        var result = folderBrowser.ShowDialog();

                        if (result == DialogResult.OK)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(folderBrowser.SelectedPath))
                                {
                                    var fp = new FolderPath(folderBrowser.SelectedPath);
                                    _browseDialogLastPath = fp.OriginalPath;

                                    // Keeping the parent makes the next dialog open one level up:
                                    // choosing C:\Pics\Trips makes the next dialog start at
                                    // C:\Pics. A root folder has no parent and keeps itself.
                                    if (fp.Parent != null)
                                    {
                                        _browseDialogLastPath = fp.Parent.OriginalPath;
                                    }
                                }

                                // This call sits outside the empty-path check, which guards only
                                // the remembered-path update.
                                Controller.AddNewFolder(folderBrowser.SelectedPath, false);
                            }
                            catch (NotSupportedException)
                            {
                                var msg = string.Format(Constants.___FolderUnSupported);
                                Controller.DisplayAddFolderWarningMessage(msg);
                            }
                        }
                    }
                });
            // Enabled only when the parameter is a list view model, so a null or any other object
            // disables removal.
            RemoveListCommand =
                new CommandBase(
                    arg =>
                        {
                            Controller.RemoveList(arg as FsdsListViewModel);
                        },
                    arg => arg is FsdsListViewModel);
            // Keyboard variant: the parameter must be a KeyCommandParameter wrapping a list view
            // model, and KeyCommandParameter.CanExecute must also agree before removal runs.
            RemoveListKeyCommand =
                new CommandBase(
                    arg =>
                        {
                            Controller.RemoveList(arg as FsdsListViewModel);
                        },
                    arg =>
                        {
                            var keyInput = arg as KeyCommandParameter;
                            return keyInput != null &&
                                   keyInput.CommandParameter is FsdsListViewModel &&
                                   KeyCommandParameter.CanExecute(arg, false);
                        });
            MemoryModel = new MediaMemoryViewModel<TService>(FsdsStrings.FileItems);
            ProgressModel = new ProgressViewModel<Controllers.SyncProgressController<TService>>();
            // Both filter entries only set HideUnselected, whose setter reapplies the filter.
            // Index 0, the all-items entry, becomes the default.
            var allItemsFilter = new CommandViewModel(FsdsStrings.AllFileItems, new CommandBase(arg =>
                {
                    HideUnselected = false;
                }));
            var selectedItemsFilter = new CommandViewModel(FsdsStrings.SelectedFileItems, new CommandBase(arg =>
                {
                    HideUnselected = true;
                }));
            FileItemFilters.Add(allItemsFilter);
            FileItemFilters.Add(selectedItemsFilter);
            ActiveFileItemFilter = FileItemFilters[0];
        }

        #endregion Constructors

        #region Properties (20)

        /// <summary>
        /// Typed view of the base class's _controller. The as-cast returns null when the stored
        /// controller is not a ComputerFsdsController&lt;TService&gt;.
        /// </summary>
        protected ComputerFsdsController<TService> Controller
        {
            get
            {
                return _controller as ComputerFsdsController<TService>;
            }

            set
            {
                _controller = value;
            }
        }

        public CommandViewModel ActiveFileItemFilter
        {
            get
            {
                return _activeFileItemFilter;
            }

            set
            {
                _activeFileItemFilter = value;
                OnPropertyChanged("ActiveFileItemFilter");
            }
        }

        public ICommand AddNewFolderCommand { get; private set; }

        public ApplicationContentViewModel ApplicationViewModel { get; private set; }

        public ObservableCollection<CommandViewModel> FileItemFilters { get; set; }

        /// <summary>
        /// The setter raises no change notification; it only reapplies the filter to the active
        /// content.
        /// </summary>
        public bool HideUnselected
        {
            get
            {
                return _hideUnselected;
            }
            set
            {
                _hideUnselected = value;
                UpdateFilters();
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public bool IsOptimizationOn
        {
            get
            {
                return _isOptimizationOn;
            }

            set
            {
                _isOptimizationOn = value;
                OnPropertyChanged("IsOptimizationOn");
            }
        }

        public bool IsOptimizationSupported
        {
            get
            {
                return _isOptimizationSupported;
            }

            set
            {
                _isOptimizationSupported = value;
                OnPropertyChanged("IsOptimizationSupported");
            }
        }

        /// <summary>
        /// Backed by MemoryModel, so the in-progress state is stored in the memory view model
        /// rather than here.
        /// </summary>
        public override bool IsTaskInProgress
        {
            get
            {
                return MemoryModel.IsTaskInProgress;
            }

            set
            {
                MemoryModel.IsTaskInProgress = value;
                OnPropertyChanged("IsTaskInProgress");
            }
        }

        public SafeObservableCollection<FsdsListViewModel> Lists { get; set; }

        public object ActiveFolderContent
        {
            get
            {
                return _activeFolderContent;
            }

            set
            {
                // Raises a notification only when the reference actually changes.
                if (_activeFolderContent != value)
                {
                    _activeFolderContent = value;
                    OnPropertyChanged("ActiveFolderContent");
                }
            }
        }

        public LibraryFoldersViewModel LibraryFolders { get; set; }

        public MediaMemoryViewModel<TService> MemoryModel { get; private set; }

        public ICommand OptimizationOnSelectionChangedCommand { get; protected set; }

        public ProgressViewModel<Controllers.SyncProgressController<TService>> ProgressModel { get; private set; }

        public ICommand RefreshServiceCommand { get; set; }

        public ICommand RemoveListCommand { get; private set; }

        public ICommand RemoveListKeyCommand { get; private set; }

        public bool ServiceAvailable
        {
            get
            {
                return _serviceAvailable;
            }

            set
            {
                _serviceAvailable = value;
                OnPropertyChanged("ServiceAvailable");
            }
        }

        public string ServiceUnavailableReason
        {
            get
            {
                return _serviceUnavailableReason;
            }

            set
            {
                _serviceUnavailableReason = value;
                OnPropertyChanged("ServiceUnavailableReason");
            }
        }

        /// <summary>
        /// A new list is built on every enumeration. It yields one SyncViewModel that offers this
        /// feature's sync command and the application-wide Sync All command.
        /// </summary>
        public IEnumerable StatusPaneContent
        {
            get
            {
                var syncMenuOptions = new List<SyncMenuItemViewModel>
                    {
                        new SyncMenuItemViewModel(SyncCommand, FsdsStrings.SyncFileItems, SyncMenuItemImageType.File),
                        new SyncMenuItemViewModel(
                            CalneVio.Common.Commands.ApplicationCommands.SyncAllCommand,
                            Constants.SyncAll,
                            SyncMenuItemImageType.None,
                            "Sync All")
                    };
                yield return new SyncViewModel(syncMenuOptions);
            }
        }

        public Visibility WaitCursorVisible
        {
            get
            {
                return _waitCursorVisible;
            }

            set
            {
                _waitCursorVisible = value;
                OnPropertyChanged("WaitCursorVisible");
            }
        }

        #endregion Properties

        #region Properties (2)

        /// <summary>
        /// Set from outside and passed to the drop handler in CreateDragDropHandlers, so it must be
        /// assigned before that call.
        /// </summary>
        public Func<System.Windows.DragDropEffects> DropEffects
        {
            get;
            set;
        }

        public IDropTargetHandler ListsDropHandler
        {
            get;
            private set;
        }

        #endregion Properties

        #region Methods (8)

        // Public Methods (3)

        public void CreateDragDropHandlers()
        {
            // Merges the illustrations dictionary into the application resources so that
            // OnDropHandlerAttached can look up FolderDropIllustration.
            LoadDragDropResources();
            // A drop adds folders through the controller only when the payload is a sequence of
            // path strings. Paths count as folders when the folder exists on disk, and the last
            // predicate always allows a drop.
            ListsDropHandler = new FileSystemDropTargetHandler(
                new SafeFileSystemCommand(
                arg => Controller.AddNewFolders(arg as IEnumerable<string>),
                arg => arg is IEnumerable<string>,
                Language.___UnexpectedCutCopyError),
                IsPathAFolder,
                DropEffects,
                () => true);
            UnsubscribeDragDropHandlers();
            // When the handler attaches, it picks up its drop illustration from the application
            // resources.
            ListsDropHandler.Attached += OnDropHandlerAttached;
        }

        /// <summary>
        /// Returns to the all-items entry and clears the filter text. Setting ActiveFileItemFilter
        /// does not run the entry's command, so HideUnselected keeps its current value.
        /// </summary>
        public void ResetFilters()
        {
            ActiveFileItemFilter = FileItemFilters[0];
            FilterString = string.Empty;
        }

        /// <summary>
        /// Updates the selected content with current filters.
        /// </summary>
        protected override void UpdateFilters()
        {
            // When ActiveContent does not implement IFilterableContent, the call does nothing.
            var filterableContent = ActiveContent as IFilterableContent<MediaItemViewModel>;
            if (filterableContent != null)
            {
                // Each time, a new filter object is built that combines the current text with the
                // hide-unselected flag.
                filterableContent.Filter = new ComputerFsdsFilter(FilterString, _hideUnselected);
            }
        }

        // Private Methods (4)

        private bool IsPathAFolder(string path)
        {
            // Serves as the drop handler's folder test, so paths to files or to folders that do
            // not exist are rejected.
            var folderPath = new FolderPath(path);
            return folderPath.IsFolderExists;
        }

        private void LoadDragDropResources()
        {
            var dropResourcesUri =
            new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/DragDropIllustrations.xaml");
            var dragResourceDictionary = new ResourceDictionary();
            dragResourceDictionary.Source = dropResourcesUri;
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(dragResourceDictionary);
        }

        private void OnDropHandlerAttached(object sender, EventArgs e)
        {
            // Looked up by key in the dictionary merged by LoadDragDropResources. A missing
            // resource, or one that is not a FrameworkElement, leaves the illustration null.
            ListsDropHandler.DropIllustration = System.Windows.Application.Current.Resources["FolderDropIllustration"] as FrameworkElement;
            if (ListsDropHandler.DropIllustration != null)
            {
                // The illustration binds to the drop handler itself.
                ListsDropHandler.DropIllustration.DataContext = ListsDropHandler;
            }
        }

        private void UnsubscribeDragDropHandlers()
        {
            if (ListsDropHandler != null)
            {
                ListsDropHandler.Attached -= OnDropHandlerAttached;
            }
        }

        /// <summary>
        /// Clears the selected list and the drag-drop subscription before disposing the controller,
        /// memory model and progress model, then lets the base class finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SelectedList = null;
                UnsubscribeDragDropHandlers();
                _controller.Dispose();
                MemoryModel.Dispose();
                ProgressModel.Dispose();
                ApplicationViewModel = null;
            }

            base.Dispose(disposing);
        }

        #endregion Methods
    }
}
