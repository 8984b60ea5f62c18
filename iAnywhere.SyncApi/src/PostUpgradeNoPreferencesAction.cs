/*
 * Upgrades a user-space config by replacing it wholesale with the installed common-files copy.
 * Initialize loads both files and checks their structure, then PerformPostUpgradeAction saves
 * through the base class and keeps nothing from the user's file.
 */
namespace iAnywhere.SyncApi
{
    internal class PostUpgradeNoPreferencesAction : PostUpgradeXmlConfigBase
    {
        internal PostUpgradeNoPreferencesAction()
        {
        }

        internal int Initialize(string commonFilesFileName, string userSpaceFileName)
        {
            if (0 != base.Initialize(commonFilesFileName, userSpaceFileName)) {
                return SyncAPI.Error.Code;
            }

            VerifyUserSpaceTransConfigStructureIsPre742();

            return 0;
        }

        internal int PerformPostUpgradeAction()
        {
            return SaveXmlConfigToUserSpace();
        }
    }
}
