/*
 * Keeps process-wide static state for the current device and the native sync library, and serves
 * both the UI and the sync logic. InitializeCertSyncLib and Cleanup form a pair under one lock:
 * the library is created once per device, keyed by the device PIN, and must be cleaned up before a
 * different device can get its own instance. DeviceDatabaseOperation acquires the device, runs one
 * command per named database inside the acquire callback, releases access and then reports an
 * error flag. PerformPreConfiguration copies machine policy settings and a preloaded server list
 * into per-device locations when a device is attached. The remaining helpers marshal progress
 * updates to the UI thread, find the focused window and read the EnableCertSync user setting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Constants;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.PolicyManager;
using System.IO;
using Microsoft.Practices.Unity;
using System.Windows.Threading;
using CalneVio.CertSync.ViewModel;
using System.Windows;
namespace CalneVio.CertSync.Model
{
    #region Class used for synchronization locking
    /// <summary>
    /// Pairs a device with an opaque token object, the same two values the device-acquire callback
    /// supplies.
    /// </summary>
    class SyncObject
    {
        private Object _token;
        private IDevice _device;
        public SyncObject(IDevice device, Object token) 
        {  _token = token; _device = device;}
        public Object Token { get { return _token; } set { _token = value; } }
        public IDevice Device { get { return _device; } set { _device = value; } }
    }
    #endregion

    class CertSyncModel
    {

        private const bool CertSyncDefault = false;                        // Do not synchronize with x509 certs by default

        /// <summary>
        /// Serialises library creation and teardown; the flag below records whether the library
        /// currently exists.
        /// </summary>
        private static object _lock = new object();

        private static bool IsCertSyncLibInitialized = false;

        #region Constructor

        public CertSyncModel()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Public property used to get the CertSyncLib object.
        /// </summary>
        public static ICertSyncLib CertSyncLib { get; set; }

        /// <summary>
        /// Public property used to get the current device.
        /// </summary>
        public static IDevice CurrentDevice { get; set; }

        /// <summary>
        /// Read by CertSyncApplication.EnableApplication, which will not show the feature while
        /// this is false.
        /// </summary>
        public static bool IsLoaderSupported { get; set; } 

        /// <summary>
        /// Must be set to the UI dispatcher before UpdateProgress is called.
        /// </summary>
        public static Dispatcher Dispatcher { get; set; } 

        #endregion

        #region Methods

        internal static void InitializeCertSyncLib()
        {
            // Runs only when no library exists, a device is present and the flag is false.
            if (CertSyncLib == null && CurrentDevice != null && (IsCertSyncLibInitialized == false))
            {
                String pin = null;
                lock (_lock)
                {
                    // The "X" format gives the PIN in uppercase hex, for example 255 becomes "FF".
                    // The same text names both the per-device cache folder and the registry
                    // subkey, so each device gets its own storage.
                    pin = CurrentDevice.PIN.ToString("X");
                    try
                    {
                        CertSyncLib = new ICertSyncLib(
                                                       ConstantFolders.DeviceCacheDataPath.Combine<IFolderPath>(pin).OriginalPath,
                                                       Path.Combine(@"Software\Example Vendor\GallaVia\CertSync", pin));
                        LogService.Logger.DebugFormat("CertSyncLib initialized with device: {0}", pin);
                        IsCertSyncLibInitialized = true;

                    }
                    catch (AccessViolationException ex)
                    {
                        LogService.Logger.DebugFormat("CertSyncLib initialization error: {0}", ex.InnerException);
                        // The flag is set only after a successful construction, so after this
                        // rethrow the library stays null and a later call can try again.
                        throw;
                    }
                }
            }
        }

        internal static void Cleanup()
        {
            // Does nothing if the library was never initialized; after it runs,
            // InitializeCertSyncLib can create a new instance, for example for another device.
            if (IsCertSyncLibInitialized == true)
            {
                lock (_lock)
                {
                    LogService.Logger.Debug("Calling CertSyncLib.UnInitialize");
                    CertSyncLib.UnInitialize();
                    LogService.Logger.Debug("Setting CertSyncLib to Null");
                    CertSyncLib = null;
                    IsCertSyncLibInitialized = false;
                }
            }
        }

        /// <summary>
        /// Keys of dbCommand are database names, and each value is executed with a
        /// DatabaseOperationContext. Without a current device the method returns at once and
        /// afterCompletionCommand is not run.
        /// </summary>
        public void DeviceDatabaseOperation(Dictionary<String, CommandBase> dbCommand, CommandBase afterCompletionCommand)
        {
            
            if (CurrentDevice == null)
                return;
            // Acquire the device object
            IDevice device = CurrentDevice;
            // The work runs in the callback delegate, which receives the device, the access token
            // and the acquire result; the token is what GrantDeviceAccess and RemoveDeviceAccess
            // require.
            DeviceAcquireResult result = device.AcquireDeviceRequest(new IDeviceClientImpl(), DevicePriority.Normal, -1, TransportType.AnyUsb, delegate(IDevice _device, object token, DeviceAcquireResult _result)
            {
                if (_result != DeviceAcquireResult.Success)
                {
                    LogService.Logger.Error("Could not acquire device.");
                }
                else
                {
                    DeviceDbServiceAccessManager accessManager = DeviceDbServiceAccessManager.Instance;
                    DeviceDbAccess dbAccess = new DeviceDbAccess();
                    IDatabaseService databaseService = null;
                    bool error = false;
                    try
                    {
                        // Grant device access
                        if (accessManager.GrantDeviceAccess(device, token))
                        {
                            // Open database
                            databaseService = accessManager.AcquireDeviceDbService();
                            int DBCount = 0;
                            foreach (String databaseKey in dbCommand.Keys)
                            {
                                // Databases not known to the device return null and are skipped
                                // without being counted.
                                IDatabaseInformation dbInfo = databaseService.DatabaseInformation.Database(databaseKey);
                                if (dbInfo != null)
                                {
                                    try
                                    {
                                        var context = new DatabaseOperationContext(dbAccess, dbInfo, accessManager, device);
                                        // The command is looked up by the name the database
                                        // reports, so it must equal the dictionary key. An
                                        // exception from one command is logged and does not stop
                                        // the others or set the error flag.
                                        dbCommand[dbInfo.Name].Execute(context);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogService.Logger.Error("Database operation error: ", ex);
                                    }
                                    DBCount++;
                                    // Stops the loop once as many databases have been handled as
                                    // there are commands.
                                    if (DBCount == dbCommand.Count)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            LogService.Logger.DebugFormat("Unable to acquire device access.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only failures outside the per-database handling, such as granting access
                        // or opening the service, set the flag passed to afterCompletionCommand.
                        error = true;
                        LogService.Logger.Error("Database operation error: ", ex);
                    }
                    finally
                    {
                        // Done, relinquish device
                        try
                        {                            
                            // Runs even after an error, so access is released whether or not the
                            // commands succeeded; a failure here is only logged.
                            accessManager.RemoveDeviceAccess(device, token);
                        }
                        catch (Exception ex)
                        {
                            LogService.Logger.Error("RemoveDeviceAccess failed to remove access. : ", ex);
                        }
                        // Handle delegate after operations
                        // Used to decide whether to restart device or not.
                        if (afterCompletionCommand != null)
                            afterCompletionCommand.Execute(error);
 
                    }
                }
            });
            // Covers a failure of the request itself, separately from the result the callback
            // receives.
            if (result != DeviceAcquireResult.Success)
            {
                LogService.Logger.Error("Could not acquire device.");
            }
        }

        /// <summary>
        /// Called when GallaVia device is attached
        /// </summary>
        /// <param name="device"> IDevice object of the attached gallavia device </param>
        /// <param name="policyManager"> PolicymManager object to be passed to view model </param>
        internal static void PerformPreConfiguration(IDevice device, IPolicyManager policyManager)
        {
            const string defaultServerFile = "CertServers.dat";

            // Copies the machine-wide policy subtree into the current user's per-PIN key, the same
            // key InitializeCertSyncLib passes to the library.
            RegistryManager.CopyRegKeyTree(
                                              Registry.LocalMachine,
                                              @"SOFTWARE\Policies\Example Vendor\GallaVia Desktop\CertSync",
                                              Registry.CurrentUser,
                                              Path.Combine(@"Software\Example Vendor\GallaVia\CertSync", device.PIN.ToString("X")));

            var certSyncPreloadedServerPath = RegistryManager.GetCertSyncPreloadedServerPath();
            // verify its the default file
            if (null != certSyncPreloadedServerPath && defaultServerFile == Path.GetFileName(certSyncPreloadedServerPath) && System.IO.File.Exists(certSyncPreloadedServerPath))
            {
                try
                {
                    string target = ConstantFolders.DeviceCacheDataPath.Combine<IFolderPath>(device.PIN.ToString("X")).OriginalPath;
                    if (!Directory.Exists(target)) // save in PIN specific folder
                        Directory.CreateDirectory(target);
                    // Overwrites any earlier copy in the device's cache folder.
                    System.IO.File.Copy(certSyncPreloadedServerPath, Path.Combine(target, defaultServerFile), true);
                }
                catch (Exception ex)
                {
                    // Will not throw exception as the certsync.dll will still work with Trust servers from the BES.
                    LogService.Logger.WarnFormat("Could not copy default servers file {0} Ex={1}", certSyncPreloadedServerPath, ex.Message);
                }
            }

            // Mark CertSync Preconfigured settings as completed
            policyManager.MarkPreconfiguredSettingsApplied(device, PreconfiguredSettingsGroup.CertSync);

        }

        /// <summary>
        /// Invoke progress bar update
        /// </summary>
        /// <param name="progressViewModel">Progress view model to update</param>
        /// <param name="value">Amount added to the progress value</param>
        internal static void UpdateProgress(CertSyncProgressViewModel progressViewModel, int value)
        {
            // Get Dispatcher object from main UI controls and invoke certificate server group progress bar update.
            Dispatcher.Invoke(new Action(() =>
            {
                // Display current certificate server group progress value.
                progressViewModel.ProgressValue += value;
            }), new object[]{});
        }

        /// <summary>
        /// Gets the active window.
        /// </summary>
        /// <returns>Focused window.</returns>
        internal static Window GetActiveWindow()
        {
            // Returns the first owned window that is active; if none is active, the main window is
            // returned.
            foreach (Window window in Application.Current.MainWindow.OwnedWindows)
            {
                if (window.IsActive)
                    return window;
            }

            return Application.Current.MainWindow;
        }

        internal static bool IsCertSyncSettingEnabled(IUnityContainer resolver)
        {
           // Get configuration service
            var configurationService = resolver.Resolve<ConfigurationService>();

            // Get configuration manager
            var configurationManager = configurationService.ConfigurationManager;
            
            // Get application options section
            var applicationOptionsSection = configurationManager.LoadOrCreateConfigurationSection(configurationManager.UserConfiguration, "ApplicationOptions");

            // Load EnableCertSync configuration
            var enableCertSyncSetting = configurationManager.LoadOrCreateConfigurationSetting<Boolean>(applicationOptionsSection, "EnableCertSync", CertSyncDefault);

            // Returns the stored Boolean; the value passed as the default is CertSyncDefault,
            // which is false.
            return enableCertSyncSetting.GetValue<Boolean>();
        }
        #endregion

    }
}
