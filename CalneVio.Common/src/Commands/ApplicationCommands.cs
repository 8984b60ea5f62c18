/*
 * Holds the application-wide commands as static members, so views and view models reach the same
 * instances through the type. The static constructor builds the sync, update-check, shell,
 * delete-file, help and media commands. The other settable members keep whatever value outside
 * code assigns, and the readonly composites exist from type initialization. The update check
 * starts an external updater process and lets it take the foreground, and the help command keeps
 * one help window alive and retargets it instead of opening a second one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using CalneVio.Common.Logger;
using CalneVio.Common.Utils;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
namespace CalneVio.Common.Commands
{
    public static class ApplicationCommands
    {
        /// <summary>
        /// Win32 call that permits the given process to bring its own window to the foreground; its
        /// nonzero-on-success result is ignored at both call sites.
        /// </summary>
        [DllImport("user32")]
        private static extern int AllowSetForegroundWindow(uint dwProcessId);
        
        public static ICommand OpenShellLocationCommand
        {
            get;
            
            private set;
        }

        public static ICommand DeleteFileCommand
        {
            get;
            
            private set;
        }

        public static SyncAllCommand SyncAllCommand
        {
            get;
            
            set;
        }

        public static CompositeCommand UpdateSyncTimeCommand { get; private set; }

        public static ICommand ConfigureWirelessSyncCommand
        {
            get;
           
            private set;
        }

        public static ICommand CheckForUpdatesCommand { get; private set; }

        public static ICommand HelpWindowCommand { get; private set; }

        public static ICommand OrganizerSyncCommand { get; set; }
        
        public static ICommand DeviceOptionsCommand { get; set; }

        public static ICommand MediaOptionsCommand { get; set; }

        public static CompositeCommand MediaSharingOptionsCommand { get; set; }

        public static CompositeCommand ScreenRefresh = new CompositeCommand();

        /// <summary>Turns the gathering of extra log information (msinfo32) for bug reports on or off.</summary>
        public static ICommand GatherExtraLogInfo { get; set; }

        public static readonly CompositeCommand InitializeCopyDeviceMediaWizardPage = new CompositeCommand();

        public static readonly CompositeCommand SaveCopyDeviceMediaWizardSettings = new CompositeCommand();

        public static readonly CompositeCommand LaunchItunesCommand = new CompositeCommand();

        private static HelpWindow _helpWindow;

        static ApplicationCommands()
        {
            // Created with a null argument; the setter is public, so other code may replace this
            // instance after type initialization.
            SyncAllCommand = new SyncAllCommand(null);
            CheckForUpdatesCommand = new CommandBase(CheckForUpdates);
            OpenShellLocationCommand = new OpenShellLocation();
            DeleteFileCommand = new DeleteFile();
            UpdateSyncTimeCommand = new CompositeCommand();
            HelpWindowCommand = new CommandBase(ShowHelpWindow);
           // A RoutedCommand has no handler of its own; executing it only does something where a
           // WPF command binding for it is in scope.
           MediaOptionsCommand = new RoutedCommand();
           MediaSharingOptionsCommand=new CompositeCommand();
        }
       
        private static void CheckForUpdates(object arg)
        {
            string argString = String.Empty;

            // The type check is exact, so only a string becomes the updater's command line; any
            // other argument, or none, starts it with an empty one.
            if (arg != null && arg.GetType() == typeof(string))
            {
                argString = (string)arg;
            }

            // Relative path, resolved against the current working directory; when the file is not
            // found nothing happens and nothing is logged.
            if (File.Exists("CalneVio.AutoUpdate.exe"))
            {
                try
                {
                    // A running updater only gets foreground permission here; a new instance is
                    // still started below.
                    using (var procList = ProcessHelper.GetProcessesByName("CalneVio.AutoUpdate"))
                    {
                        if (procList.Count > 0)
                        {
                            // It is already being launched
                            AllowSetForegroundWindow((uint) procList[0].Id); // Just get the focus
                        }
                    }

                    // Launch a new task
                    Process autoUpdateProcess = Process.Start("CalneVio.AutoUpdate.exe", argString);

                    // Process.Start can return null when no new process is started, and then there
                    // is no id to grant.
                    if (autoUpdateProcess != null)
                    {
                        AllowSetForegroundWindow((uint)autoUpdateProcess.Id);
                    }
                }
                catch (Exception ex)
                {
                    // Failures from the lookup or the launch are logged at Info level and
                    // swallowed, so callers never see an exception.
                    LogService.Logger.Info("Unable to launch Auto Update process", ex);
                }
            }
        }

       /// <summary>
       /// Shows the help window.
       /// </summary>
        private static void ShowHelpWindow(object arg)
        {
            HelpType helpType = HelpType.MainHelp;

            // Only a boxed HelpType is honoured; any other argument, or none, opens the main help.
            if (arg != null && arg.GetType() == typeof(HelpType))
            {
                helpType = (HelpType)arg;
            }

            // IsLoaded turns false once the window has been closed, so a closed window is replaced
            // by a new one rather than reactivated.
            if (_helpWindow == null || !_helpWindow.IsLoaded)
            {
                _helpWindow = new HelpWindow
                {
                    DataContext = new HelpWindowViewModel(helpType)
                };
                _helpWindow.Show();
            }
            else
            {
                // A fresh view model is assigned so the reused window switches to the requested
                // help type.
                _helpWindow.DataContext = new HelpWindowViewModel(helpType);

                _helpWindow.Activate();

                // Activate alone does not restore a minimized window, so its state is set back to
                // Normal.
                if (_helpWindow.WindowState == WindowState.Minimized)
                {
                    _helpWindow.WindowState = WindowState.Normal;
                }
            }
        }
    }
}
