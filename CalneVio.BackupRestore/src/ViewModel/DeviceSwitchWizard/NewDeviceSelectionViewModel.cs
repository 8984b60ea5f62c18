/*
 * Lists the devices the user may pick as the target of a device switch and, when one is picked,
 * logs into it, checks it and moves the wizard on. The constructor subscribes to device connect
 * and disconnect events, then replays the devices already known to the device manager through the
 * same connect handler. Each accepted device's PropertyChanged is watched so that a change of
 * default transport re-runs HandleDeviceUpdate, which adds or removes that device's entry in
 * ConnectedDevices. Each entry holds a command from CreateDeviceCommand that logs in on a thread
 * pool task and sends status updates and the final navigation back through the dispatcher. Closing
 * the wizard window removes the subscriptions again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using Torrora.Common.Utilities;
using CalneVio.BackupRestore.Resources;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Extensions;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Wizard;
using CalneVio.Common.View;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CalneVio.Services.Tasks;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using CalneVio.Services.Configuration;

namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// View model used to select the new (target) device in the switch wizard.
    /// </summary>
    public class NewDeviceSelectionViewModel : DeviceSwtichViewModelBase
    {
        /// <summary>
        /// Backing field for DeviceNotSelected; the property setter also raises the change
        /// notification.
        /// </summary>
        private bool _deviceNotSelected;
        /// <summary>
        /// Devices whose PropertyChanged this view model has hooked, kept so OnWizardWindowClosed
        /// can unhook each of them.
        /// </summary>
        private List<IDevice> _subscribedDevices = new List<IDevice>();

        #region ctors
        /// <summary>
        /// Initializes a new instance of the <see cref="NewDeviceSelectionViewModel"/> class.
        /// </summary>
        /// <param name="wizardWindow">The wizard window.</param>
        public NewDeviceSelectionViewModel(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            // Disable the auto cancel of the wizard to be able to make the user
            // switch back to the original device if something happens.
            if (this.DeviceSwitchWizardContext != null)
            {
                this.DeviceSwitchWizardContext.AutoCancelEnabled = false;
            }

            // Enable the DeviceDisconnected state of the wizard
            if (this.NewDeviceWizardContext != null)
            {
                this.NewDeviceWizardContext.AllowDeviceDisconnected = true;
            }

            this.Title = Language.NewDeviceSelectionPageTitle;

            // Both services come from the application-wide Unity container rather than through
            // constructor parameters.
            IUnityContainer container = DesktopApplication.Resolver;
            this.DeviceManager = container.Resolve<IDeviceManager>();
            NewDeviceSelectionViewModel.eventAggregator = container.Resolve<IEventAggregator>();

            // ThreadOption.UIThread makes the aggregator call the handler on the UI thread, so
            // ConnectedDevices is only changed there.
            NewDeviceSelectionViewModel.eventAggregator.GetEvent<DeviceConnectedEvent>().Subscribe(
                this.DeviceConnectedEventHandler, ThreadOption.UIThread);

            NewDeviceSelectionViewModel.eventAggregator.GetEvent<DeviceDisconnectedEvent>().Subscribe(
                this.DeviceDisconnectedEventHandler, ThreadOption.UIThread);

            // Unsubscribe from the events when the window closes
            this.WizardWindow.Closed += new EventHandler(OnWizardWindowClosed);

            // The collection must exist before the loop below, because the replayed connect
            // handler adds entries to it.
            this.ConnectedDevices = new ObservableCollection<DeviceWizardCommandViewModel>();

            // The aggregator only reports devices that connect from now on, so devices that are
            // already present are fed through the same connect handler to fill the initial list.
            foreach (IDevice device in this.DeviceManager.KnownDevices)
            {
                this.DeviceConnectedEventHandler(device);
            }

            // Disable next
            this.DeviceNotSelected = true;
        }

        /// <summary>
        /// This method is called when the screen is loaded.
        /// </summary>
        public override void OnLoaded()
        {
            // We don't want the user to be able to go back, given that
            // we commit/delete some data as the user goes through the wizard.
            this.WizardWindow.ClearBackHistory();
        }
        #endregion ctors

        #region private methods

        /// <summary>
        /// Handles the Closed event of the wizardWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnWizardWindowClosed(object sender, EventArgs e)
        {
            // Unsubscribe from the events
            NewDeviceSelectionViewModel.eventAggregator.GetEvent<DeviceConnectedEvent>().Unsubscribe(
                this.DeviceConnectedEventHandler);

            // Both aggregator events must be unsubscribed, or the aggregator could keep calling
            // into this view model after its window is gone.
            NewDeviceSelectionViewModel.eventAggregator.GetEvent<DeviceDisconnectedEvent>().Unsubscribe(
                this.DeviceDisconnectedEventHandler);

            // Unhooks every device added by DeviceConnectedEventHandler that has not since been
            // removed by DeviceDisconnectedEventHandler.
            foreach (IDevice subscribedDevice in _subscribedDevices)
            {
                // Removing a newly created delegate works because delegates compare equal when
                // they have the same target and method.
                subscribedDevice.PropertyChanged -= new PropertyChangedEventHandler(this.OnDevicePropertyChanged);
            }
            // Clearing the list drops the references to the devices, so a second close has nothing
            // left to unhook.
            _subscribedDevices.Clear();

            // Detaches this handler from the window's Closed event so the window no longer
            // references this view model; a sender that is not a WizardWindow is skipped.
            if ((sender as WizardWindow) != null)
            {
                (sender as WizardWindow).Closed -= new EventHandler(OnWizardWindowClosed);
            }
        }

        /// <summary>
        /// Called when [device property changed].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnDevicePropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the default transport can change whether the device belongs in the
            // list, so every other property change is ignored.
            if (e.PropertyName != "DefaultTransport")
            {
                return;
            }
            // BeginInvoke queues the update on this view model's dispatcher without blocking the
            // thread that raised the event, so HandleDeviceUpdate runs later and changes the
            // collection on the dispatcher thread.
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    this.HandleDeviceUpdate(sender as IDevice);
                }));
        }

        /// <summary>
        /// Gets the device view model.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        private DeviceWizardCommandViewModel GetDeviceViewModel(IDevice device)
        {
            // Linear search by Equals; returns the first entry for the device, or null when it is
            // not listed.
            foreach (DeviceWizardCommandViewModel viewModel in this.ConnectedDevices)
            {
                if (viewModel.Device.Equals(device))
                {
                    return viewModel;
                }
            }
            return null;
        }

        /// <summary>
        /// Handles the Connected event of the device control.
        /// </summary>
        /// <param name="device">The device.</param>
        protected void DeviceConnectedEventHandler(IDevice device)
        {
            // Do not display if the device is inoperative.  It will display when it becomes operarive
            if (device.Inoperative || !device.IsAttached ||
                (this.SwitchWizardInternalData.SourceDevice != null && this.SwitchWizardInternalData.SourceDevice.PIN == device.PIN))
            {
                // Skips inoperative or detached devices and the source device itself, matched by
                // PIN, so the source can never be chosen as its own target.
                return;
            }

            // Subscribe to device changes
            device.PropertyChanged += new PropertyChangedEventHandler(this.OnDevicePropertyChanged);
            // Recorded so the handler can be removed again on disconnect or when the window
            // closes.
            _subscribedDevices.Add(device);

            // The device is only listed if HandleDeviceUpdate accepts it; it stays subscribed
            // either way, so a later transport change can still add it.
            HandleDeviceUpdate(device);
        }

        /// <summary>
        /// Handles the Disconnected event of the device control.
        /// </summary>
        /// <param name="device">The device.</param>
        protected void DeviceDisconnectedEventHandler(IDevice device)
        {
            // Remove subscription
            device.PropertyChanged -= new PropertyChangedEventHandler(this.OnDevicePropertyChanged);
            // Takes the device out of the cleanup list and then removes its entry from the display
            // list if it has one.
            _subscribedDevices.Remove(device);


            DeviceWizardCommandViewModel item = this.GetDeviceViewModel(device);
            // A device that was never listed, for example the source device or an incompatible
            // one, has no entry to remove.
            if (item == null)
            {
                return;
            }
            this.ConnectedDevices.Remove(item);
            // Raised as well as the collection's own change notification, so bindings that watch
            // the property itself also refresh.
            this.OnPropertyChanged("ConnectedDevices");
        }

        /// <summary>
        /// Handles the device update.
        /// </summary>
        /// <param name="device">The device.</param>
        protected void HandleDeviceUpdate(IDevice device)
        {
            // Check if the device is in the same mode as the source device, so that the user cannot chose 
            // a incompatible devices if the source device is in backup mode vs loader mode.
            if (!((this.SwitchWizardInternalData.SourceDevice.Capabilities.DeviceSwitchedByLoaderClient &&
                        device.Capabilities.DeviceSwitchedByLoaderClient)
                   || (!this.SwitchWizardInternalData.SourceDevice.Capabilities.DeviceSwitchedByLoaderClient &&
                        !device.Capabilities.DeviceSwitchedByLoaderClient)))
            {
                // The condition passes only when the source and the candidate agree on
                // DeviceSwitchedByLoaderClient. For example, a source with true and a candidate
                // with false returns here, so a device in loader mode and one in backup mode are
                // never paired.
                return;
            }

            DeviceWizardCommandViewModel viewModel = this.GetDeviceViewModel(device);

            // USB support decides whether the device is listed: supported adds an entry if there
            // is none, unsupported removes an existing entry.
            if (device.TransportSupported(TransportType.Usb))
            {
                // The device is already listed
                if (viewModel != null)
                {
                    // Returning here stops repeated transport notifications from adding duplicate
                    // entries for the same device.
                    return;
                }

                // Perform some additional security checks for the New Device Wizard
                if (this.SwitchWizardMode == Mode.NewDeviceMode)
                {
                    // In New Device mode only the device the New Device Wizard was started for,
                    // matched by PIN, may be offered.
                    IDevice targetDevice = this.NewDeviceWizardContext.NewDevice as IDevice;

                    if (device.PIN != targetDevice.PIN)
                    {
                        return;
                    }
                }

                // The entry starts with status Ok. Its own UpdateStatusDelegate is wrapped into a
                // delegate and handed to the command, so the login task can change this entry's
                // status display.
                DeviceWizardCommandViewModel item = new DeviceWizardCommandViewModel(device, TargetDeviceStatus.Ok);
                DeviceWizardCommandUpdateStatusDelegate statusDelegate = new DeviceWizardCommandUpdateStatusDelegate(item.UpdateStatusDelegate);
                ICommand command = this.CreateDeviceCommand(device, statusDelegate);
                item.InternalCommand = command;
                // Back reference from the entry to this view model.
                item.NewDeviceSelectionViewModel = this;
                this.ConnectedDevices.Add(item);
            }
            else
            {
                if (viewModel == null)
                {
                    return;
                }

                // The device can no longer be used over USB, so its entry is taken out of the
                // selection.
                this.ConnectedDevices.Remove(viewModel);
            }
            this.OnPropertyChanged("ConnectedDevices");
        }
        #endregion

        #region public properties
        /// <summary>
        /// Gets the connected devices.
        /// </summary>
        /// <value>The connected devices.</value>
        public ObservableCollection<DeviceWizardCommandViewModel> ConnectedDevices { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [device not selected].
        /// </summary>
        /// <value><c>true</c> if [device not selected]; otherwise, <c>false</c>.</value>
        public bool DeviceNotSelected
        {
            get
            {
                return _deviceNotSelected;
            }
            set
            {
                // Every assignment raises the notification, even when the value does not change.
                _deviceNotSelected = value;
                this.OnPropertyChanged("DeviceNotSelected");
            }
        }


       
        /// <summary>
        /// Creates the device command.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="statusDelegate">The status delegate.</param>
        /// <returns></returns>
        private ICommand CreateDeviceCommand(IDevice device,
            DeviceWizardCommandUpdateStatusDelegate statusDelegate)
        {
            // The command captures the device and the entry's status delegate, so each listed
            // device gets its own login and check sequence.
            return new CommandBase(
                param =>
                {
                    // Cleared when the user picks a device and set back to true when the login
                    // task completes or fails.
                    this.DeviceNotSelected = false;

                    // Only in normal mode does the chosen device become the desktop's current
                    // device before login.
                    if (this.SwitchWizardMode == Mode.NormalDeviceMode)
                    {
                        DesktopManagement.SetDesktopCurrentDevice(device);
                    }

                    // The status begins as Ok and only gains flags; the version check and the
                    // navigation below run only while it still equals Ok.
                    TargetDeviceStatus status = TargetDeviceStatus.Ok;
                    // Written on the worker thread and read in the completion callback, so a login
                    // failure reaches the checks without being thrown out of the task.
                    DeviceConnectionException loginError = null;

                    Task loginTargetDevice = new Task("DeviceCommand login traget device task");
                    loginTargetDevice.AddOperation(
                        () =>
                        {
                            // Invoke blocks the worker until the UI thread has shown the
                            // initializing status on the entry.
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                statusDelegate(TargetDeviceStatus.InitializingDevice);
                            }));

                            // Login is only attempted when the device is not connected yet; a
                            // device that is already connected goes straight to the checks.
                            if (!device.IsConnected)
                            {
                                try
                                {
                                    DesktopManagement.DeviceLogin(device);
                                }
                                catch (DeviceConnectionException ex)
                                {
                                    // Only DeviceConnectionException is caught here; other
                                    // exceptions leave the operation and reach ExceptionDelegate
                                    // below.
                                    loginError = ex;
                                    LogService.Logger.Error("DeviceLogin failed", ex);
                                }
                            }

                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                // The entry returns to Ok even after a failed login; the failure
                                // is reported through the completion callback.
                                statusDelegate(TargetDeviceStatus.Ok);
                            }));
                        }
                     );

                    loginTargetDevice.WhenComplete(
                        () =>
                        {
                            // Set back to true whatever the outcome, before the login result is
                            // checked.
                            this.DeviceNotSelected = true;

                            if (loginError != null)
                            {
                                // The LoginFailed flag is added, so the version check and the
                                // navigation below are skipped and the entry shows the failure
                                // instead.
                                status |= TargetDeviceStatus.LoginFailed;

                                // A failure with this one error code gets no dialog here; any
                                // other login error shows a modal error dialog on the UI thread.
                                if (loginError.ErrorCode != DeviceConnectionErrorCode.WissControlConnectionsExceeded)
                                {
                                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        DesktopMessageBoxViewModel vm = new DesktopMessageBoxViewModel();
                                        DesktopDialogWindow dia = new DesktopDialogWindow(vm);

                                        vm.Image = "/CalneVio.BackupRestore;component/Resources/error.png";
                                        vm.MessageText = Language.WizardLoginError;
                                        vm.ExplanationText = Language.WizardLoginlErrorDes;

                                        // Modal, so this callback waits for the user to close the
                                        // dialog before it goes on to the status checks.
                                        dia.ShowModalWindow();
                                    }));
                                }

                            }


                            // The version check applies only to a tablet source, and only when
                            // media or application data will be copied, as chosen with the static
                            // flags on the options page.
                            if (status == TargetDeviceStatus.Ok)
                            {
                                // Don't allow a target tablet with a lower version than the source tablet
                                if (this.SwitchWizardInternalData.SourceDevice.DeviceClass == DeviceClassType.Tablet)
                                {
                                    // Only check if the user is copying media or application data
                                    if (DeviceSwitchOptionsViewModel.BackupMediaData ||
                                        DeviceSwitchOptionsViewModel.BackupApplicationData)
                                    {
                                        LogService.Logger.Info("NewDeviceSelectionViewModel: Check if the target device's version is lower than the source device.");

                                        VersionInfo sourceVersion = new VersionInfo(this.SwitchWizardInternalData.SourceDevice.BundleVersion);
                                        VersionInfo targetVersion = new VersionInfo(device.BundleVersion);

                                        LogService.Logger.InfoFormat("NewDeviceSelectionViewModel: source version {0}, target version {1}.",
                                            sourceVersion.ToString(),
                                            targetVersion.ToString());

                                        // A positive CompareTo means the source's bundle version
                                        // is newer than the target's. For example, a source that
                                        // compares greater than the target sets LowVersion, so
                                        // data is never restored onto an older tablet.
                                        if (sourceVersion.CompareTo(targetVersion) > 0)
                                        {
                                            status |= TargetDeviceStatus.LowVersion;
                                        }
                                    }
                                }
                            }

                            // All remaining work, including the configuration writes and the
                            // navigation, runs synchronously on the UI thread.
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                if (status == TargetDeviceStatus.Ok)
                                {

                                    // The chosen device becomes the switch target, and both
                                    // devices are added to the shared wizard data under the common
                                    // key for later pages.
                                    this.SwitchWizardInternalData.TargetDevice = device;
                                    CommonWizardData cwd = new CommonWizardData(
                                        this.SwitchWizardInternalData.SourceDevice,
                                        this.SwitchWizardInternalData.TargetDevice);
                                    this.WizardWindow.WizardData.Add(Constants.WizardType.Common, cwd);
                                    // Update the DWX config files

                                    ConfigurationSetting hasRunNewDeviceWizard = null;
                                    ConfigurationManager configurationManager = DesktopApplication.Resolver.Resolve<ConfigurationManager>();

                                    // Mark the device as having run the New Device Wizard.
                                    ConfigurationSection configSectionDevice = configurationManager.LoadOrCreateConfigurationSection(configurationManager.DeviceConfiguration, device.PIN.ToString());
                                    // Settings are kept in a section named after the device PIN,
                                    // with a NewDeviceWizard subsection; both are created if they
                                    // do not exist.
                                    ConfigurationSection configSectionDeviceNDW = configurationManager.LoadOrCreateConfigurationSection(configSectionDevice, "NewDeviceWizard");
                                    hasRunNewDeviceWizard = configurationManager.LoadOrCreateConfigurationSetting(configSectionDeviceNDW, "HasRunNewDeviceWizard", false);
                                    // The flag starts out false when it is first created; it is
                                    // set, committed and saved to file only the first time, so
                                    // selecting the device again does not save the configuration
                                    // again.
                                    if (!hasRunNewDeviceWizard.GetValue<bool>())
                                    {
                                        hasRunNewDeviceWizard.SetValue(true);
                                        hasRunNewDeviceWizard.Commit();
                                        ConfigurationService conServe = DesktopApplication.Resolver.Resolve<ConfigurationService>();
                                        conServe.SaveConfiguration();
                                    }

                                    if (device.DeviceClass != DeviceClassType.Tablet)
                                    {
                                        // The key is built from the source device PIN. For
                                        // example, a PIN that prints as 1234 gives
                                        // 1234\BesIntegration\Configured, which is looked up at
                                        // file level.
                                        string activateDevSentencekey = string.Format("{0}\\BesIntegration\\Configured", this.SwitchWizardInternalData.SourceDevice.PIN.ToString());
                                        ConfigurationSetting cs = configurationManager.GetConfiguration(activateDevSentencekey, ConfigurationLevel.File);

                                        LogService.Logger.InfoFormat("DeviceWizard: Bes status. {0}", cs == null ? "NONE" : cs.OriginalValue);
                                        string activationMessage = string.Empty;
                                        // The wireless reactivation message is chosen only when
                                        // the source device had BES active and no Configured
                                        // setting exists for it.
                                        if((BackupDeviceViewModel.IsBesActiveinSourceDevice == true)
                                            && (cs == null))
                                        {
                                            activationMessage = Language.ReactivateDeviceWirelessly;
                                            
                                            LogService.Logger.InfoFormat("DeviceWizard: Bes Activation Message set.");
                                        }
                                    }

                                    IDevice sourceDevice = this.SwitchWizardInternalData.SourceDevice;
                                    IDevice targetDevice = this.SwitchWizardInternalData.TargetDevice;

                                    // Settings are copied from the source to the target before any
                                    // navigation, whichever way the wizard goes next.
                                    CalneVio.Common.Commands.CopyDeviceSettingsArgs argument =
                                        new CalneVio.Common.Commands.CopyDeviceSettingsArgs(sourceDevice, targetDevice);

                                    CalneVio.Common.Commands.InternalCommands.CopySettingsToTargetDevice.Execute(argument);

                                    // Records on the New Device Wizard context, when there is one,
                                    // that settings came from another device.
                                    if (this.NewDeviceWizardContext != null)
                                    {
                                        this.NewDeviceWizardContext.SettingsTransferredFromAnotherDevice = true;
                                    }

                                    // There is some substitution that happens depending on the target and source devices
                                    if (this.SwitchWizardInternalData.SwitchedByLoaderClient)
                                    {
                                        // In loader-client mode the options page becomes the final
                                        // page, for both wizard contexts that are present.
                                        if (this.DeviceSwitchWizardContext != null)
                                        {
                                            this.DeviceSwitchWizardContext.DeviceOptionsIsFinalPage = true;
                                        }
                                        if (this.NewDeviceWizardContext != null)
                                        {
                                            this.NewDeviceWizardContext.DeviceOptionsIsNotFinalPage = false;
                                        }

                                        // With device files or third-party applications selected,
                                        // the wizard moves on to the restore step; otherwise the
                                        // target is logged out and the restore is skipped.
                                        if (DeviceSwitchOptionsViewModel.CopyDeviceFiles ||
                                            DeviceSwitchOptionsViewModel.CopyThirdPartyApplications)
                                        {
                                            this.WizardWindow.NavigateToAction("Next");
                                            return;
                                        }
                                        else
                                        {
                                            DesktopManagement.DeviceLogout(device);
                                            this.WizardWindow.NavigateToAction("SkipRestore");
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // In backup mode, with neither application nor media data
                                        // selected, the target is logged out and the options page
                                        // becomes final. Either way the wizard jumps to the
                                        // options page.
                                        if (!DeviceSwitchOptionsViewModel.BackupApplicationData &&
                                            !DeviceSwitchOptionsViewModel.BackupMediaData)
                                        {
                                            DesktopManagement.DeviceLogout(device);

                                            var context = this.WizardWindow.Context;

                                            if (this.DeviceSwitchWizardContext != null)
                                            {
                                                this.DeviceSwitchWizardContext.DeviceOptionsIsFinalPage = true;
                                            }
                                            if (this.NewDeviceWizardContext != null)
                                            {
                                                this.NewDeviceWizardContext.DeviceOptionsIsNotFinalPage = false;
                                            }
                                        }
                                        else
                                        {
                                            // There is data to restore, so the options page is
                                            // marked as not final and the restore pages follow it.
                                            if (this.DeviceSwitchWizardContext != null)
                                            {
                                                this.DeviceSwitchWizardContext.DeviceOptionsIsFinalPage = false;
                                            }
                                            if (this.NewDeviceWizardContext != null)
                                            {
                                                this.NewDeviceWizardContext.DeviceOptionsIsNotFinalPage = true;
                                            }
                                        }

                                        this.WizardWindow.NavigateToAction("SkipToOptions");
                                        return;
                                    }
                                }
                                else
                                {
                                    // A failed login or a low version leaves the wizard on this
                                    // page and shows the combined status on the device's entry.
                                    statusDelegate(status);
                                }
                            }));
                        }
                        );

                    // Called when the task throws an exception that the operation did not catch
                    // itself; the selection flag is reset and the entry is marked LoginFailed.
                    loginTargetDevice.ExceptionDelegate = (ex) =>
                        {
                            this.DeviceNotSelected = true;

                            LogService.Logger.Error("DeviceCommand login traget device task", ex);

                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    statusDelegate(TargetDeviceStatus.LoginFailed);
                                }));

                            // Returning false tells the task that the exception has been handled,
                            // so it is not rethrown.
                            return false; // Don't rethrow - we've handled it.
                        };

                    // The login runs on the thread pool, so the UI stays responsive; all UI
                    // changes go through the dispatcher calls above.
                    loginTargetDevice.RunOnThreadPool();
                }
            );
        }

        /// <summary>
        /// Gets the device manager.
        /// </summary>
        /// <value>The device manager.</value>
        private IDeviceManager DeviceManager { get; set; }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public ICommand NextCommand { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [delete old data].
        /// </summary>
        /// <value><c>true</c> if [delete old data]; otherwise, <c>false</c>.</value>
        public bool DeleteOldData { get; set; }

        #endregion
    }
}
