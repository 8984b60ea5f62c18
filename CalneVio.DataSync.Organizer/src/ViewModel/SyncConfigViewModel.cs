using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using CalneVio.Common;
using CalneVio.Common.Extensions;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    internal class SyncConfigViewModel : ViewModelBase
    {
        #region Members
        /// <summary>
        /// A handler which we call when we want to display an error.
        /// </summary>
        private SyncSectionViewModel.OnError ShowError;

        /// <summary>
        /// The synchronization configuration title. It is dependent on the data type that we want to synchronize to.
        /// </summary>
        public string SyncConfigTitle { get; set; }
        /// <summary>
        /// The synchronization configuration headline.
        /// </summary>
        public string SyncConfigHeadline { get; set; }
        /// <summary>
        /// The service name label.
        /// </summary>
        public string ServiceNameLabel { get; set; }
        /// <summary>
        /// The section description.
        /// </summary>
        public string SectionDescription { get; set; }
        /// <summary>
        /// The description for a synchronization section on the computer.
        /// </summary>
        public string SyncComputerSection { get; set; }

        private string _serviceProfileLabel;

        /// <summary>
        /// The service profile label.
        /// </summary>
        public string ServiceProfileLabel
        {
            get
            {
                return _serviceProfileLabel;
            }
            set
            {
                _serviceProfileLabel = value;
                OnPropertyChanged("ServiceProfileLabel");
            }
        }

        /// <summary>
        /// The service setting controller.
        /// </summary>
        internal TranslatorSettingViewModel serviceSettingContentViewModel;

        public TranslatorSettingViewModel ServiceSettingContentController
        {
            get
            {
                return serviceSettingContentViewModel;
            }
            set
            {
                serviceSettingContentViewModel = value;
                OnPropertyChanged("ServiceSettingContentController");
            }
        }

        /// <summary>
        /// The object that chooses a config view model for a specific endpoint.
        /// </summary>
        private ConfigViewModelChooserUtility _configViewModelChooserUtility;

        /// <summary>
        /// The direction pick control value.
        /// </summary>
        private SynchDirectionUI synchDirectionUI;
        public SynchDirectionUI SynchDirectionUI
        {
            get
            {
                return synchDirectionUI;
            }

            set
            {
                LogService.Logger.InfoFormat("[User UI Activation][Configuration page]: User clicked on Synch Direction to change selection from {0} to {1}", Enum.GetName(typeof(SynchDirectionUI), synchDirectionUI), Enum.GetName(typeof(SynchDirectionUI), value));

                // The previous value is kept so a direction the configuration session rejects can
                // be rolled back; the UI then re-reads the old value through the change
                // notifications below.
                var old = synchDirectionUI;
                synchDirectionUI = value;
                if (!TrySetDirection())
                {
                    synchDirectionUI = old;
                }
                // Notifications are raised even when the change was rolled back, so a bound
                // control that already moved snaps back to the stored value.
                OnPropertyChanged("SynchDirectionUI");
                // The overwrite option's visibility and its label both depend on the direction, so
                // they must be refreshed together with it.
                OnPropertyChanged("SynchWipeUiVisibility");
                OnPropertyChanged("SyncDirectionReplaceDataText");
            }
        }
        public string SyncDirectionReplaceDataText
        {
            get
            {
                // Export replaces data on the computer side and any other direction replaces data
                // on the device, so the label follows the direction.
                if (this.SynchDirectionUI == SynchDirectionUI.Export)
                {
                    return Resources.Language.SyncDirectionReplaceDesktopData;
                }
                else
                {
                    return Resources.Language.SyncDirectionReplaceDeviceData;
                }
            }
        }

        /// <summary>
        /// The synchronization wipe control value.
        /// </summary>
        private bool synchWipeUI;
        public bool SynchWipeUI
        {
            get
            {
                return synchWipeUI;
            }

            set
            {
                LogService.Logger.InfoFormat("[User UI Activation][Configuration page]: User clicked on check box to wipe data on end point from {0} to {1}", synchWipeUI, value);

                // The wipe flag and the direction together form one configuration value, so a
                // rejected combination restores the previous flag.
                var old = synchWipeUI;
                synchWipeUI = value;
                if (!TrySetDirection())
                {
                    synchWipeUI = old;
                }
                OnPropertyChanged("SynchWipeUI");
            }
        }

        /// <summary>
        /// Using the current data on the UI, try to set the direction.
        /// </summary>
        /// <returns></returns>
        internal bool TrySetDirection()
        {
            // Maps the two UI controls onto a single configuration value: Export with wipe gives
            // ExportMerge, Import with wipe gives ImportMerge, and TwoWay ignores the wipe flag.
            switch (synchDirectionUI)
            {
                case SynchDirectionUI.TwoWay:
                    // Two way does not support Wipe
                    return _synchConfiguration.TrySetDirection(SynchDirection.Twoway);
                case SynchDirectionUI.Export:
                    return _synchConfiguration.TrySetDirection(synchWipeUI ? SynchDirection.ExportMerge : SynchDirection.Export);
                case SynchDirectionUI.Import:
                    return _synchConfiguration.TrySetDirection(synchWipeUI ? SynchDirection.ImportMerge : SynchDirection.Import);
                default:
                    // Any new SynchDirectionUI member must be mapped here, or every change of
                    // direction or wipe flag will throw.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The visibility of the overwrite-data option.
        /// </summary>
        public bool SynchWipeUiVisibility
        {
            get
            {
                // The overwrite option is shown for Import and Export only, matching
                // TrySetDirection, which ignores the wipe flag for TwoWay.
                return !(synchDirectionUI == SynchDirectionUI.TwoWay);
            }
        }

        /// <summary>
        /// The label that prompts the user to specify the service options.
        /// </summary>
        private string _serviceOptionLabel;
        public string ServiceOptionLabel
        {
            get
            {
                return _serviceOptionLabel;
            }

            set
            {
                _serviceOptionLabel = value;
                OnPropertyChanged("ServiceOptionLabel");
            }
        }

        /// <summary>
        /// The list of synchronizable services.
        /// </summary>
        public List<SyncConfig> AvailableServices { get; set; }

        /// <summary>
        /// The selected service.
        /// </summary>
        private SyncConfig _selectedService;
        public SyncConfig SelectedService
        {
            get
            {
                return _selectedService;
            }
            set
            {
                // Reads value.ServiceName before assigning, so assigning null throws here rather
                // than clearing the selection.
                LogService.Logger.InfoFormat("[User UI Activation][Configuration page]: User clicked on Endpoint selection to change from {0} to {1}", SelectedService == null ? "nothing" : SelectedService.ServiceName, value.ServiceName);
                _selectedService = value;
                // Validity and warning state are reset for each new service before being
                // recomputed from its settings controller.
                IsValidService = true;
                IsValidForAccountSettings = true;
                ServiceWarningDescription = null;
                ServiceProfileLabel = string.Format(Resources.Language.ServiceProfileLabel, SelectedService.ServiceName);
                ServiceOptionLabel = string.Format(Resources.Language.ServiceOptions, SelectedService.ServiceName);
                // The settings controller is chosen per endpoint and may be null; account settings
                // stay unavailable while it is null or invalid.
                ServiceSettingContentController = _configViewModelChooserUtility.GetViewModel(SelectedService.endpoint, _synchConfiguration.Component);

                IsValidForAccountSettings &= ServiceSettingContentController != null && ServiceSettingContentController.IsValid;
                OnPropertyChanged("SelectedService");
            }
        }

        /// <summary>
        /// Commit the endpoint selection with the endpoint facade.
        /// </summary>
        private bool CommitEndpointSelection()
        {
            // The endpoint is committed to the session only when none is set or it differs from
            // the selection, so the controller is initialized just once per endpoint.
            if (_synchConfiguration.TargetEndpoint == null || _synchConfiguration.TargetEndpoint != SelectedService.endpoint)
            {
                LogService.Logger.DebugFormat("[Configuration page]: User's action required committing the selected endpoint");
                if (_synchConfiguration.TrySetEndpoint(SelectedService.endpoint))
                {
                    // The controller is initialized only after the session accepted the endpoint,
                    // so it reads the configuration for the endpoint just set.
                    if (ServiceSettingContentController != null)
                    {
                        ServiceSettingContentController.Initialize(_synchConfiguration);
                    }
                }
                else
                {
                    // When the session rejects the endpoint, the controller is left uninitialized
                    // and the caller gets false.
                    return false;
                }
            }
            else if (ServiceSettingContentController != null && !ServiceSettingContentController.IsInitialized)
            {
                ServiceSettingContentController.Initialize(_synchConfiguration);
            }

            return true;
        }

        private bool _isValidService = true;
        /// <summary>
        /// True if the service is valid.
        /// </summary>
        public bool IsValidService
        {
            get
            {
                return _isValidService;
            }
            private set
            {
                _isValidService = value;
                OnPropertyChanged("IsValidService");
            }
        }

        private bool _isValidForAccountSettings = true;
        /// <summary>
        /// True if the account setting is valid.
        /// </summary>
        public bool IsValidForAccountSettings
        {
            get
            {
                return _isValidForAccountSettings;
            }
            set
            {
                _isValidForAccountSettings = value;
                OnPropertyChanged("IsValidForAccountSettings");
            }
        }

        /// <summary>
        /// The service warning description.
        /// </summary>
        private string _serviceWarningDescription;
        public string ServiceWarningDescription
        {
            get
            {
                return _serviceWarningDescription;
            }
            private set
            {
                _serviceWarningDescription = value;
                OnPropertyChanged("ServiceWarningDescription");
            }
        }

        /// <summary>
        /// The handler to display any of the status screens.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        public delegate void CompleteEventHandler(object sender);

        /// <summary>
        /// The event display the status screen.
        /// </summary>
        public event CompleteEventHandler CompleteEvent;

        /// <summary>
        /// Reconfigure command.
        /// </summary>
        public CommandBase Reconfigure { get; private set; }

        /// <summary>
        /// The command to perform on clicking cancel.
        /// </summary>
        public CommandBase CancelConfiguration { get; private set; }

        /// <summary>
        /// The command to perform on clicking the advanced settings.
        /// </summary>
        public CommandBase DisplayAdvancedSettings { get; private set; }

        /// <summary>
        /// The command to open up the account settings dialog.
        /// </summary>
        public CommandBase LaunchAccountSettings { get; private set; }

        /// <summary>
        /// The handle to the synchronization section. We will be using to begin an editing activity.
        /// </summary>
        private SyncSectionViewModel _synchSection;

        /// <summary>
        /// The handle through which we modify the configuration.
        /// </summary>
        private IAdvancedSynchConfiguration _synchConfiguration;

        /// <summary>
        /// The handle through which we can access the synchPa;
        /// </summary>
        private SynchProfile _profile;

        /// <summary>
        /// The synch engine which we use to generate the field maps.
        /// </summary>
        private SynchEngine _engine;
        #endregion

        #region Constructors
        /// <summary>
        /// The default senario constructor for SyncConfigViewModel.
        /// </summary>
        public SyncConfigViewModel(SyncSectionViewModel syncSection, SynchEngine engine, SynchProfile profile, SyncSectionViewModel.OnError onError)
        {
            // Fields must be set before the session starts and before SelectedService is assigned
            // below, because its setter uses _synchConfiguration and
            // _configViewModelChooserUtility.
            _engine = engine;
            _profile = profile;
            _synchSection = syncSection;
            ShowError = onError;

            // Begin a synchronization configuration session upon creation. We will commit/rollback as we determine for later.
            _synchConfiguration = _profile.BeginConfiguration(syncSection.Configuration);

            // Create commands for later.
            Reconfigure = new CommandBase(
                new Action<object>(OnSaveConfiguration),
                new Predicate<object>(CanSaveConfiguration));

            CancelConfiguration = new CommandBase(new Action<object>(OnCancelConfiguration));

            DisplayAdvancedSettings = new CommandBase(
                new Action<object>(OnDisplayAdvancedSettings),
                new Predicate<object>(CanDisplayAdvancedSettings));

            LaunchAccountSettings = new CommandBase(
                new Action<object>(OnDisplayAccountSettings),
                new Predicate<object>(CanDisplayAccountSettings));

            SyncConfigTitle = OrganizerModel.GetSyncConfigTitle(_synchSection.Configuration.Component);
            SyncConfigHeadline = GetSyncConfigHeadline(_synchSection.Configuration.Component);
            ServiceNameLabel = string.Format(Resources.Language.ServiceNameLabel, syncSection.Name);
            SectionDescription = GetSectionDescriptions(_synchSection.Configuration.Component);
            SyncComputerSection = GetSyncComputerSection(_synchSection.Configuration.Component);

            // Given an endpoint, we need to instantiate a config viewmodel for content control. Let us instantiate the control utility.
            // First, we need to prepare the content control utility.
            _configViewModelChooserUtility = new ConfigViewModelChooserUtility(engine);

            // Prepare the service list.
            List<SyncConfig> services = new List<SyncConfig>();

            // Query the end points for any valid (registered) end points.
            IList<CalneVio.DataSync.PiSynchFacade.Endpoint> validEndpoints;
            validEndpoints = _synchConfiguration.GetValidEndpoints();

            foreach (var endpoint in validEndpoints)
            {
                // Convert with the exact name.
                string serviceName = System.Enum.GetName(typeof(Endpoint), endpoint);

                SyncConfig scOption = new SyncConfig(
                                        serviceName,
                                        endpoint,
                                        true,
                                        false,
                                        _synchConfiguration.Component);
                services.Add(scOption);

                // Filter support reflects the session, not the endpoint: a null flag in the
                // configuration means the filter is not offered.
                scOption.SupportsEventsFilter = _synchConfiguration.IsSyncOnlyFutureEvents.HasValue;
                scOption.SupportsTasksFilter = _synchConfiguration.IsSyncOnlyPendingTasks.HasValue;

                // These two endpoints offer no custom options.
                if (endpoint == Endpoint.EasMobileDataProvider || endpoint == Endpoint.Gallavia)
                {
                    scOption.HasCustomOptions = false;
                }
            }

            foreach (SyncConfig sc in services)
            {
                // A previously configured endpoint wins; if it is not among the valid endpoints,
                // nothing is selected here and the fallback below applies.
                if (syncSection.Configuration.TargetEndpoint != null)
                {
                    if (sc.endpoint != syncSection.Configuration.TargetEndpoint.Value) continue;
                    this.SelectedService = sc;
                    break;
                }
                else if (sc.endpoint == Endpoint.EasMobileDataProvider)
                {
                    // "Default" point to the EAS Data Provider
                    this.SelectedService = sc;
                    break;
                }
            }

            // Fallback order: configured endpoint, then the EAS data provider, then the first
            // valid endpoint. With no endpoints at all, the service and account commands are
            // disabled.
            if (this.SelectedService == null)
            {
                if (services.Count > 0)
                {
                    this.SelectedService = services[0];
                }
                else
                {
                    IsValidService = false;
                    IsValidForAccountSettings = false;
                }
            }

            // Fields are set directly instead of through the properties, so no TrySetDirection
            // call and no user-click log entry happen during construction.
            switch (syncSection.Configuration.Direction)
            {
                case SynchDirection.Twoway:
                    synchDirectionUI = SynchDirectionUI.TwoWay;
                    break;
                case SynchDirection.Import:
                    synchDirectionUI = SynchDirectionUI.Import;
                    synchWipeUI = false;
                    break;
                case SynchDirection.Export:
                    synchDirectionUI = SynchDirectionUI.Export;
                    synchWipeUI = false;
                    break;
                case SynchDirection.ExportMerge:
                    synchDirectionUI = SynchDirectionUI.Export;
                    synchWipeUI = true;
                    break;
                case SynchDirection.ImportMerge:
                    synchDirectionUI = SynchDirectionUI.Import;
                    synchWipeUI = true;
                    break;
                default:
                    throw new NotImplementedException();
            }

            // The list is published last, after the selection has been made from it.
            AvailableServices = services;
        }

        public bool SupportsEventsFilter
        {
            // Events filter is only supported if the config Events filter is non-null.
            get { return (this.SelectedService != null && SelectedService.SupportsEventsFilter); }
        }

        public bool SyncOnlyFutureEvents
        {
            get
            {
                // A null flag means the filter is unsupported; it is shown as unchecked rather
                // than throwing.
                if (_synchConfiguration.IsSyncOnlyFutureEvents == null)
                    return false;

                return (bool)_synchConfiguration.IsSyncOnlyFutureEvents;
            }
            set
            {
                _synchConfiguration.IsSyncOnlyFutureEvents = value;
                OnPropertyChanged("SyncOnlyFutureEvents");
            }
        }

        public bool SupportsTasksFilter
        {
            // Tasks filter is only supported if the config Tasks filter is non-null.
            get { return (this.SelectedService != null && SelectedService.SupportsTasksFilter); }
        }

        public bool SyncOnlyPendingTasks
        {
            get
            {
                if (_synchConfiguration.IsSyncOnlyPendingTasks == null)
                    return false;

                return (bool)_synchConfiguration.IsSyncOnlyPendingTasks;
            }
            set
            {
                _synchConfiguration.IsSyncOnlyPendingTasks = value;
                OnPropertyChanged("SyncOnlyPendingTasks");
            }
        }

        /// <summary>
        /// Returns true when there is no controller or it is not valid; only a controller that is
        /// valid but fails its own check blocks the save.
        /// </summary>
        private bool ValidateSettings()
        {
            string errorMessage = "";
            string errorDetails = "";

            if (ServiceSettingContentController != null && ServiceSettingContentController.IsValid &&
                !ServiceSettingContentController.ValidateSettings(ref errorMessage, ref errorDetails))
            {
                // Called from work run under the wait spinner, so the error dialog is marshalled
                // to the UI thread and shown before returning false.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    DesktopMessageBoxViewModel dialog = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
                    DesktopDialogWindow view = new DesktopDialogWindow(dialog);
                    dialog.MessageText = errorMessage;
                    dialog.ExplanationText = errorDetails;
                    dialog.Image = "/CalneVio.Common;component/Resources/error.png";
                    view.Owner = SyncWindowUtility.GetActiveWindow();
                    view.ShowDialog();
                }, null);

                return false;
            }
            else
            {
                return true;
            }
        }

        private void OnDisplayAdvancedSettings(object sender)
        {
            LogService.Logger.InfoFormat("[User UI Activation][Configuration page]: User clicked on Advanced button");

            // The endpoint is committed first so the advanced pages are built against the selected
            // service.
            CommitEndpointSelection();
            AdvancedSettingView advancedSettingView = null;
            // The pages are built inside the spinner delegate; the window itself is shown after
            // the spinner closes, outside it.
            OrganizerModel.LaunchWaitSpinnerDialog(delegate
            {
                if (!ValidateSettings())
                {
                    LogService.Logger.Error("Failed to display advanced settings - invalid credentials");
                    return; // Error dialog was shown by ValidateSettings method.
                }

                // Prepare a list of viewmodels for PageViewer
                List<AdvancedSettingPageViewModel> pages = new List<AdvancedSettingPageViewModel>();
                List<string> errorTabs = new List<string>();  // The list of tab names that failed to load.

                // Add filter setting view model
                FilterSettingViewModel filterSettingViewModel = null;
                // Each tab is built in its own try block so one failing tab is reported by name
                // while the others still load.
                try
                {
                    filterSettingViewModel = new FilterSettingViewModel(_synchConfiguration.FilterManager);
                    pages.Add(new AdvancedSettingPageViewModel(Resources.Language.FilterSettingTabTitle, filterSettingViewModel, filterSettingViewModel.ApplyCommand, filterSettingViewModel.CancelCommand));
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("OnDisplayAdvancedSettings: FilterSetting/n", e);
                    errorTabs.Add(Resources.Language.FilterSettingTabTitle);
                }

                // Add field setting view model
                FieldMappingViewModel fieldMappingViewModel = null;
                try
                {
                    fieldMappingViewModel = new FieldMappingViewModel(_synchConfiguration);
                    pages.Add(new AdvancedSettingPageViewModel(Resources.Language.FieldSyncingTabTitle, fieldMappingViewModel, fieldMappingViewModel.ApplyCommand, fieldMappingViewModel.CancelCommand));
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("OnDisplayAdvancedSettings: FieldMapping/n", e);
                    errorTabs.Add(Resources.Language.FieldSyncingTabTitle);
                }

                // Add folderSettingViewModel
                FolderSettingViewModel folderSettingViewModel = null;
                try
                {
                    folderSettingViewModel = new FolderSettingViewModel(_synchSection, _synchConfiguration);
                    // The folder tab is added only when its view model says it is valid; an
                    // invalid one is left out silently, not listed as failed.
                    if (folderSettingViewModel.IsValid)
                    {
                        pages.Add(new AdvancedSettingPageViewModel(Resources.Language.FolderSettingTabTitle, folderSettingViewModel, folderSettingViewModel.ApplyCommand, folderSettingViewModel.CancelCommand));
                    }
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("OnDisplayAdvancedSettings: FolderSetting/n", e);
                    errorTabs.Add(Resources.Language.FolderSettingTabTitle);
                }

                // With no pages loaded, no dialog is created, and only the failed-tab error is
                // reported.
                if (pages.Count > 0)
                {
                    string advancedSettingsHeadline = SectionNames(_synchSection.Configuration.Component);
                    AdvancedSettingViewModel dialogViewModel = new AdvancedSettingViewModel(advancedSettingsHeadline, pages);

                    // Bring up the settings viewmodel
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                    {
                        // Display the advanced setting dialog.
                        advancedSettingView = new AdvancedSettingView(dialogViewModel);
                    }, null);
                }

                // Tab errors are reported only when an error handler was supplied.
                if (errorTabs.Count > 0 && ShowError != null)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                    {
                        StringBuilder errorMessage = new StringBuilder(Resources.Language.TabsFailedToLoad);
                        errorMessage.AppendLine();
                        foreach (string name in errorTabs)
                        {
                            errorMessage.AppendLine();
                            errorMessage.AppendFormat(Resources.Language.BulletedList, name);
                        }
                        // Report that some tabs failed to load.
                        ShowError(errorMessage.ToString());
                    }, null);
                }
            }, "AdvancedWindowCreationTask", Resources.Language.Advanced, Resources.Language.Wait, null, null, sender != null && sender is Window ? sender as Window : SyncWindowUtility.GetActiveWindow());

            // Null when validation failed or no tab loaded.
            if (advancedSettingView != null)
            {
                // A window passed as the command parameter becomes the owner; otherwise the active
                // window is used.
                advancedSettingView.Owner = sender != null && sender is Window ? sender as Window : SyncWindowUtility.GetActiveWindow();

                advancedSettingView.ShowDialog();
            }
        }

        private bool CanDisplayAdvancedSettings(object sender)
        {
            return IsValidService;
        }

        private void OnDisplayAccountSettings(object sender)
        {
            LogService.Logger.InfoFormat("[User UI Activation][Configuration page]: User clicked on Account Settings");

            // The endpoint is committed so the account dialog, bound to this view model, shows the
            // initialized controller.
            CommitEndpointSelection();

            AccountSettingsView view = new AccountSettingsView()
            {
                DataContext = this
            };

            view.ShowModalWindow(SyncWindowUtility.GetActiveWindow());
        }

        private bool CanDisplayAccountSettings(object sender)
        {
            return IsValidService && IsValidForAccountSettings;
        }


        /// <summary>
        /// Given a category, returns the Section names .
        /// </summary>
        /// <param name="category">The PI category ID.</param>
        /// <returns>The corresponding section name.</returns>
        public string SectionNames(PiCategory category)
        {
            // Any category outside these four throws.
            switch (category)
            {
                case PiCategory.PI_APPOINTMENT_CATEGORY:
                    return Resources.Language.AdvancedCalendarSettingsHeader;
                case PiCategory.PI_CONTACT_CATEGORY:
                    return Resources.Language.AdvancedContactSettingsHeader;
                case PiCategory.PI_MEMO_CATEGORY:
                    return Resources.Language.AdvancedMemoSettingsHeader;
                case PiCategory.PI_TASK_CATEGORY:
                    return Resources.Language.AdvancedTaskSettingsHeader;
                default:
                    throw new NotImplementedException();
            }
        }

        #endregion

        public string GetSectionDescriptions(PiCategory category)
        {
            switch (category)
            {
                case PiCategory.PI_APPOINTMENT_CATEGORY:
                    return Resources.Language.SyncCalendarDescription;
                case PiCategory.PI_CONTACT_CATEGORY:
                    return Resources.Language.SyncContactsDescription;
                case PiCategory.PI_MEMO_CATEGORY:
                    return Resources.Language.SyncMemosDescription;
                case PiCategory.PI_TASK_CATEGORY:
                    return Resources.Language.SyncTasksDescription;
                default:
                    throw new NotImplementedException();
            }
        }


        public string GetSyncComputerSection(PiCategory category)
        {
            switch (category)
            {
                case PiCategory.PI_APPOINTMENT_CATEGORY:
                    return Resources.Language.ComputerCalendar;
                case PiCategory.PI_CONTACT_CATEGORY:
                    return Resources.Language.ComputerContacts;
                case PiCategory.PI_MEMO_CATEGORY:
                    return Resources.Language.ComputerMemos;
                case PiCategory.PI_TASK_CATEGORY:
                    return Resources.Language.ComputerTasks;
                default:
                    throw new NotImplementedException();
            }
        }

        public string GetSyncConfigHeadline(PiCategory category)
        {
            switch (category)
            {
                case PiCategory.PI_APPOINTMENT_CATEGORY:
                    return Resources.Language.SyncConfigHeadlineCalendar;
                case PiCategory.PI_CONTACT_CATEGORY:
                    return Resources.Language.SyncConfigHeadlineContacts;
                case PiCategory.PI_MEMO_CATEGORY:
                    return Resources.Language.SyncConfigHeadlineMemos;
                case PiCategory.PI_TASK_CATEGORY:
                    return Resources.Language.SyncConfigHeadlineTasks;
                default:
                    throw new NotImplementedException();
            }
        }

        #region Event Handlers
        /// <summary>
        /// The behavior of the command "OnCancelConfiguration".
        /// </summary>
        private void OnCancelConfiguration(object p)
        {
            LogService.Logger.InfoFormat("[User UI Activation][Configuration page]: User clicked on Cancel");

            // CompleteEvent is raised only if the session rolled back; it has no null check, so a
            // subscriber must exist.
            if (_synchConfiguration.CancelChanges())
            {
                CompleteEvent(this);
            }
        }

        /// <summary>
        /// The behavior of the command "OnSaveConfiguration".
        /// </summary>
        private void OnSaveConfiguration(object argument)
        {
            // A Window argument means save and close with that window owning the spinner; a bool
            // argument chooses whether to close; anything else saves and closes.
            bool isClosingWindow = true;
            Window window = null;
            // If our sender is a window, we intend to commit on closing the window.
            if (argument is Window)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(Object a) { window = argument as Window; }, null);
            }
            else if (argument is bool)
            {
                isClosingWindow = (bool)argument;
            }

            LogService.Logger.InfoFormat("[User UI Activation][Configuration page]: User clicked OK");

            // The result is ignored; a rejected endpoint still lets the save go ahead with the
            // endpoint the session already had.
            CommitEndpointSelection();

            if (isClosingWindow)
            {
                //display a wait spinner until all changes have been saved and db updates complete
                bool saveSucceeded = false;

                // The spinner delegate sets saveSucceeded, which is read only after the spinner
                // returns.
                OrganizerModel.LaunchWaitSpinnerDialog(delegate
                {
                    saveSucceeded = SaveConfiguration();
                },
                "SavingConfigurationsTask", Resources.Language.SavingConfigurations, Resources.Language.Wait, null, null, window);

                //signal UI that window can be closed.
                if (saveSucceeded)
                {
                    CompleteEvent(this);
                }

            }
            else
            {
                // Saving without closing runs on the dispatcher and its result is discarded.
                this.Dispatcher.Invoke(DispatcherPriority.Background, (SendOrPostCallback)delegate(Object a) { SaveConfiguration(); }, null);
            }
        }

        /// <summary>
        /// The default behavior of the method "CanSaveConfiguration".
        /// </summary>
        private bool CanSaveConfiguration(object sender)
        {
            return IsValidService;
        }

        #endregion

        private bool SaveConfiguration()
        {
            bool success = true;

            // Let us save the sync configuration first because the change made to the service setting control
            // might change the selected device.
            success &= ValidateSettings();
            if (success && ServiceSettingContentController != null)
            {
                // Note that we need to fake saving the service setting if we are in conjunction initialization state.
                // When we are in conjunction initialization state, the changes made to the service setting controller
                //  is stored in the session without get validation.
                ServiceSettingContentController.ApplyCommand.Execute(null);
            }

            if (success)
            {
                // The session is committed only if validation passed; a failed validation leaves
                // it uncommitted.
                success &= _synchConfiguration.ApplyChanges();
            }

            if (!success)
            {
                LogService.Logger.Error("Failed to save sync configuration");
            }

            return success;
        }
    }
}
