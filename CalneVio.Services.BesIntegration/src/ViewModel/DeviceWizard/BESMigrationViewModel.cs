/*
 * Runs the wizard step that offers to reuse BES integration settings left from earlier. Both
 * commands choose a next screen and navigate to it. Apply looks for old settings for each
 * available mail-server type. Ignore can delete the old settings and then starts from new
 * settings. When one mail-server type is chosen, both go through ActiveMailSettings, which
 * establishes a session on the shared context's Settings and maps the result to a screen name.
 */
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.BesIntegration.Model;
using CalneVio.Services.Interfaces.BesIntegration;
using CalneVio.Common.View;
using CalneVio.Services.BesIntegration.Resources;
using System.Collections.Generic;
using System.Windows.Interop;

namespace CalneVio.Services.BesIntegration.ViewModel.DeviceWizard
{
    internal class BESMigrationViewModel : NavigationViewModel
    {
        private readonly BesIntegrationWizardData _context;
        /// <summary>
        /// This list is fetched once in the constructor with a false argument, and both commands
        /// consult it.
        /// </summary>
        private IList<MailServerType> _integrationTypes;

        public BESMigrationViewModel(WizardWindow wizardWindow)
            : base(wizardWindow)
        {
            LogService.Logger.Debug("Created BesMigartionViewModel");

            base.Title = Language.EnableBesIntegrationTitle;

            CreateCommands();
            // GetContext returns the context stored in the wizard's data under a fixed key, so
            // every page of this wizard shares the same Manager and Settings.
            _context = BesIntegrationWizardData.GetContext(WizardWindow);
            _integrationTypes = _context.Manager.GetAvailableBesIntegrationTypes(false);

            IsValid = true;
        }

        #region Presentation Members

        public System.Windows.Input.ICommand ApplyCommand { get; private set; }

        public System.Windows.Input.ICommand IgnoreCommand { get; private set; }

        /// <summary>
        /// Only IgnoreSettings reads this flag; when it is true, the old settings are deleted
        /// before navigating.
        /// </summary>
        public bool DiscardOldSettings { get; set; }

        #endregion

        #region Methods

        private void CreateCommands()
        {
            ApplyCommand = new CommandBase(obj =>
            {
                ApplySettings();
            });

            IgnoreCommand = new CommandBase(obj =>
            {
                IgnoreSettings();              
            });
        }

        /// <summary>
        /// A type counts for migration only if it is available and has old settings. For example,
        /// with types {Exchange, Domino} and old settings only for Domino, the code calls
        /// ActiveMailSettings(HostData, Domino).
        /// </summary>
        private void ApplySettings()
        {
            bool exchangeMigration = false;
            bool dominoMigration = false;
            if (_integrationTypes.Contains(MailServerType.Exchange)
                && BesIntegrationSettings.CheckOldSetting(MailServerType.Exchange))
                exchangeMigration = true;

            if (_integrationTypes.Contains(MailServerType.Domino)
                && BesIntegrationSettings.CheckOldSetting(MailServerType.Domino))
                dominoMigration = true;
            string disiredScreen = null;
            // When both types have old settings, the user picks one on ChooseType. When neither
            // has them, the code skips session setup and goes straight to Activate.
            if (exchangeMigration && dominoMigration)
                disiredScreen = "ChooseType";
            else if (exchangeMigration || dominoMigration)
                disiredScreen = ActiveMailSettings(SettingsSource.HostData, exchangeMigration ? MailServerType.Exchange : MailServerType.Domino);
            else
                disiredScreen = "Activate";

            if (!string.IsNullOrEmpty(disiredScreen))
                WizardWindow.NavigateToAction(disiredScreen);
        }

        /// <summary>
        /// Any count other than exactly one goes to ChooseType, including an empty type list.
        /// </summary>
        private void IgnoreSettings()
        {
            if (DiscardOldSettings)
            {
                BesIntegrationSettings.DeleteOldSetting();
            }

            string disiredScreen = null;
            if (_integrationTypes.Count == 1)
                disiredScreen = ActiveMailSettings(SettingsSource.NewSetting, _integrationTypes[0]);
            else
                disiredScreen = "ChooseType";

            if (!string.IsNullOrEmpty(disiredScreen))
                WizardWindow.NavigateToAction(disiredScreen);
        }

        /// <summary>
        /// The type is set to Unknown before the requested type, so the final assignment is always
        /// a change. The session is opened from the given source using the window's native handle.
        /// </summary>
        private string ActiveMailSettings(SettingsSource activationMethod, MailServerType mailServerType)
        {
            string disiredScreen = null;
            var settings = _context.Settings;

            // Finish populating if not already done as part of something else
            settings.Type = MailServerType.Unknown;

            settings.Type = mailServerType;

            if (settings.EstablishSession(new WindowInteropHelper(WizardWindow).Handle, false, true, activationMethod))
            {
                // When EstablishSession returns true, the status picks the screen: NoBesAccount
                // leads to Activate, DeviceConflict leads to DeviceConflict, and any other status
                // leads to IntegrationError.
                switch (settings.SessionStatus)
                {
                    case IntegrationSessionStatus.NoBesAccount:
                        disiredScreen = "Activate";
                        break;
                    case IntegrationSessionStatus.DeviceConflict:
                        disiredScreen = "DeviceConflict";
                        break;
                    default:
                        disiredScreen = "IntegrationError";
                        break;
                }
            }
            else
            {
                // When EstablishSession returns false, the settings and session are reset before
                // the user is sent to TypeOptions.
                _context.Settings.ResetSettingsAndSessionToNone();
                disiredScreen = "TypeOptions";
            }
            return disiredScreen;
        }
        #endregion
    }
}
