using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using CalneVio.Services.Device;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.SoftwareUpdates.Resources;

namespace CalneVio.SoftwareUpdates.Model
{
    /// <summary>
    /// Runs one software update on a USB-connected device: reserves it through the work scheduler,
    /// connects a loader client, picks and validates a bundle, installs it, then reports through
    /// the complete handler. Each instance keeps its own error and warning lists and cancel flag.
    /// </summary>
    public class SoftwareUpdateOperation
    {
        private readonly List<string> _errors;
        private readonly List<string> _warnings;
        public delegate void CompleteHandler(bool success, List<string> errors, List<string> warnings, string newVersion, bool cancelCalled, bool performingLoaderUpgrade);
        private readonly CompleteHandler _complete;
        private readonly ProgressViewModel _progress;
        private readonly IDevice _device;
        private readonly IDeviceViewModel _deviceVM;
        /// <summary>
        /// A null or whitespace description leaves the release-details header off the blocking
        /// view.
        /// </summary>
        private readonly string _newBundleVersion; // if null, don't disable OS or radio, else have LoaderClient set preferred bundle
        private readonly string _newBundleDescription;
        private IDeviceViewControlSession _deviceViewControlSession;
        private bool _ownsDeviceControlSession;
        private bool _cancelCalled;
        private ILoaderClient _loaderClient;
        private LoaderClientEventHandler _loaderClientEventHandler;
        private IGlobalOperationUILock _globalUILock;

        public SoftwareUpdateOperation(IDevice device, IDeviceViewModel deviceVM, IDeviceViewControlSession deviceViewControlSession,
            string newBundleVersion, string newBundleDescription, ProgressViewModel progress, CompleteHandler completeHandler)
        {
            _device = device;
            _deviceVM = deviceVM;

            _progress = progress; // make sure this gets set before executing. Do it before view constructed since we bind to it. Otherwise you get a null reference
            _complete = completeHandler;

            _warnings = new List<string>();
            _errors = new List<string>();

            _newBundleVersion = newBundleVersion;
            _newBundleDescription = newBundleDescription;
            _deviceViewControlSession = deviceViewControlSession;
            // A session passed in stays the caller's to dispose; only a session this operation
            // creates itself is disposed in Cleanup.
            _ownsDeviceControlSession = _deviceViewControlSession == null;
        }

        public void Execute(CancellationToken token)
        {
            _cancelCalled = false;

            // The lock is taken before the device null check, so an early failure still holds it;
            // only Cleanup releases it, so the no-device path calls Cleanup too.
            _globalUILock = _deviceVM.AcquireGlobalOperationUILock(false);

            if (_device == null)
            {
                LogService.Logger.Error("Cannot perform software updates if there is no device set.");
                _errors.Add(Language.UpdateError);
                Cleanup();
                // OnComplete reports a failure here because a non-empty error list is what the
                // handler reads as a reason.
                OnComplete(false);
                return;
            }

            var dc = new DefaultDeviceClient
            {
                Name = "SoftwareUpdates - SoftwareUpdateOperation",
                Status = "Performing upgrade",
            };

            var operationItem = _device.WorkFactory.CreateDeviceOperationWorkItem(
                dc,
                Language.UpgradeWarningText,
                _progress,
                TransportType.Usb,
                token: token,
                workItemType: WorkType.Background,
                acquiredCompleteDelegate: (acquiredDevice, acquiredToken, result) =>
                {
                    // Any acquire result other than Success ends the operation after Cleanup;
                    // no loader client exists yet to disconnect.
                    if (result != DeviceAcquireResult.Success)
                    {
                        Cleanup();
                        OnComplete(false);
                    }
                    else
                        // success, so body is executed on an alternate (work) thread
                    {
                        var success = false;
                        try
                        {
                            // The cancel flag is checked between every step because the cancel
                            // command only sets a flag and asks the loader to stop; the work
                            // thread has to notice it itself.
                            if (!_cancelCalled && InitializeLoaderClient(acquiredToken))
                            {
                                if (!_cancelCalled)
                                {
                                    if (DoDeviceWork(acquiredToken))
                                    {
                                        if (!_cancelCalled)
                                        {
                                            success = true;
                                        }
                                    }
                                }
                            }
                            // Errors collected by the event handler or by DoDeviceWork turn a run
                            // that otherwise reached the end into a failure.
                            if (_errors != null && _errors.Count > 0)
                            {
                                success = false;
                            }
                        }
                        catch (Exception)
                        {
                            // Nothing may escape this handler, or the background work thread dies.
                            success = false; // just in case - at this point we don't care about propagating exceptions - BUT (!) we HAVE to keep these exceptions from killing the background thread - no exceptions past here
                        }
                        finally
                        {
                            try
                            {
                                Cleanup(); // make sure to perform relevant cleanup, including freeing the device (via event)
                                // Cleanup runs first so the device, loader client and UI lock are
                                // released before the handler reacts to the outcome.
                                OnComplete(success); // don't call OnComplete until after cleanup
                            }
                            catch (Exception deferredException)
                            {
                                LogService.Logger.Error("Exception thrown in finally", deferredException);
                            }
                        }
                    }
                });

            // Runs on the calling thread before the work is scheduled, so the progress text and
            // cancel command are in place before the background body can use them.
            InitializeProgressView();

            // A refused item never runs its callback, so the operation ends here as well.
            if (!_device.WorkScheduler.Schedule(operationItem))
            {
                Cleanup();
                OnComplete(false);
            }
        }

        // can't do viewmodel inits outside main thread
        private bool InitializeProgressView()
        {
            _progress.Description = Language.UpgradeWarningText;
            _progress.ToastDescription = Language.UpdatingDevice;
            _progress.Details = Language.InitializingSoftwareUpdate;

            if (_deviceViewControlSession == null)
            {
                _deviceViewControlSession = _deviceVM.GetDeviceViewWireFrameControl();
                _ownsDeviceControlSession = true;
            }

            // we're blocking our ViewControlSession with a custom VM that displays info and lets us manage the envelopes around the progress UI

            var updatesViewModel = new BlockingDeviceProgressContentViewModel(_device, _progress);
            if (!string.IsNullOrWhiteSpace(_newBundleDescription))
            {
                updatesViewModel.ActionDetailsHtml = _newBundleDescription;
                updatesViewModel.ActionDetailsHeader = string.Format(Language.UpdateDetailsHeader, _newBundleVersion);
            }

            // the view must be blocked on the UI thread
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // BlockView has to run on the UI thread; BeginInvoke queues it, so the view may
                // appear after the work has started.
                _deviceViewControlSession.BlockView(new BlockedStateCommonViewModel(_device, updatesViewModel));
            }));

            _progress.CancelCommand = new CommandBase(
                arg =>
                {
                    // The cancel command's can-execute check turns false once cancel is set, so a
                    // second click does nothing.
                    if (!_cancelCalled)
                    {
                        _cancelCalled = true;
                        if (_loaderClient != null)
                        {
                            _loaderClient.CancelOperation();
                        }
                        _progress.ToastDescription = Language.Cancelling;
                        if (_loaderClientEventHandler != null)
                        {
                            _loaderClientEventHandler.StopTrackingProgress(Language.Cancelling);
                        }
                    }
                }, arg => !_cancelCalled);

            return true;
        }

        private bool InitializeLoaderClient(object deviceToken)
        {
            // instantiate the eventHandler and LoaderClient as needed
            _loaderClientEventHandler = new LoaderClientEventHandler(_progress, _errors);
            _loaderClient = _device.CreateLoaderClient(deviceToken, _loaderClientEventHandler);
            // The bricked flag goes to ConnectDevice so a device that will not start can still be
            // connected for recovery.
            if (!_loaderClient.ConnectDevice(_device.IsBricked, true, true))
            {
                LogService.Logger.DebugFormat("[DeviceSoftwareManagerModel]: Failed to connect to device: {0}", _device.PIN);
                return false; // couldn't connect - give up now
            }
            return true;
        }

        //all action below is on background thread

        private bool DoDeviceWork(object acquiredToken)
        {
            var updateMessage = String.Empty;
            // this is required to ensure we know the 'current' loader/radio/os/other elements for indexing and/or choosing
            var targetBundleInfo = _device.GetTargetDeviceInfo(acquiredToken);

            // GetBundleSummary will populate FlashItems (list of new images for the device, including bundles for updates) and DeviceItems (current status of device, minus bundle information)

            var bundleSummary = _loaderClient.GetBundleSummary(targetBundleInfo, true, true);

            // A null summary, null bundle array or empty array all mean nothing can be installed,
            // and count as an error.
            if (bundleSummary == null || bundleSummary.Bundles == null || bundleSummary.Bundles.Length == 0)
            {
                // user could have chosen manual queries, and there are no results
                LogService.Logger.InfoFormat("[DeviceSoftwareManagerModel]: {0} GetBundleSummary returned null or empty.", _device.PIN);
                _errors.Add(Language.UpdatesNotAvailable);
                return false; // fatal - no updates available at all
            }

            
                // use helper extension method
                IBundleInfo bestBundle = bundleSummary.GetBestBundleForDevice(_device);
                var availableVersion = new VersionInfo(bestBundle.BundleVersion);
                var currentVersion = new VersionInfo(targetBundleInfo.BundleVersion);
                var currentVersionString = currentVersion.ToString();

                if (_cancelCalled)
                {
                    return false;
                }

                // we need to check if an update to the AppLoader is needed prior to performing the update
                // if an AppLoader update is required, we'll need to do it now
                try
                {
                    string updated = "";
                    // Only the outcome is logged here, and an exception from this check is logged
                    // and swallowed, so the update goes on either way.
                    if (_loaderClient.GetPrerequisiteLoader(ref updated))
                    {
                        if (String.IsNullOrEmpty(updated))
                        {
                            // no update was available
                        }
                        else
                        {
                            LogService.Logger.DebugFormat("[DeviceSoftwareManagerModel]: {0} A new AppLoader is required for upgrading the device", _device.PIN);
                        }
                    }
                    else
                    {
                        // no update was required
                    }
                }
                catch (Exception e)
                {
                    LogService.Logger.ErrorFormat("[DeviceSoftwareManagerModel]: {0} Failed to check for AppLoader update, Exception: {1}", _device.PIN, e);
                }

                // This should be "safe" to call (never returning false)
                // Even if the preferred based selected the OS and Radio were the same as is already loaded, GetDevice information shouldn't change, and this API would succeed without changing any
                // state in the device client.
                if (!_loaderClient.SetPreferredBundle(bestBundle.ID))
                {
                    LogService.Logger.DebugFormat("[DeviceSoftwareManagerModel]: Could not set Preferred Bundle to: {0} for bundle version:{1}", bestBundle.ID, bestBundle.PlatformVersion);
                }
                if (_cancelCalled)
                {
                    return false;
                }

                var appUpdateSummary = _loaderClient.GetAppUpdateSummary(true, true, false, true, true); // always initial update - since we always use the highest available image
                if (_cancelCalled)
                {
                    return false;
                }

                // An error message from validation stops the run before UpdateDevice; a warning is
                // recorded and the run goes on.
                var validationResult = _loaderClient.ValidateUpdate(); // previously called preflight report
                if (!String.IsNullOrEmpty(validationResult.ErrorMessage))
                {
                    // this is a fatal error - so there is no point to kicking off the UpdateDevice, 
                    // As well as acting like the UpdateDevice case - where we expect errors in
                    // errors, we will set the main error message and not continue.
                    LogService.Logger.DebugFormat("[DeviceSoftwareManagerModel]: Software Update Validation FAILED: {0}", validationResult.ErrorMessage);
                    _errors.Add(validationResult.ErrorMessage);
                    return false;
                }
                if (!String.IsNullOrEmpty(validationResult.WarningMessage))
                {
                    LogService.Logger.DebugFormat("[DeviceSoftwareManagerModel]: Software Update Validation WARNED: {0}", validationResult.WarningMessage);
                    _warnings.Add(validationResult.WarningMessage);
                    // and continue
                }
                if (_cancelCalled)
                {
                    return false;
                }

                // Progress timing starts only now, so the earlier checks do not count toward the
                // estimate.
                _loaderClientEventHandler.StartTrackingProgress(); // only begin tracking time once we have our plan nailed out

                var updateResult = _loaderClient.UpdateDevice(true);

                // A cancel during UpdateDevice returns before its error and warning messages are
                // added.
                if (_cancelCalled)
                {
                    return false;
                }

                _loaderClientEventHandler.StopTrackingProgress(Language.CompletingSoftwareUpdate); // close out our trackable progress, leave the window open, and update the header
                LogService.Logger.DebugFormat("[DeviceSoftwareManagerModel]: Result was:{0} Error message:{1} Warning message:{2}", updateResult.Result, updateResult.ErrorMessage,
                    updateResult.WarningMessage);
                // Errors reported by UpdateDevice still make this method return true; the caller's
                // error-count check turns them into a failure.
                if (!String.IsNullOrWhiteSpace(updateResult.ErrorMessage))
                {
                    LogService.Logger.DebugFormat("[DeviceSoftwareManagerModel]: Error: {0} reported", updateResult.ErrorMessage);
                    _errors.Add(updateResult.ErrorMessage);
                    // and continue
                }
                if (!String.IsNullOrWhiteSpace(updateResult.WarningMessage))
                {
                    LogService.Logger.DebugFormat("[DeviceSoftwareManagerModel]: Warning: {0} reported", updateResult.WarningMessage);
                    _warnings.Add(updateResult.WarningMessage);
                    // and continue
                }
            return true;
        }

        private void Cleanup()
        {
            if (_loaderClient != null)
            {
                _loaderClient.DisconnectDevice();
                _loaderClient.Dispose();
                _loaderClient = null;
            }
            if (_globalUILock != null)
            {
                _globalUILock.Dispose();
                _globalUILock = null;
            }
            // Only a session this operation owns is disposed, and on the UI thread because it
            // backs a view.
            if (_ownsDeviceControlSession && _deviceViewControlSession != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _deviceViewControlSession.Dispose();
                    _deviceViewControlSession = null;
                }));
            }
        }

        private void OnComplete(bool success)
        {
            if (_complete != null)
            {
                // Called from the work thread or the UI thread; off the UI thread it re-posts
                // itself, so the handler always runs on the UI thread.
                if (Thread.CurrentThread != Application.Current.Dispatcher.Thread)
                {
                    // make sure to do this complete operation on the UI thread
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            OnComplete(success);
                        }));
                    return;
                }
                // The new version is always null and the loader-upgrade flag always false from
                // this operation.
                _complete(success, _errors, _warnings, null, _cancelCalled, false);
            }
        }
    }
}
