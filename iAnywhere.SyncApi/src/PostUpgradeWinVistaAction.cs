/*
 * Carries one user setting across an upgrade of the translator config: the shared document becomes
 * the new user-space file, with the user's CalFilename copied into it. The two documents and the
 * user-space file name come from PostUpgradeXmlConfigBase. Initialize must succeed before
 * PerformPostUpgradeAction is called.
 */
using System.Xml;

namespace iAnywhere.SyncApi
{
    class PostUpgradeWinVistaAction : PostUpgradeXmlConfigBase
    {
        /// <summary>
        /// CalFilename value read from the user document; set only inside PerformPostUpgradeAction.
        /// </summary>
        string _calFilename = string.Empty;

        internal PostUpgradeWinVistaAction()
        { }

        internal int Initialize(string commonFilesFileName, string userSpaceFileName)
        {
            // A nonzero base result means an error is already recorded, so its code is passed on
            // instead of setting a new one.
            if (base.Initialize(commonFilesFileName, userSpaceFileName) != 0)
                return SyncAPI.Error.Code;

            // Check xml structure in user space prior to the 7.4.2 config file update
            VerifyUserSpaceTransConfigStructureIsPre742();

            return 0;
        }

        public int PerformPostUpgradeAction()
        {

            // If this node already exists in the user document, the copy is skipped and the shared
            // document is saved without the user's CalFilename.
            XmlNode node = _userSpaceTransConfig.SelectSingleNode("/Translator/Settings/CommonTransTypeAndAttributes/CommonTransTypeNumber");

            // check to see if we have already done an upgrade
            if (node == null)
            {
                node = _userSpaceTransConfig.SelectSingleNode("/Translator/Preferences/CalFilename");
                if (node == null)
                {
                    SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeWinVistaAction.PerformPostUpgradeAction: Migration error - config value CalFilename missing.");
                    string str = "Unexpected config file format. Please contact technical support.";
                    return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ConfigurationUpgrade, str);
                }
                _calFilename = node.InnerText;

                node = _commonFilesTransConfig.SelectSingleNode("/Translator/Preferences/CalFilename");

                if (node == null)
                {
                    SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeWinVistaAction.PerformPostUpgradeAction: Required node missing CalFilename.");
                    string str = "Unexpected config file format. Please contact technical support.";
                    return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ConfigurationUpgrade, str);
                }

                // This one value is all that comes from the user document; everything else in the
                // saved file is the shared content.
                node.InnerText = _calFilename;
            }

            try
            {
                // Writes the shared document to the user-space path, replacing the user's file.
                // Only XmlException is caught here.
                _commonFilesTransConfig.Save(_userSpaceFileName);
            }
            catch (XmlException e)
            {
                object[] args = { e.Message };
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeWinVistaAction.PerformPostUpgradeAction: Error XmlException {0}.", args);
                string str = "Error saving config file in user space. Please exit and try again.";
                return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ConfigurationUpgrade, str);
            }
            return 0;
        }
    }
}
