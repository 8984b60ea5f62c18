/*
 * Runs a software loading session over a native loader model. The constructor creates the model
 * and native proxies for data services and the presenter; Uninitialize disconnects, releases
 * device access and frees them, once. Calls that use the model run under the session lock and get
 * the pointer through Model, ReadModel or ConnectedModel, which check the session, device access
 * and connection to different degrees. Application summaries are rebuilt from the model's app list
 * after each selection change, and UpdateDevice applies the selection, restores a backup made by
 * BackupDevice and reports progress to the client's event handler as a single task. The partial
 * result classes at the end fill their fields from the model's data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.SoftwareLoading;
using NativeDevice;
using Torrora.Common.Utilities;

namespace CalneVio.Services.Device.AppLoader
{
    /// <summary>
    /// The loading session over the native loader model (LoaderClientModel): the device's
    /// applications, the selection and the update that applies it. Task and progress reports go to
    /// the client's event handler, as the native presenter (LoaderPresenterImpl) passes them on.
    /// </summary>
    internal unsafe partial class LoaderClient
    {
        /// <summary>
        /// Sent to the loader as the bricked flag of each connection; the three-argument
        /// ConnectDevice can change it.
        /// </summary>
        private bool m_isBricked;
        /// <summary>
        /// Set only by SetPreferredBundle, and only to the bundle already on the device.
        /// </summary>
        private string m_preferredBundle;
        /// <summary>
        /// Path of the backup made by BackupDevice; RestoreBackup uses it once after an update and
        /// then clears it.
        /// </summary>
        private string m_backupFile;

        internal LoaderClient(IDeviceInternal device, IDeviceServiceValidator validator, ILoaderClientEventHandler clientEventHandler, bool isBricked)
        {
            m_Device = device;
            m_DeviceServiceValidator = validator;
            m_ClientEventHandler = clientEventHandler;
            m_isBricked = isBricked;
            m_SessionLock = new object();
            m_bSessionValid = true;

            LoaderDataServicesImpl.Services services = new LoaderDataServicesImpl.Services();
            services.Device = device;
            m_pDataServices = NativeProxy.Create<LoaderDataServicesImpl>(services);
            // The presenter proxy gets a placeholder object when there is no event handler, so it
            // always has a target; the Notify helpers below check for null themselves.
            m_pPresenter = NativeProxy.Create<LoaderPresenterImpl>(clientEventHandler ?? new object());
            m_pClientModel = LoaderClientModel.Create(device.RawDevice);
            // Native options kept for the life of the session and refilled on each connect;
            // Uninitialize frees them.
            m_pLastConnectedDeviceOptions = Native.Alloc<LoaderConnectOptions>();
        }

        private void Uninitialize()
        {
            lock (m_SessionLock)
            {
                // A null model means the session was already torn down, so a second call does
                // nothing.
                if (m_pClientModel == null)
                {
                    return;
                }

                // The device is disconnected and its access released before the native model and
                // proxies are freed.
                DisconnectDevice();
                UnregisterDeviceAccess();

                LoaderClientModel.Release(m_pClientModel);
                NativeProxy.Release(m_pPresenter);
                NativeProxy.Release(m_pDataServices);
                Native.Free(m_pLastConnectedDeviceOptions);
                // Clearing the pointers is what makes the early return above work.
                m_pClientModel = null;
                m_pPresenter = null;
                m_pDataServices = null;
                m_pLastConnectedDeviceOptions = null;
            }
        }

        /// <summary>Checks the session and device access (both throw) and hands back the model.</summary>
        private LoaderClientModel* Model
        {
            get
            {
                IsSessionValid(true);
                HasDeviceAccess(true);
                return m_pClientModel;
            }
        }

        /// <summary>The model already read from the device: calls on it need the loader session, not device access.</summary>
        private LoaderClientModel* ReadModel
        {
            get
            {
                IsSessionValid(true);
                return m_pClientModel;
            }
        }

        /// <summary>
        /// Model plus a check that the loader is connected; operations that act on the device
        /// itself use it and throw DeviceNotAcquiredError otherwise.
        /// </summary>
        private LoaderClientModel* ConnectedModel
        {
            get
            {
                LoaderClientModel* model = Model;
                if (!model->IsConnected())
                {
                    throw new LoaderClientException("The device is not connected to the loader.", LoaderClientErrorCode.DeviceNotAcquiredError);
                }
                return model;
            }
        }

        /// <summary>Connects the loader to the device (the same PIN as the last connection).</summary>
        public virtual bool ConnectDevice(bool force)
        {
            lock (m_SessionLock)
            {
                LoaderClientModel* model = Model;
                // If device access cannot be registered, the call returns false without touching
                // the model's device.
                if (!RegisterDeviceAccess())
                {
                    return false;
                }

                // The model is pointed at the device's current raw device each time, and the
                // options carry its PIN and the bricked flag as 1 or 0.
                model->SetDevice(m_Device.RawDevice);
                m_pLastConnectedDeviceOptions->pin = m_Device.Pin;
                m_pLastConnectedDeviceOptions->bricked = m_isBricked ? (byte)1 : (byte)0;

                // The connect is reported to the event handler as one operation begin and end.
                NotifyBegin("Connecting to device");
                bool connected = model->Connect(m_pLastConnectedDeviceOptions);
                NotifyEnd("Connecting to device");
                return connected;
            }
        }

        /// <summary>Connects as ConnectDevice(force), with the bricked state given; this loader has no WebSL to allow.</summary>
        public virtual bool ConnectDevice(bool isBricked, bool force, bool allowWebSL)
        {
            lock (m_SessionLock)
            {
                // The flag is stored first so the nested call sends it; the lock is taken again
                // there, which is allowed on the same thread.
                m_isBricked = isBricked;
                return ConnectDevice(force);
            }
        }

        #region Presenter

        /// <summary>
        /// Each Notify helper does nothing when no event handler was given.
        /// </summary>
        private void NotifyBegin(string operation)
        {
            if (m_ClientEventHandler != null)
            {
                m_ClientEventHandler.OnOperationBegin(operation);
            }
        }

        private void NotifyEnd(string operation)
        {
            if (m_ClientEventHandler != null)
            {
                m_ClientEventHandler.OnOperationEnd(operation);
            }
        }

        private void NotifyError(string error)
        {
            if (m_ClientEventHandler != null)
            {
                m_ClientEventHandler.OnOperationError(error);
            }
        }

        private void NotifyTasks(TaskInfo[] tasks)
        {
            if (m_ClientEventHandler != null)
            {
                m_ClientEventHandler.OnTaskUpdate(new TaskSummary(tasks));
            }
        }

        private void NotifyProgress(ProgressUpdateType type, TaskInfo task, int step, int steps)
        {
            if (m_ClientEventHandler != null)
            {
                // ProgressInfo takes the total before the current step, so NotifyProgress(..., 0,
                // 1) gives step 0 of 1; LoaderClientEventHandler then sets the values but skips
                // the percentage and time estimate until the step is above zero.
                m_ClientEventHandler.OnProgressUpdate(new ProgressUpdateSummary(type, task.Description, task.ID, new ProgressInfo(task.Description, steps, step)));
            }
        }

        #endregion

        #region Applications

        /// <summary>
        /// The required space sums the sizes of apps to install only. For example, an app on the
        /// device and selected (no action) plus a new selected app of 300 bytes gives 300.
        /// </summary>
        private AppUpdateSummary Summary(LoaderClientModel* model)
        {
            List<AppInfo> apps = new List<AppInfo>();
            uint required = 0;

            foreach (LoaderClientModel.App app in model->GetApps())
            {
                AppInfo info = new AppInfo(app);
                apps.Add(info);
                if (info.RequiredAction == UpdateAction.Install)
                {
                    required += app.Size;
                }
            }

            return new AppUpdateSummary(model->GetPlatformVersion(), model->GetAppsVersion(), required, apps.ToArray());
        }

        public virtual IAppUpdateSummary GetAppUpdateSummary(bool includeOrphanDeviceApps, bool includeLocalSystemApps, bool includeLocal3rdPartyApps, bool includeWebSLApps)
        {
            lock (m_SessionLock)
            {
                // Listing applications needs a connected loader, unlike SelectApps and
                // AddAppSources, which only read the model.
                return Summary(ConnectedModel);
            }
        }

        /// <summary>The same summary for an initial update or not: the loader lists the device's applications either way.</summary>
        public virtual IAppUpdateSummary GetAppUpdateSummary(bool includeOrphanDeviceApps, bool includeLocalSystemApps, bool includeLocal3rdPartyApps, bool includeWebSLApps, bool initialUpdate)
        {
            return GetAppUpdateSummary(includeOrphanDeviceApps, includeLocalSystemApps, includeLocal3rdPartyApps, includeWebSLApps);
        }

        public virtual IAppDetailedInfo GetAppDetails(string appID)
        {
            lock (m_SessionLock)
            {
                // Returns the first app whose id matches exactly, or null; the read model is
                // enough, so no device access is checked.
                foreach (LoaderClientModel.App app in ReadModel->GetApps())
                {
                    if (app.Id == appID)
                    {
                        return new AppDetailedInfo(app);
                    }
                }
                return null;
            }
        }

        public virtual IAppUpdateSummary AddAppSources(string[] alxSourceFiles, bool bPersistSource, out uint numAddedApps)
        {
            lock (m_SessionLock)
            {
                LoaderClientModel* model = ReadModel;
                // The count is the sum of what each source file added; the summary is rebuilt
                // afterwards so it includes the new apps.
                numAddedApps = 0;
                foreach (string file in alxSourceFiles)
                {
                    numAddedApps += (uint)model->AddSource(file);
                }
                return Summary(model);
            }
        }

        public virtual IAppUpdateSummary SelectApps(string[] selectAppIDs, string[] deselectAppIDs)
        {
            lock (m_SessionLock)
            {
                LoaderClientModel* model = ReadModel;
                // Null lists count as empty; selections are applied before deselections, so an id
                // in both lists is handled last by the deselect.
                model->Select(selectAppIDs ?? new string[0], true);
                model->Select(deselectAppIDs ?? new string[0], false);
                return Summary(model);
            }
        }

        public virtual IAppUpdateSummary DeleteApps(string[] appIDs)
        {
            // Deleting is deselecting: a deselected app already on the device gets the Remove
            // action in AppInfo.
            return SelectApps(null, appIDs);
        }

        /// <summary>The applications to load must fit into the device's free application space.</summary>
        public virtual IValidationResult ValidateUpdate()
        {
            lock (m_SessionLock)
            {
                AppUpdateSummary summary = Summary(ReadModel);
                IDeviceStatus status = m_Device.DeviceStatus;
                // With no device status the space check passes. For example, 300 bytes required
                // and 200 free gives not enough memory.
                bool enoughMemory = status == null || summary.TotalRequiredSpace <= status.FreeApplicationSpace;
                return new ValidationResult(enoughMemory, summary);
            }
        }

        public virtual IUpdateResult UpdateDevice(bool ignoreUnresolvedModuleDependencies)
        {
            lock (m_SessionLock)
            {
                LoaderClientModel* model = ConnectedModel;
                // The whole update is reported as a single task with id 1, going from step 0 to
                // step 1.
                TaskInfo task = new TaskInfo(1, "Updating device applications");

                NotifyBegin(task.Description);
                NotifyTasks(new TaskInfo[] { task });
                NotifyProgress(ProgressUpdateType.PUT_START_NEW_TASK, task, 0, 1);

                // A false result from the model is treated as a cancel; on success any backup is
                // restored, and a failed restore becomes the error.
                bool updated = model->Update();
                string error = updated ? RestoreBackup() : "The device update was cancelled.";

                NotifyProgress(ProgressUpdateType.PUT_GENERIC_PROGRESS, task, 1, 1);
                NotifyEnd(task.Description);

                if (error != null)
                {
                    NotifyError(error);
                }
                // The result carries either the error or the success text, never both.
                return new UpdateResult(error, error == null ? "Device updated" : null);
            }
        }

        #endregion

        #region Bundles and subscription

        public virtual bool CheckSubscription(TargetDeviceInformation targetDevice)
        {
            lock (m_SessionLock)
            {
                // Reads the subscription flag from the model; this needs session and device access
                // but not a connection.
                return Model->GetSubscribed();
            }
        }

        public virtual bool UpdateSubscription(TargetDeviceInformation targetDevice, bool currentlySubscribed, string emailAddress, bool delayUntilAfterDeviceLoaded)
        {
            lock (m_SessionLock)
            {
                // Returns true once SetSubscribed returns; failed checks in Model surface as
                // exceptions instead.
                Model->SetSubscribed(currentlySubscribed, emailAddress);
                return true;
            }
        }

        /// <summary>The bundle on the device is the one bundle the loader knows.</summary>
        public virtual IBundleSummary GetBundleSummary(TargetDeviceInformation targetDevice, bool allowWebSL, bool upgradeEligible)
        {
            lock (m_SessionLock)
            {
                LoaderClientModel* model = ConnectedModel;
                // The only bundle is the device's current one, marked current and preferred.
                BundleInfo current = new BundleInfo(model->GetBundle(), model->GetPlatformVersion(), model->GetAppsVersion(), upgradeEligible);
                // Missing hardware or vendor ids are reported as 0.
                return new BundleSummary(m_Device.HardwareId ?? 0, m_Device.VendorId ?? 0, new BundleInfo[] { current });
            }
        }

        public virtual bool SetPreferredBundle(string bundleID)
        {
            lock (m_SessionLock)
            {
                // Only the bundle already on the connected device is accepted; any other id
                // returns false and leaves the preference unchanged.
                if (bundleID != ConnectedModel->GetBundle())
                {
                    return false;
                }
                m_preferredBundle = bundleID;
                return true;
            }
        }

        /// <summary>Nothing newer than the device's bundle is known, so there is nothing to download.</summary>
        public virtual bool DownloadUpdate()
        {
            return false;
        }

        /// <summary>This loader needs no other loader installed first: the check succeeds with no loader named.</summary>
        public virtual bool GetPrerequisiteLoader(ref string loaderUrl)
        {
            loaderUrl = string.Empty;
            return true;
        }

        /// <summary>Runs the update on the device: its applications are brought to the selection.</summary>
        public virtual ILaunchResult LaunchUpdater(UpdaterLaunchMode launchMode, IntPtr hWnd, TargetDeviceInformation targetDevice, bool allowWebSL, bool forceLoad, bool upgradeEligible)
        {
            // Connect and update each take the session lock on their own, so another call can run
            // between them.
            if (!ConnectDevice(forceLoad))
            {
                return new LaunchResult(LaunchResultCode.APPLICATION_FAILED_TO_CONNECT);
            }

            IUpdateResult result = UpdateDevice(false);
            // Any error text, including a failed restore, is reported as DeviceUpdateCancelled.
            return new LaunchResult(string.IsNullOrEmpty(result.ErrorMessage) ? LaunchResultCode.DeviceUpdateSuccessful : LaunchResultCode.DeviceUpdateCancelled);
        }

        #endregion

        #region Device data

        /// <summary>Backs the device's databases up to a file in the temporary folder before loading.</summary>
        public virtual bool BackupDevice(bool backupData, bool backup3rdPartyApplications)
        {
            if (!backupData)
            {
                // Without data to back up there is nothing to do, and the call succeeds.
                return true;
            }

            lock (m_SessionLock)
            {
                HasDeviceAccess(true);
                // The backup name uses the PIN as eight uppercase hex digits: PIN 42 gives
                // Loader-0000002A.ipd in the temporary folder.
                string file = Path.Combine(Path.GetTempPath(), string.Format("Loader-{0:X8}.ipd", m_Device.Pin));
                using (IBackupRestoreDeviceService service = m_Device.BackupRestoreService(m_DeviceServiceValidator, null))
                {
                    bool backedUp = !service.BackupDevice(false, file).HasErrors;
                    // The path is kept only when the backup had no errors, so a failed backup is
                    // never restored.
                    m_backupFile = backedUp ? file : null;
                    return backedUp;
                }
            }
        }

        /// <summary>After loading, the data backed up before it goes onto the device now connected (the new one of a switch).</summary>
        private string RestoreBackup()
        {
            // No backup path means nothing to restore, which counts as success (a null error).
            if (m_backupFile == null)
            {
                return null;
            }
            using (IBackupRestoreDeviceService service = m_Device.BackupRestoreService(m_DeviceServiceValidator, null))
            {
                bool restored = !service.RestoreDevice(false, m_backupFile).HasErrors;
                // The path is cleared whatever the result, so a later update does not restore the
                // same file again.
                m_backupFile = null;
                return restored ? null : "The device data could not be restored.";
            }
        }

        public virtual bool SecurityWipeDevice()
        {
            lock (m_SessionLock)
            {
                // Wiping requires a connected loader.
                return ConnectedModel->Wipe();
            }
        }

        #endregion
    }

    internal partial class TaskInfo
    {
        internal TaskInfo(int id, string description)
        {
            m_ID = id;
            m_Description = description;
        }
    }

    internal partial class TaskSummary
    {
        internal TaskSummary(TaskInfo[] tasks)
        {
            m_TaskUpdates = tasks;
        }
    }

    internal partial class ProgressInfo
    {
        internal ProgressInfo(string description, int totalSteps, int currentStep)
        {
            m_Description = description;
            m_TotalSteps = totalSteps;
            m_CurrentSteps = currentStep;
        }
    }

    internal partial class ProgressUpdateSummary
    {
        internal ProgressUpdateSummary(ProgressUpdateType type, string description, int taskID, ProgressInfo progress)
        {
            m_Type = type;
            m_Description = description;
            m_TaskID = taskID;
            m_CurrentSubTask = progress.CurrentStep;
            m_TotalSubTask = progress.TotalSteps;
            // The same ProgressInfo serves as both overall and sub-task progress, so the sub-task
            // counts equal the overall ones.
            m_OverallProgress = progress;
            m_SubTaskProgress = progress;
        }

        public virtual ProgressUpdateType Type { get { return m_Type; } }
    }

    internal partial class ModuleInfo
    {
        internal ModuleInfo(string name, string deviceVersion, string sourceVersion, string sourcePath)
        {
            m_Name = name;
            m_DeviceVersion = deviceVersion;
            m_SourceVersion = sourceVersion;
            m_SourcePath = sourcePath;
        }
    }

    internal partial class AppDependency
    {
    }

    internal partial class AppInfo
    {
        /// <summary>A device application kept, removed (deselected), or a new one to install.</summary>
        internal AppInfo(LoaderClientModel.App app)
        {
            m_ID = app.Id;
            m_Name = app.Name;
            m_Version = app.Version;
            m_Vendor = app.Vendor;
            m_ByteSize = app.Size;
            m_Selected = app.Selected;
            // Only applications already on the device are removable, and only they have a device
            // version.
            m_Removable = app.OnDevice;
            m_DeviceVersion = app.OnDevice ? app.Version : null;
            m_Children = new AppInfo[0];
            // On the device and selected: no action; on the device and deselected: Remove; new and
            // selected: Install; new and not selected: no action.
            m_RequiredAction = app.OnDevice ? (app.Selected ? UpdateAction.None : UpdateAction.Remove) : (app.Selected ? UpdateAction.Install : UpdateAction.None);
        }

        public virtual UpdateAction RequiredAction { get { return m_RequiredAction; } }
    }

    internal partial class AppDetailedInfo
    {
        internal AppDetailedInfo(LoaderClientModel.App app)
        {
            m_ID = app.Id;
            m_Name = app.Name;
            m_Version = app.Version;
            m_Vendor = app.Vendor;
            // The source is "device" for installed apps and "alx" for apps added from source
            // files; each app counts as one module.
            m_Source = app.OnDevice ? "device" : "alx";
            m_Modules = new ModuleInfo[] { new ModuleInfo(app.Name, app.OnDevice ? app.Version : null, app.Version, null) };
            m_Dependencies = new AppDependency[0];
        }
    }

    internal partial class AppUpdateSummary
    {
        internal AppUpdateSummary(string platformVersion, string appsVersion, uint requiredSpace, AppInfo[] applications)
        {
            m_DevicePlatformVersion = platformVersion;
            m_DeviceGallaViaVersion = appsVersion;
            // Device and source versions get the same values, since the loader only knows the
            // device's software.
            m_SourcePlatformVersion = platformVersion;
            m_SourceGallaViaVersion = appsVersion;
            m_TotalRequiredSpace = requiredSpace;
            m_Applications = applications;
            m_RequiredAction = UpdateAction.None;
            foreach (AppInfo app in applications)
            {
                // Any app that needs an action makes the whole summary an Upgrade; otherwise it
                // stays None.
                if (app.RequiredAction != UpdateAction.None)
                {
                    m_RequiredAction = UpdateAction.Upgrade;
                }
            }
        }

        public virtual UpdateAction RequiredAction { get { return m_RequiredAction; } }
    }

    internal partial class BundleInfo
    {
        internal BundleInfo(string bundleNumber, string platformVersion, string appsVersion, bool upgradeEligible)
        {
            m_Type = SourceType.Local;
            // Without a bundle number, the apps version serves as the id.
            m_ID = bundleNumber ?? appsVersion;
            m_Name = appsVersion;
            m_BundleVersion = bundleNumber;
            m_PlatformVersion = platformVersion;
            m_GallaViaVersion = appsVersion;
            m_DisplayShortVersion = appsVersion;
            // Apps version A and platform version P display as "A (P)".
            m_DisplayFullVersion = string.Format("{0} ({1})", appsVersion, platformVersion);
            m_Current = true;
            m_Preferred = true;
            m_UpgradeEligible = upgradeEligible;
        }

        public virtual SourceType Type { get { return m_Type; } }

        /// <summary>The bundle is the device's own, so no radio software is loaded with it.</summary>
        public virtual bool RadioUpgrade { get { return false; } }
    }

    internal partial class BundleSummary
    {
        internal BundleSummary(uint hardwareID, uint vendorID, BundleInfo[] bundles)
        {
            m_HardwareID = hardwareID;
            m_VendorID = vendorID;
            m_Bundles = bundles;
        }

        /// <summary>
        /// The eligible bundle newer than the device's (bundle versions, else apps versions, compared), the highest
        /// bundle version of them; none when the device has the newest.
        /// </summary>
        public virtual IBundleInfo GetBestBundleForDevice(IDevice device)
        {
            bool useBundle = !string.IsNullOrEmpty(device.BundleVersion);
            // Versions are compared by bundle version when the device reports one, otherwise by
            // apps version, for the device and the bundles alike.
            VersionInfo deviceVersion = new VersionInfo(useBundle ? device.BundleVersion : device.GallaViaAppsVersion);
            IBundleInfo best = null;
            foreach (BundleInfo bundle in m_Bundles)
            {
                // Bundles that are not eligible, or not newer than the device, are skipped.
                if (!bundle.UpgradeEligible || new VersionInfo(useBundle ? bundle.BundleVersion : bundle.GallaViaAppsVersion) <= deviceVersion)
                {
                    continue;
                }
                // Among the rest, the highest bundle version wins. For example, with device bundle
                // 1.2 and eligible bundles 1.1, 1.3 and 1.4, 1.1 is skipped and 1.4 is returned.
                if (best == null || new VersionInfo(bundle.BundleVersion) > new VersionInfo(best.BundleVersion))
                {
                    best = bundle;
                }
            }
            return best;
        }
    }

    internal partial class LaunchResult
    {
        internal LaunchResult(LaunchResultCode resultCode)
        {
            m_ResultCode = resultCode;
        }
    }

    internal partial class UpdateResult
    {
        internal UpdateResult(string errorMessage, string result)
        {
            m_ErrorMessage = errorMessage;
            m_Result = result;
        }
    }

    internal partial class ValidationResult
    {
        internal ValidationResult(bool enoughMemory, AppUpdateSummary summary)
        {
            m_EnoughMemory = enoughMemory;
            m_ErrorMessage = enoughMemory ? null : "There is not enough memory on the device for the applications.";
            m_ErrorCodes = enoughMemory ? new ValidationError[0] : new ValidationError[] { ValidationError.NotEnoughMemory };
            // The action summary only counts the applications, for example "3 application(s)".
            m_ActionSummary = string.Format("{0} application(s)", summary.Applications.Length);
        }
    }

    /// <summary>The ALX loader runs unattended: messages are acknowledged and files overwritten.</summary>
    internal partial class AlxLoader
    {
        public virtual uint OnDisplayMessageBox(string title, string message, uint type)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::AppLoader::AlxLoader::OnDisplayMessageBox:{0}] {1}: {2}", m_Device, title, message);
            // Returning 1 acknowledges the message; LoaderClientEventHandler answers 0 instead.
            return 1;
        }

        public virtual LoaderClientEventPromptResult OnFileOverwritePrompt(IMediaCardFileInformation currentFile, IMediaCardFileInformation newFile)
        {
            // Every file is overwritten, where LoaderClientEventHandler answers Cancel.
            return LoaderClientEventPromptResult.Yes;
        }
    }
}
