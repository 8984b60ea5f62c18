/*
 * Copies an Outlook profile name, captured when the view model is built, into the Outlook
 * translator settings of a sync configuration when ApplyDefaultSettings runs.
 */
using Torrora.Common.Utilities;

namespace CalneVio.DataSync.Organizer.ViewModel.AccountSettings
{
    /// <summary>
    /// Outlook translator settings. Populates outlook specific configurations
    /// </summary>
    internal class OutlookAccountSettingViewModel : AccountSettingsViewModel
    {
        private string _outlookProfile;

        public OutlookAccountSettingViewModel(string outlookProfile)
        {
            _outlookProfile = outlookProfile;
        }

        public override void ApplyDefaultSettings(PiSynchFacade.IAdvancedSynchConfiguration config)
        {
            // If the translator settings are not OutlookSettings, the cast gives null, and the
            // assertion below checks for that.
            var settings = config.GetTranslatorSettingsData() as OutlookSettings;
            Validate.AssertNotNull(settings);

            settings.SetOutlookProfile(_outlookProfile);
        }
    }
}
