/*
 * Turns wireless media sync on and off for the current device and installs the mobile sync
 * component on it. The methods resolve the device manager, the IMobileMediaSyncServer and the
 * music sync API from MediaSyncApplication.Resolver on each call instead of keeping state of their
 * own. Enabling goes through EnableServerAndCurrentDevice, which starts the server and then
 * enables the current device. Installing goes through TryMobileInstall, which shows a modal
 * progress window and, if the install succeeds, initializes the server with the music service's
 * data source and change handler. A successful install ends with a completion window, and a failed
 * one raises a warning message box.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Application.Utilities.Configuration;
using Torrora.Application.Utilities.Constants;
using CalneVio.Common;
using CalneVio.Common.Configuration;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Common.View;
using CalneVio.Common.Wizard;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.MobileSync;
using CalneVio.Media.View.MobileSync;
using CalneVio.Media.Controllers.Music;
using CalneVio.Services.Device;
using Torrora.Media.Sync.MobileMediaSync;
using Torrora.Media.Device;
using Torrora.Media.Sync;
using CalneVio.Common.Dialogs;
using CalneVio.Services.DeviceManager;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;
using CalneVio.Common.Extensions;
using System.Collections.Generic;

namespace CalneVio.Media.Commands
{
    public class MobileMediaSyncCommands
    {
        /// <summary>
        /// Both commands ignore their command parameter and call static methods, so they can be
        /// bound from XAML without a view model.
        /// </summary>
        static MobileMediaSyncCommands()
        {
            EnableWirelessSyncCommand = new CommandBase(arg => EnableWirelessSync());
            HelpWindowCommand = new CommandBase(arg => ShowWiFiHelpWindow());
        }

        public static ICommand HelpWindowCommand { get; private set; }
        public static ICommand EnableWirelessSyncCommand { get; private set; }

        private static void ShowWiFiHelpWindow()
        {
            var mediaInstallationWindow = new MobileSyncInstallationCompleteWindow();
            mediaInstallationWindow.Title = Language.___EnableMobileMediaSyncPageTitle;
            mediaInstallationWindow.ShowModalWindow();
        }

        private static void EnableWirelessSync()
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.UserChoice, "Starting EnableWireless wizard");

            var deviceManager = MediaSyncApplication.Resolver.Resolve<IDeviceManager>();
            var server = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();

            var curr = deviceManager.CurrentDevice;

            // The wizard is refused only when both conditions fail: the current device is not
            // online with USB transport, and no device is already enabled in the server
            // configuration. Either one on its own lets the wizard open.
            bool deviceReady = curr != null && curr.IsOnline && curr.TransportSupported(TransportType.USB);
            if (!deviceReady && !(server.DeviceConfiguration.AreAnyDevicesEnabled()))
            {
                MessageDialogBox.ShowMessage(Language.ProductName, Language.___RemoteCannotTurnOnWirelessTitle,
                    Language.___RemoteCannotTurnOnWireless,
                    MessageBoxImage.Stop, MessageBoxButton.OK);
                return;
            }

            // ShowWizardFromResource shows the window modally, so DialogResult already holds the
            // user's OK or cancel choice when it returns.
            var wizard = ShowWizardFromResource("EnableMobileMediaSyncWizard.xml",
                                                    Language.___EnableMobileMediaSyncPageTitle);

            if (!wizard.DialogResult.Value)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.UserChoice, "dismissed EnableWireless wizard");
                return;
            }

            // The user's choice is read from the root wizard node's content. If that content is
            // not an EnableMobileSyncViewModel, confirming the wizard changes nothing.
            var model = wizard.Root.GetContent(wizard) as EnableMobileSyncViewModel;
            if (model != null)
            {
                if (model.RemoteServerEnabled)
                {
                    EnableServerAndCurrentDevice();
                }
                else
                {
                    // Turning the remote server off only stops the server. The enabled-device
                    // configuration is left as it is here.
                    server.StopMobileSyncServer();
                }
            }
        }

        /// <summary>
        /// Re-runs the install on the current device, enabling it first. It does not start the
        /// server itself; the server is initialized in TryMobileInstall only after a successful
        /// install.
        /// </summary>
        public static void UpdateMobileSyncOnDevice()
        {
            var deviceManager = MediaSyncApplication.Resolver.Resolve<IDeviceManager>();
            var device = deviceManager.CurrentDevice;
            if (device == null)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallError, "MediaSyncInstall - user chose to install but current device is null");
                return;
            }

            var server = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();
            server.DeviceConfiguration.EnableCurrentDevice();

            // There is no acquisition token on this path, so null is passed together with
            // ConnectedToExisting.
            if (TryMobileInstall(device, null, DeviceAcquireResult.ConnectedToExisting))
                ShowInstallationCompleteWindow();
        }

        public static void InstallMobileSync(InstallMobileSyncViewModel installModel)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.UserChoice, "Starting InstallMobileSync");
            ProcessWizardResult(true, installModel);
        }

        public static void TurnOnMobileSync(IGallaViaInfo device)
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.UserChoice, "Starting InstallMobileSync - TurnOnMobileSync");
            // Enabling runs before any device checks, so the server has already been started when
            // the null-device or PIN-mismatch checks below return early.
            if (!EnableServerAndCurrentDevice())
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallError, "MediaSyncInstall - user chose to install but device doesn't support it or not connected");
                return;
            }

            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallInfo, "MediaSyncInstall - user chose to install");
            var deviceManager = MediaSyncApplication.Resolver.Resolve<IDeviceManager>();
            var curDevice = deviceManager.CurrentDevice;

            if (curDevice == null)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallError, "MediaSyncInstall - user chose to install but current device is null");
                return;
            }
            // The passed-in device must be the one currently connected. The log shows both PINs in
            // hex, for example 255 is written as FF.
            if (curDevice.PIN != device.Pin)
            {
                string res = string.Format(CultureInfo.InvariantCulture, "MediaSyncInstall - user chose to install but current device {0:X} doesn't match the one that was passed in {1:X}",
                    curDevice.PIN, device.Pin);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallError, res);
                return;
            }

            if (TryMobileInstall(curDevice, null, DeviceAcquireResult.ConnectedToExisting))
                ShowInstallationCompleteWindow();
        }

        public static void TurnOffMobileSync()
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.UserChoice, "Starting InstallMobileSync - TurnOffMobileSync");
            var server = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();
            // The server is stopped first, then only the current device is disabled. Other enabled
            // devices keep their configuration.
            server.StopMobileSyncServer();
            server.DeviceConfiguration.DisableCurrentDevice();
        }

        /// <summary>
        /// When enableServer is false, it only stops the server. When it is true, it either
        /// installs on the device chosen in the install model or, if no install was requested,
        /// pushes wireless metadata to the current device.
        /// </summary>
        private static void ProcessWizardResult(bool enableServer, InstallMobileSyncViewModel installModel)
        {
            var server = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();
            if (enableServer)
            {
                // The return value is not used here. Enablement is checked again below, and only
                // on the install path.
                EnableServerAndCurrentDevice();

                if (installModel != null && installModel.InstallMobileSync)
                {
                    if (!server.DeviceConfiguration.IsCurrentDeviceEnabled())
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallError, "MediaSyncInstall - user chose to install but device doesn't support it or not connected");
                        return;
                    }

                    if (TryMobileInstall(installModel.Device, installModel.DeviceToken, installModel.DeviceAcquireResult))
                        ShowInstallationCompleteWindow();
                }
                else
                {
                    server.DeviceSynchronizer.UpdateCurrentDeviceWithWirelessMetadata<IMusicService>();
                }
            }
            else
            {
                server.StopMobileSyncServer();
            }
        }

        private static void ShowInstallationCompleteWindow()
        {
            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallSuccess, "MediaSyncInstall - successful completion");
            var mediaInstallationWindow = new MobileSyncInstallationCompleteWindow();
            mediaInstallationWindow.ShowModalWindow();
        }

        /// <summary>
        /// Returns false after raising a warning dialog through the DialogMessageNotifier. On
        /// success it initializes the server with the music service's active data source and mobile
        /// change handler before returning true.
        /// </summary>
        private static bool TryMobileInstall(IDevice device, object deviceToken, DeviceAcquireResult acquireResult)
        {
            var notifier = MediaSyncApplication.Resolver.Resolve<DialogMessageNotifier>();
            var success = ShowInstallProgressModal(device, deviceToken, acquireResult);
            if (!success)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallError, "MobileSyncInstaller - failure result");
                var dialogModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK)
                                    {
                                        Image = "/CalneVio.Common;component/Resources/warning.png",
                                        MessageText = Language.___MobileMediaSyncFailedInstallTitle,
                                        ExplanationText = Language.___MobileMediaSyncFailedInstallMessage
                                    };
                notifier.RaiseDesktopMessageBox(dialogModel);
                return false;
            }

            var server = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();
            var api = MediaSyncApplication.Resolver.Resolve<IBBMusicSyncAPI>();
            var musicService = api.GetService<MusicService>();

            server.Initialize(musicService.ActiveDataSource, musicService.MobileChangeHandler);
            return true;
        }

        /// <summary>
        /// Builds a two-step task list (install, then reboot) and shows it in a modal
        /// TaskProgressView. The install operation runs MobileSyncInstaller, which reports into
        /// both progress view models. Returns true only when the install task finished successfully
        /// and its Result is true.
        /// </summary>
        public static bool ShowInstallProgressModal(IDevice device, object token, DeviceAcquireResult result)
        {
            var appLoaderTask = new Task(Language.___Install, LogManager.Logger);
            var rebootTask = new Task(Language.___Reboot, LogManager.Logger);
            List<TaskViewModel> hierarchy = new List<TaskViewModel>();

            var installProgressViewModel = new ProgressViewModel { Description = Language.___Install, ProgressMaxValue = 100, ProgressValue = 50 };
            var installTaskViewModel = new TaskViewModel(appLoaderTask, installProgressViewModel);
            hierarchy.Add(installTaskViewModel);

            var rebootProgressViewModel = new ProgressViewModel { Description = Language.___Reboot, ProgressMaxValue = 100, ProgressValue = 100 };
            var rebootTaskViewModel = new TaskViewModel(rebootTask, rebootProgressViewModel);
            hierarchy.Add(rebootTaskViewModel);

            // Only the install task gets an operation here. The reboot task is shown for its
            // progress, which the installer updates through SetRebootProgress.
            var progressViewModel = new ProgressViewModel<AlbumArtImportController>();
            progressViewModel.Controller.EnlistTaskViewModel(hierarchy);
            progressViewModel.CancelEnabled = true;

            appLoaderTask.AddOperation(() =>
                                           {
                                               var mobileInstaller = new MobileSyncInstaller();
                                               mobileInstaller.SetInstallProgress(installTaskViewModel, installProgressViewModel);
                                               mobileInstaller.SetRebootProgress(rebootTaskViewModel, rebootProgressViewModel);
                                               MobileSyncInstallationResult installationResult;
                                               mobileInstaller.TryInstall(device, token, result, out installationResult);

                                               // The installed version is saved only for a
                                               // successful install that reports a non-empty
                                               // version. The key is the device PIN as a decimal
                                               // string, and ForgetDeviceCommand clears the same
                                               // key.
                                               if (installationResult.InstallationSucceeded &&
                                                   !String.IsNullOrEmpty(installationResult.InstalledVersion))
                                               {
                                                   SimpleConfiguration.CommitDeviceSetting(MediaSyncApplication.Resolver, "Media",
                                                             device.PIN.ToString(), MediaConfiguration.WifiMusicSyncVersion, installationResult.InstalledVersion);
                                               }
                                               // Result is the only way the outcome reaches the
                                               // caller after the modal window closes.
                                               appLoaderTask.Result = installationResult.InstallationSucceeded;
                                           });

            var progressWindow = new TaskProgressView(hierarchy, Language.___InstallMobileSyncProgressHeadline, true, true);
            progressWindow.ShowModalWindow();
            // IsSuccessful is checked first, so the bool cast is reached only when the task
            // succeeded and set its Result.
            if (appLoaderTask.IsSuccessful && (bool)appLoaderTask.Result)
            {
                return true;
            }

            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.InstallInfo, "MobileSyncInstaller info: using device token");
            return false;
        }

        private static WizardWindow ShowWizardFromResource(string resourceXmlFileName, string wizardWindowTitle)
        {
            string path = @"pack://application:,,,/CalneVio.Media;Component/Resources/" + resourceXmlFileName;
            Uri resourceUri = new Uri(path);
            var res = System.Windows.Application.GetResourceStream(resourceUri);
            // GetResourceStream returns null when no resource matches the URI. The name is
            // reported in an exception instead of continuing with no wizard.
            if (res == null)
            {
                throw new InvalidOperationException("Could not show wizard because resource does not exist: " + path);
            }

            WizardNode rootWizardNode;
            // The resource stream is disposed right after CreateWizard, so the whole wizard tree
            // must be built from it before the using block ends.
            using (var stream = res.Stream)
            {
                rootWizardNode = XMLWizardFactory.CreateWizard(stream);
            }

            var wizard = new WizardWindow(rootWizardNode, null);
            wizard.Title = wizardWindowTitle;
            wizard.ShowModalWindow();
            return wizard;
        }

        //returns true if device now enabled
        private static bool EnableServerAndCurrentDevice()
        {
            var api = MediaSyncApplication.Resolver.Resolve<IBBMusicSyncAPI>();
            var server = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();
            var musicService = api.GetService<MusicService>();
            
            // The server is started with the active data source before the device is enabled, and
            // stays started whether or not enabling then succeeds.
            server.StartMobileSyncServer(musicService.ActiveDataSource);
            server.DeviceConfiguration.EnableCurrentDevice();

            return server.DeviceConfiguration.IsCurrentDeviceEnabled();
        }
    }
}
