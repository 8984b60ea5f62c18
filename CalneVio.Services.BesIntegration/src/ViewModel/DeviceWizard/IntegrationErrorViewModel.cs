using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.BesIntegration.Model;
using CalneVio.Services.BesIntegration.Resources;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Interfaces.BesIntegration;
using CalneVio.Services.Logging;

namespace CalneVio.Services.BesIntegration.ViewModel.DeviceWizard
{
    /// <summary>
    /// Shows the failed session status and offers a retry or a way to give up on integration.
    /// </summary>
    internal class IntegrationErrorViewModel : NavigationViewModel
    {
        #region Private fields
        readonly BesIntegrationWizardData _context;
        #endregion

        #region Construction

        public IntegrationErrorViewModel(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            LogService.Logger.Debug("Created IntegrationErrorViewModel");

            Title = Language.EnableBesIntegrationTitle;

            CreateCommands();
            _context = BesIntegrationWizardData.GetContext(WizardWindow);

            // disable Cancel button if this is pre config.
            INewDeviceWizardContext newContext  = wizardWindow.Context as INewDeviceWizardContext;
            if (newContext != null && newContext.BESIntegrationPreConfig != (int)BesIntegrationPreConfig.None)
            {
                CanCancel = false;
            }
        }

        #endregion

        #region Command properties
        public ICommand TryAgainCommand { get; private set; }
        public ICommand DiscardSettingsCommand { get; private set; }
        #endregion

        #region Properties
        public IntegrationSessionStatus SessionError
        {
            get
            {
                // With no settings loaded the page reports Offline rather than throwing.
                if(_context.Settings == null)
                    return IntegrationSessionStatus.Offline;

                return _context.Settings.SessionStatus;
            }
        }
        #endregion

        #region Helpers

        private void CreateCommands()
        {
            TryAgainCommand = new CommandBase(obj =>
            {
                var settings = _context.Settings;
                // You must have the device connected to activate. But, we will always need to be able
                // to take the device offline at activate time so we turn off the device switch exception with 
                // the "ConfirmDeviceSwitch" method. The settings object is effectively readonly at 
                // this point so
                var mailType = settings.Type;
                // The type is cleared and then restored, the same pattern the enable page uses to
                // force a fresh settings instance.
                settings.Type = MailServerType.None;

                // ServiceManagement:Decouple Settings retrieval and pre-activate
                settings.Type = mailType;

                // ServiceManagement:Retry on BIS Error Page
                // Fix to issue when user clicks TryAgain command on BES Error Page, previously it just tried to establish
                // session. But now we need to go to activate immediately if the cause of error is device conflict
                string action;
                // Only AbleToActivate and DeviceConflict move on; any other status stays on this
                // page and refreshes the message.
                if (settings.EstablishSession(new WindowInteropHelper(WizardWindow).Handle, false, true))
                {
                    switch (settings.SessionStatus)
                    {
                        case IntegrationSessionStatus.AbleToActivate:
                            action = "Activate";
                            break;
                        case IntegrationSessionStatus.DeviceConflict:
                            action = "DeviceConflict";
                            break;
                        default:
                            OnPropertyChanged("SessionError");
                            return;
                    }
                }
                else
                {
                    // EstablishSession returned false, so settings are reset and the user goes
                    // back to choose a mail type.
                    _context.Settings.ResetSettingsAndSessionToNone();
                    action = "TypeOptions";
                }

                WizardWindow.NavigateToAction(action);
            });

            DiscardSettingsCommand = new CommandBase(obj =>
            {
                _context.Settings.ResetSettingsAndSessionToNone();
                WizardWindow.NavigateToAction("SkipIntegration");
            });
        }

        #endregion
    }
}
