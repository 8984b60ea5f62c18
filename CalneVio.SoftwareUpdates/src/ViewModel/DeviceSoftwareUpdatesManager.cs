namespace CalneVio.SoftwareUpdates.ViewModel { 
    using System;
    using System.Threading;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.Unity;
    using Microsoft.Win32;

    using CalneVio.Common;
    using CalneVio.Common.Events;
    using CalneVio.Common.Commands;
    using CalneVio.Common.ViewModel;
    using CalneVio.Services.Device;
    using CalneVio.Services.Device.Events;
    using CalneVio.Services.Common.Scheduler;
    using CalneVio.Services.Configuration;
    using CalneVio.SoftwareUpdates.View;
    using CalneVio.SoftwareUpdates.Model;
    using CalneVio.SoftwareUpdates.Resources;
    using CalneVio.Services.DeviceManager;

    /// <summary>
    /// The ViewModel for the Software Updates and Force Restore module. Called when the device list is updated 
    /// and a new device is connected. Displays a user interface with software Update check and a software update initiation.
    /// </summary>
    public class DeviceSoftwareUpdatesManager : 
        ApplicationContentViewModel, 
        IDeviceClient, 
        ISchedulerClient {

        #region Fields

        /// <summary>
        /// The maximum number of cache items.
        /// </summary>
        internal const int MaxCacheItems = 10;

        /// <summary>
        /// Contains the object that provides the mechanism to manage devices.
        /// </summary>
        private IDeviceManager _deviceManager;

        /// <summary>
        /// Indicates whether the Desktop is initialized.
        /// </summary>
        private bool _isDesktopInitialized;

        /// <summary>
        /// The force reload operation.
        /// </summary>
        private readonly ForceReloadOperation _forceReloadOperation;

        /// <summary>
        /// The access to the cache entry in the registry
        /// </summary>
        private readonly RegistryEntry _autoUpdateCacheMaxRegEntry =
            new RegistryEntry(
                    "Software\\Research In Motion\\AppLoader", 
                    "CacheMax", 
                    3, 
                    "CacheMax", 
                    Registry.LocalMachine);

        /// <summary>
        /// The collection of the cache items for the combo box.
        /// </summary>
        private ObservableCollection<object> _cacheComboBoxItems;
        
        /// <summary>
        /// The selected cache item for the combo box.
        /// </summary>
        private object _cacheComboBoxSelectedItem;
        #endregion

        /// <summary>
        /// The models of the connected devices.
        /// </summary>
        private Dictionary<IDevice, DeviceSoftwareManagerModel> ConnectedDevices { get; set; }

        /// <summary>
        /// The view models of the connected devices.
        /// </summary>
        private Dictionary<IDevice, SoftwareUpdatesViewModel> ConnectedDevicesViewModels { get; set; }


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DeviceSoftwareUpdatesManager class.
        /// </summary>
        public DeviceSoftwareUpdatesManager() {
            // Both dictionaries are keyed by the same IDevice instances and are always added to
            // together in AddNewDevice, so a device present in one is present in the other.
            ConnectedDevices = new Dictionary<IDevice, DeviceSoftwareManagerModel>();
            ConnectedDevicesViewModels = new Dictionary<IDevice, SoftwareUpdatesViewModel>();
            // The single force reload operation is shared by every device, so
            // IsForceReloadInExecution blocks the Force Reload command on all devices while any
            // one reload runs.
            _forceReloadOperation = new ForceReloadOperation();
            // Events are subscribed before the cache combo box is built, so a device event raised
            // during construction can reach the handlers before CacheComboBoxItems exists.
            SubscribeToEvents();
            // The combo box is filled and the stored cache limit is clamped and saved back here,
            // so the registry entry holds a valid value from construction onward.
            InitializeCacheComboBox();
        }
        #endregion
        
        #region IDeviceClient interface implementation

        /// <summary>
        /// Implements the IDeviceClient::Name.
        /// </summary>
        public string Name {
            get {
                return "Desktop Software Updates and Bricked Device Recovery Module";
            }
        }

        /// <summary>
        /// Implements the IDeviceClient::Status.
        /// </summary>
        public string Status {
            get {
                return "not updated";
            }
        }
        
        /// <summary>
        /// Implements the IDeviceClient::LoadOperationContextString.
        /// </summary>
        public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v) {
            return true;
        }
        #endregion


        /// <summary>
        /// The collection of the cache items for the combo box.
        /// </summary>
        public ObservableCollection<object> CacheComboBoxItems {
            get {
                return _cacheComboBoxItems;
            }
        }

        /// <summary>
        /// The selected cache item for the combo box.
        /// </summary>
        public object CacheComboBoxSelectedItem {
            get {
                return _cacheComboBoxSelectedItem;
            }

            set {
                // The value is stored before the registry write, so the bound selection changes
                // even if saving fails and throws.
                _cacheComboBoxSelectedItem = value;

                // save it in the registry
                if (_cacheComboBoxSelectedItem == "All") {
                    // "All" is stored as 0; InitializeCacheComboBox reads 0 back as "All", so this
                    // pairing must stay in step.
                    _autoUpdateCacheMaxRegEntry.SetValue(0);
                }
                else {
                    // Any other selection is one of the integers 1 to MaxCacheItems from the item
                    // list, so the registry receives a boxed int.
                    _autoUpdateCacheMaxRegEntry.SetValue(value);
                }

                // The registry entry is written on every selection change, including reselecting
                // the same value.
                _autoUpdateCacheMaxRegEntry.Save();
                OnPropertyChanged("CacheComboBoxSelectedItem");
            }
        }

        /// <summary>
        /// Prepares the list of items and the default selected value.
        /// </summary>
        public void InitializeCacheComboBox() {
            // The list holds boxed ints 1 to 10 followed by the string "All", which is why the
            // element type is object.
            _cacheComboBoxItems = new ObservableCollection<object>();

            // add the integer values first
            for (int cachePos = 1; cachePos <= MaxCacheItems; cachePos++) {
                _cacheComboBoxItems.Add(cachePos);
            }

            // now all
            _cacheComboBoxItems.Add("All");

            // Get the current cache setting                    
            int cache = _autoUpdateCacheMaxRegEntry.GetValue<int>();
            
            // verify that it's not out of range
            cache = cache < 0 ? 0 : cache > MaxCacheItems ? MaxCacheItems : cache;

            // Set it
            _cacheComboBoxSelectedItem = cache == 0 ? 
                CacheComboBoxItems[CacheComboBoxItems.IndexOf("All")] : CacheComboBoxItems[CacheComboBoxItems.IndexOf(cache)];

            // verify that the registry entry has been set.
            _autoUpdateCacheMaxRegEntry.Save();
        }


        #region Private methods

        /// <summary>
        /// Subscribes to Prism and Command events and intializes services and providers.
        /// </summary>
        private void SubscribeToEvents() {
            // All services are resolved from the module's own container, and the UI language
            // follows the culture of the constructing thread.
            IUnityContainer container = SoftwareUpdatesAndBrickedDeviceRecovery.Resolver;

            Language.Culture = Thread.CurrentThread.CurrentUICulture;

            _deviceManager = container.Resolve<IDeviceManager>();

            #region Prism events subscription (without referencing the UI assembly)
            IEventAggregator eventAggregator = container.Resolve<IEventAggregator>();

            // unregister the device from the device list
            eventAggregator
                .GetEvent<DeviceDisconnectedEvent>()
                .Subscribe(DeviceDisconnectedEventHandler, ThreadOption.UIThread);

            // Device manager events
            eventAggregator.GetEvent<DeviceAttributesChangedEvent>().Subscribe(
                HandleDeviceAttributesChangedEvent,
                ThreadOption.UIThread);

            #endregion

            #region Command events subscription
            InternalCommands.DeviceListUpdatedCommand.RegisterCommand(
                        new CommandBase(arg =>
                        {
                            // Arguments other than a List of IDeviceViewModel are ignored without
                            // any notice.
                            if (arg is List<IDeviceViewModel> deviceViewModels)
                            {
                                foreach (IDeviceViewModel deviceVM in deviceViewModels)
                                {
                                    IDevice device = deviceVM.Device;
                                    // A view model that has a device is handled once. Later list
                                    // updates for a device already in ConnectedDevices do nothing,
                                    // because AddNewDevice records only Windhawk devices and so
                                    // others are handled again on each update.
                                    if (device != null)
                                        {
                                        // add a new device to the list of connected devices
                                        // or refresh it's information if it's already in the list on CONNECTED STATE
                                        if (!ConnectedDevices.ContainsKey(device))
                                        {
                                            // add the new device
                                            AddNewDevice(device, deviceVM);

                                            // Force Reload Command                                            
                                            IDeviceViewModel deviceVmInstance = deviceVM;
                                            // The view model is copied to a local so each command
                                            // lambda captures its own instance. CanExecute returns
                                            // false while any force reload is running.
                                            deviceVmInstance.ForceReloadDevice = new CommandBase(
                                                p => {
                                                    _forceReloadOperation.ExecuteForceReload(deviceVmInstance, p as System.Action);
                                                },
                                                (p) => { return !_forceReloadOperation.IsForceReloadInExecution; });
                                        }
                                    }
                                    else if (!_isDesktopInitialized){

                                        // A view model without a device is taken as the
                                        // desktop-level entry. The forced restore view, the cache
                                        // combo box and its force reload command are set up only
                                        // for the first such entry, guarded by
                                        // _isDesktopInitialized.
                                        IRegionManager regionManager =
                                            SoftwareUpdatesAndBrickedDeviceRecovery.Resolver.Resolve<IRegionManager>();
                                        {
                                            // Initialize Desktop Forced Restore user control here
                                            BrickedUnconnectableUserControl forcedRestoreUserControl = new BrickedUnconnectableUserControl();

                                            // in DesktopApp
                                            regionManager.RegisterViewWithRegion("DesktopForcedRestoreRegion", () => { return forcedRestoreUserControl; });
                                        }


                                        // Initialize Cache Max ComboBox
                                        CacheMaxComboBoxView CacheMaxComboBoxView = new CacheMaxComboBoxView(this);
                                        // The combo box view uses this manager as its DataContext,
                                        // so its bindings read CacheComboBoxItems and
                                        // CacheComboBoxSelectedItem from here.
                                        deviceVM.SettingsRegionManager.AddToRegion("CacheMaxRegion", CacheMaxComboBoxView);

                                        // The flag is set after the regions are filled, so if
                                        // either registration throws, the next device list update
                                        // tries again.
                                        _isDesktopInitialized = true;

                                        // Force Reload Command                                            
                                        IDeviceViewModel deviceVMInstance = deviceVM;
                                        deviceVMInstance.ForceReloadDevice = new CommandBase(
                                            p =>
                                            {
                                                _forceReloadOperation.ExecuteForceReload(deviceVMInstance, p as System.Action);
                                            },
                                            (p) =>
                                            {
                                                return !_forceReloadOperation.IsForceReloadInExecution;
                                            });
                                    }
                                }
                            }
                        }));
                #endregion


            }

        /// <summary>
        /// Registers the forced restore view and adds the device to the connected devices.
        /// </summary>
        /// <param name="device">The connected device.</param>
        /// <param name="deviceVM">The view model of the device.</param>
        private void AddNewDevice(IDevice device, IDeviceViewModel deviceVM) {

            // Initialize Forced restore for Windhawk devices
            if (device != null)
            {
                // Only Windhawk devices get the forced restore view and a model; other devices are
                // never added to ConnectedDevices.
                if (device.OsType == DeviceOsType.Windhawk)
                {
                    // Disconnected Area ***********************************

                    // Blocked View Control - empty; connectable
                    BrickedUnconnectableUserControl ForcedRestoreUserControl = new BrickedUnconnectableUserControl();

                    // The result of this region check is discarded; AddToRegion runs whether or
                    // not the region exists.
                    deviceVM.DisconnectedRegionManager.Regions.ContainsRegionWithName("ForcedRestoreRegion");

                    // register the regions
                    deviceVM.DisconnectedRegionManager.AddToRegion("ForcedRestoreRegion", ForcedRestoreUserControl);


                    // Connected Area ***************************************

                    // add the new device in the connected devices list
                    if (!ConnectedDevices.ContainsKey(device))
                    {
                        // create the new model
                        DeviceSoftwareManagerModel deviceModel = new DeviceSoftwareManagerModel(
                            device,
                            deviceVM,
                            DeviceSoftwareManagerModel.ModuleFeatues.SoftwareUpdates 
                                | DeviceSoftwareManagerModel.ModuleFeatues.BrickedDeviceRecovery);
                            
                        // add it in the "connected" device list
                        ConnectedDevices.Add(device, deviceModel);
                        // A new SoftwareUpdatesViewModel adds its own operation tab to the device
                        // view and subscribes to attribute events.
                        ConnectedDevicesViewModels.Add(device, new SoftwareUpdatesViewModel(deviceModel));
                    }
                }
            }
        }

        
        /// <summary>
        /// Executed when one of the device attributes has 
        /// changed. We are mainly interested when the connectivity
        /// has changed.
        /// </summary>
        /// <param name="eventData">Event data.</param>
        internal void HandleDeviceAttributesChangedEvent(IDeviceAttributeChangedEventData eventData) {
            // take care of the throttled event changed.
            if (eventData.ChangedAttribute == DeviceAttributeChangeItem.ConnectivityChanged && ConnectedDevices.ContainsKey(eventData.Device)) {
                // When we're about to do a Force Reload, we want to prevent
                // unnecessary processing, so we let the ForcedReloadOperation
                // handle everything
                if (_forceReloadOperation.IsForceReloadInExecution && eventData.Device == _forceReloadOperation.TargetDevice) {
                    // While a force reload targets this device, connectivity changes are left to
                    // the reload operation so they do not trigger a second refresh.
                    return;
                }

                // When the device comes online the state is refreshed with one flag combination,
                // and when it goes offline and is not bricked, with another; a bricked offline
                // device is not refreshed.
                if (eventData.Device.IsOnline) {
                    ConnectedDevices[eventData.Device].RefreshSoftwareVersionState(false, false, true);
                }
                else if (ConnectedDevices.ContainsKey(eventData.Device) && !eventData.Device.IsBricked) {
                    ConnectedDevices[eventData.Device].RefreshSoftwareVersionState(false, true, true);
                }
            }
        }
        /// <summary>
        /// Raised when a Device has been disconnected.
        /// </summary>
        /// <param name="device">Device disconnected.</param>
        private void DeviceDisconnectedEventHandler(IDevice device) {
            // when a device is disconnected, we need to update our DeviceSoftwareManagerModel.
            {
                // Devices this module never recorded, such as non-Windhawk ones, are ignored.
                if (ConnectedDevices.ContainsKey(device)) {
                    // update the state
                    ConnectedDevices[device].OnDeviceDisconnected();
                }
            }
        }
        #endregion
    }
}
