/*
 * Migrates a user's translator config XML after an upgrade, using the freshly installed
 * common-files copy. The base class loads both documents in Initialize, reports through
 * IsUpgradeRequired whether work remains, and can save the common-files document over the
 * user-space path. PostUpgradeLtNts4Action first moves the user's Preferences into the
 * common-files document, so the saved template keeps them. Initialize must run before
 * PerformPostUpgradeAction, and errors come back both as return codes and through SyncAPI.Error.
 */
using System;
using System.IO;
using System.Xml;
using iAnywhere.SyncApi.General;

namespace iAnywhere.SyncApi
{
    internal abstract class PostUpgradeXmlConfigBase
    {
        protected string _userSpaceFileName = string.Empty;
        protected XmlDocument _commonFilesTransConfig = new XmlDocument();
        protected XmlDocument _userSpaceTransConfig = new XmlDocument();
        /// <summary>
        /// Starts true and is only ever cleared: when the translator is absent, or when the user
        /// file already has the newer structure.
        /// </summary>
        protected bool _isUpgradeRequired = true;

        protected PostUpgradeXmlConfigBase()
        {
        }

        internal bool IsUpgradeRequired
        {
            get { return _isUpgradeRequired; }
        }

        /// <summary>
        /// Returns 0 on success, including when the common-files directory is missing. Any other
        /// load failure sets an ERR_ConfigurationUpgrade API error and returns its code; a failure
        /// on the first file leaves the user-space document unloaded.
        /// </summary>
        internal int Initialize(string commonFilesFileName, string userSpaceFileName)
        {
            _userSpaceFileName = userSpaceFileName;

            try {
                _commonFilesTransConfig.Load(commonFilesFileName);
            }
            catch (DirectoryNotFoundException de) {
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull,
                                                "PostUpgradeXmlConfigBase.Initialize: Translator not installed. {0}",
                                                commonFilesFileName);
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull,
                                                "PostUpgradeXmlConfigBase.Initialize: Exception: {0}",
                                                de.Message);
                // A missing directory is read as the translator not being installed, so the
                // upgrade is skipped rather than reported as an error.
                _isUpgradeRequired = false;
                return 0;
            }
            catch (Exception e) {
                object[] parms = {commonFilesFileName, e.Message};
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser,
                                                "PostUpgradeXmlConfigBase.Initialize: Required config file({0}) not accessable or invalid - exception {1}.",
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
                                                "PostUpgradeXmlConfigBase.Initialize: Required config file({0}) missing or invalid - exception {1}.",
                                                parms);

                string err = "Required user configuration file missing or invalid.";
                return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ConfigurationUpgrade, err);
            }

            return 0;
        }

        protected int VerifyUserSpaceTransConfigStructureIsPre742()
        {
            // The Settings/ResourceRoot element marks the layout still to be upgraded: if it is
            // present the flag stays set, and if it is absent the file counts as already upgraded.
            // The method always returns 0.
            XmlNode uiNode = _userSpaceTransConfig.SelectSingleNode("/Translator/Settings/ResourceRoot");
            if (uiNode == null) {
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull,
                                                "PostUpgradeXmlConfigBase.Initialize: Config file already upgraded.");
                _isUpgradeRequired = false;
            }
            return 0;
        }

        /// <summary>
        /// Overwrites the user-space file with the common-files document as loaded, replacing the
        /// user's copy. An XmlException is logged and returned as an ERR_ConfigurationUpgrade code;
        /// other exceptions are not caught here.
        /// </summary>
        protected int SaveXmlConfigToUserSpace()
        {
            try {
                _commonFilesTransConfig.Save(_userSpaceFileName);
            }
            catch (XmlException xe) {
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelError,
                                                "PostUpgradeXmlConfigBase.SaveXmlConfigToUserSpace: Error saving {0}.",
                                                _userSpaceFileName);
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelError,
                                                "PostUpgradeXmlConfigBase.SaveXmlConfigToUserSpace: Error XmlException {0}.",
                                                xe.Message);

                string err = "Error saving config file in user space. Please exit and try again.";
                return SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_ConfigurationUpgrade, err);
            }

            SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelError,
                                            "Post upgrade successfully updated {0}.", _userSpaceFileName);

            return 0;
        }
    }

    internal class PostUpgradeLtNts4Action : PostUpgradeXmlConfigBase
    {
        internal PostUpgradeLtNts4Action()
        {
        }

        /// <summary>
        /// This hides rather than overrides the base Initialize, so the structure check below runs
        /// only when the call goes through this type. On a base failure it returns the code now
        /// held by SyncAPI.Error.
        /// </summary>
        internal int Initialize(string commonFilesFileName, string userSpaceFileName)
        {
            if (0 != base.Initialize(commonFilesFileName, userSpaceFileName)) {
                return SyncAPI.Error.Code;
            }

            // The result is ignored because the method always returns 0; its effect is the
            // IsUpgradeRequired flag.
            VerifyUserSpaceTransConfigStructureIsPre742();

            return 0;
        }

        /// <summary>
        /// Deep-imports the user's Preferences element into the common-files document, puts it in
        /// place of that document's own Preferences, then saves the common-files document over the
        /// user-space file. A missing /Translator or /Translator/Preferences in either file throws,
        /// which is logged and returned as error 14005.
        /// </summary>
        public int PerformPostUpgradeAction()
        {
            try {
                XmlNode userSpacePrefsNode = _userSpaceTransConfig.SelectSingleNode("/Translator/Preferences");
                XmlNode newPrefsNode = _commonFilesTransConfig.ImportNode(userSpacePrefsNode, true);
                XmlNode commPrefsNode = _commonFilesTransConfig.SelectSingleNode("/Translator/Preferences");
                XmlNode translatorNode = _commonFilesTransConfig.SelectSingleNode("/Translator");

                translatorNode.ReplaceChild(newPrefsNode, commPrefsNode);
            }
            catch (Exception e) {
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser,
                                                "PostUpgradeLtNts4Action: Error replacing Preferences node in LtNts4 TransConfig.xml.");
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, e.Message);

                string err = "Error replacing Preferences node in LtNts4 TransConfig.xml.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, err);
            }

            try {
                _commonFilesTransConfig.Save(_userSpaceFileName);
            }
            catch (XmlException xe) {
                // A save XmlException is logged and recorded as error 14005 in SyncAPI.Error,
                // while the method still returns 0.
                object[] parms = {xe.Message};
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser,
                                                "PostUpgradeLtNts4Action.UpdateUserSpaceVersion: Error XmlException {0}.",
                                                parms);

                string err = "Error saving config file in user space. Please exit and try again.";
                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, err);
                SyncAPI.Error.SetAPIErrorWithDescription(14005, err);
            }
            return 0;
        }
    }
}
