using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Composite;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Extensions;
using CalneVio.Common.ProductConstants;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Wizard;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Interfaces;
using CalneVio.Services.NativeMethods;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Tasks;
using CalneVio.Shell.Views;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// View model for the last page of the switch wizard; it watches the source device connect and
    /// disconnect and runs the security wipe over it.
    /// </summary>
    class SwitchWizardFinishedViewModel : ViewModelBase, IDeviceClient
    {
        #region Private Declaration

        private static Object _Lock = new Object();
        /// <summary>
        /// Static, so every instance shares one wipe flag; the constructor resets it, so a new
        /// wizard page always starts with the device grid visible.
        /// </summary>
        private static bool wipestarted = false;
        private TaskManager _taskManager;

        private IEventAggregator eventAggregator;

        private WipeDeviceData wipeWindow;

        #endregion

        /// <summary>
        ///     Constructor.
        /// </summary>
        public SwitchWizardFinishedViewModel(CommonWizardData cwd, Window window, IDesktopDeviceManagement _DesktopDeviceManagement)
        {
            SourceDevice = cwd.SourceDevice as IDevice;
            TargetDevice = cwd.TargetDevice as IDevice;
            WizardFinishedWindow = window;
            DeleteButtonEnabled = true;
            DesktopDeviceManagement = _DesktopDeviceManagement;
            // Reset here because the flag is static and could still hold true from an earlier
            // wipe.
            wipestarted = false;

            IUnityContainer container = DesktopApplication.Resolver;
            eventAggregator = container.Resolve<IEventAggregator>();

            CompositePresentationEvent<IDevice> deviceConnected = eventAggregator.GetEvent<DeviceConnectedEvent>();
            // Both handlers run on the UI thread, so the property change notifications they raise
            // reach bindings on the right thread.
            deviceConnected.Subscribe(DeviceConnectedEventHandler, ThreadOption.UIThread);

            CompositePresentationEvent<IDevice> deviceDisconnected = eventAggregator.GetEvent<DeviceDisconnectedEvent>();
            deviceDisconnected.Subscribe(DeviceDisconnectedEventHandler, ThreadOption.UIThread);

            // These commands are static, so each new instance replaces the commands that earlier
            // instances bound to.
            DeleteDataCommand = new CommandBase(p => LaunchWipeDeviceWindow());

            BeginDeviceWipe = new CommandBase(p => WipeDeviceData());
        }

        /// <summary>
        ///     Destructor.
        /// </summary>
        ~SwitchWizardFinishedViewModel()
        {
            // The finalizer runs on the finalizer thread; the shared static lock serialises
            // closing the task manager with any other holder of the lock.
            lock (_Lock)
            {
                if (_taskManager != null)
                {
                    _taskManager.Close();
                    _taskManager = null;
                }
            }

            // Unsubscribing here has no effect if CleanEvents already ran, because it clears the
            // aggregator reference on its first call.
            CleanEvents();
        }

        /// <summary>
        ///     SourceDevice member. (See BackUpData.xaml.cs for a description)
        /// </summary>
        public IDevice SourceDevice { get; private set; }

        /// <summary>
        ///     TargetDevice member. (See BackUpData.xaml.cs for a description)
        /// </summary>
        public IDevice TargetDevice { get; private set; }

        /// <summary>
        ///     BeginDeviceWipe member. (See WizardFinished.xaml.cs for a description)
        /// </summary>
        public static ICommand BeginDeviceWipe { get; private set; }

        /// <summary>
        ///     DeleteDataCommand member. (See WizardFinished.xaml.cs for a description)
        /// </summary>
        public static ICommand DeleteDataCommand { get; private set; }

        /// <summary>
        ///     Returns the wizard finished window
        /// </summary>
        public Window WizardFinishedWindow { get; private set; }

        public bool DeleteButtonEnabled { get; set; }

        /// <summary>
        ///     DesktopDeviceManagement member. (See WizardFinished.xaml.cs for a description)
        /// </summary>
        private IDesktopDeviceManagement DesktopDeviceManagement { get; set; }

        /// <summary>
        ///     CancelButtonText member. (See WizardFinished.xaml.cs for a description)
        /// </summary>
        public string CancelButtonText
        {
            get
            {
                return DeleteButtonEnabled ? Shell.Resources.Language.Cancel : Shell.Resources.Language.Close;
            }
        }

        /// <summary>
        ///     Returns 'Device is ready to be wiped' or 'Device is ready to wiped' message
        /// </summary>
        public string DeviceStateText
        {
            get
            {
                return (SourceDevice != null && SourceDevice.IsAttached ? Shell.Resources.Language.WizardSwitchWipeReady : Shell.Resources.Language.WizardSwitchWipeDescDelete);
            }
        }

        /// <summary>
        ///     Returns 'Device is connected' or 'Device is not connected' message
        /// </summary>
        public string DeviceIsConnectedText
        {
            // This getter has a side effect: reading it also sets DeleteButtonEnabled, so the
            // button state follows attachment only after a binding reads this text.
            get
            {   // We are here after (re)connect event, device might be available after accepted disk-mode question
                if (SourceDevice != null && SourceDevice.IsAttached)
                {
                    DeleteButtonEnabled = true;
                    OnPropertyChanged("DeleteButtonEnabled");
                    return Shell.Resources.Language.WizardSwitchWipeConnected;
                }
                else
                {
                    DeleteButtonEnabled = false;
                    OnPropertyChanged("DeleteButtonEnabled");
                    return Shell.Resources.Language.WizardSwitchWipeNotConnected;
                }
            }
        }

        /// <summary>
        ///     ShowDeviceGrid member. (See WizardFinished.xaml.cs for a description)
        /// </summary>
        public Visibility ShowDeviceGrid
        {
            get { return wipestarted ? Visibility.Hidden : Visibility.Visible; }
        }

        public Visibility ShowSmartphoneMessage
        {
            // Throws if SourceDevice is null; unlike the text properties, this one does not check
            // for null.
            get { return SourceDevice.DeviceClass == DeviceClassType.Tablet ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility ShowTabletMessage
        {
            get { return SourceDevice.DeviceClass == DeviceClassType.Tablet ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        ///     Gets the loader client (which is used by the UI to determine state for Delete & Register button)
        /// </summary>
        public ILoaderClient LoaderClient { get; private set; }

        /// <summary>
        ///     Listen for device connected event (mass storage mode)
        /// </summary>
        /// <param name="device"></param>
        protected void DeviceConnectedEventHandler(IDevice device)
        {
            // Only events for the source device's PIN count; a null device or any other device is
            // ignored. Assumes SourceDevice is not null.
            if (device == null || device.PIN != SourceDevice.PIN)
                return;

            // set source device with new reference for the device
            SourceDevice = device;

            // Refresh the device state text when a device is connected
            OnPropertyChanged("DeviceStateText");
            OnPropertyChanged("DeviceIsConnectedText");
            OnPropertyChanged("CancelButtonText");
            // Notifications go out after SourceDevice is replaced, so bindings that read them at
            // once see the new reference.
            OnPropertyChanged("ShowDeviceGrid");
        }

        /// <summary>
        ///     Listen for device disconnected event (mass storage mode)
        /// </summary>
        /// <param name="device"></param>
        protected void DeviceDisconnectedEventHandler(IDevice device)
        {
            if (device == null || device.PIN != SourceDevice.PIN)
                return;

            // Refresh the device state text when a device is disconnected
            OnPropertyChanged("DeviceStateText");
            OnPropertyChanged("DeviceIsConnectedText");
            OnPropertyChanged("CancelButtonText");
            OnPropertyChanged("ShowDeviceGrid");
        }

        /// <summary>
        /// Launch the delete device data window.
        /// </summary>
        private void LaunchWipeDeviceWindow()
        {
            // Close this window since we are starting a new wizard window
            WizardFinishedWindow.Close();

            // Passes the attached device to the connect handler so the state texts and the delete
            // button refresh before the modal window opens.
            if (SourceDevice != null && SourceDevice.IsAttached)
                DeviceConnectedEventHandler(SourceDevice);

            wipeWindow = new WipeDeviceData();
            wipeWindow.DataContext = this;
            // Blocks until the wipe window closes; event subscriptions are removed only after
            // that.
            wipeWindow.ShowModalWindow();

            CleanEvents();
        }

        /// <summary>
        /// Delete the device data.
        /// </summary>
        private void WipeDeviceData()
        {
            // Log in to the device
            Task loginTask = new Task(string.Format("[{0}] Minimal Login", SourceDevice), LogService.Logger);
            // Set by the login operation on the thread pool, whether the login succeeds or throws
            // DeviceConnectionException.
            ManualResetEvent evt = new ManualResetEvent(false);
            loginTask.AddOperation(new Operation(() =>
            {
                LogService.Logger.InfoFormat("Logging in to device in WipeDeviceData. Device: {0}", SourceDevice);
                try
                {
                    DesktopDeviceManagement.DeviceLogin(SourceDevice);
                }
                catch (DeviceConnectionException ex)
                {
                    LogService.Logger.Error("DeviceLogin failed", ex);
                }
                LogService.Logger.InfoFormat("Login to device in WipeDeviceData. Device: {0}", SourceDevice);
                evt.Set();
            }));
            loginTask.RunOnThreadPool();

            do
            {
                // Pumps the dispatcher every 50 ms while waiting, so the UI thread keeps working
                // and login work that needs the UI thread is not deadlocked.
                Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            }
            while (!evt.WaitOne(50));

            // Acquisition starts only after the login wait finishes, even when the login failed; a
            // failed login shows up as an acquire result that is not Success.
            DeviceAcquireResult result = DeviceAcquireResult.InvalidDevice;

            // Asks for the device in mass storage mode with normal priority; the callback does the
            // wipe only when the acquire reports Success.
            result = SourceDevice.AcquireDeviceRequest(
                this,
                DevicePriority.Normal,
                -1,
                TransportType.MassStorage,
                delegate(IDevice _device, object token, DeviceAcquireResult acres)
                {
                    if (acres == DeviceAcquireResult.Success)
                    {
                        try
                        {
                            if (_device.Capabilities.DeviceSwitchedByLoaderClient)
                            {
                                // A loader client left over from an earlier attempt is disposed
                                // first so only one is open on the device.
                                if (LoaderClient != null)
                                {
                                    LoaderClient.Dispose();
                                    LoaderClient = null;
                                }

                                LoaderClientEventHandler loaderClientHandler = new LoaderClientEventHandler();
                                LoaderClient = _device.CreateLoaderClient(token, loaderClientHandler);

                                // we need to be in bootloader mode sending a security wipe loader command
                                LogService.Logger.Info("WipeDeviceData: Starting wipe.");
                                // Bootloader devices must pass the access check before the wipe
                                // command; if the check fails, no wipe is sent and wipestarted
                                // stays false.
                                if (_device.ValidateDeviceAccess(token, LoaderClient))
                                {
                                    // Set before the wipe so ShowDeviceGrid hides the grid during
                                    // the wipe; it goes back to false if the wipe reports failure.
                                    wipestarted = true;

                                    if (!LoaderClient.SecurityWipeDevice())
                                    {
                                        LogService.Logger.Error("WipeDeviceData: Could not wipe device.");
                                        wipestarted = false;
                                    }

                                    // Logged even when the wipe failed just above.
                                    LogService.Logger.Info("WipeDeviceData: Wipe completed.");
                                }
                            }
                            else
                            {
                                LogService.Logger.Info("WipeDeviceData: Starting wipe.");

                                // just send the security wipe command over jrpc (non bootloader device)
                                wipestarted = true;
                                if (!_device.SecurityWipeDevice(token))
                                {
                                    wipestarted = false;
                                    LogService.Logger.Error("WipeDeviceData: failed.");
                                }

                                LogService.Logger.Info("WipeDeviceData: Wipe completed.");
                            }
                        }
                        catch (Exception exc)
                        {
                            LogService.Logger.Error("WipeDeviceData: ", exc);
                        }
                        finally
                        {
                            if (LoaderClient != null)
                            {
                                LoaderClient.Dispose();
                                LoaderClient = null;
                            }

                            // Runs whether the wipe worked or threw, so the delete button stays
                            // disabled after any attempt that reached the device.
                            DeleteButtonEnabled = false;
                            OnPropertyChanged("DeleteButtonEnabled");
                            OnPropertyChanged("CancelButtonText");
                            OnPropertyChanged("ShowDeviceGrid");

                            CleanEvents();

                            // The callback may run off the UI thread, so the window is closed
                            // through its own dispatcher.
                            wipeWindow.Dispatcher.InvokeHandler(wipeWindow.Close);

                            // Log out to release reservation
                            DesktopDeviceManagement.DeviceLogout(SourceDevice);
                        }
                    }
                    else
                    {
                        LogService.Logger.Error("WipeDeviceData: Could not acuire device for device wipe.");
                    }
                }
            );

            // On an acquire failure the callback does no logout, so the reservation taken by the
            // login is released here instead.
            if (result != DeviceAcquireResult.Success)
            {
                LogService.Logger.Error("WipeDeviceData: Could not acuire device for device wipe.");

                // Log out to release reservation
                DesktopDeviceManagement.DeviceLogout(SourceDevice);
            }
        }

        /// <summary>
        /// Cleans outstanding EventAggregator events.
        /// </summary>
        private void CleanEvents()
        {
            // Guarded because this runs from LaunchWipeDeviceWindow, the wipe callback and the
            // finalizer; only the first call unsubscribes.
            if (eventAggregator != null)
            {
                eventAggregator.GetEvent<DeviceConnectedEvent>().Unsubscribe(DeviceConnectedEventHandler);
                eventAggregator.GetEvent<DeviceDisconnectedEvent>().Unsubscribe(DeviceDisconnectedEventHandler);
                eventAggregator = null;
            }
        }

        /// <summary>
        /// Returns the display name of the device client
        /// </summary>
        public string Name
        {
            get
            {
                return "SwitchWizardFinishedViewModel";
            }
        }
        /// <summary>
        /// Returns string containing the most recent device client status
        /// </summary>
        public string Status
        {
            get
            {
                return "SwitchWizardFinishedViewModel Status";
            }
        }

        bool IDeviceClient.LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            // Gives no context strings for device operations.
            return false;
        }
    }
}
