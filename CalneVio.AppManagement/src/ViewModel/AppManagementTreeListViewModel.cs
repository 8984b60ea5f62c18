/*
 * Shows and edits the applications on a handheld device. It acquires the device over Bluetooth,
 * opens a loader client and turns the loader's update summary into a tree of ApplicationViewModel
 * items in ApplicationManagementList. RefreshApplications starts each load, and LoadApplications
 * runs in the acquire callback to read module sizes and memory. LoadApplicationsSummary and
 * PopulateTreeListView then build the tree on the dispatcher thread, keeping one view model per ID
 * in AppInfoDictionary. Items call back into ActionApps and GetAppInfo through the same
 * LoaderClient, and SyncApplications pushes the selection to the device and reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.AppManagement.Resources;
using System.Windows.Input;
using CalneVio.Common.Dialogs;
using CalneVio.Services.Logging;
using CalneVio.Services.PolicyManager;

namespace CalneVio.AppManagement.ViewModel
{
    /// <summary>
    /// Passed as the device client to every AcquireDeviceRequest made here, so the device layer can
    /// also ask it for operation context text through IDeviceClient.
    /// </summary>
    public class AppManagementTreeListViewModel : ViewModelBase, IDeviceClient
    {
        /// <summary>
        /// Resolved from the main view model's Unity container in the constructor; used only to ask
        /// whether WebSL is allowed for the granted device.
        /// </summary>
        private IPolicyManager _policyManager;
        /// <summary>
        /// Multiplier that GetDeviceAppSize applies to the summed module sizes. Because it is
        /// public, static and writable, a change affects every instance and every later size
        /// calculation. Example: modules totalling 1500 become (uint)(1500 * 1.2) = 1800.
        /// </summary>
        public static double ModelSizeformula = 1.2;
        /// <summary>
        /// Backing fields for the five column widths. They start at 0 until a setter runs, and each
        /// setter replaces 0 with a column-specific default.
        /// </summary>
        private int _widthName;
        private int _widthVersion;
        private int _widthSize;
        private int _widthStatus;
        private int _widthAction;
        /// <summary>
        /// Written through LoadingApplicationsfailed so the dependent visibility properties are
        /// re-announced. True means the last load failed while the device may still be reachable,
        /// which is what makes ShowReloading visible.
        /// </summary>
        private bool _loadingApplicationsfailed;
        /// <summary>
        /// Backing field for Waiting, which ShiowWaiting turns into a Visibility.
        /// </summary>
        private bool _waiting;
        /// <summary>
        /// Has no property setter, so code that changes it must raise "ShowTaskString" itself for
        /// the binding to update.
        /// </summary>
        private bool _showTaskString;
        /// <summary>
        /// Maps each device module name to its size. LoadApplications fills it from the handheld
        /// agent before the summary is processed, and GetDeviceAppSize reads it. For duplicate
        /// module names the first size seen is kept.
        /// </summary>
        private Dictionary<string, uint> _deviceModuleDictionary;
        /// <summary>
        /// Shared owner this view model reports to: memory bar, device validity, main UI refresh,
        /// the Unity container and the load command.
        /// </summary>
        private MainViewModel _mainViewModel;
        //This is for WebSL
        private bool _isWebSLEnabled;

        /// <summary>
        /// Fixed client name, the same for every instance.
        /// </summary>
        public string Name
        {
            get { return "AppManagement"; }
        }

        /// <summary>
        /// Constant text that does not follow InProgress, Loading or any other state.
        /// </summary>
        public string Status
        {
            get { return "Doing something"; }
        }

        #region IDeviceClient Members

        /// <summary>
        /// Answers the device layer's request for context text. Only OperationContext_Update sets v
        /// to the mass-storage warning and returns true; any other id leaves v as passed in and
        /// returns false.
        /// </summary>
        bool IDeviceClient.LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            DeviceClientOperationContextString deviceClientOperationContextString = id;
            if (deviceClientOperationContextString == DeviceClientOperationContextString.OperationContext_Update)
            {
                v = "Warning: If you are not in Mass Storage Mode, your on-board device memory is not backed up or restored.";
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Setting 0 stores the default 252 instead, so once set the width is never left at zero.
        /// Every set raises "WidthName", even when the value is unchanged.
        /// </summary>
        public int WidthName
        {
            get { return _widthName; }
            set
            {
                if (value == 0 || double.IsNaN(value))
                {
                    _widthName = 252;
                }
                else
                {
                    _widthName = value;
                }

                OnPropertyChanged("WidthName");
            }
        }

        /// <summary>
        /// Same pattern as WidthName, with 80 as the substitute for 0.
        /// </summary>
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

        /// <summary>
        /// Same pattern as WidthName, with 60 as the substitute for 0.
        /// </summary>
        public int WidthSize
        {
            get { return _widthSize; }
            set
            {
                if (value == 0 || double.IsNaN(value))
                {
                    _widthSize = 60;
                }
                else
                {
                    _widthSize = value;
                }

                OnPropertyChanged("WidthSize");
            }
        }

        /// <summary>
        /// Same pattern as WidthName, with 60 as the substitute for 0.
        /// </summary>
        public int WidthStatus
        {
            get { return _widthStatus; }
            set
            {
                if (value == 0 || double.IsNaN(value))
                {
                    _widthStatus = 60;
                }
                else
                {
                    _widthStatus = value;
                }

                OnPropertyChanged("WidthStatus");
            }
        }

        /// <summary>
        /// Same pattern as WidthName, with 100 as the substitute for 0.
        /// </summary>
        public int WidthAction
        {
            get { return _widthAction; }
            set
            {
                if (value == 0 || double.IsNaN(value))
                {
                    _widthAction = 100;
                }
                else
                {
                    _widthAction = value;
                }

                OnPropertyChanged("WidthAction");
            }
        }

        /// <summary>
        /// Optional callback that receives the summary's system-update flag and total required
        /// space. Every call site checks it for null first.
        /// </summary>
        public UpdateMemoryBar UpdateMemoryBarDelegate { get; set; }
        /// <summary>
        /// Called with AppInfoDictionary after a summary is loaded and after each selection change.
        /// Unlike UpdateMemoryBarDelegate it is called without a null check, so it has to be
        /// assigned before applications load or are toggled.
        /// </summary>
        public UpdatePendingActions UpdatePendingActionsDelegate { get; set; }

        /// <summary>
        /// LoadApplicationsSummary replaces this with a new collection instead of refilling it,
        /// then raises "ApplicationManagementList" so the binding picks up the new instance. Clear
        /// empties the current instance in place.
        /// </summary>
        public ObservableCollection<ApplicationViewModel> ApplicationManagementList { get; set; }
        /// <summary>
        /// Cache keyed by application ID, holding one view model per ID across the whole tree,
        /// children included. ActionApps and UpdateSelectAppsChildren find items through it, and a
        /// cached entry keeps its state until it is replaced or cleared.
        /// </summary>
        public Dictionary<string, ApplicationViewModel> AppInfoDictionary { get; set; }
        public ObservableCollection<ApplicationViewModel> PrePendingCollection { get; set; }

        /// <summary>
        /// Plain properties without change notification. Callers set them and then raise
        /// "LoadingApplicationsText" or "LoadingTaskText" themselves, or rely on RefreshUI to do
        /// it.
        /// </summary>
        public string LoadingApplicationsText { set; get; }
        public string LoadingTaskText { set; get; }

        /// <summary>
        /// The setter re-announces LoadingApplicationsText, ShowloadingString and ShowReloading,
        /// which depend on the flag, but not its own name. RefreshUI and RefreshApplications raise
        /// "LoadingApplicationsfailed" separately.
        /// </summary>
        public bool LoadingApplicationsfailed
        {
            set
            {
                _loadingApplicationsfailed = value;
                OnPropertyChanged("LoadingApplicationsText");
                OnPropertyChanged("ShowloadingString");
                OnPropertyChanged("ShowReloading");
            }
            get { return _loadingApplicationsfailed; }
        }

        /// <summary>
        /// True from the start of a load until a summary is shown, and left true after a failure or
        /// disconnect so the status text stays in place of the list. It raises nothing, so callers
        /// announce ShowApplications and ShowloadingString.
        /// </summary>
        public bool Loading { set; get; }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so in WPF the list keeps its layout space while
        /// loading.
        /// </summary>
        public Visibility ShowApplications
        {
            get
            {
                if (Loading)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The reload option appears only after a failed load while the device is known and online.
        /// A disconnect, or a null CurrentDevice, keeps it collapsed.
        /// </summary>
        public Visibility ShowReloading
        {
            get
            {
                if (LoadingApplicationsfailed == false || CurrentDevice == null || CurrentDevice.IsOnline == false)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Visible while loading and also after a failure, since the same text line carries both
        /// progress and error messages.
        /// </summary>
        public Visibility ShowloadingString
        {
            get
            {
                if (Loading == false && LoadingApplicationsfailed == false)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Raises "ShiowWaiting", the name of the Visibility property derived from this flag,
        /// rather than its own name.
        /// </summary>
        public bool Waiting
        {
            set
            {
                _waiting = value;
                OnPropertyChanged("ShiowWaiting");
            }
            get { return _waiting; }
        }

        public Visibility ShiowWaiting
        {
            get
            {
                if (Waiting == false)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Reads the field directly; only the explicit "ShowTaskString" notifications tell the view
        /// it changed.
        /// </summary>
        public Visibility ShowTaskString
        {
            get
            {
                if (_showTaskString == false)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Task ID to display text, supplied by SetTasks. UpdateLoadingProgress uses it to label
        /// install and reboot steps and the task line under the loading text.
        /// </summary>
        public Dictionary<int, string> Tasks { get; set; }

        /// <summary>
        /// ID that SetTasks marks as the final task. UpdateLoadingProgress treats progress reported
        /// for this ID as the reboot phase.
        /// </summary>
        public int LastTask { set; get; }

        /// <summary>
        /// Bound command that restarts loading through the main view model instead of calling
        /// RefreshApplications directly.
        /// </summary>
        public CommandBase LoadApplicationCommand { get; set; }

        /// <summary>
        /// Column widths are not set here, so they stay 0 until the view assigns them.
        /// IPolicyManager must be registered in the main view model's container for construction to
        /// succeed.
        /// </summary>
        public AppManagementTreeListViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            ApplicationManagementList = new ObservableCollection<ApplicationViewModel>();
            AppInfoDictionary = new Dictionary<string, ApplicationViewModel>();
            LoadApplicationCommand = new CommandBase(
                delegate
                {
                    LoadApplicationExecute();
                }
            );
            _deviceModuleDictionary = new Dictionary<string, uint>();
            _policyManager = mainViewModel.UnityContainer.Resolve<IPolicyManager>();
        }

        /// <summary>
        /// Delegates to the main view model, which starts the load. Used by LoadApplicationCommand
        /// and by LoaderClientInvalidated.
        /// </summary>
        internal void LoadApplicationExecute()
        {
            _mainViewModel.LoadApplications();
        }

        /// <summary>
        /// Set from outside. RefreshApplications treats null or offline as disconnected.
        /// SyncApplications and LoaderClientInvalidated call AcquireDeviceRequest on it directly,
        /// so it must be set before they run.
        /// </summary>
        public IDevice CurrentDevice { set; get; }
        /// <summary>
        /// True while a load or sync is under way. RefreshUI, the acquire callbacks and the failure
        /// paths reset it.
        /// </summary>
        public bool InProgress { set; get; }
        /// <summary>
        /// Progress view that exists only during SyncApplications. While it is non-null,
        /// UpdateLoadingProgress sends updates to it; otherwise they go to LoadingTaskText.
        /// </summary>
        public AppManagementProgressViewModel Progress { set; get; }

        /// <summary>
        /// Created by LoadApplications for each load and disposed at the start of the next
        /// RefreshApplications. ActionApps, GetAppInfo and SyncApplications use it only while its
        /// session is valid.
        /// </summary>
        public ILoaderClient LoaderClient { set; get; }

        /// <summary>
        /// Empties the visible list in place, or creates one if none exists. With clearCache it
        /// also drops AppInfoDictionary, so the next summary builds fresh view models. No change
        /// notification is raised.
        /// </summary>
        public void Clear(bool clearCache)
        {
            if (ApplicationManagementList != null)
            {
                ApplicationManagementList.Clear();
            }
            else
            {
                ApplicationManagementList = new ObservableCollection<ApplicationViewModel>();
            }

            if (clearCache)
            {
                if (AppInfoDictionary != null)
                {
                    AppInfoDictionary.Clear();
                }
                else
                {
                    AppInfoDictionary = new Dictionary<string, ApplicationViewModel>();
                }
            }
        }

        /// <summary>
        /// Scales the four right-hand columns to the space left after the scroll bar, then gives
        /// Name whatever remains, so integer rounding remainders land in the Name column. Example:
        /// widths 252, 80, 60, 60, 100 (sum 552) with total 1000 and a visible 17-wide scroll bar
        /// give 983. Action becomes 100*983/552 = 178, Status and Size become 106, Version becomes
        /// 142, and Name becomes 983-178-106-106-142 = 451.
        /// </summary>
        public void StretchColumns(double newTotalWidth, double scrollBarWidth, bool visible)
        {
            // The scroll bar width is subtracted only when it is visible. A zero or negative
            // result leaves all columns unchanged.
            int userWidth = (int)newTotalWidth - (visible ? (int)scrollBarWidth : 0);
            if (userWidth <= 0)
            {
                return;
            }
            // The sum is taken before any column changes, so every ratio below uses the old widths
            // even though the setters have already run for earlier columns.
            int struserWidth = WidthName + WidthVersion + WidthSize + WidthStatus + WidthAction;

            WidthAction = (WidthAction * userWidth / struserWidth) ;
            WidthStatus = (WidthStatus * userWidth / struserWidth) ;
            WidthSize = (WidthSize * userWidth / struserWidth) ;

            WidthVersion = (WidthVersion * userWidth / struserWidth) ;
            WidthName = userWidth - WidthAction - WidthStatus - WidthSize - WidthVersion;
        }

        /// <summary>
        /// Refresh UI
        /// </summary>
        private void RefreshUI()
        {
            OnPropertyChanged("LoadingApplicationsText");
            OnPropertyChanged("LoadingTaskText");

            OnPropertyChanged("LoadingApplicationsfailed");
            OnPropertyChanged("ShowloadingString");
            OnPropertyChanged("ShowApplications");
            OnPropertyChanged("ShowTaskString");

            InProgress = false;
            _mainViewModel.RefreshUI();
        }

        /// <summary>
        /// Lighter refresh for when only the status text or the failure state changed.
        /// </summary>
        public void RefreshLoadingText()
        {
            OnPropertyChanged("LoadingApplicationsText");
            OnPropertyChanged("ShowloadingString");
        }

        /// <summary>
        /// Re-load the device applications
        /// </summary>
        public void RefreshApplications()
        {
            // InProgress is set before the main view refresh so that refresh sees the busy state.
            InProgress = true;
            LogService.Logger.InfoFormat("Loading Applications - refresh the main view UI.");
            _mainViewModel.RefreshUI();

            LogService.Logger.InfoFormat("Loading Applications - refresh the apps TreeListView UI.");

            // Start state: status text says loading, list hidden, waiting indicator and task line
            // shown. These plain fields need the explicit change notifications that follow.
            LoadingApplicationsfailed = false;
            LoadingApplicationsText = Language.AppLoadingApps;
            Loading = true;
            Waiting = true;
            _showTaskString = true;
            OnPropertyChanged("LoadingApplicationsfailed");
            OnPropertyChanged("LoadingApplicationsText");
            OnPropertyChanged("ShowloadingString");
            OnPropertyChanged("ShowApplications");
            OnPropertyChanged("ShowTaskString");

            // The previous client is disposed first, so each load uses a fresh loader client. If
            // this load ends early, ActionApps and GetAppInfo see null rather than the old
            // session.
            if (LoaderClient != null)
            {
                LogService.Logger.InfoFormat("Loading Applications - clean the previous loader client..");
                LoaderClient.Dispose();
                LoaderClient = null;
            }

            // Offline or missing device. Loading stays true so the list stays hidden behind the
            // disconnected text, the indicator and task line go off, and LoadingApplicationsfailed
            // stays false so no reload option appears.
            if (CurrentDevice == null || CurrentDevice.IsOnline == false)
            {
                LogService.Logger.InfoFormat("Loading Applications - the current device object is null or offline, finish.");
                // Handling device disconnect issue
                // It may happened at any time.
                LoadingApplicationsText = Language.AppDeviceDisconnected;
                Loading = true;
                Waiting = false;
                _showTaskString = false;
                OnPropertyChanged("LoadingApplicationsText");
                OnPropertyChanged("ShowloadingString");
                OnPropertyChanged("ShowApplications");
                OnPropertyChanged("ShowTaskString");

                InProgress = false;
                _mainViewModel.RefreshUI();
                return;
            }

            LoadingApplicationsText = Language.AppLoadingApps;
            OnPropertyChanged("LoadingApplicationsText");

            LogService.Logger.InfoFormat("Loading Applications - acquired the device.");
            // Holds the immediate answer of AcquireDeviceRequest. The request also takes a
            // callback that reports the final outcome together with the granted device and token.
            var result = DeviceAcquireResult.Available;
            result = CurrentDevice.AcquireDeviceRequest(this, DevicePriority.Normal, DeviceClientPriority.InteractiveUser, TransportType.Bluetooth,
                delegate(IDevice device, object token, DeviceAcquireResult acquireResult)
                {
                    // When the device is available, the load runs with the callback's device and
                    // token. Dispatcher.Invoke blocks until its delegate has run on the
                    // dispatcher's thread, whichever thread invokes the callback.
                    if (acquireResult == DeviceAcquireResult.Available)
                    {
                        try
                        {
                            LogService.Logger.InfoFormat("Loading Applications - starting loading application from the device.");
                            // Blocks through connect, summary and memory queries, and any
                            // exception it throws lands in the handlers below. It also returns
                            // normally when connecting fails, after setting the failed state
                            // itself.
                            LoadApplications(device, token);

                            // Reached on success and on a failed connect alike.
                            // LoadApplicationsSummary or the connect-failure branch has already
                            // set the visibility fields.
                            InProgress = false;
                            LogService.Logger.InfoFormat("Loading Applications - update the main view UI.");
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate
                                {
                                    _mainViewModel.RefreshUI();
                                })
                            );
                        }
                        catch (DeviceConnectionException ex)
                        {
                            // Logs the device error code as well; otherwise the handling matches
                            // the general handler below.
                            LogService.Logger.ErrorFormat("RefreshApplications DeviceConnectionException exception: detail error = {0}, message: {1}", ex.ErrorCode, ex.Message);
                            LoadingTaskText = null;
                            // If the device went offline during the load, the text says
                            // disconnected and the main view model marks the device state invalid,
                            // with no reload option offered. If it is still online, the failure
                            // flag makes the reload option visible.
                            if (CurrentDevice != null && CurrentDevice.IsOnline == false)
                            {
                                LoadingApplicationsText = Language.AppDeviceDisconnected;
                                _mainViewModel.UpdateDeviceStateValid(false);
                            }
                            else
                            {
                                LoadingApplicationsfailed = true;
                                LoadingApplicationsText = Language.AppLoadingCommunicationError;
                            }
                            // Loading stays true to keep the list hidden behind the error text.
                            // RefreshUI then announces everything and clears InProgress.
                            Loading = true;
                            Waiting = false;
                            _showTaskString = false;
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(RefreshUI));
                        }
                        catch (Exception ex)
                        {
                            // Any other failure gets the same treatment as a connection error,
                            // logged with the exception.
                            LogService.Logger.Error("RefreshApplications exception", ex);
                            LoadingTaskText = null;
                            if (CurrentDevice != null && CurrentDevice.IsOnline == false)
                            {
                                LoadingApplicationsText = Language.AppDeviceDisconnected;
                                _mainViewModel.UpdateDeviceStateValid(false);
                            }
                            else
                            {
                                LoadingApplicationsfailed = true;
                                LoadingApplicationsText = Language.AppLoadingCommunicationError;
                            }
                            Loading = true;
                            Waiting = false;
                            _showTaskString = false;
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(RefreshUI));
                        }
                    }
                    else
                    {
                        // The device could not be granted, so nothing was loaded.
                        LogService.Logger.ErrorFormat("AcquireDeviceRequest failed. Error: {0}", acquireResult);

                        // NotAvailable shows a modal Bluetooth error on the dispatcher thread and
                        // puts the same text in the status line. Other results show the
                        // communication error text.
                        if (result == DeviceAcquireResult.NotAvailable)
                        {
                            LogService.Logger.InfoFormat("Loading Applications - acquired the device failed, finish.");
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                                {
                                    MessageDialogBox.ShowMessage(
                                                                 Language.ApplicationName,
                                                                 Language.Error,
                                                                 Language.AppNoBluetooth,
                                                                 MessageBoxImage.Hand,
                                                                 MessageBoxButton.OK);
                                    LoadingApplicationsText = Language.AppNoBluetooth;
                                }));
                            
                        }
                        else
                        {
                            LoadingApplicationsText = Language.AppLoadingCommunicationError;
                        }
                        // Both cases end in the failed state, which offers the reload option while
                        // the device is online.
                        LoadingApplicationsfailed = true;
                        LoadingTaskText = null;
                        Loading = true;
                        Waiting = false;
                        _showTaskString = false;
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(RefreshUI));
                    }
                }
            );

            // Failures reported through the immediate return value are handled here, on the
            // calling thread, so the dialog and RefreshUI run directly without the Dispatcher.
            if (result != DeviceAcquireResult.Available)
            {
                LogService.Logger.InfoFormat("Loading Applications - acquired the device failed, finish.");

                if (result == DeviceAcquireResult.NotAvailable)
                {
                    MessageDialogBox.ShowMessage(
                                 Language.ApplicationName,
                                 Language.Error,
                                 Language.AppNoBluetooth,
                                 MessageBoxImage.Hand,
                                 MessageBoxButton.OK);

                    LoadingApplicationsText = Language.AppNoBluetooth;
                }
                else
                {
                    LoadingApplicationsText = Language.AppLoadingCommunicationError;
                }
                LoadingApplicationsfailed = true;
                LoadingTaskText = null;
                Loading = true;
                Waiting = false;
                _showTaskString = false;
                RefreshUI();
            }
        }

        /// <summary>
        /// Runs inside the acquire callback with the granted device and token, and the order
        /// matters. The loader client and its invalidation handler come first, and the WebSL flag
        /// must be known before the summary request. _deviceModuleDictionary must be filled before
        /// LoadApplicationsSummary, because GetDeviceAppSize reads it.
        /// </summary>
        private void LoadApplications(IDevice device, object token)
        {
            LogService.Logger.InfoFormat("Loading Applications - create the loader client.");
            LoaderClientEventHandler eventHandler = new LoaderClientEventHandler(this);
            LoaderClient = device.CreateLoaderClient(token, eventHandler);
            // Each new client is hooked up, so when its session ends LoaderClientInvalidated
            // re-acquires the device and starts another load.
            LoaderClient.SessionInvalidated += this.LoaderClientInvalidated;

            //WebSL Related code
            IsWebSLEnabled(token, device);

            LogService.Logger.InfoFormat("Loading Applications - loader client connects to the device.");
            // A false result skips every device query and leaves the failed state set below.
            if (LoaderClient.ConnectDevice())
            {
                LogService.Logger.InfoFormat("Loading Applications - set loader client preferred bundle.");
                LoaderClient.SetPreferredBundle(null);
                LogService.Logger.InfoFormat("Loading Applications - loader client get applications update summary.");
                // The WebSL flag just read from the policy manager is passed as the last argument.
                var appSummary = LoaderClient.GetAppUpdateSummary(true, true, true,_isWebSLEnabled);

                LogService.Logger.InfoFormat("Loading Applications - get the handheld agent service for memory bar information.");
                //260272 - get the file system size and free size
                var handheldAgent = device.GetHandheldAgentService(token);
                // only the Device Applications flash is in scope.
                var hardware = handheldAgent.GetDeviceHardware(HandheldAgentLoadType.DeviceApplicationLoad);
                // Module list for the application load scope, rebuilt from scratch on each load.
                // When a module name repeats, the first size is kept.
                var deviceModule = handheldAgent.GetDeviceModules(HandheldAgentLoadType.DeviceApplicationLoad);
                _deviceModuleDictionary.Clear();
                if (deviceModule != null)
                {
                    foreach (var module in deviceModule)
                    {
                        if (_deviceModuleDictionary.ContainsKey(module.Name) == false)
                        {
                            _deviceModuleDictionary.Add(module.Name, module.Size);
                        }
                    }
                }

                // Total comes from the hardware flash size and free space from the device status,
                // both widened to double for the memory bar.
                double TotalSize = hardware.FlashSize;
                double FreeSize = 0;
                LogService.Logger.InfoFormat("Loading Applications - retrive the free size from the Device status.");
                var status = handheldAgent.GetDeviceStatus(HandheldAgentLoadType.DeviceApplicationLoad);
                FreeSize = status.FreeApplicationSpace;

                LogService.Logger.InfoFormat("Loading Applications - memory infomation: Total size = {0}, Free size = {1}.", TotalSize, FreeSize);

                // The memory bar and main view are bound UI state, so they are updated through the
                // Dispatcher. The free size is passed both as free and as free-after-sync.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    delegate
                    {
                        LogService.Logger.InfoFormat("Loading Applications - memory bar infomation: Total size = {0}, Free size = {1}, Free after sync = {2}.", TotalSize, FreeSize, FreeSize);
                        _mainViewModel.MemoryBarViewModel.Update(TotalSize, FreeSize, FreeSize);
                        _mainViewModel.ShowMemory = true;
                        _mainViewModel.RefreshUI();
                    })
                );

                LogService.Logger.InfoFormat("Loading Applications - load applications summary.");
                // NoCache is true here, so the cache is emptied and every view model is built
                // fresh for this device.
                LoadApplicationsSummary(appSummary, true);
            }
            else
            {
                LogService.Logger.InfoFormat("Loading Applications - loader client connects device failed, finish.");
                // Connect failed. The failed state is set and announced directly without
                // RefreshUI; the caller clears InProgress and refreshes the main view afterwards.
                LoadingApplicationsfailed = true;
                LoadingTaskText = null;
                Loading = true;
                Waiting = false;
                _showTaskString = false;
                OnPropertyChanged("LoadingApplicationsText");
                OnPropertyChanged("LoadingApplicationsfailed");
                OnPropertyChanged("ShowloadingString");
                OnPropertyChanged("ShowApplications");
                OnPropertyChanged("ShowTaskString");
            }
        }

        /// <summary>
        /// Rebuilds the tree from a summary. With NoCache, AppInfoDictionary is emptied first, so
        /// each new ID gets a new view model whose ActionCache is the required action. Without
        /// NoCache, cached view models are reused. A null summary leaves the list and loading state
        /// untouched.
        /// </summary>
        public void LoadApplicationsSummary(IAppUpdateSummary appSummary, bool NoCache)
        {
            if (NoCache)
            {
                LogService.Logger.Info("Loading Applications - clean application information cache.");
                AppInfoDictionary.Clear();
            }
            // All tree work runs on the dispatcher thread, because it replaces a bound collection
            // and raises property notifications.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                          delegate
                                          {
                                              LogService.Logger.InfoFormat("Loading Applications - check the application summary.");
                                              if (appSummary != null)
                                              {
                                                  var applications = appSummary.Applications;
                                                  // Items are gathered into a new collection, so the
                                                  // bound list is swapped in one step at the end.
                                                  ObservableCollection<ApplicationViewModel> tempCollection = new ObservableCollection<ApplicationViewModel>();
                                                  ApplicationViewModel appViewModel;
                                                  foreach (var application in applications)
                                                  {
                                                      LogService.Logger.InfoFormat("Loading Applications - application name: {0}. Selected: {1}", application.Name, (application.Selected ? "true" : "false"));

                                                      appViewModel = null;
                                                      // When NoCache is set and an ID appears twice in the
                                                      // summary, the second entry reuses the view model
                                                      // created for the first, with its children cleared.
                                                      if (NoCache)
                                                      {
                                                          if (AppInfoDictionary.ContainsKey(application.ID) == false)
                                                          {
                                                              appViewModel = new ApplicationViewModel();
                                                              AppInfoDictionary.Add(application.ID, appViewModel);
                                                              appViewModel.ActionCache = application.RequiredAction;
                                                          }
                                                          else
                                                          {
                                                              appViewModel = AppInfoDictionary[application.ID];
                                                              if (appViewModel.Children != null)
                                                              {
                                                                  appViewModel.Children.Clear();
                                                              }
                                                          }
                                                      }
                                                      else
                                                          if (AppInfoDictionary.ContainsKey(application.ID) == false)
                                                          {
                                                              // Cached mode: a new ID starts with ActionCache
                                                              // NoAction, while a known ID takes the summary's
                                                              // required action and loses its old children before
                                                              // they are rebuilt.
                                                              appViewModel = new ApplicationViewModel();
                                                              AppInfoDictionary.Add(application.ID, appViewModel);
                                                              appViewModel.ActionCache = UpdateAction.NoAction;
                                                          }
                                                          else
                                                          {
                                                              appViewModel = AppInfoDictionary[application.ID];
                                                              appViewModel.ActionCache = application.RequiredAction;
                                                              if (appViewModel.Children != null)
                                                              {
                                                                  appViewModel.Children.Clear();
                                                              }
                                                          }
                                                      // Added before its fields are filled. It is the same
                                                      // instance stored in AppInfoDictionary, so later
                                                      // lookups by ID reach this item.
                                                      tempCollection.Add(appViewModel);

                                                      // Each item calls back into this view model to
                                                      // toggle its selection and to fetch its details.
                                                      appViewModel.DoActionDelegate = this.ActionApps;
                                                      appViewModel.GetAppInfoDelegate = this.GetAppInfo;
                              
                                                      appViewModel.ID = application.ID;
                                                      // Required applications can't be toggled.
                                                      appViewModel.IsEnable = !application.Required;
                                                      appViewModel.Action = application.RequiredAction;
                                                      // For upgrades and installs, Version shows the
                                                      // device's current version and UpdateVersion and
                                                      // UpdateSize show the offered one. ActionSize is the
                                                      // absolute difference between the offered byte size
                                                      // and the device size. Example: offered 3000 with
                                                      // device 1800 gives 1200; offered 1000 with device
                                                      // 1800 gives 800.
                                                      if (application.RequiredAction == UpdateAction.Upgrade
                                                          || application.RequiredAction == UpdateAction.Install
                                                          || application.RequiredAction == UpdateAction.UpgradeOrStay)
                                                      {
                                                          LogService.Logger.InfoFormat("Loading Applications - update application, name: {0}", application.Name);
                                                          appViewModel.IsSelectedCache = application.Selected;
                                                          appViewModel.Version = application.DeviceVersion;
                                                          // This ID takes its current size from the summary's
                                                          // byte size instead of from the device modules.
                                                          if (application.ID == "net.torrora.platform")
                                                          {
                                                              appViewModel.Size = application.ByteSize;
                                                          }
                                                          else
                                                          {
                                                              // Device size is the sum of the application's
                                                              // modules on the device, scaled by ModelSizeformula.
                                                              appViewModel.Size = GetDeviceAppSize(application.ID);
                                                          }
                                                          appViewModel.UpdateVersion = application.Version;
                                                          appViewModel.UpdateSize = application.ByteSize;

                                                          if (appViewModel.Size != null)
                                                          {
                                                              if (application.ByteSize > appViewModel.Size.Value)
                                                              {
                                                                  appViewModel.ActionSize = application.ByteSize - appViewModel.Size.Value;
                                                              }
                                                              else
                                                              {
                                                                  appViewModel.ActionSize = appViewModel.Size.Value - application.ByteSize;
                                                              }
                                                          }
                                                          else
                                                          {
                                                              // With no device size known, the whole offered byte
                                                              // size counts as the action size.
                                                              appViewModel.ActionSize = application.ByteSize;
                                                          }
                                                      }
                                                      else
                                                      {
                                                          // For NoAction items the cached selection is the
                                                          // inverse of the reported one; other actions cache
                                                          // it as reported. These items show only their own
                                                          // version and size, with no update values, and
                                                          // ActionSize equals the byte size.
                                                          if (application.RequiredAction == UpdateAction.NoAction)
                                                          {
                                                              appViewModel.IsSelectedCache = !application.Selected;
                                                          }
                                                          else
                                                          {
                                                              appViewModel.IsSelectedCache = application.Selected;
                                                          }
                                                          appViewModel.Version = application.Version;
                                                          appViewModel.Size = application.ByteSize;
                                                          appViewModel.UpdateVersion = null;
                                                          appViewModel.UpdateSize = null;
                                                          appViewModel.ActionSize = application.ByteSize;
                                                      }

                                                      appViewModel.Name = application.Name;
                                                      // IsSelected always mirrors the summary, while
                                                      // IsSelectedCache may differ as set above.
                                                      appViewModel.IsSelected = application.Selected;

                                                      // At this level only a non-empty child array leads
                                                      // into PopulateTreeListView, which recurses on any
                                                      // non-null array.
                                                      if (application.Children != null && application.Children.Length > 0)
                                                      {
                                                          LogService.Logger.InfoFormat("Loading Applications - check application's children.");
                                                          PopulateTreeListView(appViewModel, application.Children, NoCache);
                                                      }
                                                  }

                                                  // Swapping in the new list and clearing Loading
                                                  // shows the tree. The notifications tell the
                                                  // bindings about each change.
                                                  ApplicationManagementList = tempCollection;
                                                  Loading = false;
                                                  Waiting = false;
                                                  _showTaskString = false;
                                                  OnPropertyChanged("ShowloadingString");
                                                  OnPropertyChanged("ShowApplications");
                                                  OnPropertyChanged("ShowTaskString");
                                                  OnPropertyChanged("ApplicationManagementList");

                                                  LogService.Logger.InfoFormat("Loading Applications - refresh the pending action list");
                                                  // Pending actions are recalculated from the whole
                                                  // dictionary, children included.
                                                  UpdatePendingActionsDelegate(AppInfoDictionary);

                                                  // The memory bar is updated from the summary's
                                                  // system-update flag and total required space.
                                                  if (UpdateMemoryBarDelegate != null)
                                                  {
                                                      LogService.Logger.InfoFormat("Loading Applications - update the memory bar.");
                                                      UpdateMemoryBarDelegate(appSummary.IsSystemUpdate, appSummary.TotalRequiredSpace);
                                                  }
                                              }
                                          })
            );
        }

        /// <summary>
        /// Appends each entry of appInfos to parentViewModel.Children and recurses, using the same
        /// cache and field rules as the top level. Children always take their current size from
        /// GetDeviceAppSize, with no special ID case. It runs on the dispatcher thread because it
        /// is only called from LoadApplicationsSummary's dispatched delegate, and
        /// parentViewModel.Children must be non-null.
        /// </summary>
        private void PopulateTreeListView(ApplicationViewModel parentViewModel, IAppInfo[] appInfos, bool NoCache)
        {
            LogService.Logger.InfoFormat("Loading Applications - load application's children.");

            ApplicationViewModel appViewModel;

            foreach (var application in appInfos)
            {
                LogService.Logger.InfoFormat("Loading Applications - application name: {0}. Selected: {1}", application.Name, (application.Selected ? "true" : "false"));

                appViewModel = null;
                // Same cache handling as the top level: NoCache reuses an entry only if the ID
                // already appeared in this summary.
                if (NoCache)
                {
                    if (AppInfoDictionary.ContainsKey(application.ID) == false)
                    {
                        appViewModel = new ApplicationViewModel();
                        AppInfoDictionary.Add(application.ID, appViewModel);
                        appViewModel.ActionCache = application.RequiredAction;
                    }
                    else
                    {
                        appViewModel = AppInfoDictionary[application.ID];
                        if (appViewModel.Children != null)
                        {
                            appViewModel.Children.Clear();
                        }
                    }
                }
                else
                    if (AppInfoDictionary.ContainsKey(application.ID) == false)
                    {
                        appViewModel = new ApplicationViewModel();
                        AppInfoDictionary.Add(application.ID, appViewModel);
                        appViewModel.ActionCache = UpdateAction.NoAction;
                    }
                    else
                    {
                        appViewModel = AppInfoDictionary[application.ID];
                        appViewModel.ActionCache = application.RequiredAction;
                        if (appViewModel.Children != null)
                        {
                            appViewModel.Children.Clear();
                        }
                    }
                // Because AppInfoDictionary holds one view model per ID, an ID listed under
                // several parents places the same instance under each of them.
                parentViewModel.Children.Add(appViewModel);

                appViewModel.DoActionDelegate = this.ActionApps;
                appViewModel.GetAppInfoDelegate = this.GetAppInfo;
                
                appViewModel.ID = application.ID;
                appViewModel.IsEnable = !application.Required;
                appViewModel.Action = application.RequiredAction;


                // Same size rules as the top level: ActionSize is the absolute difference between
                // the offered and device sizes, or the full byte size when the device size is
                // unknown.
                if (application.RequiredAction == UpdateAction.Upgrade
                    || application.RequiredAction == UpdateAction.Install
                    || application.RequiredAction == UpdateAction.UpgradeOrStay)
                {
                    LogService.Logger.InfoFormat("Loading Applications - update application, name: {0}", application.Name);

                    appViewModel.IsSelectedCache = application.Selected;
                    appViewModel.Version = application.DeviceVersion;
                    appViewModel.Size = GetDeviceAppSize(application.ID);
                    appViewModel.UpdateVersion = application.Version;
                    appViewModel.UpdateSize = application.ByteSize;

                    if (appViewModel.Size != null)
                    {
                        if (application.ByteSize > appViewModel.Size.Value)
                        {
                            appViewModel.ActionSize = application.ByteSize - appViewModel.Size.Value;
                        }
                        else
                        {
                            appViewModel.ActionSize = appViewModel.Size.Value - application.ByteSize;
                        }
                    }
                    else
                    {
                        appViewModel.ActionSize = application.ByteSize;
                    }
                }
                else
                {
                    // Same selection-cache rule as the top level: NoAction items store the inverse
                    // of the reported selection.
                    if (application.RequiredAction == UpdateAction.NoAction)
                    {
                        appViewModel.IsSelectedCache = !application.Selected;
                    }
                    else
                    {
                        appViewModel.IsSelectedCache = application.Selected;
                    }
                    appViewModel.Version = application.Version;
                    appViewModel.Size = application.ByteSize;
                    appViewModel.UpdateVersion = null;
                    appViewModel.UpdateSize = null;
                    appViewModel.ActionSize = application.ByteSize;
                }

                appViewModel.Name = application.Name;
                appViewModel.IsSelected = application.Selected;

                // Recursion depth follows the nesting of the summary.
                if (application.Children != null)
                {
                    PopulateTreeListView(appViewModel, application.Children, NoCache);
                }
            }
        }

        /// <summary>
        /// Sums the device sizes of the application's modules found in _deviceModuleDictionary,
        /// then scales by ModelSizeformula and truncates to uint. Modules missing from the device
        /// list add nothing: they count as installed when device and source versions match and as
        /// new otherwise, and those counts are only logged. No details or no modules give 0.
        /// Example: two known modules of 1000 and 500 give 1800.
        /// </summary>
        private uint GetDeviceAppSize(string appId)
        {
            LogService.Logger.InfoFormat("Get device application size - application id: {0}.", appId);

            uint appSize = 0;

            uint orginalAppSize = 0;

            uint newModuleSize = 0;

            if (_deviceModuleDictionary != null)
            {
                // Requires a current LoaderClient, as GetAppDetails is called on it.
                var details = LoaderClient.GetAppDetails(appId);
                if (details != null)
                {
                    IModuleInfo[] modules = details.Modules;
                    LogService.Logger.InfoFormat("Get device application size - {0} modules.", modules != null ? modules.Length : 0);
                    if (modules != null)
                    {
                        foreach (var module in modules)
                        {
                            if (_deviceModuleDictionary.ContainsKey(module.Name) == true)
                            {
                                orginalAppSize++;
                                var moduleSize = _deviceModuleDictionary[module.Name];
                                appSize = appSize + moduleSize;

                                LogService.Logger.DebugFormat("Get module size - module name: {0}, size: {1}.", module.Name, moduleSize);
                            }
                            else
                            {
                                // v 9.0 fix 261271 if module is in the device but not in the core,
                                // the module is counted as installed module.
                                if (module.DeviceVersion == module.SourceVersion)
                                {
                                    orginalAppSize++;
                                    LogService.Logger.DebugFormat("Get module size (installed same version) - module name: {0}.", module.Name);

                                }
                                else
                                {
                                    newModuleSize++;
                                    LogService.Logger.DebugFormat("Get module size - module name: {0} is not installed.", module.Name);

                                }
                            }
                        }
                    }
                }
                
            }

            LogService.Logger.InfoFormat("Get device application size - {0} bits, installed {1} modules, uninstalled {2} modules.", appSize, orginalAppSize, newModuleSize);
            {
                // The product is computed in double and cut to uint. Example: 1001 * 1.2 = 1201.2
                // becomes 1201.
                uint modelsize = (uint)(appSize * ModelSizeformula);
                LogService.Logger.InfoFormat("Get device application real size - {0} bits.", modelsize);
                return modelsize;
            }

        }

        /// <summary>
        /// Toggles one application. If it is selected, its ID goes in the deselect list; otherwise
        /// it goes in the select list, and the other array stays null. The loader returns a new
        /// summary, and only items whose IsSelected differs from it get the new Action and
        /// IsSelected. Nothing happens without a valid session.
        /// </summary>
        public void ActionApps(ApplicationViewModel appViewModel)
        {
            LogService.Logger.InfoFormat("Do application action - application name: {0}.", appViewModel.Name);

            if (LoaderClient != null && LoaderClient.IsSessionValid())
            {
                string[] appIds = null;

                string[] deselectedAppIds = null;

                if (appViewModel.IsSelected)
                {
                    LogService.Logger.InfoFormat("Do application action - deselect application.");
                    deselectedAppIds = new string[1];
                    deselectedAppIds[0] = appViewModel.ID;
                }
                else
                {
                    LogService.Logger.InfoFormat("Do application action - select application.");

                    appIds = new string[1];
                    appIds[0] = appViewModel.ID;
                }

                LogService.Logger.InfoFormat("Do application action - loader client select applications.");
                // The returned summary can change the selection of other applications as well,
                // which the loop below picks up by ID.
                IAppUpdateSummary appSummary = LoaderClient.SelectApps(appIds, deselectedAppIds);

                LogService.Logger.InfoFormat("Do application action - get summary information.");
                IAppInfo[] appInfos = appSummary.Applications;

                if (appInfos != null)
                {
                    LogService.Logger.InfoFormat("Do application action - update application information.");

                    ApplicationViewModel tempViewModel;
                    foreach (var appInfo in appInfos)
                    {
                        if (AppInfoDictionary.ContainsKey(appInfo.ID))
                        {
                            tempViewModel = AppInfoDictionary[appInfo.ID];

                            // Items that already agree with the summary are left as they are.
                            if (tempViewModel.IsSelected != appInfo.Selected)
                            {
                                LogService.Logger.InfoFormat("Do application action - application ({0}) action updated.", tempViewModel.Name);

                                tempViewModel.Action = appInfo.RequiredAction;
                                tempViewModel.IsSelected = appInfo.Selected;
                            }
                        }

                        // Nested entries are walked by UpdateSelectAppsChildren with the same
                        // rule.
                        if (appInfo.Children != null)
                        {
                            LogService.Logger.InfoFormat("Do application action - update children application's action.");
                            UpdateSelectAppsChildren(appViewModel, appInfo.Children);
                        }
                    }

                    // Pending actions are refreshed only when the summary lists applications.
                    UpdatePendingActionsDelegate(AppInfoDictionary);
                }

                // ActionApps can run off the dispatcher thread, so the memory bar update is
                // dispatched.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                          delegate
                                          {
                                              if (UpdateMemoryBarDelegate != null)
                                              {
                                                  LogService.Logger.InfoFormat("Do application action - update the memory bar.");
                                                  UpdateMemoryBarDelegate(appSummary.IsSystemUpdate, appSummary.TotalRequiredSpace);
                                              }
                                          })
                );
            }
        }

        public void GetAppInfo(ApplicationViewModel appViewModel, AppInfoViewModel infoViewModel)
        {
            LogService.Logger.InfoFormat("Get application information - start.");
            if (LoaderClient != null && LoaderClient.IsSessionValid())
            {
                LogService.Logger.InfoFormat("Get application information - loader client gets the application ({0}) details.", appViewModel.Name);

                IAppDetailedInfo details = LoaderClient.GetAppDetails(appViewModel.ID);
                if (details != null)
                {
                    infoViewModel.AppName = details.Name;
                    infoViewModel.AppVersion = details.Version;
                    infoViewModel.AppCompany = details.Vendor;
                    infoViewModel.AppCopyright = details.CopyRight;
                    infoViewModel.AppLocation = details.Source;
                    infoViewModel.AppDescription = details.Description;

                    IModuleInfo[] modules = details.Modules;

                    if (modules != null)
                    {
                        Module viewModel;
                        foreach (var module in modules)
                        {
                            viewModel = new Module();
                            viewModel.Name = module.Name;
                            viewModel.InstalledVersion = module.DeviceVersion;
                            viewModel.AvailableVersion = module.SourceVersion;

                            infoViewModel.Modules.Add(viewModel);
                        }
                    }

                    IAppDependency[] dependencies = details.Dependencies;

                    if (dependencies != null)
                    {
                        Dependency viewModel;
                        foreach (var dependency in dependencies)
                        {
                            viewModel = new Dependency();
                            viewModel.Name = dependency.Name;
                            viewModel.Size = dependency.ByteSize;

                            infoViewModel.Dependencies.Add(viewModel);
                        }
                    }
                }
            }

            LogService.Logger.InfoFormat("Get application information - finish.");

        }

        /// <summary>
        /// Applies the selection-change rule to nested entries by ID through AppInfoDictionary. IDs
        /// not in the cache are skipped, but their children are still visited. The appViewModel
        /// argument is handed down unchanged.
        /// </summary>
        private void UpdateSelectAppsChildren(ApplicationViewModel appViewModel, IAppInfo[] appInfos)
        {
            LogService.Logger.InfoFormat("Do application action - start to update children application's action.");
            ApplicationViewModel tempViewModel;
            foreach (var appInfo in appInfos)
            {
                if (AppInfoDictionary.ContainsKey(appInfo.ID))
                {
                    tempViewModel = AppInfoDictionary[appInfo.ID];

                    if (tempViewModel.IsSelected != appInfo.Selected)
                    {
                        LogService.Logger.InfoFormat("Do application action - application ({0}) action updated.", tempViewModel.Name);

                        tempViewModel.Action = appInfo.RequiredAction;
                        tempViewModel.IsSelected = appInfo.Selected;
                    }
                }

                if (appInfo.Children != null)
                {
                    UpdateSelectAppsChildren(appViewModel, appInfo.Children);
                }
            }
        }

        /// <summary>
        /// Validates the selection with the loader: an error message stops with a dialog, a warning
        /// asks Yes/No, and otherwise syncing goes ahead. Syncing clears the cache, creates a
        /// progress view, acquires the device and runs UpdateDevice in the callback. It then shows
        /// the progress view if it still exists and reloads with RefreshApplications.
        /// </summary>
        public void SyncApplications()
        {
            LogService.Logger.InfoFormat("Sync application - start.");

            if (LoaderClient != null && LoaderClient.IsSessionValid())
            {
                var sync = false;

                LogService.Logger.InfoFormat("Sync application - validate loader client.");
                IValidationResult validationResult = LoaderClient.ValidateUpdate();
                // An error message takes precedence over a warning; a dialog dismissed with
                // anything but Yes leaves sync false.
                if (!string.IsNullOrEmpty(validationResult.ErrorMessage))
                {
                    
                    MessageDialogBox.ShowMessage(Language.ApplicationName,
                                                Language.AppSyncErrorHeader,
                                                validationResult.ErrorMessage,
                                                MessageBoxImage.Hand, 
                                                MessageBoxButton.OK);
                }
                else if (!string.IsNullOrEmpty(validationResult.WarningMessage))
                {
                    if (MessageDialogBox.ShowMessage(Language.ApplicationName,
                                                   Language.AppSyncErrorHeader,
                                                   validationResult.WarningMessage,
                                                   MessageBoxImage.Exclamation, 
                                                   MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        sync = true;
                    }
                }
                else
                {
                    sync = true;
                }

                if (sync)
                {
                    LogService.Logger.InfoFormat("Sync application - start sync applications.");
                    // InProgress is set and the main view refreshed before any device work starts.
                    InProgress = true;
                    _mainViewModel.Refresh(true);
                    _mainViewModel.RefreshUI();

                    LogService.Logger.InfoFormat("Sync application - clear cache.");
                    // Cache and list are emptied, so the reload after sync builds fresh view
                    // models.
                    Clear(true);

                    // Created before the acquire request, so UpdateLoadingProgress can route
                    // progress to it while the device updates.
                    Progress = new AppManagementProgressViewModel();

                    LogService.Logger.InfoFormat("Sync application - acquire device.");
                    var result = DeviceAcquireResult.Available;
                    result = CurrentDevice.AcquireDeviceRequest(this, DevicePriority.Normal, DeviceClientPriority.InteractiveUser, TransportType.Bluetooth,
                       delegate(IDevice device, object token, DeviceAcquireResult acquireResult)
                       {
                           // On failure, the Bluetooth dialog appears for NotAvailable and the
                           // progress view is closed.
                           if (acquireResult != DeviceAcquireResult.Available)
                           {
                               LogService.Logger.ErrorFormat("Sync application - AcquireDeviceRequest failed. Error: {0}", acquireResult);

                               if (result == DeviceAcquireResult.NotAvailable)
                               {
                                   Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                                     {
                                         MessageDialogBox.ShowMessage(Language.ApplicationName,
                                                                            Language.AppSyncErrorHeader,
                                                                            Language.AppNoBluetooth,
                                                                            MessageBoxImage.Hand,
                                                                            MessageBoxButton.OK);
                                     }));
                                  
                               }

                               // Invoke blocks until CloseView has run, so Progress is still set
                               // then and is cleared only on the next line.
                               Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                                {
                                    if (Progress != null)
                                    {
                                        Progress.CloseView();
                                    }
                                }));
                               Progress = null;
                               InProgress = false;
                               return;
                           }
                           else
                           {
                               try
                               {
                                   LogService.Logger.ErrorFormat("Sync application - validate device access.");
                                   // Device access is checked with the current LoaderClient before
                                   // updating. Exceptions from either call are logged and not
                                   // rethrown, so the progress view still closes and the reload
                                   // still happens.
                                   device.ValidateDeviceAccess(token, LoaderClient);
                                   LogService.Logger.ErrorFormat("Sync application - update device.");
                                   LoaderClient.UpdateDevice(false);
                                   LogService.Logger.ErrorFormat("Sync application - update device done.");
                               }
                               catch (Exception ex)
                               {
                                   LogService.Logger.Error("Sync application - update device exception", ex);
                               }
                               // Progress is the instance created before the request, still set
                               // because it is cleared only after this Invoke returns.
                               Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                                {
                                    Progress.CloseView();
                                }));
                               Progress = null;
                               InProgress = false;
                           }
                       }
                   );

                    // This handles failures reported straight away, on the calling thread. The
                    // reload still runs after it.
                    if (result != DeviceAcquireResult.Available)
                    {
                        LogService.Logger.ErrorFormat("Sync application - AcquireDeviceRequest failed.");
                        if (result == DeviceAcquireResult.NotAvailable)
                        {
                            MessageDialogBox.ShowMessage(Language.ApplicationName,
                                                                   Language.AppSyncErrorHeader,
                                                                   Language.AppNoBluetooth,
                                                                   MessageBoxImage.Hand,
                                                                   MessageBoxButton.OK);
                            
                        }

                        Progress = null;
                        InProgress = false;
                    }

                    // If the callback has already run synchronously and set Progress to null, no
                    // view is shown.
                    var progress = Progress;
                    if (progress != null)
                    {
                        // The view is owned by the application's main window, and the reload below
                        // runs once ShowView returns.
                        progress.ShowView(Application.Current.MainWindow);
                    }

                    LogService.Logger.ErrorFormat("Sync application - refresh application (Loading Applications).");
                    // The reload disposes the loader client used for the sync and creates a new
                    // one for the updated device.
                    RefreshApplications();
                }
            }
        }

        /// <summary>
        /// Routes loader progress. With a progress view open, a task ID other than LastTask updates
        /// the install task name, description and step counts, while LastTask switches the view to
        /// its reboot state. Without a view, only the task name goes to LoadingTaskText. Nothing is
        /// shown if Tasks is null or empty.
        /// </summary>
        public void UpdateLoadingProgress(IProgressUpdateSummary progressDetails)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                          delegate
                                          {
                                              if (Progress != null)
                                              {
                                                  if (Tasks != null && Tasks.Count > 0)
                                                  {
                                                      if (progressDetails.TaskID != LastTask)
                                                      {
                                                          if (Tasks.ContainsKey(progressDetails.TaskID))
                                                          {
                                                              Progress.InstallTask = Tasks[progressDetails.TaskID];
                                                          }

                                                          // The sub-task description is preferred, and the
                                                          // overall description is used when it is null.
                                                          if (progressDetails.SubTaskProgress.Description != null)
                                                          {
                                                              Progress.TaskDescription = progressDetails.SubTaskProgress.Description;
                                                          }
                                                          else
                                                          {
                                                              Progress.TaskDescription = progressDetails.OverrallProgress.Description;
                                                          }
                                                          // Step counts are added with the plural format when
                                                          // TotalSteps is above 1 and the singular format when
                                                          // it is exactly 1. The format is filled with
                                                          // description, current step and total; for example
                                                          // "Copying", 2 and 5 use the plural format.
                                                          if (progressDetails.SubTaskProgress.TotalSteps > 0)
                                                          {
                                                              Progress.TaskDescription = string.Format(progressDetails.SubTaskProgress.TotalSteps > 1 ? Language.BackupRestoreDatabaseRecordFormats : Language.BackupRestoreDatabaseRecordFormat, Progress.TaskDescription, progressDetails.SubTaskProgress.CurrentStep, progressDetails.SubTaskProgress.TotalSteps);
                                                          }
                                                          // The overall step counts drive the progress bar.
                                                          Progress.TotalProgress = progressDetails.OverrallProgress.TotalSteps;
                                                          Progress.CurrentProgress = progressDetails.OverrallProgress.CurrentStep;
                                                      }
                                                      else
                                                      {
                                                          // Reboot phase: the install flag goes off and the
                                                          // description is cleared, leaving only the reboot
                                                          // task name.
                                                          Progress.IsInstall = false;
                                                          Progress.TaskDescription = null;
                                                          if (Tasks.ContainsKey(progressDetails.TaskID))
                                                          {
                                                              Progress.RebootTask = Tasks[progressDetails.TaskID];
                                                          }
                                                      }
                                                  }
                                              }
                                              else
                                              {
                                                  if (Tasks != null && Tasks.Count > 0 && Tasks.ContainsKey(progressDetails.TaskID))
                                                  {
                                                      LoadingTaskText = Tasks[progressDetails.TaskID];
                                                      OnPropertyChanged("LoadingTaskText");
                                                  }
                                              }
                                          })
            );
        }

        /// <summary>
        /// The text is stored without a change notification, so it appears once a later refresh
        /// announces LoadingApplicationsText. The dialog is shown on the dispatcher thread.
        /// </summary>
        public void HandleLoadingError(string errorDescription)
        {
            LoadingApplicationsText = errorDescription;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                   {
                        MessageDialogBox.ShowMessage(Language.AppManagementProgressTitle,
                                                                Language.AppLoadingAppsError,
                                                                errorDescription,
                                                                MessageBoxImage.Hand,
                                                                MessageBoxButton.OK);
                   })
               );
        }

        /// <summary>
        /// Stores the task table and sets LastTask to the key the enumeration yields last. An empty
        /// table leaves LastTask unchanged.
        /// </summary>
        public void SetTasks(Dictionary<int, string> tasks)
        {
            Tasks = tasks;

            foreach (KeyValuePair<int, string> task in Tasks)
            {
                LastTask = task.Key;
            }
        }

        /// <summary>
        /// Handler for the loader client's SessionInvalidated event. It re-acquires the device and,
        /// if the device is available, starts a new load through the main view model on the
        /// dispatcher thread. Any other acquire result does nothing.
        /// </summary>
        internal void LoaderClientInvalidated()
        {
            LogService.Logger.Info("Loader client invalidate - acquire device.");

            var result = CurrentDevice.AcquireDeviceRequest(this, DevicePriority.Normal, DeviceClientPriority.InteractiveUser, TransportType.Bluetooth,
                 delegate(IDevice device, object token, DeviceAcquireResult acquireResult)
                 {
                     if (acquireResult == DeviceAcquireResult.Available)
                     {
                         Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                                       delegate
                                                       {
                                                           LogService.Logger.Info("Sync application - Loading Applications execute.");
                                                           LoadApplicationExecute();
                                                       }));
                     }
                 }
             );
        }

        /// <summary>
        /// WebSL - check to see if policy policy allows WebSL by calling pm.IsWebSLEnabled()
        /// </summary>
        /// <param name="Token"></param>
        /// <param name="CurrentDevice"></param>
        private void IsWebSLEnabled(object Token, IDevice CurrentDevice)
        {
            bool websl = false;
            // Only the return value is kept; websl is not read after the call. The CurrentDevice
            // parameter hides the property, so the device granted by the acquire callback is the
            // one checked.
            _isWebSLEnabled = _policyManager.IsWebSLEnabled(Token, CurrentDevice, ref websl);
        }
    }
}
