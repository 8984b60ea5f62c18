using System;
using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The enum values for events that occur for the loader client.
    /// </summary>
    public enum LoaderClientErrorCode
    {
        /// <summary>
        /// UnspecifiedError is zero and is the catch-all when no more specific code applies.
        /// </summary>
        UnspecifiedError,
        /// <summary>
        /// This matches the SessionInvalidated event and IsSessionValid returning false. A client
        /// in this state needs a new session before further calls.
        /// </summary>
        SessionInvalidatedError,
        /// <summary>
        /// This is tied to HasDeviceAccess returning false. Device operations need the device
        /// acquired first, normally through ConnectDevice.
        /// </summary>
        DeviceNotAcquiredError,
        // Names the callers use.
        DEVICE_OPERATION_NOT_ALLOWED
    }

    /// <summary>
    /// The mode in which the updater is launched.
    /// </summary>
    public enum UpdaterLaunchMode
    {
        /// <summary>
        /// RecoveryUpdate is zero, so an unset launch mode reads as recovery. Callers should always
        /// pass a mode explicitly.
        /// </summary>
        RecoveryUpdate,
        ManualUpdate,
        /// <summary>
        /// AutoUpdate is the mode in which no user asked for the update.
        /// </summary>
        AutoUpdate,
        // Names the callers use.
        Automatic = AutoUpdate,
        Manual = ManualUpdate
    }

    /// <summary>
    /// A delegate for session invalidated events.
    /// </summary>
    public delegate void Invalidated();

    /// <summary>
    /// The app launch result code.
    /// </summary>
    public enum LaunchResultCode
    {
        /// <summary>
        /// The codes beginning with VersionCheck end the launch before any update starts. The codes
        /// beginning with DeviceUpdate report on an update that was attempted.
        /// </summary>
        VersionCheckCancelled,
        VersionCheckNoInformation,
        VersionCheckNoSystemSoftware,
        VersionCheckUpToDate,
        /// <summary>
        /// This code means a newer version was found but the user chose not to update. It is not an
        /// error.
        /// </summary>
        VersionCheckOutOfDateDeclined,
        DeviceUpdateCancelled,
        /// <summary>
        /// This is the only code that reports a completed update.
        /// </summary>
        DeviceUpdateSuccessful,
        DeviceUpdateConfigError,
        DeviceUpdateFatalError,
        /// <summary>
        /// This code means the loader itself is being upgraded, and the device update has not run.
        /// </summary>
        LoaderUpgradeInitiated,
        // Names the callers use.
        VERSION_MISMATCH,
        LOADER_VERSION_NEEDS_UPGRADE,
        TOO_NEW,
        APPLOADER_VERSION_NEEDS_UPGRADE,
        UNCOMPATIBLE_VERSIONS,
        UNABLE_TO_OVERWRITE_NO_PERMISSION,
        APPLICATION_FAILED_TO_CONNECT,
        APPLICATION_TOO_OLD_NEED_UPGRADE,
        APPLICATION_EXPIRED,
        INVALID_UNSUPPORTED_CONFIG_FILE_IMAGE,
        UpdateSuccessful = DeviceUpdateSuccessful,
        ApplicationLoaderUpdateRequired = APPLOADER_VERSION_NEEDS_UPGRADE
    }

    /// <summary>
    /// The interface used to represent the result of attempting to launch the OS Updater.
    /// </summary>
    public interface ILaunchResult
    {
        /// <summary>
        /// Gets the result code.
        /// </summary>
        LaunchResultCode ResultCode { get; }
    }

    /// <summary>
    /// The interface for ILoaderClient.
    /// </summary>
    public interface ILoaderClient : IDisposable
    {
        /// <summary>
        /// Gets an event fired when the session is invalidated.
        /// </summary>
        event Invalidated SessionInvalidated;

        /// <summary>
        /// Checks to see if the session is valid.
        /// </summary>
        /// <returns>true if valid, false otherwise</returns>
        bool IsSessionValid();

        /// <summary>
        /// Checks to see if the client has the device currently acquired.
        /// </summary>
        bool HasDeviceAccess();

        /// <summary>
        /// Cancels the current operation.
        /// </summary>
        /// <returns>true if succeeded, false otherwise</returns>
        bool CancelOperation();

        /// <summary>
        /// Connects to the device.
        /// </summary>
        /// <returns>true if succeeded, false otherwise</returns>
        bool ConnectDevice();

        /// <summary>
        /// Connects to the device, as a bricked device or not, forcing the load or not.
        /// </summary>
        /// <param name="isBricked">whether the device is connected as a bricked device (for recovery)</param>
        /// <param name="force">whether the load is forced</param>
        /// <param name="allowWebSL">whether or not to allow the WebSL</param>
        /// <returns>true if succeeded, false otherwise</returns>
        bool ConnectDevice(bool isBricked, bool force, bool allowWebSL);

        /// <summary>
        /// Disconnects from the device.
        /// </summary>
        /// <returns>true if succeeded, false otherwise</returns>
        bool DisconnectDevice();

        /// <summary>
        /// Checks the subscription of the provided target device.
        /// </summary>
        /// <param name="targetDevice">the target device</param>
        /// <returns>true if subscribed, false otherwise</returns>
        bool CheckSubscription(TargetDeviceInformation targetDevice);

        /// <summary>
        /// Updates the subscription of the provided target device.
        /// </summary>
        /// <param name="targetDevice">the target device</param>
        /// <param name="currentlySubscribed">whether or not the device is currently subscribed</param>
        /// <param name="emailAddress">email address to subscribe to</param>
        /// <param name="delayUntilAfterDeviceLoaded">whether or not to delay the update until after the device has been loaded</param>
        /// <returns>true if updated, false otherwise</returns>
        bool UpdateSubscription(TargetDeviceInformation targetDevice, bool currentlySubscribed, string emailAddress, bool delayUntilAfterDeviceLoaded);

        /// <summary>
        /// Gets the bundle summary for the target device.
        /// </summary>
        /// <param name="targetDevice">the target device</param>
        /// <param name="allowWebSL">whether or not to allow the WebSL</param>
        /// <param name="upgradeEligible">whether or not the device is upgrade eligible</param>
        /// <returns>the summary</returns>
        IBundleSummary GetBundleSummary(TargetDeviceInformation targetDevice, bool allowWebSL, bool upgradeEligible);

        /// <summary>
        /// Sets the preferred bundle.
        /// </summary>
        /// <param name="bundleID">the bundleID</param>
        /// <returns>true if succeeded, false otherwise</returns>
        bool SetPreferredBundle(string bundleID);

        /// <summary>
        /// Gets the application update summary.
        /// </summary>
        /// <param name="includeOrphanDeviceApps">whether or not to include orphan api</param>
        /// <param name="includeLocalSystemApps">whether or not to include local system apps</param>
        /// <param name="includeLocal3rdPartyApps">whether or not to include local 3rd party apps</param>
        /// <param name="includeWebSLApps">whether or not to include webSL apps</param>
        /// <returns>the update summary</returns>
        IAppUpdateSummary GetAppUpdateSummary(bool includeOrphanDeviceApps, bool includeLocalSystemApps, bool includeLocal3rdPartyApps, bool includeWebSLApps);

        /// <summary>
        /// Gets the application update summary of an initial update or not.
        /// </summary>
        /// <param name="initialUpdate">whether or not the update is an initial update</param>
        IAppUpdateSummary GetAppUpdateSummary(bool includeOrphanDeviceApps, bool includeLocalSystemApps, bool includeLocal3rdPartyApps, bool includeWebSLApps, bool initialUpdate);

        /// <summary>
        /// Gets the application details.
        /// </summary>
        /// <param name="appID">the application id</param>
        /// <returns>the details</returns>
        IAppDetailedInfo GetAppDetails(string appID);

        /// <summary>
        /// Adds the application source.
        /// </summary>
        /// <param name="alxSourceFiles">the source files</param>
        /// <param name="bPersistSource">whether or not to persist the source</param>
        /// <param name="numAddedApps">the output number of added apps</param>
        /// <returns>the update summary for the added application source</returns>
        IAppUpdateSummary AddAppSources(string[] alxSourceFiles, bool bPersistSource, out uint numAddedApps);

        /// <summary>
        /// Select apps.
        /// </summary>
        /// <param name="selectAppIDs">the app ids to select</param>
        /// <param name="deselectAppIDs">the app ids to deselect</param>
        /// <returns>the update summary</returns>
        IAppUpdateSummary SelectApps(string[] selectAppIDs, string[] deselectAppIDs);

        /// <summary>
        /// Deletes the apps.
        /// </summary>
        /// <param name="appIDs">the app ids</param>
        /// <returns>the update summary</returns>
        IAppUpdateSummary DeleteApps(string[] appIDs);

        /// <summary>
        /// Validates the update.
        /// </summary>
        /// <returns>the result</returns>
        IValidationResult ValidateUpdate();

        /// <summary>
        /// Backups the device data / apps.
        /// </summary>
        /// <param name="backupData">whether or not to backup the data</param>
        /// <param name="backup3rdPartyApplications">whether or not to backup the applications</param>
        /// <returns>true if succeeded, false otherwise</returns>
        bool BackupDevice(bool backupData, bool backup3rdPartyApplications);

        /// <summary>
        /// Updates the device.
        /// </summary>
        /// <param name="ignoreUnresolvedModuleDependencies">whether or not to ignore unresolved dependencies</param>
        /// <returns>the update result</returns>
        IUpdateResult UpdateDevice(bool ignoreUnresolvedModuleDependencies);

        /// <summary>
        /// Launches the updater.
        /// </summary>
        /// <param name="launchMode">the mode to launch the updater in</param>
        /// <param name="hWnd">the window handle</param>
        /// <param name="targetDevice">the target device information</param>
        /// <param name="allowWebSL">whether or not to allow WebSL</param>
        /// <param name="forceLoad">whether or not to force the load</param>
        /// <param name="upgradeEligible">whether or not the device is upgrade eligible</param>
        /// <returns>the launch result</returns>
        ILaunchResult LaunchUpdater(UpdaterLaunchMode launchMode, IntPtr hWnd, TargetDeviceInformation targetDevice, bool allowWebSL, bool forceLoad, bool upgradeEligible);

        /// <summary>
        /// Wipes the device.
        /// </summary>
        /// <returns>true if succeeded, false otherwise</returns>
        bool SecurityWipeDevice();

        /// <summary>
        /// Sends the device update status.
        /// </summary>
        /// <returns>true if succeeded, false otherwise</returns>
        bool SendUpdateStatus();

        /// <summary>
        /// Downloads the selected update.
        /// </summary>
        bool DownloadUpdate();

        /// <summary>
        /// loaderUrl receives the loader that must be installed first, or stays empty when none is needed.
        /// </summary>
        bool GetPrerequisiteLoader(ref string loaderUrl);
    }
}
