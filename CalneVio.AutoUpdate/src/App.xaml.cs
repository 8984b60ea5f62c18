/*
 * Starts the update tool as a single-instance WPF app and turns each launch into update-workflow
 * state. OnStartup picks the thread culture from the installer language, parses the command-line
 * switches, initializes logging, and then claims a named mutex. A later instance drops an empty
 * marker file into the app data folder and shuts down, while the first instance watches for such
 * markers and turns them into view-model state changes. The first instance also builds the daily
 * AutoUpdater, a one-minute timer that re-reads the enabled flag from the registry, and the view
 * model whose UpdateState it sets last.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Timers;
using System.Threading;

using Microsoft.Win32;

using System.Windows;

using Torrora.Common.Filesystem;
using CalneVio.AutoUpdate.Model;
using CalneVio.AutoUpdate.ViewModel;
using CalneVio.Common.Constants;
using Torrora.Common.Utilities;

using UnhandledExceptionMode = System.Windows.Forms.UnhandledExceptionMode;
using Application = System.Windows.Application;
using Timer = System.Timers.Timer;

namespace CalneVio.AutoUpdate
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
        /// <summary>
        /// Constructor
        /// </summary>
        public App()
        {
        }

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

            var primaryLanguageID = RegistryManager.GetInstallerPrimaryLanguageID();

            // Only a language ID defined in InstallerLanguageCodes is used, and any other value
            // falls back to en-US. Both culture and UI culture are set so number formatting and
            // resource lookup agree.
            var defaultCulture = Enum.IsDefined(typeof(CalneVio.Common.Constants.LanguageCodes.InstallerLanguageCodes), primaryLanguageID) ? new CultureInfo(primaryLanguageID) : new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = defaultCulture;
            Thread.CurrentThread.CurrentUICulture = defaultCulture;

            // These are the defaults before parsing: show progress and check on startup. The
            // switches below can only turn them off.
            _displayCheckingProgress = true;
            _checkForUpdatesOnStartup = true;

            var args = Environment.GetCommandLineArgs();

            // Index 0 is the executable path, so parsing starts at 1. Switches must match exactly,
            // including case, and unknown ones are ignored.
            for (var i = 1; i < args.Length; i++)
            {
                var option = args[i];

                switch (option)
                {
                    case "/noprogress":
                        _displayCheckingProgress = false;
                        break;
                    case "/background":
                        _checkForUpdatesOnStartup = false;
                        break;
                    case "/download":
                        try
                        {
                            // The path must directly follow the switch; a missing value throws and
                            // is caught, and a value starting with "/" is treated as the next
                            // switch, so the flag stays unset.
                            var path = args[i + 1];
                            // Example: "/download C:\data" sets the flag, stores C:\data and
                            // advances i so the path is not read again as a switch.
                            if (!path.StartsWith("/"))
                            {
                                _downloadOnStartup = true;
                                _userAppDataPath = path;
                                i++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logging is initialized only after parsing, so Log may still be null
                            // at this point.
                            if (Logger.Log != null) Logger.Log.Error("Error for parser /download parameter", ex);
                        }
                        break;

                    case "/install":
                        try
                        {
                            // Same rules as /download. When both switches are given, the later
                            // path overwrites the earlier one in _userAppDataPath.
                            var path = args[i + 1];
                            if (!path.StartsWith("/"))
                            {
                                _installOnStartup = true;
                                _userAppDataPath = path;
                                i++;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (Logger.Log != null) Logger.Log.Error("Error for parser /install parameter", ex);
                        }
                        break;
                }
            }

            //Bool flag to check if -install -download flags is used, if path set to default Logger.
            if (_downloadOnStartup || _installOnStartup)
            {
                // With a path, logs go to its Logs subfolder, e.g. C:\data becomes C:\data\Logs.
                // Path.GetFullPath resolves the config file name against the current directory,
                // not the executable's folder.
                if (_userAppDataPath != null)
                {
                    Logger.Initialze(new FilePath(Path.GetFullPath(ConfigurationFileName)), _userAppDataPath + @"\" + LogFileDirectory);
                }
                else
                {
                    Logger.Initialze(new FilePath(Path.GetFullPath(ConfigurationFileName)));
                }
            } 
            else
            {
                Logger.Initialze(new FilePath(Path.GetFullPath(ConfigurationFileName)));
            }

            // ThrowException makes Windows Forms exceptions propagate instead of going to
            // Application.ThreadException, so they reach the AppDomain handler below and are
            // logged as fatal.
            System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

            // A second instance has already written its marker and requested shutdown inside
            // OnlyRunningInstance, so nothing else is created.
            if (!OnlyRunningInstance())
            {
                return;
            }

            _updater = new AutoUpdater(UpdateCheckingInterval.Daily);
            // The handler is attached before Enabled is set, and OnUpdaterIntervalReached allows
            // for _viewModel still being null at this point.
            _updater.IntervalReached += OnUpdaterIntervalReached;
            _updater.Enabled = GetAutoUpdateEnabledSetting();

            // If user has chosen to see checking progress or auto updates are enabled then we will check for udpates on startup.
            if (!_displayCheckingProgress && !GetAutoUpdateEnabledSetting())
            {
                // Example: /noprogress with AutoUpdateEnabled false gives no startup check.
                // /noprogress alone, with the registry default of true, still checks, just without
                // progress.
                _checkForUpdatesOnStartup = false;
            }

            // The timer polls every minute so a changed registry setting reaches the updater
            // without a restart. System.Timers.Timer raises Elapsed on a pool thread.
            _timerCheckSettings = new Timer();
            _timerCheckSettings.Elapsed += OnCheckSettingsTimerElapsed;
            _timerCheckSettings.Interval = SettingPollInterval;
            _timerCheckSettings.Start();

            AutoUpdateModel autoUpdateModel;

            if (_downloadOnStartup || _installOnStartup)
            {
                // Only a /download or /install run passes the user path into the model. Otherwise
                // the model gets null.
                autoUpdateModel = new AutoUpdateModel(_updater, _userAppDataPath);
            }
            else
            {
                autoUpdateModel = new AutoUpdateModel(_updater, null);
            }

            _viewModel = new MainViewModel(autoUpdateModel)
                            {
                                DisplayCheckingProgress = _displayCheckingProgress
                            };

            // The startup state is chosen by priority: install, then download, then an update
            // already flagged in progress, then a plain check. If none applies, UpdateState keeps
            // the view model's own default.
            if (_installOnStartup)
            {
                _viewModel.UpdateState = UpdateStateEnum.INSTALLING_ON_STARTUP;
            }
            else if (_downloadOnStartup)
            {
                _viewModel.UpdateState = UpdateStateEnum.DOWNLOADING_ON_STARTUP;
            }
            else if (GetUpdateInProgressSetting())
            {
                _viewModel.UpdateState = UpdateStateEnum.UPDATE_IN_PROGRESS;
            }
            else if (_checkForUpdatesOnStartup)
            {
                _viewModel.UpdateState = UpdateStateEnum.CHECKING_FOR_UPDATES;
            }
        }

        /// <summary>
        /// This handler only logs. It does not stop the process from terminating.
        /// </summary>
        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Log.Fatal("Fatal Error", (Exception) e.ExceptionObject);
        }
    
        /// <summary>
        /// Verifies if this is the only running instance
        /// </summary>
        /// <returns>True if it is only running instance</returns>
        bool OnlyRunningInstance()
        {
            bool createdNew;

            // initiallyOwned is true and the name is the assembly name, so createdNew is false
            // whenever another process already holds it. The mutex is kept in _mutex so it stays
            // referenced for the app's lifetime.
            _mutex = new Mutex(true, Assembly.GetExecutingAssembly().GetName().Name, out createdNew);
            
            // Ensure the data path is available
            Directory.CreateDirectory(AppDataPath);

            if (!createdNew )
            {
                // If we are not the only running instance we output any command line options to a file in the data path
                var tempFilename = _displayCheckingProgress ? TempFileNameNormal : TempFileNameNoProgress;
                var tempFileFullName = AppDataPath + "\\" + tempFilename;

                try
                {
                    // An empty file is enough, because the first instance reacts to the file's
                    // creation, not its content.
                    using (var fileStream = File.Create(tempFileFullName))
                    {
                        fileStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("Could not create temporary .update file", ex);
                }

                // Shutdown is only requested here. OnStartup still returns early itself when this
                // method yields false.
                Current.Shutdown();
            }
            else
            {
                // Only instance, start file watcher.

                // First we must clean up any old temp files
                try
                {
                    // Leftover markers from earlier runs are deleted before watching starts. Each
                    // one first waits in WaitForFileToUnlock, and a file that is still locked is
                    // logged and left in place.
                    var dir = new DirectoryInfo(AppDataPath);
                    var tempFiles = dir.GetFiles("*.update");

                    foreach (var file in tempFiles)
                    {
                        if (WaitForFileToUnlock(file.FullName))
                        {
                            file.Delete();
                        }
                        else
                        {
                            Logger.Log.Info("Could not delete temporary file: " + file.FullName + " because it is locked.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Info("Could not delete temporary .update files ", ex);
                }

                // Then, create our file watcher
                try
                {
                    _updateFileWatcher = new FileSystemWatcher();
                    
                    //Check for flag _downloadOnStartup and path. 
                    if ((_downloadOnStartup || _installOnStartup) && _userAppDataPath != null)
                    {
                        // A /download or /install run watches its own path. Other runs watch
                        // AppDataPath, where later instances write their markers.
                        _updateFileWatcher.Path = _userAppDataPath;
                    }
                    else
                    {
                        _updateFileWatcher.Path = AppDataPath;
                    }
                    

                    // Only Created is handled, so a marker counts once, when it appears. The
                    // *.update filter keeps other files out.
                    _updateFileWatcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.LastWrite);
                    _updateFileWatcher.Filter = "*.update";
                    _updateFileWatcher.EnableRaisingEvents = true;
                    _updateFileWatcher.Created += OnFileCreated;
                    _updateFileWatcher.Error += WatcherError;
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("Error setting the filewatcher: " + ex.Message);
                }
            }

            return createdNew;
        }

        private static void WatcherError(object source, ErrorEventArgs e)
        {
            // This fires when the watcher itself fails, for example on an internal buffer
            // overflow. It is only logged, and watching is not restarted.
            Exception currentException = e.GetException(); 
            
            Logger.Log.Error("A FileSystemWatcher error has occurred: " + currentException.Message); 
        }

        void OnFileCreated(object source, FileSystemEventArgs e)
        {
            // noprogress.update hides progress and any other name shows it. A registry update in
            // progress takes priority. Otherwise normal.update always starts a check, while
            // noprogress.update does so only when auto update is enabled. Example: a second launch
            // with /noprogress while auto update is off only clears DisplayCheckingProgress.
            if (e.Name == TempFileNameNoProgress)
            {
                _viewModel.DisplayCheckingProgress = false;
            }
            else
            {
                _viewModel.DisplayCheckingProgress = true;
            }

            if (GetUpdateInProgressSetting())
            {
                _viewModel.UpdateState = UpdateStateEnum.UPDATE_IN_PROGRESS;
            }
            else if (e.Name == TempFileNameNormal || (e.Name == TempFileNameNoProgress && GetAutoUpdateEnabledSetting()))
            {
                _viewModel.UpdateState = UpdateStateEnum.CHECKING_FOR_UPDATES;
            }

            // Clean up teh file now.
            try
            {
                // The marker is deleted once it can be opened exclusively, so the writing instance
                // has released it.
                if (WaitForFileToUnlock(e.FullPath))
                {
                    File.Delete(e.FullPath);
                }
                else
                {
                    Logger.Log.Info("Could not delete temporary file: " + e.FullPath + " because it is locked.");
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Info("Could not delete temporary file: " + e.FullPath, ex);
            }
        }

        private void OnCheckSettingsTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Re-reading on each tick lets a settings change made elsewhere enable or disable the
            // updater within a minute.
            _updater.Enabled = GetAutoUpdateEnabledSetting();
        }

        private void OnUpdaterIntervalReached(object sender, EventArgs e)
        {
            Logger.Log.Info("Automatic checking interval has been reached; checking for updates...");
            // Reached while OnStartup enables the updater, before the view model exists: the
            // start-up check runs it, silently unless a check was asked for anyway.
            if (_viewModel == null)
            {
                if (!_checkForUpdatesOnStartup)
                    _displayCheckingProgress = false;
                _checkForUpdatesOnStartup = true;
                return;
            }
            // Once the view model exists, a scheduled check always runs without showing progress.
            _viewModel.DisplayCheckingProgress = false;
	        _viewModel.UpdateState = UpdateStateEnum.CHECKING_FOR_UPDATES;
        }

        bool GetAutoUpdateEnabledSetting()
        {
            RegistryKey key;

            var result = true;

            var regs = Registry.CurrentUser;
            // CreateSubKey opens the current user's settings key, creating it when missing.
            key = regs.CreateSubKey(RegistryPaths.AutoUpdateSettingsPath);

            if (key != null)
            {
                // A missing value defaults to "True". Convert.ToBoolean accepts True or False in
                // any letter case, and treats a number as true when nonzero. Any other string
                // throws FormatException, which is not caught here.
                result = Convert.ToBoolean(key.GetValue("AutoUpdateEnabled", Convert.ToString(true)));
            }

            return result;
        }

        bool GetUpdateInProgressSetting()
        {
            RegistryKey key;

            var result = false;

            var reglm = Registry.LocalMachine;
            // The machine-wide key is opened read-only. A missing key leaves the result false.
            key = reglm.OpenSubKey(@"Software\Research In Motion\DesktopAutoUpdate");

            if (null != key)
            {
                // The same conversion rules apply as for AutoUpdateEnabled, with a default of
                // false.
                result = Convert.ToBoolean(key.GetValue("UpdateInProgress", Convert.ToString(false)));
            }

            return result;
        }
        /// <summary>
        /// Verifies if the given file is locked
        /// </summary>
        /// <param name="fullPath">Full path</param>
        /// <returns>True if the file is locked</returns>
        private bool WaitForFileToUnlock(string fullPath)
        {
            // The method waits until the file can be opened for exclusive read-write, which
            // succeeds only when no other handle is open. Each failure sleeps 100 ms, and the
            // 101st failed attempt returns false, so the wait ends after about 10 seconds. True
            // means the file is free, not locked. A missing file also fails every attempt, so it
            // costs the full wait and returns false.
            var count = 0;

            while (true)
            {
                count++;

                try
                {
                    Logger.Log.Error("Trying to check if file name: " + fullPath + " is locked. Try #" + count);
                    using (var stream = new FileStream(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 100))
                    {

                        // ReadByte shows the handle is usable. On an empty marker file it simply
                        // returns -1.
                        stream.ReadByte();
                        stream.Close();
                    }

                    break;
                }
                catch (Exception)
                {
                    if (count > 100)
                    {
                        return false;
                    }
                    Thread.Sleep(100);
                }
            }

            return true;
        }

        static readonly string TempFileNameExtension = ".update";

        static readonly string LogFileDirectory = "Logs";

        /// <summary>
        /// This is a relative name. OnStartup resolves it against the current directory.
        /// </summary>
        private readonly string ConfigurationFileName = Assembly.GetExecutingAssembly().GetName().Name + ".exe.config";
        private readonly string AppDataPath = ConstantFolders.ApplicationData.OriginalPath;

        /// <summary>
        /// These are the marker names written by later instances and checked by OnFileCreated.
        /// </summary>
        static readonly string TempFileNameNormal = "normal" + TempFileNameExtension;
        static readonly string TempFileNameNoProgress = "noprogress" + TempFileNameExtension;
        /// <summary>
        /// The interval is in milliseconds, so 60000 is one minute.
        /// </summary>
        readonly double SettingPollInterval = 60000;

        Mutex _mutex;

        FileSystemWatcher _updateFileWatcher;

        MainViewModel _viewModel;

        AutoUpdater _updater;

        Timer _timerCheckSettings;

        bool _displayCheckingProgress;
        bool _checkForUpdatesOnStartup;

        bool _downloadOnStartup;

        /// <summary>
        /// This is set only by /download or /install. It chooses the folder for logs, the file
        /// watcher and the model.
        /// </summary>
        string _userAppDataPath;

        bool _installOnStartup;
	}
}
