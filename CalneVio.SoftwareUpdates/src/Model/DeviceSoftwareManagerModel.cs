/*
 * Tracks the software state of one device: the current versions read from it, a newer bundle found
 * by an update check, and whether an application loader upgrade must come first. Listeners learn
 * of changes through NewInformationAvailable. CheckSoftwareUpdates schedules a device work item
 * that connects a loader client and queries bundles on a long-running task, optionally
 * pre-downloading the update, and signals _softwareCheckCompletionEvent when the check ends.
 * PerformUpgrade runs a SoftwareUpdateOperation, reports the outcome in dialogs and notifications,
 * then refreshes state and may recheck. Bricked-device handling blocks the device view with a
 * restore prompt, and the exit commands toggle FeatureDisabled and cancel the token source that
 * scheduled work shares.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Notification;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using static CalneVio.Common.Commands.InternalCommands;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Common.Notifications;
using CalneVio.Services.Configuration;
using CalneVio.Services.Interfaces;
using CalneVio.SoftwareUpdates.ViewModel;
using Registry=Microsoft.Win32.Registry;

namespace CalneVio.SoftwareUpdates.Model
{
    public class DeviceSoftwareManagerModel : IDeviceClient, CalneVio.Services.Common.Scheduler.ISchedulerClient
    {
        /// <summary>
        /// Its token is passed to the scheduled work item, the check task and each update
        /// operation; it is cancelled only in OnApplicationExitBackground.
        /// </summary>
        private readonly CancellationTokenSource _deviceConnectedTokenIssuer;
        /// <summary>
        /// Non-null while the device view is blocked by the bricked-device screen; it is disposed
        /// and cleared when the device goes online, detaches or stops being bricked.
        /// </summary>
        private IDeviceViewControlSession _brickedDeviceViewControlSession = null;
        /// <summary>
        /// Set by any write to IsCheckingForSoftwareUpdates, so IsNoUpdateAvailable stays false
        /// until a check has been started at least once.
        /// </summary>
        private bool _updateCheckInitiatedAtleastOnce = false;
        /// <summary>
        /// Manual reset: reset at the start of each check and set on every exit path of it, so
        /// synchronous callers and background exit can wait on it.
        /// </summary>
        public ManualResetEvent _softwareCheckCompletionEvent;

        /// <summary>
        /// Cleared by the operation's own completion callback; while non-null, an interactive exit
        /// query is cancelled.
        /// </summary>
        private SoftwareUpdateOperation _currentOperation = null;

        public IDevice Device
        {
            get { return _device; }

            // Listeners raised here run before _device and the current versions are updated below,
            // so they still see the previous device's values.
            private set
            {
                if (value != null)
                {
                    _devicePropertiesEventHandlers = new PropertyChangedEventHandler(device_PropertyChanged);
                    value.PropertyChanged += _devicePropertiesEventHandlers;

                    if (NewInformationAvailable != null)
                    {
                        NewInformationAvailable(this, new DeviceSoftwareManagementEventArgs(this,
                            SoftwareManagementEventType.CurrentSoftwareAvailable));
                    }
                }
                else
                {
                    _newSoftwareVersion = string.Empty;
                    // Removes the stored delegate from the device being replaced; the same
                    // instance must be used for the unsubscribe to match.
                    if (_devicePropertiesEventHandlers != null) _device.PropertyChanged -= _devicePropertiesEventHandlers;
                    if (NewInformationAvailable != null)
                    {
                        NewInformationAvailable(this,
                            new DeviceSoftwareManagementEventArgs(this,
                            SoftwareManagementEventType.CurrentSoftwareAvailable | SoftwareManagementEventType.NewSoftwareAvailable));
                    }
                }

                _device = value;
                UpdateSoftwareVersion();
            }
        }
        private IDevice _device;

        public IDeviceViewModel DeviceViewModel { get; private set; }

        public bool IsNoUpdateAvailable
        {
            get
            {
                // Example: a first check that found no bundle gives true; before any check, or
                // while one runs, it gives false.
                return (_updateCheckInitiatedAtleastOnce && !IsCheckingForSoftwareUpdates && !_isNewSoftwareAvailable);
            }
        }

        public  string NewSRVersion
        {
            get { return _newSoftwareVersion; }
            // Any non-null value, including an empty string, marks new software as available;
            // RefreshSoftwareVersionState writes null to clear it.
            private set 
            { 
                _newSoftwareVersion = value;
                _isNewSoftwareAvailable = (null != _newSoftwareVersion) ? true : false;
                 NewInformationAvailable(this, new DeviceSoftwareManagementEventArgs(this, SoftwareManagementEventType.NewSoftwareAvailable)); 
            }
        }
        private string _newSoftwareVersion;

        public string NewOSVersion { get; private set; }

        public string BundleDescription
        {
            get { return _bundleDescription; }
            private set
            {
                // Only the escaped "&lt;" is turned back into "<"; other escapes stay as they are.
                // Example: "a &lt;b&gt;" becomes "a <b&gt;".
                string newVal = value;

                if (value.Contains("&lt;"))
                {
                    newVal = value.Replace("&lt;", "<");
                }

                _bundleDescription = newVal;
            }
        }
        private string _bundleDescription;
        private bool _isNewSoftwareAvailable = false;
        private bool _isRadioUpgrade = false;
        /// <summary>
        /// Filled by GetPrerequisiteLoader during a check; non-empty makes PerformUpgradeInternal
        /// upgrade the loader instead of the device. RefreshSoftwareVersionState empties it.
        /// </summary>
        private string _loaderUpgradeUrl;

        public bool IsCurrentSoftwareVersionAvailable
        {
            get { return (!string.IsNullOrEmpty(CurrentSRVersion) || !string.IsNullOrEmpty(CurrentOSVersion)); }
        }
        public bool IsNewSoftwareAvailable
        {
            get { return _isNewSoftwareAvailable; }
        }

        public bool IsRadioUpgrade
        {
            get { return _isRadioUpgrade; }
        }

        public string CurrentSRVersion { get; set; }
        public string CurrentOSVersion { get; set; }
        public string CurrentSoftwareRelease
        {
            // Falls back to localized "information unavailable" text when no current release
            // version is known.
            get
            {
                if (!string.IsNullOrEmpty(CurrentSRVersion))
                {
                    return CurrentSRVersion;
                }
                return Resources.Language.InformationUnavailable;
            }
        }

        public bool IsLoaderUpgradeRequired
        {
            get
            {
                return !string.IsNullOrEmpty(_loaderUpgradeUrl);
            }
        }

        public bool IsAutoUpdateEnabled
        {
            get
            {
                // Read from the current user's registry on every access, so a changed setting
                // takes effect at the next check.
                var autoUpdateReg = new RegistryEntry("Software\\Research In Motion\\GallaVia 10 Desktop\\DesktopAutoUpdate",
                                                                        "AutoDownload", "True", "AutoUpdateEnabled", Registry.CurrentUser);
                string s = autoUpdateReg.GetValue<string>();
                // Convert.ToBoolean accepts "True"/"False" in any case and gives false for null;
                // any other text throws FormatException.
                return Convert.ToBoolean(s);
            }
        }

        private PropertyChangedEventHandler _devicePropertiesEventHandlers;

        private ModuleFeatues _activeFeatures;

        private bool _isCheckingForSoftwareUpdates;

        public bool IsCheckingForSoftwareUpdates
        {
            get { return _isCheckingForSoftwareUpdates; }
            set
            {
                // Every assignment, false included, marks a check as started and raises
                // UpdateCheckStateInformation.
                _isCheckingForSoftwareUpdates = value;
                _updateCheckInitiatedAtleastOnce = true;
                NewInformationAvailable(this, new DeviceSoftwareManagementEventArgs(this, SoftwareManagementEventType.UpdateCheckStateInformation));
            }
        }

        public event EventHandler<DeviceSoftwareManagementEventArgs> NewInformationAvailable;
        /// <summary>
        /// Guards _updatePreDownloadCancelAction; a non-null action means a pre-download is running
        /// and holds how to cancel it.
        /// </summary>
        private object _updatePreDownloadMgmtLock = new object();
        private Action _updatePreDownloadCancelAction = null;

        /// <summary>
        /// Bit flags combined in _activeFeatures; FeatureDisabled is added and removed at run time
        /// by the exit handlers and blocks PerformUpgradeInternal.
        /// </summary>
        [Flags]
        public enum ModuleFeatues
        {
            SoftwareUpdates = 0x01,
            BrickedDeviceRecovery = 0x02,
            FeatureDisabled = 0x04,
        }

        #region Construction
        public DeviceSoftwareManagerModel(IDevice device, IDeviceViewModel deviceView, ModuleFeatues featuresActivated)
        {
            // Created before Device is assigned, because the assignment leads to state that later
            // checks and operations read.
            _deviceConnectedTokenIssuer = new CancellationTokenSource();
            _newSoftwareVersion = string.Empty;
            DeviceViewModel = deviceView;
            // The Device setter raises NewInformationAvailable, but no listener can be attached
            // yet, so at construction it only subscribes and loads the current versions.
            Device = device;
            _activeFeatures = featuresActivated;

            // Starts unsignalled; a synchronous wait before any check has run would block until a
            // check completes.
            this._softwareCheckCompletionEvent = new ManualResetEvent(false);

            // Only a device already bricked at construction is handled here, synchronously; later
            // IsBricked changes arrive through device_PropertyChanged on the dispatcher.
            if ((featuresActivated & ModuleFeatues.BrickedDeviceRecovery) == ModuleFeatues.BrickedDeviceRecovery
                && device != null && device.IsBricked)
                HandleBrickedDeviceNotification();

            // Registers with the shared exit commands so this model can veto an interactive exit,
            // toggle FeatureDisabled and cancel background work.
            var queryApplicationExit = new DelegateCommand<QueryApplicationExitData>(OnQueryApplicationExit);
            QueryApplicationExit.RegisterCommand(queryApplicationExit);
            ApplicationExit.RegisterCommand(new CommandBase(OnApplicationExit));
            BackgroundApplicationExit.RegisterCommand(new CommandBase(OnApplicationExitBackground));
        }
        #endregion

        #region External methods
        internal void CheckSoftwareUpdates(bool isSynchronous)
        {
            // Read once so a concurrent change of Device does not affect which device schedules
            // the check.
            var dev = Device;

            if (dev == null)
            {
                LogService.Logger.Error("Cannot check for software updates if there is no device set.");
                return;
            }

            // A running pre-download already holds the loader client, so a second check is skipped
            // rather than queued.
            if (IsUpdatePreDownloadInProgress)
            {
                LogService.Logger.Debug("Skip device software update check as a pre-download operation is in progress");
                return;
            }

            IsCheckingForSoftwareUpdates = true;
            // Reset before scheduling, so a waiter blocks until this check, not an earlier one,
            // ends.
            this._softwareCheckCompletionEvent.Reset();

            var progress = new ProgressViewModel();


            var workItem = dev.WorkFactory.CreateDeviceOperationWorkItem(this, Resources.Language.CheckSoftwareUpdates, null, TransportType.Any, true, CalneVio.Services.Common.Scheduler.WorkType.VisibleOperation,
                delegate(IDevice acquiredDevice, object acquiredToken, DeviceAcquireResult result)
                {
                    try
                    {
                        if (result != DeviceAcquireResult.Success)
                        {
                            this.IsCheckingForSoftwareUpdates = false;
                            this._softwareCheckCompletionEvent.Set();
                            return;
                        }

                        ILoaderClient loaderClient = null;
                        List<string> warnings = new List<string>();
                        var loaderClientEventHandler = new LoaderClientEventHandler(progress, warnings);
                        loaderClient = acquiredDevice.CreateLoaderClient(acquiredToken, loaderClientEventHandler);
                        // The progress view's cancel button cancels the loader client's current
                        // call.
                        progress.CancelCommand = new CommandBase(arg => loaderClient.CancelOperation());
                        // Read before connecting; it is the input to GetBundleSummary inside the
                        // task.
                        var deviceInformation = acquiredDevice.GetTargetDeviceInfo(acquiredToken);
                        if (!loaderClient.ConnectDevice(false, false, true))
                        {
                            LogService.Logger.Debug("[DeviceSoftwareManagerModel]: Failed to connect to _device");
                            this.IsCheckingForSoftwareUpdates = false;
                            loaderClient.Dispose();
                            this._softwareCheckCompletionEvent.Set();
                            return;
                        }

                        // The bundle query and optional download run on a long-running task so the
                        // acquire callback returns at once; the finally block owns disconnecting,
                        // disposing and signalling completion.
                        var t = new Task(delegate()
                        {
                            try
                            {
                                var bundles = loaderClient.GetBundleSummary(deviceInformation, true, true);
                                // An empty summary ends the check without touching NewSRVersion,
                                // so the previous result stands.
                                if (bundles == null || bundles.Bundles == null || bundles.Bundles.Length == 0)
                                {
                                    LogService.Logger.InfoFormat("[DeviceSoftwareManagerModel]: {0} GetBundleSummary returned null or empty.", Device.PIN);
                                    return;
                                }

                                var loaderUrl = "";
                                // Fills loaderUrl; an empty result later means no loader upgrade
                                // is needed, a false return aborts the check.
                                if (!loaderClient.GetPrerequisiteLoader(ref loaderUrl))
                                {
                                    LogService.Logger.ErrorFormat("[DeviceSoftwareManagerModel]: {0} Failed to check for AppLoader update", Device.PIN);
                                    return;
                                }

                                // A null best bundle leaves all version state unchanged; the
                                // finally block still clears the checking flag.
                                IBundleInfo bundle = bundles.GetBestBundleForDevice(Device);
                                if (bundle != null)
                                {
                                    bool success = true;
                                    // Assigning through the setter raises NewSoftwareAvailable to
                                    // listeners.
                                    NewSRVersion = bundle.BundleVersion;
                                    NewOSVersion = bundle.PlatformVersion;
                                    BundleDescription = bundle.Description;
                                    this._isRadioUpgrade = bundle.RadioUpgrade;
                                    
                                    this._loaderUpgradeUrl = loaderUrl;
                                    // Cleared here so listeners stop showing a check while a
                                    // pre-download may still take a long time.
                                    this.IsCheckingForSoftwareUpdates = false;
                                    if (IsAutoUpdateEnabled)
                                    {
                                        if (loaderClient.SetPreferredBundle(bundle.ID))
                                        {
                                            IAppUpdateSummary updateSummary = loaderClient.GetAppUpdateSummary(true, true, false, true, true);
                                            // Pre-download starts only when the loader reports
                                            // that some action is needed and validation returns no
                                            // error message.
                                            if (updateSummary.RequiredAction != UpdateAction.None)
                                            {
                                                IValidationResult validationResult = loaderClient.ValidateUpdate();
                                                if (string.IsNullOrEmpty(validationResult.ErrorMessage))
                                                {
                                                    if (IsUpdatePreDownloadInProgress)
                                                    {
                                                        // Cancels and drops any earlier pre-download before
                                                        // registering this one.
                                                        UnregisterUpdatePreDownload(false);
                                                    }
                                                    // Registering makes IsUpdatePreDownloadInProgress
                                                    // true, so other checks are skipped and an upgrade
                                                    // or background exit can cancel this download.
                                                    this.RegisterUpdatePreDownload(() => loaderClient.CancelOperation());
                                                    success = loaderClient.DownloadUpdate();

                                                    LogService.Logger.DebugFormat("Pre-downloading device software update finished. Result: {0}", success);
                                                    // Passing true clears the registration without
                                                    // invoking the cancel action.
                                                    UnregisterUpdatePreDownload(true);
                                                }
                                                else
                                                {
                                                    LogService.Logger.ErrorFormat("Failed validating device software update. Error: {0}"
                                                        , validationResult.ErrorMessage);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            LogService.Logger.ErrorFormat("Failed to set preferred device software bundle. Bundle ID: {0}", bundle.ID);

                                        }

                                        // success stays true unless DownloadUpdate returned false,
                                        // so the earlier failure branches log only their own
                                        // messages.
                                        if (!success)
                                        {
                                            LogService.Logger.ErrorFormat("Failed to download device software update");
                                        }

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogService.Logger.ErrorFormat("[DeviceSoftwareManagerModel]: {0} Failed to check for AppLoader update, Exception: {1}", Device.PIN, ex);
                            }
                            finally
                            {
                                // Runs on every path out of the task, including early returns and
                                // exceptions, so the flag and completion event are always
                                // restored.
                                this.IsCheckingForSoftwareUpdates = false;
                                if (loaderClient != null)
                                {
                                    // Disconnects and disposes here because the task, not the
                                    // acquire callback, is the last user of the connection.
                                    loaderClient.DisconnectDevice();
                                    loaderClient.Dispose();
                                }
                                this._softwareCheckCompletionEvent.Set();
                            }
                        },
                        _deviceConnectedTokenIssuer.Token,
                        TaskCreationOptions.LongRunning);
                        t.Start();
                    }
                    catch(Exception)
                    {
                        // Restores state for failures before the task starts, then rethrows so the
                        // scheduler sees the exception.
                        this.IsCheckingForSoftwareUpdates = false;
                        this._softwareCheckCompletionEvent.Set();
                        throw;
                    }
                }, _deviceConnectedTokenIssuer.Token);

            // If the scheduler refuses the work item, the callback never runs, so the check is
            // ended here.
            if (!dev.WorkScheduler.Schedule(workItem))
            {
                this.IsCheckingForSoftwareUpdates = false;
                this._softwareCheckCompletionEvent.Set();
            }

            if (isSynchronous)
            {
                // Blocks the caller until the task's finally block or one of the failure paths
                // sets the event.
                this._softwareCheckCompletionEvent.WaitOne();
            }
        }

        private void RegisterUpdatePreDownload(Action cancelAction)
        {
            lock (_updatePreDownloadMgmtLock)
            {
                // Replaces any existing action without invoking it; callers unregister the
                // previous one first.
                _updatePreDownloadCancelAction = cancelAction;
            }
        }

        private void UnregisterUpdatePreDownload(bool operationCompleted)
        {
            lock (_updatePreDownloadMgmtLock)
            {
                if (_updatePreDownloadCancelAction != null)
                {
                    // false means the download is being abandoned, so its cancel action runs,
                    // while the lock is held; either way the registration is cleared.
                    if (!operationCompleted)
                    {
                        LogService.Logger.DebugFormat("Cancel update pre-download operation");
                        _updatePreDownloadCancelAction();
                    }
                    LogService.Logger.DebugFormat("Unregister update pre-download operation");
                    _updatePreDownloadCancelAction = null;
                }
            }
        }

        private bool IsUpdatePreDownloadInProgress
        {
            get
            {
                bool result;
                lock (_updatePreDownloadMgmtLock)
                {
                   // Read under the lock so it agrees with concurrent register and unregister
                   // calls.
                   result = (_updatePreDownloadCancelAction != null);
                }
                return result;
            }
        }


        internal void PerformUpgrade(ProgressViewModel progress, bool isSynchronous, SoftwareUpdateOperation.CompleteHandler onUpgradeCompleted)
        {
            // Local to this call, so each upgrade has its own signal independent of the check's
            // completion event.
            var completionEvent = new ManualResetEvent(false);

            this.PerformUpgradeInternal(progress,
                // Called after SW update completed (success or failure)
                delegate(bool success, List<string> errors, List<string> warnings, string version, bool cancelCalled, bool perfomingLoaderUpdate)
                {
                    // Set first, so a synchronous caller resumes while the dialogs below may still
                    // be showing. If PerformUpgradeInternal completes immediately, it is set
                    // before WaitOne and nothing blocks.
                    completionEvent.Set();

                    if (errors == null)
                        errors = new List<string>();
                    // Example: success false with null errors yields one generic UpdateError
                    // entry, so a failure is never reported silently.
                    if (!success && errors.Count == 0)
                        errors.Add(Resources.Language.UpdateError);

                    if (warnings == null)
                        warnings = new List<string>();

                    // Notify any listener.
                    if (onUpgradeCompleted != null)
                        onUpgradeCompleted(success, errors, warnings, version, cancelCalled, perfomingLoaderUpdate);

                    // Report results in UI.
                    var notificationService = SoftwareUpdatesAndBrickedDeviceRecovery.Resolver.Resolve<INotificationsService>();
                    // A cancelled update gives one informational notification; warnings and errors
                    // are not shown.
                    if (cancelCalled)
                    {
                        notificationService.Notify(_device, Resources.Language.UpdateCancelled, Resources.Language.UpdateCancelled, (p) => { }, NotificationSeverity.Information);
                    }
                    else
                    {
                        // Each warning and error shows a modal dialog and then a notification, one
                        // after another on the callback's thread.
                        foreach (string warning in warnings)
                        {
                            MessageDialogBox.ShowMessage(Resources.Language.UpdateWarning, Resources.Language.UpdateWarning, warning, MessageBoxImage.Warning, MessageBoxButton.OK);
                            notificationService.Notify(_device, Resources.Language.UpdateWarning, warning, (p) => { }, NotificationSeverity.Information);
                        }
                        foreach (string error in errors)
                        {
                            MessageDialogBox.ShowMessage(Resources.Language.UpdateError, Resources.Language.UpdateError, error, MessageBoxImage.Error, MessageBoxButton.OK);
                            notificationService.Notify(_device, Resources.Language.UpdateError, error, (p) => { }, NotificationSeverity.Information);
                        }
                        if (warnings.Count == 0 && errors.Count == 0)
                        {
                            // The success toast appears only when there were no warnings or errors
                            // and the result is not a loader upgrade.
                            if (success && !perfomingLoaderUpdate)
                            {
                                var not = DesktopApplication.Resolver.Resolve<INotifier>();
                                not.Notify(new NotificationMessage { Title = Resources.Language.SoftwareUpdateCompleteToast, Message = string.Format(Resources.Language.SoftwareUpdateCompleteSummary, version), Target = _device, Severity = NotificationSeverity.Success });
                            }
                        }
                    }

                });

            if (isSynchronous)
            {
                completionEvent.WaitOne();
            }
        }


        private void PerformUpgradeInternal(ProgressViewModel progress, SoftwareUpdateOperation.CompleteHandler onComplete)
        {
            // Set during the exit query; reports failure at once, which PerformUpgrade turns into
            // a generic error.
            if ((_activeFeatures & ModuleFeatues.FeatureDisabled) == ModuleFeatues.FeatureDisabled)
            {
                if (onComplete != null)
                    onComplete(false, null, null, null, false, false);
                return;
            }

            if (_currentOperation != null)
            {
                // The old operation is only forgotten here, not stopped; its own callback will
                // still run and clear _currentOperation.
                LogService.Logger.Error("PerformUpgradeInternal - an existing operation already exists!");

                _currentOperation = null;
            }


            // A pending loader upgrade takes precedence: it requests the "WebSL" component upgrade
            // and reports success with the loader flag set, so no device update and no success
            // toast follow.
            if (IsLoaderUpgradeRequired)
            {
                LogService.Logger.Info("A new Application Loader is required to perform the device upgrade");
                var resolver = SoftwareUpdatesAndBrickedDeviceRecovery.Resolver;
                var loaderUpgradeService = resolver.Resolve<IComponentUpgradeService>();
                if (loaderUpgradeService != null)
                {
                    loaderUpgradeService.UpgradeComponent("WebSL", _loaderUpgradeUrl);
                }

                // Skip the rest of this upgrade attempt.
                if (onComplete != null)
                    onComplete(true, null, null, null, false, true);
                return;
            }

            // A running pre-download is cancelled so it does not hold the loader client while the
            // upgrade runs.
            if (IsUpdatePreDownloadInProgress)
            {
                UnregisterUpdatePreDownload(false);
            }

            _currentOperation = new SoftwareUpdateOperation(Device, DeviceViewModel, _brickedDeviceViewControlSession, NewSRVersion, BundleDescription, progress, delegate(bool success, List<string> errors, List<string> warnings, string newVersion, bool cancelCalled, bool loaderUpgrading)
                {
                    // Clears the operation, re-reads the device versions and clears the new
                    // version; it rechecks only when the update failed or the device is offline.
                    _currentOperation = null;
                    RefreshSoftwareVersionState(false, false, !success || !Device.IsOnline);
                    if (onComplete != null)
                        onComplete(success, errors, warnings, newVersion, cancelCalled, loaderUpgrading);
                });

            // Start operation async.
            _currentOperation.Execute(_deviceConnectedTokenIssuer.Token);
        }

   
        #endregion

        #region IDeviceClient Implementation
        public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            // Always reports success and leaves v unchanged.
            return true;
        }
        #endregion 

        #region IModel Implementation
        public string Status
        {
            get { return "not updated"; }
        }

        public string Name
        {
            get { return "DeviceSoftwareManagerModel"; }
        }
        #endregion

        #region External access internals
        public void UpdateSoftwareVersion()
        {
            // No device means both current versions become empty, which makes
            // IsCurrentSoftwareVersionAvailable false.
            if (_device == null) 
            {
                CurrentSRVersion = string.Empty;
                CurrentOSVersion = string.Empty;
                return;
            }
            
            this.CurrentSRVersion = this._device.BundleVersion;
            this.CurrentOSVersion = this._device.PlatformVersion;
        }
        #endregion

        #region Device IDevice Event handlers

        internal void OnDeviceDisconnected()
        {
            // Clears the version fields directly without raising per-property events; the single
            // combined event below informs listeners, including DeviceDisconnected.
            _newSoftwareVersion = string.Empty;
            this.CurrentSRVersion = string.Empty;
            this.CurrentOSVersion = string.Empty;
            
            NewInformationAvailable(this, new DeviceSoftwareManagementEventArgs(this, SoftwareManagementEventType.CurrentSoftwareAvailable | SoftwareManagementEventType.NewSoftwareAvailable | SoftwareManagementEventType.DeviceDisconnected));
        }

        void device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The device may raise this off the UI thread; the handler touches the device view, so
            // it is posted to the dispatcher.
            if (String.Compare(e.PropertyName, "IsBricked") == 0)
                Application.Current.Dispatcher.BeginInvoke(new Action(HandleBrickedDeviceNotification));

            if (String.Compare(e.PropertyName, "IsOnline") == 0 && Device.IsOnline && _brickedDeviceViewControlSession != null)
            {
                // If the device has gone online and the bricked device view is ongoing, release the bricked device UI.
                _brickedDeviceViewControlSession.Dispose();
                _brickedDeviceViewControlSession = null;
            }

            // A detached device releases the bricked view in the same way as one that comes
            // online.
            if (e.PropertyName == "IsAttached" && !Device.IsAttached && _brickedDeviceViewControlSession != null)
            {
                _brickedDeviceViewControlSession.Dispose();
                _brickedDeviceViewControlSession = null;               
            }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Shows the bricked screen only if none is shown and recovery is enabled, and only for
        /// known devices; otherwise releases the screen once the device is no longer bricked.
        /// </summary>
        void HandleBrickedDeviceNotification()
        {
            if (_brickedDeviceViewControlSession == null
                && (_activeFeatures & ModuleFeatues.BrickedDeviceRecovery) == ModuleFeatues.BrickedDeviceRecovery)
            {
                // Handle the bricked device state.
                if (Device.IsBricked)
                {
                    if (Device.Characteristics != null && !Device.Characteristics.IsKnownDevice)
                    {
                        LogService.Logger.Debug("Unknown bricked Device encountered.  Ignore.");
                        return;
                    }
                    LogService.Logger.Debug("Bricked Device encountered");

                    // The view model may return no control; then nothing is blocked and a later
                    // IsBricked change tries again.
                    _brickedDeviceViewControlSession = DeviceViewModel.GetDeviceViewWireFrameControl();
                    if (_brickedDeviceViewControlSession != null)
                    {

                        BlockedStateBrickedDeviceViewModel brickedStateViewModel = null;
                        brickedStateViewModel = new BlockedStateBrickedDeviceViewModel(Device, new CommandBase(
                            arg =>
                            {
                                // Only Yes starts recovery; No and Cancel leave the bricked screen
                                // as it is.
                                MessageBoxResult res = MessageDialogBox.ShowMessage(Resources.Language.RestoreFactory,
                                    Resources.Language.RestoreFactory, 
                                    Resources.Language.RestoreConfirmDescription, 
                                    MessageBoxImage.Warning,
                                    MessageBoxButton.YesNoCancel);

                                if (res == MessageBoxResult.Yes)
                                {
                                    Task task = new Task(() =>
                                    {
                                        // Perform upgrade activity.
                                        ProgressViewModel progress = new ProgressViewModel();
                                        // Run synchronously on a worker task so the IsBricked
                                        // check afterwards sees the post-update state without
                                        // blocking the UI thread.
                                        PerformUpgrade(progress, true, null);

                                        // Check if upgrade didn't resolve the bricked device state.  If so, restore the 
                                        // bricked device display.
                                        if (this.Device.IsBricked)
                                        {
                                            // Re-blocking is posted to the dispatcher and skipped
                                            // if the session was released meanwhile.
                                            Application.Current.Dispatcher.BeginInvoke(
                                                new Action(() =>
                                                {
                                                    if (_brickedDeviceViewControlSession != null)
                                                        _brickedDeviceViewControlSession.BlockView(brickedStateViewModel);
                                                }));
                                        }
                                    });

                                    task.Start();
                                }
                            }));

                            _brickedDeviceViewControlSession.BlockView(brickedStateViewModel);
                    }
                }
            }
            else if (!Device.IsBricked && _brickedDeviceViewControlSession != null)
            {
                _brickedDeviceViewControlSession.Dispose();
                _brickedDeviceViewControlSession = null;
            }
        }

        /// <summary>
        /// Order: reload or clear current versions, clear the new version, notify listeners, clear
        /// the loader URL, then optionally recheck, which may block when isSynchronous is true.
        /// </summary>
        internal void RefreshSoftwareVersionState(bool isSynchronous, bool setCurrentVersionEmpty, bool recheckSoftwareAvailable)
        {
            if (setCurrentVersionEmpty)
            {
                this.CurrentSRVersion = string.Empty;
                this.CurrentOSVersion = string.Empty;
            }
            else
            {
                UpdateSoftwareVersion();
            }
            // null, unlike an empty string, makes IsNewSoftwareAvailable false through the setter.
            NewSRVersion = null; 
            NewInformationAvailable(this, new DeviceSoftwareManagementEventArgs(this, SoftwareManagementEventType.CurrentSoftwareAvailable | SoftwareManagementEventType.NewSoftwareAvailable));
            this._loaderUpgradeUrl = string.Empty;

            if (recheckSoftwareAvailable)
                CheckSoftwareUpdates(isSynchronous);
        }
        #endregion

        #region Application exit management
        private void OnQueryApplicationExit(QueryApplicationExitData arg)
        {
            // Disable any further SW upgrades.
            _activeFeatures |= ModuleFeatues.FeatureDisabled;

            // Only interactive exits are vetoed; the reason lists the device's friendly name.
            if (arg.IsInteractive && _currentOperation != null)
            {
                arg.SetCancelTrue();
                var content = string.Format(Resources.Language.DeviceUpgradeInProgress, this.Device.FriendlyName); 
                arg.ReasonHtmlList.AppendListItem(content);
            }
        }

        public void OnApplicationExit(object arg)
        {
            // Expects a boxed bool; true keeps upgrades disabled for a forced exit, false
            // re-enables them.
            bool forceClose = (bool)arg;

            if (!forceClose)
            {
                // Okay to resume firmware upgrades.
                _activeFeatures &= ~ModuleFeatues.FeatureDisabled;
            }
            else
            {
                // Fast exit case.
                _activeFeatures |= ModuleFeatues.FeatureDisabled;
            }            
        }


        public void OnApplicationExitBackground(object arg)
        {
            // Cancels a running pre-download and waits for the check task's finally block to set
            // the event before cancelling the shared token.
            if (IsUpdatePreDownloadInProgress)
            {
                UnregisterUpdatePreDownload(false);
                this._softwareCheckCompletionEvent.WaitOne();
            }
            _deviceConnectedTokenIssuer.Cancel();
        }

        #endregion

    }

}
