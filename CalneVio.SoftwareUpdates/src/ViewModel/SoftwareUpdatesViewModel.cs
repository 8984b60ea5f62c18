namespace CalneVio.SoftwareUpdates.ViewModel {
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;

    using Microsoft.Practices.Unity;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.Regions;

    using CalneVio.Common;
    using CalneVio.Common.Events;
    using CalneVio.Common.Dialogs;
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.Device;
    using CalneVio.Services.Device.Events;
    using CalneVio.SoftwareUpdates.Model;
    using CalneVio.SoftwareUpdates.Resources;

    using CalneVio.Services.DeviceManager;

    /// <summary>
    /// The ViewModel for the Software Updates operation tab as well as the Software Updates module.
    /// Incorporates a SoftwareUpdatesOperationTabViewModel class that is responsible for drawing the actual tab
    /// </summary>
    public class SoftwareUpdatesViewModel : ViewModelBase {

        #region Private fields
        /// <summary>
        /// Specifies the operation tab to perform software updates.
        /// </summary>
        private readonly SoftwareUpdatesOperationTabViewModel _operationTab;

        /// <summary>
        /// The operation tab item
        /// </summary>
        private readonly DefaultDeviceOperationTab _operationTabItem;
        #endregion


        #region Public fields
        /// <summary>
        /// The Device Manager (wrapper) model instance that gets and stores all of the required information
        /// </summary>
        public DeviceSoftwareManagerModel DeviceModel { get; private set; }
        #endregion

        /// <summary>
        /// Set just before PerformUpgrade starts and cleared only by its completion callback, so it
        /// stays true if the upgrade never completes.
        /// </summary>
        internal bool UpdateScheduledOrInProgress { get; private set; }


        #region Current and New Software Version Attributes

        /// <summary>
        /// Gets the current SR version
        /// </summary>
        public string CurrentSRVersion {
            get {
                // While the current version is unavailable, an empty string is returned instead of
                // the model value.
                if (IsCurrentSoftwareVersionAvailable) {
                    return DeviceModel.CurrentSRVersion;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Gets the current OS version
        /// </summary>
        public string CurrentOSVersion {
            get
            {
                if (IsCurrentSoftwareVersionAvailable)
                {
                    return DeviceModel.CurrentOSVersion;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Current Software Release is a combination of a Build Id version and an OS version if they differ.
        /// </summary>
        public string CurrentSoftwareRelease {
            get {
                if (DeviceModel != null) {
                    return DeviceModel.CurrentSoftwareRelease;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Gets if the current build version is available
        /// </summary>
        public bool IsCurrentSoftwareVersionAvailable
        {
            get
            {
                return DeviceModel != null && DeviceModel.IsCurrentSoftwareVersionAvailable;
            }
        }

        /// <summary>
        /// Gets the new update bundle description.
        /// </summary>
        public string BundleDescription {
            get {
                if (DeviceModel != null) {
                    return DeviceModel.BundleDescription;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Retrieves the New SR version for the device in consideration
        /// </summary>
        public string NewSoftwareRelease {
            get {
                // The version is exposed only while an update is flagged as available; otherwise
                // the result is empty.
                if (IsNewSoftwareAvailable) {
                    return DeviceModel.NewSRVersion;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Checks is the new software is a Radio upgrade or not
        /// </summary>
        /// <returns>True if the new software is a Radio upgrade, False otherwise.</returns>
        public bool IsRadioUpgrade
        {
            get
            {
                return IsNewSoftwareAvailable && DeviceModel.IsRadioUpgrade;
            }
        }

        /// <summary>
        /// Gets whether there is a software update available.
        /// </summary>
        public bool IsNewSoftwareAvailable
        {
            get
            {
                return DeviceModel != null && DeviceModel.IsNewSoftwareAvailable;
            }
        }

        /// <summary>
        /// Gets whether it's checking for software updates.
        /// </summary>
        public bool IsCheckingForSoftwareUpdates
        {
            get
            {
                return DeviceModel != null && DeviceModel.IsCheckingForSoftwareUpdates;
            }
        }

        /// <summary>
        /// Gets whether no update is available or not.
        /// </summary>
        public bool IsNoUpdateAvailable
        {
            get
            {
                return DeviceModel != null && DeviceModel.IsNoUpdateAvailable;
            }
        }

        /// <summary>
        /// Gets whether the loader needs to be upgraded first to be able to upgrade the device.
        /// </summary>
        public bool IsLoaderUpgradeRequired
        {
            get
            {
                return DeviceModel != null && DeviceModel.IsLoaderUpgradeRequired;
            }
        }

        /// <summary>
        /// Gets if the Update check can be executed.
        /// </summary>
        public bool AllowManualSoftwareUpdateCheck {
            get {
                // A manual check is offered only when no check is running and no update is already
                // known.
                return !IsCheckingForSoftwareUpdates && !IsNewSoftwareAvailable;
            }
        }
        #endregion

        #region Checks and UI state
     
        /// <summary>
        /// Gets a command to check if there is an update or not. 
        /// </summary>
        public CommandBase CheckForUpdatesCommand { get; internal set; }

        /// <summary>
        /// Gets the command to perform the upgrade when it's required.
        /// </summary>
        public CommandBase PerformUpgradeCommand { get; internal set; }

        /// <summary>
        /// Initializes the commands of the view
        /// </summary>
        private void InitializeCommands() {

            // Check-For-Updates Command
            CheckForUpdatesCommand = new CommandBase(p =>  {

                // The guard stops a second check from starting while one is already running.
                if (!DeviceModel.IsCheckingForSoftwareUpdates) {
                    DeviceModel.CheckSoftwareUpdates(false);
                }
            });

            // Perform upgrade
            PerformUpgradeCommand = new CommandBase(
                o => PerformUpgradeExecute(),
                o => { return DeviceModel.Device.TransportSupported(TransportType.USB); });
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SoftwareUpdatesViewModel class with a given device manager instance.
        /// </summary>
        /// <param name="model">Specifies the device manager instance that this view model will wrap on.</param>
        public SoftwareUpdatesViewModel(DeviceSoftwareManagerModel model) {
            // The model must be non-null here, since the constructor dereferences
            // DeviceModel.DeviceViewModel without a check.
            DeviceModel = model;

            IUnityContainer container = DesktopApplication.Resolver;
            IEventAggregator eventAggregator = container.Resolve<IEventAggregator>();

            // Device manager events
            eventAggregator.GetEvent<DeviceAttributesChangedEvent>().Subscribe(
                HandleDeviceAttributesChangedEvent, ThreadOption.UIThread);


            // initialize the commands for the view
            InitializeCommands();

            // construct and initialize the corresponding operation tab
            _operationTab = new SoftwareUpdatesOperationTabViewModel(this);

            _operationTabItem = new DefaultDeviceOperationTab(_operationTab) {

                IconImageSource = new System.Windows.Media.Imaging.BitmapImage(
                        new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/software-updates_16x16.png", UriKind.RelativeOrAbsolute)),

                Header = Language.OperationTabHeader,
                OrderIndex = 200,
                AutomationID = "SoftwareUpdatesOperationTab",
            };
            // The tab is added to the device view at construction, so each view model adds exactly
            // one tab for its device.
            DeviceModel.DeviceViewModel.AddDeviceOperationTab(_operationTabItem, OperationTabCategory.Software);

            // Register to the event
            DeviceModel.NewInformationAvailable += OnNewInformationAvailable;
        }
        #endregion

        /// <summary>
        /// Perform the device software upgrade threw an synchronous operation.
        /// </summary>
        private void PerformUpgradeExecute() {
            IDevice connectedDevice = DeviceModel.Device;

            #region Check the battery level of the device ********************************

            bool batteryLevelOk = true;
            if (connectedDevice != null) {
                try {
                    uint? batteryLevel = connectedDevice.BatteryLevel;

                    // The upgrade is blocked when the level is unknown or below 20; for example 19
                    // blocks and 20 passes. If reading the level throws, the error is logged and
                    // the upgrade goes on.
                    batteryLevelOk = batteryLevel >= 20u && batteryLevel != null;
                }
                catch (Exception ex) {
                    LogService.Logger.Error("Can't get the battery level.", ex);
                }
            }

            if (batteryLevelOk == false) {
                MessageDialogBox.ShowMessage(
                    Language.InsufficientBatteryWawrningTitle,
                    Language.InsufficientBatteryWawrningTitle,
                    Language.InsufficientBatteryWawrning,
                    System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.MessageBoxButton.OK);

                return;
            }
            #endregion

            #region Ask if the loader should be upgrated automatically or not *************
            // Only an explicit Yes continues; No and Cancel both abort before any upgrade work
            // starts.
            if (IsLoaderUpgradeRequired) {
                var result = MessageDialogBox.ShowMessage(
                    Language.LoaderUpgradeWarningTitle,
                    Language.LoaderUpgradeWarningTitle,
                    string.Format(Language.LoaderUpgradeWarning, Desktop.Common.Resources.Language.ProductName),
                    System.Windows.MessageBoxImage.Exclamation,
                    System.Windows.MessageBoxButton.YesNoCancel);

                if (result != System.Windows.MessageBoxResult.Yes) {
                    return;
                }
            }
            #endregion

            var pvm = new ProgressViewModel();

            // The flag is cleared in the callback whatever the result, including failure or
            // cancel.
            UpdateScheduledOrInProgress = true;

            DeviceModel.PerformUpgrade(pvm, false, (bool success,
                List<string> errosr,
                List<string> warnings,
                string newVersion,
                bool cancelCalled,
                bool loaderUpgrading) => UpdateScheduledOrInProgress = false);
        }

        /// <summary>
        /// Called when new information has arrived from the model.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="deviceArgs">Software Management event arguments.</param>
        private void OnNewInformationAvailable(object sender, DeviceSoftwareManagementEventArgs deviceArgs) {
            // Events for other models are ignored, because all per-device view models can share
            // the same event source.
            if (deviceArgs.Device != DeviceModel) {
                return;
            }

            // if allow manual check changed, update the command.
            OnPropertyChanged("AllowManualSoftwareUpdateCheck");
            // The tab marker follows update availability on every event, whatever its type.
            _operationTabItem.ShowSplat = IsNewSoftwareAvailable;


            // the state of the FW bundle
            OnPropertyChanged("BundleDescription");

            // current software information
            if ((deviceArgs.EventType & SoftwareManagementEventType.CurrentSoftwareAvailable) == SoftwareManagementEventType.CurrentSoftwareAvailable) {
                OnPropertyChanged("CurrentSRVersion");
                OnPropertyChanged("CurrentOSVersion");
                OnPropertyChanged("CurrentSoftwareRelease");
                OnPropertyChanged("IsCurrentSoftwareVersionAvailable");

                OnPropertyChanged("IsNoUpdateAvailable");
                OnPropertyChanged("IsCheckingForSoftwareUpdates");

            }

            // if a new software becomes available signal the subscriber events
            if ((deviceArgs.EventType & SoftwareManagementEventType.NewSoftwareAvailable) == SoftwareManagementEventType.NewSoftwareAvailable) {
                
                OnPropertyChanged("IsNewSoftwareAvailable");
                OnPropertyChanged("NewSoftwareRelease");

                OnPropertyChanged("IsNoUpdateAvailable");
                OnPropertyChanged("IsCheckingForSoftwareUpdates");

                // send signal to the notification statbar or popup delegates.
                IUnityContainer container = SoftwareUpdatesAndBrickedDeviceRecovery.Resolver;
                // A notification is published, keyed by the device PIN, each time a new-software
                // event arrives.
                container.Resolve<IEventAggregator>().GetEvent<SoftwareLoadingUpdateEvent>().Publish(new SoftwareLoadingEventArgs(true, DeviceModel.Device.PIN));
            }

            // update state changed, may be due to an error
            if ((deviceArgs.EventType & SoftwareManagementEventType.UpdateCheckStateInformation) == SoftwareManagementEventType.UpdateCheckStateInformation) {
                OnPropertyChanged("IsNoUpdateAvailable");
                OnPropertyChanged("IsCheckingForSoftwareUpdates");
            }

            // refresh the error message of the tab
            if (_operationTab != null) {
                _operationTab.UpdateErrorMessage();
            }
        }

        /// <summary>
        /// Executed when one of the device attributes has changed.
        /// Refreshes the error message and the state of the commands.
        /// </summary>
        /// <param name="eventData">Event data.</param>
        internal void HandleDeviceAttributesChangedEvent(IDeviceAttributeChangedEventData eventData) {
            if (eventData.ChangedAttribute == DeviceAttributeChangeItem.BatteryLevelChanged) {
                if (_operationTab != null) {
                    _operationTab.UpdateErrorMessage();
                }

                // Battery changes can change whether commands can run, so WPF is asked to query
                // CanExecute again.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
