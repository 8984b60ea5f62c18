/*
 * Holds the shell's static commands and the work behind them: option and about windows, device
 * property sheets, bug and crash reporting, and setup wizards. The static constructor binds each
 * command to a private handler, and the device-related ones can run only while a current device is
 * online. Diagnostic reporting depends on InitializeDesktopDiagnosticReporter having found the
 * reporter executable first. Each report writes XML and a screenshot into the application data
 * folder, then starts that executable with the bug id. Wizards share the static _wizardWindow
 * field: it blocks a second wizard, and it lets the close command cancel the open one. Wizard
 * results are turned into configuration commit or rollback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Torrora.Common.Filesystem;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using CalneVio.Common.Events;
using CalneVio.Common.Extensions;
using CalneVio.Common.Utils;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Common.Wizard;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Interfaces;
using CalneVio.Shell.Model;
using CalneVio.Shell.Views;
using DesktopApplication=CalneVio.Common.DesktopApplication;
using Utilities=CalneVio.Common.Utils.Utilities;

namespace CalneVio.Shell.Commands
{
    /// <summary>
    /// Handles Application Commands
    /// </summary>
    public static class ApplicationCommands
    {
        #region Fields
        /// <summary>
        /// Runs once, the first time any static member of this class is used. It also assigns the
        /// options commands on the common ApplicationCommands class, so those are set only from
        /// that point on.
        /// </summary>
        static ApplicationCommands()
        {
            ApplicationExiting = new CompositeCommand();
            ApplicationDispose = new CompositeCommand();
            // Both options commands share one handler and differ only in the sheet id they pass.
            // Their can-execute check reads CanShowDeviceOptions fresh each time.
            Common.Commands.ApplicationCommands.DeviceOptionsCommand =
                new CommandBase(o => ShowDeviceOptions(PropertySheetId.DeviceOptions), isValid => CanShowDeviceOptions);
            Common.Commands.ApplicationCommands.MediaOptionsCommand =
                new CommandBase(o => ShowDeviceOptions(PropertySheetId.MediaOptions), isValid => CanShowDeviceOptions);
            ApplicationOptionsCommand = new CommandBase(x => ShowApplicationOptions());
            ApplicationExitCommand = new CommandBase(o => ExitApplication());

            AboutDesktopCommand = new CommandBase(o => AboutDesktop());
            AboutDeviceSoftwareCommand = new CommandBase(o => AboutDeviceSoftware());

            ReportBugCommand = new CommandBase(o=> ReportBug());
            DevicePropertiesCommand = new CommandBase(o => ShowDeviceProperties(), isValid => CanShowDeviceOptions); 
            
            // The command parameter goes straight to LaunchWizard, which expects a boxed
            // WizardType and ignores anything else.
            LaunchDeviceWizard = new CommandBase(InvokeWizard);
            LaunchNewDeviceWizard = new CommandBase(InvokeNewDeviceWizard);
            LaunchDeviceSwitchWizard = new CommandBase(
                InvokeDeviceSwitchWizard);
            CloseWizardWindow = new CommandBase(InvokeCloseWizardWindow);
        }
        public static readonly CompositeCommand ApplicationExiting;
        public static readonly CompositeCommand ApplicationDispose;
        /// <summary>
        /// Set only when the reporter executable exists. While null,
        /// IsDesktopDiagnosticReporterAvailable is false and LaunchDesktopDiagnosticReporter does
        /// nothing.
        /// </summary>
        private static IFilePath _desktopDrFilePath;
        #endregion Fields

        #region Properties

        public static ICommand ApplicationOptionsCommand
        {
            get;
            private set;
        }
        public static ICommand ApplicationExitCommand
        {
            get;
            private set;
        }

        public static ICommand DevicePropertiesCommand
        {
            get; private set;
        }

        public static ICommand AboutDesktopCommand
        {
            get;
            private set;
        }
        public static ICommand AboutDeviceSoftwareCommand
        {
            get;
            private set;
        }
        public static ICommand ReportBugCommand
        {
            get;
            private set;
        }


        #endregion Properties

        #region Methods


        #region Private Methods
        private static void ExitApplication()
        {
            // Exit works by closing the main window, so any closing handlers attached to that
            // window still run.
            Application.Current.MainWindow.Close();
        }
        private static void AboutDesktop()
        {
            AboutWindowView window = new AboutWindowView();
            window.ShowModalWindow();
        }

        private static void AboutDeviceSoftware()
        {
            AboutDeviceSoftwareView window = new AboutDeviceSoftwareView();
            window.ShowModalWindow();
        }

        /// <summary>
        /// Returns true in design mode so the designer never resolves runtime services. Otherwise
        /// it needs a current device that is online, so a null device gives false.
        /// </summary>
        private static bool CanShowDeviceOptions
        {
            get
            {
                if (DesignerPropertiesExtensions.IsDesignMode)
                {
                    return true;
                }
                var deviceManager = DesktopApplication.Resolver.Resolve<IDeviceManager>();
                var device = deviceManager.CurrentDevice;
                return (device != null) && device.IsOnline;
            }

        }
                
        /// <summary>
        /// The argument must be a boxed PropertySheetId or the cast throws. The sheets are gathered
        /// by executing the enlist command on an empty list, which its handlers fill before the
        /// options window is built around them.
        /// </summary>
        private static void ShowDeviceOptions(object propertySheetId)
        {
            PropertySheetId id = (PropertySheetId)propertySheetId;
            List<PropertySheetViewModel> propertySheets = new List<PropertySheetViewModel>();
            InternalCommands.EnlistDeviceOptionsCommand.Execute(propertySheets);

            var windowvm = new OptionsViewModel(propertySheets, id);
            var window = new OptionsWindow(windowvm);
            // Make sure we close this window when the device goes away.
            var  routedEvent = DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<CurrentDeviceChangeEvent>();
            // Kept in a local so the very same delegate instance can be passed to Unsubscribe once
            // the window returns.
            Action<IDevice> device = arg =>
                window.Dispatcher.InvokeHandler(new ThreadStart(window.Close));
            routedEvent.Subscribe(device, ThreadOption.UIThread);
            window.ShowModalWindow();
            // Unsubscribing only after the modal call keeps the close-on-device-change handler
            // attached for as long as the window is open.
            routedEvent.Unsubscribe(device);
        }

        private static void ShowApplicationOptions()
        {
            ApplicationOptionsWindow window = new ApplicationOptionsWindow();
            window.ShowModalWindow();
        }


        /// <summary>
        /// Uses the same pattern as ShowDeviceOptions: a change of current device closes the
        /// properties window on its dispatcher.
        /// </summary>
        private static void ShowDeviceProperties()
        {
            DeviceProperties devicePropertiesWindow = new DeviceProperties();
            var routedEvent = DesktopApplication
                .Resolver.Resolve<IEventAggregator>()
                .GetEvent<CurrentDeviceChangeEvent>();
            Action<IDevice> device = arg =>
                devicePropertiesWindow.Dispatcher.InvokeHandler(new ThreadStart(devicePropertiesWindow.Close));
            routedEvent.Subscribe(device, ThreadOption.UIThread);
            devicePropertiesWindow.ShowModalWindow();

        }

        private static void ReportBug()
        {
            // A user-initiated report, so it takes the non-crash branch and has no exception to
            // serialize.
            LaunchDesktopDiagnosticReporter(false, null);
        }

        #endregion

        #region Exposed Members

        public static bool IsDesktopDiagnosticReporterAvailable
        {
            get { return _desktopDrFilePath != null; }
        }

        /// <summary>
        /// Looks for the reporter executable in the folder of the running process's main module. If
        /// it is found, the path is recorded and the reporter starts at once with /flushqueueonly.
        /// If it is not found, the path stays null and reporting stays off.
        /// </summary>
        public static void InitializeDesktopDiagnosticReporter()
        {
            //Assumes the diag report app lives in the same directory
            FileInfo dmexecutingLocation =
                new FileInfo(Process.GetCurrentProcess().MainModule.FileName);

            IFilePath ddrFilePath = new FolderPath(dmexecutingLocation.Directory.ToString()).
                Combine<IFilePath>("CalneVio.DiagnosticsReport.exe");

            //Check if the DR exe exists
            if (ddrFilePath.Exists)
            {
                _desktopDrFilePath = ddrFilePath;

                ProcessStartInfo ddrStartInfo = new ProcessStartInfo();
                ddrStartInfo.FileName = _desktopDrFilePath.OriginalPath;
                ddrStartInfo.Arguments = "/flushqueueonly";
                Process p = new Process() { StartInfo = ddrStartInfo };

                p.Start();
            }
        }

        /// <summary>
        /// Every data file is written before the reporter starts, so it can find them. For example,
        /// a bug report from group Media, item Photos gives the arguments /bugreport /id followed
        /// by the new guid, then /source "Media [Photos]".
        /// </summary>
        public static void LaunchDesktopDiagnosticReporter(bool crashReport, Exception e)
        {
            if (_desktopDrFilePath != null)
            {
                Process p = new Process();
                p.StartInfo.FileName = _desktopDrFilePath.OriginalPath;

                // The trailing space separates the mode flag from the /id argument appended next.
                p.StartInfo.Arguments = crashReport ?
                    "/crashreport " : "/bugreport ";

                //create bug unique id
                string bugid = Guid.NewGuid().ToString();
                // This same guid is written as the id attribute in the XML reports, which ties the
                // files to this run of the reporter.
                p.StartInfo.Arguments += "/id " + bugid;

                //get environment information
                EnvironmentReport(bugid);

                //get screen shot
                CaptureMainWindowScreenShot();

                //set source (report exception stack by default for crash reports)
                string source = "";

                // A crash report without an exception falls through to the else branch and takes
                // its source from the current navigation item instead.
                if (crashReport && e != null)
                {
                    // GetBaseException walks down to the innermost exception, so the reported
                    // source is that of the original failure.
                    source = e.GetBaseException().Source;

                    //serialize exception object and stack trace to XML file
                    ProcessCrashException(e, bugid);
                }
                else
                {
                    var mainVm = DesktopApplication.Resolver.Resolve<MainWindowViewModel>();
                    if (mainVm != null)
                    {
                        var group = mainVm.CurrentNavigationItem.Group.ToString();
                        var item = mainVm.CurrentNavigationItem.ItemText;

                        if (!string.IsNullOrEmpty(group))
                        {
                            source = group;
                        }
                        if (!string.IsNullOrEmpty(item))
                        {
                            // With no group the item stands alone. With a group the item is
                            // appended in brackets, for example "Media [Photos]".
                            source += (string.IsNullOrEmpty(source) ? item : " [" + item + "]");
                        }
                    }
                }

                if (!string.IsNullOrEmpty(source))
                {
                    // The quotes keep a source that contains spaces as one command-line argument.
                    p.StartInfo.Arguments += string.Format(" /source \"{0}\"", source);
                }

                //launch bug report utility
                p.Start();
            }
        }

        #endregion

        #region Exception Handling

        /// <summary>
        /// Builds the element recursively through InnerException. A null exception yields an empty
        /// element, which ends the recursion, so the innermost exception carries an empty
        /// innerexception child. IL offsets are in hexadecimal, so offset 26 becomes "1A".
        /// </summary>
        private static XElement ExceptionElement(string elementname, Exception e)
        {
            if (e == null)
            {
                return new XElement(elementname);
            }

            StackTrace st = new StackTrace(e);
            StackFrame[] stackFrames = st.GetFrames();
            return new XElement(elementname,
                                new XAttribute("type", e.GetType().FullName),
                                new XAttribute("source", e.Source ?? string.Empty),
                                new XAttribute("message", e.Message),
                                ExceptionElement("innerexception", e.InnerException),
                                // An exception never thrown has no frames, and a dynamic method has
                                // no ReflectedType: both give empty values.
                                new XElement("stacktrace", (stackFrames ?? new StackFrame[0]).Select(frame =>
                                    new XElement("module",
                                                 new XAttribute("module", frame.GetMethod() != null ? frame.GetMethod().Module.Name : string.Empty),
                                                 new XAttribute("type", frame.GetMethod() != null && frame.GetMethod().ReflectedType != null ? frame.GetMethod().ReflectedType.FullName ?? string.Empty : string.Empty),
                                                 new XAttribute("method", frame.GetMethod() != null ? frame.GetMethod().Name : string.Empty),
                                                 new XAttribute("offset",
                                                                frame.GetILOffset().ToString("X"))))
                                    )
                );
        }

        /// <summary>
        /// Writes stacktrace.xml only when the exception has frames, which an exception that was
        /// never thrown lacks. Save overwrites any earlier file of the same name.
        /// </summary>
        private static void ProcessCrashException(Exception e, string bugid)
        {
            StackTrace st = new StackTrace(e);
            StackFrame[] stackFrames = st.GetFrames();
            //We should not serialize if stack trace is null
            if (stackFrames != null)
            {
                XDocument exceptionelement = new XDocument(
                        new XDeclaration("1.0", "utf-8", "yes"),
                        new XComment("Desktop Unhandled Exception Report"),
                        new XElement("exceptionreport",
                            new XAttribute("id", bugid),
                                EnvironmentElement(),
                                ExceptionElement("exception", e)));
                exceptionelement.Save(ConstantFolders.ApplicationData.Combine<IFilePath>("stacktrace.xml").OriginalPath);
            }
        }

        #endregion

        #region Generate Environment Report

        /// <summary>
        /// The enum value becomes the name attribute through its text form. The version attribute
        /// is added only when Utilities.GetFileInfo returns a non-null string.
        /// </summary>
        private static XElement ComponentElement(Utilities.InstalledComponents component)
        {
            XElement element = new XElement("component", new XAttribute("name", component));
            string fileVersion = Utilities.GetFileInfo(component);
            if (fileVersion != null)
            {
                element.SetAttributeValue("version", fileVersion);
            }
            return element;
        }

        /// <summary>
        /// Shared by environment.xml and stacktrace.xml, so both files describe the environment in
        /// the same shape.
        /// </summary>
        private static XElement EnvironmentElement()
        {
            return new XElement("environment",
                            new XElement("CalneVio.exe",
                                        new XAttribute("version", Assembly.GetExecutingAssembly().GetName().Version),
                                        new XAttribute("path", Process.GetCurrentProcess().MainModule.FileName)),
                            new XElement("os", new XAttribute("version", Environment.OSVersion.VersionString)),
                            new XElement("clr", new XAttribute("version", Environment.Version)),
                            new XElement("components",
                                ComponentElement(Utilities.InstalledComponents.GallaViaResourceBundle),
                                ComponentElement(Utilities.InstalledComponents.MicrosoftCRuntime),
                                ComponentElement(Utilities.InstalledComponents.MicrosoftOLE),
                                ComponentElement(Utilities.InstalledComponents.MicrosoftMsiupdate),
                                ComponentElement(Utilities.InstalledComponents.MicrosoftNET40),
                                ComponentElement(Utilities.InstalledComponents.MicrosoftMDAC))
                                );
        }

        /// <summary>
        /// Overwrites environment.xml in the application data folder on each report. The id
        /// attribute links it to the reporter's /id argument.
        /// </summary>
        private static void EnvironmentReport(string bugid)
        {
            XDocument envreport = new XDocument(
                        new XDeclaration("1.0", "utf-8", "yes"),
                        new XComment("Desktop Environment Report"),
                        new XElement("environmentreport",
                            new XAttribute("id", bugid),
                                EnvironmentElement()));

            envreport.Save(ConstantFolders.ApplicationData.Combine<IFilePath>("environment.xml").OriginalPath);
        }

        /// <summary>
        /// A failed capture is logged at info level and swallowed, so the report still launches
        /// without a screenshot.
        /// </summary>
        private static void CaptureMainWindowScreenShot()
        {
            try
            {
                WindowExtensions.GetAppScreenShot(ConstantFolders.ApplicationData.Combine<IFilePath>("DesktopManager.jpg").OriginalPath);
            }
            catch (Exception e)
            {
                LogService.Logger.Info("Unable to capture the main window application window screen shot", e);
            }
        }

        #endregion Generate Environment Report

        #endregion Methods
        public static ICommand LaunchDeviceWizard { get; set; }
        public static ICommand LaunchDeviceSwitchWizard { get; set; }
        public static ICommand LaunchNewDeviceWizard { get; set; }
        /// <summary>
        /// Here the command parameter is itself the wizard type, and no context object is passed to
        /// the wizard.
        /// </summary>
        private static void InvokeWizard(object arg)
        {
            LaunchWizard(arg, null);
        }

        private static void InvokeNewDeviceWizard(object wizardcontext)
        {
            LogService.Logger.DebugFormat("Issuing NewDeviceWizardInitialization command");
            LaunchWizard(WizardType.NewDeviceWizard, wizardcontext);
        }


        private static void InvokeDeviceSwitchWizard(object wizardcontext)
        {
            LogService.Logger.DebugFormat("Issuing NewDeviceWizardInitialization command");
            LaunchWizard(WizardType.DeviceSwitchWizard, wizardcontext);
        }


        static WizardWindow _wizardWindow;
        /// <summary>
        /// Returns silently unless arg is a boxed WizardType, or while an earlier wizard window is
        /// still loaded, so only one wizard runs at a time. A true result leads to commit, save and
        /// then the wipe window. A false result rolls back the configuration manager, then
        /// publishes Rollback and still saves. An exception publishes Rollback without saving.
        /// </summary>
        private static void LaunchWizard(object arg, object context)
        {
            if (arg == null || arg.GetType() != typeof(WizardType))
            {
                return;
            }
            // A closed window is no longer loaded, so a finished wizard does not block the next
            // one.
            if(_wizardWindow != null && _wizardWindow.IsLoaded)
            {
                return;
            }

            string resourceXmlFileName = null;
            string wizardWindowTitle = null;
            switch ((WizardType)arg)
            {
                case WizardType.NewDeviceWizard:
                    resourceXmlFileName = NewDeviceWizardParams.WizardXMLFile;
                    wizardWindowTitle = NewDeviceWizardParams.WizardWindowTitle;
                    break;
                case WizardType.DeviceSwitchWizard:
                    resourceXmlFileName = DeviceSwitchWizardParams.WizardXMLFile;
                    wizardWindowTitle = DeviceSwitchWizardParams.WizardWindowTitle;
                    break;
            }
            var eventaggregator = App.Resolver.Resolve<IEventAggregator>();
            var confEvent = eventaggregator.GetEvent<ConfigurationEvent>();
            var confMgrService = App.Resolver.Resolve<ConfigurationService>();
            try
            {
                LogService.Logger.Info("Wizard launching: " + (WizardType) arg);
                bool dialogResult = ShowWizardFromResource(resourceXmlFileName, wizardWindowTitle, context);
                // The published action mirrors the dialog result: true gives Commit, false gives
                // Rollback.
                var confAction = dialogResult ? ConfigurationAction.Commit : ConfigurationAction.Rollback;
                if (!dialogResult)
                {
                    //Dialog result false will be considered as CANCEL
                    confMgrService.ConfigurationManager.Rollback();
                }
                confEvent.Publish(new ConfigurationActionEventArgs(confAction));
                confMgrService.SaveConfiguration();
                LogService.Logger.InfoFormat("Wizard result: {0}", dialogResult);
                //Wipe
                if (dialogResult)
                {
                    //Wipe operation
                    InternalCommands.LaunchDeviceWipeWindow.Execute(null);
                }
            }

            catch (Exception ex)
            {
                LogService.Logger.Error("WizardError: ", ex);
                confEvent.Publish(new ConfigurationActionEventArgs(ConfigurationAction.Rollback));
            }
        }

        private static bool ShowWizardFromResource(string resourceXmlFileName, string wizardWindowTitle, object context)
        {
            return DispatchedWizardFromResource(resourceXmlFileName, wizardWindowTitle, context);
        }

        /// <summary>
        /// Loads the wizard definition from the application resource at /Resources/ followed by the
        /// file name. Every failure, a missing resource included, is logged and returns false,
        /// which LaunchWizard treats as a cancel.
        /// </summary>
        private static bool DispatchedWizardFromResource(string resourceXmlFileName, string wizardWindowTitle, object context)
        {
            try
            {
                string path = "/Resources/" + resourceXmlFileName;

                Uri resourceFilePath = new Uri(path, UriKind.Relative);
                System.Windows.Resources.StreamResourceInfo wizardstream =
                    Application.GetResourceStream(resourceFilePath);

                if (wizardstream == null)
                {
                    throw new InvalidOperationException("Could not show wizard because resource does not exist: " + path);
                }

                WizardNode node;
                // The resource stream is disposed as soon as the factory has parsed it, before the
                // window is created.
                using (Stream st = wizardstream.Stream)
                {
                    node = XMLWizardFactory.CreateWizard(st);
                }
                // Stored in the static field so LaunchWizard and InvokeCloseWizardWindow can see
                // whether a wizard is open.
                _wizardWindow = new WizardWindow(node, context);
                _wizardWindow.Title = wizardWindowTitle;
                _wizardWindow.ShowModalWindow();
            }
            catch (Exception e)
            {
                LogService.Logger.Error("DispatchedWizardFromResource exception: ",e );
                return false;
            }
            // A null DialogResult, such as a window closed without a result, counts as false.
            return (_wizardWindow.DialogResult != null && _wizardWindow.DialogResult.Value);
        }
        
        public static ICommand CloseWizardWindow
        {
            get;
            set;
        }
        /// <summary>
        /// Acts only on a wizard that is visible and active. It cancels unless a switch-wizard
        /// context has disabled auto-cancel, or a new-device context allows the device to be
        /// disconnected. A context of neither type leaves both casts null, so the wizard is
        /// cancelled.
        /// </summary>
        private static void InvokeCloseWizardWindow(object o)
        {
            if(_wizardWindow!=null && _wizardWindow.IsVisible && _wizardWindow.IsActive)
            {
                INewDeviceWizardContext ctx = _wizardWindow.Context as INewDeviceWizardContext;
                IDeviceSwitchWizardContext devCtx = _wizardWindow.Context as IDeviceSwitchWizardContext;
                if((devCtx==null || devCtx.AutoCancelEnabled) &&(ctx==null || !ctx.AllowDeviceDisconnected))
                    WizardPageViewModel.CancelCommand.Execute(null);
            }
        }
    }
}
