/*
 * Drives the main add-in sync screen. It builds plugin view models from the add-in manager for the
 * current device, and it exposes refresh, synchronize, configure and details commands. It tracks
 * whether the device is supported and online through aggregator events handled on the UI thread.
 * Synchronizing can start from the toolbar command or from a task enlisted into the shared
 * sync-all list. Either way it acquires the current device and runs the add-in manager on a
 * separate STA thread. Progress comes back through plugin events into a SyncProgressViewModel, and
 * HasSyncableAddin decides whether either path does any work.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Threading;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Commands;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Logging;
using CalneVio.Services.Tasks;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using CalneVio.AddinSync.Model;
using CalneVio.AddinSync.Resources;
using CalneVio.AddinSync.View;

namespace CalneVio.AddinSync.ViewModel
{
    /// <summary>
    /// ViewModel for the main window
    /// </summary>
    internal class MainViewModel : ApplicationContentViewModel, IDeviceClient
    {
        #region internal properties

        /// <summary>
        /// RefreshAddInsCommand
        /// </summary>
        public CommandBase RefreshAddInsCommand { get; private set; }

        /// <summary>
        /// SynchronizeAddInsCommand command
        /// </summary>
        public CommandBase SynchronizeAddInsCommand { get; private set; }

        /// <summary>
        /// List of plugins
        /// </summary>
        public List<PluginViewModel> Plugins { get; private set; }

        /// <summary>
        /// Menu view model
        /// </summary>
        public SyncMenuItemsViewModel MenuItemsViewModel { get; internal set; }

        #endregion

        #region private members

        /// <summary>
        /// Created once in the constructor. It lists the registered add-ins per device, processes
        /// them, takes cancel requests and raises the plugin events handled by OnPluginEvent.
        /// </summary>
        private AddinManager _pluginMgr;
        private IDeviceManager _deviceMgr;

        /// <summary>
        /// about status message of register to service
        /// </summary>
        private object _statusMessageViewModel;
        /// <summary>
        /// Initial status shown before any device change arrives: a connect-device image and no
        /// progress bar.
        /// </summary>
        private StatusMessageViewModel _connectDeviceMessage;
        /// <summary>
        /// Set only by CurrentDeviceChangedEventHandler and null while no device is current, so
        /// most members test it for null before use.
        /// </summary>
        private IDevice CurrentDevice { get; set; }
        private bool _isDeviceSupported;
        /// <summary>
        /// True when at least one plugin is checked. OnSelectionChanged recomputes it after each
        /// list rebuild and each checked-state change.
        /// </summary>
        private bool HasSyncableAddin { get; set; }

        #endregion

        #region public properties

        /// <summary>
        /// Is this phone supported
        /// </summary>
        public bool IsDeviceSupported
        {
            get
            {
                return _isDeviceSupported;
            }
            set
            {
                // Returning early on an unchanged value stops redundant PropertyChanged
                // notifications.
                if (value == _isDeviceSupported)
                {
                    return;
                }

                _isDeviceSupported = value;
                OnPropertyChanged("IsDeviceSupported");
            }
        }


        public object StatusMessage
        {
            get
            {
                return _statusMessageViewModel;
            }
            set
            {
                _statusMessageViewModel = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Read live from CurrentDevice on every get. The setter ignores its value and only raises
        /// PropertyChanged, which makes bindings read the getter again.
        /// </summary>
        public bool IsDeviceConnected
        {
            get
            {
                if (CurrentDevice != null && CurrentDevice.IsOnline)
                {
                    return true;
                }
                return false;
            }
            set
            {
                OnPropertyChanged("IsDeviceConnected");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public MainViewModel()
        {
            // The resolver supplies the device manager and the event aggregator used below.
            var root = AddinSyncApplication.Resolver;

            // Set our resource strings to the current UICulture
            Language.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            // Initialize the status message to a generic message for loading
            _connectDeviceMessage = new StatusMessageViewModel();
            _connectDeviceMessage.ShowProgressBar = false;
            _connectDeviceMessage.ShowConnectDeviceImage = true;
            StatusMessage = _connectDeviceMessage;

            // Initialize the plugin manager
            _pluginMgr = new AddinManager();
            // Hooked up before any processing, so progress and content-protection events from
            // every run reach OnPluginEvent.
            _pluginMgr.PluginEvent += new AddinManager.PluginEventDelegate(OnPluginEvent);
            _deviceMgr = root.Resolve<IDeviceManager>();

            // Initialize our tool bar commands
            RefreshAddInsCommand = new CommandBase(p => RefreshPluginsExecute(), p => RefreshPluginsCanExecute());
            SynchronizeAddInsCommand = new CommandBase(p => SynchronizePluginsExecute(), p => SynchronizePluginsCanExecute());
            // Starts as supported until the first current-device change event decides otherwise.
            IsDeviceSupported = true;
            MenuItemsViewModel = new SyncMenuItemsViewModel();
            // The menu reuses the toolbar's synchronize command, so both entries share the same
            // can-execute rule.
            MenuItemsViewModel.SyncByTypeCommand = this.SynchronizeAddInsCommand;

            var eAgg = root.Resolve<IEventAggregator>();
            var mEvent = eAgg.GetEvent<CurrentDeviceChangeEvent>();
            // Both subscriptions use ThreadOption.UIThread, so the handlers can set bound
            // properties and StatusBarContent directly.
            mEvent.Subscribe(CurrentDeviceChangedEventHandler, ThreadOption.UIThread);
            eAgg.GetEvent<DeviceAttributesChangedEvent>().Subscribe(HandleDeviceAttributesChangedEvent, ThreadOption.UIThread);

            // When the sync-all command runs, this handler gets the shared task list and may
            // append its own add-in task to it.
            DelegateCommand<List<TaskViewModel>> enlistTaskCommand = new DelegateCommand<List<TaskViewModel>>(HandleSyncEnlistment);

            Common.Commands.InternalCommands.EnlistSyncAllTasksCommand.RegisterCommand(enlistTaskCommand);

            // At this point CurrentDevice is still null, so the first list is built by asking the
            // manager for add-ins with a null device.
            updatePluginViewModels();
        }

        #endregion

        #region Device event handlers

        internal void CurrentDeviceChangedEventHandler(IDevice newDevice)
        {
            // Set this CurrentDevice to newDevice
            CurrentDevice = newDevice;

            // A device counts as unsupported when there is none or when its capabilities report no
            // desktop channel service.
            if ((CurrentDevice == null) || ((CurrentDevice != null) && (CurrentDevice.Capabilities.ServiceDesktopChannelSupported == false)))
            {
                LogService.Logger.DebugFormat("Desktop channel service not supported by device: {0}", CurrentDevice);
                this.IsDeviceSupported = false;
            }
            else
            {
                LogService.Logger.DebugFormat("Desktop channel service supported by device: {0}", CurrentDevice);
                this.IsDeviceSupported = true;
            }

            // The status bar is cleared here for a missing or unsupported device. Otherwise it is
            // rebuilt only when an IsOnline attribute change arrives.
            if (CurrentDevice == null || IsDeviceSupported == false)
            {
                StatusBarContent = null;
            }

            // Rebuilds the plugin list for the new device. InvalidateRequerySuggested then makes
            // WPF re-run CanExecute, for example SynchronizePluginsCanExecute, which depends on
            // CurrentDevice.
            RefreshPluginsExecute();
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// handle event to change registering to service message
        /// </summary>
        /// <param name="eventData"></param>
        internal void HandleDeviceAttributesChangedEvent(IDeviceAttributeChangedEventData eventData)
        {
            // Attribute changes from any device other than the current one are ignored.
            if (!eventData.Device.Equals(CurrentDevice))
            {
                return;
            }

            // Only an online-state change matters: it rebuilds or clears the status bar and
            // refreshes IsDeviceConnected.
            if (eventData.ChangedAttribute == DeviceAttributeChangeItem.IsOnline)
            {
                SetStatusBarContent();

                IsDeviceConnected = CurrentDevice.IsOnline;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates the content for the status bar
        /// </summary>
        private void SetStatusBarContent()
        {
            // While there is no device or it is offline, the status bar shows nothing.
            if (CurrentDevice == null || !CurrentDevice.IsOnline)
            {
                StatusBarContent = null;
                return;
            }

            // Two entries: this screen's add-in sync command and the application-wide sync-all
            // command.
            var menuItems = new List<SyncMenuItemViewModel>
            {
                new SyncMenuItemViewModel
                {
                    Command = SynchronizeAddInsCommand,
                    Label = Language.SyncAddins,
                    ImageType =  SyncMenuItemImageType.AddinSyncImage
                },
                new SyncMenuItemViewModel
                {
                    Command = Common.Commands.ApplicationCommands.SyncAllCommand,
                    Label = Common.Resources.Language.SyncAll
                }
            };

            StatusBarContent = new SyncViewModel[]
			{
					new SyncViewModel(menuItems)
			};
        }

        private void updatePluginViewModels()
        {
            // The list depends on the device, and CurrentDevice may be null here.
            List<IPlugin> plugins = _pluginMgr.GetRegisteredAddins(CurrentDevice);
            List<PluginViewModel> pluginvms = new List<PluginViewModel>();
            foreach (IPlugin plugin in plugins)
            {
                PluginViewModel pluginvm = new PluginViewModel(plugin);

                // Create commands and delegates
                pluginvm.ConfigureCommand = new CommandBase(p => ConfigurePluginExecute(pluginvm), p => ConfigurePluginCanExecute(pluginvm));
                pluginvm.ShowDetailsCommand = new CommandBase(p => ShowPluginDetailsExecute(pluginvm), p => ShowPluginDetailsCanExecute(pluginvm));
                pluginvms.Add(pluginvm);

                // Changing a plugin's checked state calls OnSelectionChanged, which keeps
                // HasSyncableAddin current.
                pluginvm.SelectionChangedEvent += new PluginViewModel.SelectionChangedNotify(OnSelectionChanged);
            }

            // The list is replaced as a whole. RefreshPluginsExecute raises the Plugins change
            // afterwards so bindings pick up the new instance.
            Plugins = pluginvms;

            // Recomputed for the new list. For example, plugins A unchecked and B checked give
            // HasSyncableAddin true, while an empty list gives false.
            OnSelectionChanged();
        }

        /// <summary>
        /// Refresh button clicked event handler
        /// </summary>
        internal void RefreshPluginsExecute()
        {
            updatePluginViewModels();
            OnPropertyChanged("Plugins");
        }

        /// <summary>
        /// Checks to see if the RefreshCommand can execute
        /// </summary>
        /// <returns>If the command can execute</returns>
        internal bool RefreshPluginsCanExecute()
        {
            return true;
        }

        internal void OnSelectionChanged()
        {
            HasSyncableAddin = false;

            // The loop stops at the first checked plugin, since one is enough to allow
            // synchronizing.
            foreach (PluginViewModel plugin in Plugins)
            {
                if (plugin.IsChecked)
                {
                    HasSyncableAddin = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Commanding handler for configure command
        /// </summary>
        /// <param name="pluginvm"></param>
        internal void ConfigurePluginExecute(PluginViewModel pluginvm)
        {
            // The main window's native handle, converted to uint, is passed to the plugin as the
            // parent for its configuration UI.
            WindowInteropHelper helper = new WindowInteropHelper(Application.Current.MainWindow);
            pluginvm.Plugin.Configure((uint)helper.Handle.ToInt32());
        }
        internal bool ConfigurePluginCanExecute(PluginViewModel pluginvm)
        {
            // Configure is available only for plugins that report they can be configured.
            return pluginvm.Plugin.IsConfigurable;
        }

        internal void ShowPluginDetailsExecute(PluginViewModel pluginvm)
        {
            DetailsView detailDialog = new DetailsView();
            // The details dialog is owned by the main window and shown modally, so this call
            // returns only after it closes.
            detailDialog.Owner = System.Windows.Application.Current.MainWindow;
            detailDialog.DataContext = pluginvm;
            detailDialog.ShowDialog();
            detailDialog = null;
        }

        internal bool ShowPluginDetailsCanExecute(PluginViewModel pluginvm)
        {
            return true;
        }

        internal bool SynchronizePluginsCanExecute()
        {
            // Synchronizing is allowed only while a current device is online.
            // CurrentDeviceChangedEventHandler triggers a requery when that changes.
            return (CurrentDevice != null && CurrentDevice.IsOnline);
        }

        internal void SynchronizePluginsExecute()
        {
            // With nothing checked, the user sees an exclamation message, and no progress dialog
            // opens and no device is acquired.
            if (!HasSyncableAddin)
            {
                // Display an information message stating there is nothing to do
                MessageDialogBox.ShowMessage(Language.ApplicationName,
                    Language.FeatureName,
                    Language.AddInHeadline,
                    MessageBoxImage.Exclamation,
                    MessageBoxButton.OK);

                return;
            }

            // Create our progress bar. It will spawn another thread to do the work that was selected
            SyncProgressViewModel progressViewModel = new SyncProgressViewModel();
            // Cancel on the progress dialog is forwarded to the add-in manager through
            // OnCancelOperation.
            progressViewModel.CancelEvent += new SyncProgressViewModel.CancelEventHandler(OnCancelOperation);

            ProgressDialog progressDlg = new ProgressDialog(progressViewModel);
            progressDlg.Owner = Application.Current.MainWindow;
            // Processing starts in Loaded, after the dialog has been created and shown, so its
            // native handle can be given to the plugins.
            progressDlg.Loaded += delegate(object sender, RoutedEventArgs eventArgrs)
            {
                WindowInteropHelper helper = new WindowInteropHelper(progressDlg);
                uint windowHandle = (uint)helper.Handle.ToInt32();

                // Process plug-ins in a separate thread
                ProcessPlugins(windowHandle, progressViewModel);
            };

            // ShowDialog blocks this call until the progress dialog is closed.
            progressDlg.ShowDialog();
            progressDlg = null;
        }

        internal void ProcessPlugins(uint windowHandle, SyncProgressViewModel progressViewModel)
        {
            // This view model is the requesting client, at normal priority, with no timeout, over
            // USB/Ethernet transport. The callback does the work only when acquisition succeeds.
            DeviceAcquireResult result = CurrentDevice.AcquireDeviceRequest(this, DevicePriority.Normal, Timeout.Infinite, TransportType.UsbEthernet,
                delegate(IDevice device, object token, DeviceAcquireResult _result)
            {
                if (_result == DeviceAcquireResult.OK)
                {
                    // The add-in manager runs on a new STA thread that gets the window handle.
                    // Join waits for it to finish before progress is set to complete (1.0) and
                    // Finish is called.
                    Thread tgThread = new Thread(delegate(object hwnd){
                            _pluginMgr.ProcessPlugins((uint)hwnd, device, token, progressViewModel);
                        });
                    tgThread.SetApartmentState(ApartmentState.STA);
                    tgThread.Start(windowHandle);
                    tgThread.Join();

                    progressViewModel.ProgressPercentage = 1.0;
                    progressViewModel.Description = Resources.Language.ProgressCompleteMessage;
                    progressViewModel.Finish();
                }
            });
            // If the acquire request itself fails, Finish is still called, so the progress view
            // model is finished even though no plugin ran.
            if (result != DeviceAcquireResult.OK)
            {
                progressViewModel.Finish();
            }
        }

        /// <summary>
        /// Event handler for plugin events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="pluginEvent"></param>
        public IPluginEvent.EventResult OnPluginEvent(Object sender, IPluginEvent pluginEvent)
        {
            // A direct cast is used here: a sender of another type throws InvalidCastException,
            // and a null sender skips all handling.
            SyncProgressViewModel progressViewModel = (SyncProgressViewModel)sender;

            if (progressViewModel != null)
            {
                if (pluginEvent.Type == IPluginEvent.EventType.ProgressChanged)
                {
                    // An empty description or a non-positive value keeps the previous text or
                    // percentage. For example, a Value of 0.5 replaces the percentage, while 0.0
                    // leaves it unchanged.
                    if (pluginEvent.Description.Length > 0)
                    {
                        progressViewModel.Description = pluginEvent.Description;
                    }

                    if (pluginEvent.Value > 0.0)
                    {
                        progressViewModel.ProgressPercentage = pluginEvent.Value;
                    }
                }
                else if (pluginEvent.Type == IPluginEvent.EventType.ContentProtectionNotify)
                {
                    IDeviceEventHandler deh = AddinSyncApplication.Resolver.Resolve<IDeviceEventHandler>();
                    // Any positive Value becomes true and zero or below becomes false. This is
                    // passed to the device event handler with a null first argument.
                    deh.DeviceContentProtectionEvent(null, (pluginEvent.Value > 0 ? true : false));
                }
            }

            // Every event is reported as handled, whatever its type and even when the sender was
            // null.
            return IPluginEvent.EventResult.Handled;
        }

        /// <summary>
        /// Event handle for the cancel event
        /// </summary>
        /// <param name="sender">Progress bar view model</param>
        internal void OnCancelOperation(Object sender)
        {
            _pluginMgr.OnCancelEvent();
        }

        private void HandleSyncEnlistment(List<TaskViewModel> tasks)
        {
            // An add-in task is added to the sync-all list only when the device is online and at
            // least one plugin is checked. Otherwise the list is left unchanged.
            if(CurrentDevice != null && CurrentDevice.IsOnline && HasSyncableAddin)
            {
                SyncProgressViewModel progressViewModel = new SyncProgressViewModel();
                progressViewModel.CancelEvent += OnCancelOperation;
                Task syncTask = new Task(Language.SyncTaskName);
                syncTask.AddOperation(new Operation(() =>
                {
                    // The operation's body runs when the task executes, and it blocks until the
                    // progress view model signals completion.
                    ManualResetEvent operationComplete = new ManualResetEvent(false);

                    // Completion sets the reset event, which releases the WaitOne at the end of
                    // this operation.
                    progressViewModel.CompleteEvent += p => operationComplete.Set();

                    uint windowHandle = 0;

                    #region Obtain windows handle
                    // The handle is read on the dispatcher thread at Send priority, and op.Wait
                    // blocks until it has been read. It defaults to the main window and is
                    // replaced by the first active window, such as an open dialog.
                    var op = Dispatcher.BeginInvoke(DispatcherPriority.Send,
                         new SendOrPostCallback(delegate(Object d)
                         {
                             WindowInteropHelper helper = new WindowInteropHelper(Application.Current.MainWindow);
                             windowHandle = (uint)helper.Handle.ToInt32();

                             foreach (Window w in Application.Current.Windows)
                             {
                                 if (w.IsActive)
                                 {
                                     helper = new WindowInteropHelper(w);
                                     windowHandle = (uint)helper.Handle.ToInt32();
                                     break;
                                 }
                             }
                         }), null);
                    op.Wait();

                    #endregion

                    // ProcessPlugins may return before the work ends, so WaitOne holds the
                    // operation until CompleteEvent fires.
                    this.ProcessPlugins(windowHandle, progressViewModel);
                    operationComplete.WaitOne();
                }));

                // Creates a progress bar now
                TaskViewModel vm = new TaskViewModel(syncTask, progressViewModel);

                tasks.Add(vm);
            }
        }

        #endregion

        #region IDeviceClient Members

        /// <summary>
        /// Fixed identity strings for this view model in its role as the device client passed to
        /// AcquireDeviceRequest.
        /// </summary>
        public string Name
        {
            get { return "AddinSync"; }
        }

        public string Status
        {
            get { return "ProcessPlugins"; }
        }

        public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            // No context strings are supplied: the method returns false for every id and leaves v
            // unchanged.
            return false;
        }

        #endregion
    }
}
