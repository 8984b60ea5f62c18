/*
 * Drives the wizard page that offers installing the mobile sync component;
 * EnableMobileSyncViewModel also builds it directly to run that install. InstallMobileSync starts
 * true and is toggled by the commands, or cleared when the device is unsupported. When the wizard
 * window closes with a true result and the flag is still set, the install is started with this
 * view model. The constructor sets up state, subscribes to the window's Closed event, creates the
 * commands and then picks up the current device.
 */
using System;
using System.Windows.Input;
using CalneVio.Common;
using CalneVio.Common.Resources;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Commands;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using Torrora.Media.Sync.MobileMediaSync;

namespace CalneVio.Media.ViewModel.MobileSync
{
    // The wizard page base is CalneVio.Common's, not this assembly's NavigationViewModel of the same name.
    using NavigationViewModel = CalneVio.Common.ViewModel.NavigationViewModel;

    public class InstallMobileSyncViewModel : NavigationViewModel
    {
        public bool InstallMobileSync { get; set; }

        public InstallMobileSyncViewModel(WizardWindow wizardWindow) : base(wizardWindow)
        {
            Title = Language.___EnableMobileMediaSyncPageTitle;
            InstallMobileSync = true;

            SetupViewModelState();
            SubscribeToEvents();
            CreateCommands();

            // Device is assigned only here, so it is still null at this point. With a device
            // manager available, the current device is treated as acquired successfully with no
            // token; without one, Device stays null and DeviceAcquireResult keeps its default.
            if (Device == null)
            {
                // Resolved through DesktopApplication, unlike the enable page, which uses
                // MediaSyncApplication.
                var manager = DesktopApplication.Resolver.Resolve<IDeviceManager>();
                if (manager != null)
                {
                    Device = manager.CurrentDevice;
                    DeviceToken = null;
                    DeviceAcquireResult = DeviceAcquireResult.Success;
                }
            }
        }

        #region Properties

        public IDevice Device { get; private set; }
        public object DeviceToken { get; private set; }
        public DeviceAcquireResult DeviceAcquireResult { get; private set; }

        public ICommand InstallCommand { get; private set; }
        public ICommand SkipInstallationCommand { get; private set; }
        public ICommand InstallRadioButtonCommand { get; private set; }
        public ICommand DontInstallRadioButtonCommand { get; private set; }

        #endregion

        #region Helpers

        private void SubscribeToEvents()
        {
            var wizard = WizardWindow;
            wizard.Closed += OnWizardWindowClosed;
        }

        private void OnWizardWindowClosed(object sender, EventArgs e)
        {
            var wizardWindow = sender as WizardWindow;
            if (wizardWindow == null) return;
            // Removed first so the handler acts on one close only, and the install runs only when
            // the flag is still set and DialogResult is true.
            wizardWindow.Closed -= OnWizardWindowClosed;
            if (InstallMobileSync)
            {
                var dialogResult = wizardWindow.DialogResult;
                if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                {
                    MobileMediaSyncCommands.InstallMobileSync(this);
                }
            }
        }

        private void SetupViewModelState()
        {
            WizardWindow wizardPage = WizardWindow;

            var wizardType = wizardPage.Root.NodeType;
            // When the wizard is rooted at this page or at the enable page, the page may finish
            // straight away. Otherwise an unsupported device makes it invalid, forwards to Next
            // and turns off the install so the close handler does nothing.
            var isMusicSyncPage = wizardType.Contains(GetType().FullName) || wizardType.Contains(typeof(EnableMobileSyncViewModel).FullName);
            if (!isMusicSyncPage)
            {
                IMobileMediaSyncServer server = DesktopApplication.Resolver.Resolve<IMobileMediaSyncServer>();
                IsValid = server.DeviceConfiguration.IsCurrentDeviceSupported();

                if (!IsValid)
                {
                    ForwardingAction = "Next";
                    InstallMobileSync = false;
                    return;
                }
            }
            else
            {
                CanFinish = true;
            }
        }

        private void CreateCommands()
        {
            InstallCommand = new CommandBase(arg =>
                {
                    // Install and skip set the flag and move to Next; the radio-button commands
                    // below only set it and leave navigation to the user.
                    InstallMobileSync = true;
                    WizardWindow.NavigateToAction("Next");
                });
            SkipInstallationCommand = new CommandBase(arg =>
                {
                    InstallMobileSync = false;
                    WizardWindow.NavigateToAction("Next");
                });
            InstallRadioButtonCommand = new CommandBase(arg =>
                {
                    InstallMobileSync = true;
                });
            DontInstallRadioButtonCommand = new CommandBase(arg =>
                {
                    InstallMobileSync = false;
                });
        }

        #endregion
    }
}
