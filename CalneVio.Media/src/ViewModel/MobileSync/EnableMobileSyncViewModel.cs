/*
 * Drives the wizard page that asks whether to turn remote music (mobile media sync) on or off. The
 * constructor sets the title, then decides from the wizard's root node whether to check device
 * support, then builds the two commands. Enable runs the HTTP server setup program with an install
 * argument, records whether the current device is supported, and finishes the wizard after
 * subscribing to its Closed event. When the wizard closes with a true result and the device is
 * supported, a new InstallMobileSyncViewModel on the same window starts the install. The page
 * texts are chosen from the live server status each time they are read.
 */
using System;
using System.Diagnostics;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Commands;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using LogConstants = Torrora.Application.Utilities.Constants.LogConstants;
using Torrora.Media.Sync.MobileMediaSync;
using Torrora.Media.MobileMediaSync;

namespace CalneVio.Media.ViewModel.MobileSync
{
    // The wizard page base is CalneVio.Common's, not this assembly's NavigationViewModel of the same name.
    using NavigationViewModel = CalneVio.Common.ViewModel.NavigationViewModel;

    public class EnableMobileSyncViewModel : NavigationViewModel
    {
        public EnableMobileSyncViewModel(WizardWindow wizardWindow) 
            : base(wizardWindow)
        {
            Title = Language.___EnableMobileMediaSyncPageTitle;
            SetupViewModelState();
            CreateCommands();
        }

        #region Properties

        public System.Windows.Input.ICommand EnableRemoteMusicCommand { get; private set; }
        public System.Windows.Input.ICommand DisableRemoteMusicCommand { get; private set; }

        /// <summary>
        /// Set by the commands and the setup step without change notifications, so bindings see new
        /// values only when they next read.
        /// </summary>
        public bool RemoteServerEnabled { get; private set; }
        public bool IsInstallSupported { get; private set; }

        public string HeadingText
        {
            // All three texts switch on the server status read at binding time: with the server
            // off the page offers turning it on, and with it on the page offers turning it off.
            get { return (!IsServerRunning) ? Language.___QuestionTurnOnRemote : Language.___QuestionTurnOffRemote; }
        }

        public string EnableWiFiText
        {
            get { return (!IsServerRunning) ? Language.___TurnOnRemoteYes : Language.___TurnOnRemoteNo; }
        }

        public string DisableWiFiText
        {
            get { return (!IsServerRunning) ? Language.___TurnOffRemoteNo : Language.___TurnOffRemoteYes; }
        }

        bool IsServerRunning
        {
            get
            {
                // Resolved on every read, so each text property queries the server status again.
                IMobileMediaSyncServer mediaSyncServer = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();
                return mediaSyncServer.Status.IsServerOn();
            }
        }

        #endregion

        #region Helpers

        private void SetupViewModelState()
        {
            WizardWindow wizardPage = WizardWindow;
            // When the wizard was opened at this page, its root node type contains this class's
            // full name and the support check is skipped. Otherwise an unsupported device makes
            // the page invalid and forwards the wizard to the SkipMobileSync action.
            var isMusicSyncPage = wizardPage.Root.NodeType.Contains(GetType().FullName);
            if (!isMusicSyncPage)
            {
                IMobileMediaSyncServer server = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();
                IsValid = server.DeviceConfiguration.IsCurrentDeviceSupported();

                if (!IsValid)
                {
                    ForwardingAction = "SkipMobileSync";
                    RemoteServerEnabled = false;
                    IsInstallSupported = false;
                }
            }
        }

        private void CreateCommands()
        {
            EnableRemoteMusicCommand = new CommandBase(obj =>
                {
                    IMobileMediaSyncServer server = MediaSyncApplication.Resolver.Resolve<IMobileMediaSyncServer>();
                    var deviceManager = MediaSyncApplication.Resolver.Resolve<IDeviceManager>();
                    if (!IsServerRunning)
                    {
                        var currentDevice = deviceManager.CurrentDevice;                    
                        // The message is shown only when the server is off and an online
                        // pass-through device is attached but unsupported; it is informational,
                        // and the command goes on to run setup regardless.
                        if (currentDevice != null && currentDevice.IsOnline && currentDevice.TransportSupported(TransportType.PassThrough) && !server.DeviceConfiguration.IsCurrentDeviceSupported())
                        {                            
                            MessageDialogBox.ShowMessage(Language.ProductName, Language.___RemoteDeviceUnsupportedTitle, string.Format(Language.___RemoteDeviceUnsupported, currentDevice.FriendlyName), System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxButton.OK);
                        }                    
                    }
                
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.ServerSetup, "User attempted to enable Remote Music more than once.  Kicking off the HttpServerSetup exe to help them out.");

                    IFolderPath BberryApplicationPath = new FolderPath(AppDomain.CurrentDomain.BaseDirectory);
                    IFilePath serverSetup = BberryApplicationPath.Combine<IFilePath>("CalneVio.HttpServerSetup.exe");
                    // A missing setup program is only logged; the command still marks remote music
                    // enabled and finishes the wizard.
                    if (serverSetup.Exists)
                    {
                        var process = new Process();
                        process.StartInfo = new ProcessStartInfo(serverSetup.OriginalPath, "install");

                        // A Win32Exception from Start is caught and logged as the user declining
                        // the administrator prompt, so a refused elevation does not stop the
                        // wizard from finishing.
                        try
                        {
                            process.Start();
                        }
                        catch (System.ComponentModel.Win32Exception)
                        {
                            LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.ServerSetup, "User cancelled the admin authentication prompt when we attempted to run the HTTP Server Setup.");
                        }
                    }
                    else
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.MobileSync.ServerSetup, "Unable to find the HttpServerSetup.exe at ", serverSetup.OriginalPath);
                    }

                    // IsInstallSupported decides later whether closing the wizard leads on to
                    // installation.
                    RemoteServerEnabled = true;
                    if (server.DeviceConfiguration.IsCurrentDeviceSupported())
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "Creating EnableMobileSyncViewModel");
                        IsInstallSupported = true;
                    }
                    else
                    {
                        IsInstallSupported = false;
                    }

                    // Subscribe before Finish so the handler is in place when Finish closes the
                    // window; each press of this command adds one subscription, which the handler
                    // removes when it runs.
                    WizardWindow.Closed += OnWizardClosed;
                    WizardWindow.Finish();
                });
            DisableRemoteMusicCommand = new CommandBase(obj =>
                {
                    // Disabling clears both flags and finishes without subscribing to Closed, so
                    // no install follows.
                    RemoteServerEnabled = false;
                    IsInstallSupported = false;
                    WizardWindow.Finish();
                });
        }

        private void OnWizardClosed(object sender, EventArgs e)
        {
            var wizardWindow = sender as WizardWindow;
            if (wizardWindow == null)
            {
                return;
            }

            // Unsubscribing first means this handler acts on one close only.
            wizardWindow.Closed -= OnWizardClosed;

            var dialogResult = wizardWindow.DialogResult;
            // Install starts only when DialogResult is true and the enable command set
            // IsInstallSupported; false, null or an unsupported device ends here.
            if (dialogResult.GetValueOrDefault() && dialogResult.HasValue && IsInstallSupported)
            {
                MobileMediaSyncCommands.InstallMobileSync(new InstallMobileSyncViewModel(wizardWindow) {InstallMobileSync = true});
            }
        }

        #endregion
    }
}
