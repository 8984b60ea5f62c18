using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Prism.Regions;
using log4net.Core;
using Microsoft.Practices.Unity;
using CalneVio.Common;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.Organizer.ViewModel;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.Services.Common;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Logging;
using CalneVio.Common.Commands;
using CalneVio.Common.ViewModel;

namespace CalneVio.DataSync.Organizer.Model
{
    /// <summary>
    /// Owns the sync engine and the table of connected handheld devices. It gives out one engine
    /// token at a time and raises IsSyncEngineBusy while a token is held.
    /// </summary>
    public class PimSynchApplicationManager : INotifyPropertyChanged
    {
        private bool _isSyncEngineBusy;

        /// <summary>
        /// Keyed by the device instance, so a device counts as known only while the same IDevice
        /// object is handed back in later updates.
        /// </summary>
        private readonly Dictionary<IDevice, PimSyncDeviceManagerModel> m_connectedDevices;

        public PimSynchApplicationManager(IUnityContainer unityContainer, IRegionManager regionManager)
        {
            UnityContainer = unityContainer;
            RegionManager = regionManager;

            // Initialize sync engine
            Engine = SynchEngine.InitializeSynchEngine(OrganizerDataFolderUtility.GetDataFolderPath());
            m_connectedDevices = new Dictionary<IDevice, PimSyncDeviceManagerModel>();

            // Subscribing happens before logging setup. The logging work is queued on the
            // dispatcher and runs later in any case.
            SubscribeToEvents();
            InitializeSyncLogging();
        }

        /// <summary>
        /// Initializes the SyncEngine log level and writes the organizer options.
        /// </summary>
        private void InitializeSyncLogging()
        {
            // Queued with BeginInvoke and not run inline, so it runs after the constructor
            // returns. A failure here is logged and does not stop construction.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    Engine.LogLevel = SynchLogLevel.Debug;
                    Engine.WriteOrganizerOptions();
                }
                catch (Exception ex)
                {
                    LogService.Logger.Error("Failed to initialize SyncEngine logging level", ex);
                }
            }));
        }

        private void SubscribeToEvents()
        {
            // Initialize the localization language programmatically, rather than allowing the binding 
            // through the XAML do the job. This is because there are times when we don't have an 
            // object to bind against, such as from a different thread.
            Resources.Language.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            // on each device connection, check if the device supports what we need then create
            // our device class for each connected device
            InternalCommands.ApplicationExit.RegisterCommand(new CommandBase(Uninitialize));

            // Removing a device takes the engine token first. If another device holds the token,
            // AcquireSyncEngineToken returns null and ForgetDevice receives that null.
            InternalCommands.ForgetDeviceCommand.RegisterCommand(new CommandBase(d =>
            {
                var device = d as IDevice;
                if (device != null)
                {
                    // Ignore standalone games devices with no data sync feature
                    if (device.OsType == DeviceOsType.GallaviaTablet || device.FormFactor == DeviceFormFactor.StandaloneGamesDevice)
                    {
                        return;
                    }

                    if (m_connectedDevices.ContainsKey(device))
                    {
                        using (var token = AcquireSyncEngineToken(device))
                        {
                            // ForgetDevice runs while the token is held. The entry is removed only
                            // after it returns, so an exception leaves the device still
                            // registered.
                            m_connectedDevices[device].ForgetDevice(token);
                            m_connectedDevices.Remove(device);
                        }
                    }
                }
            }));

            // Each update may repeat devices that are already known. The ContainsKey check below
            // stops a second tab being added for them.
            InternalCommands.DeviceListUpdatedCommand.RegisterCommand(new CommandBase(arg =>
            {
                List<IDeviceViewModel> deviceVMs = arg as List<IDeviceViewModel>;
                if (deviceVMs == null)
                {
                    return;
                }

                foreach (var deviceVM in deviceVMs)
                {
                    if (deviceVM.Device != null)
                    {
                        var device = deviceVM.Device;

                        // Ignore standalone games devices with no data sync feature
                        if (device.OsType != DeviceOsType.GallaviaTablet &&
                            device.FormFactor != DeviceFormFactor.StandaloneGamesDevice &&
                            !m_connectedDevices.ContainsKey(device))
                        {
                            AddNewDevice(device, deviceVM);
                        }
                    }
                    else
                    {
                        // The view model without a device stands for the desktop. Only the first
                        // one seen is kept, and later ones are ignored.
                        if (!m_isDesktopInitialized)
                        {
                            m_isDesktopInitialized = true;
                            DesktopVM = deviceVM;
                        }
                    }
                }
            }));
        }

        private void Uninitialize(object arg)
        {
            try
            {
                // Throws if arg is not a boxed bool. The catch below only logs the error at Debug
                // level, so nothing gets shut down in that case.
                bool cleanExit = (bool)arg;
                if (cleanExit)
                {
                    // The values are copied first, so the loop does not enumerate the dictionary
                    // directly while devices uninitialize.
                    List<PimSyncDeviceManagerModel> oldConnectedDevices = m_connectedDevices.Values.ToList();
                    foreach (PimSyncDeviceManagerModel deviceConnectionModel in oldConnectedDevices)
                    {
                        deviceConnectionModel.Uninitialize();
                    }

                    // After this, Engine is null. From then on AcquireSyncEngineToken always
                    // returns null.
                    Engine.Dispose();
                    Engine = null;
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Debug(ex);
            }
        }

        private void AddNewDevice(IDevice device, IDeviceViewModel deviceVM)
        {
            if (device == null)
                return;

            // Only handheld devices are supported
            if (device.OsType != DeviceOsType.Gallavia)
                return;

            // If the token is refused, the device model is still created, with a null token.
            if (!m_connectedDevices.ContainsKey(device))
            {
                using (var newDeviceToken = AcquireSyncEngineToken(device))
                {
                    PimSyncDeviceManagerModel deviceModel = new PimSyncDeviceManagerModel(newDeviceToken, device, deviceVM, this);
                    ViewModel.PimSyncDeviceViewModel deviceViewModel = new ViewModel.PimSyncDeviceViewModel(this, deviceModel);

                    // The device is registered before its tab is added. If tab creation throws,
                    // the device stays marked as known and will not be retried.
                    m_connectedDevices.Add(device, deviceModel);
                    // An OrderIndex of 300 places this tab among the other device operation tabs.
                    var tab = new DefaultDeviceOperationTab(deviceViewModel)
                                  {
                                      Header = Resources.Language.OperationTabTitle,
                                      OrderIndex = 300,
                                      IconImageSource = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/pim-sm.png", UriKind.RelativeOrAbsolute)),
                                      AutomationID = "PimSyncOperationTab"
                                  };

                    deviceVM.AddDeviceOperationTab(tab, OperationTabCategory.Developer);
                }
            }
        }

        /// <summary>
        /// Returns the token which can be used to subscribe to syncEngine events
        /// </summary>
        /// <returns>null if the engine is not initialized or a token is already granted</returns>
        public ISyncEngineToken AcquireSyncEngineToken(IDevice device)
        {
            if (Engine == null || !Engine.IsInitialized)
            {
                LogService.Logger.DebugFormat("Token requested, but rejected as the engine was not succesfully initialized");
                return null;
            }

            // This is the exclusivity check. It is not synchronized, so it relies on every caller
            // using the same thread.
            if (_token != null)
            {
                LogService.Logger.DebugFormat("Token requested. Token already granted for device with PIN:{0}",
                                              _token.Device.PIN);
                return null;
            }

            SynchEngineAccessToken synchEngineToken = Engine.AcquireAccessToken();

            if (synchEngineToken == null)
            {
                LogService.Logger.Error("Was unable to get engine access token. We shoudl've been able to have gotten it");
                return null;
            }

            // Constructing the token sets IsSyncEngineBusy to true.
            _token = new AcquiredSyncEngineToken(device, this, synchEngineToken);
            LogService.Logger.DebugFormat("Sync Engine token granted to Device with PIN:{0}", device.PIN);

            return _token;
        }

        public static IUnityContainer UnityContainer { get; private set; }

        public static IRegionManager RegionManager { get; private set; }

        public SynchEngine Engine { get; private set; }

        public bool IsSyncEngineBusy
        {
            get { return _isSyncEngineBusy; }
            private set
            {
                _isSyncEngineBusy = value;
                NotifyPropertyChanged("IsSyncEngineBusy");
            }
        }

        /// <summary>
        /// Access to the view model for the desktop.  This is used so that we can add our habitat section.
        /// </summary>
        public IDeviceViewModel DesktopVM { get; private set; }

        /// <summary>
        /// The SyncEngineToken is exclusive --> only one SyncEngineToken may be acquired at any given point in time.
        /// It is exclusive in order to control (and minimize) the potential for concurrent access to the SyncEngine;
        /// i.e. the SyncEngine does not support concurrent access. You do not directly create a SyncEngineToken. You
        /// acquire one from the PimSyncApplicationManager via the AcquireSyncEngineToken method. You release a SyncEngine
        /// token by disposing it. A Using statement, whenever possible, should be used to help prevent cases of the 
        /// token not being disposed. 
        /// </summary>
        public class AcquiredSyncEngineToken : ISyncEngineToken
        {
            /// <summary>
            /// Held so that Dispose can clear the manager's current token and the busy flag.
            /// </summary>
            private PimSynchApplicationManager _manager;

            public SynchEngineAccessToken AccessToken { get; private set; }

            public IDevice Device { get; private set; }

            public AcquiredSyncEngineToken(IDevice device, PimSynchApplicationManager manager, SynchEngineAccessToken synchEngineAccessToken)
            {
                Device = device;
                AccessToken = synchEngineAccessToken;
                _manager = manager;

                // indicate operation is busy
                _manager.IsSyncEngineBusy = true;
            }

            /// <summary>
            /// Releases the engine access token and clears the manager slot, which allows the next
            /// AcquireSyncEngineToken to succeed. A second call throws, because AccessToken is
            /// already null.
            /// </summary>
            public void Dispose()
            {
                Device = null;
                AccessToken.Dispose();
                AccessToken = null;

                _manager._token = null;

                // indicate operation is not busy
                _manager.IsSyncEngineBusy = false;
            }
        }

        private AcquiredSyncEngineToken _token;
        private bool m_isDesktopInitialized;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
