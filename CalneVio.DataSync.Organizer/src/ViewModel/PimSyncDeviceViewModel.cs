/*
 * Drives a device's PIM sync page, exposing per-device settings, account state, an error or
 * content switch, and commands to configure the account, synchronize and reset. Sync sections are
 * rebuilt from the profile's configurations whenever the overall endpoint changes, and model
 * events keep the error message, account label and command availability current. Settings live in
 * the configuration tree under the device PIN and a "PIMSync" section. Auto-sync starts only when
 * a USB connection newly appears; if the engine or UI is busy it retries on a 30-second timer. The
 * constructor must load the settings before its first auto-sync check, because AutoSyncEnabled
 * reads false until they exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    internal class PimSyncDeviceViewModel
        : ApplicationContentViewModel
    {
        #region Private fields

        /// <summary>
        /// Defaults used when the settings are first created; the property getters fall back to the
        /// same values while the setting objects are still null.
        /// </summary>
        private const bool DefaultValue_ShowConfirmationDialogSetting = true;
        private const bool DefaultValue_AutoSyncEnabledSetting = false;

        private string _accountLabel;
        private string _accountLabelAutomationId;
        private bool _hasAccountConfiguration;

        private readonly PimSynchApplicationManager _appModel;
        private readonly PimSyncDeviceManagerModel _devicePimModel;

        private ConfigurationManager _configurationManager;
        private ConfigurationSetting _autoSyncSetting;
        private ConfigurationSetting _showConfirmationDialogSetting;

        /// <summary>
        /// Non-null only while a retry is pending; BeginCheckAndStartAutoSync returns early during
        /// that time so event-driven checks don't race the scheduled retry.
        /// </summary>
        private DispatcherTimer _autoSyncRescheduleTimer;
        /// <summary>
        /// Last observed "online over USB" state; auto-sync fires only on a change from false to
        /// true, so each connection is handled once.
        /// </summary>
        private bool _isDeviceUsbConnectionAvailable;

        #endregion

        #region Constructor

        public PimSyncDeviceViewModel(PimSynchApplicationManager appModel, PimSyncDeviceManagerModel deviceModel)
        {
            _appModel = appModel;
            _devicePimModel = deviceModel;
            // Every device model property change recomputes the error or content state, since any
            // of the checked flags may have changed.
            _devicePimModel.PropertyChanged += (s, e) =>
            {
                RefreshErrorMessage();
            };
            _configurationManager = PimSynchApplicationManager.UnityContainer.Resolve<ConfigurationManager>();
            _devicePimModel.LoginStateChanged += (s, e) => BeginCheckAndStartAutoSync();
            _devicePimModel.DeviceConnectionChanged += (s, e) =>
            {
                // Auto-sync is only attempted for devices that support USB transport, but the
                // error message is refreshed for every connection change.
                if(_devicePimModel.Device.TransportSupported(TransportType.USB)) BeginCheckAndStartAutoSync();
                RefreshErrorMessage();
            };

            // The collection must exist before UpdateSyncSectionViewModels, which walks and clears
            // it.
            SyncSections = new ObservableCollection<SyncSectionViewModel>();
            UpdateSyncSectionViewModels();
            // Only the IsSyncEngineBusy change matters here; see OnManagerPropertyChanged.
            _devicePimModel.Manager.PropertyChanged += OnManagerPropertyChanged;
            _devicePimModel.OverallEndpointChanged += (s,e) => UpdateSyncSectionViewModels();
            RefreshAccountlabel();
            // Must run before CheckAndStartAutoSync below, otherwise AutoSyncEnabled would read
            // false and the first check would abort.
            RefreshConfigurationOptions();
            InitializeCommands();

            deviceModel.PropertyChanged += (s, e) =>
            {
                // Forces WPF to re-query every command's CanExecute, since those predicates read
                // device model state.
                CommandManager.InvalidateRequerySuggested();
            };

            ViewSource = new PimSyncOperationPageView()
            {
                DataContext = this
            };

            RefreshErrorMessage();
            // Runs on the constructing thread, which the check asserts is the dispatcher thread;
            // no retry timer exists yet, so the guard in BeginCheckAndStartAutoSync isn't needed.
            CheckAndStartAutoSync();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// True if the subview has content and should be displayed.  False otherwise.
        /// </summary>
        public bool ToastContentAvailable
        {
            get;
            set;
        }

        /// <summary>
        /// The sync sections, one for each category of the device's profile.
        /// </summary>
        public ObservableCollection<SyncSectionViewModel> SyncSections { get; private set; }

        /// <summary>
        /// Flags whether or not any section is set up to be synced
        /// </summary>
        public bool HasSyncableSection
        {
            get
            {
                // The model's value is recomputed by RefreshHasSyncableSection after sections are
                // rebuilt and after any category configuration changes.
                return _devicePimModel.HasSyncableSection;
            }
        }

        public string AccountLabel
        {
            get
            {
                return _accountLabel;
            }
            set
            {
                // Raises a change notification on every set, even when the value is unchanged.
                _accountLabel = value;
                OnPropertyChanged("AccountLabel");
            }
        }

        public string AccountLabelAutomationId
        {
            get
            {
                return _accountLabelAutomationId;
            }
            set
            {
                _accountLabelAutomationId = value;
                OnPropertyChanged("AccountLabelAutomationId");
            }
        }

        public bool HasAccountConfiguration
        {
            get
            {
                return _hasAccountConfiguration;
            }
            set
            {
                // Only set when a profile exists; with no profile the previous value is left as
                // is.
                _hasAccountConfiguration = value;
                OnPropertyChanged("HasAccountConfiguration");
            }
        }

        /// <summary>
        /// Whether to automatically sync required directions without prompting 
        /// </summary>
        public bool AutoSyncEnabled
        {
            get
            {
                // A missing setting reads as disabled, matching
                // DefaultValue_AutoSyncEnabledSetting.
                if (_autoSyncSetting == null) return false;
                return _autoSyncSetting.GetValue<bool>(false);
            }
            set
            {
                if (_autoSyncSetting != null)
                {
                    // Each set is written and committed at once; the notification is raised even
                    // when no setting exists to store it.
                    _autoSyncSetting.SetValue(value);

                    _configurationManager.Commit();
                }
                OnPropertyChanged("AutoSyncEnabled");
            }
        }

        public bool ShowConfirmationDialogSetting
        {
            get
            {
                // A missing setting reads as true, matching
                // DefaultValue_ShowConfirmationDialogSetting.
                if (_showConfirmationDialogSetting == null) return true;
                return _showConfirmationDialogSetting.GetValue<bool>(true);
            }
            set
            {
                if (_showConfirmationDialogSetting != null)
                {
                    _showConfirmationDialogSetting.SetValue(value);

                    _configurationManager.Commit();
                }
                OnPropertyChanged("ShowConfirmationDialogSetting");
            }
        }

        public PimSyncDeviceManagerModel PimModel
        {
            get { return _devicePimModel; }
        }

        /// <summary>
        /// These three are set only by RefreshErrorMessage, which raises their change notifications
        /// itself.
        /// </summary>
        public bool ShowErrorMessage { get; private set; }
        public string ErrorMessage { get; private set; }

        public bool ShowContent { get; private set; }

        #endregion

        #region Public Commands
        /// <summary>
        /// Command that changes the EndPoint and Outlook Profile this device uses
        /// to perform its syncs.
        /// </summary>
        public CommandBase ConfigureAccountCommand { get; private set; }
        public CommandBase SynchronizeCommand { get; private set; }
        public CommandBase ResetCommand { get; private set; }

        private void InitializeCommands()
        {
            // Command is primarily for Outlook.  
            ConfigureAccountCommand = new CommandBase(
                ExecuteConfigureAccount,
                CanExecuteConfigureAccount);
            // Manual sync path: without a profile it does nothing; without an endpoint it opens
            // account configuration instead of syncing.
            SynchronizeCommand = new CommandBase(
                (p) =>
                {
                    if(this._devicePimModel.Profile == null)
                    {
                        return;
                    }

                    if (!this._devicePimModel.Profile.OverallEndpoint.HasValue)
                    {
                        // The device is selected first so the configuration dialog applies to this
                        // device.
                        _devicePimModel.DeviceVM.SelectThisDevice();
                        ConfigureAccountCommand.Execute(null);
                        return;
                    }

                    // The last sync time is recorded before the controller starts, whether or not
                    // the sync actually begins.
                    UpdateLastSyncTime();

                    var controller = new PimSyncSynchronizeOperationController(_devicePimModel, ShowConfirmationDialogSetting);
                    // The auto-sync path passes true here; this path ignores the returned result.
                    controller.BeginSynchronize(false);
                },
                (p) => { return _devicePimModel.CanSynchronizeNow; });

            // Create the Reset command
            ResetCommand = new CommandBase(
                (p) => { ExecuteResetConfiguration(); },
                (p) => { return CanExecuteResetConfiguration(); });
        }
        #endregion
        #region Private functions

        /// <summary>
        /// The first failing check decides the state: an unsupported device shows its message and
        /// hides content, while a device whose software version isn't known yet shows neither error
        /// nor content. Only when all checks pass is content shown.
        /// </summary>
        private void RefreshErrorMessage()
        {
            ShowErrorMessage = true;
            ShowContent = false;
            ErrorMessage = "";

            if (!PimModel.IsDeviceSupported)
            {
                ErrorMessage = Language.PimSyncNotSupportedDescription;
            }
            else if(!PimModel.DeviceSoftwareVersionAvailable)
            {
                ShowErrorMessage = false;
            }
            else if (!PimModel.DeviceSoftwareVersionSupportsPimSync)
            {
                ErrorMessage = Language.PimSyncSoftwareVersionNotSupportedDescription;
            }
            else if (PimModel.IsSyncBlocked)
            {
                ErrorMessage = Language.SyncBlockedExplanation;
            }
            else if (!PimModel.Device.TransportSupported(TransportType.USB))
            {
                ErrorMessage = Language.SyncNotSupportedOverWifi;
            }
            else
            {
                ShowErrorMessage = false;
                ShowContent = true;
            }

            // The three properties are auto-implemented, so notifications are raised here by hand
            // after all of them are set.
            OnPropertyChanged("ShowContent");
            OnPropertyChanged("ShowErrorMessage");
            OnPropertyChanged("ErrorMessage");
        }

        /// <summary>
        /// Entry point for login and connection events; defers to the pending retry when one is
        /// scheduled.
        /// </summary>
        private void BeginCheckAndStartAutoSync()
        {
            Validate.AssertIsTrue<Exception>(Thread.CurrentThread == Dispatcher.Thread);

            if (_autoSyncRescheduleTimer != null)
            {
                LogService.Logger.Info("BeginCheckAndStartAutoSync aborted because auto-sync has already been scheduled for re-attempt");
                return;
            }

            CheckAndStartAutoSync();
        }

        private void CheckAndStartAutoSync()
        {
            LogService.Logger.Info("Entering CheckAndStartAutoSync");
            Validate.AssertIsTrue<Exception>(Thread.CurrentThread == Dispatcher.Thread);
            // The connection state is updated before the enabled check, so a device already
            // connected when auto-sync is switched on won't sync until it reconnects.
            var oldConnection = _isDeviceUsbConnectionAvailable;
            _isDeviceUsbConnectionAvailable = _devicePimModel.Device.IsOnline && _devicePimModel.Device.TransportSupported(TransportType.USB);

            if (!AutoSyncEnabled)
            {
                LogService.Logger.Info("Aborting CheckAndStartAutoSync - auto sync not enabled");
                return;
            }
            // For example, a connect leaves old false and new true, so the check proceeds; a later
            // event while still connected sees old true and aborts; a disconnect aborts but stores
            // false, so the next connect triggers again.
            if ((oldConnection) || !_isDeviceUsbConnectionAvailable)
            {
                LogService.Logger.Info("Aborting CheckAndStartAutoSync - USB connection is either not available or has been handled");
                return;
            }
            if (_devicePimModel.Profile == null || !_devicePimModel.Profile.OverallEndpoint.HasValue)
            {
                LogService.Logger.Info("Aborting CheckAndStartAutoSync - no configuration set");
                return;
            }

            // A busy engine skips the sync attempt and falls through to scheduling a retry.
            if (!_devicePimModel.Manager.IsSyncEngineBusy)
            {
                LogService.Logger.Info("CheckAndStartAutoSync - Invoking sync");
                if (!_devicePimModel.HasSyncableSection)
                {
                    LogService.Logger.Info("CheckAndStartAutoSync - Not invoking sync, as no categories selected");
                    // No syncable section ends the check without scheduling a retry.
                    return;
                }

                UpdateLastSyncTime();

                PimSyncSynchronizeOperationController controller = new PimSyncSynchronizeOperationController(_devicePimModel, ShowConfirmationDialogSetting);
                // A true result ends the check; false falls through to the retry below.
                if (controller.BeginSynchronize(true))
                {
                    return;
                }
                else
                {
                    LogService.Logger.Info("CheckAndStartAutoSync - Failed to begin synchronize -- did someone else grab the UI and/or pim engine lock?");
                }
            }

            // Either pim engine or UI is busy. Check back later.
            LogService.Logger.Info("CheckAndStartAutoSync - System busy, scheduling sync for later");

            // At most one retry timer exists at a time.
            if (_autoSyncRescheduleTimer == null)
            {
                _autoSyncRescheduleTimer = new DispatcherTimer();
                _autoSyncRescheduleTimer.Interval = new TimeSpan(0, 0, 0, 30); // Try again in 30 seconds
                _autoSyncRescheduleTimer.Tick += (s, e) =>
                {
                    LogService.Logger.Info("CheckAndStartAutoSync - delayed reschedule firing");
                    // The timer is stopped and cleared before the retry so the retry can schedule
                    // a new timer if the system is still busy, and so BeginCheckAndStartAutoSync
                    // stops deferring.
                    _autoSyncRescheduleTimer.Stop();
                    _autoSyncRescheduleTimer = null;
                    // The pending connection is marked unhandled again so the retry can start the
                    // sync if the device is still connected.
                    _isDeviceUsbConnectionAvailable = false;
                    CheckAndStartAutoSync();
                };
                _autoSyncRescheduleTimer.Start();
            }
        }

        private void UpdateLastSyncTime()
        {
            // Same section path as RefreshConfigurationOptions: a section named by the device PIN,
            // then "PIMSync", with sections and the setting created when missing.
            var deviceConfigSection = _configurationManager.LoadOrCreateConfigurationSection(_configurationManager.DeviceConfiguration, _devicePimModel.Device.PIN.ToString());
            var syncConfigSection = _configurationManager.LoadOrCreateConfigurationSection(deviceConfigSection, "PIMSync");
            var setting = _configurationManager.LoadOrCreateConfigurationSetting<string>(syncConfigSection, "LastSyncTime", "");
            // The "s" format gives a sortable yyyy-MM-ddTHH:mm:ss local time with no offset.
            setting.SetValue(DateTime.Now.ToString("s"));
            _configurationManager.Commit();
        }

        /// <summary>
        /// Rebuilds SyncSections from the profile; it may be called from any thread and marshals
        /// itself onto the application dispatcher.
        /// </summary>
        internal void UpdateSyncSectionViewModels()
        {
            LogService.Logger.DebugFormat("Beginning UpdateSyncSectionViewModels");
            if (Thread.CurrentThread != System.Windows.Application.Current.Dispatcher.Thread)
            {
                // "Tail-recurse"
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    LogService.Logger.DebugFormat("UpdateSync Queing on dispatcher thread");
                    UpdateSyncSectionViewModels();
                }));
                // Off the UI thread the rebuild runs later, so callers can't rely on SyncSections
                // being updated when this returns.
                return;
            }

            // Must remove all listeners from old view models as we discard them
            foreach (var viewModel in SyncSections)
            {
                // Unsubscribing keeps discarded section view models from still calling
                // OnCategoryConfigurationChanged.
                viewModel.ConfigurationChanged -= OnCategoryConfigurationChanged;
            }
            SyncSections.Clear();

            {
                // Recreate all our sync view models things
                // If our profile is null, we default to an empty list
                // The list box will be grayed out and no sync options will appear in the list
                //Note: RefreshSyncDevice could be called before configuration is retrieved, could cause a null exception
                if (_devicePimModel.Profile != null)
                {
                    // Without an overall endpoint the list stays empty.
                    if (_devicePimModel.Profile.OverallEndpoint != null)
                    {
                        //  Create a view model for each category
                        IList<IBasicSynchConfiguration> configs = _devicePimModel.Profile.GetAllConfigurations();
                        foreach (IBasicSynchConfiguration config in configs)
                        {
                            // One section view model per configuration, keyed by its category.
                            SyncSectionViewModel viewModel = new SyncSectionViewModel(_devicePimModel, config.Category);
                            viewModel.ConfigurationChanged += OnCategoryConfigurationChanged;
                            SyncSections.Add(viewModel);
                        }
                    }
                }

                // Recomputed even when the list is empty, so HasSyncableSection reflects the
                // rebuilt sections.
                _devicePimModel.RefreshHasSyncableSection();

                RefreshAccountlabel();
                LogService.Logger.DebugFormat("UpdateSyncSectionViewModels Ended");
            }
        }

        /// <summary>
        /// With no profile only the label and automation id are reset; HasAccountConfiguration
        /// keeps its previous value.
        /// </summary>
        private void RefreshAccountlabel()
        {
            if (_devicePimModel.Profile == null)
            {
                AccountLabel = "";
                AccountLabelAutomationId = "NoAccount";
                return;
            }

            // Make account label
            HasAccountConfiguration = (_devicePimModel.Profile.OverallEndpoint != null);
            if ((_devicePimModel.Profile.OverallEndpoint == null))
            {
                AccountLabel = Language.AccountLabelNoValue;
                AccountLabelAutomationId = "NoAccount";
            }
            else if (_devicePimModel.Profile.OverallEndpoint == Endpoint.Outlook)
            {
                // For Outlook the label combines the endpoint name with the Outlook profile name,
                // and the automation id joins the enum name and profile name with no separator.
                AccountLabel = String.Format(Language.OutlookTranslatorWithProfileFormat, OrganizerModel.GetEndPointNames(_devicePimModel.Profile.OverallEndpoint.Value), _devicePimModel.Profile.OverallOutlookProfile);
                AccountLabelAutomationId = _devicePimModel.Profile.OverallEndpoint.Value.ToString() + _devicePimModel.Profile.OverallOutlookProfile;
            }
            else
            {
                AccountLabel = OrganizerModel.GetEndPointNames(_devicePimModel.Profile.OverallEndpoint.Value);
                AccountLabelAutomationId = _devicePimModel.Profile.OverallEndpoint.Value.ToString();
            }
        }

        /// <summary>
        /// Loads both per-device settings, creating each with its default when missing; the
        /// properties above read these objects.
        /// </summary>
        private void RefreshConfigurationOptions()
        {
            var deviceConfigSection = _configurationManager.LoadOrCreateConfigurationSection(_configurationManager.DeviceConfiguration, _devicePimModel.Device.PIN.ToString());
            var syncConfigSection = _configurationManager.LoadOrCreateConfigurationSection(deviceConfigSection, "PIMSync");
            _autoSyncSetting = _configurationManager.LoadOrCreateConfigurationSetting<bool>(syncConfigSection, "AutoSyncEnabled", DefaultValue_AutoSyncEnabledSetting);
            _showConfirmationDialogSetting = _configurationManager.LoadOrCreateConfigurationSetting<bool>(syncConfigSection, "ShowConfirmationDialogSetting", DefaultValue_ShowConfirmationDialogSetting);
        }
        #endregion  // Private functions

        #region Private eventhandlers

        private void OnError(string localizedErrorMessage)
        {
        }

        /// <summary>
        /// Needed to invalidate command's ability to be clicked
        /// </summary>
        private void OnManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Raises change notifications for the command properties only when the sync engine's
            // busy state changes.
            if (e.PropertyName == "IsSyncEngineBusy")
            {
                this.OnPropertyChanged("SynchronizeCommand");
                this.OnPropertyChanged("ResetCommand");
            }
        }

        /// <summary>
        /// Called when configuration has been changed for a category.
        /// Refreshes whether any section is set up to be synced
        /// </summary>
        private void OnCategoryConfigurationChanged(object sender, EventArgs ev)
        {
            _devicePimModel.RefreshHasSyncableSection();
        }

        #endregion

        #region Helper functions for commands
        /// <summary>
        /// Flow: refuse if the engine is busy, acquire a token or abort, show the profile dialog,
        /// then on OK either release the token when nothing changed or hand it to the endpoint
        /// change.
        /// </summary>
        private void ExecuteConfigureAccount(object parameter)
        {
            LogService.Logger.InfoFormat("[User UI Activation][main page]: User clicked on Sync Options button");

            if (_appModel.IsSyncEngineBusy)
            {
                LogService.Logger.InfoFormat("[User UI Activation][main page]: Sync engine is busy");
                return;  // Do not allow the user to activate the PimSync UI   
            }

            // Synchronously acquire SEToken - if this operation fails, abort configure
            // This method is called synchronously by the CommandBase, so we must block here
            ISyncEngineToken token = _devicePimModel.Manager.AcquireSyncEngineToken(_devicePimModel.Device);
            if (token == null)
            {
                LogService.Logger.Warn("Aborting configure - sync engine is busy.");
                return;
            }

            SyncProfileConfigurationViewModel viewModel = new SyncProfileConfigurationViewModel(_appModel.Engine,_devicePimModel.Profile,_devicePimModel.Device);
            viewModel.ViewSource = new SyncProfileConfigurationView()
            {
                DataContext = viewModel
            };

            MessageBoxResult result = MessageDialogBox.ShowContent(Language.ProfileConfigDialogTitle, Language.ProfileConfigDialogTitle, viewModel
                                                                    , MessageBoxImage.Asterisk, MessageBoxButton.OKCancel);

            // A dialog that failed to start releases the token regardless of which button result
            // came back.
            if (viewModel.FailedToStart)
            {
                LogService.Logger.Warn("Aborting profile configuration dialog due to internal error");
                token.Dispose();
                return;
            }

            if (result == MessageBoxResult.OK)
            {
                // Unchanged means the same endpoint and, for Outlook, the same Outlook profile;
                // any other endpoint ignores the profile.
                if ((_devicePimModel.Profile.OverallEndpoint != null) &&
                    _devicePimModel.Profile.OverallEndpoint == viewModel.SelectedEndpoint.Endpoint)
                {
                    if (_devicePimModel.Profile.OverallEndpoint.Value != Endpoint.Outlook ||
                        (_devicePimModel.Profile.OverallOutlookProfile == viewModel.SelectedEndpoint.OutlookProfile))
                    {
                        // Nothing changed, so we don't have an async operation.
                        token.Dispose();
                        return;
                    }
                }

                // The endpoint is changed with the token still held; the next call takes ownership
                // of the token and releases it, so it is not disposed here.
                _devicePimModel.ChangeEndpoint(token, viewModel.SelectedEndpoint.Endpoint, viewModel.SelectedEndpoint.OutlookProfile);
                _devicePimModel.ExecutePrepareAccountAndReleaseSyncEngineToken(token);
                //NOTE: Token ownership passed to the call above
            }
            else
            {
                // Cancel or any non-OK result releases the token here.
                if (token != null)
                {
                    token.Dispose();
                    token = null;
                }
            }
        }

        private bool CanExecuteConfigureAccount(object parameter)
        {
            // Needs a profile, an idle engine and device software that supports PIM sync.
            return _devicePimModel.Profile != null && !_devicePimModel.Manager.IsSyncEngineBusy && _devicePimModel.DeviceSoftwareVersionSupportsPimSync;
        }

        /// <summary>
        /// Asks for confirmation, resets the configuration while holding an engine token, then
        /// rebuilds the sections and returns both settings to their defaults.
        /// </summary>
        private void ExecuteResetConfiguration()
        {
            LogService.Logger.InfoFormat("[User UI Activation][Main page]:  User clicked on Reset button");
            MessageBoxResult result = CalneVio.Common.Dialogs.MessageDialogBox.ShowMessage(Language.ResetWarningHeadline,
                                Language.ResetWarningHeadline,
                                Language.ResetWarningDescription,
                                MessageBoxImage.Warning,
                                MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                // The token is disposed when the reset call returns.
                using (var syncEngineToken = _appModel.AcquireSyncEngineToken(_devicePimModel.Device))
                {
                    _devicePimModel.ResetConfiguration(syncEngineToken, true);
                }

                // AutoSync should also be reset, since the configuration has been reset
                UpdateSyncSectionViewModels();
                // Each assignment commits the configuration separately.
                AutoSyncEnabled = false;
                ShowConfirmationDialogSetting = true;
                this.OnPropertyChanged("AutoSyncEnabled");
                this.OnPropertyChanged("ShowConfirmationDialogSetting");
            }
        }

        private bool CanExecuteResetConfiguration()
        {
            // When adding check for device busy state, take into account queued operations.
            return _devicePimModel.Profile != null && !_devicePimModel.Manager.IsSyncEngineBusy;
        }
        #endregion
    }

    /// <summary>
    /// Items for selection lists: ToString returns DisplayName, so controls that show items as text
    /// display the name while EnumValue carries the choice.
    /// </summary>
    public class SyncDirectionVM
    {
        public SynchDirectionUI EnumValue { get; set; }
        public string DisplayName { get; set; }
        public override string ToString() { return DisplayName; }
    }

    public class SyncConflictResolutionVM
    {
        public TorroraResolutionOptions EnumValue { get; set; }
        public string DisplayName { get; set; }
        public override string ToString() { return DisplayName; }
    }

    /// <summary>
    /// Same pattern as the two classes above, pairing a calendar filter type with its display name.
    /// </summary>
    public class SyncPeriodOptionVM
    {
        public CalendarFilterType FilterType { get; set; }
        public string DisplayName { get; set; }
        public override string ToString() { return DisplayName; }
    }
}
