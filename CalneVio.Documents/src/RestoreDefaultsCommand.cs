/*
 * Resets a group of Documents user settings to false, choosing the group from the
 * ResetToDefaultSection value passed as the command argument.
 */
using CalneVio.Common;
using CalneVio.Common.Configuration;
using CalneVio.Documents.Configuration;

namespace CalneVio.Documents
{
    public class RestoreDefaultsCommand : CommandBase
    {
        /// <summary>
        /// The second delegate accepts only ResetToDefaultSection arguments, and the unchecked cast
        /// in RestoreDefaults depends on that.
        /// </summary>
        public RestoreDefaultsCommand()
            : base(RestoreDefaults, arg => arg is ResetToDefaultSection) { }

        private static void RestoreDefaults(object resetToDefaultSection)
        {
            ResetToDefaultSection restorableSection = (ResetToDefaultSection)resetToDefaultSection;
            // Section values other than the two handled here do nothing.
            switch (restorableSection)
            {
                case ResetToDefaultSection.ResetGeneralOptions:
                    // DocumentsFeatureController reads this flag only in its constructor, so an
                    // instance that already exists keeps its cached value after a reset.
                    SimpleConfiguration.CommitSetting<bool>(DocumentsApplication.Resolver, DocumentsConfiguration.DocumentsSection, Services.Configuration.ConfigurationLevel.User, DocumentsConfiguration.IsDocumentsFeatureEnabled, false);
                    SimpleConfiguration.CommitSetting<bool>(DocumentsApplication.Resolver, DocumentsConfiguration.DocumentsSection, Services.Configuration.ConfigurationLevel.User, DocumentsConfiguration.DontShowDocumentSplash, false);
                    break;
                case ResetToDefaultSection.ResetConfirmationMessageOptions:
                    SimpleConfiguration.CommitSetting<bool>(DocumentsApplication.Resolver, DocumentsConfiguration.DocumentsSection, Services.Configuration.ConfigurationLevel.User, DocumentsConfiguration.DontShowFileTransferCompleteDialog, false);
                    break;
            }
        }
    }
}
