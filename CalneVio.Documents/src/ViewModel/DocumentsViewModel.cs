/*
 * Holds the state and commands behind a WPF folder browser for the volumes of the controller's
 * current device: the volume list, the selected folder, its contents, a name filter and breadcrumb
 * back/forward history. Navigation methods record the target in the history, set SelectedPath and
 * commit the last viewed folder or drive through the controller's config helper. Changing
 * SelectedPath asks the controller to refresh and then raises the breadcrumb notifications, which
 * re-run the lazily built SelectedPathTrail. Most commands are static properties rebuilt by each
 * constructed instance and delegate to the DocumentsController. Drag and drop handlers exist only
 * after CreateDragDropHandlers runs, and that needs IsDragEnabled, DropEffects and SelectedContent
 * to be set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Behaviors;
using CalneVio.Common.Controls;
using CalneVio.Common.Events;
using CalneVio.Common.Filesystem;
using CalneVio.Common.Handlers;
using CalneVio.Common.Helpers;
using CalneVio.Common.Models;
using CalneVio.Common.Monitors;
using CalneVio.Common.Resources;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Common.ViewModel.Helpers;
using CalneVio.Documents.Controllers;
using CalneVio.Documents.Converter;
using CalneVio.Documents.Model;
using CalneVio.Documents.Utility;
using CalneVio.Documents.Properties;
using CalneVio.Services.Tasks;
using Torrora.Media.Device;
using IDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace CalneVio.Documents.ViewModel
{
    public class DocumentsViewModel : FeatureViewModelBase
    {
        private readonly BreadCrumbHistory _breadCrumbHistory;
        private readonly DocumentsController _controller;
        private readonly GallaViaBreadcrumbItemConverter _itemConverter;
        /// <summary>
        /// Caches trail items by folder path, so lookups depend on IFolderPath equality. The getter
        /// of SelectedPathTrail and its thread pool task both touch it, so every access holds
        /// _navigationItemCacheLock.
        /// </summary>
        private readonly Dictionary<IFolderPath, PathNavigationItem> _navigationItemCache;
        /// <summary>
        /// Guards only _dropFolderPath; the property notification is raised outside the lock.
        /// </summary>
        private readonly object _dropFolderPathLocker = new object();
        private readonly object _navigationItemCacheLock = new object();
        private bool _driveIsInternal;
        private IFolderPath _dropFolderPath;
        private string _filterString;
        private ObservableCollection<Predicate<UIPathItem>> _filters;
        private bool _isLoading;
        private MemoryViewModel _memoryViewModel;
        /// <summary>
        /// Holds the most recent background task that pre-builds trail items for the children of
        /// the selected folder; each enumeration of SelectedPathTrail replaces it.
        /// </summary>
        private Task _pathNavigationItemTask;
        private IFolderPath _selectedFolderPath;
        private SafeObservableCollection<UIPathItem> _selectedItems;
        private string _selectedPathTrailFriendlyString;
        private CommandViewModel<IGallaViaDriveInfo> _selectedVolumeViewModel;
        /// <summary>
        /// The commands are created before _controller is assigned. Their lambdas read _controller
        /// only when they run, so they see it once construction ends.
        /// </summary>
        public DocumentsViewModel()
        {
            LoadOverlayResources();
            CreateCommands();

            Volumes = new SafeObservableCollection<CommandViewModel<IGallaViaDriveInfo>>();
            FolderContents = new SafeObservableCollection<UIPathItem>();
            
            // The controller receives this instance after Volumes and FolderContents exist, but
            // before SelectedItems, the history, the converter and the cache are assigned.
            _controller = new DocumentsController(this);
            IsFeatureSupported = true;
            _selectedItems = new SafeObservableCollection<UIPathItem>();

            _breadCrumbHistory = new BreadCrumbHistory();
            // The converter gets IsPathInternal as a delegate, so it checks against whatever
            // Volumes holds at call time, not at construction.
            _itemConverter = new GallaViaBreadcrumbItemConverter(IsPathInternal);
			_navigationItemCache = new Dictionary<IFolderPath, PathNavigationItem>();
        }

        public ICommand DoubleClickCommand { get; private set; }
        internal ICommand DriveChangeCommand { get; set; }
        /// <summary>
        /// This and the following static commands are reassigned by every constructor, so their
        /// lambdas act on the most recently constructed instance.
        /// </summary>
        public static ICommand DeleteFromDeviceCommand { get; private set; }
        public static ICommand RefreshFoldersCommand { get; private set; }
        public static ICommand RefreshFoldersOnStartupCommand { get; private set; }
        public static ICommand RefreshDefaultDirectoryCommand { get; private set; }
        public static ICommand NewFolderCommand { get; private set; }
        public static ICommand RenameFolderItemCommand { get; private set; }
        public static ICommand OpenFolderItemCommand { get; private set; }
        public static ICommand BreadCrumbBackCommand { get; private set; }
        public static ICommand BreadCrumbNextCommand { get; private set; }
        public static ICommand CancelCutCommand { get; private set; }
        public static ICommand CutFileOrFolderCommand { get; private set; }
        public static ICommand CopyFileOrFolderCommand { get; private set; }
        public static ICommand PasteFileOrFolderCommand { get; private set; }
        public static ICommand MyGallaViaCrumbCommand { get; private set; }
        /// <summary>The breadcrumb's FormatChangedCommand: nothing in Documents reacts to its format, so none is set.</summary>
        public ICommand FormatChangedCommand { get; private set; }

        public MemoryViewModel MemoryModel
        {
            get
            {
                return _memoryViewModel;
            }
            set
            {
                _memoryViewModel = value;
                OnPropertyChanged("MemoryModel");
            }
        }

        internal DocumentsFeatureController Controller
        {
            get { return _controller; }
        }

        public SafeObservableCollection<CommandViewModel<IGallaViaDriveInfo>> Volumes { get; private set; }

        public CommandViewModel<IGallaViaDriveInfo> SelectedVolumeViewModel
        {
            get { return _selectedVolumeViewModel; }
            set
            {
                _selectedVolumeViewModel = value;
                OnPropertyChanged("SelectedVolumeViewModel");
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Reset sets this back to false.
        /// </summary>
        public Boolean IsDefaultPathAndVolumeInitialized { get; set; }

        public string SelectedPathTrailFriendlyString
        {
            get { return _selectedPathTrailFriendlyString; }
            set
            {
                _selectedPathTrailFriendlyString = value;
                OnPropertyChanged("SelectedPathTrailFriendlyString");
            }
        }

        /// <summary>
        /// An iterator, so nothing runs until the trail is enumerated, and it runs again on every
        /// enumeration. With no current device it yields nothing. With a null SelectedPath it
        /// yields only the device item. Otherwise it yields the device item and then each item of
        /// the selected item's PathToItem. SelectedPathTrailFriendlyString is set only when
        /// enumeration reaches the end.
        /// </summary>
        public IEnumerable<INavigationItem> SelectedPathTrail
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // The friendly string starts with Language.___Address, and each part is followed
                // by Language.___Backslash except the last one.
                sb.Append(Language.___Address);



                string backslash = Language.___Backslash;
                IGallaViaInfo gallaViaInfo = _controller.CurrentDevice;
                if (gallaViaInfo != null)
                {
                    var myGallaViaNavigationItem = new MyGallaViaNavigationItem(gallaViaInfo, MyGallaViaCrumbCommand, _itemConverter);
                    sb.Append(myGallaViaNavigationItem.ToString());

                    sb.Append(backslash);
                    yield return myGallaViaNavigationItem;

                    if (SelectedPath != null)
                    {
                        PathNavigationItem navigationItem;
                        try
                        {
                            bool isCached;
                            // The lock is held only for the lookup and the store. Two enumerations
                            // at once may both build an item for the same path, and the later
                            // store wins.
                            lock(_navigationItemCacheLock)
                                isCached = _navigationItemCache.TryGetValue(SelectedPath, out navigationItem);
                            if (!isCached)
                            {
                                navigationItem = new PathNavigationItem(SelectedPath, DoubleClickCommand, _itemConverter);
                                // A missing item is pre-initialized on the calling thread before
                                // it is cached, so later readers find it ready.
                                navigationItem.PreInitialize();
                                lock(_navigationItemCacheLock)
                                    _navigationItemCache[SelectedPath] = navigationItem;
                            }
                            // Create a copy of the reference to the current path so that we
                            // are not affected by a fast selected-path update.
                            // Create a copy of the original path so that when Refresh() is 
                            // called on it, the currentPath does not error out because the requested
                            // path is out-of-date with current path's lastExistingPath. If the
                            // currentPath is a copy of the SelectedPath, then it will be also be
                            // updated and remain valid.
                            IFolderPath currentPath = new FolderPath(SelectedPath.OriginalPath);
                            // Pre-fills the cache with an item for every child folder of the
                            // selected path, so opening a child finds its item already built. The
                            // work runs on the thread pool and the iterator does not wait for it.
                            _pathNavigationItemTask = new Task("PathNavigationTask");
                            _pathNavigationItemTask.AddOperation(new Operation(()=>
                            {
                                foreach (var folderPath in
                                    currentPath.GetChildren<IFolderPath>(false))
                                {
                                    var childNavigationItem = new PathNavigationItem(
                                        folderPath,
                                        DoubleClickCommand,
                                        _itemConverter);
                                    childNavigationItem.PreInitialize();
                                    lock(_navigationItemCacheLock)
                                        _navigationItemCache[folderPath] = childNavigationItem;
                                }
                            }));

                            _pathNavigationItemTask.RunOnThreadPool();
                        }
                        catch (DriveNotReadyException)
                        {
                            // The catch covers only the synchronous steps above. Child enumeration
                            // happens later inside the queued operation, outside this try.
                            yield break;
                        }


                        foreach (PathNavigationItem pathNavigationItem in navigationItem.PathToItem)
                        {
                            sb.Append(pathNavigationItem.ToString());
                            sb.Append(backslash);
                            yield return pathNavigationItem;
                        }

                        // The selected item's own text closes the friendly string, with no
                        // backslash after it.
                        sb.Append(navigationItem.ToString());

                        SelectedPathTrailFriendlyString = sb.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilt by UpdateFilters whenever FilterString is set, so bindings see a new collection
        /// rather than a changed one.
        /// </summary>
        public ObservableCollection<Predicate<UIPathItem>> Filters
        {
            get { return _filters; }
            set
            {
                _filters = value;
                OnPropertyChanged("Filters");
            }
        }

        public SafeObservableCollection<UIPathItem> FolderContents { get; private set; }

        /// <summary>The back and forward buttons are enabled while the history has an entry that way.</summary>
        public bool IsBackButtonEnabled
        {
            get { return _breadCrumbHistory.CanGoBack; }
        }

        public bool IsNextButtonEnabled
        {
            get { return _breadCrumbHistory.CanGoForward; }
        }

        public LastViewedDrive LastViewedDrive
        {
            // Read from the config helper on every get. SetLastViewedDrive raises the change
            // notification after it commits.
            get { return _controller.DocumentsConfigInfoHelper.LastViewedDrive; }
        }
        /// <summary>
        /// Called by the delete command and by the drag attach handler, which count it as empty
        /// when it returns null or no items.
        /// </summary>
        public Func<IEnumerable<IFullPath>> SelectedContent { get; set; }
        public IDropTargetHandler DropHandler { get; private set; }
        public IDragSourceHandler DragHandler { get; private set; }
        /// <summary>
        /// A null value counts as drag disabled in GetIsDropAdornerRequired, but
        /// OnDragHandlerAttached calls it directly.
        /// </summary>
        public Func<Boolean> IsDragEnabled { get; internal set; }
        public Func<DragDropEffects> DropEffects { get; internal set; }

        /// <summary>
        /// Setting the current value again does nothing. A real change refreshes through
        /// RefreshFolderData before the SelectedPath notification, so the trail and button
        /// notifications come first. A null value means the device level view.
        /// </summary>
        public IFolderPath SelectedPath
        {
            get
            {
                return _selectedFolderPath;
            }
            set
            {
                // Null to null is handled here because Equals cannot be called on a null field.
                if (_selectedFolderPath == null && value == null)
                    return;

                if ((_selectedFolderPath == null) || !_selectedFolderPath.Equals(value))
                {
                    _selectedFolderPath = value;
                    RefreshFolderData();

                    OnPropertyChanged("SelectedPath");
                }
            }
        }

        /// <summary>
        /// Accessed under a lock, so a drop handled off the UI thread reads a whole reference.
        /// </summary>
        public IFolderPath DropFolderPath
        {
            get
            {
                lock (_dropFolderPathLocker)
                {
                    return _dropFolderPath;
                }
            }
            set
            {
                lock (_dropFolderPathLocker)
                {
                    _dropFolderPath = value;
                }
                OnPropertyChanged("DropFolderPath");
            }
        }


        public SafeObservableCollection<UIPathItem> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            set
            {
                _selectedItems = value;
                OnPropertyChanged("SelectedItems");
            }
        }

        /// <summary>
        /// Set by SetLastViewedDrive. It raises no notification.
        /// </summary>
        internal Boolean IsDriveInternal
        {
            get { return _driveIsInternal; }
            set
            {
                _driveIsInternal = value;
            }
        }

        /// <summary>
        /// Setting the value rebuilds Filters even when the text has not changed. ResetFilters
        /// avoids that by assigning only when the filter is not already empty.
        /// </summary>
        public String FilterString
        {
            get { return _filterString; }
            set
            {
                _filterString = value;
                UpdateFilters();
                OnPropertyChanged("FilterString");
            }
        }

        /// <summary>
        /// OpenFolderItemCommand is assigned last because it reuses DoubleClickCommand.
        /// </summary>
        private void CreateCommands()
        {
            // Handles several kinds of argument. Files go to the controller's associated app
            // opener. Root paths take the volume-change route. Other full paths reach the
            // IFullPath overload of OnFolderChanged, which acts only on folder paths. Breadcrumb
            // items navigate to their FolderPath.
            DoubleClickCommand = new SafeFileSystemCommand(arg =>
            {
                if (arg is IFilePath)
                {
                    _controller.OpenFileInAssociatedApp(arg as IFilePath);
                }

                IFullPath fullpath = arg as IFullPath;
                if (fullpath != null)
                {
                    // Roots go through RefreshOnVolumeChanged so that the selected volume and the
                    // last viewed drive are updated along with the path.
                    if (fullpath.IsRoot)
                    {
                        // windows will refresh the drive paths, this kills the dotnet bindings, forcing new objects to be created.
                        RefreshOnVolumeChanged(arg as IFolderPath);
                    }
                    else
                    {
                        OnFolderChanged(arg as IFullPath);
                    }
                }

                PathNavigationItem path = arg as PathNavigationItem;
                if (path != null)
                {
                    OnFolderChanged(path.FolderPath);
                }
            },
            arg =>
                // Calling the doubleclick command via doubleclick does not pass in a command parameter
                // calling it with a keycommand will, so in certain cases null is valid.
                (arg is IFullPath || arg is PathNavigationItem) || KeyCommandCanExecute(true, true, arg),
            Language.___UnexpectedErrorOpeningItem);

            // Has no can-execute delegate. The device crumb clears the selection to show the
            // device view; a folder crumb navigates and reselects its volume.
            MyGallaViaCrumbCommand = new SafeFileSystemCommand(arg =>
            {
                if (arg is MyGallaViaNavigationItem)
                {
                    ShowMyGallaVia();
                }

                if (arg is PathNavigationItem)
                {
                    RefreshOnVolumeChanged(
                        (arg as PathNavigationItem).FolderPath);
                }
            },
            Language.___UnexpectedErrorChangingFolders);

            DriveChangeCommand = new SafeFileSystemCommand(arg => OnVolumeChanged(arg as CommandViewModel<IGallaViaDriveInfo>), Language.___UnexpectedErrorChangingFolders);

            DeleteFromDeviceCommand = new SafeFileSystemCommand(
            arg =>
            {
                // In the device level view there is no folder, so delete, cut and copy return
                // early.
                if (InGallaviaDriveView())
                {
                    return;
                }

                _controller.DeleteDeviceFilesPrompt(SelectedContent());
            },
            arg => KeyCommandParameter.CanExecute(arg, true),
            Language.___UnexpectedErrorDeletingFromDevice);

            // Unlike the startup command, this calls the controller without the try/catch in
            // RefreshFolderData. Failures reach the SafeFileSystemCommand wrapper, which is given
            // the refresh error text.
            RefreshFoldersCommand = new SafeFileSystemCommand(
            arg =>
            {
                _controller.RefreshFolderData();
                UpdateSelectedPathTrail();
            },
            arg => _controller.IsEnabled,
            Language.___UnexpectedErrorRefresh);

            RefreshFoldersOnStartupCommand = new CommandBase(
            arg => RefreshFolderData(),
            arg => _controller.IsEnabled);

            RefreshDefaultDirectoryCommand = new CommandBase(
            arg => InitializeDefaultPathAndVolume(),
            arg => _controller.IsEnabled);

            NewFolderCommand = new SafeFileSystemCommand(arg => _controller.CreateNewFolder(), Language.___UnexpectedErrorCreatingFolder);
            RenameFolderItemCommand = new SafeFileSystemCommand(arg => _controller.RenameFolderItem(arg as UIPathItem), Language.___UnexpectedErrorRenamingFolder);

            CancelCutCommand = new SafeFileSystemCommand(
            arg => _controller.OnCancelCut(),
            arg => KeyCommandParameter.CanExecute(arg, true),
            Language.___UnexpectedErrorCancelingCut);

            CutFileOrFolderCommand = new SafeFileSystemCommand(
            arg =>
            {
                if (InGallaviaDriveView())
                {
                    return;
                }

                _controller.OnFilesCut();
            },
            arg => KeyCommandParameter.CanExecute(arg, true),
            Language.___UnexpectedCutCopyError);

            CopyFileOrFolderCommand = new SafeFileSystemCommand(
            arg =>
            {
                if (InGallaviaDriveView())
                {
                    return;
                }

                _controller.OnFilesCopy();
            },
            arg => KeyCommandParameter.CanExecute(arg, true),
            Language.___UnexpectedCutCopyError);

            // Paste runs only when the key parameter allows it and the controller reports that
            // something can be pasted. The target is the argument when it is an IFolderPath,
            // otherwise null.
            PasteFileOrFolderCommand = new SafeFileSystemCommand(
            arg => _controller.OnPaste(arg as IFolderPath),
            arg => KeyCommandParameter.CanExecute(arg, true) && _controller.IsPasteEnabled(),
            Language.___UnexpectedCutCopyError);

            BreadCrumbBackCommand = new SafeFileSystemCommand(
            arg => BreadCrumbGoBack(),
            arg => KeyCommandCanExecute(_breadCrumbHistory.CanGoBack, false, arg),
            Language.___UnexpectedErrorChangingFolders);

            BreadCrumbNextCommand = new SafeFileSystemCommand(
            arg => BreadCrumbGoForward(),
            arg => KeyCommandCanExecute(_breadCrumbHistory.CanGoForward, false, arg),
            Language.___UnexpectedErrorChangingFolders);

            OpenFolderItemCommand = DoubleClickCommand;
        }

        /// <summary>
        /// Combines the view model state with an optional KeyCommandParameter. With no such
        /// parameter, the state alone decides. For example, for the back command with history
        /// behind it, a null arg gives true. When a parameter exists and requiresKeyCommandParam is
        /// true, its CommandParameter must be non-null, and KeyCommandParameter.CanExecute(arg,
        /// false) must also pass.
        /// </summary>
        private Boolean KeyCommandCanExecute(Boolean isViewModelStateAppropriate, Boolean requiresKeyCommandParam, Object arg)
        {
            KeyCommandParameter param = arg as KeyCommandParameter;

            var keyCommandParameterExists = param != null;
            // If the command parameter is explicitly null, it should not execute regardless of the state of what the KeyCommandParameter
            // is mapped to.
            var isKeyCommandParameterCommandParameterNotExplicitlyNull = requiresKeyCommandParam 
                ? keyCommandParameterExists && param.CommandParameter != null
                : true;

            return isViewModelStateAppropriate && (!keyCommandParameterExists || 
                    isKeyCommandParameterCommandParameterNotExplicitlyNull && 
                    KeyCommandParameter.CanExecute(arg, false));
        }

        private Boolean InGallaviaDriveView()
        {
            return SelectedPath == null;
        }

        /// <summary>
        /// The device view is recorded in the history as null, so back and forward can return to
        /// it. The explicit trail update covers the case where SelectedPath was already null and
        /// the setter returned early.
        /// </summary>
        private void ShowMyGallaVia()
        {
            SelectedPath = null;
            _breadCrumbHistory.AddToBreadCrumbHistory(null);
            UpdateSelectedPathTrail();
        }

        /// <summary>
        /// The predicate reads _filterString each time it is evaluated, not a copy taken when it
        /// was built. The match ignores case: a filter of "Doc" passes an item named "mydocs.txt".
        /// A null or empty filter passes every item.
        /// </summary>
        private void UpdateFilters()
        {
            ObservableCollection<Predicate<UIPathItem>> filters = new ObservableCollection<Predicate<UIPathItem>>();

            filters.Add(
                (i) => string.IsNullOrEmpty(this._filterString) || 
                    i.Name.ToLowerInvariant().Contains(
                        this._filterString.ToLowerInvariant()));

            Filters = filters;
        }

        /// <summary>
        /// A drop adorner is needed unless dragging is enabled. A missing IsDragEnabled delegate
        /// counts as not enabled.
        /// </summary>
        public Boolean GetIsDropAdornerRequired()
        {
            if (IsDragEnabled == null)
                return true;

            return !IsDragEnabled();
        }

        /// <summary>
        /// DropEffects and IsDragEnabled are passed as they are when this runs, so they must be set
        /// before it is called. Each call merges the drag/drop resource dictionary into the
        /// application resources again.
        /// </summary>
        internal void CreateDragDropHandlers()
        {
            LoadDragDropResources();
            DropHandler = new FileSystemDropTargetHandler(new SafeFileSystemCommand(
                arg => _controller.OnFilesDropped(arg as IEnumerable<string>),
                arg => arg is IEnumerable<string>,
                Language.___UnexpectedCutCopyError),
                null,
                DropEffects,
                GetIsDropAdornerRequired);

            DragHandler = new FileSystemDragSourceHandler(
                new SafeFileSystemFunc<IDataObject>(() => _controller.OnFilesDragged(),
                Language.___UnexpectedCutCopyError),
                IsDragEnabled);

            // Removing before adding keeps the new handlers from having the attach methods hooked
            // twice.
            UnsubscribeDragDropHandlers();
            SubscribeDragDropHandlers();
        }

        private void SubscribeDragDropHandlers()
        {
            DropHandler.Attached += OnDropHandlerAttached;
            DragHandler.Attached += OnDragHandlerAttached;
        }

        private void UnsubscribeDragDropHandlers()
        {
            if (DropHandler != null)
            {
                DropHandler.Attached -= OnDropHandlerAttached;
            }

            if (DragHandler != null)
            {
                DragHandler.Attached -= OnDragHandlerAttached;
            }
        }


        /// <summary>
        /// True when any internal volume in Volumes has a media root equal to the root of
        /// folderPath. folderPath must also be an IFullPath for the cast. A drive that is not ready
        /// gives false.
        /// </summary>
        private Boolean IsPathInternal(IFolderPath folderPath)
        {
            try
            {
                return Volumes.Select(wrappedVolume => wrappedVolume.MetadataAsT).Any(
                    volume => volume.Internal
                        && ((IFullPath)folderPath).RootFolderPath.Equals(volume.RootFolderPathForMedia));
            }
            catch (DriveNotReadyException)
            {
                return false;
            }
        }

        private void LoadDragDropResources()
        {
            var drawingImage = new ResourceDictionary()
            {
                Source = new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/DragDropIllustrations.xaml")
            };

            // Merging into Application.Current makes the illustration keys findable through
            // Application.Current.Resources. This needs a running WPF Application.
            Application.Current.Resources.MergedDictionaries.Add(drawingImage);
        }

        private void LoadOverlayResources()
        {
            var drawingImage = new ResourceDictionary()
            {
                Source = new Uri("pack://application:,,,/CalneVio.Documents;Component/Resources/CopyInProgressOverlay.xaml")
            };

            Application.Current.Resources.MergedDictionaries.Add(drawingImage);
        }

        private void OnDropHandlerAttached(object sender, EventArgs e)
        {
            SetDropIllustration();
        }

        private void SetDropIllustration()
        {
            // The element is looked up by key each time the handler attaches. It gets the handler
            // as its DataContext so that it can bind to the drop state.
            DropHandler.DropIllustration = Application.Current.Resources["FolderDropIllustration"] as FrameworkElement;
            if (DropHandler.DropIllustration != null)
            {
                DropHandler.DropIllustration.DataContext = DropHandler;
            }
        }

        /// <summary>
        /// When dragging is enabled and something is selected, the selection becomes the drag
        /// source and the folder drag illustration is shown. With an empty or null selection the
        /// illustration is cleared and the previous DragSource is left as it was.
        /// </summary>
        private void OnDragHandlerAttached(object sender, EventArgs e)
        {
            if (IsDragEnabled())
            {
                var content = SelectedContent();
                if((content == null) || (content.Count() == 0))
                {
                    DragHandler.DragIllustration = null;
                    return;
                }
                DragHandler.DragSource = content;
                DragHandler.DragIllustration = Application.Current.Resources["FolderDragIllustration"] as FrameworkElement;
                if (DragHandler.DragIllustration != null)
                {
                    DragHandler.DragIllustration.DataContext = DragHandler;
                }
            }
            else
            {
                DragHandler.DragIllustration = null;
            }
        }

        /// <summary>
        /// Any exception from the controller is turned into a status message. In that case the
        /// trail and button notifications are skipped.
        /// </summary>
        internal void RefreshFolderData()
        {
            try
            {
                _controller.RefreshFolderData();
                UpdateSelectedPathTrail();
            }
            catch (Exception)
            {
                _controller.ShowUnexpectedErrorStatusMessage(Language.___UnexpectedErrorInitializing);
            }
        }

        internal void InitializeDefaultPathAndVolume()
        {
            try
            {
                _controller.InitializeDefaultPathAndVolume();
            }
            catch (Exception)
            {
                _controller.ShowUnexpectedErrorStatusMessage(Language.___UnexpectedErrorInitializing);
            }
        }

        /// <summary>
        /// Raising SelectedPathTrail makes bindings enumerate the iterator again, which rebuilds
        /// the trail and the friendly string.
        /// </summary>
        internal void UpdateSelectedPathTrail()
        {
            OnPropertyChanged("SelectedPathTrail");
            OnPropertyChanged("IsBackButtonEnabled");
            OnPropertyChanged("IsNextButtonEnabled");
        }

        /// <summary>
        /// Navigating through history adds no entry, so the entries ahead stay for the next button.
        /// A null result means the device view; BreadcrumbDriveUpdate skips it and SelectedPath
        /// becomes null.
        /// </summary>
        internal void BreadCrumbGoBack()
        {
            IFolderPath folderPath = _breadCrumbHistory.GetPreviousBreadCrumbPath();
            BreadcrumbDriveUpdate(folderPath);
            SelectedPath = folderPath;
        }

        internal void BreadCrumbGoForward()
        {
            IFolderPath folderPath = _breadCrumbHistory.GetNextBreadCrumbPath();
            BreadcrumbDriveUpdate(folderPath);
            SelectedPath = folderPath;
        }

        private void OnFolderChanged(IFullPath path)
        {
            // Some event handlers (ItemDoubleClickBehavior, DataGridEnterKeyBehavior, DataGridBackSpaceKeyBehavior) are
            // using droppable path arguments. Since droppable path could be a folder, we've to check first if path supplied
            // is a folder path or something else is passed and handle.
            if (path is IFolderPath)
                OnFolderChanged(path as IFolderPath);
        }

        /// <summary>
        /// Clears the filter, records the folder in the history and selects it, then commits the
        /// folder as the last viewed one. For example, a volume root has no Parent and is stored as
        /// an empty string.
        /// </summary>
        internal void OnFolderChanged(IFolderPath folderPath)
        {
            ResetFilters();

            _breadCrumbHistory.AddToBreadCrumbHistory(folderPath);
            SelectedPath = folderPath;

            // String.Empty/null indicates Device Root
            String lastViewedFolder = folderPath.Parent != null ? folderPath.PathRelativeToRoot : String.Empty;

            _controller.DocumentsConfigInfoHelper.CommitLastViewedFolder(lastViewedFolder);
        }

        /// <summary>
        /// Works like OnFolderChanged but keeps the filter. It then selects the first volume whose
        /// documents folder is on the same volume as the path. If the controller reports a drive
        /// change there, OnVolumeChanged navigates again to that volume's media root, which adds a
        /// second history entry.
        /// </summary>
        internal void RefreshOnVolumeChanged(IFolderPath folderPath)
        {
            _breadCrumbHistory.AddToBreadCrumbHistory(folderPath);
            SelectedPath = folderPath;

            // String.Empty/null indicates Device Root
            String lastViewedFolder = folderPath.Parent != null ? folderPath.PathRelativeToRoot : String.Empty;

            _controller.DocumentsConfigInfoHelper.CommitLastViewedFolder(lastViewedFolder);

            foreach (var volume in Volumes)
            {
                if (volume.MetadataAsT.MediaPaths.DocumentsFolderPath.Volume.Equals(folderPath.Volume))
                {
                    OnVolumeChanged(volume);
                    SelectedVolumeViewModel = volume;
                    return;
                }
            }
        }

        /// <summary>
        /// Keeps the volume selection and the last viewed drive in step with a folder reached
        /// through history. Unlike OnVolumeChanged, it never navigates.
        /// </summary>
        private void BreadcrumbDriveUpdate(IFolderPath folderPath)
        {
            if (folderPath == null)
            {
                return;
            }
            foreach (var volume in Volumes)
            {
                if (volume.MetadataAsT.MediaPaths.DocumentsFolderPath.Volume.Equals(folderPath.Volume))
                {
                    // The controller is asked whether the drive changes before SetLastViewedDrive
                    // commits the new drive below.
                    bool driveWillBeChanged = _controller.IsDriveChanging(volume.MetadataAsT);

                    SetLastViewedDrive(volume);

                    // Only reset the filter if the drive will be changed.
                    // We want to maintain the filter if the user clicked a breadcrumb
                    // on the same volume. The user may want to use the breadcrumb like a filter.
                    if (driveWillBeChanged)
                    {
                        ResetFilters();
                    }

                    SelectedVolumeViewModel = volume;
                    return;
                }
            }
        }

        /// <summary>
        /// Always commits the drive. It navigates to the volume's media root only when the
        /// controller reports that the drive is changing, so choosing the current drive again keeps
        /// the current folder.
        /// </summary>
        internal void OnVolumeChanged(CommandViewModel<IGallaViaDriveInfo> commandViewModel)
        {
            bool driveIsChanging = _controller.IsDriveChanging(commandViewModel.MetadataAsT);

            SetLastViewedDrive(commandViewModel);

            if (driveIsChanging)
            {
                OnFolderChanged(commandViewModel.MetadataAsT.MediaPaths.MediaVolumeRootPath);
            }
        }

        private void SetLastViewedDrive(CommandViewModel<IGallaViaDriveInfo> commandViewModel)
        {
            // The internal flag of the volume decides both IsDriveInternal and the stored
            // LastViewedDrive value.
            if (commandViewModel.MetadataAsT.Internal)
            {
                IsDriveInternal = true;
                _controller.DocumentsConfigInfoHelper.CommitLastViewedDrive(LastViewedDrive.Internal);
            }
            else
            {
                IsDriveInternal = false;
                _controller.DocumentsConfigInfoHelper.CommitLastViewedDrive(LastViewedDrive.External);
            }
            OnPropertyChanged("LastViewedDrive");
        }

        public override IEnumerable GetStatusPaneContent()
        {
            return StatusBarContent;
        }

        /// <summary>
        /// Assigns only when a filter is set, so Filters is not rebuilt and no notifications fire
        /// when it is already empty.
        /// </summary>
        public void ResetFilters()
        {
            if (!String.IsNullOrEmpty(FilterString))
            {
                FilterString = String.Empty;
            }
        }

        public void ClearBreadCrumbHistory()
        {
            _breadCrumbHistory.ClearBreadCrumbHistroy();
        }

        /// <summary>
        /// Detaches the drag/drop handlers before Reset clears the state, then lets the base class
        /// dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            UnsubscribeDragDropHandlers();
            Reset();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Setting SelectedPath to null triggers a controller refresh when a folder was selected.
        /// The cache is cleared under its lock because a background prefill task may still be
        /// writing to it.
        /// </summary>
        public void Reset()
        {
            Volumes.Clear();
            ClearBreadCrumbHistory();
            IsDefaultPathAndVolumeInitialized = false;
            SelectedPath = null;
            lock(_navigationItemCacheLock)
                _navigationItemCache.Clear();
            ResetFilters();
        }
    }
}
