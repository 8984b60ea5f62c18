using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CalneVio.CertSync.Model;
using CalneVio.CertSync.Resources;
using System.Windows.Data;
using System.Windows.Controls;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.ViewModel;
using System.Threading;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using CalneVio.Services.PolicyManager;
using System.Diagnostics.CodeAnalysis;
using CalneVio.Services.Configuration;
using System.Windows.Input;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using CalneVio.Services.Interfaces.BesIntegration;
using CalneVio.CertSync.View;
using CalneVio.Common.Extensions;
using CalneVio.Common.Constants;
using System.IO;
using System.Windows.Forms;
using CalneVio.CertSync;
using System.Runtime.CompilerServices;
using System.Timers;
using CalneVio.Services.Tasks;


using System.Reflection;
using Application = System.Windows.Application;

namespace CalneVio.CertSync.ViewModel
{
    /// <summary>
    /// Prism's ModuleDependency attribute names the module, here the managed CertSync library
    /// module, that this type depends on.
    /// </summary>
    [ModuleDependency ("CalneVio.ManagedCertSyncLib")]
    public class MainViewModel : ApplicationContentViewModel, IDeviceClient
    {
        /// <summary>
        /// Holds the view model of the most recent keystore password prompt. LaunchPasswordSequence
        /// assigns it on the dispatcher, and the password code reads its Password straight after
        /// the modal prompt returns.
        /// </summary>
        private StorePasswordPromptViewModel _keyStoreViewModel;
        /// <summary>
        /// Guards _isPasswordInitiated, which the init task's end handler sets on a worker thread
        /// and Cleanup clears.
        /// </summary>
        private object _passwordLock = new object();
        /// <summary>
        /// This instance is used only to run the per-database commands in
        /// GetCertificatesFromDevice; the device, the library and the settings are reached through
        /// static CertSyncModel members instead.
        /// </summary>
        private CertSyncModel _model;
        /// <summary>
        /// Rebuilt on each GetCertificatesFromDevice call. Each key is a device database name, and
        /// each command expects a DatabaseOperationContext as its parameter and returns at once for
        /// anything else.
        /// </summary>
        private Dictionary<string, CommandBase> _deviceDbCommands;
        /// <summary>
        /// True once the library has been created for the current session. InitializeCertSyncLib,
        /// InitializeView and ActivateView test it, and Cleanup sets it back to false.
        /// </summary>
        private bool _initialized;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// One progress view model serves every setup dialog. ActivateView adds OnCancelOperation
        /// to its CancelEvent each time the setup task runs, and InitProgress calls Finish on it.
        /// </summary>
        internal CertSyncProgressViewModel initProgressViewModel = new CertSyncProgressViewModel();
        /// <summary>
        /// The list bound to the view. It is null after IsAuthenticated is set to false, and
        /// GetCertificates creates a new collection when it finds null.
        /// </summary>
        private ObservableCollection<ICertificate> _certificates = null;
        /// <summary>
        /// Default collection view of _certificates. The FilterString setter fetches it again
        /// before attaching the filter predicate.
        /// </summary>
        private ICollectionView _certDataView = null;
        private IPolicyManager _policyManager;
        /// <summary>
        /// Set once the keystore password sequence has been started for this session, so the init
        /// dialog's end handler starts it only once until Cleanup.
        /// </summary>
        private bool _isPasswordInitiated = false;
        /// <summary>
        /// True while the hourly sync timer exists. Besides blocking a second timer, it lets
        /// LaunchPasswordSequence show a prompt while the view is hidden.
        /// </summary>
        private bool _isTimerStarted = false;
        /// <summary>
        /// Mirrors the auto-sync setting. The constructor and the online handler set it from the
        /// setting, and a disconnect or Cleanup sets it to false.
        /// </summary>
        private bool _canTimerStart = false;
        /// <summary>
        /// Hourly timer whose ticks start a timed synchronisation. It is built in StartSyncTimer
        /// and stopped by Cleanup.
        /// </summary>
        private DispatcherTimer _syncTimer;
        /// <summary>
        /// Serialises creation of the sync timer and of the retry timer.
        /// </summary>
        private object _timerLock = new object();
        /// <summary>
        /// Backing field for StatusMessage; it holds either the connect-device message or null.
        /// </summary>
        private object _statusMessageViewModel;
        /// <summary>
        /// Built once in the constructor and reused whenever no online device is current.
        /// </summary>
        private StatusMessageViewModel _connectDeviceMessage = null;
        /// <summary>
        /// Resolved once in the constructor; ReadBesSettings reloads the settings object from it on
        /// each run.
        /// </summary>
        private IBesIntegrationManager _iBesIntegrationManager = null;
        private IBesIntegrationSettings _iBesIntegrationSettings = null;
        /// <summary>
        /// Backing field for IsAuthenticated. It is true only after a keystore password check or
        /// update succeeded in this session.
        /// </summary>
        private bool _isAuthenticated = false;
        /// <summary>
        /// Name and Status are IDeviceClient members; implementing that interface lets the view
        /// model pass itself to AcquireDeviceRequest.
        /// </summary>
        public string Name { get { return "CertSync"; } }

        /// <summary>
        /// No status text is reported for this client.
        /// </summary>
        public string Status { get { return null; } }

        /// <summary>
        /// Returns false and leaves v as it was, so this client supplies no operation context
        /// strings.
        /// </summary>
        public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            return false;
        }

        /// <summary>
        /// Typed as CommandBase because SetStatusBarContent hands it to the status bar's
        /// SyncApplyViewModel and HandleSyncEnlistment checks and runs it.
        /// </summary>
        public CommandBase SyncCertificatesCommand { get; private set; }

        /// <summary>
        /// The four tab filter commands have no CanExecute test; each calls GetCertificates with
        /// its fixed filter, and GetCertificates itself returns when there is no device or the view
        /// is hidden.
        /// </summary>
        public ICommand PersonalTabFilterCommand { get; private set; }
        public ICommand RootTabFilterCommand { get; private set; }
        public ICommand OtherTabFilterCommand { get; private set; }
        public ICommand IntermediateTabFilterCommand { get; private set; }
        public ICommand ImportCertificateCommand { get; private set; }
        public ICommand EditCertificateCommand { get; private set; }
        public ICommand ShowCertificate { get; private set; }
        public ICommand LDAPSearchCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// Built in the constructor with a handler that casts its parameter to bool, so executing
        /// it with null or a non-bool value throws.
        /// </summary>
        public CommandBase AfterCompletionCommand { get; set; }
        /// <summary>
        /// Taken around the step that cleans sync actions after a device update.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Written from device callback threads during the password sequence and from Cleanup, and
        /// read by CanSynchronize to enable synchronisation.
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                return _isAuthenticated;
            }
            set
            {

                    // The change notification is raised on every assignment, even when the value
                    // is unchanged.
                    _isAuthenticated = value;
                    this.OnPropertyChanged("IsAuthenticated");
                    // Only a false value changes anything else; setting true just records the
                    // state.
                    if (!_isAuthenticated)
                    {
                        // When the list is already null there is nothing to clear, but the tabs
                        // are still disabled below.
                        if (_certificates != null)
                        {
                            // The setter can be reached from device callback threads, so the bound
                            // collection is cleared on the dispatcher.
                            Dispatcher.Invoke(new MethodInvoker(() =>
                            {
                                // Clearing before nulling sends a reset to the view bound to the
                                // old collection, so the old items disappear at once.
                                _certificates.Clear();
                                // The list is nulled out, and GetCertificates creates a new one on
                                // the next load.
                                _certificates = null;
                                this.OnPropertyChanged("Certificates");
                            }));
                        }
                            // Tabs stay disabled until a fresh certificate list has been loaded.
                            TabEnabled = false;

                    }
            }
        }

        /// <summary>
        /// Work runs in this order: the registry flag, the connect-device status message, the
        /// auto-sync setting, the model, event subscriptions, global command registrations, local
        /// commands, the certificate list and the policy manager. InitializeCertSyncLib at the end
        /// does nothing while no device is current.
        /// </summary>
        public MainViewModel()
        {
            // Stays null when the key or value is missing, which keeps the LDAP search hidden.
            int? resultValue = null;
            // Setting the ShowFindLDAP registry value to 1 makes the LDAP search visible. Any
            // other value or a missing key keeps it hidden.
            Microsoft.Win32.RegistryKey findldapRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Research In Motion\GallaVia\CertSync", false);
            // OpenSubKey returns null when the key does not exist, and the false argument opens it
            // read-only.
            if (findldapRegKey != null)
            {
                // GetValue returns null for a missing value, and the cast keeps it as null.
                resultValue = (int?) findldapRegKey.GetValue("ShowFindLDAP");
            }
            
            if (resultValue != null && resultValue == 1)
            {
                _hideFindLDAP = false; 
            }

            // The connect-device message shows an image without a progress bar and stays in place
            // until SetStatusBarContent finds an online device.
            _connectDeviceMessage = new StatusMessageViewModel();
            _connectDeviceMessage.ShowProgressBar = false;
            _connectDeviceMessage.ShowConnectDeviceImage = true;

            StatusMessage = _connectDeviceMessage;

            // The shared Unity container; every service used here is resolved from it.
            var unityContainer = CertSyncApplication.Resolver;


            // Timed synchronisation is allowed only when the setting is enabled. It is checked
            // again when the device comes online.
            if (CertSyncModel.IsCertSyncSettingEnabled(unityContainer))
            {
                // This only allows a timer later. The timer itself is built in StartSyncTimer once
                // a device comes online.
                _canTimerStart = true;
            }

            // Resource strings follow the UI culture of the constructing thread.
            Language.Culture = Thread.CurrentThread.CurrentUICulture;
            _model = new CertSyncModel();
            // The model posts its UI work through this view model's dispatcher.
            CertSyncModel.Dispatcher = Dispatcher;

            // The event aggregator and the Bes integration services are resolved once and kept for
            // the life of the view model.
            _eventAggregator = unityContainer.Resolve<IEventAggregator>();
            _iBesIntegrationManager = unityContainer.Resolve<IBesIntegrationManager>();
            // An early copy of the settings; ReadBesSettings fetches them again before use.
            _iBesIntegrationSettings = _iBesIntegrationManager.GetIntegrationSettings();

            // All three device subscriptions use ThreadOption.UIThread, so their handlers run on
            // the UI thread and can touch bound properties directly.
            _eventAggregator.GetEvent<CalneVio.Services.DeviceManager.CurrentDeviceChangeEvent>().Subscribe(HandleCurrentDeviceChangedEvent, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CalneVio.Services.Device.Events.DeviceAttributesChangedEvent>().Subscribe(HandleDeviceAttributesChangedEvent, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CalneVio.Services.DeviceManager.DeviceDisconnectedEvent>().Subscribe( DeviceDisconnectedEventHandler, ThreadOption.UIThread);

            // The settings copy, forget device, sync enlistment and application exit handlers are
            // registered with global composite commands, so other modules can trigger them.
            InternalCommands.CopySettingsToTargetDevice.RegisterCommand(new DelegateCommand<CopyDeviceSettingsArgs>(OnDeviceSwitchSettingsCopyCommand));

            // The parameter is passed on as an object; OnForgetDevice ignores anything that is not
            // an IDevice.
            InternalCommands.ForgetDeviceCommand.RegisterCommand(new CommandBase(p => OnForgetDevice(p)));
            ICommand syncEnlistedCertsCmd = new DelegateCommand<List<TaskViewModel>>(HandleSyncEnlistment);
            InternalCommands.EnlistSyncAllTasksCommand.RegisterCommand(syncEnlistedCertsCmd);

            // The exit command gives a bool, and UnInitialize cleans up only when it is true.
            InternalCommands.ApplicationExit.RegisterCommand(new DelegateCommand<bool>(UnInitialize));

            _eventAggregator.GetEvent<CalneVio.Common.Events.ConfigurationEvent>().Subscribe(
                arg =>
                {
                    // Null arguments and other argument types are ignored.
                    if (arg != null && arg is ConfigurationActionEventArgs)
                    {
                        ConfigurationActionEventArgs realArgs = arg;
                        // After settings are updated, the view goes back to the first tab, but
                        // only for an initialised, visible view.
                        if (realArgs.Action == ConfigurationAction.UpdateSettingsComplete &&
                            _initialized && IsCertSyncVisible)
                        {
                            // Setting the field directly skips the SelectedTabIndex setter, so
                            // neither the +1 adjustment nor a certificate reload happens here.
                            SelectedTabIndex = 0;
                            this.OnPropertyChanged("SelectedTabIndex");
                            // Raised so that the view rereads the personal-only setting, which the
                            // update may have changed.
                            this.OnPropertyChanged("ShowPersonalCertificatesOnly");
                        }
                    }
                });
            PersonalTabFilterCommand = new CommandBase(
                p => GetCertificates(CertificateFilterType.FilterPersonal));

            RootTabFilterCommand = new CommandBase(
                p => GetCertificates(CertificateFilterType.FilterRoot));

            OtherTabFilterCommand = new CommandBase(
                p => GetCertificates(CertificateFilterType.FilterOthers));

            IntermediateTabFilterCommand = new CommandBase(
                p => GetCertificates(CertificateFilterType.FilterCa));

            // Import is allowed only while EnableView is true; editing needs a selected
            // certificate.
            ImportCertificateCommand = new CommandBase(p => ImportCertificate(), p => EnableView);
            EditCertificateCommand = new CommandBase(p => EditCertificate(), p => SelectedCertificate != null);

            // SelectedTabIndex already holds the filter value, so it is cast straight to
            // CertificateFilterType.
            RefreshCommand = new CommandBase(p => GetCertificates((CalneVio.CertSync.Model.CertificateFilterType)SelectedTabIndex));

            // An empty list is created up front so that the default view exists before any filter
            // is attached.
            _certificates = new ObservableCollection<ICertificate>();
            _certDataView = CollectionViewSource.GetDefaultView(_certificates);

            // Synchronisation is gated by CanSynchronize: a current online device and a successful
            // keystore password check.
            SyncCertificatesCommand = new CommandBase(p => OnSynchronize(p), p => CanSynchronize(p));
            // The details window uses the overload that takes the main window's native handle.
            ShowCertificate = new CommandBase(p => ShowCertDetails(SelectedCertificate), p => SelectedCertificate != null);

            LDAPSearchCommand = new CommandBase(
                p =>
                    {
                        // Each search opens a new view model and window.
                        SearchLDAPServersViewModel searchLDAPServersViewModel = new SearchLDAPServersViewModel();
                        SearchLDAPServers searchLDAPServers = new SearchLDAPServers(searchLDAPServersViewModel);

                        // Only an explicit true result from the modal window reloads the list;
                        // false or null leaves it alone.
                        bool? contextResult = WindowExtensions.ShowModalWindow(searchLDAPServers);
                        if (contextResult != null && contextResult == true)
                        {
                            // Refresh list
                            GetCertificates((CalneVio.CertSync.Model.CertificateFilterType)SelectedTabIndex);
                        }
                    });

            // The parameter is unboxed to bool, so the command has to be given a bool.
            AfterCompletionCommand = new CommandBase(p => AfterCompletionExecute((bool)p));
            // Used when a device comes online to check for and apply pending preconfigured
            // settings.
            _policyManager = unityContainer.Resolve<IPolicyManager>();
            
            // The view starts disabled; it is enabled after authentication through
            // AfterCompletionExecute or the password sequence.
            EnableView = false;
            // Nothing happens here unless CertSyncModel.CurrentDevice was already set before this
            // instance was built.
            InitializeCertSyncLib();
           
        }

        /// <summary>
        /// These four routed command handlers serve the keyboard shortcuts. They act on the shared
        /// CertSyncApplication.MainViewModel rather than on this instance.
        /// </summary>
        public void CanExecuteImportCertKeyShortcutCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // The shortcut handlers go through the shared view model instance, which may not exist
            // yet.
            e.CanExecute = CertSyncApplication.MainViewModel != null ? CertSyncApplication.MainViewModel.EnableView : false;
        }

        /// <summary>
        /// Unlike the other handlers there is no null check; this relies on WPF running Executed
        /// only after the CanExecute handler above reported true.
        /// </summary>
        public void ExecutedImportCertKeyShortcutCommand(object sender, ExecutedRoutedEventArgs e)
        {
            CertSyncApplication.MainViewModel.ImportCertificateCommand.Execute(null);
        }

        /// <summary>
        /// Passes null because CanSynchronize ignores its parameter.
        /// </summary>
        public void CanExecuteSyncCertKeyShortcutCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CertSyncApplication.MainViewModel != null ? CertSyncApplication.MainViewModel.CanSynchronize(null): false;
        }

        /// <summary>
        /// OnSynchronize returns at once unless the library is loaded, the view is visible and the
        /// device supports the database service.
        /// </summary>
        public void ExecutedSyncCertKeyShortcutCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (CertSyncApplication.MainViewModel != null)
            {
                CertSyncApplication.MainViewModel.OnSynchronize(null);
            }

        }
        /// <summary>
        /// Called from the IsCertSyncVisible setter on every change.
        /// </summary>
        public void RegisterCommand()
        {
            // The refresh shortcut is bound only while this view is shown.
            if (IsCertSyncVisible)
            {
                // ScreenRefresh is a shared composite command, so while this view is shown a
                // refresh request also reloads the current tab.
                CalneVio.Common.Commands.ApplicationCommands.ScreenRefresh.RegisterCommand(RefreshCommand);
            }
            else
            {
                CalneVio.Common.Commands.ApplicationCommands.ScreenRefresh.UnregisterCommand(RefreshCommand);
            }
        }

        #region ALERT_BOX_UTILITIES

        /// <summary>
        /// Shows the message with no icon, title or details, on the calling thread.
        /// </summary>
        public static void DisplayDialog(string _MessageText)
        {
            DisplayDialog(_MessageText, null, null, null);
        }

        /// <summary>
        /// Passing true queues the dialog on this view model's dispatcher without waiting, so
        /// worker threads can report errors without blocking.
        /// </summary>
        public void DisplayDialog(string _MessageText, string icon, string title, string details, bool useDispatcher)
        {
            if (useDispatcher)
            {
                Dispatcher.BeginInvoke(new MethodInvoker(() => DisplayDialog(_MessageText, icon, title, details)));
            }
            else
            {
                DisplayDialog(_MessageText, icon, title, details);
            }
        }

        /// <summary>
        /// Must run on the UI thread because it creates a window. It blocks until the dialog closes
        /// and then brings the main window back to the front.
        /// </summary>
        public static void DisplayDialog(string _MessageText, string icon, string title, string details)
        {
            DesktopMessageBoxViewModel viewModel = new DesktopMessageBoxViewModel()
            {
                Image = icon,
                Title = title,
                ExplanationText = details
            };

            // The window is built before MessageText is set; the message is assigned to the same
            // view model object, so it appears once the dialog is shown.
            CalneVio.Common.View.DesktopDialogWindow contextWindow = new CalneVio.Common.View.DesktopDialogWindow(viewModel);
            
            viewModel.MessageText = _MessageText;
            contextWindow.ShowModalWindow();
            // Reactivated because the modal dialog may have left focus elsewhere.
            Application.Current.MainWindow.Activate();
        }

        #endregion

        /// <summary>
        /// Reached from the init dialog's end handler on a worker thread. It acquires the device,
        /// checks each keystore record's password state, prompts the user and writes the response
        /// record, then loads certificates or cleans up.
        /// </summary>
        private void HandleKeyStorePassword()
        {
            // A hidden view never starts the password sequence.
            if(!IsCertSyncVisible)
            {
                return;
            }
            
            LogService.Logger.Debug("Begin keystore password sequence.");
            // An already authenticated session skips the prompt and leaves the view state as it
            // is.
            if (IsAuthenticated)
            {
                return;
            }
            // The view stays disabled with the progress indicator shown until
            // AfterCompletionExecute runs in the callback.
            EnableView = false;
            ProgressLoading = true;

            // The device is read once; the callback uses this local copy even if CurrentDevice
            // changes meanwhile.
            IDevice device = CertSyncModel.CurrentDevice;
            // The callback runs when the acquire request finishes and receives the token that
            // access grants and releases need.
            DeviceAcquireResult result = device.AcquireDeviceRequest(
                this, DevicePriority.Normal, -1, TransportType.Any,
                (acquiredDevice, token, result_) =>
                {
                    // On a failed acquire the callback returns without touching the view, so
                    // ProgressLoading stays true.
                    if (result_ != DeviceAcquireResult.Success)
                    {
                        LogService.Logger.Error("Could not acquire device.");
                        return;
                    }
                    
                    // The access manager is a singleton shared by every database operation in this
                    // class.
                    DeviceDbServiceAccessManager deviceDbServiceAccessManager = DeviceDbServiceAccessManager.Instance;
                    DeviceDbAccess dbAccess = new DeviceDbAccess();
                    IDatabaseService databaseService = null;
                    

                    if (initProgressViewModel != null)
                    {
                        initProgressViewModel.Explanation = Language.RetrieveCertificatesFromDevice;
                    }
                    // Tracked so the catch block releases device access only if it was granted.
                    bool accessGranted = false;
                    try
                    {
                        // Everything below runs only when access is granted; if it is not, nothing
                        // is released and the view state is left as set above.
                        accessGranted = deviceDbServiceAccessManager.GrantDeviceAccess(device, token);
                        if (accessGranted)
                        {
                            databaseService = deviceDbServiceAccessManager.AcquireDeviceDbService();
                            // Only the keystore manager database is read for password state.
                            var dbInfo = databaseService.DatabaseInformation.Database(CertSyncConstants.KeyStoreManagerDatabaseName);
                            var context = new DatabaseOperationContext(dbAccess, dbInfo, deviceDbServiceAccessManager, device);
                            // Keeps the outer loop running; each case in the switch decides
                            // whether another pass is needed.
                            bool showPasswordWindow = true;

                            while (showPasswordWindow)
                            {
                                // Set only by the retry case, so the outer loop ends after any
                                // pass that did not ask for a retry.
                                bool promptAgain = false;
                                // Reinitialising on each pass rereads the records after a response
                                // record has been added.
                                context.DbAccess.Initialize(databaseService, context.DbInfo.Handle);
                                // Stays -1 when the read fails, and the record loop below then
                                // runs zero times.
                                int keyCount = -1;
                                if (context.DbAccess.ReadRecords(false))
                                {
                                    keyCount = context.DbAccess.GetRecordCount(true);
                                }

                                // Records are checked in order until one of them settles the
                                // outcome.
                                for (int recordIndex = 0; recordIndex < keyCount; recordIndex++)
                                {
                                    
                                    // The record access gives the raw record that the library
                                    // inspects.
                                    DeviceDbRecordAccess keyStoreAccess = context.DbAccess.GetRecordAccessByIndex(recordIndex);
                                    // Prompt the user with the appropriate password type.
                                    int state = -1;
                                    // The attempt counts are passed on to the prompt so that it
                                    // can show how many attempts remain.
                                    int attemptsLeft = -1;
                                    int attemptsMax = -1;
                                    IDatabaseRecord updateRecord = null;

                                    // When passwordStatus returns false the record is skipped and
                                    // the loop goes on to the next one.
                                    if (CertSyncModel.CertSyncLib.passwordStatus(keyStoreAccess.Record, ref state, 
                                        ref attemptsLeft, ref attemptsMax))
                                    {
                                        // Each keystore record reports its password state. Unset
                                        // leads to a new-password prompt, Okay grants access, and
                                        // Required leads to a challenge prompt.
                                        switch ((KeyStorePasswordStatus)state)
                                        {
                                            // No password is set yet, so the user is asked to
                                            // choose one.
                                            case KeyStorePasswordStatus.StatusPasswordUnset:
                                                // Clearing authentication here also clears the list
                                                // and disables the tabs through the setter.
                                                IsAuthenticated = false;
                                                // The final true asks the prompt for a new password
                                                // rather than a challenge.
                                                bool? choice = LaunchPasswordSequence(context.CurrentDevice, attemptsLeft, 
                                                    attemptsMax, true);
                                                // A cancelled or closed prompt leaves the view
                                                // disabled and unauthenticated.
                                                if (choice != null && choice == true)
                                                {
                                                    // The entered password is converted from its secure
                                                    // form and trimmed, and the library builds the
                                                    // record that sets it.
                                                    updateRecord = CertSyncModel.CertSyncLib.passwordSet(keyStoreAccess.Record,
                                                        StorePasswordPromptViewModel.ConvertToUnsecureString(_keyStoreViewModel.Password).Trim());
                                                    try
                                                    {
                                                        // Adding the library's record to the keystore
                                                        // database is how the new password reaches the
                                                        // device.
                                                        databaseService.AddDatabaseRecord(context.DbInfo.Handle, updateRecord);
                                                        IsAuthenticated = true;
                                                        EnableView = true;
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        LogService.Logger.Error("Database error", e);
                                                    }

                                                }
                                                // A single new-password prompt ends the sequence,
                                                // whatever its outcome.
                                                showPasswordWindow = false;
                                                break;
                                            // The keystore is already unlocked, so no prompt is
                                            // shown.
                                            case KeyStorePasswordStatus.StatusPasswordOkay:
                                                showPasswordWindow = false;
                                                IsAuthenticated = true;
                                                EnableView = true;
                                                break;
                                            // A password exists, so the user is challenged for it.
                                            case KeyStorePasswordStatus.StatusPasswordRequired:
                                                IsAuthenticated = false;
                                                // When no attempt has been used yet, the outer loop
                                                // ends after this one prompt. Otherwise it keeps
                                                // prompting on the next pass.
                                                if (attemptsLeft == attemptsMax)
                                                {
                                                    showPasswordWindow = false;
                                                }
                                                // The final false asks for the existing password.
                                                choice = LaunchPasswordSequence(context.CurrentDevice, attemptsLeft, attemptsMax, false);
                                                if (choice != null && choice == true)
                                                {
                                                    // The library turns the entered password into a
                                                    // response record for the keystore database.
                                                    updateRecord =
                                                        CertSyncModel.CertSyncLib.passwordComputeResponse(keyStoreAccess.Record,
                                                            StorePasswordPromptViewModel.ConvertToUnsecureString(_keyStoreViewModel.Password).Trim());
                                                    try
                                                    {
                                                        databaseService.AddDatabaseRecord(context.DbInfo.Handle, updateRecord);
                                                        // The session counts as authenticated once the
                                                        // response record has been added without an
                                                        // exception.
                                                        IsAuthenticated = true;
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        // A failed write is logged and authentication stays
                                                        // false, but the flow below still runs.
                                                        LogService.Logger.Info("Database error", e);
                                                    }

                                                    // When state is 2, this break leaves only the
                                                    // switch, with showPasswordWindow still true. The
                                                    // records are then read again and the user is
                                                    // prompted again.
                                                    if (state == 2)
                                                    {
                                                        promptAgain = true;
                                                        break;
                                                    }
                                                        
                                                    // Any other state after a successful prompt ends the
                                                    // loop.
                                                    showPasswordWindow = false;
                                                }
                                                else
                                                {
                                                    // Cancelling the challenge ends the sequence
                                                    // unauthenticated, which leads to Cleanup below.
                                                    IsAuthenticated = false;
                                                    showPasswordWindow = false;
                                                    LogService.Logger.Info("Password authentication was canceled.");
                                                }
                                                break;
                                        }

                                    }

                                    // Once a decision has been made, the remaining keystore
                                    // records are not examined.
                                    if(!showPasswordWindow)
                                    {
                                        break;
                                    }
                                }
                                // A pass without a retry request always ends the outer loop, even
                                // when no record settled the outcome.
                                if (!promptAgain)
                                {
                                    showPasswordWindow = false;
                                }
                            }
                            // Device access is released before the certificate load is queued,
                            // because that load acquires database access again through the model.
                            deviceDbServiceAccessManager.RemoveDeviceAccess(device, token);
                            // Cleared so that the catch block does not release access a second
                            // time.
                            accessGranted = false;
                            // EnableView turns true here even without authentication; the Cleanup
                            // in the else branch sets it back to false.
                            AfterCompletionExecute(false);
                            
                            // This reads the flag after the password loop, so any successful set
                            // or response leads to a load.
                            if (IsAuthenticated)
                            {
                                // Loading runs on the UI dispatcher because this callback comes
                                // from the device acquire request.
                                Dispatcher.BeginInvoke(new MethodInvoker(() =>
                                    {
                                        // InitializeCertSyncLib returns early while the session is
                                        // initialised, so normally only the device load runs.
                                        InitializeCertSyncLib();
                                        GetCertificatesFromDevice();
                                    }));
                            }
                            else
                            {
                                // Failed or cancelled authentication tears down the library and
                                // timers. The next activation then starts from scratch.
                                Cleanup();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception leaves IsAuthenticated as it was and skips both the
                        // certificate load and Cleanup.
                        LogService.Logger.Error("password error: ", e);
                        if (accessGranted)
                        {
                            deviceDbServiceAccessManager.RemoveDeviceAccess(device, token);
                        }
                        // Passing error=true leaves EnableView as it was and only hides the
                        // progress indicator.
                        AfterCompletionExecute(true);
                    }
                });

            // This is the result of issuing the request, separate from the result passed to the
            // callback.
            if (result != DeviceAcquireResult.Success) 
            { 
                LogService.Logger.Error("Could not acquire device.");
            }
            
        }

        /// <summary>
        /// Clears the progress indicator and, unless there was an error, enables the view.
        /// </summary>
        internal void AfterCompletionExecute(bool error)
        {
            ProgressLoading = false;
            if(!error)
            {
                EnableView = true;

            }
        }

        /// <summary>
        /// Runs on the UI thread whenever the current device changes.
        /// </summary>
        internal void HandleCurrentDeviceChangedEvent(IDevice device)
        {
            // A null device is ignored, with no cleanup.
            if (device == null) return;
            LogService.Logger.Info("CertSync current device change event.");
           
            // The library is used only on devices that expose the database service.
            CertSyncModel.IsLoaderSupported = device.Capabilities.ServiceDatabaseSupported;

            // Cleanup runs for every non-null device, even when it is the same device as before.
            Cleanup();

            if (!CertSyncModel.IsLoaderSupported)
            {
                LogService.Logger.Info("CertSync Device not supported");
                // An unsupported device leaves CurrentDevice as it was.
                IsDeviceSupported = false;
                return;
            }
            LogService.Logger.Info("CertSync Device supported");
            IsDeviceSupported = true;
            // State is only reset when a different device becomes current.
            if (!device.Equals(CertSyncModel.CurrentDevice))
            {
                // A new device replaces CurrentDevice, which every other method reads.
                CertSyncModel.CurrentDevice = device;
            
                EnableView = false;
            }

            if (CertSyncModel.CurrentDevice == null)
            {
                SetStatusBarContent();
            }
        }

        /// <summary>
        /// Runs on the UI thread. Only changes to the current device matter, and only while it
        /// supports the database service.
        /// </summary>
        internal void HandleDeviceAttributesChangedEvent(CalneVio.Services.Device.Events.IDeviceAttributeChangedEventData eventData)
        {
            // Nothing is done before a current device has been set.
            if (eventData == null || CertSyncModel.CurrentDevice == null)
                return;

            if (!eventData.Device.Equals(CertSyncModel.CurrentDevice) || !CertSyncModel.IsLoaderSupported)
            {
                return;
            }

            // Every relevant attribute change refreshes the status bar, not only online changes.
            SetStatusBarContent();

            if (eventData.ChangedAttribute == CalneVio.Services.Device.Events.DeviceAttributeChangeItem.IsOnline)
            {
                // The setter ignores its value. The getter reads CurrentDevice, so assigning here
                // only raises the change notification.
                IsDeviceConnected = CertSyncModel.CurrentDevice.IsOnline;
                // An offline change only updates the status bar and the connected flag.
                if (CertSyncModel.CurrentDevice != null && CertSyncModel.CurrentDevice.IsOnline)
                {
                    LogService.Logger.Info("CertSync device online.");
                    // Opens the setup dialog if the view is visible and the session is not yet
                    // initialised.
                    ActivateView();
                    // The setting is read again on each online event, so a change made while
                    // disconnected takes effect.
                    _canTimerStart = CertSyncModel.IsCertSyncSettingEnabled(CertSyncApplication.Resolver);
                    if (_canTimerStart)
                    {
                        StartSyncTimer();
                        // The CRL timer is started together with the sync timer and only under the
                        // same setting.
                        SyncOptionsViewModel.StartCRLTimer();
                    }
                    // Preconfigure if needed
                    if (_policyManager.IsPreconfiguredSettingsPending(CertSyncModel.CurrentDevice, PreconfiguredSettingsGroup.RouterConnectionRequirements))
                    {
                        // Pending router connection preconfiguration is applied through the model
                        // when the policy manager reports it.
                        CertSyncModel.PerformPreConfiguration(CertSyncModel.CurrentDevice, _policyManager);
                    }
                }
            }

        }

        /// <summary>
        /// Runs on the UI thread for any disconnect; a different device's disconnect is ignored.
        /// </summary>
        protected void DeviceDisconnectedEventHandler(IDevice device)
        {

            LogService.Logger.Debug("Device disconnected.");

            // A null device is treated as the current one, so an unknown disconnect always tears
            // the session down.
            if (device == null || device.Equals(CertSyncModel.CurrentDevice))
            {
                // Clearing this flag stops the timer from restarting until the setting is checked
                // again.
                _canTimerStart = false;
                Cleanup();
            }
        }



        /// <summary>
        /// Builds the hourly sync timer once per session. Cleanup clears _isTimerStarted so that it
        /// can be built again.
        /// </summary>
        private void StartSyncTimer()
        {
            // This unlocked check is an early exit; it is repeated under the lock below.
            if(_isTimerStarted)
            {
                return;
            }

            try
            {
                // A failed configuration setup is logged and the frequency is still read.
                SyncOptionsViewModel.SetupConfiguration();
            }
            catch (Exception e)
            {

                LogService.Logger.ErrorFormat("Failed to initialize CertSyncLib. {0} ", e);

            }
            
            // A frequency that SyncOptionsViewModel reports in hours.
            Int32 syncInterval = SyncOptionsViewModel.GetAutoSyncCertSyncFrequency;

            // A frequency of zero or less leaves timed synchronisation off, and _isTimerStarted
            // stays false.
            if(syncInterval <= 0)
            {
                return;
            }

            try
            {
            
                // This is checked again under the lock so that two callers cannot both create a
                // timer.
                lock (_timerLock)
                {
                    if (!_isTimerStarted)
                    {
                        // A DispatcherTimer raises Tick on the dispatcher of the thread that
                        // creates it; here that is the UI thread running the online handler.
                        _syncTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
                        // Each tick checks the device and, if usable, starts a retry timer through
                        // OnTimedSynchronize.
                        _syncTimer.Tick += new EventHandler(timer_Tick);
                        // The interval is counted in hours. A setting of 24 ticks once a day.
                        _syncTimer.Interval = new TimeSpan(syncInterval, 0, 0);
                        // The timer is only enabled if the auto-sync setting allowed it and the
                        // device has not since disconnected.
                        _syncTimer.IsEnabled = _canTimerStart;
                        _syncTimer.Start();
                        
                        // Set only after the timer is running, so a failure above leaves the flag
                        // false and the next online event tries again.
                        _isTimerStarted = true;
                    }
                }
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("Failed to start CertSync timer. {0} ", e);
            }
        }

        /// <summary>
        /// Runs on the UI thread at each hourly tick.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            LogService.Logger.Info("Launch Timer Event...");


            // A missing, offline or unsupported device skips the tick; the next tick checks again.
            if (CertSyncModel.CurrentDevice != null && CertSyncModel.CurrentDevice.IsOnline && CertSyncModel.IsLoaderSupported)
            {
              // This does not sync directly; it starts the five-minute retry timer that acquires
              // the device.
              OnTimedSynchronize(CertSyncModel.CurrentDevice);
            }
        }

        /// <summary>
        /// Called when the view becomes visible and when the device comes online, so either order
        /// of events opens the setup dialog.
        /// </summary>
        public void ActivateView()
        {
            // Without a current device there is nothing to set up.
            if (CertSyncModel.CurrentDevice == null) 
            {
                return;
            }

            // The setup dialog opens only for a visible, online, connected device that has not yet
            // been initialised.
            if (IsCertSyncVisible && CertSyncModel.CurrentDevice.IsOnline && !_initialized && CertSyncModel.CurrentDevice.IsConnected)
            {
                // The setup is wrapped in a task so that the caller returns at once; the dialog
                // itself is queued back to the UI thread.
                var setupCertSync = new Task("setupCertSync");
                setupCertSync.AddOperation(
                    () =>
                    {
                        // Subscribed on each run, on the shared progress view model.
                        initProgressViewModel.CancelEvent += OnCancelOperation;
                        // The dialog first shows the do-not-disconnect text and the initialising
                        // message.
                        initProgressViewModel.Description = Language.DontDisconnect;
                        initProgressViewModel.SyncContent = Language.Initializing;
                        
                        // BeginInvoke is used because the operation runs on a thread-pool thread
                        // and the dialog must be created on the UI thread.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                // Stored in a field so that the InitProgress setter can tell that
                                // the dialog exists.
                                initProgressDlg = new ProgressDialog(initProgressViewModel);
                                initProgressDlg.Owner = Application.Current.MainWindow;
                                // The Loaded handler starts the initialisation, so it runs only
                                // once the modal dialog is up.
                                initProgressDlg.Loaded += initProgressDlg_Loaded;
                                // Blocks this dispatcher call until the dialog closes.
                                initProgressDlg.ShowModalWindow();
                            }));

                        
                    }
                );
                setupCertSync.RunOnThreadPool();
            }
        }

        /// <summary>
        /// Set when the first setup dialog is created and never cleared, so the InitProgress setter
        /// sees it from then on.
        /// </summary>
        internal ProgressDialog initProgressDlg;

        /// <summary>
        /// Runs on the UI thread once the setup dialog has loaded.
        /// </summary>
        void initProgressDlg_Loaded(object sender, RoutedEventArgs e)
        {

            // Creates the library on the UI thread before the worker reads the Bes settings.
            InitializeView();

            try
            {
                // The task runs ReadBesSettings on the thread pool, then the random data step and
                // the password sequence.
                Task initTask = new Task("progressDialogTask");
                initTask.AddOperation(() =>
                {
                    // ReadBesSettings returns at once when the library could not be created.
                    ReadBesSettings();
                });

                // The random data injection runs only after the mail-server settings have been
                // read successfully. The password step runs however the task ended.
                initTask.WhenComplete(() =>
                {
                    UpdateDeviceRNG();
                });

                initTask.WhenEnded(() =>
                {
                    // The lock and flag make the password sequence start only once per session.
                    // Cleanup resets the flag so it can run again.
                    lock (_passwordLock)

                    {
                        if (!_isPasswordInitiated)
                        {
                            _isPasswordInitiated = true;

                            // Runs on the task's thread; HandleKeyStorePassword returns at once if
                            // the view is hidden or the session is already authenticated.
                            HandleKeyStorePassword();
                        }
                    }
                });

                // Started after both handlers are attached.
                initTask.RunOnThreadPool();
            }
            catch(Exception ex)
            {
                // Only errors raised while building and starting the task are caught here; errors
                // inside the task are not.
                LogService.Logger.ErrorFormat("Synch initialization failed. {0} ", ex);
            }
        }

        /// <summary>
        /// Called only from the setup dialog's Loaded handler.
        /// </summary>
        private void InitializeView()
        {
            // This depends on CurrentDevice being set. It is only reached from the progress dialog
            // that ActivateView opens once a device is known.
            if (_initialized || !IsCertSyncVisible || !CertSyncModel.CurrentDevice.IsConnected)      
            {
                return;
            }
            // _initialized is already false here, and InitializeCertSyncLib sets it true itself
            // when the library is created.
            _initialized = false;
            InitializeCertSyncLib();
            // This marks the session initialised whether or not the library was created.
            _initialized = true;
        }

        /// <summary>
        /// Creates the library for the current device, passes it the random source URL and sets up
        /// the sync configuration.
        /// </summary>
        private void InitializeCertSyncLib()
        {
            // The library is initialised once per session. Cleanup clears _initialized so that it
            // can be initialised again.
            if(_initialized || CertSyncModel.CurrentDevice == null)
            {
                return;
            }
            // Reached from the constructor, the password sequence, the setup dialog and the
            // settings copy and forget handlers.
            LogService.Logger.Debug("Begin CertSync initialization.");

            // Initialize the CertSync library.
            CertSyncModel.InitializeCertSyncLib();

            // The random source URL has to be given to the library before the configuration is set
            // up.
            if (!String.IsNullOrEmpty(RandomSourceURL))
            {
                LogService.Logger.InfoFormat("Setting Random Source URL to {0}", RandomSourceURL);
                // Nothing is passed when RandomSourceURL is null or empty.
                CertSyncModel.CertSyncLib.FromBes_ItPolicy(RandomSourceURL);
            }

            // An exception here is not caught, so it propagates to the caller and _initialized
            // stays false.
            SyncOptionsViewModel.SetupConfiguration();

            // Queued so that the notification goes through the dispatcher even when the caller is
            // a worker thread.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.OnPropertyChanged("ShowPersonalCertificatesOnly");
           
                }));
            // The session counts as initialised only if the library was actually created.
            if (CertSyncModel.CertSyncLib != null)
            {
                // When the model leaves CertSyncLib null, the session stays uninitialised and the
                // next caller tries again.
                _initialized = true;
            }
        }

       
        /// <summary>
        /// Registered for the application exit command; a false argument does nothing.
        /// </summary>
        public void UnInitialize(bool applicationExiting)
        {
            if (applicationExiting)
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Resets the session. It runs on device change, disconnect, failed or cancelled
        /// authentication, settings copy, forget device and application exit.
        /// </summary>
        private void Cleanup()
        {
            LogService.Logger.Debug("Begin CertSync cleanup.");
            

            // Disabling the view also disables import and blocks tab changes through
            // SelectedTabIndex.
            EnableView = false;
            // Queues Finish on the init progress dialog, if one has been created.
            InitProgress = false;
            
            // Any running status thread is aborted so that it does not touch the certificate list
            // after teardown.
            if(_statusThread != null && _statusThread.IsAlive)
            {
                // Nulled so that later checks see no running status pass.
                _statusThread.Abort();
                _statusThread = null;
            }

            // Stopping the timer and clearing the started flag lets StartSyncTimer build a fresh
            // timer on reconnect.
            if(_syncTimer != null )
            {
                // The timer object is kept but stopped; StartSyncTimer builds a new one because
                // _isTimerStarted is cleared.
                _canTimerStart = false;
                _syncTimer.Stop();
                _isTimerStarted = false;
            }

            if(_retryTimer != null)
            {
                // The retry timer is stopped and dropped, so no pending timed sync attempt
                // remains.
                _retryTimer.Stop();
                _retryTimer = null;
            }

            // Cleared under the same lock that the init task's end handler takes, so the next
            // setup dialog can start the password sequence again.
            lock (_passwordLock)
            {
                if (_isPasswordInitiated)
                {

                    _isPasswordInitiated = false;
                }
            }

            try
            {
                // Library cleanup failures are logged and do not stop the rest of the reset.
                CertSyncModel.Cleanup();
            }
            catch (Exception e)
            {
                LogService.Logger.InfoFormat("CertSyncLib cleanup failed. {0}", e.Message);
            }

            try
            {
                // The preference library is released separately, with the same log-and-continue
                // handling.
                SyncOptionsViewModel.CleanUp();

            }
            catch (Exception e)
            {
                LogService.Logger.InfoFormat("CertSyncPrefLib cleanup failed. {0}", e.Message);
            }
            // This logs "1" when the library has been released.
            LogService.Logger.InfoFormat("Lib state={0}", CertSyncModel.CertSyncLib == null ? "1" : "0");
            // Logs the authentication state before it is cleared below.
            LogService.Logger.InfoFormat("IsAuth state={0}", IsAuthenticated ? "1" : "0");
            // Setting this to false clears the certificate list and disables the tabs through the
            // property setter.
            IsAuthenticated = false;
            // Cleared last, after the library has been released and the list cleared.
            _initialized = false;

        }


        /// <summary>
        /// Shows the keystore password prompt on the UI thread and returns its result; a hidden
        /// view without a running sync timer returns false at once.
        /// </summary>
        internal bool? LaunchPasswordSequence(IDevice device, int attemptsLeft, int attemptsMax, bool newPassword)
        {
            // Starts false so that a skipped prompt reads as a cancel.
            bool? result = false;
            // The password prompt is shown only while the view is visible or the sync timer is
            // running. Otherwise this returns false, which callers treat as a cancel.
            if (IsCertSyncVisible || _isTimerStarted)
            {
                 // Invoke blocks this thread until the prompt closes, so result and
                 // _keyStoreViewModel are set before they are read.
                 Dispatcher.Invoke(
                 new Action(() =>
                 {
                     // A new prompt view model is made for each call and kept in the field so the
                     // caller can read the entered password.
                     _keyStoreViewModel = new StorePasswordPromptViewModel(device, attemptsLeft, attemptsMax, newPassword);
                     StorePasswordPromptWindow view = new StorePasswordPromptWindow(_keyStoreViewModel);

                     // The modal window returns true when confirmed and false or null otherwise.
                     result = view.ShowModalWindow();
                     if (result != null && result == false)
                     {
                         // A false result also finishes the init progress dialog through the
                         // InitProgress setter.
                         InitProgress = false;
                     }
                     // The main window is reactivated after the prompt closes.
                     Application.Current.MainWindow.Activate();
                 }));
            }
            return result;
        }

        /// <summary>
        /// Enables SyncCertificatesCommand and the sync shortcut; the parameter is ignored.
        /// </summary>
        internal bool CanSynchronize(object parameter)
        {
            return CertSyncModel.CurrentDevice != null
                && CertSyncModel.CurrentDevice.IsOnline
                && IsAuthenticated;
        }

        /// <summary>
        /// Signature shared by ExecuteOperation's operations: the device, the access token from an
        /// acquire and the progress view model to finish.
        /// </summary>
        internal delegate void OperationDelegate(IDevice device, object token, CertSyncProgressViewModel progressViewModel);

        /// <summary>
        /// Starts a synchronisation: it builds a progress dialog on the UI thread and, once that
        /// has loaded, reloads the device data, asks the library for sync actions and applies them
        /// to the device.
        /// </summary>
        internal void OnSynchronize(object parameter)
        {
            LogService.Logger.Debug("Begin CertSync Synchronizeation.");

            // A manual sync uses the current device and no token.
            IDevice device = CertSyncModel.CurrentDevice;
            object token = null;
            // A SyncObject comes from the retry timer. It carries its own device and token and
            // skips the visibility and library checks below.
            SyncObject acquired = parameter as SyncObject;
            if (acquired != null)
            {
                token = acquired.Token;
                device = acquired.Device;
            }
            else
            {
                // A manual sync does nothing unless the library is loaded, the view is shown and
                // the device supports the database service.
                if (CertSyncModel.CertSyncLib == null || !IsCertSyncVisible
                    || !CertSyncModel.IsLoaderSupported)
                {
                    return;
                }
            }

            // Queued because timed syncs call this from a timer thread, and the dialog must be
            // created on the UI thread.
            Dispatcher.BeginInvoke(
                new MethodInvoker(() =>

                {
                    CertSyncProgressViewModel progressViewModel = new CertSyncProgressViewModel();
                    // The same handler is detached again once the dialog has closed.
                    progressViewModel.CancelEvent += OnCancelOperation;
                    progressViewModel.Description = Language.DontDisconnect;

                    ProgressDialog progressDlg = new ProgressDialog(progressViewModel);

                    // Owned by the main window so that the modal dialog stays over it.
                    progressDlg.Owner = Application.Current.MainWindow;
                    

                    // The work starts only once the progress dialog has loaded, so the modal
                    // dialog is up while the device is read and updated.
                    RoutedEventHandler cb = (sender, eventArgrs) =>
                {

                    // Load current certificates from device.
                    GetCertificatesFromDevice();
                    try
                    {
                        // The sync actions and failed certificates are kept in fields, because
                        // UpdateDeviceCertificates reads them later, possibly on a callback
                        // thread.
                        _syncActions = CertSyncModel.CertSyncLib.toDevice_SynchronizeCertificates();
                        _failedCertificates = CertSyncModel.CertSyncLib.GetFailedCertificates();

                        if (_syncActions != null)
                        {
                            LogService.Logger.DebugFormat("Sync actions count = {0}", _syncActions.Count);
                        }
                        if (_failedCertificates != null)
                        {
                            LogService.Logger.DebugFormat("Failed sync messages = {0}", _failedCertificates.Length);
                        }
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.Error("Unable to get SyncActions.", e);
                    }

                          
                        // ExecuteOperation acquires the device when the token is null and then
                        // runs ExecuteDeviceCertificateUpdate with the token it obtained.
                        ExecuteOperation(progressViewModel, device, token, this.ExecuteDeviceCertificateUpdate);

                    // Update certificate changes to the device.
                };
                    
                    // The handler runs when the dialog loads, which happens inside ShowModalWindow
                    // below.
                    progressDlg.Loaded += cb;
                    try
                    {
                        // The library can be released by Cleanup between queuing this call and
                        // running it. In that case the handlers are detached and no dialog is
                        // shown.
                        if (CertSyncModel.CertSyncLib == null)
                        {
                            
                            progressViewModel.CancelEvent -= OnCancelOperation;
                            progressDlg.Loaded -= cb;
                            progressDlg = null;
                            return;
                        }
                        // Blocks until the progress dialog closes; progressViewModel.Finish is
                        // called on every path of UpdateDeviceCertificates.
                        progressDlg.ShowModalWindow();
                    }
                    catch (Exception e)
                    {
                        // A failed launch is logged, and the handlers are still detached below.
                        LogService.Logger.Error("Unable to launch sync window", e);
                    }
                    
                    // The handlers are detached after the modal dialog closes, so the view model
                    // does not hold onto the dialog.
                    progressViewModel.CancelEvent -= OnCancelOperation;
                    progressDlg.Loaded -= cb;
                    progressDlg = null;
                }));
        }


        /// <summary>
        /// The retry timer that tries to acquire the device for a timed sync. Each call to
        /// OnTimedSynchronize assigns a new one, and Cleanup stops it.
        /// </summary>
        private CertSyncTimer _retryTimer;
        /// <summary>
        /// Runs from the hourly tick on the UI thread and starts a five-minute retry timer for the
        /// given device.
        /// </summary>
        private void OnTimedSynchronize(IDevice device)
        {
            lock (_timerLock)
            {
                // Resetting the counter gives each new retry timer three acquire attempts.
                counter = 0;
                _retryTimer = new CertSyncTimer();
                // The Elapsed handler receives the timer as sender and reads its Device and Token.
                _retryTimer.Elapsed += new ElapsedEventHandler(aquireTimer_Elapsed);
                // The interval is 300000 ms, which is five minutes between attempts to acquire the
                // device for a timed sync.
                _retryTimer.Interval = 300000; // 5 minutes
                _retryTimer.Enabled = true;
                // The device is stored on the timer so that the handler does not depend on
                // CurrentDevice at elapse time.
                _retryTimer.Device = device;
                _retryTimer.Start(); // start the timer
            }
        }

        /// <summary>
        /// Counts acquire attempts made by the retry timer. OnTimedSynchronize resets it, and it is
        /// only incremented on attempts without a token.
        /// </summary>
        private int counter = 0;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread when no synchronising object
        /// is set, so this handler runs off the UI thread.
        /// </summary>
        void aquireTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Any sender that is not a CertSyncTimer is ignored.
            CertSyncTimer retryTimer = sender as CertSyncTimer;
            if (retryTimer == null)
            {
                return;
            }
            LogService.Logger.Debug("Begin CertSync device aquire timer process.");

            // After three acquire attempts the retry timer stops for good. The counter is reset
            // whenever a new retry timer is created.
            if (counter > 2)
            {
                // For example, attempts at 5, 10 and 15 minutes raise the counter to 1, 2 and 3,
                // and the tick at 20 minutes sees 3 and stops the timer.
                retryTimer.Stop();
                return;
            }
            // Without a token the device is acquired with a 5 second timeout. With a token the
            // sync runs at once on that token.
            if (retryTimer.Token == null)
            {
                // The counter is raised before the request, so a failed request still uses up an
                // attempt.
                counter++;
                IDevice device = retryTimer.Device;
                // The acquire waits at most 5000 ms, and its callback starts the sync on success.
                DeviceAcquireResult result = device.AcquireDeviceRequest(
                this, DevicePriority.Normal, 5000, TransportType.Any,
                (acquiredDevice, token, result_) =>
                {
                    // A failed acquire leaves the timer running, so the next elapse tries again
                    // until the limit.
                    if (result_ != DeviceAcquireResult.Success)
                    {
                        return;
                    }

                    // Stopping here ends the retries once the device has been acquired.
                    retryTimer.Stop();
                    // Dropping the local reference does not clear _retryTimer. Cleanup still stops
                    // it.
                    retryTimer = null;
                    
                    // A null token makes the sync acquire the device itself through
                    // ExecuteOperation.
                    SyncObject so = new SyncObject(acquiredDevice,null);
                    
                    // OnSynchronize is queued on the dispatcher because this callback does not run
                    // on the UI thread.
                    Dispatcher.BeginInvoke(new MethodInvoker(() =>
                        {
                            OnSynchronize(so);
                        }));
                });


                // A failed request is logged; the timer keeps running for the next attempt.
                if (result != DeviceAcquireResult.Success)
                {
                    LogService.Logger.ErrorFormat("Failed to acquire device. Error: {0}", result);
                    return;
                }
            }
            else
            {
                retryTimer.Stop();
                // A token already stored on the timer is passed on, so the sync uses it without a
                // new acquire.
                SyncObject so = new SyncObject(retryTimer.Device,retryTimer.Token);
                retryTimer = null;
                // Called directly from the timer thread; OnSynchronize moves its UI work to the
                // dispatcher itself.
                OnSynchronize(so);
            }
        }

        
        /// <summary>
        /// The task list is ignored; an enlisted sync just runs the normal sync command when it can
        /// execute.
        /// </summary>
        private void HandleSyncEnlistment(List<TaskViewModel> tasks)
        {
            if (SyncCertificatesCommand.CanExecute(null))
            {
                SyncCertificatesCommand.Execute(null);
            }
        }

        

        /// <summary>
        /// Shows the connect-device message when there is no online device; otherwise it puts the
        /// sync button in the status bar.
        /// </summary>
        private void SetStatusBarContent()
        {
            LogService.Logger.Debug("Update status toolbar.");

            // A new list is built on each call, so the status bar gets a fresh item set.
            List<SyncApplyViewModel> statusBarItems = new List<SyncApplyViewModel>();
            
            if (CertSyncModel.CurrentDevice == null || !CertSyncModel.CurrentDevice.IsOnline)
            {
                // Offline or missing devices get no status bar items.
                StatusBarContent = null;
                
                StatusMessage = _connectDeviceMessage;

            }
            else
            {
                StatusMessage = null;
                // The single status bar item wraps SyncCertificatesCommand, so its enabled state
                // follows CanSynchronize.
                statusBarItems.Add(new SyncApplyViewModel(SyncCertificatesCommand, SyncApplyType.Modern32, Language.SyncCert));
                StatusBarContent = statusBarItems;
            }
        }

        /// <summary>
        /// May be null while unauthenticated; the view is notified when the collection is replaced
        /// or cleared.
        /// </summary>
        public ObservableCollection<ICertificate> Certificates
        {
            get
            {
                return _certificates;
            }
        }

        /// <summary>
        /// Predicate for the collection view, attached by the FilterString setter. Before the
        /// setter first runs, no filter is attached and every item shows.
        /// </summary>
        private bool FilterCertificates(object item)
        {
            // The cast assumes the view holds only ICertificate items.
            ICertificate cert = (ICertificate)item;

            // Certificates without a label or an issuer never pass once a filter is set.
            if(cert == null || cert.Label == null || cert.IssuedBy == null)
            {
                return false;
            }

            // A null filter hides every certificate.
            if(FilterString == null)
            {
                return false;
            }

            // Matching ignores case and checks both the label and the issuer.
            return (cert.Label.ToLowerInvariant().Contains(FilterString.ToLowerInvariant()) || cert.IssuedBy.ToLowerInvariant().Contains(FilterString.ToLowerInvariant()));
        }

        internal void OnCancelOperation(object sender)
        {
                   
        }

        /// <summary>
        /// Copies per-device CertSync settings from a source device to a target device during a
        /// device switch, then resets the session.
        /// </summary>
        private void OnDeviceSwitchSettingsCopyCommand(CopyDeviceSettingsArgs context)
        {
            if(context == null)
            {
                return;
            }
            LogService.Logger.Debug("Begin device settings switch.");

            // Both stay null if the cast or PIN read throws, and that case is rejected below.
            string srcDevicePin = null;
            string dstDevicePin = null;

            try
            {
                // The X format gives uppercase hexadecimal without padding; for example, a PIN of
                // 0x2A3B4C5D becomes "2A3B4C5D".
                srcDevicePin = ((IDevice)context.SourceDevice).PIN.ToString("X");
                dstDevicePin = ((IDevice)context.TargetDevice).PIN.ToString("X");
            }
            catch (Exception exception)
            {
                // The exception is logged and the null checks below end the command.
                LogService.Logger.Warn("Could not obtain device information from CopyDeviceSettingsArgs", exception);
            }

            // Both PINs must be read successfully. Copying a device onto itself is rejected.
            if (srcDevicePin == null || dstDevicePin == null)
            {
                LogService.Logger.WarnFormat("Invalid CopyDeviceSettingsArgs specified in 'device switch copy settings' invocation");
                return;
            }
            else if(srcDevicePin == dstDevicePin)
            {
                // The PINs are strings already, and a string argument ignores the X8 format, so
                // they are logged as they are.
                LogService.Logger.ErrorFormat("Invalid CopyDeviceSettingsArgs specified -- source and target device are the same - {0:X8}", srcDevicePin);
                return;
            }

            LogService.Logger.InfoFormat("Copying settings from source device {0:X8} to target device {1:X8}", srcDevicePin, dstDevicePin);

            // InitializeCertSyncLib returns early when no device is current, so the library can
            // still be null afterwards.
            if (CertSyncModel.CertSyncLib == null)
            {
                InitializeCertSyncLib();
            }

            if (CertSyncModel.CertSyncLib == null)
            {
                // The log text names the forget device path, but this branch belongs to the
                // settings copy.
                LogService.Logger.Info("CertSync Forget Device Could not initialize CertSyncLib");
                return;
            }
             
            // Taken into a local after the checks, so the clone call uses the library that was
            // checked.
            ICertSyncLib certSyncLib = CertSyncModel.CertSyncLib;
            // Settings are kept per device under a registry key named by the PIN in hexadecimal,
            // with a cache folder of the same name.
            string srcDeviceKey = Path.Combine(@"Software\Research In Motion\GallaVia\CertSync", srcDevicePin);
            // The association path is a folder named by the PIN under the device cache data
            // folder.
            string srcDeviceAssociationsPath = ConstantFolders.DeviceCacheDataPath.Combine<Torrora.Common.Filesystem.IFolderPath>(srcDevicePin).OriginalPath;
            string dstDeviceKey = Path.Combine(@"Software\Research In Motion\GallaVia\CertSync", dstDevicePin);
            string dstDeviceAssociationsPath = ConstantFolders.DeviceCacheDataPath.Combine<Torrora.Common.Filesystem.IFolderPath>(dstDevicePin).OriginalPath;

            // The library clones the settings from the source device's key and folder to those of
            // the target device.
            certSyncLib.CloneSettings(srcDeviceKey, srcDeviceAssociationsPath, dstDeviceKey, dstDeviceAssociationsPath);

            // Cleanup runs after cloning, so the library is loaded fresh for the next device.
            Cleanup();
        }

        /// <summary>
        /// Discards the stored CertSync settings of a device the user chose to forget, then resets
        /// the session.
        /// </summary>
        private void OnForgetDevice(object objDevice)
        {
            IDevice device = objDevice as IDevice;
            // An empty string until the PIN is read; a failed read ends the method before it is
            // used.
            String pinAsString = "";

            if (device == null)
            {
                LogService.Logger.Info("CertSync Forget Device invalid input device");
                return;
            }

            try
            {
                // Formatted as uppercase hexadecimal, the same way as the settings copy, so both
                // reach the same registry key and folder.
                pinAsString = device.PIN.ToString("X");
            }
            catch (Exception exception)
            {
                LogService.Logger.Warn("Could not obtain device PIN from objDevice", exception);
                return;
            }

           // Logs the device object itself rather than the PIN string.
           LogService.Logger.InfoFormat("CertSync Forget Device: {0}" , device);

            // The library is created on demand if no session is active, which needs a current
            // device.
            if (CertSyncModel.CertSyncLib == null)
            {
                InitializeCertSyncLib();
            } 
            
            if (CertSyncModel.CertSyncLib == null)
            {
                LogService.Logger.Info("CertSync Forget Device Could not initialize CertSyncLib");
                return;
            }
            else
            {
                // This discards the forgotten device's stored registry settings and cached
                // associations.
                CertSyncModel.CertSyncLib.DiscardSettings(Path.Combine(@"Software\Research In Motion\GallaVia\CertSync", pinAsString), ConstantFolders.DeviceCacheDataPath.Combine<Torrora.Common.Filesystem.IFolderPath>(pinAsString).OriginalPath);
            }

            // Cleanup runs after the settings are discarded, so the library is released again.
            Cleanup();
        }

        /// <summary>
        /// Shows the certificate's details owned by the main window, using its native handle.
        /// </summary>
        public void ShowCertDetails(ICertificate certificate)
        {
            WindowInteropHelper helper = new WindowInteropHelper(Application.Current.MainWindow);

            // The main window handle is narrowed to 32 bits before it is passed on.
            ShowCertDetailsHelper(certificate, (uint)helper.Handle.ToInt32());
        }

        /// <summary>
        /// Takes a caller-supplied native handle instead of the main window's.
        /// </summary>
        public void ShowCertDetails(ICertificate certificate, uint windowHandle)
        {
            ShowCertDetailsHelper(certificate, windowHandle);
        }

        /// <summary>
        /// Checks the certificate and handle before asking the certificate to show itself.
        /// </summary>
        private void ShowCertDetailsHelper(ICertificate certificate, uint windowHandle)
        {
            if(certificate == null)
            {
                LogService.Logger.Info("The ICertificate is null.");
                return;
            }
            // A zero handle means there is no owner window, so nothing is shown.
            if (windowHandle == 0)
            {
                LogService.Logger.Info("The window handle is null.");
                return;
            }

            try
            { 
                // Display errors are logged at debug level and not shown to the user.
                certificate.Show(windowHandle);
            }
            catch(Exception e)
            {
                LogService.Logger.Debug("Could not display certificate information.", e);
            }
        }

        /// <summary>
        /// Scales the four certificate list columns in proportion to fit the given total width.
        /// </summary>
        public void StretchColumns(double totalWidth)
        {
            // A NaN width, such as from a layout that has not been measured, is ignored.
            if (Double.IsNaN(totalWidth))
            {
                return;
            }

            // Width kept aside for the delete-item column, which is not scaled here.
            Int32 deleteItemsWidth = 15;
            Int32 scrollbarWidth = 30 + 10; //30 can have scrollbar 10 other issues
            // This reserves 40 units for the scrollbar and margin. For example, a totalWidth of
            // 500 leaves 460 to share between the columns.
            Int32 availableWidth = (Int32)totalWidth - scrollbarWidth;

            //Avoid any potential divide by zero issues
            if (availableWidth <= 0)
            {
                return;
            }

            // The total is computed once from the current widths plus the fixed delete column, and
            // each column is then scaled by availableWidth / runningTotal using integer division.
            // With the defaults and totalWidth 500, the total is 100+110+58+56+15 = 339 and
            // availableWidth is 460. That gives IssuedBy 135, IssuedTo 149, ExpiryDate 78 and
            // Status 75. The delete column's share of 15 is not assigned to any column.
            int runningTotal = WidthIssuedBy + WidthIssuedTo + WidthExpiryDate + WidthStatus + deleteItemsWidth;

            // Repeated calls rescale the already-scaled widths. A second call at 500 uses the
            // total 135+149+78+75+15 = 452, so IssuedBy becomes 135*460/452 = 137.
            WidthIssuedBy = (WidthIssuedBy * availableWidth) / runningTotal;
            WidthIssuedTo = (WidthIssuedTo * availableWidth) / runningTotal;
            WidthExpiryDate = (WidthExpiryDate * availableWidth) / runningTotal;
            // A scaled width that rounds to 0 is ignored by the setter; for example, a width of 5
            // with availableWidth 40 and a total of 339 gives 200/339 = 0, and the old width
            // stays.
            WidthStatus = (WidthStatus * availableWidth) / runningTotal;
        }

        /// <summary>
        /// Default starting width of the IssuedBy column; StretchColumns scales from the current
        /// values.
        /// </summary>
        private int _widthIssuedBy = 100;

        /// <summary>
        /// The IsNaN test on an int value is never true, so only the zero test filters values.
        /// </summary>
        public int WidthIssuedBy
        {
            get { return _widthIssuedBy; }
            set
            {
                // A zero width is ignored, so a column is never collapsed by scaling. The change
                // notification is still raised either way.
                if(value != 0 && !Double.IsNaN( value ))
                {
                    _widthIssuedBy = value;
                }
                this.OnPropertyChanged("WidthIssuedBy");
            }
        }

        /// <summary>
        /// Default width of the IssuedTo column.
        /// </summary>
        private int _widthIssuesTo = 110;

        public int WidthIssuedTo
        {
            get { return _widthIssuesTo; }
            set
            {
                if (value != 0 && !Double.IsNaN(value))
                {
                    _widthIssuesTo = value;
                }
                this.OnPropertyChanged("WidthIssuedTo");
            }
        }

        /// <summary>
        /// Default width of the ExpiryDate column.
        /// </summary>
        private int _widthExpiryDate = 58;

        public int WidthExpiryDate
        {
            get { return _widthExpiryDate; }
            set
            {
                if (value != 0 && !Double.IsNaN(value))
                {
                    _widthExpiryDate = value;
                }
                this.OnPropertyChanged("WidthExpiryDate");
            }
        }

        /// <summary>
        /// Default width of the Status column.
        /// </summary>
        private int _widthStatus = 56;

        public int WidthStatus
        {
            get { return _widthStatus; }
            set
            {
                if (value != 0 && !Double.IsNaN(value))
                {
                    _widthStatus = value;
                }
                this.OnPropertyChanged("WidthStatus");
            }
        } 

        /// <summary>
        /// A pack URI to the list image resource in the CertSync assembly.
        /// </summary>
        public string CertSyncListImage
        {
            get { return "/CalneVio.CertSync;component/Resources/CertListImg.png"; }
        }

        /// <summary>
        /// Static, so every instance of this view model shares the visibility state.
        /// </summary>
        private static bool _isCertSyncVisible = false;

        /// <summary>
        /// Set by the view when the CertSync screen is shown or hidden; many operations return
        /// early while it is false.
        /// </summary>
        public bool IsCertSyncVisible
        {
            get
            {
                return _isCertSyncVisible;
            }
            set
            {
                // Showing the view may open the setup dialog, and both showing and hiding update
                // the refresh command registration.
                _isCertSyncVisible = value;
                if (_isCertSyncVisible)
                {
                    ActivateView();
                }
                RegisterCommand();
            }
        }

        /// <summary>
        /// Starts at 0, so UISelectedTabIndex reads -1 until a tab is selected through the setter.
        /// </summary>
        private int _selectedTabIndex=0;

        public int SelectedTabIndex
        {
            get
            {
                return _selectedTabIndex;
            }
            set
            {
                // Changes while the view is disabled are dropped, and no notification is raised.
                if (EnableView)
                {
                    // The stored index is one higher than the tab the view shows, because it is
                    // cast straight to CertificateFilterType. For example, the first tab (UI index
                    // 0) is stored as 1. UISelectedTabIndex subtracts the 1 again. The change is
                    // ignored while EnableView is false.
                    _selectedTabIndex = value + 1;
                    // Resetting the filter to an empty string rather than null keeps every
                    // certificate that has a label and an issuer, since Contains("") is always
                    // true.
                    FilterString = String.Empty;
                    // Only the UI index is announced here; UISelectedTabIndex's setter announces
                    // SelectedTabIndex.
                    this.OnPropertyChanged("UISelectedTabIndex");
                   
                    // The list reloads only after authentication; before that the tab change just
                    // records the index.
                    if(IsAuthenticated)
                    {
                        GetCertificates((CalneVio.CertSync.Model.CertificateFilterType)SelectedTabIndex);
                    }
                }
            }
        }

        /// <summary>
        /// The index that the view's tab control binds to; it is kept one lower than the stored
        /// filter value.
        /// </summary>
        public int UISelectedTabIndex
        {
            get
            {
                // This is the inverse of the +1 applied in SelectedTabIndex, so the view's tab
                // index and the filter value stay in step.
                return _selectedTabIndex - 1;
            }
            // View writes go through SelectedTabIndex, so the +1 adjustment and the reload apply.
            set
            {
                SelectedTabIndex = value;
                this.OnPropertyChanged("SelectedTabIndex");
            }
        }

        /// <summary>
        /// Disabled while a certificate list loads or after deauthentication, and enabled when
        /// GetCertificates has filled the list.
        /// </summary>
        private bool _tabEnabled = false;

        public bool TabEnabled
        {
            get
            {
                return _tabEnabled;
            }
            set
            {
                _tabEnabled = value;
                this.OnPropertyChanged("TabEnabled");
            }
        }

        /// <summary>
        /// Cleared in the constructor only when the registry flag is 1.
        /// </summary>
        private bool _hideFindLDAP = true;

        /// <summary>
        /// Read-only and computed from the flag, which only the constructor changes.
        /// </summary>
        public Visibility HideFindLDAP
        {
            get
            {
                return (_hideFindLDAP) ? Visibility.Collapsed : Visibility.Visible;
            }
         
        }


        /// <summary>
        /// Backs the import command's CanExecute and the tab change guard in SelectedTabIndex.
        /// </summary>
        private bool _enableView = false;

        public bool EnableView
        {
            get
            {
                return _enableView;
            }
            set
            {
                _enableView = value;
                this.OnPropertyChanged("EnableView");
            }
        }

        /// <summary>
        /// Set to true while device data or a certificate list loads; the view reads it through
        /// ShowPrgoress.
        /// </summary>
        private bool _progressLoading = false;

        public bool ProgressLoading
        {
            get
            {
                return _progressLoading;
            }
            set
            {
                _progressLoading = value;
                // ShowPrgoress is derived from this value, so the notification is raised under
                // that name.
                this.OnPropertyChanged("ShowPrgoress");
            }
        }

        /// <summary>
        /// Setting false finishes the shared init progress dialog; setting true only records the
        /// value.
        /// </summary>
        private bool _initProgress = false;

        public bool InitProgress
        {
            get
            {
                return _initProgress;
            }
            set
            {
                
                // The field is stored at once, while the dialog finish is queued because callers
                // are often worker threads.
                _initProgress = value;
                Dispatcher.BeginInvoke(
                new MethodInvoker(() =>
                {
                    // The init dialog is finished only when progress is switched off and the
                    // dialog has actually been created.
                    if (value == false && initProgressViewModel != null && initProgressDlg != null)
                    {
                        // Finish is called on the shared progress view model, and the loading
                        // indicator is cleared with it.
                        initProgressViewModel.Finish();
                        ProgressLoading = false;
                    }
                }));
            }
        }

        /// <summary>
        /// Visible while ProgressLoading is true, otherwise collapsed.
        /// </summary>
        public Visibility ShowPrgoress
        {
            get
            {
                return (!ProgressLoading) ? Visibility.Collapsed : Visibility.Visible;
            }
        }


        /// <summary>
        /// Set by ImportCertificate to the chosen file path, and empty when the dialog is
        /// cancelled.
        /// </summary>
        public string CertificateSearchPath { get; set; }

        private bool _isDeviceSupported = false;

        /// <summary>
        /// Null until the first assignment; once a filter is attached, a null value hides every
        /// certificate.
        /// </summary>
        private string _filterString = null;
        /// <summary>
        /// Bound to the search box; each assignment reattaches the filter, which makes the view
        /// refresh.
        /// </summary>
        public string FilterString
        {
            get
            {
                return _filterString;
            }
            set
            {
                _filterString = value;
                // With a null list the previous view is kept, and the filter is attached to it.
                if (_certificates != null)
                {
                    _certDataView = CollectionViewSource.GetDefaultView(_certificates);
                }
                // The filter is attached to the default view of the current collection, because
                // the collection may have been replaced since the constructor ran.
                _certDataView.Filter = new Predicate<object>(FilterCertificates);
                this.OnPropertyChanged("FilterString");
            }
        }

        /// <summary>
        /// A plain auto-property with no change notification; the edit and show commands test it in
        /// CanExecute.
        /// </summary>
        public ICertificate SelectedCertificate
        {
            get;
            set;
        }

        /// <summary>
        /// Collapsed when the sync options say to show personal certificates only, otherwise
        /// visible.
        /// </summary>
        public Visibility ShowPersonalCertificatesOnly
        {
            get
            {
                return (SyncOptionsViewModel.ShowPersonalCertificates == true) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Set by the current device change handler from the device's database service capability.
        /// </summary>
        public bool IsDeviceSupported
        {
            get
            {
                return _isDeviceSupported;
            }
            set
            {
                // An unchanged value raises no notification.
                if (value == _isDeviceSupported)
                {
                    return;
                }

                _isDeviceSupported = value;
                this.OnPropertyChanged("IsDeviceSupported");
            }
        }

        /// <summary>
        /// Starts at 0, matching SelectedTabIndex's initial value, so the first read returns false.
        /// </summary>
        private int _firstScrollChange = 0;

        /// <summary>
        /// For example, once the first tab is selected the stored index is 1, so the next read
        /// returns true and stores 1, and later reads return false.
        /// </summary>
        public bool FirstScrollChange
        {
            get
            {
                // This returns true once after each change of tab, then false until the tab
                // changes again.
                if (SelectedTabIndex != _firstScrollChange)
                {
                    _firstScrollChange = SelectedTabIndex;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Holds the connect-device message or null; SetStatusBarContent switches between them.
        /// </summary>
        public Object StatusMessage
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
        /// Computed from the current device each time it is read.
        /// </summary>
        public bool IsDeviceConnected
        {
            get
            {
                return ((CertSyncModel.CurrentDevice != null && CertSyncModel.CurrentDevice.IsOnline));
            }
            set
            {
                OnPropertyChanged("IsDeviceConnected");
            }
        }

        /// <summary>
        /// Passed to the library as the random source when InitializeCertSyncLib runs with a
        /// non-empty value.
        /// </summary>
        public string RandomSourceURL { get; set; }

        /// <summary>
        /// The library's actions for the current sync, set in OnSynchronize and cleared in
        /// UpdateDeviceCertificates' finally block.
        /// </summary>
        private ArrayList _syncActions = null;

        /// <summary>
        /// Certificates that the library could not sync; they are reported once after the device
        /// update and then cleared.
        /// </summary>
        private ICertificate[] _failedCertificates = null;

        /// <summary>
        /// Builds one command each for the handheld keystore, the trusted keystore and the address
        /// book, and hands them to the model to run against the device.
        /// </summary>
        private void GetCertificatesFromDevice()
        {
            // Nothing is loaded without a library.
            if( CertSyncModel.CertSyncLib == null)
            {
                return;
            }

            // The loading indicator is cleared by GetCertificates once the list is filled, or by a
            // command that fails.
            ProgressLoading = true;

            // A new dictionary replaces the previous one, so commands from an earlier call are not
            // reused.
            _deviceDbCommands = new Dictionary<string, CommandBase>();

			// The handheld keystore records are passed to the library as its key store cache.
			_deviceDbCommands.Add(CertSyncConstants.HandheldKeyStore,
                new CommandBase((p) =>
                {
                    // Any parameter other than a DatabaseOperationContext makes the command do
                    // nothing.
                    DatabaseOperationContext dbOperationContext = p as DatabaseOperationContext;
                    if (dbOperationContext == null)
                    {
                        return;
                    }

                    try
                    {
                        LogService.Logger.Info("Begin processing HandheldKeyStore");

						// Each command acquires the database service through the access manager in
						// its context.
						IDatabaseService databaseService = dbOperationContext.DbServiceAccessMgr.AcquireDeviceDbService();
						dbOperationContext.DbAccess.Initialize(databaseService, dbOperationContext.DbInfo.Handle);
					
						// Stays -1 when the read fails.
						int keyCount = -1;
						if (dbOperationContext.DbAccess.ReadRecords(false))
						{
							keyCount = dbOperationContext.DbAccess.GetRecordCount(true);
						}

						// The array is sized from the record count reported after reading, and
						// filled one entry per record index.
						var records = new IDatabaseRecord[keyCount];
						for (int recordIndex = 0; recordIndex < keyCount; recordIndex++)
						{
							DeviceDbRecordAccess hostKeyStoreAccess = dbOperationContext.DbAccess.GetRecordAccessByIndex(recordIndex);
							records[recordIndex] = hostKeyStoreAccess.Record;
						}

						// The record count is passed together with the array.
						CertSyncModel.CertSyncLib.FromDevice_KeyStoreCache(records, records.Length);

                    }
                    catch (Exception e)
                    {
                        // A failure in one command clears the progress state but does not stop the
                        // other commands.
                        LogService.Logger.ErrorFormat("Failed to get certificates from the device.", e);
                        // On failure the progress indicators are cleared so that the view does not
                        // stay in a loading state.
                        ProgressLoading = false;
                        InitProgress = false;

                    }
                })
            );


            // The trusted keystore records go to the library's trusted key store cache.
            _deviceDbCommands.Add(CertSyncConstants.TrustedKeyStore,
                new CommandBase((p) =>
                {
                    DatabaseOperationContext dbOperationContext = p as DatabaseOperationContext;
                    if (dbOperationContext == null)
                    {
                        return;
                    }

                    try
                    {
                        LogService.Logger.Info("Begin processing TrustedKeyStore");

						IDatabaseService databaseService = dbOperationContext.DbServiceAccessMgr.AcquireDeviceDbService();
						dbOperationContext.DbAccess.Initialize(databaseService, dbOperationContext.DbInfo.Handle);

						int keyCount = -1;
						if (dbOperationContext.DbAccess.ReadRecords(false))
						{
							keyCount = dbOperationContext.DbAccess.GetRecordCount(true);
						}

						// Filled the same way as the handheld keystore array.
						var records = new IDatabaseRecord[keyCount];
						for (int recordIndex = 0; recordIndex < keyCount; recordIndex++)
						{
							DeviceDbRecordAccess trustedKeyStoreAccess = dbOperationContext.DbAccess.GetRecordAccessByIndex(recordIndex);
							records[recordIndex] = trustedKeyStoreAccess.Record;
						}

						// The device has relayed the trusted CA keyprints.
						CertSyncModel.CertSyncLib.FromDevice_TrustedKeyStoreCache(records, records.Length);
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.ErrorFormat("Failed to get certificates from the device.", e);
                        ProgressLoading = false;
                        InitProgress = false;

                    }

                })
            );

            // The address book is the last step: after caching it, the library refreshes every
            // certificate's status and the list is reloaded.
            _deviceDbCommands.Add(CertSyncConstants.AddressBookDatabaseName,
                new CommandBase((p) =>
                {

                    // Same parameter check as the other commands.
                    DatabaseOperationContext dbOperationContext = p as DatabaseOperationContext;
                    if (dbOperationContext == null)
                    {
                        return;
                    }

                    try
                    {
                        LogService.Logger.Info("Begin processing AddressBookDatabase");

						// When the Address Book database pass, the address book has been relayed. Get certificate status for imported certificates.
						IDatabaseService databaseService = dbOperationContext.DbServiceAccessMgr.AcquireDeviceDbService();
						dbOperationContext.DbAccess.Initialize(databaseService, dbOperationContext.DbInfo.Handle);

						int recordCount = -1;
						if (dbOperationContext.DbAccess.ReadRecords(false))
						{
							recordCount = dbOperationContext.DbAccess.GetRecordCount(true);
						}

						var records = new IDatabaseRecord[recordCount];
						for (int recordIndex = 0; recordIndex < recordCount; recordIndex++)
						{
							DeviceDbRecordAccess addressBookAccess = dbOperationContext.DbAccess.GetRecordAccessByIndex(recordIndex);
							records[recordIndex] = addressBookAccess.Record;
						}
						
						// The address book records are handed to the library as its address book
						// cache.
						CertSyncModel.CertSyncLib.FromDevice_AddressBookCache(records, records.Length);

                        // The status refresh runs on its own thread-pool task so that this command
                        // returns without waiting for it.
                        Task initTask = new Task("UpdateStatusForAllCertificatesTask");
                        initTask.AddOperation( () =>
                            {
                                CertSyncModel.CertSyncLib.UpdateStatusForAllCertificates();
                            });
                        initTask.RunOnThreadPool();

                        // Registered after the task has been started.
                        initTask.WhenComplete( () =>
                            {
                                // The list reloads after the status update, using the tab
                                // currently selected.
                                GetCertificates((CalneVio.CertSync.Model.CertificateFilterType)SelectedTabIndex);
                            });
                        
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.ErrorFormat("Failed to get certificates from the device.", e);
                        ProgressLoading = false;
                        InitProgress = false;

                    }
                })
            );

            try
            {
                // Exceptions raised while starting the operation are logged and the commands are
                // left as they are.
                _model.DeviceDatabaseOperation(_deviceDbCommands, null);
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("Failed to get certificates from the device.", e);
            }

        }

        /// <summary>
        /// Runs on the init task's worker thread. It passes the device's S/MIME state, PIN and
        /// email address to the library, then stores any user certificate data the library returns.
        /// </summary>
        private void ReadBesSettings()
        {
            // Without a library nothing is read.
            if(CertSyncModel.CertSyncLib == null)
            {
                return;
            }

            LogService.Logger.Info("Begin reading Bes settings.");


            // The field is set where it is declared, so this check normally passes.
            if (initProgressViewModel != null)
            {
                // The settings are fetched again so that changes since the constructor are used.
                _iBesIntegrationSettings = _iBesIntegrationManager.GetIntegrationSettings();

                if (_iBesIntegrationSettings != null)
                    {
                    // Without email settings the library gets no Bes data and the method ends.
                    IBesEmailSettings emailSettings = _iBesIntegrationSettings.LoadEmailSettings();

                    if (emailSettings != null)
                    {
                            // Invoke blocks until the explanation text is set on the UI thread.
                            Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                initProgressViewModel.Explanation = Language.SynchWithBes;
                                    }));

                        // The worker pauses for half a second after the text is shown and before
                        // the library calls.
                        Thread.Sleep(500);

                        // For example, a PIN of 0x2A3B4C5 is passed as "02A3B4C5" in the update
                        // below.
                        CertSyncModel.CertSyncLib.FromDevice_SmimeState(emailSettings.IsDeviceSMIMECapable);

                        // The PIN is passed as eight hexadecimal digits.
                        CertSyncModel.CertSyncLib.FromBes_Update(emailSettings.IsSMIMEEnabledServer, _iBesIntegrationSettings.DevicePin.ToString("X8"), emailSettings.EmailAddress);

                        // A null export means there is nothing to send back.
                        IBesAction besExport = CertSyncModel.CertSyncLib.toBes_Update();
                        if (besExport != null)
                        {
                            // Certificate data is written back to the mail settings only when the
                            // library produced some.
                            byte[] bundleData = besExport.GetUserCertificateData();
                            if (bundleData != null)
                            {
                                // The certificate bundle replaces the stored user certificate
                                // data, and the settings are saved at once.
                                emailSettings.UserCertificateData = bundleData;
                                _iBesIntegrationSettings.SaveEmailSettings();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the Bes settings step. When random number initialisation is enabled, it
        /// writes the library's random data records to the device.
        /// </summary>
        private void UpdateDeviceRNG()
        {
            if(CertSyncModel.CertSyncLib == null)
            {
                return;
            }

            // The setting turns this step off entirely.
            if(!SyncOptionsViewModel.IsInitializeRandomNumberGeneration)
            {
                return;
            }

            LogService.Logger.Info("Begin RNG injection.");

            // The init dialog text is changed on the UI thread before the library is called.
            if (initProgressViewModel != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    initProgressViewModel.Explanation = Language.InitializeRandomeNG;
                }));
            }

            // The library returns the records to add as sync actions.
            ArrayList syncActions = CertSyncModel.CertSyncLib.toDevice_InjectRandomData();
            // With nothing to inject, the device is not acquired.
            if(syncActions.Count <= 0)
            {
                return;
            }

            // The callback adds each record to its database while holding device access.
            IDevice device = CertSyncModel.CurrentDevice;
            DeviceAcquireResult result = device.AcquireDeviceRequest(
                this, DevicePriority.Normal, -1, TransportType.Any,
                (acquiredDevice, token, result_) =>
                {
                    // A failed acquire is logged and nothing is written.
                    if (result_ != DeviceAcquireResult.Success)
                    {
                        LogService.Logger.Error("Could not acquire device.");
                        return;
                    }
    
                   
                    DeviceDbServiceAccessManager deviceDbServiceAccessManager = DeviceDbServiceAccessManager.Instance;
                    DeviceDbAccess dbAccess = new DeviceDbAccess();
                    IDatabaseService databaseService = null;

                    try
                    {

                        // The token comes from this acquire, and access is released once all
                        // actions have been tried.
                        bool accessGranted = deviceDbServiceAccessManager.GrantDeviceAccess(device, token);
                        if (accessGranted)
                        {
                            databaseService = deviceDbServiceAccessManager.AcquireDeviceDbService();
                            
                            // Each action is handled in its own try block so that one failure does
                            // not stop the rest.
                            foreach (ISyncAction action in syncActions)
                            {
                                try
                                {
                                    // Each action names its database, so records may go to
                                    // different databases.
                                    string databaseName = action.getDatabaseId();
                                    IDatabaseRecord record = action.GetDatabaseRecord();
                                    int handle = record.Handle;

                                    SyncActionType actionType = (SyncActionType)action.GetActionType();
                                    IDatabaseInformation dbInfo = databaseService.DatabaseInformation.Database(databaseName);
                                    var context = new DatabaseOperationContext(dbAccess, dbInfo, deviceDbServiceAccessManager, device);

                                    // Add is the only action type handled in this switch; for any
                                    // other type no database call is made before the success
                                    // callback.
                                    switch (actionType)
                                    {
                                        case SyncActionType.Add:

                                            context.DbAccess.Initialize(databaseService, context.DbInfo.Handle);
                                            databaseService.AddDatabaseRecord(context.DbInfo.Handle, record);
                                            break;
                                    }
                                    // The success callback lets the library record the action as
                                    // applied.
                                    action.SyncActionCertificateCallbackSuccess();
                                }

                                catch (Exception ex)
                                {
                                    action.SyncActionCertificateCallbackFailure();
                                    LogService.Logger.InfoFormat("Could not perform database operation device. [{0}]", ex.Message);
                                    // A failed record marks the action as failed and ends the init
                                    // progress, but the loop goes on to the next action.
                                    InitProgress = false;
                                }

                            }

                            // Access is released here on the granted path; the catch below does
                            // not release it.
                            deviceDbServiceAccessManager.RemoveDeviceAccess(device, token);

                            try
                            {
                                // CleanSyncAction is called on the first action only, because the
                                // loop breaks after it.
                                foreach (ISyncAction action in syncActions)
                                {
                                    action.CleanSyncAction();
                                    break;
                                }

                            }
                            catch (Exception e)
                            {
                                LogService.Logger.InfoFormat("Could not clean a SyncAction. [{0}]", e.Message);
                                InitProgress = false;
                            }
                        }
                        else
                        {
                            // Refused access ends the init progress without writing anything.
                            InitProgress = false;
                        }
                        
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.Error("Database operation error: ", e);
                        InitProgress = false;
                    }

                    finally
                    {
                        // Logged on every path through the callback.
                        LogService.Logger.Info("End RNG injection.");
                    }

                    
                });

            // Logged when the request itself fails, apart from the callback's own result check.
            if (result != DeviceAcquireResult.Success)
            {
                 LogService.Logger.Error("Could not acquire device.");
            }
   
        }

        /// <summary>
        /// Runs an operation with device access: it acquires the device when no token is given,
        /// otherwise it runs straight away with the given token.
        /// </summary>
        private void ExecuteOperation(CertSyncProgressViewModel progressViewModel, IDevice device, object token, OperationDelegate operationDelegate)
        {
            // Without a token the device is acquired first and the operation runs in the acquire
            // callback. An existing token is used directly.
            if (token == null)
            {
                // The operation runs in the acquire callback, not on the caller's thread.
                DeviceAcquireResult result = device.AcquireDeviceRequest(
                    this, DevicePriority.Normal, -1, TransportType.Any,
                    (_device, _token, result_) =>
                    {
                        // On a failed acquire the operation never runs, and nothing finishes the
                        // progress view model here.
                        if (result_ != DeviceAcquireResult.Success)
                        {
                            LogService.Logger.Error("Could not acquire device.");
                            return;
                        } operationDelegate.Invoke(_device, _token, progressViewModel);
                    });

                if (result != DeviceAcquireResult.Success)
                {
                    LogService.Logger.Error("Could not acquire device.");
                }
            }
            else
            {
                // With a token the operation runs synchronously on the caller's thread.
                operationDelegate.Invoke(device, token, progressViewModel);
            }
        }

        /// <summary>
        /// Applies the library's sync actions to the device after a keystore password check,
        /// reports failed certificates and reloads the list.
        /// </summary>
        private void UpdateDeviceCertificates(IDevice device, object token, CertSyncProgressViewModel progressViewModel)
        {
            // With no library or no action list, the dialog is finished and nothing else happens.
            if (CertSyncModel.CertSyncLib == null || _syncActions == null) 
            {
                progressViewModel.Finish();
                return;
            }

            // For example, zero actions with two failed certificates still goes on, so the
            // failures are reported in the finally block.
            if (_syncActions.Count <= 0 && (_failedCertificates == null || _failedCertificates.Length <= 0)) 
            {
                progressViewModel.Finish();
                return;
            }

            // Read KeyStoreDatabase
            DeviceDbServiceAccessManager deviceDbServiceAccessManager = DeviceDbServiceAccessManager.Instance;
            DeviceDbAccess dbAccess = new DeviceDbAccess();
            IDatabaseService databaseService = null;
            bool accessGranted = false;


            try
            {
                // Grant access to the framework to use the device database service. Call blocks until access is cleared.
                accessGranted = deviceDbServiceAccessManager.GrantDeviceAccess(device, token);
                // Refused access goes straight to the finally block, which finishes the dialog and
                // reloads the list.
                if (accessGranted)
                {
                    databaseService = deviceDbServiceAccessManager.AcquireDeviceDbService();
                    var dbInfo = databaseService.DatabaseInformation.Database(CertSyncConstants.KeyStoreManagerDatabaseName);

                    var context = new DatabaseOperationContext(dbAccess, dbInfo, deviceDbServiceAccessManager, device);

                    // Kept so that each action can look up its own database by name.
                    IDatabaseInformationList databaseList = databaseService.DatabaseInformation;

                    bool showPasswordWindow = true;
                    // With no actions to apply, the password step is skipped. The finally block
                    // still reports failed certificates.
                    if(_syncActions.Count <= 0)
                    {
                        showPasswordWindow = false;
                    }
                    // Only the unset and okay cases set this to true.
                    bool passwordSuccess = false;
                    // Unlike the loop in HandleKeyStorePassword, this loop checks only one record
                    // per pass.
                    while (showPasswordWindow)
                    {
                        // Reinitialised on each pass so that a rewritten keystore is read again.
                        context.DbAccess.Initialize(databaseService, context.DbInfo.Handle);
                        int keyCount = -1;
                        if (context.DbAccess.ReadRecords(false))
                        {
                            keyCount = context.DbAccess.GetRecordCount(true);
                        }

                        // Only the first keystore record is checked for the password state.
                        DeviceDbRecordAccess keyStoreAccess = context.DbAccess.GetRecordAccessByIndex(0);
                        // Prompt the user with the appropriate password type.
                        int state = -1;
                        int attemptsLeft = -1;
                        int attemptsMax = -1;
                        IDatabaseRecord updateRecord = null;

                        // When passwordStatus returns false the loop ends with passwordSuccess
                        // still false.
                        if (CertSyncModel.CertSyncLib.passwordStatus(keyStoreAccess.Record,
                            ref state, ref attemptsLeft,
                            ref attemptsMax))
                        {
                            switch ((KeyStorePasswordStatus)state)
                            {
                                // Same new-password flow as in HandleKeyStorePassword, but success
                                // is tracked locally rather than in IsAuthenticated.
                                case KeyStorePasswordStatus.StatusPasswordUnset:
                                    bool? choice = LaunchPasswordSequence(context.CurrentDevice, attemptsLeft, attemptsMax, true);
                                    if (choice != null && choice == true)
                                    {
                                        updateRecord = CertSyncModel.CertSyncLib.passwordSet(keyStoreAccess.Record,
                                            StorePasswordPromptViewModel.ConvertToUnsecureString(_keyStoreViewModel.Password).Trim());
                                        try
                                        {
                                            databaseService.AddDatabaseRecord(context.DbInfo.Handle, updateRecord);
                                            passwordSuccess = true;
                                        }
                                        catch (Exception e)
                                        {
                                            LogService.Logger.Error("Database error", e);
                                        }
                                    }
                                    showPasswordWindow = false;
                                    // One prompt ends the loop, whether or not the password was
                                    // set.
                                    break;

                                // An unlocked keystore lets the actions be applied without a
                                // prompt.
                                case KeyStorePasswordStatus.StatusPasswordOkay:
                                    showPasswordWindow = false;
                                    passwordSuccess = true;
                                    break;

                                // A password exists, so the user is challenged for it.
                                case KeyStorePasswordStatus.StatusPasswordRequired:
                                    if (attemptsLeft == attemptsMax)
                                    {
                                        showPasswordWindow = false;
                                    }
                                    // A hidden view without a running sync timer gets false here,
                                    // which counts as a cancel.
                                    choice = LaunchPasswordSequence(context.CurrentDevice, attemptsLeft, attemptsMax, false);
                                    if (choice != null && choice == true)
                                    {
                                        // The library builds the response record from the entered
                                        // password.
                                        updateRecord = CertSyncModel.CertSyncLib.passwordComputeResponse(keyStoreAccess.Record,
                                            StorePasswordPromptViewModel.ConvertToUnsecureString(_keyStoreViewModel.Password).Trim());
                                        try
                                        {
                                            databaseService.AddDatabaseRecord(context.DbInfo.Handle, updateRecord);
                                        }
                                        catch (Exception e)
                                        {
                                            LogService.Logger.Info("Database error", e);
                                        }
                                        if (state == 2)
                                        {
                                            // This break leaves only the switch, with
                                            // showPasswordWindow still true, so the loop rereads
                                            // the keystore and prompts again.
                                            break;
                                        }

                                        showPasswordWindow = false;
                                    }
                                    else
                                    {
                                        // Cancelling the challenge ends the loop.
                                        showPasswordWindow = false;
                                    }
                                    break;

                                default:
                                    // Any other state ends the loop without success.
                                    showPasswordWindow = false;
                                    break;
                            }
                        }
                        else
                        {
                            showPasswordWindow = false;
                        }
                    }
                    // Without a password, pending additions are unchecked and pending deletions
                    // rechecked. This puts the check marks back to the device's current contents.
                    if (!passwordSuccess)
                    {
                        // _certificates is the bound list; the check marks change on this callback
                        // thread.
                        foreach (ICertificate cert in _certificates)
                        {
                            if (cert.IsMarkedForAdditionToDevice())
                            {
                                cert.IsChecked = false;
                            }

                            if (cert.IsMarkedForDeletionFromDevice())
                            {
                                cert.IsChecked = true;
                            }
                        }
                        // Finishing closes the progress dialog before access is released and the
                        // method returns; the finally block still runs.
                        progressViewModel.Finish();
                        deviceDbServiceAccessManager.RemoveDeviceAccess(device, token);
                        return;
                    }


                    // Each action is tried on its own; a failure is reported to the library and
                    // the loop goes on.
                    foreach (ISyncAction action in _syncActions)
                    {
                        try
                        {

                            string databaseName = action.getDatabaseId();
                            IDatabaseRecord record = action.GetDatabaseRecord();
                            int handle = record.Handle;

                            SyncActionType actionType = (SyncActionType)action.GetActionType();
                            // The UID is used to find the device records to delete.
                            UniqueId uid = record.Uid;

                            // Each action names its database, which is looked up in the list
                            // captured above.
                            IDatabaseInformation actionDbInfo = databaseList.Database(databaseName);
                            var context_ = new DatabaseOperationContext(dbAccess, actionDbInfo, deviceDbServiceAccessManager, device);
                            // A context is built for each action because each one can target a
                            // different database.
                            context_.DbAccess.Initialize(databaseService, context_.DbInfo.Handle);
                            switch (actionType)
                            {
                                case SyncActionType.Add:
                                    // Add writes the library's record as a new device record.
                                    databaseService.AddDatabaseRecord(context_.DbInfo.Handle, record);
                                    break;
                                case SyncActionType.Del:
                                    // Stays -1 when the read fails, so nothing is deleted.
                                    int keyCountForDel = -1;
                                    if (context_.DbAccess.ReadRecords(false))
                                    {
                                        keyCountForDel = context_.DbAccess.GetRecordCount(true);
                                    }

                                    for (int recordIndex = 0; recordIndex < keyCountForDel; recordIndex++)
                                    {
                                        DeviceDbRecordAccess keyStoreAccess = context_.DbAccess.GetRecordAccessByIndex(recordIndex);
                                        UniqueId dbUid = keyStoreAccess.Record.Uid;
                                        // Every record whose UID matches is deleted, not just the
                                        // first.
                                        if (dbUid.GetValueAsLong() == uid.GetValueAsLong())
                                        {
                                            // Deletion uses the device record's own handle, not
                                            // the handle of the library's record.
                                            databaseService.DeleteDatabaseRecord(context_.DbInfo.Handle, keyStoreAccess.Record.Handle);
                                        }
                                    }
                                    break;
                                case SyncActionType.Update:
                                    // Update rewrites the record in place.
                                    databaseService.UpdateDatabaseRecord(context_.DbInfo.Handle, record);
                                    break;
                            }
                            // Reached only when the database call did not throw, so the library
                            // learns which actions took effect.
                            action.SyncActionCertificateCallbackSuccess();
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged and reported through the failure callback; the
                            // loop continues.
                            LogService.Logger.ErrorFormat("Could perform database operation device. [{0}]", ex.Message);
                            action.SyncActionCertificateCallbackFailure();
                        }
                    }
                    deviceDbServiceAccessManager.RemoveDeviceAccess(device, token);
                    // Cleared so that the finally block does not release access again.
                    accessGranted = false;

                    LogService.Logger.Info("Completed updating the device.");
                    // The lock keeps this cleanup step from overlapping with another update's
                    // cleanup.
                    lock (_lock)
                    {
                        try
                        {
                            // CleanSyncAction is called on the first action only, because of the
                            // break.
                            foreach (ISyncAction action in _syncActions)
                            {
                                action.CleanSyncAction();
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            LogService.Logger.ErrorFormat("Could not clean a SyncAction. [{0}]", e.Message);
                        }
                        LogService.Logger.Info("Finished cleaning SyncActions.");
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception ends the update; the finally block still finishes the dialog
                // and reloads the list.
                LogService.Logger.Error("Database operation error: ", e);
            }

            finally
            {
                // Device access is released here only if an exception happened after it was
                // granted. The normal path clears the flag itself.
                if (accessGranted)
                {
                    deviceDbServiceAccessManager.RemoveDeviceAccess(device, token);
                    accessGranted = false;
                }
                // Finish is called on every path, so the modal progress dialog always closes.
                progressViewModel.Finish();
                LogService.Logger.Info("Closed progress dialog.");

                // The list is refreshed whatever the outcome, so the view shows what is on the
                // device now.
                GetCertificates((CalneVio.CertSync.Model.CertificateFilterType)SelectedTabIndex);

                // The report is queued on the dispatcher because this method runs on a device
                // callback thread.
                if (_failedCertificates != null && _failedCertificates.Length > 0)
                {
                    Dispatcher.BeginInvoke(new MethodInvoker(() =>
                    {
                        // The error list is built from the failed certificates field when the
                        // queued call runs.
                        MessageViewModel viewModel = new MessageViewModel()
                        {
                            ErrorCertificates = new CertSyncErrors(_failedCertificates)
                        };

                        viewModel.ShowView(Application.Current.MainWindow);

                        // The failures are cleared after they are shown, so the same errors are
                        // not reported twice.
                        _failedCertificates = null;
                    }));
                }
                // The action list is released at the end of every update.
                _syncActions = null;
            }
        }
        /// <summary>
        /// The operation passed to ExecuteOperation. It runs UpdateDeviceCertificates, acquiring
        /// the device first when there is no token.
        /// </summary>
        private void ExecuteDeviceCertificateUpdate(IDevice device, object token, CertSyncProgressViewModel progressViewModel)
        {
                // When called through ExecuteOperation the token comes from an acquire, so this
                // branch then calls UpdateDeviceCertificates straight away.
                if (token == null)
            {

                // The progress dialog is finished on every failure path so that the modal dialog
                // always closes.
                DeviceAcquireResult result = device.AcquireDeviceRequest(
                this, DevicePriority.Normal, -1, TransportType.Any,
                (acquiredDevice, acquiredToken, result_) =>
                {
                    // A failed acquire only finishes the dialog; nothing is written to the device.
                    if (result_ != DeviceAcquireResult.Success)
                    {
                        progressViewModel.Finish();
                        return;
                    }

                    
                    // The update runs in the acquire callback with the token from this acquire.
                    UpdateDeviceCertificates(acquiredDevice, acquiredToken, progressViewModel);

                });


                if (result != DeviceAcquireResult.Success)
                {
                    LogService.Logger.ErrorFormat("Failed to acquire device. Error: {0}", result);
                    progressViewModel.Finish();
                    return;
                }
            }
            else
            {
                    // The given token is used directly.
                    UpdateDeviceCertificates(device, token,progressViewModel);
            }
        }

        /// <summary>
        /// The most recent list-loading task; each GetCertificates call replaces it.
        /// </summary>
        private Task _getCertsTask;

        /// <summary>
        /// The thread running the most recent certificate status pass; Cleanup and GetCertificates
        /// abort it while it is alive.
        /// </summary>
        private Thread _statusThread = null;
        /// <summary>
        /// Serialises starting a status thread.
        /// </summary>
        private object _statusLock = new object();

        /// <summary>
        /// Reloads the certificate list for a tab: the library query runs on a thread-pool task,
        /// the bound list is rebuilt on the UI thread and then a status pass starts.
        /// </summary>
        private void GetCertificates(CalneVio.CertSync.Model.CertificateFilterType filter)
        {

            // Without a current device there is nothing to list.
            if(CertSyncModel.CurrentDevice == null)
            {
                return;
            }

            // A hidden view skips the reload; it runs when a tab is chosen or a refresh is
            // requested.
            if(!IsCertSyncVisible)
            {
                return;
            }

            // FilterByNone falls back to personal certificates.
            if(filter == CalneVio.CertSync.Model.CertificateFilterType.FilterByNone)
            {
                filter = CertificateFilterType.FilterPersonal;
            }
            // Filled by the task's operation and read by its completion handler.
            ICertificate[] certificatesList = null;

            // A new task is created for each reload.
            _getCertsTask = new Task("getCertsTask");
            _getCertsTask.AddOperation(
                () => 
                    {
                        // Passed by reference to the library; its value is not used afterwards.
                        int certCount = -1;
                        // Send priority makes the list reset run ahead of other queued UI work
                        // before the library is queried.
                        Dispatcher.Invoke(DispatcherPriority.Send,
                            new Action(() =>
                            {
                                // The tabs stay disabled until the completion handler has filled
                                // the list.
                                TabEnabled = false;
                                ProgressLoading = true;
                                
                                // Recreates the list if deauthentication nulled it; otherwise the
                                // existing collection is reused and emptied.
                                if (_certificates == null)
                                {
                                    _certificates = new ObservableCollection<ICertificate>();
                                }
                                else
                                {
                                    _certificates.Clear();
                                }
                                // Any open init dialog is finished once the list starts reloading.
                                InitProgress = false;
                            }));

                        try
                        {
                            // An earlier status pass is stopped so that it does not iterate the
                            // list while the list is being rebuilt.
                            if (_statusThread != null && _statusThread.IsAlive)
                            {
                                _statusThread.Abort();
                                _statusThread = null;
                            }

                            Dispatcher.Invoke(DispatcherPriority.Send,
                            new Action(() =>
                            {
                                ProgressLoading = true;
                            }));
                            
                            LogService.Logger.Info("Begin GetCertificates");
                            // The filter is passed to the library as its integer value.
                            certificatesList = CertSyncModel.CertSyncLib.GetCertificates((int)filter, ref certCount);
                            LogService.Logger.Info("End GetCertificates");

                        }
                        catch (Exception e)
                        {
                            // On failure certificatesList stays null, and the completion handler
                            // then adds nothing.
                            LogService.Logger.InfoFormat("Could not get certificates", e.Message);
                        }


                          
                    });

                // Registered before the task starts.
                _getCertsTask.WhenComplete(() =>
                    {

                        // Invoke blocks until the list has been rebuilt, so UpdateStatus below
                        // sees the new items.
                        Dispatcher.Invoke(DispatcherPriority.Send,
                            new Action(() =>
                            {
                                try
                                {
                                    // Only certificates that report they can be shown are added to
                                    // the bound list.
                                    foreach (ICertificate cert in certificatesList ?? new ICertificate[0])
                                    {
                                        // Every returned certificate gets a show command,
                                        // including ones that are not added.
                                        cert.ShowCommand = new DelegateCommand<uint>(cert.Show);

                                        if(  cert.CanShowCertificate() )
                                        {
                                            _certificates.Add(cert);
                                        }
                                    }
                                    
                                    // Reached only if adding the certificates did not throw.
                                    TabEnabled = true;
                                    ProgressLoading = false;
                                    
                                    // Raised because the collection may be a new instance created
                                    // above.
                                    OnPropertyChanged("Certificates");

                                }
                                catch (Exception e)
                                {
                                    LogService.Logger.InfoFormat("Could not get certificates", e.Message);
                                }
                            }));
                        
                        try
                        {
                            // Runs on the task's completion thread after the list has been filled.
                            UpdateStatus(filter);
                        }
                        catch (Exception e)
                        {
                            LogService.Logger.InfoFormat("Could not update certificates status", e.Message);
                        }
                    });

            _getCertsTask.RunOnThreadPool();
        }

        /// <summary>
        /// Starts a new thread that refreshes each listed certificate's status, aborting any
        /// earlier status thread first.
        /// </summary>
        private void UpdateStatus(CalneVio.CertSync.Model.CertificateFilterType filter)
        {
            lock (_statusLock)
            {
                // This abort is inside the lock, unlike the one in GetCertificates.
                if (_statusThread != null && _statusThread.IsAlive)
                {
                    _statusThread.Abort();
                    _statusThread = null;
                }

                // Status updates run on their own thread. Any earlier one is aborted under the
                // lock, so at most one runs at a time.
                _statusThread = new Thread(() =>
                {
                    
                        // The thread reads the shared list field when it runs, not when it is
                        // created.
                        LogService.Logger.Debug("updating certificates status");

                    // An empty list needs no status pass.
                    if (_certificates == null || _certificates.Count < 1)
                    {
                        return;
                    }
                        try
                        {
                            // Status is refreshed in list order; an exception ends the pass and is
                            // logged.
                            foreach (ICertificate cert in _certificates)
                            {
                                cert.UpdateCertificateStatus();
                            }
                        }
                        catch (Exception e)
                        {
                            LogService.Logger.InfoFormat("Could not get certificates updated status.", e.Message);
                        }
                    

                    
                });
                // The thread is started while the lock is held.
                _statusThread.Start();
            }
        }


        /// <summary>
        /// Lets the user pick a certificate file and imports it into the library, prompting for a
        /// password as long as the library returns 3.
        /// </summary>
        private void ImportCertificate()
        {
            // Cleared first so that a cancelled dialog leaves an empty path, which ends the
            // method.
            CertificateSearchPath = String.Empty;
            // Certificate file patterns; the PFX and P12 patterns below are the personal
            // information exchange files.
            string SupportedFiles = "*.cer;*.der;*.crt;*.cert;*.p7c;*.p7b;*.key";
            String SupportedCertImportFiles = "*.pfx;*.p12";

            string allSupportedFiles = "*.*";
            
            // Each filter description is a resource format string filled with its pattern list.
            string CertificateFilesFilter = string.Format(Language.CertificateFiles, SupportedFiles);
            string CertImportFilesFilter = string.Format(Language.PersonalInformationExchange, SupportedCertImportFiles);
            string AllFilesFilter = string.Format(Language.AllFiles, allSupportedFiles);
            
            // A Windows Forms file dialog, disposed when the using block ends.
            using (OpenFileDialog fileDlg = new OpenFileDialog())
            {
                fileDlg.CheckFileExists = true;
                fileDlg.CheckPathExists = true;
                fileDlg.Multiselect = false;
                fileDlg.Title = Language.SelectCertToImport;
                // The filter string holds three description|pattern pairs in the Windows file
                // dialog format.
                fileDlg.Filter = String.Format(@"{0}|{1}|{2}|{3}|{4}|{5}", CertificateFilesFilter, SupportedFiles, CertImportFilesFilter, SupportedCertImportFiles, AllFilesFilter, allSupportedFiles);

                DialogResult res = fileDlg.ShowDialog();


                // Only OK stores the path; any other result leaves it empty.
                if (res == DialogResult.OK)
                {
                    CertificateSearchPath = fileDlg.FileName;
                }
            }
            if (String.IsNullOrEmpty(CertificateSearchPath))
            {
                return;
            }

            // Without a library the chosen file is not imported.
            if (CertSyncModel.CertSyncLib == null)
            {
                return;
            }

            // Stays -1 if the first import throws, and ProgressDialogLauncher then skips the
            // completion delegate.
            int importResult = -1;

            // The first import runs without a password on the thread pool; the delegate that
            // follows handles password retries and the outcome.
            ProgressDialogLauncher(
                delegate {importResult = CertSyncModel.CertSyncLib.importCertificate(CertificateSearchPath, null);},
                delegate
                    {


             // Marks the first prompt, which opens without the mismatch error.
             bool start = true;
             // The import is retried with a password for as long as the library returns 3. Closing
             // or cancelling the prompt ends the loop.
             while (importResult == 3)
             {
                 // Starts false, so a prompt that never completes counts as a cancel.
                 bool? result = false;
                 // Filled on the UI thread and read after Wait returns.
                 CertImportPasswordPromptViewModel _importViewModel = null;
                 
                 // The prompt is shown on the UI thread, and Wait blocks this worker until it
                 // closes, so result is ready.
                 Dispatcher.BeginInvoke(
                        new Action(() =>
                         {
                             _importViewModel = new CertImportPasswordPromptViewModel();
                             CertImportPasswordPromptWindow view = new CertImportPasswordPromptWindow(_importViewModel);
                             // After the first prompt, each further prompt opens in the mismatch
                             // error state.
                             if (importResult == 3 && !start)
                             {
                                 // Later prompts show the mismatch state, because the library
                                 // asked for the password again.
                                 _importViewModel.IsError = true;
                                 _importViewModel.State = PasswordState.Mismatch;
                             }

                             // A modal prompt; true confirms the password.
                             result = view.ShowModalWindow();

                         })).Wait();
                 
                 // Closing or cancelling the prompt ends the retries with the result still 3, so
                 // no outcome dialog is shown.
                 if (result == null || result == false)
                 {
                     break;
                 }

                 // The import is repeated with the entered password, and its result decides
                 // whether the loop runs again.
                 importResult = CertSyncModel.CertSyncLib.importCertificate(CertificateSearchPath, StorePasswordPromptViewModel.ConvertToUnsecureString(_importViewModel.Password));

                 start = false;
             }

             // Results 2 and 4 show the generic failure text and 5 shows the extended one. Only 1
             // reloads the list.
             if (importResult == 2 ||
                 importResult == 4)
             {
                 // The arguments put the failure title as the message text, with an empty title
                 // and the description as details; passing true queues the dialog on the
                 // dispatcher.
                 DisplayDialog(Language.ImportFailedTitle, "/CalneVio.CertSync;component/Resources/error.png", "", Language.ImportFailedDesc, true);
             }

             if (importResult == 5)
             {
                 DisplayDialog(Language.ImportFailedTitle, "/CalneVio.CertSync;component/Resources/error.png", "", Language.ImportFailedExtDesc, true);
             }

             // A successful import reloads the current tab on the UI thread.
             if (importResult == 1)
             {
                 Dispatcher.BeginInvoke(new MethodInvoker(() =>
                    {
                        GetCertificates((CalneVio.CertSync.Model.CertificateFilterType)SelectedTabIndex);
                    }));
             }
         });
        }

        /// <summary>
        /// Opens the properties window for the selected certificate and reloads the list after it
        /// closes.
        /// </summary>
        private void EditCertificate()
        {
            if (SelectedCertificate == null) return;

            // The window's data context is a properties view model for the selected certificate.
            CertificateProperties propertiesView = new CertificateProperties();
            
            CertificatePropertiesViewModel propertiesViewModel = new CertificatePropertiesViewModel(SelectedCertificate);
            propertiesView.DataContext = propertiesViewModel;

            // Blocks until the properties window closes.
            propertiesView.ShowModalWindow();
            
            // The list reloads however the window was closed.
            GetCertificates((CalneVio.CertSync.Model.CertificateFilterType)SelectedTabIndex);
            
        }
        /// <summary>
        /// A parameterless callback used by ProgressDialogLauncher for the background action and
        /// the completion step.
        /// </summary>
        internal delegate void ProgressDelegate();

        /// <summary>
        /// The action runs on the thread pool while the modal dialog is shown. whenCompleteDelegate
        /// runs only if the action threw nothing, and the dialog is finished in both cases.
        /// </summary>
        internal void ProgressDialogLauncher(ProgressDelegate action, ProgressDelegate whenCompleteDelegate)
        {
            // A new progress view model is made for each launch, with the same cancel handler as
            // the other dialogs.
            CertSyncProgressViewModel progressViewModel = new CertSyncProgressViewModel();
            progressViewModel.CancelEvent += OnCancelOperation;

            ProgressDialog ProgressDlg = new ProgressDialog(progressViewModel);
            ProgressDlg.Owner = Application.Current.MainWindow;
            // The work starts in the Loaded handler, so the dialog is on screen before the action
            // runs.
            ProgressDlg.Loaded += new RoutedEventHandler((sender, eventArgrs) =>
            {
                // Shared by the operation and the completion handler of this task.
                string errors = null;
                Task progectDialogTask = new Task("ProgressDialogLauncherTask");

                progectDialogTask.AddOperation(()=>
                {
                    try
                    {
                        // Any exception is caught here, so the task's operation itself completes
                        // normally.
                        action.Invoke();
                    }
                    catch (Exception e)
                    {
                        // Only the exception message is kept, and it is logged on completion.
                        errors = e.Message;
                    }
                });
                // The completion runs on the task's thread; the completion delegate must move any
                // UI work to the dispatcher itself.
                progectDialogTask.WhenComplete(()=>
                {
                    if (String.IsNullOrEmpty(errors))
                    {
                        whenCompleteDelegate.Invoke();
                    }
                    else
                    {
                        LogService.Logger.Error(errors);
                    }
                    // Finish is called whether or not the action failed.
                    progressViewModel.Finish();
                });
                
                progectDialogTask.RunOnThreadPool();
                
            });

            // WPF's ShowDialog blocks until the dialog closes, so the caller waits for the whole
            // import.
            ProgressDlg.ShowDialog();
          
        }
    }
}
