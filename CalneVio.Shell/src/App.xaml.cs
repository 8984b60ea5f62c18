/*
 * Starts the WPF shell: it shows a splash screen, lets only one instance run across user sessions
 * by means of two named mutexes, and fixes number formatting and thread culture. It then builds
 * the Unity container through Bootstrapper and exposes it as the static Resolver. Platform
 * services are registered into Resolver before the bootstrapper runs, and the main window is then
 * resolved from it. A low-priority background task cleans old logs, kills leftover transcoder
 * processes, starts the helper and checks for updates. Unhandled exceptions are logged, dumped and
 * reported, and an optional monitor probes the UI dispatcher for lag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Converters;
using CalneVio.Common.Extensions;
using CalneVio.Common.Utils;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.Logging;
using CalneVio.Services.Tasks;
using CalneVio.Services.WindowState;
using CalneVio.Shell.Commands;
using CalneVio.Shell.Resources;
using CalneVio.Shell.Views;

namespace CalneVio.Shell
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		#region Private Members

		/// <summary>
		/// Win32 show command that restores a minimized window to its previous size and position;
		/// passed to ShowWindowAsync when activating an already running instance.
		/// </summary>
		private const Int32 SwRestore = 9;
		/// <summary>
		/// Process name, without .exe, looked up to decide whether the helper must be started.
		/// </summary>
		private const String DesktopHelperProcessName = "CalneVioHelper";
		/// <summary>
		/// Every process with this name is killed during background initialization.
		/// </summary>
		private const String TranscoderProcessName = "Torrora.Transcoder";

		/// <summary>
		/// Cache for ProductVariantName; _isVariantNameSet marks the lookup as done even when
		/// nothing was found, so a null result is cached too.
		/// </summary>
		private static String _productVariantName;
		private static Boolean _isVariantNameSet;

		/// <summary>
		/// Cache for DesktopBundleNumber; stays 0 when the registry value is missing or the lookup
		/// throws.
		/// </summary>
		private static Int32 _desktopBundleNumber;
		private static Boolean _isDesktopBundleNumberSet;

		private UiLagMonitor _uiLagMonitor;
		private Bootstrapper _bootStrapper;

		/// <summary>
		/// Kept in fields so both named mutexes stay open while this instance runs.
		/// </summary>
		private Mutex _mutexGlobal;
		private Mutex _mutexLocal;

		#endregion
		#region Methods
		#region External Methods

		[DllImport("user32.dll")]
		private static extern Boolean ShowWindowAsync(IntPtr hWnd, Int32 nCmdShow);

		[DllImport("user32.dll")]
		private static extern Boolean SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// Called with an empty string in OnStartup, which removes the current directory from the
		/// DLL search order.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern Boolean SetDllDirectory(String lpPathName);

		#endregion
		#endregion
		#region Properties

		/// <summary>
		/// Set from the bootstrapper's container in OnStartup; it stays null when startup ends
		/// early on a second instance or a number format error.
		/// </summary>
		public static IUnityContainer Resolver { get; private set; }

		public static String ProductVariantName
		{
			get
			{
				// Computed once per process. Only builds with a nonzero major version and a
				// nonzero minor revision consult the registry; for all others the value stays
				// null.
				if (!_isVariantNameSet)
				{
					Assembly execAssem = Assembly.GetExecutingAssembly();
					Version appLoaderVersion = execAssem.GetName().Version;
					if (appLoaderVersion.Major != 0 && appLoaderVersion.MinorRevision != 0)
					{
						using (RegistryKey commonKey = Registry.LocalMachine.OpenSubKey(@"Software\ZalroLia\Common\Installations"))
						{
							if (commonKey != null)
							{
								using (RegistryKey desktopKey = commonKey.OpenSubKey("Desktop"))
								{
									if (desktopKey != null)
									{
										String installDirectory = desktopKey.GetValue("Directory", null) as String;
										String prodVariant = desktopKey.GetValue("ProductVariant", null) as String;
										if (installDirectory != null && prodVariant != null)
										{
											// Trailing backslashes are trimmed from both paths and
											// they are compared case-insensitively, so C:\App\ and
											// c:\app match; the variant is taken only when this
											// executable runs from the registered install
											// directory.
											String execAssemLocation = Path.GetDirectoryName(execAssem.Location).TrimEnd(new[] {'\\'});
											if (String.Compare(execAssemLocation, installDirectory.TrimEnd(new[] {'\\'}), StringComparison.InvariantCultureIgnoreCase) == 0)
											{
												_productVariantName = prodVariant;
											}
										}
									}
								}
							}
						}
					}

					_isVariantNameSet = true;
				}

				return _productVariantName;
			}
		}

		public static Int32 DesktopBundleNumber
		{
			get
			{
				// Same one-time pattern as ProductVariantName. The cast throws if the value is not
				// a DWORD; the exception is swallowed and the number stays 0.
				if (!_isDesktopBundleNumberSet)
				{
					try
					{
						Int32 desktopBundleNumber = 0;
						RegistryKey commonKey = Registry.LocalMachine.OpenSubKey(@"Software\ZalroLia\Common\Installations");
						if (commonKey != null)
						{
							RegistryKey desktopKey = commonKey.OpenSubKey("Desktop");
							if (desktopKey != null)
							{
								desktopBundleNumber = (Int32)desktopKey.GetValue("BundleNumber", 0);
							}
						}

						_desktopBundleNumber = desktopBundleNumber;
					}
					catch (Exception)
					{
					}

					_isDesktopBundleNumberSet = true;
				}

				return _desktopBundleNumber;
			}
		}

		#endregion
		#region Private Methods

		#region Static
		/// <summary>
		/// Matches the exact, case-sensitive argument "-" + flag, e.g. flag "enablehwa" matches
		/// "-enablehwa" but not "/enablehwa" or "-EnableHWA".
		/// </summary>
		private static Boolean IsFlagSet(StartupEventArgs e, String flag)
		{
			return e.Args.Length > 0 && e.Args.FirstOrDefault(s => s == "-" + flag) != null;
		}
		#endregion
		#region Methods
		/// <summary>
		/// Steps run in order: splash screen, DLL search path and working directory,
		/// single-instance check, rendering and culture setup, and, only if the number format check
		/// passes, the container, the services and the main window.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
			Assembly execAssem = Assembly.GetExecutingAssembly();
			var splashScreen = new SplashScreen(execAssem, "../Resources/DTM_logo_400x400.png");
			splashScreen.Show(false);
			SetDllDirectory("");

			String execAssemLocation = execAssem.Location;
			// Makes the executable's folder the current directory, which relative paths later rely
			// on, such as the .exe.config file that InitializeLoggingService resolves with
			// Path.GetFullPath.
			String workingDirectory = execAssemLocation.Substring(0, execAssemLocation.LastIndexOf("\\"));
			Directory.SetCurrentDirectory(workingDirectory);

			base.OnStartup(e);
			Boolean reservedNewGlobalMutex;
			Boolean reservedNewLocalMutex;

			// The global mutex grants full control to the well-known Everyone SID so that
			// instances in other user sessions can open it; the local mutex is per session.
			var mutexSecurity = new MutexSecurity();
			var allUsers = new SecurityIdentifier("S-1-1-0");
			var allowEveryone = new MutexAccessRule(allUsers, MutexRights.FullControl, AccessControlType.Allow);
			mutexSecurity.AddAccessRule(allowEveryone);
			_mutexGlobal = new Mutex(false, @"Global\CalneVio", out reservedNewGlobalMutex, mutexSecurity);
			_mutexLocal = new Mutex(false, @"CalneVio", out reservedNewLocalMutex);
			// The global mutex already existed, so another instance is running. If the local one
			// is new, that instance is in another session and only a warning is shown; otherwise
			// it is in this session and is signalled and brought to the front. Either way this
			// instance shuts down.
			if (!reservedNewGlobalMutex)
			{
				if (reservedNewLocalMutex)
				{
					var dialog = new DesktopMessageBoxViewModel(MessageBoxButton.OK);
					var window = new DesktopDialogWindow(dialog);

					dialog.Image = "/CalneVio.Common;component/Resources/warning.png";
					dialog.Title = Language.ProductName;
					dialog.MessageText = Language.AppRunningHeader;
					dialog.ExplanationText = Language.AppRunning;

					window.ShowDialog();
				}
				else
				{
					using (var appProcesses = ProcessHelper.GetProcessesByName(Assembly.GetExecutingAssembly().GetName().Name))
					{
						foreach (Process runningProcess in appProcesses)
						{
							// Named event the running instance can wait on; its name comes from
							// the current Application object's ToString.
							var appEvent = new EventWaitHandle(false, EventResetMode.AutoReset, Current.ToString());
							appEvent.Set();

							IntPtr winHandle = runningProcess.MainWindowHandle;
							// ShowWindowAsync returns whether the window was previously visible;
							// only then is it moved to the foreground.
							if (ShowWindowAsync(winHandle, SwRestore))
							{
								SetForegroundWindow(winHandle);
							}
						}
					}
				}

				Shutdown();
			}
			else
			{
				// Forcing NO HWA globally
				if (!IsFlagSet(e, "enablehwa"))
				{
					// Unless -enablehwa is passed, every Window switches to software-only
					// rendering when it loads; handledEventsToo is true, so this runs even for
					// Loaded events already marked handled.
					EventManager.RegisterClassHandler(
						typeof(Window), 
						FrameworkElement.LoadedEvent,
						new RoutedEventHandler((s, evt) =>
						{
							var epw = evt.OriginalSource as Window;
							epw?.SetRenderMode(RenderMode.SoftwareOnly);
						}), true);
				}

				// Forcing all triggers to use en-US floats instead of some regional numbers
				Boolean formatHasError = false;

				// Checked only when the user's culture is en-US. A writable instance is forced to
				// '.', ',' and '-'. A read-only one that differs sets formatHasError, which skips
				// all app setup and shows RegionalFormatError instead.
				if (CultureInfo.CurrentCulture.Name == "en-US")
				{
					var enUsFormat = CultureInfo.GetCultureInfo("en-US");

					if (!enUsFormat.IsReadOnly)
					{
						enUsFormat.NumberFormat.NumberDecimalSeparator = ".";
						enUsFormat.NumberFormat.NumberGroupSeparator = ",";
						enUsFormat.NumberFormat.NegativeSign = "-";
					}
					else if (enUsFormat.NumberFormat.NumberDecimalSeparator != "." ||
						 enUsFormat.NumberFormat.NumberGroupSeparator != "," ||
						 enUsFormat.NumberFormat.NegativeSign != "-")
					{
						formatHasError = true;
					}
				}

				// WPF elements otherwise default to en-US for bindings and converters; this makes
				// them follow the user's current culture.
				FrameworkElement.LanguageProperty.OverrideMetadata(
					typeof(FrameworkElement),
					new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

				// Captured before the thread culture is replaced below, so the user's regional
				// setting stays available.
				UserRegionalLanguageInfo.RegionalLanguageInfo = Thread.CurrentThread.CurrentCulture;

				var installerPrimaryLanguageID = RegistryManager.GetInstallerPrimaryLanguageID();
				// The installer language ID is used only when it is a member of
				// InstallerLanguageCodes; any other value falls back to en-US.
				CultureInfo cultureInfo = Enum.IsDefined(typeof(CalneVio.Common.Constants.LanguageCodes.InstallerLanguageCodes), installerPrimaryLanguageID) ? new CultureInfo(installerPrimaryLanguageID) : new CultureInfo("en-US");
				Thread.CurrentThread.CurrentCulture = cultureInfo;
				Thread.CurrentThread.CurrentUICulture = cultureInfo;

				SpecialFolders.MyVideosFolderHardcoded = CalneVio.Common.Resources.Language.MyVideosFolder;

				if (!formatHasError)
				{
					_bootStrapper = new Bootstrapper();

					// Resolver must be set before InitializePlatformServices, whose helpers
					// register their instances into it.
					Resolver = _bootStrapper.Container;

					InitializePlatformServices(execAssem);
					// Runs on its own thread and is not awaited, so the UI keeps starting in
					// parallel.
					PerformBackgroundInitializationTask();

					// WinForms exceptions are rethrown instead of being routed to its
					// thread-exception handling, so unhandled ones reach
					// CurrentDomainUnhandledException.
					System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.ThrowException);
					AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

					// Now we have enough stuff to actually show our main window!
					_bootStrapper.Run();

					// Close the splash screen.
					splashScreen.Close(TimeSpan.Zero);

					// Resolved from the container after Run; its Closed handler stops the lag
					// monitor.
					MainWindow mainWindow = Resolver.Resolve<MainWindow>();
					mainWindow.Closed += MainWindowClosed;
					mainWindow.Show();

					// Display UI lag message
					_uiLagMonitor = null;
					// Opt-in through -enablelagmonitor; the monitor is created on the main
					// window's dispatcher thread.
					Boolean enableLagMonitor = IsFlagSet(e, "enablelagmonitor");
					if (enableLagMonitor)
					{
						mainWindow.Dispatcher.Invoke((Action)(() =>
						{
							_uiLagMonitor = new UiLagMonitor(mainWindow.Dispatcher);
							_uiLagMonitor.Start();
						}));
					}
				}
				else
				{
					splashScreen.Close(TimeSpan.Zero);
					MessageBox.Show(Language.RegionalFormatError, Language.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// A KeepLog value of 0 turns cleaning off, and -1 is treated as 30 days; any other value
		/// is an age in days. Each source yields files last written at least that long ago. With 7,
		/// a log written 8 days ago is deleted and one from yesterday is kept. Delete failures such
		/// as locked files are ignored, so one file cannot stop the rest.
		/// </summary>
		private static void CleanLogs()
		{
			Int32 logAge = RegistryManager.GetKeepLog();
			if (logAge != 0)
			{
				if (logAge == -1)
				{
					// If we're supposed to always keep the logs, but we've hit this
					// point in code, set the log duration to something huge, like a month.
					logAge = 30;
				}

				String tempLogFilePath = Environment.GetEnvironmentVariable("TEMP");
				LogFileSource[] logSources =
				{
					new LogFileSource(CalneVio.Common.Constants.ConstantFolders.ApplicationData.OriginalPath, "environment.xml", logAge),
					new LogFileSource(tempLogFilePath, @"Loader*.log", logAge),
					new LogFileSource(tempLogFilePath, "BB_Desktop.log", logAge),
					new LogFileSource(CalneVio.Common.Constants.ConstantFolders.LogFileLocation.OriginalPath, @"*.log*", logAge),
					new LogFileSource(CalneVio.Common.Constants.ConstantFolders.OldLogFileLocation.OriginalPath, @"*.log*", logAge),
					new LogFileSource(CalneVio.Common.Constants.ConstantFolders.ApplicationData.OriginalPath, "DesktopManager.jpg", logAge),
					new LogFileSource(CalneVio.Common.Constants.ConstantFolders.OldIntellisyncPath, @"*.log", logAge),
				};
				List<LogFileSource> logSourceList = new List<LogFileSource>(logSources);

				foreach (LogFileSource logSource in logSourceList)
				{
					foreach (FileInfo file in logSource.GetLogFiles(DateTime.Now))
					{
						try
						{
							File.Delete(file.FullName);
						}
						// ReSharper disable once EmptyGeneralCatchClause
						catch (Exception)
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Kills every running process with the transcoder name, ignoring any that has already
		/// exited or cannot be killed.
		/// </summary>
		private void CleanupZombieProcesses()
		{
			using (DisposableList<Process> transcoderProcesses = ProcessHelper.GetProcessesByName(TranscoderProcessName))
			{
				foreach (Process transcoderProcess in transcoderProcesses)
				{
					try
					{
						transcoderProcess.Kill();
					}
					// ReSharper disable once EmptyGeneralCatchClause
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Stops and drops the lag monitor, if one was started, when the main window closes.
		/// </summary>
		private void MainWindowClosed(object sender, EventArgs e)
		{
			if (_uiLagMonitor != null)
			{
				_uiLagMonitor.Stop();
				_uiLagMonitor = null;
			}
		}

		/// <summary>
		/// Logs the exception and then each inner exception in turn, to both the shell logger and
		/// the platform exception logger. It then writes a minidump named DesktopCrash.dmp to the
		/// application data folder and launches the diagnostic reporter with the exception.
		/// </summary>
		private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			var exception = (Exception)e.ExceptionObject;

			LogService.Logger.Fatal("Fatal Application Error", exception);
			PlatformLogService.ExceptionLogger.Fatal("Fatal Error", exception);

			Exception innerException = exception.InnerException;
			while (innerException != null)
			{
				LogService.Logger.Fatal("Fatal Application Error - Inner Exception", innerException);
				PlatformLogService.ExceptionLogger.Fatal("Fatal Error - Inner Exception", innerException);

				innerException = innerException.InnerException;
			}

			String minidumpFileName = ((IFullPath)CalneVio.Common.Constants.ConstantFolders.ApplicationData.Combine<IFilePath>("DesktopCrash.dmp")).OriginalPath;
			ProcessDump.WriteMiniDump(minidumpFileName);

			ApplicationCommands.LaunchDesktopDiagnosticReporter(true, exception);
		}

		/// <summary>
		/// The diagnostic reporter comes first and logging second. Configuration and window state
		/// follow, and both register their instances into Resolver.
		/// </summary>
		private void InitializePlatformServices(Assembly assembly)
		{
			ApplicationCommands.InitializeDesktopDiagnosticReporter();
			InitializeLoggingService(assembly);
			InitializeConfigurationManager();
			InitializeWindowStateService();
		}

		private void InitializeWindowStateService()
		{
			IWindowStateService windowStateService = new WindowStateService(Resolver);
			Resolver.RegisterInstance(windowStateService);
		}

		/// <summary>
		/// Runs on a new thread at lowest priority. It cleans old logs and transcoder processes,
		/// then starts CalneVioHelper.exe from the entry assembly's folder with /dts when no helper
		/// process exists. Last, it runs the update check with /noprogress.
		/// </summary>
		private void PerformBackgroundInitializationTask()
		{
			Task initializationTask = new Task("Background_Initialization");
			initializationTask.AddOperation(new Operation(() =>
			{
				CleanLogs();
				CleanupZombieProcesses();

				using (DisposableList<Process> processes = ProcessHelper.GetProcessesByName(DesktopHelperProcessName))
				{
					if (processes.Count == 0)
					{
						String restarterExePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "CalneVioHelper.exe");
						Process.Start(restarterExePath, "/dts");
					}
				}

				CalneVio.Common.Commands.ApplicationCommands.CheckForUpdatesCommand.Execute("/noprogress");
			}));
			initializationTask.RunOnNewThread(ThreadPriority.Lowest);
		}

		/// <summary>
		/// The config path is relative, so it resolves against the working directory that OnStartup
		/// set to the executable's folder. Reading DesktopBundleNumber and ProductVariantName here
		/// performs and caches their registry lookups; a missing variant is logged as none.
		/// </summary>
		private static void InitializeLoggingService(Assembly assembly)
		{
			var configurationFile = assembly.GetName().Name + ".exe.config";
			PlatformLogService.Initialize((IFullPath)new FilePath(Path.GetFullPath(configurationFile)), CalneVio.Common.Constants.ConstantFolders.LogFileLocation);

			LogService.Logger.InfoFormat(LogId.Lifetime, "Application Started");
			LogService.Logger.InfoFormat(LogId.Environment, "Commandline: {0}", Environment.CommandLine);
			LogService.Logger.InfoFormat(LogId.Environment, "CalneVio.exe Version: {0} Bundle: {1}", Assembly.GetExecutingAssembly().GetName().Version.ToString(), DesktopBundleNumber.ToString());
			LogService.Logger.InfoFormat(LogId.Environment, "Product Installation Variant: {0}", ProductVariantName ?? "none");
			LogService.Logger.InfoFormat(LogId.Environment, "OS Version: {0} [{1}] {2}", SystemEnvironment.Instance.OsVersion, Environment.OSVersion.VersionString, Utilities.IsWow64Process ? "[x64]" : "");
			LogService.Logger.InfoFormat(LogId.Environment, "CLR Version: {0}", Environment.Version);
			LogService.Logger.InfoFormat(LogId.Environment, "AppLoader Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.AppLoader));
			LogService.Logger.InfoFormat(LogId.Environment, "Device Manager Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.DeviceManagerSys));
			LogService.Logger.InfoFormat(LogId.Environment, "BBDevMgr Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.BbDevManagerDll));
			LogService.Logger.InfoFormat(LogId.Environment, "Serial USB Driver Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.SerialUsbDriver));
			LogService.Logger.InfoFormat(LogId.Environment, "USB Driver Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.UsbDriver));
			LogService.Logger.InfoFormat(LogId.Environment, "PlayBook RNDIS Driver Interface: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.PlaybookRndisDriverInterface));
		}

		/// <summary>
		/// Both objects are registered in Resolver before LoadConfiguration runs; the service is
		/// given the application data folder.
		/// </summary>
		private static void InitializeConfigurationManager()
		{
			var configurationMgr = new ConfigurationManager();
			Resolver.RegisterInstance(configurationMgr);

			var configurationService = new ConfigurationService(configurationMgr, CalneVio.Common.Constants.ConstantFolders.ApplicationData);
			Resolver.RegisterInstance(configurationService);
			configurationService.LoadConfiguration();
		}
		#endregion
		#endregion
		#region Inner Classes
		/// <summary>
		/// Watchdog on its own thread that posts a callback to the UI dispatcher, which sets
		/// _eventMessageHandled, and measures how long the UI takes to run it. It logs a stack
		/// trace of the UI thread when the callback is late.
		/// </summary>
		private class UiLagMonitor
		{
			#region Private Members
			#region Constants
			/// <summary>
			/// Milliseconds to wait for the UI to run a probe before logging lag, and the idle
			/// pause between probes.
			/// </summary>
			private const int TimeoutUiResponse = 2500;
			private const int TimeoutPeriod = 1000;
			#endregion
			/// <summary>
			/// Set on the UI thread by each probe and reset by the monitor thread once the response
			/// is counted.
			/// </summary>
			private readonly ManualResetEvent _eventMessageHandled;
			private readonly ManualResetEvent _eventStop;
			private readonly Thread _thread;
			private readonly Dispatcher _uiDispatcher;
			#endregion
			#region Construction
			internal UiLagMonitor(Dispatcher uiDispatcher)
			{
				_thread = new Thread(ThreadProc);
				_eventStop = new ManualResetEvent(false);
				_eventMessageHandled = new ManualResetEvent(false);
				_uiDispatcher = uiDispatcher;
			}
			#endregion
			#region Methods

			private void ThreadProc()
			{
				// Stop comes first because WaitAny returns the lowest index when several handles
				// are signalled, so a stop wins over a pending response.
				WaitHandle[] waitHandles = { _eventStop, _eventMessageHandled };
				// A timeout of 0 makes the first WaitAny time out at once and send the first
				// probe.
				int timeout = 0;

				DateTime start = DateTime.MinValue;
				bool waitingForUiResponse = false;
				bool messageLogged = false;
				double totalDelay = 0;
				long samples = 0;

				while (true)
				{
					int handle = WaitHandle.WaitAny(waitHandles, timeout);
					if (handle == 0) // The class is being shut down
					{
						return;
					}

					if (handle == 1) // The UI thread has responded
					{
						_eventMessageHandled.Reset();

						DateTime end = DateTime.Now;
						TimeSpan delay = end.Subtract(start);
						totalDelay += delay.TotalMilliseconds;
						samples++;

						waitingForUiResponse = false;
						// After a normal response, wait 1000 ms before the next probe; after a
						// logged lag, probe again at once.
						timeout = messageLogged ? 0 : TimeoutPeriod;

						if (messageLogged)
						{
							LogService.Logger.ErrorFormat("UI Lag Complete. Delay: {0} Samples: {1} Average: {2}", delay.TotalMilliseconds, samples, totalDelay / samples);
						}
						messageLogged = false;
						
					} else if (handle == WaitHandle.WaitTimeout)
					{
						if (waitingForUiResponse)
						{
							DateTime end = DateTime.Now;
							TimeSpan delay = end.Subtract(start);

							// Immediately suspend the UI thread so we get an accurate stacktrace
							_uiDispatcher.Thread.Suspend();
							StackTrace stackTrace = new StackTrace(_uiDispatcher.Thread, false);
							_uiDispatcher.Thread.Resume();

							LogService.Logger.ErrorFormat("UI Lag Detected. Delay: {0} Samples: {1} Average: {2} Callstack: {3} ", delay.TotalMilliseconds, samples, totalDelay / samples, stackTrace);

							// Each further timeout doubles the wait and logs again, e.g. 2500,
							// then 5000, then 10000 ms, until the UI responds.
							timeout *= 2;
							messageLogged = true;
						}
						else
						{
							// Starts a probe: it records the time, posts a callback that sets
							// _eventMessageHandled, and waits up to 2500 ms.
							messageLogged = false;
							waitingForUiResponse = true;
							timeout = TimeoutUiResponse;

							_eventMessageHandled.Reset();
							start = DateTime.Now;
							_uiDispatcher.BeginInvoke((Action)(() => _eventMessageHandled.Set()));
						}
					}
				}
			}

			#region External Interface
			/// <summary>
			/// Call only once; Thread.Start throws if the thread was already started.
			/// </summary>
			internal void Start()
			{
				_thread.Start();
			}

			/// <summary>
			/// Only signals the event. The thread returns on its next WaitAny, and Stop does not
			/// wait for it.
			/// </summary>
			internal void Stop()
			{
				_eventStop.Set();
			}
			#endregion
			#endregion
		}
		#endregion
	}
}
