/*
 * Upgrades a user-space translator config by refreshing only its Settings element from the
 * installed common-files config, keeping the rest of the user's file. It repeats
 * PostUpgradeXmlConfigBase's loading and structure check on its own fields instead of deriving
 * from it. It edits and saves the user-space document rather than the common-files one. Initialize
 * must run first; IsUpgradeRequired then tells the caller whether
 * PerformNonstandardPostUpgradeAction has anything to do.
 */
using System;
using System.IO;
using System.Xml;
using iAnywhere.SyncApi.General;

namespace iAnywhere.SyncApi
{
    internal class PostUpgradeTorroraBBAction
    {
        private string _userSpaceFileName;
        private XmlDocument _userSpaceTransConfig = new XmlDocument();
        private XmlDocument _commonFilesTransConfig = new XmlDocument();
        /// <summary>
        /// Starts true and is cleared when the translator directory is missing or when the user
        /// file already lacks ResourceRoot.
        /// </summary>
        private bool _isUpgradeRequired = true;

        internal PostUpgradeTorroraBBAction()
        {
        }

        internal bool IsUpgradeRequired
        {
            get { return _isUpgradeRequired; }
        }

        /// <summary>
        /// Returns 0 on success, or when the common-files directory is missing, which counts as no
        /// translator and no upgrade. Other load failures set ERR_ConfigurationUpgrade and return
        /// its code. The structure check runs only after both loads succeed.
        /// </summary>
        internal int Initialize(string commonFilesFileName, string userSpaceFileName)
        {
            _userSpaceFileName = userSpaceFileName;

            try {
                _commonFilesTransConfig.Load(commonFilesFileName);
            }
            catch (DirectoryNotFoundException de) {
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull,
                                                "PostUpgradeTorroraBBAction.Initialize: Translator not installed. {0}",
                                                commonFilesFileName);
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull,
                                                "PostUpgradeTorroraBBAction.Initialize: Exception: {0}",
                                                de.Message);
                _isUpgradeRequired = false;
                return 0;
            }
            catch (Exception e) {
                object[] parms = {commonFilesFileName, e.Message};
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser,
                                                "PostUpgradeTorroraBBAction.Initialize: Required config file({0}) not accessable or invalid - exception {1}.",
                                                parms);

                string err = "Required configuration file missing or invalid.";
                return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ConfigurationUpgrade, err);
            }

            try {
                _userSpaceTransConfig.Load(_userSpaceFileName);
            }
            catch (Exception e) {
                object[] parms = {_userSpaceFileName, e.Message};
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser,
                                                "PostUpgradeTorroraBBAction.Initialize: Required config file({0}) missing or invalid - exception {1}.",
                                                parms);

                string err = "Required user configuration file missing or invalid.";
                return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ConfigurationUpgrade, err);
            }

            VerifyUserSpaceTransConfigStructureIsPre742();

            return 0;
        }

        private void VerifyUserSpaceTransConfigStructureIsPre742()
        {
            // ResourceRoot under Settings marks the layout that still needs upgrading; when it is
            // absent, the file counts as already upgraded.
            XmlNode uiNode = _userSpaceTransConfig.SelectSingleNode("/Translator/Settings/ResourceRoot");
            if (uiNode == null) {
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull,
                                                "PostUpgradeTorroraBBAction.VerifyUserSpaceTransConfigStructureIsPre742: Config file already upgraded.");
                _isUpgradeRequired = false;
            }
        }

        /// <summary>
        /// Imports a deep copy of the common-files Settings into the user-space document and swaps
        /// it in for the user's Settings, so the user's other elements survive unchanged. A missing
        /// Settings or Translator element in either file throws; the exception is logged and
        /// returned as error 14005.
        /// </summary>
        public int PerformNonstandardPostUpgradeAction()
        {
            try {
                XmlNode commFilesSettingsNode =
                    _commonFilesTransConfig.SelectSingleNode("/Translator/Settings");
                // The copy must belong to the user-space document, because ReplaceChild only
                // accepts a node owned by the same document as the parent.
                XmlNode newSettingsNode = _userSpaceTransConfig.ImportNode(commFilesSettingsNode, true);
                XmlNode userSpaceSettingsNode = _userSpaceTransConfig.SelectSingleNode("/Translator/Settings");
                XmlNode translatorNode = _userSpaceTransConfig.SelectSingleNode("/Translator");

                translatorNode.ReplaceChild(newSettingsNode, userSpaceSettingsNode);
            }
            catch (Exception e) {
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser,
                                                "PostUpgradeTorroraBBAction.UpdateUserSpaceVersion: Error replacing Settings node in TorroraBB TransConfig.xml.");
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, e.Message);

                string err = "Error replacing Settings node in TorroraBB TransConfig.xml.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, err);
            }

            try {
                // Saving rewrites the whole user-space file in place. An XmlException here sets
                // error 14005 in SyncAPI.Error, but the method still returns 0.
                _userSpaceTransConfig.Save(_userSpaceFileName);
            }
            catch (XmlException xe) {
                object[] parms = {xe.Message};
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser,
                                                "PostUpgradeTorroraBBAction.UpdateUserSpaceVersion: Error XmlException {0}.",
                                                parms);

                string err = "Error saving config file in user space. Please exit and try again.";
                SyncAPI.Error.SetAPIErrorWithDescription(14005, err);
            }
            return 0;
        }
    }
}
