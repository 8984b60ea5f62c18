/*
 * Holds the organizer's per-device sync state: the profile, whether the device is supported,
 * connected and allowed to sync, and which sync commands are enabled. The constructor decides
 * support, subscribes to login and attribute-change events, and prepares a profile through the
 * engine for supported devices. Attribute changes refresh the blocked state and raise property
 * notifications. When the connected transport becomes available and an endpoint is set, the model
 * acquires an engine token and queues account preparation, which releases that token when it
 * finishes. Other members reset or change the profile and run synchronize operations.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.ExceptionHandling;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.FileSystem;
using CalneVio.Common;
using CalneVio.DataSync.Organizer.ViewModel;
using CalneVio.DataSync.PiSynchFacade;
using CalneVio.DataSync.PiSynchFacade.Events;
using CalneVio.Services.Device;
using CalneVio.DataSync.BldbGatewayInterface;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Logging;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Configuration;
using CalneVio.DataSync.Organizer.View;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.Common.Configuration;
using System.Windows.Shell;
using CalneVio.Common.Notifications;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common.ViewModel;

namespace CalneVio.DataSync.Organizer.Model
{
    public class PimSyncDeviceManagerModel : INotifyPropertyChanged
    {
        /// <summary>
        /// These readonly fields are assigned only in the constructor.
        /// </summary>
        public readonly PimSynchApplicationManager Manager;
        public readonly SynchEngine Engine;
        public readonly IDevice Device;
        public readonly IDeviceViewModel DeviceVM;
        public readonly IDeviceManager DeviceManager;

        public string SyncLogFilePath { get; set; }

        public SynchProfile Profile { get; private set; }


        public bool IsDeviceConnected
        {
            get
            {
                return Device != null && Device.IsOnline;
            }
        }


        /// <summary>
        /// Computed once in the constructor and not changed afterwards.
        /// </summary>
        public bool IsDeviceSupported { get; private set; }

        /// <summary>
        /// Updated only by RefreshHasSyncableSection, so it stays false until that method has run
        /// with a profile present.
        /// </summary>
        public bool HasSyncableSection { get; private set; }

        /// <summary>
        /// Recomputed only by RefreshCorpLiableState.
        /// </summary>
        public bool IsSyncBlocked { get; private set; }

        public event EventHandler OverallEndpointChanged;

        public event EventHandler LoginStateChanged;

        public event EventHandler DeviceConnectionChanged;

        ImageSource _blockedImage = new BitmapImage(new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/balance~warning_16x16.png", UriKind.Absolute));

        public ObservableCollection<SyncSectionViewModel> SyncSections { get; private set; }

        /// <summary>
        /// Last observed value of "online and Connected transport supported". A change from false
        /// to true triggers account preparation. It starts false, so the first connection that is
        /// seen counts as a transition.
        /// </summary>
        bool _isDeviceUsbConnectionAvailable;

        /// <summary>
        /// Non-null only while ExecuteOperation is running.
        /// </summary>
        PimSyncSynchronizeOperation _activeOperation;


        /// <summary>
        /// Needs the same device, online, profile and transport conditions as CanSynchronize, but
        /// the opposite version check: it is true only when the device software does not support
        /// the PIM sync protocol.
        /// </summary>
        public bool CanPimImport
        {
            get
            {
                if (Device == null)
                {
                    return false;
                }

                if (!Device.IsOnline)
                {
                    return false;
                }

                if (Profile == null)
                {
                    return false;
                }

                if (DeviceSoftwareVersionSupportsPimSync)
                {
                    return false;
                }

                if (!Device.TransportSupported(TransportType.Connected))
                {
                    return false;
                }
                return true;
            }
        }

        public bool CanSynchronize
        {
            get
            {
                if (Device == null)
                {
                    return false;
                }

                if (!Device.IsOnline)
                {
                    return false;
                }

                if (Profile == null)
                {
                    return false;
                }

                if (!DeviceSoftwareVersionSupportsPimSync)
                {
                    return false;
                }

                if (!Device.TransportSupported(TransportType.Connected))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Adds three runtime conditions to CanSynchronize: the engine is idle, sync is not
        /// blocked, and at least one section is selected once an endpoint is set. With no endpoint
        /// chosen, the section check is skipped.
        /// </summary>
        public bool CanSynchronizeNow
        {
            get
            {
                if (!CanSynchronize)
                {
                    return false;
                }

                if (Manager.IsSyncEngineBusy)
                {
                    return false;
                }

                if (IsSyncBlocked)
                {
                    return false;
                }

                if (Profile != null && Profile.OverallEndpoint != null && !HasSyncableSection)
                {
                    return false;
                }

                return true;
            }
        }

        public bool DeviceSoftwareVersionAvailable
        {
            get
            {
                return Device.PlatformVersion != null;
            }
        }

        /// <summary>
        /// Whether device software version supports pim sync protocol.
        /// </summary>
        public bool DeviceSoftwareVersionSupportsPimSync
        {
            // Builds are compared per version line. In 10.0, build 9 needs revision 2749 or later,
            // build 10 needs revision 762 or later, and builds above 10 are accepted. In 10.1, the
            // version must be at least 10.1.0.874. Any 10.2 or later minor is accepted.
            get
            {
                if (Device.PlatformVersion == null)
                {
                    return false;
                }

                var devicePimSyncEnabledVersion = new Version(Device.PlatformVersion);
                if (devicePimSyncEnabledVersion.Major == 10 && devicePimSyncEnabledVersion.Minor == 0)
                {
                    if (devicePimSyncEnabledVersion.Build == 9)
                    {
                        return devicePimSyncEnabledVersion >= new Version("10.0.9.2749");
                    }
                    else if (devicePimSyncEnabledVersion.Build == 10)
                    {
                        return devicePimSyncEnabledVersion >= new Version("10.0.10.762");
                    }
                    else if (devicePimSyncEnabledVersion.Build > 10)
                    {
                        return true;
                    }
                }
                else if (devicePimSyncEnabledVersion.Major == 10 && devicePimSyncEnabledVersion.Minor == 1)
                {
                    return devicePimSyncEnabledVersion >= new Version("10.1.0.874");
                }
                else if ((devicePimSyncEnabledVersion.Major == 10 && devicePimSyncEnabledVersion.Minor >= 2))
                {
                    return true;
                }
                // Reached for 10.0 builds below 9 and for any major version other than 10.
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The resolved device manager and event aggregator come from the static Unity container of
        /// PimSynchApplicationManager, not from the constructor arguments. Event subscriptions are
        /// made for every device, supported or not.
        /// </summary>
        public PimSyncDeviceManagerModel(ISyncEngineToken syncToken, IDevice device, IDeviceViewModel deviceVm, PimSynchApplicationManager manager)
        {
            Device = device;
            Engine = manager.Engine;
            DeviceVM = deviceVm;
            Manager = manager;

            // Makes the localized resource strings follow the current thread's UI culture.
            CalneVio.DataSync.Organizer.Resources.Language.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            IsDeviceSupported = device.FormFactor == DeviceFormFactor.Hebrew && device.OsType == DeviceOsType.Hebrew;
            
            LogService.Logger.Info(
                IsDeviceSupported ? "DataSync.Organizer Device supported" : "DataSync.Organizer Device not supported");

            DeviceManager = PimSynchApplicationManager.UnityContainer.Resolve<IDeviceManager>();

            // Register login handler
            DeviceManager.RegisterDeviceLoginHandler(new PimSyncDeviceClient() { Status = "PimSync Module Login Handler" }, DevicePriority.Normal, TransportType.Local, this.HandleDeviceLoginChanged);
            // The attribute-change subscription uses ThreadOption.UIThread, so
            // HandleDeviceAttributesChangedEvent runs on the UI thread.
            var desktopEventAggregator = PimSynchApplicationManager.UnityContainer.Resolve<IEventAggregator>();
            // Register current device state change handler
            desktopEventAggregator.GetEvent<DeviceAttributesChangedEvent>().Subscribe(this.HandleDeviceAttributesChangedEvent, ThreadOption.UIThread);
            
            if (!IsDeviceSupported)
            {
                LogService.Logger.Info(
                    "DataSync.Organizer current device change event - current device is not supported, remove the sync button.");
            }
            else
            {
                // Only supported devices get a profile. Unsupported devices keep Profile null,
                // which makes CanSynchronize, CanSynchronizeNow and CanPimImport all false.
                PrepareProfile(syncToken);
                LogService.Logger.Info(
                    "DataSync.Organizer current device change event - set the sync button.");
            }
            
            // Runs for supported and unsupported devices, so IsSyncBlocked reflects the device
            // from the start.
            RefreshCorpLiableState();
        }

        /// <summary>
        /// Best-effort persistence of the profile's custom configuration. Any exception is logged
        /// at debug level and swallowed.
        /// </summary>
        internal void Uninitialize()
        {
            try
            {
                // persist sync config              
                if (Profile != null)
                {
                    Profile.CommitChangesToProfileCustomConfigurationSection();
                }
            }
            // best effort
            catch (Exception ex)
            {
                LogService.Logger.Debug(ex);
            }
        }

        /// <summary>
        /// Ignores other devices, unsupported devices and a missing profile. Otherwise it posts
        /// LoginStateChanged to the UI dispatcher, whatever the acquire result was. The device
        /// check compares references, whereas the attribute handler uses Equals.
        /// </summary>
        internal void HandleDeviceLoginChanged(IDevice device, object token, DeviceAcquireResult result)
        {
            if (device == null)
            {
                return;
            }

            if (device != Device)
            {
                return;
            }

            if (!IsDeviceSupported)
            {
                LogService.Logger.Info("DataSync.Organizer current device is not supported by Organizer App.");
                return;
            }

            LogService.Logger.Info(
                "DataSync.Organizer current device attribute changed - online attribute changed, set the sync button.");

            if (Profile == null)
            {
                return;
            }


            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                Eventer.Raise(this, LoginStateChanged);
            }));
        }

        /// <summary>
        /// Reacts only to this device and only to the online, backup/restore and computer-access
        /// attributes. It refreshes the blocked state and command-related notifications, then
        /// handles a possible newly available connection.
        /// </summary>
        internal void HandleDeviceAttributesChangedEvent(IDeviceAttributeChangedEventData eventData)
        {
            Validate.AssertNotNull(eventData);

            LogService.Logger.Info("DataSync.Organizer current device attribute changed.");
            if (!eventData.Device.Equals(Device))
            {
                return;
            }

            if (!IsDeviceSupported)
            {
                LogService.Logger.Info("DataSync.Organizer current device is not supported by Organizer App.");
                return;
            }

            if (eventData.ChangedAttribute != DeviceAttributeChangeItem.IsOnline &&
                eventData.ChangedAttribute != DeviceAttributeChangeItem.IsBackupRestoreDisallowed &&
                eventData.ChangedAttribute != DeviceAttributeChangeItem.IsComputerAccessDisallowed)
            {
                return;
            }

            this.RefreshCorpLiableState();

            // These notifications are raised before the Profile check, so bindings update even
            // when no profile exists.
            this.NotifyPropertyChanged("IsDeviceConnected");
            this.NotifyPropertyChanged("Device");
            this.NotifyPropertyChanged("DeviceSoftwareVersionSupportsPimSync");
            this.NotifyPropertyChanged("DeviceSoftwareVersionAvailable");
            this.NotifyPropertyChanged("CanSynchronize");
            this.NotifyPropertyChanged("CanSynchronizeNow");
            this.NotifyPropertyChanged("CanPimImport");

            Validate.AssertNotNull(Manager);

            if (Profile == null)
            {
                LogService.Logger.Debug("Ignoring device attribute changed event -- Profile == null, is this normal?");
                return;
            }

            // A backup/restore change alone is not a connection change, so it neither raises
            // DeviceConnectionChanged nor re-evaluates USB availability. DeviceConnectionChanged
            // is raised with null event args.
            if (eventData.ChangedAttribute == DeviceAttributeChangeItem.IsOnline || eventData.ChangedAttribute == DeviceAttributeChangeItem.IsComputerAccessDisallowed)
            {
                if (DeviceConnectionChanged != null)
                {
                    DeviceConnectionChanged(this, null);
                }

                bool was = _isDeviceUsbConnectionAvailable;
                _isDeviceUsbConnectionAvailable = Device.IsOnline && Device.TransportSupported(TransportType.Connected);
                {
                    // Preparation is attempted only on a false-to-true transition. An
                    // offline-to-online event with the Connected transport qualifies; a repeated
                    // online event does not.
                    if (was == false && _isDeviceUsbConnectionAvailable)
                    {
                        if (Profile.OverallEndpoint != null)
                        {
                            // If this return is taken, _isDeviceUsbConnectionAvailable is already
                            // true, so preparation is not retried until the connection drops and
                            // comes back.
                            if (Manager.IsSyncEngineBusy)
                            {
                                LogService.Logger.InfoFormat("[User UI Activation][main page]: Sync engine is busy");
                                return;
                            }
                            ISyncEngineToken syncToken = Manager.AcquireSyncEngineToken(Device);
                            if (syncToken == null)
                            {
                                LogService.Logger.Warn("Aborting configure - sync engine is busy.");
                                return;
                            }
                            // Ownership of the token passes to
                            // ExecutePrepareAccountAndReleaseSyncEngineToken, which disposes it.
                            ExecutePrepareAccountAndReleaseSyncEngineToken(syncToken);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Always disposes a non-null token: immediately when the Connected transport is not
        /// supported, otherwise in the completion handler after the work item reports. A Failed
        /// result also posts an error notification for the device; DidNothing and Success are
        /// silent.
        /// </summary>
        public void ExecutePrepareAccountAndReleaseSyncEngineToken(ISyncEngineToken syncEngineToken)
        {
            if (!Device.TransportSupported(TransportType.Connected))
            {
                if (syncEngineToken != null)
                {
                    syncEngineToken.Dispose();
                    syncEngineToken = null;
                }
                return;
            }
            AccountInitializationWorkItem.QueueItem(Device, Profile, (result) =>
                {
                    if (result == AccountInitializationWorkItem.Result.Failed)
                    {
                        // The notifications service comes from the static
                        // PimSyncApplication.Resolver container.
                        INotificationsService notifications = PimSyncApplication.Resolver.Resolve<INotificationsService>();
                        notifications.Notify(Device, new NotificationMessage() { Title = Language.PrepareAccountFailureMessage, Target = DeviceVM.Device, Severity = NotificationSeverity.Error });
                    }
                    if (syncEngineToken != null)
                    {
                        syncEngineToken.Dispose();
                        syncEngineToken = null;
                    }
                });

        }

        /// <summary>
        /// Refresh "CorpLiable" state for a given Device.
        /// </summary>
        void RefreshCorpLiableState()
        {
            Validate.AssertNotNull(Device);
            // Computer access disallowed blocks sync in any state. Backup/restore disallowed
            // blocks it only while the device is online, so an offline device with only that flag
            // is not blocked.
            IsSyncBlocked = Device.IsComputerAccessDisallowed || (Device.IsOnline && Device.IsBackupRestoreDisallowed);
        }

        /// <summary>
        /// Resets the engine's data for this device and leaves Profile null, because
        /// reinitialization is not requested.
        /// </summary>
        internal void ForgetDevice(ISyncEngineToken syncToken)
        {
            LogService.Logger.InfoFormat("[ForgetDevice] Handle forget device.  Device: {0} : {1}", Device.PIN, Device.FriendlyName);

            LogService.Logger.InfoFormat("[ForgetDevice] Forget current device.  Reset device to null.");
            ResetConfiguration(syncToken, false);
        }

        void PrepareProfile(ISyncEngineToken syncToken)
        {
            LogService.Logger.Info("Preparing sync profile for [" + this.Device + "]");
            // Profile is cleared first, so every early return or failed initialization leaves it
            // null.
            Profile = null;

            if (syncToken == null)
            {
                LogService.Logger.Fatal("Failed to PrepareProfile - Invalid sync token. Did the engine fail to initialize");
                return;
            }

            if (Engine == null)
            {
                LogService.Logger.Fatal("Failed to PrepareProfile - No active sync engine");
                return;
            }

            // The profile is keyed by the PIN from OrganizerModel.GetDevicePin and initialized
            // with the device's two application versions.
            Profile = Engine.InitializeProfile(
                syncToken.AccessToken,
                OrganizerModel.GetDevicePin(Device),
                Device.GallaViaAppsVersion,
                Device.CoreApplicationVersion);

            if (Profile == null)
            {
                LogService.Logger.Fatal("Failed to instantiate sync profile");
            }
        }

        /// <summary>
        /// Without a token, the engine is not reset, but Profile is still cleared and is not
        /// rebuilt. With a token, a new profile is created only when reinitializeProfile is true.
        /// </summary>
        public void ResetConfiguration(ISyncEngineToken syncToken, bool reinitializeProfile)
        {
            LogService.Logger.InfoFormat("[ResetConfiguration] Device: {0}", this.Device);
            if (syncToken == null)
            {
                LogService.Logger.WarnFormat("PimSyncDeviceManagerModel.ResetConfiguraiton - invalid sync token");
            }
            string devicePin = OrganizerModel.GetDevicePin(Device);
            if (syncToken != null)
            {
                Engine.Reset(syncToken.AccessToken, devicePin);
            }
            Profile = null;

            if (syncToken != null && reinitializeProfile == true)
            {
                Profile = Engine.InitializeProfile(
                    syncToken.AccessToken,
                    devicePin,
                    Device.GallaViaAppsVersion,
                    Device.CoreApplicationVersion);
            }

        }

        public void RefreshHasSyncableSection()
        {
            if (Profile != null)
            {
                this.HasSyncableSection = this.Profile.IsAnyCategorySelectedForSync();
                // Asks WPF to re-query command CanExecute, since command enablement depends on
                // HasSyncableSection through CanSynchronizeNow.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// OverallEndpointChanged is raised after the profile has applied the new endpoint, so
        /// handlers see the updated value.
        /// </summary>
        public void ChangeEndpoint(ISyncEngineToken token, Endpoint endpoint, string outlookProfile)
        {
            Profile.ChangeEndpoint(token.AccessToken, endpoint, outlookProfile);
            Eventer.Raise(this, OverallEndpointChanged);
        }

        /// <summary>
        /// Runs the operation synchronously on the calling thread. Engine events are subscribed
        /// only for the duration of the call and are removed in finally. Exceptions are logged and
        /// not rethrown, so callers cannot tell failure from success by exception.
        /// </summary>
        public void ExecuteOperation(ISyncEngineToken token, PimSyncSynchronizeOperation operation)
        {
            _activeOperation = operation;

            operation.SubscribeToEvents(Engine);
            try
            {
                operation.Execute(token.AccessToken, Profile, Engine);
            }
            catch (Exception e)
            {
                LogService.Logger.Error("Exception during PimSync operation: " + e, e);
            }
            finally
            {
                operation.UnsubscribeFromEvents(Engine);
                _activeOperation = null;
            }
        }

        /// <summary>
        /// Requests asynchronous cancellation from the engine and returns at once; sender is not
        /// used.
        /// </summary>
        internal void OnCancelOperation(object sender)
        {
            LogService.Logger.InfoFormat("[User UI Activation][progress view model]:  User clicked on Cancel button");
            Engine.CancelSyncAsync();
        }


        /// <summary>
        /// Returns false when there is no profile or no overall endpoint. Otherwise it checks
        /// whether the chosen endpoint is among the valid endpoints for the category.
        /// </summary>
        public bool GetCategorySupported(PiCategory category)
        {
            if (Profile == null || !Profile.OverallEndpoint.HasValue)
            {
                return false;
            }

            return EndpointManager.GetValidEndpoints(category, Engine).Contains(Profile.OverallEndpoint.Value);
        }
    }
}
