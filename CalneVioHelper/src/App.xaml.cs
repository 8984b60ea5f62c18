/*
 * Starts the helper process. It removes the current directory from the native DLL search path and
 * moves the working directory to the executable's folder. It then builds the bootstrapper and its
 * Unity container, registers a shared TrayIconService, sets up logging, runs the bootstrapper and
 * shows the hidden shell window. The static Resolver exposes that container to other code. The
 * tray service must be registered before Run, because the shell window and its controller resolve
 * it while they are being built.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using log4net;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Constants;
using CalneVio.Common.Utils;
using CalneVio.Services.Logging;
using CalneVio.Services.WindowState;

namespace CalneVioHelper
{
 internal static class LogService
 {
  internal static ILog Logger = PlatformLogService.GetLogger("CalneVioHelper");
 }
 internal static class LogId
 {
  /// <summary>
  /// Numeric ids passed as the first InfoFormat argument, so entries can be grouped as lifetime or
  /// environment entries.
  /// </summary>
  public static uint Lifetime = 1;
  public static uint Environment = 2;
 }
 /// <summary>
 /// Interaction logic for App.xaml
 /// </summary>
 public partial class App : Application
 {
  private readonly string _configurationFileName = $@"{Assembly.GetExecutingAssembly().GetName().Name}.exe.config";
  private const string DesktopLogFileName = "DesktopHelper";
  private const string ExceptionLogFileName = "CalneVioHelper.Exception";
  private const string UsageLogFileName = "DesktopHelperUsage";
  private DesktopHelperBootstrapper _bootstrapper;
  private TrayIconService _trayIconService;

  public static IUnityContainer Resolver { get; private set; }

  [DllImport("kernel32.dll", SetLastError = true)]
  static extern bool SetDllDirectory(string lpPathName);

  protected override void OnStartup(StartupEventArgs e)
  {
   // An empty string removes the current working directory from the DLL search order for later
   // native loads.
   SetDllDirectory("");
   var appPath = new FilePath(Assembly.GetExecutingAssembly().Location);
   var h264BootstrapperPath = appPath.Parent.NativePath;
   // Relative paths now resolve against the executable's folder, and InitializeLoggingService
   // relies on this when it calls GetFullPath to find the .exe.config file.
   Directory.SetCurrentDirectory(h264BootstrapperPath);
   _bootstrapper = new DesktopHelperBootstrapper();
   Resolver = _bootstrapper.Container;
   _trayIconService = new TrayIconService(Resolver);
   Resolver.RegisterInstance(_trayIconService);
   InitializeLoggingService();
   _bootstrapper.Run();
   // Returns the instance the window registered for itself when the bootstrapper created it as the
   // shell. Showing it makes it hide itself again at once.
   var hiddenWindow = Resolver.Resolve<DesktopHelperHiddenWindow>();
   hiddenWindow.Show();
   base.OnStartup(e);
  }

  private void InitializeLoggingService()
  {
   PlatformLogService.Initialize(new FilePath(Path.GetFullPath(_configurationFileName)), ConstantFolders.LogFileLocation, DesktopLogFileName, UsageLogFileName, ExceptionLogFileName);
   LogService.Logger.InfoFormat(LogId.Lifetime, "Application Started");
   LogService.Logger.InfoFormat(LogId.Environment, "Commandline: {0}", Environment.CommandLine);
   LogService.Logger.InfoFormat(LogId.Environment, "CalneVioHelper.exe Version: {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
   LogService.Logger.InfoFormat(LogId.Environment, "OS Version: {0} [{1}] {2}", SystemEnvironment.Instance.OsVersion, Environment.OSVersion.VersionString, Utilities.IsWow64Process ? "[x64]" : "");
   LogService.Logger.InfoFormat(LogId.Environment, "CLR Version: {0}", Environment.Version);
   LogService.Logger.InfoFormat(LogId.Environment, "AppLoader Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.AppLoader));
   LogService.Logger.InfoFormat(LogId.Environment, "Device Manager Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.DeviceManager));
   LogService.Logger.InfoFormat(LogId.Environment, "BBDevMgr Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.BBDevMgr));
   LogService.Logger.InfoFormat(LogId.Environment, "Serial USB Driver Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.SerialUsbDrivers));
   LogService.Logger.InfoFormat(LogId.Environment, "USB Driver Version: {0}", Utilities.GetFileInfo(Utilities.InstalledComponents.UsbDrivers));
  }
 }
}
