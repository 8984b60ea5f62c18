using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Events;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Interfaces;
using Torrora.Media.CommandRunner.SyncEvents;

namespace CalneVio.Media
{
    /// <summary>
    /// Installs or updates the phone-side sync app on a connected handheld and drives two progress
    /// phases: install, then restart. One instance runs one TryInstall at a time, because the
    /// stage, result and flags are instance fields reset at the start of each call.
    /// </summary>
    public class MobileSyncInstaller : IDeviceClient, IAlxLoaderEventHandler
    {
        #region Fields
        public const string MediaSyncMobileAlxSetupFile = @"MediaSyncMobile\net_torrora_bb_bbvegas.alx";
        public const string MediaSyncMobileAppId = @"net_torrora_mediasync";
        /// <summary>
        /// Blocks TryInstall until the acquire callback or a cancel signals it. TryInstall resets
        /// it before each asynchronous acquire.
        /// </summary>
        private readonly ManualResetEvent _event;
        private bool _isLoaded;
        private bool _installIfNotLoaded;
        private bool _installIfUpgrade;
        private bool _installEvenIfLoaded;
        private InstallStage _currentStage;
        private string _lastProgressMessage;
        private static readonly string CommonAlxFolder = Path.Combine(
    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
    @"Example Vendor\Shared\Applications");
        private IAlxLoader _loader;
        private MobileSyncInstallationResult _result;
        private ProgressViewModel _installProgressViewModel;
        private TaskViewModel _installTaskViewModel;
        private TaskViewModel _rebootTaskViewModel;
        private bool _showProgress;
        #endregion

        /// <summary>
        /// The constructor defaults leave a missing app uninstalled, but TryInstall sets all three
        /// flags to true before every run.
        /// </summary>
        public MobileSyncInstaller()
        {
            _event = new ManualResetEvent(false);
            _installEvenIfLoaded = true;
            _installIfUpgrade = true;
            _installIfNotLoaded = false;
        }

        /// <summary>
        /// Sets the view model to provide UI updates in pre-reboot installation phase.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="progress">The progress.</param>
        public void SetInstallProgress(TaskViewModel task, ProgressViewModel progress)
        {
            // Progress is shown only when both this pair and the reboot pair have been set (see
            // CheckShowProgress). The view models must be non-null here because their properties
            // are written straight away.
            _installTaskViewModel = task;
            _installProgressViewModel = progress;
            _installProgressViewModel.ProgressMinValue = 0;
            _installProgressViewModel.ProgressMaxValue = 100;
            _installProgressViewModel.CancelEnabled = true;
            // Each read of CancelInstallCommand builds a new command, so this captures one
            // instance for this view model.
            _installProgressViewModel.CancelCommand = CancelInstallCommand;
        }

        /// <summary>
        /// Sets the view model to provide UI updates in post-reboot installation phase.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="progress">The progress.</param>
        public void SetRebootProgress(TaskViewModel task, ProgressViewModel progress)
        {
            _rebootTaskViewModel = task;
            RebootProgressViewModel = progress;
            RebootProgressViewModel.ProgressMinValue = 0;
            RebootProgressViewModel.ProgressMaxValue = 100;
            RebootProgressViewModel.CancelEnabled = true;
            RebootProgressViewModel.CancelCommand = CancelRebootCommand;
        }

        /// <summary>
        /// Gets the cancel reboot command.
        /// </summary>
        protected ICommand CancelRebootCommand
        {
            get
            {
                return new CommandBase(
                    (object arg) => RebootCancelled());
            }
        }

        /// <summary>
        /// Gets the cancel install command.
        /// </summary>
        protected ICommand CancelInstallCommand
        {
            get
            {
                return new CommandBase(
                    (object arg) => InstallCancelled());
            }
        }

        /// <summary>
        /// Gets or sets the reboot progress view model.
        /// </summary>
        public ProgressViewModel RebootProgressViewModel { get; set; }

        /// <summary>
        /// Callback to cancel the reboot process.
        /// </summary>
        private void RebootCancelled()
        {
            // Rebooting stays Rebooting, so this only advances the reboot bar by one step before
            // releasing the waiter.
            if (_currentStage == InstallStage.Rebooting)
            {
                Progress(InstallStage.Rebooting);
            }
            _event.Set();
        }

        /// <summary>
        /// Callback to cancel the install process.
        /// </summary>
        private void InstallCancelled()
        {
            // Reads the loader into a local because Update sets _loader to null when it finishes,
            // which may happen while this handler runs.
            IAlxLoader loader = _loader;
            if (loader != null && loader.CancelOperation())
            {
                loader.Dispose();
            }
            // The install stage is forced to DoneWithError. Once in that state, SetStage ignores
            // every later stage change, so the run cannot report success afterwards.
            if (_currentStage == InstallStage.Installing)
            {
                Progress(InstallStage.DoneWithError);
            }
            _event.Set();
        }

        /// <summary>
        /// Determines whether to show progress and store the result.
        /// </summary>
        private void CheckShowProgress()
        {
            // Progress is all or nothing: if any of the four view models is missing, no UI updates
            // happen at all. SetStage relies on this because it dereferences both task view models
            // without null checks.
            if (_installTaskViewModel != null && _installProgressViewModel != null &&
                _rebootTaskViewModel != null && RebootProgressViewModel != null)
            {
                _showProgress = true;
            }
            else
            {
                _showProgress = false;
            }
        }

        /// <summary>
        /// Attempts the install on the specified device with the specified token. If the install
        /// succeeds, the software is loaded on the specified device and MobileSyncInstallation is
        /// <b>True</b>. Otherwise it returns <b>False</b>.
        /// </summary>
        /// <param name="device">The device to target for install.</param>
        /// <param name="token">The token to use to install software on the device.</param>
        /// <param name="result">The result.</param>
        /// <param name="installationResult">The installation result object.</param>
        /// <returns></returns>
        public bool TryInstall(IDevice device, object token, DeviceAcquireResult result,
                               out MobileSyncInstallationResult installationResult)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallInfo, "MobileSyncInstaller info: TryInstall");
            MediaSyncApplication.Events.GetEvent<MobileSyncInstallStartedEvent>().Publish(VoidType.Instance);
            // This must run before the first Progress call, since _showProgress gates every UI
            // update below.
            CheckShowProgress();
            _installEvenIfLoaded = true;
            _installIfUpgrade = true;
            _installIfNotLoaded = true;
            // Resets the state left by a previous run, including a DoneWithError stage.
            _currentStage = InstallStage.None;
            _isLoaded = false;
            _result = new MobileSyncInstallationResult();
            Progress(InstallStage.Starting, Language.ConnectingDevice);

            try
            {
                if (token == null)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallInfo, "MobileSyncInstaller info: no device token");
                    // Without a token, the device is acquired asynchronously. The wait happens
                    // only when the request reports Success, because otherwise the callback that
                    // sets _event may never run.
                    _event.Reset();
                    DeviceAcquireResult acquireResult = device.AcquireDeviceRequest(this, DevicePriority.Normal, -1, TransportType.All, DeviceAcquiredCallback);
                    if (acquireResult == DeviceAcquireResult.Success)
                    {
                        _event.WaitOne();
                    }
                }
                else
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallInfo, "MobileSyncInstaller info: using device token");
                    // With a token supplied, the callback runs synchronously on this thread.
                    DeviceAcquiredCallback(device, token, result);
                }
            }
            catch (DeviceConnectionException DCex)
            {
                // Only DeviceConnectionException is absorbed here. Other exceptions rethrown from
                // Update propagate to the caller, but the completed event still fires from the
                // finally block.
                Progress(InstallStage.DoneWithError);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallInfo, "MobileSyncInstaller error handled: DeviceConnectionException");
                LogManager.FENRETOLogger.WriteExceptionToLog(DCex, LogConstants.MobileSync.InstallError);
            }
            finally
            {
                MediaSyncApplication.Events.GetEvent<MobileSyncInstallCompletedEvent>().Publish(VoidType.Instance);
            }
            installationResult = _result;
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallInfo, "MobileSyncInstaller info: TryInstall is " + _isLoaded);
            return _isLoaded;
        }

        /// <summary>
        /// Sends a progress to the desired stage
        /// </summary>
        /// <param name="progress">The progress.</param>
        private void Progress(string progress)
        {
            // With progress hidden, neither the description nor the value changes.
            if (_showProgress)
            {
                if (progress != null)
                {
                    ProgressViewModel progressViewModel = GetProgressViewModelFor(_currentStage);
                    if (progressViewModel != null)
                    {
                        progressViewModel.Description = progress;
                    }
                }
                IncreaseProgressValue();
            }
        }

        /// <summary>
        /// Sends progress to given install stage.
        /// </summary>
        /// <param name="stage">The stage.</param>
        private void Progress(InstallStage stage)
        {
            // The stage is set first, because IncreaseProgressValue picks both the bar and its
            // range from _currentStage.
            SetStage(stage);
            IncreaseProgressValue();
        }

        /// <summary>
        /// Sends progress to given install stage.
        /// </summary>
        /// <param name="stage">The stage.</param>
        /// <param name="progress">The progress message.</param>
        private void Progress(InstallStage stage, string progress)
        {
            SetStage(stage);
            Progress(progress);
        }

        /// <summary>
        /// Increases the progress value depending on the stage.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(System.String,System.String[])", Justification = "Values are defined in LogConstants.MobileSync")]
        private void IncreaseProgressValue()
        {
            // Each stage advances the bar by 5 and clamps it into its own band. A value below the
            // band jumps to the band minimum; a value above is pulled down to the maximum. For
            // example, from 0, entering Connecting gives 10, and from 50, Rebooting gives 60.
            ProgressViewModel progressViewModel = GetProgressViewModelFor(_currentStage);
            if (progressViewModel != null)
            {
                int value = progressViewModel.ProgressValue;
                int newValue;
                switch (_currentStage)
                {
                    case InstallStage.Starting:
                        newValue = IncrementCurrentValueBetween(value, 0, 5);
                        break;
                    case InstallStage.Connecting:
                        newValue = IncrementCurrentValueBetween(value, 10, 20);
                        break;
                    case InstallStage.LookingForApp:
                        newValue = IncrementCurrentValueBetween(value, 20, 50);
                        break;
                    case InstallStage.Installing:
                        // from CheckUpdate call, we don't know if this is needed (could be even it we are #loaded)
                        newValue = IncrementCurrentValueBetween(value, 50, 80);
                        break;
                    case InstallStage.InstalledAlready:
                        newValue = IncrementCurrentValueBetween(value, 80, 95);
                        break;
                    case InstallStage.Rebooting:
                        // can be finished with success or need restart and continue with RebootProgressViewModel progress
                        newValue = IncrementCurrentValueBetween(value, 60, 95);
                        break;
                    case InstallStage.DoneSuccessfully:
                        // Both end states fill the reboot bar to 100. The install bar is left
                        // wherever it stopped.
                        newValue = 100;
                        break;
                    case InstallStage.DoneWithError:
                        newValue = 100;
                        break;
                    case InstallStage.None:
                    default:
                        newValue = value;
                        break;
                }

                // Writes only on a change, so bars already at their band maximum raise no extra
                // updates.
                if (newValue != value)
                {
                    progressViewModel.ProgressValue = newValue;
                }
            }
        }

        /// <summary>
        /// Returns the current value increased by 5, kept within the limits.
        /// </summary>
        /// <param name="current">The current value.</param>
        /// <param name="min">The min limit.</param>
        /// <param name="max">The max limit.</param>
        /// <returns></returns>
        private int IncrementCurrentValueBetween(int current, int min, int max)
        {
            // Example: current 78 with band 50..80 gives 80; current 83 in the same band also
            // gives 80, which can move the bar backwards.
            int result = current + 5;
            if (result < min)
            {
                return min;
            }
            else if (result > max)
            {
                return max;
            }
            return result;
        }

        /// <summary>
        /// Returns the progress view model depending on the stage.
        /// </summary>
        /// <param name="stage">The stage.</param>
        /// <returns></returns>
        private ProgressViewModel GetProgressViewModelFor(InstallStage stage)
        {
            // Stages before the reboot point use the install bar; Rebooting and both end states
            // use the reboot bar. None gets no bar, and callers treat null as "no update".
            switch (stage)
            {
                case InstallStage.Starting:
                case InstallStage.Connecting:
                case InstallStage.LookingForApp:
                case InstallStage.Installing:
                case InstallStage.InstalledAlready:
                    return _installProgressViewModel;
                case InstallStage.Rebooting:
                case InstallStage.DoneSuccessfully:
                case InstallStage.DoneWithError:
                    return RebootProgressViewModel;
                case InstallStage.None:
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Sets the stage from loader progress operations.
        /// </summary>
        /// <param name="percentage">The percentage value given by <see cref="IAlxLoaderEventHandler"/>.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(System.String,System.String[])", Justification = "Values are defined in LogConstants")]
        private void SetStageFromPercentage(double percentage)
        {
            switch (_currentStage)
            {
                case InstallStage.None:
                case InstallStage.Starting:
                case InstallStage.Connecting:
                case InstallStage.LookingForApp:
                    break;
                case InstallStage.Installing:
                    // Loader percentages are 0..1 per the OnOperationProgress doc, so 0.7 stands
                    // for 70%. Only the Installing stage can move to Rebooting from here.
                    if (percentage > 0.7)
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallInfo, "MobileSyncInstaller info: Installing passed 70%");
                        SetStage(InstallStage.Rebooting);
                    }
                    break;
                case InstallStage.InstalledAlready:
                case InstallStage.Rebooting:
                case InstallStage.DoneSuccessfully:
                case InstallStage.DoneWithError:
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the current stage.
        /// </summary>
        /// <param name="stage">The stage.</param>
        private void SetStage(InstallStage stage)
        {
            // DoneWithError is terminal until TryInstall resets _currentStage for the next run.
            if (_currentStage == InstallStage.DoneWithError)
            {
                // Don't let anything change the error state.
                return;
            }

            _currentStage = stage;
            if (_showProgress)
            {
                switch (stage)
                {
                    case InstallStage.None:
                        break;
                    case InstallStage.Starting:
                    case InstallStage.Connecting:
                    case InstallStage.LookingForApp:
                    case InstallStage.Installing:
                        // The task view models are dereferenced without null checks; _showProgress
                        // guarantees all four were set.
                        _installTaskViewModel.Status = TaskStatus.InProgress;
                        _rebootTaskViewModel.Status = TaskStatus.None;
                        break;
                    case InstallStage.InstalledAlready:
                        // do not perform reboot
                        _installTaskViewModel.Status = TaskStatus.InProgress;
                        // mark the reboot phase as done
                        _rebootTaskViewModel.Status = TaskStatus.Success;
                        break;
                    case InstallStage.Rebooting:
                        // install phase done, pass to reboot phase
                        _installTaskViewModel.Status = TaskStatus.Success;
                        _rebootTaskViewModel.Status = TaskStatus.InProgress;
                        break;
                    case InstallStage.DoneSuccessfully:
                        _installTaskViewModel.Status = TaskStatus.Success;
                        _rebootTaskViewModel.Status = TaskStatus.Success;
                        break;
                    case InstallStage.DoneWithError:
                        _installTaskViewModel.Status = TaskStatus.Failed;
                        _rebootTaskViewModel.Status = TaskStatus.Failed;
                        break;
                }
            }
        }

        /// <summary>
        /// Device acquired callback.
        /// </summary>
        /// <param name="acquiredDevice">The acquired device.</param>
        /// <param name="acquiredToken">The acquired token.</param>
        /// <param name="result">The result.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(System.String,System.String[])")]
        private void DeviceAcquiredCallback(IDevice acquiredDevice, object acquiredToken, DeviceAcquireResult result)
        {
            // The callback signals _event on every path that returns, so the waiting TryInstall is
            // released on success and on failure alike. An exception thrown from Update still
            // signals it before propagating.
            Validate.AssertNotNull(acquiredDevice);
            if (result == DeviceAcquireResult.Success)
            {
                Progress(InstallStage.Connecting, Language.___Install);
                string appPath = Path.Combine(CommonAlxFolder, MediaSyncMobileAlxSetupFile);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallInfo, "MobileSyncInstaller - Using ALX: ", appPath);
                // DoInstall is the action run when CheckUpdate reports that an install, upgrade or
                // repair is required.
                try
                {
                    Update(acquiredDevice, acquiredToken, appPath, MediaSyncMobileAppId, DoInstall);
                }
                finally
                {
                    _event.Set();
                }
            }
            else
            {
                Progress(InstallStage.DoneWithError);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallError, "MobileSyncInstaller - no device online: ", result.ToString());
            }
            _event.Set();
        }

        /// <summary>
        /// Updates the specified acquiredDevice.
        /// </summary>
        /// <param name="acquiredDevice">The acquired device.</param>
        /// <param name="acquiredToken">The acquired token.</param>
        /// <param name="alxFilePath">The alx file path.</param>
        /// <param name="appId">The appId.</param>
        /// <param name="action">The action.</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(System.String,System.String[])")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(System.String,System.String[])")]
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Inner dispose is guarantied but multiple objects are created")]
        private void Update(IDevice acquiredDevice, object acquiredToken, string alxFilePath, string appId,
                            UpdateNeededAction action)
        {
            try
            {
                // The loader is kept in a field so InstallCancelled can reach it from another
                // thread.
                _loader = acquiredDevice.CreateAlxLoader(acquiredToken, this);
                Progress(InstallStage.LookingForApp);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.LoaderInfo, "MobileSyncInstaller - connecting device to get " + alxFilePath);
                // If ConnectDevice returns false, nothing below runs: the result stays
                // unsucceeded, the stage stays LookingForApp, and the loader is neither
                // disconnected nor disposed.
                if (_loader.ConnectDevice())
                {
                    Progress(InstallStage.LookingForApp);
                    bool requireInstall = false;
                    bool requireReboot = false;
                    string installedVersion = null;
                    string deviceVersion = null;

                    // Goes through the app entries returned by CheckUpdate. The first entry that
                    // needs an install, upgrade or repair ends the loop. Entries needing
                    // uninstall, downgrade or reload only mark a reboot, and later entries can
                    // still request an install.
                    foreach (IAppInfo appInfo in FindUpdates(_loader, alxFilePath, appId))
                    {
                        // The versions are taken from the last entry seen, which is the entry that
                        // broke the loop when an install is required.
                        installedVersion = appInfo.Version;
                        deviceVersion = appInfo.DeviceVersion;

                        Progress(InstallStage.LookingForApp);
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.LoaderInfo, "MobileSyncInstaller - " + appId + " needs " + appInfo.RequiredAction);
                        if (_installIfNotLoaded && appInfo.RequiredAction == UpdateAction.Install)
                        {
                            requireInstall = true;
                            break;
                        }
                        if (_installIfUpgrade && appInfo.RequiredAction == UpdateAction.Upgrade)
                        {
                            requireInstall = true;
                            break;
                        }
                        if (_installEvenIfLoaded && appInfo.RequiredAction == UpdateAction.Repair)
                        {
                            requireInstall = true;
                            break;
                        }
                        if (appInfo.RequiredAction == UpdateAction.Uninstall)
                        {
                            Progress(InstallStage.Rebooting);
                            requireReboot = true;
                        }
                        else if (appInfo.RequiredAction == UpdateAction.Downgrade ||
                                 appInfo.RequiredAction == UpdateAction.Reload)
                        {
                            Progress(InstallStage.Rebooting);
                            requireReboot = true;
                        }
                    }

                    if (requireInstall)
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.LoaderInfo, "MobileSyncInstaller - found app met criteria");
                        // DoInstall sets _isLoaded only when ApplyUpdate succeeds. A failed apply
                        // leaves _isLoaded false and moves the stage to DoneWithError.
                        action(_loader, appId);
                        if (_isLoaded)
                        {
                            // We skip the reboot phase if there isn't any here
                            Progress(InstallStage.DoneSuccessfully);
                            _result.InstalledVersion = installedVersion;
                        }
                        else
                        {
                            // sending the error state to update final progress.
                            Progress(InstallStage.DoneWithError);
                        }
                    }
                    else if (requireReboot)
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.LoaderInfo, "MobileSyncInstaller - app was already installed");
                        Progress(InstallStage.InstalledAlready);
                        // No install was run on this path, yet the app is reported as loaded,
                        // using the version the device reports rather than the package version.
                        _isLoaded = true;
                        _result.InstalledVersion = deviceVersion;
                    }

                    // This stays false when no entry matched any action, because _isLoaded was
                    // reset at the start of TryInstall.
                    _result.InstallationSucceeded = _isLoaded;

                    _loader.DisconnectDevice();
                    _loader.Dispose();
                    _loader = null;
                    // This does not override DoneWithError, since SetStage keeps the error state.
                    Progress(InstallStage.DoneSuccessfully);
                }
            }
            catch (Exception ex)
            {
                Progress(InstallStage.DoneWithError);
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.MobileSync.InstallError);
                // The exception is rethrown after marking the error. TryInstall catches only
                // DeviceConnectionException, so other exceptions reach its caller.
                throw;
            }
        }

        /// <summary>
        /// Performs an install of BBVegas on the container using the specified appid. Only if this succeeds will
        /// MobileSyncInstallation become True.
        /// </summary>
        /// <param name="loader">The loader.</param>
        /// <param name="appId">The app id.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(System.String,System.String[])")]
        private void DoInstall(IAlxLoader loader, string appId)
        {
            // The stage is set before the loader calls, so cancelling during ApplyUpdate maps to
            // the Installing case in InstallCancelled.
            Progress(InstallStage.Installing);
            Validate.AssertNotNull(loader);
            try
            {
                bool success = loader.ApplyUpdate();
                if (success)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.LoaderSuccess, "MobileSyncInstaller success - loaded");
                    _isLoaded = true;
                }
                else
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.LoaderError, "MobileSyncInstaller error - ApplyUpdate failed");
                }
            }
            catch (DeviceConnectionException DCex)
            {
                // A connection loss here is only logged, and _isLoaded stays false, so Update
                // continues and disconnects normally.
                LogManager.FENRETOLogger.WriteExceptionToLog(DCex, LogConstants.LOG_ID_DISCONNECT);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.LoaderError, "MobileSyncInstaller error - Device not connected");
            }
        }

        /// <summary>
        /// Finds the updates.
        /// </summary>
        /// <param name="loader">The loader.</param>
        /// <param name="alxFilePath">The alx setup file path.</param>
        /// <param name="appId">The appId.</param>
        /// <returns></returns>
        private static IEnumerable<IAppInfo> FindUpdates(IAlxLoader loader, string alxFilePath, string appId)
        {
            var appIds = new[] { appId };
            var alxFilePaths = new[] { alxFilePath };
            // Checks a single package and a single app id. A null summary yields an empty
            // sequence, so Update treats it as "nothing required".
            IAppUpdateSummary result = loader.CheckUpdate(alxFilePaths, appIds);
            if (result != null)
            {
                foreach (IAppInfo appInfo in result.Applications)
                {
                    yield return appInfo;
                }
            }
            else
            {
                yield break;
            }
        }

        public bool LoadOperationContextString(DeviceClientOperationContextString id, ref string v)
        {
            // Every context string request is answered with an empty value and reported as
            // handled.
            v = string.Empty;
            return true;
        }

        public string Name { get; private set; }
        public string Status { get; private set; }

        /// <summary>
        /// Event for progress cancel state changed.
        /// </summary>
        /// <param name="cancellable">if set to <c>true</c> [cancellable].</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(System.String,System.String[])")]
        public void OnCancelStateChange(bool cancellable)
        {
            // The cancel state applies to whichever bar matches the current stage. In the None
            // stage it is only logged.
            ProgressViewModel progressViewModel = GetProgressViewModelFor(_currentStage);
            if (progressViewModel != null)
            {
                progressViewModel.CancelEnabled = cancellable;
            }
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.LoaderInfo, "MobileSyncInstaller cancel state change: " + cancellable);
        }

        /// <summary>
        /// Sends a message when progress error has occurred.
        /// </summary>
        /// <param name="errorDescription">The error description.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(System.String,System.String[])")]
        public void OnOperationError(string errorDescription)
        {
            string message = "MobileSyncInstaller error: " + errorDescription;
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.LoaderError, message);
        }

        /// <summary>
        /// Sends progress updates of the loading operation.
        /// </summary>
        /// <param name="value">0-1 representing % of progress.</param>
        /// <param name="taskDescription">The task description.</param>
        /// <param name="subTaskDescription">The sub task description.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Torrora.Application.Logging.LogManager.FENRETOLogger.WriteToLog(System.String,System.String[])")]
        public void OnOperationProgress(double value, string taskDescription, string subTaskDescription)
        {
            // The {0:0%} format multiplies by 100, so a value of 0.42 logs as 42%.
            string message = String.Format(CultureInfo.InvariantCulture, "MobileSyncInstaller progress: {0:0%} of {1}; {2}", value, taskDescription, subTaskDescription);

            string progress = taskDescription;
            if (!string.IsNullOrEmpty(subTaskDescription)) progress = taskDescription + " [" + subTaskDescription + "]";

            // The stage is updated before the repeat check, so a repeated message can still move
            // Installing to Rebooting.
            SetStageFromPercentage(value);
            // A repeated message only nudges the bar forward by one step, which keeps the log free
            // of duplicate lines.
            if (progress == _lastProgressMessage)
            {
                IncreaseProgressValue();
                return;
            }

            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.LoaderInfo, message);
            Progress(progress);
            _lastProgressMessage = progress;
        }

        /// <summary>
        /// Installer stages.
        /// </summary>
        private enum InstallStage
        {
            /// <summary>
            /// Order matters only where switches list stages explicitly; no comparison in this
            /// class relies on the numeric values.
            /// </summary>
            None,               // 0
            Starting,           // 1
            Connecting,         // 2
            LookingForApp,      // 3
            Installing,         // 4
            InstalledAlready,   // 5
            Rebooting,          // 6
            DoneSuccessfully,   // 7
            DoneWithError       // 8
        }

        /// <summary>
        /// Method to invoke if an update is needed.
        /// </summary>
        internal delegate void UpdateNeededAction(IAlxLoader loader, string appId);
    }
}
