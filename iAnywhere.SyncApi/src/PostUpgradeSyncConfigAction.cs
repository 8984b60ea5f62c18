/*
 * Decides whether sync is running for the first time after an upgrade by comparing the four-part
 * product version in the per-user SyncConfig.xml with the one in the engine's shared copy, and can
 * then write the shared version into the user copy. Initialize must run first: it loads both
 * documents, parses the eight version numbers into fields and sets the upgrade flag.
 * UpdateUserSpaceVersion and IsUserSpaceVersionOlderThan work on those loaded values.
 * SaveUserSpaceSyncConfig writes the edited user document back to the path Initialize built.
 * Errors are logged to the sync log and recorded through SyncAPI.Error with code 14005.
 */
using System;
using System.Xml;

namespace iAnywhere.SyncApi
{
    /***
     * This wIndows class handles upgrade actions for any/all version of Sync based on a xml tag diff.
     * The data store is an xml file.
    */
    class PostUpgradeSyncConfigAction
    { // is FirstRunAfterUpgrade
        /// <summary>
        /// Full path of the per-user config, built by Initialize and reused by
        /// SaveUserSpaceSyncConfig as its save target, so a save before Initialize has no file
        /// name.
        /// </summary>
        string _userSpaceFileName;
      
        /// <summary>
        /// The user-space document is the one that gets edited and saved; the common-files document
        /// is only read for its version numbers.
        /// </summary>
        XmlDocument _userSpaceSyncConfig = new XmlDocument();
        XmlDocument _commonFilesSyncConfig = new XmlDocument();

        /// <summary>
        /// User-space version parts, which stay 0 until Initialize parses them;
        /// IsUserSpaceVersionOlderThan reads these fields, not the XML nodes.
        /// </summary>
        int _userSpaceMajor;
        int _userSpaceMinor;
        int _userSpaceSmall;
        int _userSpaceBuild;
        /// <summary>
        /// Dotted forms of each version, built only to fill the log messages in Initialize.
        /// </summary>
        string _userSpaceVersion;

        /// <summary>
        /// Common-files version parts; these are the values UpdateUserSpaceVersion writes into the
        /// user document.
        /// </summary>
        int _commonFilesMajor;
        int _commonFilesMinor;
        int _commonFilesSmall;
        int _commonFilesBuild;
        string _commonFilesVersion;

        /// <summary>
        /// False by default; only Initialize ever sets it, and only to true, so a repeated
        /// Initialize on the same instance never clears it.
        /// </summary>
        bool _isFirstRunAfterUpgrade;
        public PostUpgradeSyncConfigAction()
        {
            
        }
        /// <summary>
        /// Meaningful only after Initialize has returned 0.
        /// </summary>
        public bool IsFirstRunAfterUpgrade
        {
            get { return (_isFirstRunAfterUpgrade); }
        }
        /// <summary>
        /// Returns 0 on success, whether or not an upgrade was detected; a missing node or
        /// non-numeric text returns the SetAPIErrorWithDescription result at once, so every later
        /// field keeps its earlier value.
        /// </summary>
        public int Initialize(string fileEnginePath, string userFolderPath)
        {
            // Both paths are formed by plain concatenation with this leading-backslash suffix, so
            // a folder argument that already ends in a backslash gives a doubled separator.
            string filename = @"\Data\SyncConfig.xml";
            _userSpaceFileName = userFolderPath + filename;

            XmlNode node;

            try
            {
                // XmlDocument.Load throws both for a missing file and for malformed XML; the catch
                // handles both cases the same way.
                _userSpaceSyncConfig.Load(_userSpaceFileName);
            }
            catch (Exception e)
            {
                object[] args = { _userSpaceFileName, e.Message };
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Required config file({0}) missing or invalid - exception: {1}.", args);
                string str = "Required user configuration file missing or invalid.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }            

            // Absolute XPath from the root, so the element must sit exactly under
            // Configuration/Settings; a node elsewhere counts as missing.
            node = _userSpaceSyncConfig.SelectSingleNode("/Configuration/Settings/ProductMajorVersion");

            if (node == null)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error user space missing major.");

                string str = "Corrupt user space xml file(major). Please contact technical support.";

                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            try
            {
                // Convert.ToInt32 throws FormatException for text such as "7a" or empty text, and
                // OverflowException above Int32 range; the catch handles both.
                _userSpaceMajor = Convert.ToInt32(node.InnerText);
            }
            catch (Exception ex)
            {
                // The exception text goes only to the console; the sync log gets a fixed message
                // naming the XPath.
                System.Console.WriteLine(ex.Message);

                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error reading /Configuration/Settings/ProductMajorVersion.");

                string str = "PostUpgradeSyncConfigAction.Initialize error: Input string must be a sequence of digits. Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            node = _userSpaceSyncConfig.SelectSingleNode("/Configuration/Settings/ProductMinorVersion");

            if (node == null)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error user space missing minor.");

                string str = "Corrupt user space xml file(major). Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            try
            {
                _userSpaceMinor = Convert.ToInt32(node.InnerText);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);

                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error reading /Configuration/Settings/ProductMinorVersion.");

                string str = "PostUpgradeSyncConfigAction.Initialize error: Input string must be a sequence of digits. Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            node = _userSpaceSyncConfig.SelectSingleNode("/Configuration/Settings/ProductSmallVersion");

            if (node == null)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error user space missing small.");

                string str = "Corrupt user space xml file(major). Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            try
            {
                _userSpaceSmall = Convert.ToInt32(node.InnerText);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);

                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error reading /Configuration/Settings/ProductSmallVersion.");

                string str = "PostUpgradeSyncConfigAction.Initialize error: Input string must be a sequence of digits. Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            node = _userSpaceSyncConfig.SelectSingleNode("/Configuration/Settings/ProductBuildNumber");

            if (node == null)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error user space missing build.");

                string str = "Corrupt user space xml file(major). Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            try
            {
                _userSpaceBuild = Convert.ToInt32(node.InnerText);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);

                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error reading /Configuration/Settings/ProductBuildNumber.");

                string str = "PostUpgradeSyncConfigAction.Initialize error: Input string must be a sequence of digits. Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }



            // The shared copy sits under the engine path with the same relative name as the user
            // copy.
            string fileName = fileEnginePath + filename;

            try
            {
                _commonFilesSyncConfig.Load(fileName);
            }
            catch (Exception ex)
            {
                object[] args = { fileName, ex.Message };
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Required config file({0}) missing or invalid - exception {1}.", args);
                string str = "Required configuration file missing or invalid.";
                SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            // The same node-and-parse checks now run against the common-files document, filling
            // the _commonFiles fields.
            node = _commonFilesSyncConfig.SelectSingleNode("/Configuration/Settings/ProductMajorVersion");

            if (node == null)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error common files missing major.");

                string str = "Corrupt user space xml file(major). Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            try
            {
                _commonFilesMajor = Convert.ToInt32(node.InnerText);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);

                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error reading /Configuration/Settings/ProductMajorVersion.");

                string str = "PostUpgradeSyncConfigAction.Initialize error: Input string must be a sequence of digits. Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            node = _commonFilesSyncConfig.SelectSingleNode("/Configuration/Settings/ProductMinorVersion");

            if (node == null)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error common files missing minor.");

                string str = "Corrupt user space xml file(major). Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            try
            {
                _commonFilesMinor = Convert.ToInt32(node.InnerText);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);

                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error reading /Configuration/Settings/ProductMinorVersion.");

                string str = "PostUpgradeSyncConfigAction.Initialize error: Input string must be a sequence of digits. Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            node = _commonFilesSyncConfig.SelectSingleNode("/Configuration/Settings/ProductSmallVersion");

            if (node == null)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error common files missing small.");

                string str = "Corrupt user space xml file(major). Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            try
            {
                _commonFilesSmall = Convert.ToInt32(node.InnerText);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);

                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error reading /Configuration/Settings/ProductSmallVersion.");

                string str = "PostUpgradeSyncConfigAction.Initialize error: Input string must be a sequence of digits. Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            node = _commonFilesSyncConfig.SelectSingleNode("/Configuration/Settings/ProductBuildNumber");

            if (node == null)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error common files missing build.");

                string str = "Corrupt user space xml file(major). Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            try
            {
                _commonFilesBuild = Convert.ToInt32(node.InnerText);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);

                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: Error reading /Configuration/Settings/ProductBuildNumber.");

                string str = "PostUpgradeSyncConfigAction.Initialize error: Input string must be a sequence of digits. Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }


            _userSpaceVersion = _userSpaceMajor + "." + _userSpaceMinor + "." + _userSpaceSmall + "." + _userSpaceBuild;
            _commonFilesVersion = _commonFilesMajor + "." + _commonFilesMinor + "." + _commonFilesSmall + "." + _commonFilesBuild;

            object[] versionArgs = { _userSpaceVersion, _commonFilesVersion };

            if (_userSpaceMajor < _commonFilesMajor)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.Initialize: User space major({0}) preceeds common files({1}).", versionArgs);
                this._isFirstRunAfterUpgrade = true;
                return 0;
            }

            if (_userSpaceMinor < _commonFilesMinor)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "SyncObject.IsFirstRunAfterUpgrade: User space minor({0}) preceeds common files({1}).", versionArgs);
                this._isFirstRunAfterUpgrade = true;
                return 0;
            }

            if (_userSpaceSmall < _commonFilesSmall)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "SyncObject.IsFirstRunAfterUpgrade: User space small({0}) preceeds common files({1}).", versionArgs);
                this._isFirstRunAfterUpgrade = true;
                return 0;
            }

            if (_userSpaceBuild < _commonFilesBuild)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "SyncObject.IsFirstRunAfterUpgrade: User space build({0}) preceeds common files({1}).", versionArgs);
                this._isFirstRunAfterUpgrade = true;
                return 0;
            }


            // Reached when no part is lower, such as with identical versions; the flag keeps its
            // earlier value.
            return 0;
        }

        /// <summary>
        /// Compares the user version to the given one part by part, and a lower part counts only
        /// when all earlier parts are equal; the build number is ignored. User 7.4.2 against (7, 5,
        /// 0) gives true because 4 &lt; 5. Against (7, 4, 2) it gives false, since equal is not
        /// older, and against (6, 9, 9) also false.
        /// </summary>
        public bool IsUserSpaceVersionOlderThan(int major, int minor, int small)
        {
            if (_userSpaceMajor < major)
            {
                return true;
            }
            else if (_userSpaceMajor == major && _userSpaceMinor < minor)
            {
                return true;
            }
            else if (_userSpaceMajor == major && _userSpaceMinor == minor && _userSpaceSmall < small)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the common-files version into the four user-space XML nodes, in memory only. The
        /// change reaches disk only through SaveUserSpaceSyncConfig, and the _userSpace fields stay
        /// unchanged. If a later node is missing, the earlier nodes have already been overwritten.
        /// </summary>
        public int UpdateUserSpaceVersion()
        {
            XmlNode node = _userSpaceSyncConfig.SelectSingleNode("/Configuration/Settings/ProductMajorVersion");

            if (node == null)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.UpdateUserSpaceVersion: Error missing major.");

                string str = "Corrupt user space xml file(major). Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }
            else
            {
                // Convert.ToString on an int gives plain decimal digits, which Initialize's
                // Convert.ToInt32 parses back.
                node.InnerText = Convert.ToString(_commonFilesMajor);
            }

            node = _userSpaceSyncConfig.SelectSingleNode("/Configuration/Settings/ProductMinorVersion");

            if (node == null)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.UpdateUserSpaceVersion: Error missing minor.");

                string str = "Corrupt user space xml file(minor). Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            // Unlike the major node, the writes from here on sit after the null check instead of
            // in an else branch, with the same effect because each null case returns.
            node.InnerText = Convert.ToString(_commonFilesMinor);

            node = _userSpaceSyncConfig.SelectSingleNode("/Configuration/Settings/ProductSmallVersion");

            if (node == null)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.UpdateUserSpaceVersion: Error missing small.");

                string str = "Corrupt user space xml file(small). Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            node.InnerText = Convert.ToString(_commonFilesSmall);

            node = _userSpaceSyncConfig.SelectSingleNode("/Configuration/Settings/ProductBuildNumber");

            if (node == null)
            {
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.UpdateUserSpaceVersion: Error missing build.");

                string str = "Corrupt user space xml file(build). Please contact technical support.";
                return SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }

            node.InnerText = Convert.ToString(_commonFilesBuild);

            return 0;
        }

        /// <summary>
        /// Overwrites the file at the Initialize path with the current user document, including any
        /// UpdateUserSpaceVersion edits. Only XmlException is caught, so file-access exceptions
        /// reach the caller. The method returns 0 on both paths, so a caught failure shows only
        /// through SyncAPI.Error.
        /// </summary>
        public int SaveUserSpaceSyncConfig()
        {
            try
            {
                _userSpaceSyncConfig.Save(_userSpaceFileName);
            }
            catch (XmlException e)
            {
                object[] args = { e.Message };
                SyncObject.Instance.SyncLog.Log(General.SyncLog.SyncLogLevel.LogLevelUser, "PostUpgradeSyncConfigAction.SaveUserSpaceSyncConfig: Error XmlException {0}.", args);
                string str = "Error saving config file in user space. Please exit and try again.";
                SyncAPI.Error.SetAPIErrorWithDescription(14005, str);
            }
            return 0;
        }
    }
}
