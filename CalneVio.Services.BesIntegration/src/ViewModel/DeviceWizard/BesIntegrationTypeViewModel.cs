/*
 * Runs the wizard page where the user picks Exchange or Domino for BES integration. The
 * constructor loads the shared wizard context and may turn off Cancel. When only one integration
 * type is available, it sets the forwarding action to Next. Each command calls
 * EstablishSessionAndNavigate. That method opens a session from old host data if the chosen type
 * has it, or from new settings otherwise, then navigates by the session outcome.
 */
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.BesIntegration.Model;
using CalneVio.Services.BesIntegration.Resources;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Interfaces.BesIntegration;
using System;
using System.Windows.Input;
using System.Windows.Interop;

namespace CalneVio.Services.BesIntegration.ViewModel.DeviceWizard
{
    internal class BesIntegrationTypeViewModel : NavigationViewModel
    {
        private readonly BesIntegrationWizardData _context;
        
        public BesIntegrationTypeViewModel(WizardWindow wizardWindow) : base(wizardWindow)
        {
            LogService.Logger.Debug("Created BesIntegrationTypeViewModel");

            base.Title = Language.EnableBesIntegrationTitle;

            CreateCommands();

            _context = BesIntegrationWizardData.GetContext(WizardWindow);
            
            // The as-cast gives null when the wizard context is not a new-device context; Cancel
            // then keeps the base setting.
            var newDeviceWizardContext = base.WizardWindow.Context as INewDeviceWizardContext;
            // Any pre-config value other than -1 counts as a provided configuration.
            if(newDeviceWizardContext != null && newDeviceWizardContext.BESIntegrationPreConfig != -1)
            {
                // Don't allow cancel in the wizard when a config is provided
                base.CanCancel = false;
            }

            var avalailableIntegrationTypes = _context.Manager.GetAvailableBesIntegrationTypes(false);

            // IsValid is set to false here, but the code below sets it to true unconditionally, so
            // the page ends up valid whatever the type count is.
            if (avalailableIntegrationTypes.Count == 1)
            {
                IsValid = false;
                ForwardingAction = "Next";
            }

            IsValid = true;
        }

        #region Presentation Members

        public ICommand ExchangeCommand { get; private set; }

        public ICommand DominoCommand { get; private set; }

        #endregion

        #region 

        private void CreateCommands()
        {
            ExchangeCommand = new CommandBase(obj =>
                        {
                            EstablishSessionAndNavigate(MailServerType.Exchange);
                        });

            DominoCommand = new CommandBase(obj =>
                        {
                            EstablishSessionAndNavigate(MailServerType.Domino);
                        });
        }

        private void EstablishSessionAndNavigate(MailServerType type)
        {
            // Because && binds tighter than ||, this is true only when the chosen type itself has
            // old settings. For example, choosing Domino when only Exchange has old settings gives
            // false, so NewSetting is used.
            var hasOldSetting =
                type == MailServerType.Exchange && BesIntegrationSettings.CheckOldSetting(MailServerType.Exchange)
                    ||
                    type == MailServerType.Domino && BesIntegrationSettings.CheckOldSetting(MailServerType.Domino);
            
            var settings = _context.Settings;

            // Finish populating if not already done as part of something else
            settings.Type = MailServerType.Unknown;

            // Assigning Unknown first guarantees that Type changes, even when the same type is
            // chosen again.
            settings.Type = type;

            if (settings.EstablishSession(new WindowInteropHelper(WizardWindow).Handle, false, true, hasOldSetting ? SettingsSource.HostData : SettingsSource.NewSetting))
            {
                LogService.Logger.InfoFormat("EstablishSession failed: error = {0}", settings.SessionStatus);
                // This uses the same status-to-screen mapping as BESMigrationViewModel, but it
                // navigates directly instead of returning a screen name.
                switch (settings.SessionStatus)
                {
                    case IntegrationSessionStatus.NoBesAccount:
                        WizardWindow.NavigateToAction("Activate");
                        break;
                    case IntegrationSessionStatus.DeviceConflict:
                        WizardWindow.NavigateToAction("DeviceConflict");
                        break;
                    default:
                        WizardWindow.NavigateToAction("IntegrationError");
                        break;
                }
            }
            else
            {
                // When EstablishSession returns false, the settings and session are reset and the
                // user is sent to TypeOptions.
                _context.Settings.ResetSettingsAndSessionToNone();
                WizardWindow.NavigateToAction("TypeOptions");
            }
        }

        #endregion
    }
}
