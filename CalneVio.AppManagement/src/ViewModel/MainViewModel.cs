/*
 * Runs the application-management panel for the current device. It listens to device-change and
 * device-attribute events from the event aggregator and decides whether the device supports
 * loader-based application management. It hands the loading of the application tree to an
 * AppManagementTreeListViewModel, which reports back through two delegates: one updates the memory
 * bar and the other rebuilds the pending-action list that gates the sync command. Column widths
 * for both lists are restored from user configuration when the saved main-window width matches the
 * current one, and are written back on application exit. Importing files runs as a thread-pool
 * task whose busy flags are set beforehand and cleared in completion or exception callbacks that
 * update the UI through the dispatcher.
 */
using Microsoft.Practices.Unity;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;

using CalneVio.Common.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using CalneVio.AppManagement.View;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Device;
using CalneVio.AppManagement.Resources;
using CalneVio.Services.Tasks;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.SoftwareLoading;
using Torrora.Common.Utilities;
using CalneVio.Services.Configuration;
using static CalneVio.Common.Commands.InternalCommands;
using CalneVio.Services;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using DLGBOX=CalneVio.Common.Dialogs;
using Microsoft.Win32;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Threading;
using CalneVio.Services.Logging;
using System.Security.Permissions;
namespace CalneVio.AppManagement.ViewModel
{
    /// <summary>
    /// Panel view model that also acts as an IDeviceClient; of that interface's members, only the
    /// context-string lookup is implemented here.
    /// </summary>
    public class MainViewModel : ApplicationContentViewModel, IDeviceClient
    {

        #region Variables

        private IEventAggregator _eventAggregator;

        /// <summary>
        /// The service persists configuration to storage, while the manager loads or creates
        /// sections and settings and commits changes before the service saves them.
        /// </summary>
        private ConfigurationService _configurationService;
        private ConfigurationManager _configurationManager;
        /// <summary>
        /// The UI preference section lives under the user configuration, and the two list-view
        /// sections are its children, so RestoreUI must create this one first.
        /// </summary>
        private ConfigurationSection _uiPreferenceSettingsSection;
        private ConfigurationSection _appTreeListViewSettingsSection;
        private ConfigurationSection _pendingActionListViewSettings;
        /// <summary>
        /// These setting handles stay null when RestoreUI skips the column settings because the
        /// window width changed; SaveUI then creates them on demand.
        /// </summary>
        private ConfigurationSetting _mainWinWidth = null;
        private ConfigurationSetting _columnTreeListViewName = null;
        private ConfigurationSetting _columnTreeListViewVersion = null;
        private ConfigurationSetting _columnTreeListViewSize = null;
        private ConfigurationSetting _columnTreeListViewStatus = null;
        private ConfigurationSetting _columnTreeListViewAction = null;
        private ConfigurationSetting _columnPendingListViewName = null;
        private ConfigurationSetting _columnPendingListViewVersion = null;
        private ConfigurationSetting _columnPendingListViewSize = null;
        private ConfigurationSetting _columnPendingListViewAction = null;           

        /// <summary>
        /// True when the device is online and supports Bus transport. UpdateView compares it with a
        /// freshly computed value to decide whether a reload is needed.
        /// </summary>
        private bool _deviceStateValid;                 // Device is online
        /// <summary>
        /// Cleared on a device change or while the panel is disabled. Together with
        /// _deviceStateValid, it lets UpdateView skip reloading an unchanged device.
        /// </summary>
        private bool _viewValid;                        // The currently displayed information is valid
        /// <summary>
        /// Reused as StatusMessage each time the device goes offline, so a single prompt instance
        /// is shared.
        /// </summary>
        private StatusMessageViewModel _connectDeviceMessage;
        private Object _statusMessageViewModel;

        private bool _enabled;                          // True if this panel is active

        /// <summary>
        /// Backing fields for the pending-action list columns. The setters replace zero with a
        /// default width.
        /// </summary>
        private int _widthName;
        private int _widthVersion;
        private int _widthSize;
        private int _widthPendingAction;

        /// <summary>
        /// Working list that UpdatePendingActions fills before copying into PendingActions. Each
        /// clear empties both lists together.
        /// </summary>
        private ObservableCollection<PendingAction> _pendingActions;
        private bool _showSummary;
        /// <summary>
        /// A plain field with no change notification of its own; code that changes it raises
        /// ShowMemoryStatus itself.
        /// </summary>
        public bool ShowMemory = false;
        private bool _isDeviceSupported;


        #endregion


        #region Events

        /// <summary>
        /// Returns true and sets v only for BackupRestoreWarning. For any other id it returns false
        /// and leaves v unchanged.
        /// </summary>
        bool IDeviceClient.LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            switch (id)
            {
                case DeviceClientOperationContextString.BackupRestoreWarning:
                    v = "Warning: If you are not in Mass Storage Mode, your on-board device memory is not backed up or restored.";
                    break;
                default:
                    return false;
            }
            return true;
        }

        #endregion

        #region Abstract Interface

        public string Name { get { return "AppManagement"; } }
        public string Status { get { return "Doing something"; } }

        /// <summary>
        /// The unity container for dependency injection.
        /// </summary>
        public IUnityContainer UnityContainer { get; set; }

        #endregion

        public CommandBase SyncApplicationsCommand { get; private set; }
        public CommandBase ImportFilesCommand { get; private set; }     
        public CommandBase ExpandCommand { get; set; }       

        /// <summary>
        /// The standard ICommand callbacks - Constructor
        /// </summary>
        public MainViewModel()
        {
            // No device is known yet, so the panel starts by showing the connect-device prompt.
            _connectDeviceMessage = new StatusMessageViewModel() { ShowProgressBar = false, ShowConnectDeviceImage = true };
            StatusMessage = _connectDeviceMessage;

            // Every Resolve call below depends on this container, so it must be assigned first.
            UnityContainer = AppManagementApplication.Resolver;

            Language.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            _configurationService = UnityContainer.Resolve<ConfigurationService>();
            _configurationManager = UnityContainer.Resolve<ConfigurationManager>();

            _eventAggregator = UnityContainer.Resolve<IEventAggregator>();

            // Subscribing with ThreadOption.UIThread makes both handlers run on the UI thread, so
            // they can set bound properties and show dialogs directly.
            _eventAggregator.GetEvent<CurrentDeviceChangeEvent>().Subscribe(CurrentDeviceChangedEventHandler,  ThreadOption.UIThread);
            _eventAggregator.GetEvent<DeviceAttributesChangedEvent>().Subscribe(DeviceAttributesChangedEventHandler, ThreadOption.UIThread);

            // Hooks this panel into the application-wide exit commands: one can veto the exit and
            // the other saves state.
            DelegateCommand<QueryApplicationExitData> queryExit = new DelegateCommand<QueryApplicationExitData>(OnQueryApplicationExit);
            QueryApplicationExit.RegisterCommand(queryExit);

            DelegateCommand<bool> applicationExit = new DelegateCommand<bool>(OnApplicationExit);
            ApplicationExit.RegisterCommand(applicationExit);

            AppManagementTreeListViewModel = new AppManagementTreeListViewModel(this);
            // These delegates are the only route by which the tree view model reports memory and
            // pending-action changes back to this class.
            AppManagementTreeListViewModel.UpdateMemoryBarDelegate = new UpdateMemoryBar(UpdateMemoryBar);
            AppManagementTreeListViewModel.UpdatePendingActionsDelegate = new UpdatePendingActions(UpdatePendingActions);
            AppManagementTreeListView = new AppManagementTreeListView(AppManagementTreeListViewModel); //The Line above must be executed firstly.

            MemoryBarViewModel = new MemoryBarViewModel();
            MemoryBarView = new MemoryBarView(MemoryBarViewModel);

            // Starts on the first entry that AppFilter yields.
            CurrentFilter = Language.AppViewAll;

            _pendingActions = new ObservableCollection<PendingAction>();
            PendingActions = new ObservableCollection<PendingAction>();

            _deviceStateValid = false;

            _enabled = false;
            _viewValid = false;

            _showSummary = true;
                     
            //Command
            SyncApplicationsCommand = new CommandBase((p) => { SyncApplications(); }, (p) => { return SyncApplicationsCanExecute(); });
            ImportFilesCommand = new CommandBase((p) => { ImportFiles(); }, (p) => { return ImportFilesCanExecute(); });
            ExpandCommand = new CommandBase((p) => { Expand(); });

            // Starts true, so the panel counts as supported until UpdateView examines a real
            // device's capabilities.
            IsDeviceSupported = true;

            // Runs last because it writes widths into AppManagementTreeListViewModel and reads
            // Application.Current.MainWindow.Width without checking for null, so the main window
            // must already exist.
            RestoreUI();
        }

        /// <summary>
        /// Invoked when the QueryApplicationExit is call.
        /// </summary>
        /// <param name="e"></param>
        private void OnQueryApplicationExit(QueryApplicationExitData e)
        {
            // Another handler has already cancelled the exit, so there is nothing to ask.
            if (e.Cancel == true)
                return;
            if (PendingActions != null && PendingActions.Count > 0)
                {
                    // A non-interactive exit goes ahead even with pending actions, because no
                    // dialog can be shown.
                    if (!e.IsInteractive)
                    {
                        return;
                    }

                    LogService.Logger.InfoFormat("Cancel Application exit due to pending actions");

                    // Answering Yes lets the exit continue; answering No cancels it.
                    if (MessageDialogBox.ShowMessage(Language.ApplicationName, Language.AppPendingActionAvailableHeader, Language.AppPendingActionAvailableDes, MessageBoxImage.Exclamation, MessageBoxButton.YesNo) == MessageBoxResult.No)
                        e.Cancel = true;
                }
        }

        /// <summary>
        /// Invoked when the ApplicationExit is call.
        /// </summary>
        /// <param name="result"></param>
        private void OnApplicationExit(bool result)
        {
            // Stops a running loader operation before the column widths are saved.
            if (AppManagementTreeListViewModel.InProgress && AppManagementTreeListViewModel.LoaderClient != null)
            {
                AppManagementTreeListViewModel.LoaderClient.CancelOperation();
            }

            SaveUI();
        }

        /// <summary>
        /// Scales the four pending-list columns in proportion so they fill totalWidth minus 16.
        /// Example: widths 252/80/80/160 (sum 572) with totalWidth 716 give width 700, so
        /// PendingAction becomes 160*700/572 = 195, Size becomes 97, Version becomes 97, and Name
        /// becomes 700-97-97-195 = 311.
        /// </summary>
        public void StretchColumns(double totalWidth)
        {
            if (Double.IsNaN(totalWidth))
            {
                return;
            }
            // The cast truncates any fraction. A result of zero or less leaves the widths
            // unchanged.
            int width = (int)totalWidth - 16;
            if (width <= 0)
            {
                return;
            }
            // The old sum is captured first, because every assignment below changes the properties
            // it is built from.
            int oldSum = (WidthName + WidthVersion + WidthSize + WidthPendingAction);
            WidthPendingAction = (WidthPendingAction * width) / oldSum;
            WidthSize = (WidthSize * width) / oldSum;
            WidthVersion = (WidthVersion * width) / oldSum;
            // Name takes whatever the integer divisions leave over, so the four widths always add
            // up to exactly width, unless a setter swaps a zero for its default.
            WidthName = width - WidthVersion - WidthSize - WidthPendingAction;
        }


        /// <summary>
        /// Loads or creates the configuration sections. The saved column widths are applied only
        /// when the stored window width equals the current one; otherwise, or if reading throws,
        /// the hard-coded defaults are used.
        /// </summary>
        private void RestoreUI()
        {
            _uiPreferenceSettingsSection = _configurationManager.LoadOrCreateConfigurationSection(_configurationManager.UserConfiguration, "UIPreferenceSettingsSection");
            _appTreeListViewSettingsSection = _configurationManager.LoadOrCreateConfigurationSection(_uiPreferenceSettingsSection, "AppTreeListViewSettings");
            _pendingActionListViewSettings = _configurationManager.LoadOrCreateConfigurationSection(_uiPreferenceSettingsSection, "PendingActionListViewSettings");


            // On first run this stores 0, which never matches a real window width, so the defaults
            // are applied.
            _mainWinWidth = _configurationManager.LoadOrCreateConfigurationSetting<int>(_uiPreferenceSettingsSection, "MainWinWidth", 0);

            int winWidth = _mainWinWidth.GetValue<int>(0);
            // Truncated to int in the same way SaveUI truncates when storing, so that an unchanged
            // window compares equal.
            int currentWidth = (int)(Application.Current.MainWindow.Width);
            if (winWidth == currentWidth)
            {
                _columnTreeListViewName = _configurationManager.LoadOrCreateConfigurationSetting<int>(_appTreeListViewSettingsSection, "Name", 252);
                _columnTreeListViewVersion = _configurationManager.LoadOrCreateConfigurationSetting<int>(_appTreeListViewSettingsSection, "Version", 80);
                _columnTreeListViewSize = _configurationManager.LoadOrCreateConfigurationSetting<int>(_appTreeListViewSettingsSection, "Size", 80);
                _columnTreeListViewStatus = _configurationManager.LoadOrCreateConfigurationSetting<int>(_appTreeListViewSettingsSection, "Status", 100);
                _columnTreeListViewAction = _configurationManager.LoadOrCreateConfigurationSetting<int>(_appTreeListViewSettingsSection, "Action", 80);

                _columnPendingListViewName = _configurationManager.LoadOrCreateConfigurationSetting<int>(_pendingActionListViewSettings, "Name", 252);
                _columnPendingListViewVersion = _configurationManager.LoadOrCreateConfigurationSetting<int>(_pendingActionListViewSettings, "Version", 80);
                _columnPendingListViewSize = _configurationManager.LoadOrCreateConfigurationSetting<int>(_pendingActionListViewSettings, "Size", 80);
                _columnPendingListViewAction = _configurationManager.LoadOrCreateConfigurationSetting<int>(_pendingActionListViewSettings, "PendingAction", 160);

                try
                {
                    AppManagementTreeListViewModel.WidthName = _columnTreeListViewName.GetValue<int>(252);
                    AppManagementTreeListViewModel.WidthVersion = _columnTreeListViewVersion.GetValue<int>(80);
                    AppManagementTreeListViewModel.WidthSize = _columnTreeListViewSize.GetValue<int>(80);
                    AppManagementTreeListViewModel.WidthStatus = _columnTreeListViewStatus.GetValue<int>(100);
                    AppManagementTreeListViewModel.WidthAction = _columnTreeListViewAction.GetValue<int>(80);

                    WidthName = _columnPendingListViewName.GetValue<int>(252);
                    WidthVersion = _columnPendingListViewVersion.GetValue<int>(80);
                    WidthSize = _columnPendingListViewSize.GetValue<int>(80);
                    WidthPendingAction = _columnPendingListViewAction.GetValue<int>(160);
                    // Set only after all nine widths are applied. If an exception leaves it false,
                    // the fallback block below overwrites any widths that were partly applied.
                    RestoredUISettings = true;
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("RestoreUI exception", e);
                }
             }
            // Reached when the window width changed, the read failed, or nothing has been restored
            // yet.
            if (!RestoredUISettings)
            {
                AppManagementTreeListViewModel.WidthName = 252;
                AppManagementTreeListViewModel.WidthVersion = 80;
                AppManagementTreeListViewModel.WidthSize = 80;
                AppManagementTreeListViewModel.WidthStatus = 100;
                AppManagementTreeListViewModel.WidthAction = 80;

                WidthName = 252;
                WidthVersion = 80;
                WidthSize = 80;
                WidthPendingAction = 160;
            }
        }


        /// <summary>
        /// Invoked when the ApplicationExit is call.
        /// </summary>
        public void SaveUI()
        {
            // Writes the window width and all nine column widths, then commits and saves. Any
            // exception is logged rather than rethrown, so application exit is not blocked.
            try
            {
                // Without a main window there is no width to record, so nothing is saved.
                if (Application.Current.MainWindow == null)
                    return;

                if (_mainWinWidth != null)
                {
                        _mainWinWidth.SetValue<int>((int)(Application.Current.MainWindow.Width));  
                }

                // Each setting is created only if RestoreUI did not load it. The default passed at
                // creation is immediately overwritten by SetValue, so it does not matter.
                if (_columnTreeListViewName == null)
                {
                        _columnTreeListViewName = _configurationManager.LoadOrCreateConfigurationSetting<int>(_appTreeListViewSettingsSection, "Name", 252);
                } 
                _columnTreeListViewName.SetValue<int>(AppManagementTreeListViewModel.WidthName);

                if (_columnTreeListViewVersion == null)
                {
                    _columnTreeListViewVersion = _configurationManager.LoadOrCreateConfigurationSetting<int>(_appTreeListViewSettingsSection, "Version",80);
                } 

                _columnTreeListViewVersion.SetValue<int>(AppManagementTreeListViewModel.WidthVersion);


                if (_columnTreeListViewSize == null)
                {
                    _columnTreeListViewSize = _configurationManager.LoadOrCreateConfigurationSetting<int>(_appTreeListViewSettingsSection, "Size", 60);
                }

                _columnTreeListViewSize.SetValue<int>(AppManagementTreeListViewModel.WidthSize);

                if (_columnTreeListViewStatus == null)
                {
                    _columnTreeListViewStatus = _configurationManager.LoadOrCreateConfigurationSetting<int>(_appTreeListViewSettingsSection, "Status", 100);
                }
                _columnTreeListViewStatus.SetValue<int>(AppManagementTreeListViewModel.WidthStatus);

                if (_columnTreeListViewAction == null)
                {
                    _columnTreeListViewAction = _configurationManager.LoadOrCreateConfigurationSetting<int>(_appTreeListViewSettingsSection, "Action", 100);
                } 
                _columnTreeListViewAction.SetValue<int>(AppManagementTreeListViewModel.WidthAction);

                if (_columnPendingListViewName == null)
                {
                    _columnPendingListViewName = _configurationManager.LoadOrCreateConfigurationSetting<int>(_pendingActionListViewSettings, "Name", 310);
                }
                _columnPendingListViewName.SetValue<int>(WidthName);

                if (_columnPendingListViewVersion == null)
                {
                    _columnPendingListViewVersion = _configurationManager.LoadOrCreateConfigurationSetting<int>(_pendingActionListViewSettings, "Version",80);
                }
                _columnPendingListViewVersion.SetValue<int>(WidthVersion);

                if (_columnPendingListViewSize == null)
                {
                    _columnPendingListViewSize = _configurationManager.LoadOrCreateConfigurationSetting<int>(_pendingActionListViewSettings, "Size", 80);
                } 
                _columnPendingListViewSize.SetValue<int>(WidthSize);

                if (_columnPendingListViewAction == null)
                {
                    _columnPendingListViewAction = _configurationManager.LoadOrCreateConfigurationSetting<int>(_pendingActionListViewSettings, "PendingAction", 116);
                }
                _columnPendingListViewAction.SetValue<int>(WidthPendingAction);

                // The changes are committed to the manager first and then written out by the
                // configuration service.
                _configurationManager.Commit();
                _configurationService.SaveConfiguration();
            }
            catch (Exception e)
            {
                LogService.Logger.Error("Exception occured", e);
            }
        }

        #region Event Handler
        /// <summary>
        /// Called when the task bar is changing state - turning on/off
        /// </summary>
        /// <param name="enable">Status of the task bar on or off</param>
        public void Activate(bool enable)
        {
            // Repeated calls with the same state are ignored. Enabling runs UpdateView, which
            // loads applications if the view was left invalid.
            if (enable == _enabled)
                return;

            _enabled = enable;
            UpdateView();
        }

        public bool RestoredUISettings { get; set; }

        public int WidthName
        {
            get { return _widthName; }
            set
            {
                // A zero width is replaced with 310.
                if (value == 0 || double.IsNaN(value))
                {
                    _widthName = 310;
                }
                else
                {
                    _widthName = value;
                }
                OnPropertyChanged("WidthName");
            }
        }

        public int WidthVersion
        {
            get { return _widthVersion; }
            set
            {
                if (value == 0 || double.IsNaN(value))
                {
                    _widthVersion = 80;
                }
                else
                {
                    _widthVersion = value;
                }
                OnPropertyChanged("WidthVersion");
            }
        }

        public int WidthSize
        {
            get { return _widthSize; }
            set
            {
                if (value == 0 || double.IsNaN(value))
                {
                    _widthSize = 80;
                }
                else
                {
                    _widthSize = value;
                }
                OnPropertyChanged("WidthSize");
            }
        }

        public int WidthPendingAction
        {
            get { return _widthPendingAction; }
            set
            {
                if (value == 0 || double.IsNaN(value))
                {
                    // A zero width is replaced with 80.
                    _widthPendingAction = 80;
                }
                else
                {
                    _widthPendingAction = value;
                }
                OnPropertyChanged("WidthPendingAction");
            }
        }

        public AppManagementTreeListViewModel AppManagementTreeListViewModel { get; set; }
        public AppManagementTreeListView AppManagementTreeListView { get; set; }

        public MemoryBarViewModel MemoryBarViewModel { get; set; }
        public MemoryBarView MemoryBarView { get; set; }

        /// <summary>
        /// Three localized filter labels; the first is the initial CurrentFilter.
        /// </summary>
        public IEnumerable<String> AppFilter
        {
            get
            {
                yield return Language.AppViewAll;
                yield return Language.AppViewRequired;
                yield return Language.AppViewOptional;
            }
        }


        public ObservableCollection<PendingAction> PendingActions { get; set; }

        /// <summary>
        /// Turned on and off by Expand, which raises the change notification.
        /// </summary>
        public Visibility ShowSummary
        {
            get
            {
                if (_showSummary == true)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public string CurrentFilter
        {
            get;
            set;
        }


        public bool IsEnabled
        {
            // This has no setter, so RefreshUI raises IsEnabled to have bindings read it again
            // after the device or busy state changes.
            get { return (CurrentDevice != null) && CurrentDevice.IsOnline && !AppManagementTreeListViewModel.InProgress; }
        }

        public Visibility ShowMemoryStatus
        {
            // Hidden rather than Collapsed, so in WPF the memory bar keeps its layout space even
            // when invisible.
            get { return ShowMemory == false ? Visibility.Hidden : Visibility.Visible; }
        }
        #endregion

        #region Device events

        public IDevice CurrentDevice { get; set; }

        /// <summary>
        /// The getter recomputes from CurrentDevice. The setter ignores its value and only raises
        /// the notification, so assigning any value refreshes bindings.
        /// </summary>
        public bool IsDeviceConnected
        {
            get
            {
                return ((CurrentDevice != null) && CurrentDevice.IsOnline);
            }
            set
            {
                OnPropertyChanged("IsDeviceConnected");
            }
        }

        /// <summary>
        /// Invoked when the current device changes.
        /// </summary>
        /// <param name="newDevice">The new device.</param>
        internal void CurrentDeviceChangedEventHandler(IDevice newDevice)
        {
            // Clearing _viewValid makes the next UpdateView reload, even if the online state of
            // the new device matches the old one.
            CurrentDevice = newDevice;
            _viewValid = false;

            // With no device, the status bar is emptied and the memory bar is hidden.
            // StatusMessage is left as it was.
            if (CurrentDevice == null)
            {
                StatusBarContent = null;
                ShowMemory = false;
            }

            OnPropertyChanged("ShowMemoryStatus");

            UpdateView();
        }

        /// <summary>
        /// Invoked when the device attribute changed.
        /// </summary>
        /// <param name="eventData"></param>
        internal void DeviceAttributesChangedEventHandler(IDeviceAttributeChangedEventData eventData)
        {
            // Events for any device other than the current one are ignored; with no current
            // device, the event is ignored as well.
            if (!eventData.Device.Equals(CurrentDevice))
                return;

            // A connection change discards all pending actions, because they belong to the
            // device's previous session, and swaps the status content.
            if (eventData.ChangedAttribute == DeviceAttributeChangeItem.Connected)
            {
                _pendingActions.Clear();
                PendingActions.Clear();
                IsDeviceConnected = CurrentDevice.IsOnline;

                SetStatusContent();
            }
            // Any attribute change of the current device hides the memory bar until a later update
            // turns it on again.
            ShowMemory = false;
            OnPropertyChanged("ShowMemoryStatus");

            // Reloads only if the online-and-Bus state changed or the view is already invalid.
            UpdateView();

        }

        /// <summary>
        /// When the device is online, the prompt is removed and the status bar shows one
        /// SyncApplyViewModel bound to the sync command. When it is offline, the connect prompt
        /// returns and the status bar is emptied.
        /// </summary>
        private void SetStatusContent()
        {
            if (CurrentDevice.IsOnline == true)
            {
                StatusMessage = null;

                StatusBarContent = new[] {
                new SyncApplyViewModel(SyncApplicationsCommand, SyncApplyType.SyncImmediately)
                };
            }
            else
            {
                StatusMessage = _connectDeviceMessage;
                StatusBarContent = null;
            }
        }

        #endregion

        public bool IsDeviceSupported 
        {
            get { return _isDeviceSupported; }
            set
            {
                _isDeviceSupported = value;
                OnPropertyChanged("IsDeviceSupported");
            }
        }

        public object StatusMessage
        {
            get { return _statusMessageViewModel; }
            set
            {
                _statusMessageViewModel = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Sets the value UpdateView compares against. Setting it to the state about to be computed
        /// makes a valid view skip its reload.
        /// </summary>
        public void UpdateDeviceStateValid(bool state)
        {
            _deviceStateValid = state;
        }

        /// <summary>
        /// Private helper function. Clears all the lists and updates the main view. 
        /// </summary>
        internal void UpdateView()
        {
            // Nothing is updated while a tree operation is running, and the call is not queued, so
            // a later call must bring the view up to date.
            if (AppManagementTreeListViewModel.InProgress == true)
            {
                LogService.Logger.DebugFormat("UpdateView update in progress");

                return;
            }
            if (CurrentDevice != null)
            {
                // Both capabilities are needed; if either one is missing, the device is marked
                // unsupported.
                if (!CurrentDevice.Capabilities.ServiceLoaderClientSupported || !CurrentDevice.Capabilities.LoaderApplicationManagementSupported)
                {
                    LogService.Logger.DebugFormat("Loader client service not supported by device: {0}", CurrentDevice);
                    IsDeviceSupported = false;
                }
                else
                {
                    LogService.Logger.DebugFormat("Loader client service supported by device: {0}", CurrentDevice);
                    IsDeviceSupported = true;
                }
            }
            else
            {                
                IsDeviceSupported = true;
                LogService.Logger.Info("Loader client service supported, device is null.");
            }

            // Without a device, this check is skipped and the code goes on to LoadApplications,
            // which returns at once when no device is set.
            if (CurrentDevice != null)
            {
                bool newState = CurrentDevice.IsOnline &&
                    CurrentDevice.TransportSupported(TransportType.Bus);

                // Check need refresh or not.
                if (_viewValid && newState == _deviceStateValid)
                {
                    return;
                }
                _deviceStateValid = newState;
            }

            // While the panel is disabled, the view is marked invalid so that the next
            // Activate(true) reloads it.
            if (!_enabled)
            {
                _viewValid = false;
                return;
            }
            _viewValid = true;

            LoadApplications();
            
            // Makes WPF evaluate the CanExecute of the commands again, now that the device and
            // busy state may have changed.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Invoked when the SyncApplications is call.
        /// </summary>
        internal void SyncApplications()
        {
            // Syncing is refused while a data-modem connection is active. CurrentDevice is not
            // checked for null here; SyncApplicationsCanExecute only allows the command when a
            // device is set.
            if (CurrentDevice.DataModemConnection != null)
            {
                LogService.Logger.InfoFormat("Sync Applications Cancelled. IPModem Session is actived.");

                MessageDialogBox.ShowMessage(Language.ApplicationName, Language.MobileActiveHeader, Language.MobileActiveDes, MessageBoxImage.Exclamation, MessageBoxButton.OK);
                return;
            }

            AppManagementTreeListViewModel.SyncApplications();
        }

        /// <summary>
        /// Invoked to detect whether the Import Files command can be used
        /// </summary>
        /// <returns>If the command can be executed</returns>
        internal bool ImportFilesCanExecute()
        {
            // Import is also blocked after a failed load. LoadingApplicationsfailed is set by an
            // import exception and by the modem refusal in LoadApplications.
            return CurrentDevice != null
                && CurrentDevice.IsOnline
                && !AppManagementTreeListViewModel.InProgress 
                && !AppManagementTreeListViewModel.LoadingApplicationsfailed;
        }

        /// <summary>
        /// Invoked to detect whether the Sync Applications command can be used
        /// </summary>
        /// <returns>If the command can be executed</returns>
        internal bool SyncApplicationsCanExecute()
        {          
            // Sync needs at least one pending action and a memory bar that is not in overflow.
            return CurrentDevice != null
                && CurrentDevice.IsOnline
                && !AppManagementTreeListViewModel.InProgress 
                && PendingActions.Count > 0 
                && !MemoryBarViewModel.Overflow;
        }


        /// <summary>
        /// Handle the import files command, checks the modem, and open the dialog.
        /// </summary>
        internal void ImportFiles()
        {
            if (CurrentDevice.DataModemConnection != null)
            {
                LogService.Logger.InfoFormat("Import ALXes Cancelled. IPModem Session is actived.");
                MessageDialogBox.ShowMessage(Language.ApplicationName, Language.MobileActiveHeader, Language.MobileActiveDes, MessageBoxImage.Exclamation, MessageBoxButton.OK);
                return;
            }
            LogService.Logger.InfoFormat("Import ALXes");

            // CheckFileExists is assigned twice, and the dialog uses the later value, false.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.AddExtension = true;
            dlg.DefaultExt = ".alx";
            dlg.Filter = Language.AppImportFileter;
            dlg.Multiselect = true;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.Title = Language.AppImportTitle;


            bool? result = dlg.ShowDialog(Application.Current.MainWindow);
            // Only an explicit false result (Cancel) returns. A null result goes on with whatever
            // FileNames holds.
            if (!result.GetValueOrDefault(false) && result != null)
            {
                return;
            }

            string[] filenames = dlg.FileNames;

            // Clears the tree list but keeps the application cache and pending actions.
            Refresh(false);
            
            // The busy flags are set on the calling thread before the task starts, so CanExecute
            // disables both commands straight away.
            AppManagementTreeListViewModel.InProgress = true;
            AppManagementTreeListViewModel.LoadingApplicationsText = Language.AppImportFiles;
            AppManagementTreeListViewModel.Loading = true;
            AppManagementTreeListViewModel.Waiting = true;
            AppManagementTreeListViewModel.RefreshLoadingText();

            // The closures capture these variables: the operation writes them and the completion
            // callback reads them afterwards.
            IAppUpdateSummary appSummary = null;
            UInt32 appAdded = 0;           

            Task t = new Task("Import ALX files");
           
            t.AddOperation(
                    () =>
                    {
                        LogService.Logger.InfoFormat("Import ALXes - loader client add applicatin sources.");
                        appSummary = AppManagementTreeListViewModel.LoaderClient.AddAppSources(filenames, true, out appAdded);
                    });
            // InProgress is cleared directly, and the rest of the UI state is reset through a
            // synchronous Dispatcher.Invoke, because this callback is not assumed to run on the UI
            // thread.
            t.WhenComplete(
                    () =>
                    {
                        LogService.Logger.InfoFormat("Import ALXes - loader client add applicatin sources done.");

                        if (appSummary != null)
                        {
                            LogService.Logger.InfoFormat("Import ALXes - load applications.");

                            AppManagementTreeListViewModel.LoadApplicationsSummary(appSummary, false);
                        }
                        AppManagementTreeListViewModel.InProgress = false;

                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {

                            // Zero files added shows the error dialog even when a summary came
                            // back and was loaded.
                            if (appAdded == 0)
                            {
                                LogService.Logger.InfoFormat("Import ALXes - no ALX added.");

                                MessageDialogBox.ShowMessage(Language.ApplicationName, Language.ImportFilesError, Language.NO_ALX_ADDED, MessageBoxImage.Exclamation, MessageBoxButton.OK);
                            }
                            AppManagementTreeListViewModel.LoadingApplicationsText = null;
                            AppManagementTreeListViewModel.Loading = false;
                            AppManagementTreeListViewModel.Waiting = false;
                            AppManagementTreeListViewModel.RefreshLoadingText();
                            CommandManager.InvalidateRequerySuggested();
                        }
                        ));
                    }
                    );

            // On failure the busy flags are cleared the same way as on completion, and
            // LoadingApplicationsfailed is also set, which keeps import disabled until it is
            // cleared again.
            t.ExceptionDelegate =
                (Exception ex) =>
                {
                    LogService.Logger.Error("Import ALXes - exception", ex);
                    AppManagementTreeListViewModel.InProgress = false;

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MessageDialogBox.ShowMessage(Language.ApplicationName, Language.ImportFilesError, Language.NO_ALX_ADDED, MessageBoxImage.Exclamation, MessageBoxButton.OK);

                            AppManagementTreeListViewModel.LoadingApplicationsText = null;
                            AppManagementTreeListViewModel.Loading = false;
                            AppManagementTreeListViewModel.Waiting = false;
                            AppManagementTreeListViewModel.LoadingApplicationsfailed = true;
                            AppManagementTreeListViewModel.RefreshLoadingText();

                            CommandManager.InvalidateRequerySuggested();
                        }
                    ));
                    return false;
                };


            // Starts the task and returns at once, so ImportFiles finishes before the import does.
            t.RunOnThreadPool();
 
        }

        internal void Expand()
        {
            // Flips the summary panel; ShowSummary turns the flag into Visible or Collapsed.
            _showSummary = !_showSummary;
            OnPropertyChanged("ShowSummary");
        }

        /// <summary>
        /// Invoked to clear the list and lable for the app list with/without clear the app at the same time.
        /// </summary>
        /// <param name="clearCache">clear the app cache or not. </param>
        public void Refresh(bool clearCache)
        {
            // The tree list is always cleared; with clearCache true, both pending-action lists are
            // emptied as well.
            AppManagementTreeListViewModel.Clear(clearCache);
            if (clearCache == true)
            {
                _pendingActions.Clear();
                PendingActions.Clear();
            }
            OnPropertyChanged("AppManagementTreeListView");
            OnPropertyChanged("PendingActions");

        }

        public void RefreshUI()
        {
            // Raises notifications for the computed properties and re-queries commands, since none
            // of these change on their own.
            OnPropertyChanged("ShowMemoryStatus");
            OnPropertyChanged("IsEnabled");
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Invoked to load the applications from the loader client.
        /// </summary>
        public void LoadApplications()
        {
            LogService.Logger.InfoFormat("Loading Applications - Start.");

            // With no device, nothing is cleared or loaded.
            if (CurrentDevice == null)
            {
                LogService.Logger.InfoFormat("Loading Applications - the current device object is null, finish.");

                return;
            }

            // An active data-modem session blocks loading and marks the load as failed, which
            // disables import.
            if (CurrentDevice.DataModemConnection != null)
            {
                LogService.Logger.InfoFormat("Loading Applications Cancelled. IPModem Session is actived.");

                AppManagementTreeListViewModel.LoadingApplicationsText = null;
                AppManagementTreeListViewModel.LoadingApplicationsfailed = true;

                MessageDialogBox.ShowMessage(Language.ApplicationName, Language.MobileActiveHeader, Language.MobileActiveDes, MessageBoxImage.Exclamation, MessageBoxButton.OK);
                return;
            }
            LogService.Logger.InfoFormat("Loading Applications - clean the cache.");

            // Clears the cache and pending actions before giving the device to the tree, so
            // nothing from the previous device remains.
            Refresh(true);
            AppManagementTreeListViewModel.CurrentDevice = CurrentDevice;
            AppManagementTreeListViewModel.RefreshApplications();

            OnPropertyChanged("AppManagementTreeListView");
            CommandManager.InvalidateRequerySuggested();

            LogService.Logger.InfoFormat("Loading Applications - finish.");

        }

        /// <summary>
        /// Update the memory bar in the task bar
        /// </summary>
        /// <param name="systemUpdate">If this update is triggered by a system wide update, e.g app is removed and we know exactly how much memory is free. False otherwise - any delta computation will happen in the view model</param>
        /// <param name="afterSync">The size available after all pending operations are performed</param>
        private void UpdateMemoryBar(bool systemUpdate, UInt32 afterSync)
        {
            // A system update passes the exact free size after sync. Otherwise, a net change is
            // built from the pending actions and the memory bar model works out the result.
            if (systemUpdate)
            {
                LogService.Logger.InfoFormat("Update memory bar (system update) - Free after sync size: {0}.", afterSync);

                this.MemoryBarViewModel.Update((double)afterSync);
            }
            else
            {
                LogService.Logger.InfoFormat("Update memory bar (not system update) - computer Free after sync size.");
                double Size = 0;
                // Selected actions add their ActionSize and unselected ones subtract it. Example:
                // A selected with 100 and B unselected with 40 give a sync size of 60.
                foreach (PendingAction pAction in PendingActions)
                {
                    if (pAction.Selected)
                    {
                        Size = Size + (double)pAction.ActionSize;   //Add memory
                    }
                    else
                    {
                        Size = Size - (double)pAction.ActionSize;   //Release memory
                    }
                }
                LogService.Logger.InfoFormat("Update memory bar (not system update) - Sync size: {0}.", Size);

                MemoryBarViewModel.UpdateSyncSize(Size);
            }
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Rebuilds the pending list from the tree's dictionary. An application is listed when its
        /// selection differs from its cached selection, or when its action is Upgrade,
        /// UpdateOptionalDependency or AddDependency.
        /// </summary>
        private void UpdatePendingActions(Dictionary<string, ApplicationViewModel> appInfoDictionary)
        {
            //Update the application actions.
            LogService.Logger.InfoFormat("Update application actions");
            _pendingActions.Clear();
            PendingActions.Clear();
            foreach (KeyValuePair<string, ApplicationViewModel> pair in appInfoDictionary)
            {
                ApplicationViewModel appInfo = pair.Value;
                if (appInfo.IsSelectedCache != appInfo.IsSelected || appInfo.Action == UpdateAction.Upgrade || appInfo.Action == UpdateAction.UpdateOptionalDependency || appInfo.Action == UpdateAction.AddDependency)
                {
                    LogService.Logger.InfoFormat("Update application actions - add pending action for application {0}", appInfo.Name);
                    AddPendingAction(appInfo);
                }
            }

            //Copy back to propety to update view.
            foreach (PendingAction action in _pendingActions)
            {
                PendingActions.Add(action);
            }
            OnPropertyChanged("PendingActions");
        }

        /// <summary>
        /// Adds one top-level row with ParentID null. Its version and size prefer the update values
        /// when they are set. Dependency rows follow it.
        /// </summary>
        private void AddPendingAction(ApplicationViewModel appViewModel)
        {

            PendingAction appAction = new PendingAction();
            appAction.UpdateSelectionDelegate = new UpdateSelection(UpdateSelectionDelegate);
            appAction.ParentID = null;
            appAction.ID = appViewModel.ID;
            appAction.Name = appViewModel.Name;

            if (appViewModel.UpdateVersion != null)
                appAction.Version = appViewModel.UpdateVersion;
            else
                appAction.Version = appViewModel.Version;
            if (appViewModel.UpdateSize != null)
            {
                appAction.Size = appViewModel.UpdateSize;
            }
            else
            {
                appAction.Size = appViewModel.Size;
            }
            appAction.Selected = appViewModel.IsSelected;
            appAction.Action = appViewModel.Action;
            
            appAction.ActionSize = appViewModel.ActionSize;

            _pendingActions.Add(appAction);

            //Dependencies
            IAppDetailedInfo details = AppManagementTreeListViewModel.LoaderClient.GetAppDetails(appViewModel.ID);
            // Only dependencies that appear in the tree's dictionary and have an action other than
            // None become child rows, with ParentID set to the application's ID and Action set to
            // None. A dependency shared by two applications appears once under each.
            if (details.Dependencies != null)
                foreach (IAppDependency depend in details.Dependencies)
                {
                    if (AppManagementTreeListViewModel.AppInfoDictionary.ContainsKey(depend.ID))
                    {
                        ApplicationViewModel node = AppManagementTreeListViewModel.AppInfoDictionary[depend.ID];
                        if (node.Action != UpdateAction.None)
                        {
                            PendingAction depappAction = new PendingAction();
                            depappAction.UpdateSelectionDelegate = new UpdateSelection(UpdateSelectionDelegate);

                            depappAction.ParentID = appViewModel.ID;
                            depappAction.ID = depend.ID;
                            depappAction.Name = depend.Name;
                            depappAction.Version = node.UpdateVersion;
                            appAction.Version = appViewModel.UpdateVersion;
                            if (node.UpdateSize != null)
                            {
                                depappAction.Size = node.UpdateSize;
                            }
                            else
                            {
                                depappAction.Size = appViewModel.Size;
                            }
                            depappAction.Selected = node.IsSelected;
                            depappAction.Action = UpdateAction.None;
                            
                            depappAction.ActionSize = node.ActionSize;

                            _pendingActions.Add(depappAction);
                        }
                    }
                }
        }

        /// <summary>
        /// Called back from a PendingAction row. It marks the matching tree node as UI-selected,
        /// always setting true, and ignores IDs that are not in the dictionary.
        /// </summary>
        private void UpdateSelectionDelegate(String appID)
        {      
            if (AppManagementTreeListViewModel.AppInfoDictionary.ContainsKey(appID))
            {
                ApplicationViewModel node = AppManagementTreeListViewModel.AppInfoDictionary[appID];
                node.IsUISelected = true;
            }     
        }
    }
}
