/*
 * Maps a sync endpoint to its account-settings view model and to its settings validator, and
 * checks Outlook setups against the profiles that really exist. The selector's switches cover four
 * endpoints for view models and only the Outlook translator for validators. Any other endpoint
 * throws NotSupportedException. The Outlook validator reports failure through its two ref strings,
 * which it fills with localized headline and description text.
 */
using System.Linq;
using CalneVio.DataSync.Organizer.ViewModel.AccountSettings;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class OutlookAccountSettingsValidator : ISettingsValidator
    {
        /// <summary>
        /// On success, errorMessage and errorDetails are left untouched, so callers see whatever
        /// values they passed in.
        /// </summary>
        public bool Validate(SynchEngine engine, IAdvancedSynchConfiguration config, ref string errorMessage, ref string errorDetails)
        {
            if (!ValidateOutlookProfile(engine, config))
            {
                errorMessage = Resources.Language.OutlookProfileErrorHeadline;
                errorDetails = Resources.Language.OutlookProfileErrorDescription;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fails when no profile is selected, or when the name matches none of the profiles
        /// OutlookUtility returns for the engine. The match ignores case, so "Work" matches "work".
        /// </summary>
        private static bool ValidateOutlookProfile(SynchEngine engine, IAdvancedSynchConfiguration config)
        {
            var outlookSettings = config.GetTranslatorSettingsData() as OutlookSettings;

            if (string.IsNullOrEmpty(outlookSettings.SelectedOutlookProfile))
            {
                return false;
            }

            // Ensure the selected profile actually exists 
            // (a deleted profile may no longer exist and should never succeed a sync setup validation)
            var availableProfiles = OutlookUtility.GetOutlookProfiles(engine);
            return availableProfiles.Any(x => string.Compare(x, outlookSettings.SelectedOutlookProfile, true) == 0);
        }
    }

    public static class SettingsViewModelSelector
    {
        public static AccountSettingsViewModel GetAccountSettingsViewModel(Endpoint endpoint, string outlookProfile)
        {
            switch (endpoint)
            {
                case Endpoint.LotusNotesTranslator:
                    return new LotusNotesAccountSettingViewModel();
                case Endpoint.OutlookTranslator:
                    // Only the Outlook view model receives the profile name. The other endpoints
                    // do not use the outlookProfile argument.
                    return new OutlookAccountSettingViewModel(outlookProfile);
                case Endpoint.NewWindowsTranslator:
                    return new WinNativeAccountSettingViewModel();
                case Endpoint.OutlookExpressTranslator:
                    return new OutlookExpressAccountSettingViewModel();
            }
            throw new System.NotSupportedException();
        }

        public static ISettingsValidator GetValidator(Endpoint endpoint)
        {
            switch (endpoint)
            {
                case Endpoint.OutlookTranslator:
                    return new OutlookAccountSettingsValidator();
            }
            throw new System.NotSupportedException();
        }
    }
}
