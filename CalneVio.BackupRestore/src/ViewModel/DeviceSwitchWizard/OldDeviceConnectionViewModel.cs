using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;

using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.PolicyManager;
using CalneVio.Common;
using CalneVio.Common.Collections;
using CalneVio.Common.Policy;
using CalneVio.Common.Wizard;
using CalneVio.Common.View;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;

namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
	/// <summary>
	/// Viewmodel for the device list in the device switch wizard
	/// </summary>
	public class OldDeviceConnectionViewModel : DeviceSwtichViewModelBase
	{
        private IUnityContainer _container = null;
        private IPolicyManager _policyManager = null;
        private List<IDevice> _subscribedDevices = new List<IDevice>();

        public OldDeviceConnectionViewModel(WizardWindow wizardWindow) :
            base(wizardWindow)
        {
            // setup some control buttons for the device switch wizard
            if (DeviceSwitchWizardContext != null)
            {
                // Keep the wizard open while no handset is connected. Devices may connect after
                // this page is shown.
                DeviceSwitchWizardContext.AutoCancelEnabled = false;
            }

            if (NewDeviceWizardContext != null)
            {
                NewDeviceWizardContext.AllowDeviceDisconnected = true;
            }

            Title = Language.IdentifyOldDevicePageTitle;

            _container = DesktopApplication.Resolver;
            DeviceManager = _container.Resolve<IDeviceManager>();
            eventAggregator = _container.Resolve<IEventAggregator>();

            // register for detecting devices connecting/disconnecting
            eventAggregator.GetEvent<DeviceConnectedEvent>().Subscribe(DeviceConnectedEventHandler, ThreadOption.UIThread);
            eventAggregator.GetEvent<DeviceDisconnectedEvent>().Subscribe(DeviceDisconnectedEventHandler, ThreadOption.UIThread);

            // setup the wizard to be device based
            DeviceSwitchWizardData deviceSwitchWizardData = new DeviceSwitchWizardData();
            // Store an empty DeviceSwitchWizardData until the user picks a handset. The device
            // command replaces it with one that carries the SourceDevice.
            WizardWindow.WizardData[DeviceSwitchWizardData.Key] = deviceSwitchWizardData;
            WizardWindow.Closed += new EventHandler(OnWizardWindowClosed);

            ConnectedDevices = new ObservableCollection<DeviceWizardCommandViewModel>();

            // Handsets that were already connected before the wizard opened raise no connect
            // event. They are fed through the same handler so the same filters apply.
            foreach (IDevice device in DeviceManager.KnownDevices)
            {
                DeviceConnectedEventHandler(device);
            }
        }

        /// <summary>
        /// Unsubscribe from events when the Wizard is closed
        /// </summary>
        private void OnWizardWindowClosed(object sender, EventArgs e)
        {
            // unregister for detecting device connect/disconnect
            eventAggregator.GetEvent<DeviceConnectedEvent>().Unsubscribe(DeviceConnectedEventHandler);
            eventAggregator.GetEvent<DeviceDisconnectedEvent>().Unsubscribe(DeviceDisconnectedEventHandler);
            // Every device this view model subscribed to is detached here, listed or not.
            foreach (IDevice subscribedDevice in _subscribedDevices)
            {
                subscribedDevice.PropertyChanged -= new PropertyChangedEventHandler(OnDevicePropertyChanged);
            }
            _subscribedDevices.Clear();
            WizardWindow wizardWindow = sender as WizardWindow;
            if (wizardWindow != null)
            {
                // Detach this handler so the closed window no longer holds a reference to this
                // view model.
                wizardWindow.Closed -= new EventHandler(OnWizardWindowClosed);
            }
        }

        protected void DeviceConnectedEventHandler(IDevice device)
        {
            if (device.Inoperative)
            {
                return;
            }

            if (!device.IsAttached)
            {
                return;
            }

            // Subscribe before evaluating the device, even if it is then filtered out. A later
            // DefaultTransport change can still add it to the list or remove it.
            device.PropertyChanged += new PropertyChangedEventHandler(OnDevicePropertyChanged);
            _subscribedDevices.Add(device);
            HandleDeviceUpdate(device);
        }

        protected void DeviceDisconnectedEventHandler(IDevice device)
        {
            // Detach unconditionally. The handler was attached to every operative, attached
            // device, including ones never added to ConnectedDevices.
            device.PropertyChanged -= new PropertyChangedEventHandler(OnDevicePropertyChanged);
            _subscribedDevices.Remove(device);

            DeviceWizardCommandViewModel deviceWizardCommandViewModel = GetDeviceViewModel(device);
            if (deviceWizardCommandViewModel == null)
            {
                return;
            }

            ConnectedDevices.Remove(deviceWizardCommandViewModel);

            OnPropertyChanged("ConnectedDevices");
        }

        /// <summary>
        /// Property changes can arrive off the UI thread, so only a DefaultTransport change is
        /// passed on, and it is queued onto the Dispatcher. HandleDeviceUpdate mutates
        /// ConnectedDevices, which the view is bound to.
        /// </summary>
        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // we only care about the TransportType being updated
            if (e.PropertyName != "DefaultTransport")
            {
                return;
            }

            // sync this event onto the Windows thread
            Dispatcher.BeginInvoke(new Action(() => HandleDeviceUpdate(sender as IDevice)));
        }


        private DeviceWizardCommandViewModel GetDeviceViewModel(IDevice device)
        {
            foreach (DeviceWizardCommandViewModel deviceWizardCommandViewModel in ConnectedDevices)
            {
                // Match by Equals on the device, so the comparison follows IDevice's equality and
                // not just reference identity.
                if (deviceWizardCommandViewModel.Device.Equals(device))
                {
                    return deviceWizardCommandViewModel;
                }
            }

            return null;
        }

        #region Public Properties

        public ObservableCollection<DeviceWizardCommandViewModel> ConnectedDevices { get; private set; }

        #endregion

        #region ICommand implementation

        /// <summary>
        /// Create a device command shown in the list
        /// </summary>
        private ICommand CreateDeviceCommand(IDevice device)
        {
            // Launch a device based wizard pane, which will
            // figure our what data is available on the device.
            return new CommandBase(
                delegate(object arg)
                {
                    // user has decided which device we are restoring from
                    DeviceSwitchWizardData deviceSwitchWizardData = new DeviceSwitchWizardData();
                    // The selection is captured per list entry, so each command carries its own
                    // device.
                    deviceSwitchWizardData.SourceDevice = device;
                    deviceSwitchWizardData.SwitchedByLoaderClient = device.Capabilities.DeviceSwitchedByLoaderClient;
                    WizardWindow.WizardData[DeviceSwitchWizardData.Key] = deviceSwitchWizardData;
                    // Picking a handset advances the wizard at once. There is no separate confirm
                    // step.
                    WizardWindow.NavigateToAction("Next");
                });
        }

        #endregion

        #region Private Properties

        private IDeviceManager DeviceManager { get; set; }

        private IPolicyManager PolicyManager
        {
            get
            {
                if (_policyManager == null)
                {
                    // Resolved on first use and cached for later calls.
                    _policyManager = _container.Resolve<IPolicyManager>();
                }

                return _policyManager;
            }
        }

        #endregion

        #region ICommand

        public ICommand NextCommand { get; private set; }

        #endregion

        #region Properties

        public bool DeleteOldData { get; set; }

        #endregion

        protected void HandleDeviceUpdate(IDevice device)
        {
            // figure out if this is a device we need to add or remove
            DeviceWizardCommandViewModel deviceWizardCommandViewModel = GetDeviceViewModel(device);
            if (device.TransportSupported(TransportType.BB))
            {
                // Already listed, so return without adding a duplicate or raising a change
                // notification.
                if (deviceWizardCommandViewModel != null)
                {
                    return;
                }

                IPolicySet policySet = PolicyManager.GetPolicySet(device);
                if (policySet != null)
                {
                    bool? backupAllowed = policySet.GetBoolValue(PolicyItem.AllowHandheldBackup);
                    // A missing policy value (null) counts as allowed. Only an explicit false
                    // hides the handset.
                    if (backupAllowed.HasValue && !backupAllowed.Value)
                    {
                        // Policy disables backup for this device
                        return;
                    }
                }

                // Skip a device with the same pin as the new device, or else we will be trying to restore from ourselves,
                // and skip a device whose backup database support differs from that of the new device.
                if (SwitchWizardMode == Mode.NewDeviceMode)
                {
                    // Only reached in NewDeviceMode. In other modes the PIN and capability checks
                    // are skipped.
                    IDevice newDevice = NewDeviceWizardContext.NewDevice as IDevice;
                    // A handset is excluded if it has the new device's PIN, so the wizard does not
                    // restore from itself. It is also excluded when exactly one of the two
                    // supports backup database backup. For example, true/false and false/true are
                    // excluded, while true/true and false/false are kept.
                    if (device.PIN == newDevice.PIN
                        || (device.Capabilities.BackupDatabaseBackupSupported && !newDevice.Capabilities.BackupDatabaseBackupSupported)
                        || (!device.Capabilities.BackupDatabaseBackupSupported && newDevice.Capabilities.BackupDatabaseBackupSupported))
                    {
                        return;
                    }
                }
                ConnectedDevices.Add(new DeviceWizardCommandViewModel(device, CreateDeviceCommand(device)));
            }
            else
            {
                // device no longer supported, remove it
                if (deviceWizardCommandViewModel == null)
                {
                    return;
                }
                ConnectedDevices.Remove(deviceWizardCommandViewModel);
            }

            OnPropertyChanged("ConnectedDevices");
        }
	}
}
