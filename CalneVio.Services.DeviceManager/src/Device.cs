using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Win32;
using CalneVio.Common;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Native;
using Torrora.Common.Filesystem;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Configuration;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.Storage;
using CalneVio.Services.Device.Support;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Device.DesktopChannel;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.VolumeAutoMounter;
using CalneVio.Services.DeviceManager.Characteristics;
using CalneVio.Services.DeviceManager.Exceptions;
using CalneVio.Services.Device.Activation;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.DeviceCharacteristics;
using IDeviceCharacteristics = CalneVio.Services.Device.DeviceCharacteristics.IDeviceCharacteristics;
using CalneVio.Services.Tasks;
using CalneVio.Services.Logging;
using CalneVio.Services.Interfaces;
using CalneVio.Common.Resources;
using Resources = CalneVio.Common.Resources;
using Constants = CalneVio.Common.Constants;


namespace CalneVio.Services.DeviceManager
{
    /// <summary>
    /// Device implementation using IDeviceInternal interface
    /// </summary>
    internal class Device : DisposableBase, IDevice, INotifyPropertyChanged
    {
        // Instance Data
        private object _tokenDeviceAccess = null;
        private object _lockToken = null;
        private object _lockDeviceState = null;
        private object _lockWorkThread = null;
        private object _lockExtendedProperties = null;
        private DeviceState _state = DeviceState.NotConnected;
        private ManualResetEvent _eventAcquireQueueEmpty = null;
        private AutoMounterCookieManager _autoMounterCookieManager = new AutoMounterCookieManager();
        private bool _isValid = false;
        private bool _isInitialized = false;
        private bool _isBricked = false;
        private bool _isKnownDevice = false;             
        private readonly ModelCharacteristicsManager _characteristicsManager;
        private string _deviceId = "Not initialized";
        private String _friendlyName;
        private String _modelName;

        /// <summary>
        /// Once the device is accessed, either at a wire transport level or at a service level, this will be set.
        /// </summary>
        private IDeviceInternal _internalDevice;
        /// <summary>
        /// When the device is accessed, if the InternalDevice is the CachedDeviceInternal, this will be the physical device interface
        /// until the physical device is detached.
        /// </summary>
        private IDeviceInternal _physicalDevice;
        private DeviceServiceValidator _deviceServiceValidator;
        private TaskManager _taskManager;
        private SynchronizedPriorityQueueExpire<DeviceRequest> _deviceRequestQueue;        
        internal IExtendedProperties _extendedprops;
        private DateTime _timeLastContact;
        private DeviceWorkScheduler _workScheduler;
        private DeviceWorkItemFactory _workFactory;
        private bool? _deviceUpdateEmailSubscribed = null;
        /// <summary>
        /// Invariant-culture text of the unknown-device name. It is used to recognise names
        /// produced or stored in that form, whatever the UI language.
        /// </summary>
        private String _unknownDeviceEnglish = Resources.Language.ResourceManager.GetString("UnknownDevice", CultureInfo.InvariantCulture);

        /// <summary>
        /// Creates a new Device instance
        /// </summary>
        /// <param name="internalDevice">The internal device object representing this device</param>
        /// <param name="characteristicsManager">The associated device characteristics manager</param>
        internal Device(IDeviceInternal internalDevice, ModelCharacteristicsManager characteristicsManager)
        {            
            _lockDeviceState = new object();
            _lockToken = new object();
            _lockWorkThread = new object();
            _lockExtendedProperties = new object();
            _state = DeviceState.NotConnected;
            _isInitialized = false;            
            _taskManager = new TaskManager("DeviceTaskManager");            
            _deviceRequestQueue = new SynchronizedPriorityQueueExpire<DeviceRequest>();
            _characteristicsManager = characteristicsManager;
            // A device created without a hardware ID is looked up as ID 0 and treated as unknown
            // until its hardware is reported.
            _isKnownDevice = internalDevice.HardwareId != null;
            Characteristics = _characteristicsManager.FindByHardwareId(internalDevice.HardwareId ?? 0, internalDevice.HardwareVariant);
            // Starts signalled because the queue is empty.
            _eventAcquireQueueEmpty = new ManualResetEvent(true);
            // PIN 0 marks the device as invalid.
            _isValid = internalDevice.Pin != 0;
            // Set before UpdateInternalDevice so its log lines, which use ToString, show the
            // device ID.
            _deviceId = internalDevice.Uid;
            _workScheduler = new DeviceWorkScheduler(this, LogService.Logger);
            _workFactory = new DeviceWorkItemFactory(this, LogService.Logger);
            // Characteristics must already be set, because this call compares the new device's
            // hardware ID against them.
            UpdateInternalDevice(internalDevice);
        }

        /// <summary>
        /// Closes the task manager that owns the drainer tasks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                LogService.Logger.InfoFormat("[{0}] Disposing Device", this);
                _taskManager.Close();                
                LogService.Logger.InfoFormat("[{0}] Disposing Device Complete", this);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or sets the current device state
        /// </summary>
        public DeviceState State
        {
            get
            {
                // Read without the lock, whereas IsOnline and IsConnected take it.
                return _state;
            }

            set
            {
                // Setting the current value does nothing: no notification and no event.
                lock (_lockDeviceState)
                {
                    if (value == _state)
                    {
                        return;
                    }
                    
                    _state = value;

                    // Only transitions into Login or NotConnected raise IsOnline and publish a
                    // ConnectionStatus change. Moves into GetServices or NotInterrupted raise only
                    // State.
                    if (_state == DeviceState.Login || _state == DeviceState.NotConnected)
                    {
                        OnPropertyChanged("IsOnline");
                        
                        // Published through the work manager rather than on the calling thread,
                        // which may hold the state lock.
                        WorkManager.Instance.QueueWork(this, "Device Online state update",
                            () => DeviceCommon.EventAggregator.GetEvent<DeviceAttributesChangedEvent>().Publish(new DeviceAttributeChangedEventData(this, DeviceAttributeChangeItem.ConnectionStatus)));
                    }
                }

                // Raised after the state lock has been released.
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// Gets or sets the associated internal device
        /// </summary>
        internal IDeviceInternal InternalDevice
        {
            get
            {
                IDeviceInternal result;
                lock (_lockDeviceState)
                {
                    result = _internalDevice;
                }

                return result;
            }

            set
            {
                lock (_lockDeviceState)
                {
                    _internalDevice = value;
                }
            }
        }


        /// <summary>
        /// Gets or sets the associated physical device
        /// </summary>
        internal IDeviceInternal PhysicalDevice
        {
            get
            {
                IDeviceInternal result;
                lock (_lockDeviceState)
                {
                    result = _physicalDevice;
                }

                return result;
            }

            set
            {
                lock (_lockDeviceState)
                {
                    _physicalDevice = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating if this device is currently marked as busy or has items in the execution queue
        /// </summary>
        public bool IsBusy
        {
            get
            {
                bool result;
                // Lock order is the token lock, then the queue. HandleDeviceRequest takes the
                // state lock before the token lock; keep both orders to avoid deadlock.
                lock (_lockToken)
                {
                    lock (_deviceRequestQueue)
                    {
                        result = (_tokenDeviceAccess != null) ||
                            (_deviceRequestQueue.Count != 0);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Determines if this device's state is online
        /// </summary>
        public bool IsOnline
        {
            get
            {
                bool result;
                lock (_lockDeviceState)
                {
                    result = (_state == DeviceState.Login);
                }

                return result;
            }
        }

        /// <summary>
        /// Determines whether this device's state is either Logging In or Online (not NotConnected)
        /// </summary>
        public bool IsConnected
        {
            get
            {
                bool result;
                lock (_lockDeviceState)
                {
                    // GetServices, the connecting state, is not counted.
                    result = (_state == DeviceState.Login || _state == DeviceState.NotInterrupted);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets whether this device is bricked and will not boot
        /// </summary>
        public bool Inoperative
        {
            get { return _internalDevice.Inoperative; }
        }

        /// <summary>
        /// Gets a value indicating if this device has been successfully initialized.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether the PIN derived from the device's information (hardware and vendor ID's etc) is non-zero, and hence a valid PIN.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return _isValid;
            }

            internal set
            {
                _isValid = value;
            }
        }

        /// <summary>
        /// Indicates if the device transport gave notice that the device's transport is broken pending a full reset of the device.
        /// </summary>
        public bool IsBricked
        {
            // Also true when the internal device reports Inoperative, and the setter cannot clear
            // that part.
            get
            {
                return _isBricked || Inoperative;
            }
            internal set
            {
                _isBricked = value;
            }
        }


        /// <summary>
        /// Monitors updates from the physical device and raises property notifications as necessary.
        /// </summary>
        /// <param name="sender">The device instance.</param>
        /// <param name="propertyChangedArgs"></param>
        private void OnInternalDevicePropertyChanged(object sender, PropertyChangedEventArgs propertyChangedArgs)
        {
            // Forwards internal-device changes under this object's property names. A
            // DeviceHardware or DeviceSoftware change fans out to every property derived from it.
            if (propertyChangedArgs.PropertyName == "DataModemConnection")
            {
                OnPropertyChanged("DataModemConnection");
                return;
            }

            if (propertyChangedArgs.PropertyName == "HardwareId")
            {
                // A new hardware ID needs a new characteristics lookup, which also clears the
                // cached model name.
                UpdateSoftwareCharacteristics();
                return;
            }

            if (propertyChangedArgs.PropertyName == "DefaultTransport")
            {
                OnPropertyChanged("DefaultTransport");
                return;
            }

            if (propertyChangedArgs.PropertyName == "Inoperative")
            {
                OnPropertyChanged("Inoperative");
                return;
            }

            if (propertyChangedArgs.PropertyName == "DeviceHardware")
            {
                OnPropertyChanged("ScreenWidth");
                OnPropertyChanged("ScreenHeight");
                OnPropertyChanged("IMEI");
                OnPropertyChanged("BoardSerialNumber");
                OnPropertyChanged("FlashSize");
                OnPropertyChanged("NetworksSupported");

                OnPropertyChanged("ModelName");

                // The first hardware report for a device created without a hardware ID adopts the
                // model name as the friendly name, which writes it to the registry.
                if(!this._isKnownDevice)
                {
                    _isKnownDevice = true;
                    FriendlyName = ModelName;
                }
            }
            else if (propertyChangedArgs.PropertyName == "DeviceSoftware")
            {
                OnPropertyChanged("PhoneNumber");
                OnPropertyChanged("PlatformVersion");
                OnPropertyChanged("GallaViaAppsVersion");
                OnPropertyChanged("DisplayShortVersion");
                OnPropertyChanged("DisplayFullVersion");
                OnPropertyChanged("BundleNumber");
                OnPropertyChanged("BundleVersion");
                OnPropertyChanged("DisplayLocale");
                OnPropertyChanged("LegalLocale");               
            }
        }

        /// <summary>
        /// Used to reserve this device for usage by a specific client.
        /// Setting to null releases the device for usage by another client.
        /// </summary>
        private object TokenDeviceAccess
        {
            get
            {
                object result;
                lock (_lockToken)
                {
                    result = _tokenDeviceAccess;
                }

                return result;
            }

            set
            {
                lock (_lockToken)
                {
                    _tokenDeviceAccess = value;
                }
            }
        }
        
        /// <summary>
        /// Returns true if this device is a cached device known by DeviceMgmt
        /// </summary>
        internal bool IsCachedDevice 
        {
            get
            {
                bool isCachedDevice;
                lock (_lockDeviceState)
                {
                    CachedDeviceInternal cachedDevice = InternalDevice as CachedDeviceInternal;
                    isCachedDevice = (cachedDevice != null);
                }

                return isCachedDevice;
            }
        }

        /// <summary>
        /// Gets the GallaVia hardware personal identification number.
        /// </summary>
        public UInt32 PIN
        {
            get
            {
                return (InternalDevice.Pin);
            }
        }

        /// <summary>
        /// Gets the GallaVia device uuid.
        /// </summary>
        public string GUID
        {
            get
            {
                return (InternalDevice.Guid);
            }
        }

        /// <summary>
        /// Gets the GallaVia hardware vendor id for use through usb.
        /// </summary>
        public UInt32? VendorID
        {
            get
            {
                return InternalDevice.VendorId;
            }
        }

        /// <summary>
        /// Gets the GallaVia hardware identifier.
        /// </summary>
        public UInt32? HardwareID
        {
            get
            {
                return InternalDevice.HardwareId;
            }
        }

        /// <summary>
        /// Gets the GallaVia hardware variant identifier.
        /// </summary>
        public UInt32? HardwareVariant
        {
            get
            {
                return InternalDevice.HardwareVariant;
            }
        }

        /// <summary>
        /// Gets the radio type this device is capable of.
        /// </summary>
        /// <value>The radio.</value>
        public RadioType Radio
        {
            get
            {
                return (InternalDevice.Radio);
            }
        }

        /// <summary>
        /// Specifies the default transport type for the device.
        /// </summary>
        /// <value>The default transport.</value>
        public TransportType DefaultTransport
        {
            get
            {
                return (InternalDevice.DefaultTransport);
            }
        }

        /// <summary>
        /// Gets a list of the volumes available for access on this device, assuming the device is logged in.
        /// </summary>
        /// <value>The mass storage volumes.</value>
        public IEnumerable<IMassStorageVolume> MassStorageVolumes
        {
            get
            {
                return(InternalDevice.MassStorageVolumes);
            }
        }

        /// <summary>
        /// Gets the type of the device transport used.
        /// </summary>
        /// <value>The type of the device class.</value>
        public DeviceClassType DeviceClass
        {
            get 
            {
                return (InternalDevice.DeviceClass);
            }
        }

        /// <summary>
        /// Gets the set of device characteristics (for software detection purposes)
        /// </summary>
        /// <value>The device characteristics.</value>
        public IDeviceCharacteristics Characteristics
        {
            get; 
            private set; 
        }

        /// <summary>
        /// Characteristics is replaced before the check either way. If software characteristics
        /// cannot be obtained, this returns false and leaves the cached model name and the
        /// listeners untouched.
        /// </summary>
        internal bool UpdateSoftwareCharacteristics()
        {            
            Characteristics = _characteristicsManager.FindByHardwareId(HardwareID ?? 0, HardwareVariant);

            if (!_characteristicsManager.GetSoftwareCharacteristics(this))
            {
                return false;
            }

            // Forces ModelName to be rebuilt from the new characteristics.
            _modelName = null;

            WorkManager.Instance.QueueWork(this, "Device Characteristics Update",
                                () => DeviceCommon.EventAggregator.GetEvent<DeviceAttributesChangedEvent>().Publish(new DeviceAttributeChangedEventData(this,
                                                                                                                  DeviceAttributeChangeItem.Characteristics)));
            OnPropertyChanged("Characteristics");

            return (true);
        }

        /// <summary>
        /// Gets the current device coreapplication firmware version.
        /// </summary>
        public UInt16? CoreApplicationVersion
        {
            get
            {
                return InternalDevice.CoreApplicationVersion;
            }
        }

        /// <summary>
        /// Gets the current device platform (smartphone,tabletos) firmware version.
        /// </summary>
        /// <value>The platform version.</value>
        public string PlatformVersion
        {
            get
            {
                if (InternalDevice.DeviceSoftware == null)
                {
                    return (null);
                }

                return (InternalDevice.DeviceSoftware.PlatformVersion);
            }
        }

        /// <summary>
        /// Gets the gallavia apps firmware version.
        /// </summary>
        /// <value>The gallavia apps version.</value>
        public string GallaViaAppsVersion
        {
            get
            {
                if (InternalDevice.DeviceSoftware == null)
                {
                    return (null);
                }

                return (InternalDevice.DeviceSoftware.GallaViaVersion);
            }
        }

        /// <summary>
        /// Gets the device hardware model name.
        /// </summary>
        /// <value>The name of the device model.</value>
        public string DeviceModelName
        {
            get
            {
                if (InternalDevice.DeviceHardware == null)
                {
                    return (null);
                }

                return (InternalDevice.DeviceHardware.ModelName);
            }
        }

        /// <summary>
        /// Gets the device's phone number.
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                if (InternalDevice.DeviceSoftware == null)
                {
                    return (null);
                }

                return (InternalDevice.DeviceSoftware.PhoneNumber);
            }
        }

        /// <summary>
        /// Gets the device hardware's screen's height in pixels.
        /// </summary>
        /// <value>The height of the screen.</value>
        public UInt32? ScreenHeight
        {
            get
            {
                if (InternalDevice.DeviceHardware == null)
                {
                    return (null);
                }

                return(InternalDevice.DeviceHardware.ScreenHeight);
            }
        }

        /// <summary>
        /// Gets the device hardware's screen's width in pixels.
        /// </summary>
        public UInt32? ScreenWidth
        {
            get
            {
                if (InternalDevice.DeviceHardware == null)
                {
                    return (null);
                }

                return(InternalDevice.DeviceHardware.ScreenWidth);
            }
        }

        /// <summary>
        /// Gets the devices write-protection state of the mass storage file system.
        /// </summary>
        public EncryptionState? MassStorageFileEncryptionSetting
        {
            get
            {
                lock (_lockExtendedProperties)
                {
                    return (_extendedprops == null) ? default(EncryptionState?) : _extendedprops.Encryption;
                }
            }
        }

        /// <summary>
        /// Gets the device's IMEI.
        /// </summary>
        /// <value>The IMEI.</value>
        public string IMEI
        {
            get
            {
                if (InternalDevice.DeviceHardware == null)
                {
                    return (null);
                }

                return (InternalDevice.DeviceHardware.Imei);
            }
        }

        /// <summary>
        /// Gets the device hardware's board serial number.
        /// </summary>
        public string BoardSerialNumber
        {
            get
            {
                if (InternalDevice.DeviceHardware == null)
                {
                    return (null);
                }

                return (InternalDevice.DeviceHardware.BoardSerialNumber);
            }
        }

        /// <summary>
        /// Gets the network bands supported by this device.
        /// </summary>
        public string NetworksSupported
        {
            get
            {
                if (InternalDevice.DeviceHardware == null)
                {
                    return (null);
                }

                return (InternalDevice.DeviceHardware.NetworksSupported);
            }
        }

        /// <summary>
        /// Gets the device hardware's flash size.
        /// </summary>
        /// <value>The size of the flash.</value>
        public UInt32? FlashSize
        {
            get
            {
                if (InternalDevice.DeviceHardware == null)
                {
                    return (null);
                }

                return ((uint)InternalDevice.DeviceHardware.FlashSize);
            }
        }

        /// <summary>
        /// Gets the bundle number.
        /// </summary>        
        public UInt32? BundleNumber
        {
            get
            {
                if (InternalDevice.DeviceSoftware == null)
                {
                    return (null);
                }

                return(InternalDevice.DeviceSoftware.BundleNumber);
            }
        }

        /// <summary>
        /// Gets the software device bundle version.
        /// </summary>
        /// <value>The bundle version.</value>
        public string BundleVersion
        {
            get       
            {
                if (InternalDevice.DeviceSoftware == null)
                {
                    return (null);
                }

                return(InternalDevice.DeviceSoftware.BundleVersion);
            }
        }

        /// <summary>
        /// Gets the device display's short software version (usually in the form major.minor with build paramater appended)
        /// </summary>
        public string DisplayShortVersion
        {
            get
            {
                if (InternalDevice.DeviceSoftware == null)
                {
                    return (null);
                }

                return(InternalDevice.DeviceSoftware.DisplayShortVersion);
            }
        }

        /// <summary>
        /// Gets the device display's long software version (usually in the form major.minor.build(SVN))
        /// </summary>
        public string DisplayFullVersion
        {
            get
            {
                if (InternalDevice.DeviceSoftware == null)
                {
                    return (null);
                }

                return (InternalDevice.DeviceSoftware.DisplayFullVersion);
            }
        }

        /// <summary>
        /// Gets a string describing the localization of the display software version.
        /// </summary>
        public string DisplayLocale
        {
            get
            {
                if (InternalDevice.DeviceSoftware == null)
                {
                    return (null);
                }

                return (InternalDevice.DeviceSoftware.DisplayLocale);
            }
        }

        /// <summary>
        /// Gets a string describing the localization of the legal portion of the software version.
        /// </summary>
        public string LegalLocale
        {
            get
            {
                if (InternalDevice.DeviceSoftware == null)
                {
                    return (null);
                }

                return (InternalDevice.DeviceSoftware.LegalLocale);
            }
        }

        /// <summary>
        /// Backed by a per-PIN registry value under HKEY_CURRENT_USER, falling back to ModelName.
        /// </summary>
        public string FriendlyName
        {
            get
            {   
                // On the first read, uses the registry value if present, otherwise ModelName.
                if (_friendlyName == null) 
                {
                    _friendlyName = readFriendlyNameFromRegistry() ?? ModelName;
                }
                else if (_friendlyName.Equals(Resources.Language.UnknownDevice) && !ModelName.Equals(Resources.Language.UnknownDevice))
                {
                    _friendlyName = readFriendlyNameFromRegistry () ?? ModelName;
                }
                else if (_friendlyName.Contains(_unknownDeviceEnglish) && ModelName.Equals(Resources.Language.UnknownDevice))
                {
                     return _friendlyName.Replace(_unknownDeviceEnglish, ModelName);
                }

                return _friendlyName;
            }

            set
            {
                // Writes the registry before updating the field. An equal value writes nothing and
                // raises no event. Registry failures are logged, and the name still changes in
                // memory.
                if (_friendlyName == null || !_friendlyName.Equals(value))
                {
                    saveFriendlyNameToRegistry(value);
                    _friendlyName = value;
                    OnPropertyChanged("FriendlyName");
                }
            }
        }

        /// <summary>
        /// Cached until UpdateSoftwareCharacteristics clears it. It combines the brand prefix with
        /// the characteristics. An empty name gives the prefix and the number. A name that already
        /// contains the number, or is the invariant unknown text, is used alone. A name that
        /// contains the prefix gets the number appended. Otherwise the result is prefix, name and
        /// number, so name "X1" and number "100" give the prefix followed by " X1 100".
        /// </summary>
        public string ModelName
        {
            get
            {
                if (_modelName == null)
                {
                    if (String.IsNullOrEmpty(Characteristics.ModelName))
                    {
                        _modelName = String.Format("{0} {1}", "GallaVia", Characteristics.ModelNumber);
                    }
                    else if (Characteristics.ModelName.Contains(Characteristics.ModelNumber) ||
                            Characteristics.ModelName.Equals(_unknownDeviceEnglish))
                    {
                        _modelName = String.Format("{0}", Characteristics.ModelName);
                    }
                    else if (Characteristics.ModelName.Contains("GallaVia"))
                    {
                        _modelName = String.Format("{0} {1}", Characteristics.ModelName, Characteristics.ModelNumber);
                    }
                    else
                    {
                        _modelName = String.Format("{0} {1} {2}", "GallaVia", Characteristics.ModelName, Characteristics.ModelNumber);

                    }
                }

                // Checked on every read, cached or not, so an unknown model always shows the
                // localized unknown name.
                if(Characteristics.ModelName.Equals(_unknownDeviceEnglish))
                {
                     _modelName = Resources.Language.UnknownDevice;
                }
                return _modelName;
            }
        }

        protected void saveFriendlyNameToRegistry(string name)
        {
            try
            {
                // CreateSubKey opens the per-PIN key or creates it if it is missing.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.RegistryPaths.GetDeviceManagerSettingsPath(PIN));

                if (key != null)
                {
                    key.SetValue("FriendlyName", name);
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Error(String.Format("[{0}] Unable to persist friendly name to registry", this), ex);
            }
        }

        /// <summary>
        /// Returns null when the key or value is missing or the value is not a string. Unlike the
        /// save, this does not catch registry exceptions.
        /// </summary>
        protected string readFriendlyNameFromRegistry()
        {
            object value = null;
            RegistryKey key = Registry.CurrentUser.OpenSubKey(Constants.RegistryPaths.GetDeviceManagerSettingsPath(PIN), false);
            if (key != null)
            {
                value = key.GetValue("FriendlyName");
            }

            return value as string;
        }
        /// <summary>
        /// Gets a value indicating whether this instance is attached.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is attached; otherwise, <c>false</c>.
        /// </value>
        public bool IsAttached
        {
            get
            {
                return InternalDevice.Attached;
            }
        }

        /// <summary>
        /// Gets the time last contact.
        /// </summary>
        public DateTime TimeLastContact
        {
            get
            {
                return _timeLastContact;
            }
            internal set
            {
                _timeLastContact = value;
            }
        }

        public bool? DeviceUpdateEmailSubscribed
        {
            get
            {
                return _deviceUpdateEmailSubscribed;
            }
            set
            {
                _deviceUpdateEmailSubscribed = value;
                OnPropertyChanged("DeviceUpdateEmailSubscribed");
            }
        }

        /// <summary>
        /// Find out if last device update check has happened.  
        /// </summary>        
        public bool DeviceUpdateChecked { get; set; }

        /// <summary>
        /// Gets whether the desktop software is capable of communicating with this device.
        /// </summary>        
        public bool DeviceSupported
        {
            // Also requires the running desktop version to be at least the model's minimum.
            get { return InternalDevice.DeviceSupported && RegistryManager.GetRunningVersion() >= Characteristics.MinimumDesktopVersion; }
        }

        /// <summary>
        /// Returns trus if this is a tablet that does not boot on its own
        /// </summary>
        public bool IsImageReloadOnlyPeripheral
        {
            get { return InternalDevice.DeviceSupported && Characteristics.IsImageReloadOnlyPeripheral;}
        }

        /// <summary>
        /// Gets a value indicating whether [requires device setup].
        /// </summary>
        public bool DeviceSetupRequired
        {
            get
            {
                return InternalDevice.DeviceSetupRequired;
            }
        }

        /// <summary>
        /// Represents a connection that the device should create to the internet to proxy data requests.
        /// </summary>
        public IDataModemConnection DataModemConnection
        {
            get
            {
                return InternalDevice.DataModemConnection;
            }
        }

        /// <summary>
        /// Creates a device's datamodem connection
        /// </summary>
        /// <param name="profile">An object supplying profile configuration for the connection</param>
        /// <param name="connectionEventHandler">Final object that handles events in the connection</param>
        /// <returns>The device's connection</returns>
        public IDataModemConnection RequestDataModemConnection(object token, IDataModemConnectionProfile profile,
            IDataModemConnectionEventNotify connectionEventHandler, EventHandler<ConnectionEventArgs> connectionStatusHandler)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return InternalDevice.RequestDataModemConnection(profile, connectionEventHandler, connectionStatusHandler);
        }

        /// <summary>
        /// Determines if this device can use a given DeviceManager.TransportType.
        /// </summary>
        /// <param name="transport">The DeviceManager.Service.TransportType to check for compatibility.</param>
        /// <returns>True if the device can use the transport, otherwise false.</returns>
        public bool TransportSupported (TransportType transport)
        {
            return (InternalDevice.TransportSupported (transport));
        }

        /// <summary>
        /// Fetches outside the lock and only swaps the reference under it. A failed fetch keeps the
        /// previous value, and MassStorageFileEncryptionSetting reads null until the first success.
        /// </summary>
        internal void UpdateExtendedProperties(string context)
        {
            LogService.Logger.InfoFormat("[{0}] ExtendedProperty update. Context: {1}", this, context);

            try
            {
                IExtendedProperties extendedprops = InternalDevice.ExtendedProperties;

                lock (_lockExtendedProperties)
                {
                    _extendedprops = extendedprops;
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Extended Property Update failed.", ex);
            }
        } // UpdateExtendedProperties()

        /// <summary>
        /// Order matters. InitializeDevice fills DeviceHardware and DeviceSoftware, which the log
        /// lines below read without null checks. The characteristics update comes last so it sees
        /// the retrieved hardware ID.
        /// </summary>
        public void RetrieveDeviceProperties()
        {
            LogService.Logger.InfoFormat("[{0}] RetrieveDeviceProperties started.", this);
            InternalDevice.InitializeDevice(false);
            UpdateExtendedProperties("DeviceProperties");

            LogService.Logger.InfoFormat("[{0}] Device Pin: [{1:X}]", this, InternalDevice.Pin);
            LogService.Logger.InfoFormat("[{0}] Device Guid: [{1}]", this, (String.IsNullOrEmpty(InternalDevice.Guid) ? "null" : InternalDevice.Guid));
            LogService.Logger.InfoFormat("[{0}] Device Model: [{1}]", this, ModelName);
            LogService.Logger.InfoFormat("[{0}] Device Hardware ID: [{1:X}]", this, InternalDevice.HardwareId ?? 0);
            LogService.Logger.InfoFormat("[{0}] Device Vendor ID: [{1}]", this, InternalDevice.VendorId ?? 0);
            LogService.Logger.InfoFormat("[{0}] Device PlatformVersion: [{1}]", this, InternalDevice.DeviceSoftware.PlatformVersion ?? "Unknown");
            LogService.Logger.InfoFormat("[{0}] Device GallaViaVersion: [{1}]", this, InternalDevice.DeviceSoftware.GallaViaVersion ?? "Unknown");
            LogService.Logger.InfoFormat("[{0}] Device Bundle: [{1}]", this, InternalDevice.DeviceSoftware.BundleNumber ?? 0);
            LogService.Logger.InfoFormat("[{0}] Device BootromVersion: [{1}] [{2}]", this, InternalDevice.DeviceHardware.BootromVersion, InternalDevice.DeviceHardware.SecureBootrom ? "S" : "US");
            LogService.Logger.InfoFormat("[{0}] Device Flashsize: [{1}]", this, InternalDevice.DeviceHardware.FlashSize);
            LogService.Logger.InfoFormat("[{0}] Device NetworksSupported: [{1}]", this, InternalDevice.DeviceHardware.NetworksSupported);
            LogService.Logger.InfoFormat("[{0}] Device ScreenWidth: [{1}]", this, InternalDevice.DeviceHardware.ScreenWidth);
            LogService.Logger.InfoFormat("[{0}] Device ScreenHeight: [{1}]", this, InternalDevice.DeviceHardware.ScreenHeight);

            if (InternalDevice.DeviceSoftware.PhoneNumber == null)
            {
                LogService.Logger.InfoFormat("[{0}] Device PhoneNumber: [{1}]", this, "[null]");
            }
            else
            {
                StringBuilder phoneNumber = new StringBuilder();
                String phoneNumberString = InternalDevice.DeviceSoftware.PhoneNumber;

                // Masks letters and digits so the log keeps only the layout: "+1 (212) 000-1234"
                // is logged as "+X (XXX) XXX-XXXX".
                foreach(char phoneNumberCharacter in phoneNumberString)
                {
                    if(Char.IsLetterOrDigit(phoneNumberCharacter))
                    {
                        phoneNumber.Append("X");
                    }
                    else
                    {
                        phoneNumber.Append(phoneNumberCharacter);
                    }
                }
                LogService.Logger.InfoFormat("[{0}] Device PhoneNumber: [{1}]", this, phoneNumber);
            }

            UpdateSoftwareCharacteristics();
            LogService.Logger.InfoFormat("[{0}] RetrieveDeviceProperties Complete.", this);
        }

        /// <summary>
        /// Determines whether this instance has a match with the specified internal device.
        /// </summary>
        /// <param name="internalDevice"></param>
        /// <returns>True if a match, false otherwise</returns>
        public bool IsInternalDeviceMatch(IDeviceInternal internalDevice)
        {
            // Either identifier is enough: a matching PIN or an equal GUID string. Two null GUIDs
            // also compare equal.
            if ((internalDevice.Pin) == PIN)
            {
                return true;
            }
            if (internalDevice.Guid == GUID)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the Physical device. 
        /// </summary>
        /// <param name="internalDevice">The physical device associated with this logical device.</param>
        public void UpdateInternalDevice(IDeviceInternal internalDevice)
        {
            LogService.Logger.InfoFormat("[{0}] UpdateInternalDevice. Current: {1} New: {2}", this, ((InternalDevice != null) ? InternalDevice.Uid : "null"), internalDevice);

            bool firePropertyChanged = false;
            // The handler moves from the old device to the new one under the state lock, so events
            // from a replaced device stop reaching this object. The InternalDevice accessors
            // re-enter this lock, which Monitor allows.
            lock (_lockDeviceState)
            {
                if (InternalDevice != null)
                {
                    InternalDevice.PropertyChanged -= OnInternalDevicePropertyChanged;
                }

                InternalDevice = internalDevice;
                InternalDevice.PropertyChanged += OnInternalDevicePropertyChanged;
                // For a cached device the last-contact time comes from the cache, and
                // PhysicalDevice is left as it was.
                if (IsCachedDevice)
                {
                    LogService.Logger.InfoFormat("[{0}] CachedDevice", this);
                    // Cached devices may not have an associated model name initially and the retrieved information may not include
                    // the model name since it was added at a later time, so we need to check at all times if this device has a now
                    // valid model name.
                    UpdateSoftwareCharacteristics();
                    CachedDeviceInternal cachedDevice = InternalDevice as CachedDeviceInternal;
                    TimeLastContact = cachedDevice.TimeLastContact;
                }
                else
                {
                    LogService.Logger.InfoFormat("[{0}] Physical Device", this);

                    // For a physical device the contact time is now, and this instance is
                    // remembered as PhysicalDevice.
                    TimeLastContact = DateTime.Now;
                    PhysicalDevice = internalDevice;
                    // Characteristics change only for a non-null, non-zero hardware ID that
                    // differs from the current one and that the manager knows. An unknown ID keeps
                    // the old characteristics.
                    if (internalDevice.HardwareId != null && internalDevice.HardwareId != default(UInt32)
                        && internalDevice.HardwareId != Characteristics.HardwareId)
                    {
                        LogService.Logger.InfoFormat ("[{0}] Attempting characteristic update.  Characteristics hwid: {1} Device hwid: {2}",  this, Characteristics.HardwareId, internalDevice.HardwareId.Value);
                        ModelCharacteristics modelFromDevice = _characteristicsManager.FindByHardwareId(internalDevice.HardwareId.Value, internalDevice.HardwareVariant);
                        if (modelFromDevice.IsKnownDevice)
                        {
                            LogService.Logger.InfoFormat("[{0}] Updating characteristics property.", this);
                            Characteristics = modelFromDevice;
                            firePropertyChanged = true;
                        }
                        else
                        {
                            LogService.Logger.InfoFormat("[{0}] Device hardware id not known.", this);
                        }
                    }
                }
            }
            // Notifications are raised after the state lock has been released.
            if (firePropertyChanged)
            {
                OnPropertyChanged("Characteristics");
            }

            OnPropertyChanged("IsAttached");
            OnPropertyChanged("DefaultTransport");
            OnPropertyChanged("DataModemConnection");
        }

        /// <summary>
        /// Enables access to volumes on the device
        /// </summary>
        /// <param name="volume">The volumes to enable</param>
        /// <param name="enable">Whether to enable or disable</param>
        /// <param name="force">Whether to force disable volumes with apps running</param>
        /// <returns>Always null</returns>
        public IEnumerable<IMassStorageVolume> EnableMassStorageVolume(object token, MassStorageVolumeType volume, bool enable, bool force)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);
            InternalDevice.EnableUsbMassStorage(volume, enable);

            // Lets listeners re-read the volume list after the change.
            OnPropertyChanged("MassStorageVolumes");

            return (null);
        }

        /// <summary>
        /// Verifies device access. No filesystem service is provided; always returns null.
        /// </summary>
        /// <param name="token">Access code verifying the client's rights to manage the device.</param>
        /// <param name="onProgress">Callback for device log reporting</param>
        /// <returns></returns>
        public IFileSystemService GetFileSystemService(object token, CalneVio.Services.Common.HandleProgressDelegate onProgress)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return(null);
        }

        /// <summary>
        /// Gets a filesystem object supporting mass storage filesystem tasks.
        /// </summary>
        /// <param name="token">The authentication token.</param>
        /// <param name="volume">The volume to access.</param>
        /// <returns></returns>
        public IFileSystem RequestVolumeFileSystemDepreciated(object token, IMassStorageVolume volume)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return InternalDevice.VolumeFileSystemDepreciated(validator, volume);
        }

        /// <summary>
        /// Gets a filesystem object supporting mass storage filesystem tasks.
        /// </summary>
        /// <param name="token">The authentication token.</param>
        /// <param name="volume">The volume to access.</param>
        /// <param name="mode">The access mode.</param>
        /// <returns></returns>
        public IFileSystem RequestVolumeFileSystem(object token, IMassStorageVolume volume, MassStorageVolumeAccessMode mode)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return InternalDevice.VolumeFileSystem(validator, volume, mode);
        }

        /// <summary>
        /// Gets a filesystem object supporting mass storage filesystem tasks.
        /// </summary>
        /// <param name="token">The authentication token.</param>
        /// <param name="volume">The volume to access.</param>
        /// <param name="mode">The access mode.</param>
        /// <returns></returns>
        public IInterruptibleFileSystem RequestInterruptibleFileSystem(object token, IMassStorageVolume volume, MassStorageVolumeAccessMode mode)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return InternalDevice.InterruptibleVolumeFileSystem(validator, volume, mode);
        }

        /// <summary>
        /// Gets a BackupRestoreService instance.
        /// </summary>
        /// <param name="token">The authentication token.</param>
        /// <returns></returns>
        public IBackupRestoreDeviceService GetBackupRestoreService(object token, IDeviceBackupRestoreEventHandler eventHandler)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return InternalDevice.BackupRestoreService(validator, eventHandler);
        }

        /// <summary>
        /// Gets a DatabaseService instance.
        /// </summary>
        /// <param name="token">The authentication token.</param>
        /// <returns></returns>
        public IDatabaseService GetDatabaseService(object token)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return InternalDevice.DatabaseService(validator);
        }


        /// <summary>
        /// Gets a device support service object for interacting at a certain level with the device.
        /// </summary>
        /// <param name="token">Access code verifying the client's rights to manage the device.</param>
        /// <returns></returns>
        public IDeviceSupportService GetDeviceSupportService(object token)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return InternalDevice.DeviceSupportService(validator);
        }

        /// <summary>
        /// Gets an activation service object for interacting at a certain level with the device.
        /// </summary>
        /// <param name="token">Access code verifying the client's rights to manage the device.</param>
        /// <returns></returns>
        public IActivationService GetActivationService(object token)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return InternalDevice.ActivationService(validator);
        }
        
        public IDeviceChannel ConnectChannel(object token, String channelName)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return null;
        }
        
        /// <summary>
        /// Gets a HandheldAgentService instance.
        /// </summary>
        /// <param name="token">The authentication token.</param>
        /// <returns></returns>
        public IHandheldAgentService GetHandheldAgentService(object token)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return InternalDevice.HandheldAgentService(validator);
        }

        /// <summary>
        /// Gets a desktop channel object.  This object can connect to desktop channels on the handheld.
        /// </summary>
        /// <param name="token">Access code verifying the client's rights to manage the device.</param>
        /// <returns></returns>
        public IDesktopChannel GetDesktopChannel(object token, IDesktopChannelEventHandler eventHandler)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return InternalDevice.DesktopChannel(validator, eventHandler);
        }

        /// <summary>
        /// Verifies the device can be accessed by the client.
        /// Must be called by all code performing device access.
        /// </summary>
        /// <param name="token">Client's access token</param>
        /// <param name="serviceValidator">Service's validator</param>
        protected void CheckTokenDeviceAccess(object token, ref IDeviceServiceValidator serviceValidator)
        {
            // Every service entry point relies on this check. It throws DeviceNotAcquiredException
            // unless called with the token of the current acquisition. The validator handed back
            // belongs to that acquisition and is invalidated when the acquisition ends.
            lock(_lockToken)
            {
                if (_tokenDeviceAccess == null)
                {
                    LogService.Logger.ErrorFormat("[{0}] Device has not been acquired.", this);
                    throw new DeviceNotAcquiredException("device has not been acquired");
                }
                // Tokens are plain new objects, so only the same instance matches.
                if (token.Equals(_tokenDeviceAccess) == false)
                {
                    LogService.Logger.ErrorFormat("[{0}] Invalid token supplied.", this);
                    throw new DeviceNotAcquiredException("supplied token does not match device token");
                }

                serviceValidator = _deviceServiceValidator;
            }
        }


        #region IDevice Software Loading Services

        /// <summary>
        /// Starts the Application Loader UI process and attempts to load
        /// the specified app onto the device through the loader.
        /// </summary>
        /// <param name="appid">The app ID to load.</param>
        /// <param name="providerRegPath">The registry path that the app can
        /// be retrieved from.</param>
        public bool LoadApplication(object token, String appid, String providerRegPath)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            String loaderxml = String.Format(
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><DevicePackageConfiguration version=\"1.0\"><sources><source type=\"REGISTRY\" path=\"{0}\"/></sources><Configuration id=\"applications\" hardware=\"0\"><package id=\"{1}\" attribute=\"recommended\" delivery=\"wireline\"/></Configuration></DevicePackageConfiguration>",
                providerRegPath,
                appid);

            return (InternalDevice.LoadApplication(loaderxml, System.IntPtr.Zero));
        }

        /// <summary>
        /// Starts the Application Loader UI process and attempts to load
        /// the specified app onto the device through the loader.
        /// </summary>
        /// <returns>True if the app was successfuly loaded.</returns>
        public bool LaunchAppLoader(object token, System.IntPtr hWnd)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return (InternalDevice.LoadApplication(null, hWnd));
        }

        /// <summary>
        /// Creates a loader UI.  This UI will allow the user to cancel the active activity associated with this UI.
        /// </summary>
        /// <returns>An ILoaderClient object that can be used for software loading.</returns>
        public ILoaderClient CreateLoaderClient(object token, ILoaderClientEventHandler clientEventHandler)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            // Passes IsBricked, which includes Inoperative.
            return InternalDevice.CreateLoaderClient(validator, clientEventHandler, IsBricked);
        }

        /// <summary>
        /// Creates a loader UI.  This UI will allow the user to cancel the active activity associated with this UI.
        /// </summary>
        /// <returns>An ILoaderClient object that can be used for software loading.</returns>
        public ILoaderClient CreateRecoveryLoaderClient(object token, ILoaderClientEventHandler clientEventHandler)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            // Uses the last physical device rather than InternalDevice, which may be the cached
            // one, and always passes true as the bricked flag. Throws ErrorDeviceDisconnected when
            // no physical instance was ever attached.
            IDeviceInternal physicalDevice = PhysicalDevice;
            if (physicalDevice == null)
            {
                throw new DeviceConnectionException("No saved physical device instance", DeviceConnectionErrorCode.ErrorDeviceDisconnected);
            }
            return physicalDevice.CreateLoaderClient(validator, clientEventHandler, true);
        }

        /// <summary>
        /// Validates that the device is connected for use with loading software.
        /// </summary>
        /// <param name="loaderClient">The ILoaderClient controlling the device.</param>
        public bool ValidateDeviceAccess(object token, ILoaderClient loaderClient)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return (InternalDevice.ValidateDeviceAccess(validator, loaderClient));
        }

        /// <summary>
        /// Creates a loader UI.  This UI will allow the user to cancel the active activity associated with this UI.
        /// </summary>
        /// <returns>An ILoaderClient object that can be used for software loading.</returns>
        public IAlxLoader CreateAlxLoader(object token, IAlxLoaderEventHandler clientEventHandler)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return (InternalDevice.CreateAlxLoader(validator, clientEventHandler));
        }
        #endregion // IDevice interface implementation


        /// <summary>
        /// Performs a security wipe on the device.
        /// </summary>
        public bool SecurityWipeDevice(object token)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return InternalDevice.SecurityWipeDevice(validator);
        }

        /// <summary>
        /// Determine if device supports various config APIs.
        /// </summary>
        public IDeviceServiceCapabilities Capabilities
        {
            get
            {
                return InternalDevice.Capabilities;
            }
        }


        /// <summary>
        /// Gets the configuration service object.
        /// </summary>
        /// <param name="token">The authentication token.</param>
        /// <returns>The configuration service object.</returns>
        public IConfigurationService GetConfigurationService(object token)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return InternalDevice.ConfigurationService(validator);
        }

        /// <summary>
        /// Gets the device's state lock.
        /// </summary>
        internal object StateLock
        {
            // The same object that State, InternalDevice and the connection code lock on. Callers
            // that hold it block state changes.
            get
            {
                return _lockDeviceState;
            }
        }

        /// <summary>
        /// Gets control of automatically mounting volumes. Is acquisitive, and is disposed upon release of the device.
        /// Called to sync with Explorer: explorer would not be allowed to change the actual mounting state while a device
        /// is in communication.
        /// </summary>
        internal void AcquireVolumeMountControl()
        {
            InternalAcquireVolumeMountControl(false);
        }

        private void InternalAcquireVolumeMountControl(bool isPrivate)
        {
            LogService.Logger.InfoFormat("[{0}] [InternalAcquireVolumeMountControl]. Pvt: {1}", this, isPrivate);

            lock (_autoMounterCookieManager.Sync)
            {
                // Any existing acquisition, private or not, satisfies a new request, and the level
                // recorded stays that of the first one.
                if (_autoMounterCookieManager.isAcquired == true)
                {
                    // Already acquired at appropriate level, so no further action is necessary
                    LogService.Logger.InfoFormat("[{0}] [InternalAcquireVolumeMountControl] VolumeAutoMounterController control already acquired. State. Pvt: {1}", this, _autoMounterCookieManager.isPrivate);
                    return;
                }

                try
                {
                    int cookie = 0;

                    // A cookie of 0 means not acquired. If FilterDevice returns 0, the state stays
                    // unacquired and a later call tries again. If FilterDevice throws, the
                    // exception is logged and the state also stays unacquired.
                    VolumeAutoMounterController.FilterDevice(InternalDevice, out cookie);

                    // If we've reached here, no exception. A valid cookie was returned.
                    _autoMounterCookieManager.SetCookie(cookie, isPrivate);
                }
                catch (Exception ex)
                {
                    LogService.Logger.Error(String.Format("[{0}] [InternalAcquireVolumeMountControl] VolumeAutoMounterController FilterDevice Error. ", this), ex);
                }
            }
        } // InternalAcquireVolumeMountControl()

        /// <summary>
        /// Releases control of automatic volume mounting.
        /// </summary>
        internal void ReleaseVolumeMountControl()
        {
            InternalReleaseVolumeMountControl(false);
        }

        private void InternalReleaseVolumeMountControl(bool isPrivate)
        {
            LogService.Logger.InfoFormat("[{0}] [InternalReleaseVolumeMountControl]. Pvt: {1}", this, isPrivate);

            lock (_autoMounterCookieManager.Sync)
            {
                // Releases only at the level that acquired. For example, a public acquire followed
                // by the private release in Disconnect leaves the filter in place.
                if ((_autoMounterCookieManager.isAcquired == false) || (_autoMounterCookieManager.isPrivate != isPrivate))
                {
                    LogService.Logger.InfoFormat("[{0}] [InternalReleaseVolumeMountControl] VolumeAutoMounterController RemoveFilter.   Invalid State. Acquired: {1} Pvt: {2}", this, _autoMounterCookieManager.isAcquired, _autoMounterCookieManager.isPrivate);
                    // There is an issue with the last cookie state
                    return;
                }

                try
                {
                    // We should be acquired at this level, and we can safely release it now
                    VolumeAutoMounterController.RemoveFilter(_autoMounterCookieManager.Cookie);
                    // Cleared only after RemoveFilter has succeeded. If it throws, the cookie
                    // stays and a later release at the same level tries again.
                    _autoMounterCookieManager.Reset();
                }
                catch (Exception ex)
                {
                    LogService.Logger.Error(String.Format("[{0}] [InternalReleaseVolumeMountControl] VolumeAutoMounterController RemoveFilter Error.", this), ex);
                }
            }
        } // InternalReleaseVolumeMountControl()

        /// <summary>
        /// Request device be opened. (login)
        /// </summary>
        public void RequestConnection(bool login, DeviceConnectionResultDelegate resultDelegate)
        {            
            // Precondition errors are not thrown here. They are recorded and reported by the
            // queued work, so resultDelegate always runs on the drainer thread, in queue order.
            lock (_lockDeviceState)
            {
                DeviceConnectionException dce = null;

                if (!IsAttached)
                {
                    LogService.Logger.ErrorFormat("[{0}] Device not attached.", this);
                    dce = new DeviceConnectionException("Device detached", DeviceConnectionErrorCode.ErrorDeviceDisconnected);
                }
                else if (State != DeviceState.NotConnected)
                {
                    LogService.Logger.ErrorFormat("[{0}] Device not offline. State: {1}", this, State);
                    dce = new DeviceConnectionException("Invalid device state", DeviceConnectionErrorCode.ErrorDeviceState);
                }
                else
                {
                    // GetServices marks a connection in progress. The work below checks that
                    // nothing has moved the state off it before finishing.
                    State = DeviceState.GetServices;
                    IsBricked = false;
                }

                // Priority 1, no expiry and no expiry handler.
                QueueDeviceWork(string.Format("[{0}] RequestConnection", this),
                    1, -1, null,
                    () =>
                    {
                        if (dce != null)
                        {
                            LogService.Logger.Error(String.Format("[{0}] RequestConnection. Error occured requesting device.", this), dce);
                            resultDelegate(this, dce);
                            return;
                        }

                        // Unknown hardware is refused before any device traffic.
                        if (!Characteristics.IsKnownDevice)
                        {
                            dce = new DeviceConnectionException("Characteristics update required", DeviceConnectionErrorCode.ErrorDeviceTransport);
                        }
                        else if (RegistryManager.IsReleaseBuild() && DeviceSupported == false)
                        {                           
                            // An unsupported device is refused only in release builds. A minimum
                            // desktop version at or above this fixed version yields
                            // DesktopUpdateRequired; a lower one yields DesktopUpdateAvailable.
                            VersionInfo desktopUpdateAvailableVersion = new VersionInfo ("10.0.0.0");                                      
                            if (Characteristics.MinimumDesktopVersion >= desktopUpdateAvailableVersion)
                            {
                                // Update to the latest desktop version
                                dce = new DeviceConnectionException("Desktop update required",DeviceConnectionErrorCode.ErrorDeviceDesktopUpdateRequired);
                            }
                            else
                            {
                                // Update to desktop version when it becomes available
                                dce = new DeviceConnectionException("Desktop update required", DeviceConnectionErrorCode.ErrorDeviceDesktopUpdateAvailable);
                            }
                        }
                        else
                        {
                            // Taken at the private level; only the private release queued by
                            // Disconnect undoes it.
                            InternalAcquireVolumeMountControl(true);

                            DateTime timeStart = DateTime.Now;
                            // Loops while dce holds ErrorDeviceRequestDenied, sleeping 2 seconds
                            // per pass. It stops once more than 60 seconds have passed since the
                            // first try, which allows about 31 attempts. Any other error code
                            // leaves the loop at once.
                            while (true)
                            {
                                try
                                {
                                    dce = null;
                                    RetrieveDeviceProperties();
                                }
                                catch (Exception ex)
                                {
                                    LogService.Logger.Error(String.Format("[{0}] Login-RetrieveDeviceProperties failed.", this), ex);

                                    // Failures that are not DeviceConnectionException become
                                    // ErrorDeviceUnknown. A DeviceConnectionException raised after
                                    // the device detached is recoded as ErrorDeviceDisconnected,
                                    // keeping its message, so callers see the detach rather than
                                    // the transport error.
                                    dce = ex as DeviceConnectionException;
                                    if (dce == null)
                                    {
                                        dce = new DeviceConnectionException("DeviceManager Error", DeviceConnectionErrorCode.ErrorDeviceUnknown);
                                    }
                                    else
                                    {
                                        if (IsAttached == false)
                                        {
                                            if (dce.ErrorCode != DeviceConnectionErrorCode.ErrorDeviceDisconnected)
                                            {
                                                dce = new DeviceConnectionException(dce.Message, DeviceConnectionErrorCode.ErrorDeviceDisconnected);
                                            }
                                        }
                                    }
                                }

                                if (dce == null || dce.ErrorCode != DeviceConnectionErrorCode.ErrorDeviceRequestDenied)
                                {
                                    break;
                                }

                                DateTime timeCheck = DateTime.Now;
                                TimeSpan diff = timeCheck.Subtract(timeStart);
                                if (diff.TotalSeconds > 60)
                                {
                                    break;
                                }

                                Thread.Sleep(2000);
                            }

                            if (dce != null)
                            {
                                // If we failed our login, but the device is still in the session, it is bricked.                                
                                IsBricked = true;
                            }
                            else
                            {
                                // Set only after a successful property retrieval and never cleared
                                // here.
                                _isInitialized = true;

                                if (login)
                                {
                                    List<DeviceLoginHandler> handlers = DeviceManager.LoginHandlers;

                                    // Each handler gets its own token and validator for the
                                    // duration of OnAcquired, and both are revoked before the next
                                    // handler runs. The handlers themselves run outside the state
                                    // lock.
                                    foreach (DeviceLoginHandler handler in handlers)
                                    {
                                        lock (_lockDeviceState)
                                        {
                                            if (!IsAttached)
                                            {
                                                LogService.Logger.ErrorFormat("[{0}] Login-Device not attached.", this);
                                                dce = new DeviceConnectionException("Device detached", DeviceConnectionErrorCode.ErrorDeviceDisconnected);
                                                // This break leaves the foreach, not just the lock.
                                                // The remaining handlers are skipped and dce reports
                                                // the detach.
                                                break;
                                            }

                                            if (State != DeviceState.GetServices)
                                            {
                                                LogService.Logger.InfoFormat("[{0}] Login-Device login state changed.", this);
                                                dce = new DeviceConnectionException("Device state invalid", DeviceConnectionErrorCode.ErrorDeviceState);
                                                break;
                                            }

                                            if (!TransportSupported(handler.Transport))
                                            {
                                                LogService.Logger.InfoFormat("[{0}] Login-Requested transport not supported by device. Client: {1} Transport: {2}", this, handler.Client.Name, handler.Transport);
                                                // Skips only this handler; the others still run.
                                                continue;
                                            }
                                        }

                                        TokenDeviceAccess = new object();
                                        _deviceServiceValidator = new DeviceServiceValidator();
                                        try
                                        {
                                            LogService.Logger.InfoFormat("[{0}] Login-Starting Login Handler. Client: {1}", this, handler.Client.Name);
                                            handler.OnAcquired(this, TokenDeviceAccess, DeviceAcquireResult.Success);
                                            LogService.Logger.InfoFormat("[{0}] Login-Finished Login Handler. Client: {1}", this, handler.Client.Name);
                                        }
                                        catch (Exception ex)
                                        {
                                            LogService.Logger.Error(String.Format("[{0}] Login-Login handler Exception. Client: {1}", this, handler.Client.Name), ex);
                                            // Reported through resultDelegate; the remaining
                                            // handlers are skipped.
                                            dce = new DeviceConnectionException("Login handler error", DeviceConnectionErrorCode.ErrorDeviceUnknown);
                                        }

                                        TokenDeviceAccess = null;
                                        _deviceServiceValidator.Invalidate();
                                        _deviceServiceValidator = null;

                                        if (dce != null)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        lock (_lockDeviceState)
                        {
                            // A run that succeeded still fails if the state moved off GetServices
                            // meanwhile, for example through Disconnect. A detach takes precedence
                            // in the error code.
                            if ((dce == null) && (State != DeviceState.GetServices))
                            {
                                LogService.Logger.ErrorFormat("[{0}] Device not connecting. State: {1}", this, State);
                                if (!IsAttached)
                                {
                                    dce = new DeviceConnectionException("Device Detached", DeviceConnectionErrorCode.ErrorDeviceDisconnected);
                                }
                                else
                                {
                                    dce = new DeviceConnectionException("Invalid device state", DeviceConnectionErrorCode.ErrorDeviceState);
                                }
                            }

                            if (dce == null)
                            {
                                // login picks Login, otherwise NotInterrupted; both count as
                                // connected.
                                State = login ? DeviceState.Login : DeviceState.NotInterrupted;
                            }

                            // A failed connection still in GetServices is rolled back to
                            // NotConnected, so a later RequestConnection passes its state check.
                            if (State == DeviceState.GetServices)
                            {
                                State = DeviceState.NotConnected;
                            }
                        }                       

                        // Called outside the state lock, once per request, with null on success.
                        resultDelegate(this, dce);
                    });                
            }
        }

        /// <summary>
        /// Synchronously connect device.
        /// </summary>
        public void Connect(bool login)
        {
            // Blocks until the RequestConnection work has run. This must not be called from work
            // running on the drainer thread, because the connection work would be queued behind
            // the caller and never start.
            ManualResetEvent eventDeviceConnection = new ManualResetEvent(false);
            DeviceConnectionException dce = null;

            RequestConnection(login, 
                delegate(IDevice device, DeviceConnectionException ex) { dce = ex; eventDeviceConnection.Set(); });

            eventDeviceConnection.WaitOne();

            if (dce != null)
            {
                // Rethrows the exception that was built on the drainer thread.
                throw dce;
            }
        }

        /// <summary>
        /// Request device be closed.
        /// </summary>
        internal void Disconnect()
        {            
            // Sets NotConnected immediately. The mount-control release is queued, so it happens
            // after work already pending, including a connection in progress.
            lock (_lockDeviceState)
            {
                LogService.Logger.InfoFormat("[{0}] RequestDisconnect device. State: {1}", this, State);

                if (State == DeviceState.NotConnected)
                {
                    return; // Already Disconnected
                }

                State = DeviceState.NotConnected;

                QueueDeviceWork("Release Volume Mount Control", 1, -1, null,
                    () => 
                {
                    // Releases only the private-level control taken by RequestConnection; an
                    // acquisition at the public level is left in place.
                    InternalReleaseVolumeMountControl(true);
                });
            }            
        }

        /// <summary>
        /// Blocks until the drainer empties the queue. It returns at once when nothing is queued,
        /// since the event starts signalled.
        /// </summary>
        internal void WaitDeviceWorkComplete()
        {
            LogService.Logger.InfoFormat("[{0}] WaitDeviceWorkComplete-Started", this);
            _eventAcquireQueueEmpty.WaitOne();
            LogService.Logger.InfoFormat("[{0}] WaitDeviceWorkComplete-Complete", this);
        }

        /// <summary>
        /// Requests exclusive device access. Callback completed when device available.
        /// </summary>
        /// <param name="client">Device client object.</param>        
        /// <param name="transport">Transport type for this request.</param>       
        /// <returns>Device request result</returns>
        internal DeviceAcquireResult AcquireDevice(IDeviceClient client, TransportType transport,
            DeviceAcquiredCompleteDelegate onDeviceAcquired)
        {
            // Priority 0 and timeout -1, so the request never expires.
            return InternalAcquireDeviceRequest(null, client, 0, -1, transport, onDeviceAcquired);
        }

        internal DeviceAcquireResult AcquireDeviceOffline(IDeviceClient client, TransportType transport,
            DeviceAcquiredCompleteDelegate onDeviceAcquired)
        {
            return InternalAcquireDeviceRequest(false, client, 0, -1, transport, onDeviceAcquired);
        }

        public DeviceAcquireResult AcquireDeviceRequest(IDeviceClient client, int priority, int timeout, TransportType transport,
            DeviceAcquiredCompleteDelegate onDeviceAcquired)
        {
            return InternalAcquireDeviceRequest(true, client, priority, timeout, transport, onDeviceAcquired);
        }

        /// <summary>
        /// isOnline null accepts either connection state (AcquireDevice), false requires a
        /// disconnected device (AcquireDeviceOffline), and true requires a connected one
        /// (AcquireDeviceRequest). Success here only means the request was queued; the real outcome
        /// arrives through onDeviceAcquired on the drainer thread.
        /// </summary>
        public DeviceAcquireResult InternalAcquireDeviceRequest(bool? isOnline, IDeviceClient client, int priority, int timeout, TransportType transport,
            DeviceAcquiredCompleteDelegate onDeviceAcquired)
        {
            LogService.Logger.DebugFormat("[{0}] InternalAcquireDeviceRequest Device requested. Online: {1} Client: {2} Priority: {3} Transport: {4}", this, isOnline, client.Name, priority, transport);

            lock (_lockDeviceState)
            {
                // A bricked or image-reload-only device skips the attached and transport checks,
                // so recovery loading can still acquire it.
                if (IsBricked || IsImageReloadOnlyPeripheral || InternalDevice.Attached)
                {
                    // No device issues currently detected
                }
                else
                {
                    LogService.Logger.ErrorFormat("[{0}] InternalAcquireDeviceRequest device transport not attached.  Client: {1} ", this, client.Name);
                    return DeviceAcquireResult.ErrorDeviceTransportNotAttached;
                }

                if (IsBricked || IsImageReloadOnlyPeripheral || InternalDevice.TransportSupported(transport))
                {
                    // No device issues currently detected
                }
                else
                {
                    LogService.Logger.ErrorFormat("[{0}] InternalAcquireDeviceRequest device transport not supported.  Client: {1} Transport: {2}", this, client.Name, transport);
                    return DeviceAcquireResult.ErrorDeviceTransportNotSupported;
                }

                // IsConnected counts Login and NotInterrupted. GetServices, the state during a
                // connection, counts as not connected.
                if (isOnline != null && isOnline != IsConnected)
                {
                    LogService.Logger.ErrorFormat("[{0}] InternalAcquireDeviceRequest device not in requested online state.  Client: {1}", this, client.Name);
                    return DeviceAcquireResult.ErrorDeviceRequestIncompatGoOnlineState;
                }
            }

            // Captured after the checks and outside the state lock; HandleDeviceRequest compares
            // the state against this value.
            bool deviceOnlineState = IsConnected;

            // Runs when the request expires before it has started. The client receives a null
            // token with ErrorDeviceTimeout, and an exception from its callback is logged and
            // swallowed.
            SynchronizedQueueExpire<DeviceRequest>.HandleExpired onExpired =
                (DeviceRequest item) =>
                    {
                        LogService.Logger.ErrorFormat("[{0}] DeviceRequest Timeout. Client: {1} ", this, client.Name);

                        try
                        {
                            onDeviceAcquired(this, null, DeviceAcquireResult.ErrorDeviceTimeout);
                        }
                        catch(Exception ex)
                        {
                            LogService.Logger.ErrorFormat("[{0}] DeviceRequest Timeout Exception. Client: {1}", this, client.Name);
                            LogService.Logger.Error(String.Format("[{0}] DeviceRequest DeviceRequest Timeout Exception.", this), ex);
                        }
                    };

            QueueDeviceWork(String.Format("[{0}] Work AcquireDeviceRequest. Client: {1}", this, client.Name), priority, timeout, onExpired,
                () =>
                    {
                        HandleDeviceRequest(deviceOnlineState, client, transport, onDeviceAcquired);
                    });

            return DeviceAcquireResult.Success;
        }

        private void QueueDeviceWork(string description, int priority, int timeout, SynchronizedQueueExpire<DeviceRequest>.HandleExpired onExpired,
            Action work)
        {
            DeviceRequest request = new DeviceRequest(
                description, priority, timeout, onExpired, 
                work);

            lock(_deviceRequestQueue)
            {
                // Reset before enqueuing, so a waiter on the empty event never sees it signalled
                // while this request is pending.
                if (_deviceRequestQueue.Count == 0)
                {
                    _eventAcquireQueueEmpty.Reset();
                }
                _deviceRequestQueue.Enqueue(request);

                // Count is 1 only when the queue was empty before this enqueue. The running
                // drainer keeps its current request queued, so an empty queue means no drainer is
                // running. Exactly one thread is started for each change from empty to non-empty.
                if (_deviceRequestQueue.Count == 1)
                {
                    // Spawn off the device work queue thread
                    Task t = new Task("DeviceWorkThread");
                    t.ExceptionDelegate = 
                        delegate(Exception ex)
                        {
                            // this would mean that something its wrong and whatever happend escaped normal cleanup.
                            return true;
                        };

                    t.AddOperation(
                        new Operation(() =>
                                          {
                                              DeviceWorkThread();
                                          }));
                    t.RunOnThreadPool();
                    // Registered with the task manager so Dispose can close it.
                    _taskManager.Add(t);
                }
            }
        }

        internal class DeviceRequest : IComparable<DeviceRequest>, SynchronizedQueueExpire<DeviceRequest>.IExpire
        {
            public DeviceRequest(string description, int priority, int timeoutMilliseconds,
                SynchronizedQueueExpire<DeviceRequest>.HandleExpired onExpired, Action work)
            {
                Priority = priority;
                // Only -1 means no expiry. Any other value is added to the construction time, so
                // 30000 expires 30 seconds after queueing, whatever is queued ahead of it.
                if (timeoutMilliseconds == -1)
                {
                    ExpireDate = null;
                }
                else
                {
                    ExpireDate = DateTime.Now.AddMilliseconds(timeoutMilliseconds);
                }
                OnExpired = onExpired;
                Work = work;
                Description = description;
            }

            public String Description { get; private set; }

            public int Priority { get; private set; }

            public DateTime? ExpireDate { get; private set; }

            public SynchronizedQueueExpire<DeviceRequest>.HandleExpired OnExpired { get; private set; }

            public Action Work { get; private set; }

            /// <summary>
            /// Orders by Priority alone. Requests of equal priority compare as 0, so description,
            /// expiry and queueing time play no part.
            /// </summary>
            public int CompareTo(DeviceRequest other)
            {
                if (Priority < other.Priority)
                {
                    return -1;
                }
                if (Priority == other.Priority)
                {
                    return 0;
                }
                return 1;
            }
        }

        /// <summary>
        /// Drains the request queue on one pool thread. A request stays in the queue while its Work
        /// runs and is removed only on the next pass, so Count stays non-zero during execution;
        /// that keeps QueueDeviceWork from starting a second drainer and keeps IsBusy true until
        /// the work returns.
        /// </summary>
        private void DeviceWorkThread()
        {
            // When the queue empties, a new request can arrive after this thread has released the
            // queue lock but before it has turned batch mode off. That enqueue starts another
            // drainer, and this lock makes the new one wait until this one has finished.
            lock (_lockWorkThread)
            {
                // Batch mode covers the whole drain, from the first request until the queue is
                // empty, not each request separately.
                InternalDevice.EnableBatchOperationMode(true);

                DeviceRequest request = null;

                while (true)
                {
                    lock (_deviceRequestQueue)
                    {
                        if (request != null)
                        {
                            _deviceRequestQueue.Remove(request);
                        }

                        if (_deviceRequestQueue.Count == 0)
                        {
                            LogService.Logger.DebugFormat("[{0}] Device request queue empty", this);
                            // Set under the queue lock in the same step that sees Count 0, so
                            // WaitDeviceWorkComplete cannot wake while a request is still pending.
                            _eventAcquireQueueEmpty.Set();
                            break;
                        }

                        request = _deviceRequestQueue.Peek();
                    }
                    
                    // Runs outside the queue lock so the work can itself queue more requests.
                    // Those run later on this same thread.
                    try
                    {
                        request.Work();
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.Error(String.Format("[{0}] Device request failed. {1}", this, request.Description), ex);
                    }
                }

                InternalDevice.EnableBatchOperationMode(false);
            }
        }

        /// <summary>
        /// Runs on the drainer thread. The client gets a fresh token and validator even when result
        /// is an error, and it always hears the outcome through onDeviceAcquired. The token is
        /// valid only until that callback returns.
        /// </summary>
        private void HandleDeviceRequest(bool isOnline, IDeviceClient client, TransportType transport,
            DeviceAcquiredCompleteDelegate onDeviceAcquired)
        {
            DeviceAcquireResult result = DeviceAcquireResult.Success;

            //Since we are handling this request at this point, mark our machine busy so sleep does not occur
            NativeMethods.SetThreadExecutionState(NativeMethods.EXECUTION_STATE.ES_SYSTEM_REQUIRED |
                                                  NativeMethods.EXECUTION_STATE.ES_CONTINUOUS);

            lock (_lockDeviceState)
            {
                if (!IsBricked && !IsImageReloadOnlyPeripheral && !InternalDevice.Attached)
                {
                    LogService.Logger.ErrorFormat("[{0}] HandleDeviceRequest device transport not attached.  Client: {1} ", this, client.Name);
                    result = DeviceAcquireResult.ErrorDeviceTransportNotAttached;
                }
                else if (!IsBricked && !IsImageReloadOnlyPeripheral && !InternalDevice.TransportSupported(transport))
                {
                    LogService.Logger.ErrorFormat("[{0}] HandleDeviceRequest device transport not supported.  Client: {1} Transport: {2}", this, client.Name, transport);
                    result = DeviceAcquireResult.ErrorDeviceTransportNotSupported;
                }
                else if (isOnline != IsConnected)
                {
                    LogService.Logger.ErrorFormat("[{0}] HandleDeviceRequest device not in requested online state.  Client: {1}", this, client.Name);

                    result = DeviceAcquireResult.ErrorDeviceRequestIncompatGoOnlineState;
                }

                // Replaces any previous token, so services obtained under an earlier acquisition
                // fail CheckTokenDeviceAccess from here on.
                TokenDeviceAccess = new object();
                _deviceServiceValidator = new DeviceServiceValidator();
                // Lets the internal device tag its operations with the acquiring client; cleared
                // again on release.
                InternalDevice.OperationContextStringProvider = new DeviceOperationContextStringProvider(client);

                LogService.Logger.InfoFormat("[{0}] HandleDeviceRequest OnAcquired. Client: {1} Token: {2} Result: {3}", this, client.Name, TokenDeviceAccess, result);
            }

            try
            {
                onDeviceAcquired(this, TokenDeviceAccess, result);
            }
            catch (Exception ex)
            {
                LogService.Logger.ErrorFormat("[{0}] HandleDeviceRequest DeviceRequest Exception. Client: {1}", this, client.Name);
                LogService.Logger.Error(String.Format("[{0}] HandleDeviceRequest DeviceRequest Exception.", this), ex);
                throw;
            }
            finally
            {
                lock (_lockDeviceState)
                {
                    // ES_CONTINUOUS alone clears the system-required flag set at the start of the
                    // request, letting the machine sleep again.
                    NativeMethods.SetThreadExecutionState(NativeMethods.EXECUTION_STATE.ES_CONTINUOUS);

                    LogService.Logger.InfoFormat("[{0}] HandleDeviceRequest DeviceRequest complete. Client: {1}", this, client.Name);

                    // Invalidated before the token is cleared, so services handed out during this
                    // acquisition see their validator go invalid.
                    _deviceServiceValidator.Invalidate();	
                    TokenDeviceAccess = null;
                    _deviceServiceValidator = null;
                    InternalDevice.OperationContextStringProvider = null;
                }
            }
        }

        /// <summary>
        /// A null isOnline accepts the device in either online state.
        /// </summary>
        internal void HandleDeviceRequest(bool? isOnline, IDeviceClient client, TransportType transport,
            DeviceAcquiredCompleteDelegate onDeviceAcquired)
        {
            HandleDeviceRequest(isOnline ?? IsConnected, client, transport, onDeviceAcquired);
        }

        /// <summary>
        /// Asks the device to mount its volumes again (with force, after removing them first); the
        /// volume events report the outcome. False when the device is not attached.
        /// </summary>
        internal bool RequestVolumeRemount(bool force)
        {
            if (!InternalDevice.Attached)
            {
                return false;
            }

            if (force)
            {
                InternalDevice.RemoveVolumes();
            }
            InternalDevice.UpdateVolumes();
            return true;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // The Uid captured at construction; it does not follow later UpdateInternalDevice
            // calls. Every log line uses it as its prefix.
            return _deviceId;
        }

        /// <summary>
        /// Holds the auto-mounter cookie, and all access goes through Sync. A cookie of 0 means not
        /// acquired.
        /// </summary>
        class AutoMounterCookieManager
        {
            int _cookie;
            bool _isPrivate;
            object _syncObj;

            public AutoMounterCookieManager()
            {
                _cookie = 0;
                _isPrivate = false;
                _syncObj = new object();
            }

            public bool isAcquired
            {
                get { return _cookie != 0; }
            }

            public bool isPrivate
            {
                get { return _isPrivate; }
            }

            public int Cookie
            {
                get { return _cookie; }
            }

            public void SetCookie(int cookie, bool setPrivate)
            {
                _cookie = cookie;
                _isPrivate = setPrivate;
            }

            /// <summary>
            /// Clears only the cookie. isPrivate keeps its old value, but it matters only while a
            /// cookie is held.
            /// </summary>
            public void Reset()
            {
                _cookie = 0;
            }

            public object Sync
            {
                get { return _syncObj; }
            }
        }

        internal class DeviceLoginHandler : IComparable<DeviceLoginHandler>
        {
            private int _priority;

            public DeviceLoginHandler(IDeviceClient client, int priority, TransportType transport, DeviceAcquiredCompleteDelegate onAcquiredDelegate)
            {
                Client = client;
                Transport = transport;
                OnAcquired = onAcquiredDelegate;
                _priority = priority;
            }

            public IDeviceClient Client { get; private set; }

            public TransportType Transport { get; private set; }

            public DeviceAcquiredCompleteDelegate OnAcquired { get; private set; }

            /// <summary>
            /// Same ordering rule as DeviceRequest: by priority only, and equal priorities compare
            /// as 0.
            /// </summary>
            public int CompareTo(DeviceLoginHandler other)
            {
                if (_priority < other._priority)
                {
                    return -1;
                }
                if (_priority == other._priority)
                {
                    return 0;
                }
                return 1;
            }
        }

        /// <summary>
        /// Lives exactly as long as one acquisition: it is created with the token and invalidated
        /// when the token is revoked.
        /// </summary>
        class DeviceServiceValidator : IDeviceServiceValidator       
        {
            private int _isValid;                

            public DeviceServiceValidator()
            {                
                _isValid = 1;
            }

            public bool IsValid
            {
                get { return System.Threading.Interlocked.CompareExchange(ref _isValid, _isValid, 1) == 1; }
            }

            public event EventHandler ServiceInvalidatedEvent;

            /// <summary>
            /// Subscribers are notified while IsValid is still true; it turns false only
            /// afterwards.
            /// </summary>
            public void Invalidate()
            {              
                if (ServiceInvalidatedEvent != null)
                {
                    ServiceInvalidatedEvent(this, null);
                }               

                System.Threading.Interlocked.Exchange(ref _isValid, 0);                                
            }
        }

        #region Members the callers use

        /// <summary>
        /// The PIN as the internal device writes it.
        /// </summary>
        public string sPIN
        {
            get { return InternalDevice.sPin; }
        }

        /// <summary>
        /// A tablet runs QNX; for other device classes the default of the characteristics applies.
        /// </summary>
        public DeviceOsType OsType
        {
            get { return DeviceClass == DeviceClassType.PlaybookTablet ? DeviceOsType.Qnx : (DeviceOsType)SoftwareSettingsDefaults.DefaultOsType; }
        }

        public DeviceFormFactor FormFactor
        {
            get { return DeviceClass == DeviceClassType.PlaybookTablet ? DeviceFormFactor.Tablet : (DeviceFormFactor)HardwareSettingDefaults.DefaultFormFactor; }
        }

        /// <summary>
        /// Read from the device status, so null while the device is not attached.
        /// </summary>
        public uint? BatteryLevel
        {
            get { return IsAttached ? InternalDevice.DeviceStatus.BatteryLevel : (uint?)null; }
        }

        /// <summary>
        /// Restrictions are reported by tablet agents only; this device has none.
        /// </summary>
        public bool IsBackupRestoreDisallowed
        {
            get { return false; }
        }

        public bool IsComputerAccessDisallowed
        {
            get { return false; }
        }

        /// <summary>
        /// This device reports no media card id.
        /// </summary>
        public long? SdCardId
        {
            get { return null; }
        }

        public event EventHandler FriendlyNameChangeSaved;

        /// <summary>
        /// Writes the current FriendlyName to the registry and tells the listeners it was saved.
        /// </summary>
        public System.Windows.Input.ICommand FriendlyNameChangedCommand
        {
            get
            {
                return new CommandBase(p =>
                {
                    saveFriendlyNameToRegistry(FriendlyName);
                    Torrora.Common.Utilities.Events.Eventer.Raise(this, FriendlyNameChangeSaved);
                });
            }
        }

        public CalneVio.Services.Common.Scheduler.IWorkScheduler WorkScheduler
        {
            get { return _workScheduler; }
        }

        public IDeviceWorkItemFactory WorkFactory
        {
            get { return _workFactory; }
        }

        /// <summary>
        /// Only tablets have a metadata channel; other devices have none.
        /// </summary>
        public CalneVio.Services.Device.HttpControlChannel.MetadataCgiClient MetadataClient
        {
            get
            {
                var tablet = InternalDevice as CalneVio.Services.QNXDevice.QNXDeviceInternal;
                return tablet != null ? tablet.MetadataClient : null;
            }
        }

        public TargetDeviceInformation GetTargetDeviceInfo(object token)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            TargetDeviceInformation td = new TargetDeviceInformation();
            td.Pin = PIN;
            td.Guid = GUID;
            td.HardwareID = HardwareID ?? 0;
            td.VendorID = VendorID ?? 0;
            td.PlatformVersion = PlatformVersion;
            td.GallaViaVersion = GallaViaAppsVersion;
            td.IMEI = IMEI;
            td.BoardSerialNumber = BoardSerialNumber;
            td.BundleVersion = BundleVersion;
            td.DisplayLocale = DisplayLocale;
            td.LegalLocale = LegalLocale;
            td.IsBricked = IsBricked;
            return td;
        }

        /// <summary>
        /// The load type does not apply: the agent reads its information as it needs.
        /// </summary>
        public IHandheldAgentService GetHandheldAgentService(object token, HandheldAgentLoadType type)
        {
            return GetHandheldAgentService(token);
        }

        /// <summary>
        /// Verifies device access. Only tablets have a data sync channel; always returns null.
        /// </summary>
        public CalneVio.Services.Device.DataChannel.IDataSyncChannel GetDataSyncChannel(object token)
        {
            IDeviceServiceValidator validator = null;
            CheckTokenDeviceAccess(token, ref validator);

            return null;
        }

        /// <summary>
        /// This device gives no reboot service, so rebootService is left as it is.
        /// </summary>
        public bool SecurityWipeDevice(object token, ref CalneVio.Services.Device.DeviceReboot.IDeviceRebootService rebootService)
        {
            return SecurityWipeDevice(token);
        }

        #endregion

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// The empty delegate means PropertyChanged is never null, so OnPropertyChanged needs no
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {                        
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;
            }
        }
        #endregion INotifyPropertyChanged implementation
    }    
}
