/*
 * A wizard page that offers two choices: switch the device or leave it. Switching confirms the
 * switch on the shared integration settings and moves to "Activate". Declining clears the settings
 * and session and moves to "SkipIntegration". The page keeps no state of its own beyond the wizard
 * data it reads from the window.
 */
using System.Windows;
using System.Windows.Input;
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.BesIntegration.Model;
using CalneVio.Services.BesIntegration.Resources;
using CalneVio.Services.Interfaces.BesIntegration;
using CalneVio.Services.Interfaces;

namespace CalneVio.Services.BesIntegration.ViewModel.DeviceWizard
{
    internal class SwitchDeviceViewModel : NavigationViewModel
    {
        #region Private fields
        readonly BesIntegrationWizardData _context;
        #endregion

        #region Construction

        public SwitchDeviceViewModel(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            LogService.Logger.Debug("Created SwitchDeviceViewModel");

            // Reads the same BesIntegrationWizardData that the other pages read from this window,
            // so both commands act on the shared Settings.
            _context = BesIntegrationWizardData.GetContext(WizardWindow);
            Title = Language.EnableBesIntegrationTitle;

            CreateCommands();

        }

        #endregion

        #region Command properties
        public ICommand SwitchDeviceCommand { get; private set; }
        public ICommand DontSwitchDeviceCommand { get; private set; }
        #endregion

        #region Helpers

        private void CreateCommands()
        {
            SwitchDeviceCommand = new CommandBase(
                obj =>
                    {
                        // Confirms the switch before navigating, so the settings already carry it
                        // when the Activate step runs.
                        _context.Settings.ConfirmDeviceSwitch();
                        WizardWindow.NavigateToAction("Activate");
                    }
                );

            DontSwitchDeviceCommand = new CommandBase(
                obj =>
                    {
                        // Clears the type and session before leaving, as the skip paths on the
                        // other pages do.
                        _context.Settings.ResetSettingsAndSessionToNone();
                        WizardWindow.NavigateToAction("SkipIntegration");
                    }
                );
        }

        #endregion
    }
}
