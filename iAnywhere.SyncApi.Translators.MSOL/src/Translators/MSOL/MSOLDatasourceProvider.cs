/*
 * Exposes the Outlook data source settings of one contract and application: the chosen Outlook
 * profile, the folder list and the folder selection. Folder data arrives as XML from the
 * configuration layer through GetAvailableDataSources. That method also fills the cached selected,
 * default and additional folders that the lazy properties read. Changing folders takes two steps:
 * ValidateSelectedFolders sends the selection and sets a flag, and SaveSelectedFolders refuses to
 * run until that flag is set. Changing the profile rewrites the contract's sub-selection, forces a
 * full sync and resets Outlook access.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using iAnywhere.SyncApi.Configuration;
using iAnywhere.SyncApi.DataSources;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.Translators.MSOL.Internal;

namespace iAnywhere.SyncApi.Translators.MSOL
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MSOLDatasourceProvider : DatasourceProvider
    {
        #region Private Data Objects
        private MSOLContractProvider _msolContractProvider;
        /// <summary>
        /// Configuration access for this profile, contract and app under the "MSOL" short name.
        /// Folder queries, string lookups and saves all go through it.
        /// </summary>
        private ConfigDataSourceInfo _configDataSourceInfo = null;

        /// <summary>
        /// Cached profile name. When it is null or empty, the name is read again from the
        /// "SelectedOLProfile" setting.
        /// </summary>
        private string _selectedOutlookProfile = null;

        /// <summary>
        /// These three folder caches stay null until GetAvailableDataSources runs with an empty
        /// parent folder.
        /// </summary>
        private OLFolder _defaultFolder = null;
        private OLFolder _selectedFolder = null;
        private List<OLFolder> _additionalFolders = null;
        /// <summary>
        /// Set by ValidateSelectedFolders and required by SaveSelectedFolders. A successful save
        /// leaves it set.
        /// </summary>
        private Boolean _foldersValidated = false;
        #endregion

        #region Constructors
        public MSOLDatasourceProvider(Int32 profileId, Int32 contractId, Int32 appId)
            : base(profileId, contractId, appId)
        {
            // Creates its own contract provider, which in turn creates the profile provider that
            // OutlookProfiles reads through.
            _msolContractProvider = new MSOLContractProvider(profileId, contractId);
            _configDataSourceInfo = SyncObject.Instance.GetSyncObjectConfigDataSourceInfo(profileId, 
                contractId, appId, TransConsts.TranslatorShortName);
        }

        /// <summary>Older provider shape: the datasource provider below a given contract provider.</summary>
        public MSOLDatasourceProvider(MSOLContractProvider contractProvider, Int32 profileId, Int32 contractId, Int32 appId)
            : base(profileId, contractId, appId)
        {
            // The given provider is also stored in the base _contract field.
            _contract = _msolContractProvider = contractProvider;
            _configDataSourceInfo = SyncObject.Instance.GetSyncObjectConfigDataSourceInfo(profileId,
                contractId, appId, TransConsts.TranslatorShortName);
        }
        #endregion

        /// <summary>The Outlook profiles on this computer (from the general provider).</summary>
        public List<String> OutlookProfiles
        {
            // Each read asks the configuration layer again and returns a new list.
            get { return _msolContractProvider.ProfileProvider.GeneralProvider.GetOutlookProfiles(); }
        }

        public String GetDefaultOutlookProfile()
        {
            return _msolContractProvider.ProfileProvider.GeneralProvider.GetDefaultOutlookProfile();
        }

        public MSOLContractProvider ContractProvider
        {
            get { return _msolContractProvider; }
        }

        public OLFolder SelectedFolder
        {
            get 
            {
                // A null cache triggers a full folder query. If the reply has no SelectedFolder
                // element, the cache stays null and the next read queries again.
                if (null == _selectedFolder)
                    PopulateFolderProperties();

                return _selectedFolder;
            }
            private set { _selectedFolder = value; }
        }

        public OLFolder DefaultFolder
        {
            get 
            {
                if (null == _defaultFolder)
                    PopulateFolderProperties();

                return _defaultFolder; 
            }
            private set { _defaultFolder = value; }
        }

        public List<OLFolder> RootFolders
        {
            get
            {
                // An empty parent id asks for the top-level folders. As a side effect it also
                // refreshes the selected, default and additional folder caches.
                return GetAvailableDataSources(string.Empty);
            }
        }

        public List<OLFolder> AdditionalFolders
        {
            get 
            { 
                // Unlike the other two caches, this one is always non-null after the query,
                // because GetAvailableDataSources replaces it with an empty list before asking the
                // configuration layer.
                if (null == _additionalFolders)
                    PopulateFolderProperties();

                return _additionalFolders; 
            }
            private set { _additionalFolders = value; }
        }

        public string DatastoreDisplayName
        {
            get 
            { 
                // Looked up by string id 16385 in the data source configuration, without any
                // folder query.
                return _configDataSourceInfo.GetStringValue(AvailableDataInternal.OL_TRANSLATOR_STRING_ID_DATASTOREDISPLAYSTRING); 
            }
        }

        public string SelectedOutlookProfile
        {
            get
            {
                // The "SelectedOLProfile" setting is consulted only while nothing is cached, so an
                // empty stored value means every read asks again.
                if (String.IsNullOrEmpty(_selectedOutlookProfile))
                    _configDataSourceInfo.GetConfigInfo("SelectedOLProfile", ref _selectedOutlookProfile);

                return _selectedOutlookProfile;
            }
            private set { _selectedOutlookProfile = value; }
        }

        public string InboxDatastoreDisplayName
        {
            get
            {
                return _configDataSourceInfo.GetStringValue(AvailableDataInternal.OL_TRANSLATOR_STRING_ID_MAILINBOXNAME);
            }

        }

        public string SentItemsDatastoreDisplayName
        {
            get
            {
                return _configDataSourceInfo.GetStringValue(AvailableDataInternal.OL_TRANSLATOR_STRING_ID_MAILSENTITEMSNAME);
            }
        }

        public string DraftsDatastoreDisplayName
        {
            get
            {
                return _configDataSourceInfo.GetStringValue(AvailableDataInternal.OL_TRANSLATOR_STRING_ID_MAILDRAFTSNAME);
            }
        }

        public string InboxDatastoreId
        {
            get
            {
                // Reading SelectedFolder may run the folder query. When there is no selected
                // folder, the id is an empty string and no configuration lookup is made.
                OLFolder selectedFolder = this.SelectedFolder;
                if (null == selectedFolder)
                    return string.Empty;

                return _configDataSourceInfo.GetStringValue(AvailableDataInternal.OL_TRANSLATOR_STRING_ID_MAILINBOXID);
            }
        }

        public string SentItemsDatastoreId
        {
            get
            {
                // Follows the same rule as InboxDatastoreId, using string id 6.
                OLFolder selectedFolder = this.SelectedFolder;
                if (null == selectedFolder)
                    return string.Empty;

                return _configDataSourceInfo.GetStringValue(AvailableDataInternal.OL_TRANSLATOR_STRING_ID_MAILSENTITEMSID);
            }
        }

        public string DraftsDatastoreId
        {
            get
            {
                // Follows the same rule, using string id 8.
                OLFolder selectedFolder = this.SelectedFolder;
                if (null == selectedFolder)
                    return string.Empty;

                return _configDataSourceInfo.GetStringValue(AvailableDataInternal.OL_TRANSLATOR_STRING_ID_MAILDRAFTSID);
            }
        }

        public List<OLFolder> GetAvailableDataSources(string selector)
        {
            // No parent folder means the top-level query, which also refreshes the folder caches.
            return GetAvailableDataSources(selector, string.Empty);
        }

        public List<OLFolder> GetAvailableDataSources(string selector, string parentFolder)
        {
            SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_VERBOSE,
                                 "MSOL : MSOLDatasourceProvider : Enter GetAvailableDataSources");

            List<OLFolder> submittedFolders = new List<OLFolder>();
            string outParam;

            if (String.IsNullOrEmpty(parentFolder))
            {
                // Top-level request with an empty FolderId and SubFolders set to True.
                outParam = "<Parameters><FolderId></FolderId><WinHandle></WinHandle><SubFolders>True</SubFolders></Parameters>";
                this.AdditionalFolders = new List<OLFolder>(); // Reset the list to handle the case where no folders are returned.
            }
            else
            {
                // The parent id is inserted as given: a parent "P" yields <FolderId>P</FolderId>,
                // still with SubFolders True.
                outParam = String.Format("<Parameters><FolderId>{0}</FolderId><WinHandle></WinHandle><SubFolders>True</SubFolders></Parameters>",
                    parentFolder);
            }
            // outParam carries the request in and the reply XML out. Any nonzero status returns an
            // empty list; apart from the additional-folders reset, the caches stay as they were.
            if (_configDataSourceInfo.GetConfigInfo(selector, ref outParam) != 0)
                return submittedFolders;

            XmlDocument XmlResult = new XmlDocument();
            // A null resolver keeps LoadXml from fetching any external DTD or entity the reply
            // references. Malformed XML still throws.
            XmlResult.XmlResolver = null;
            XmlResult.LoadXml(outParam);

            // Selected, default and additional folders are read only from the top-level reply. A
            // child query returns just its Folder elements.
            if (String.IsNullOrEmpty(parentFolder))
            {
                XmlNode eleDefaultFolder = XmlResult.SelectSingleNode("/FolderList/SelectedFolder");
                if (eleDefaultFolder != null)
                    this.SelectedFolder = new OLFolder(eleDefaultFolder);

                eleDefaultFolder = XmlResult.SelectSingleNode("/FolderList/DefaultFolder");
                if (eleDefaultFolder != null)
                    this.DefaultFolder = new OLFolder(eleDefaultFolder);

                XmlNodeList xmlNodeList = XmlResult.SelectNodes("/FolderList/AdditionalSyncFolder");
                foreach (XmlNode xmlFolder in xmlNodeList)
                {
                    this.AdditionalFolders.Add(new OLFolder(xmlFolder));
                }
            }

            // Each /FolderList/Folder element becomes one OLFolder, in reply order. OLFolder
            // throws if a required child element is missing.
            XmlNodeList xmlFolderList = XmlResult.SelectNodes("/FolderList/Folder");
            foreach (XmlNode xmlFolder in xmlFolderList)
            {
                submittedFolders.Add(new OLFolder(xmlFolder));
            }

            return submittedFolders;
        }

        /// <summary>
        /// Returns -1 for a null primary folder without contacting configuration. Otherwise it
        /// returns the status of the "ValidateFolder" call, where 0 marks the selection as
        /// validated for SaveSelectedFolders.
        /// </summary>
        public Int32 ValidateSelectedFolders(OLFolder primaryFolder, Boolean includeSubfolders, OLFolder[] additionalFolders)
        {
            SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_VERBOSE,
                                 "MSOL : MSOLDatasourceProvider : Enter ValidateSelectedFolders");

            if (null == primaryFolder)
                return -1;

            Int32 statusCode = 0;
            String outParams = null;
            String inParams = BuildConfigString(primaryFolder, includeSubfolders, additionalFolders);

            _configDataSourceInfo.ValidateConfigInfo("ValidateFolder", ref inParams, out statusCode, out outParams);

            // Any failure clears the flag, so a save after a failed validation is refused even if
            // an earlier validation succeeded.
            if (statusCode != 0)
            {
                _foldersValidated = false;
                return statusCode;
            }

            _foldersValidated = true;
            return statusCode;
        }

        public Int32 SaveSelectedFolders()
        {
            SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_VERBOSE,
                                 "MSOL : MSOLDatasourceProvider : Enter SaveSelectedFolders");

            // Records ERR_NoValidatedFolders as the API error and returns the same code.
            if (false == _foldersValidated)
            {
                SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_NoValidatedFolders, "No Folders have been validated, call ValidateSelectedFolders.");
                return ErrorID.ERR_NoValidatedFolders;
            }

            Int32 statusCode = 0;
            String outParams = null;
            // The empty selector saves whatever the last validation sent. A failure is traced with
            // the returned text, and its status is returned.
            _configDataSourceInfo.SaveValidatedConfigInfo(string.Empty, out statusCode, out outParams);

            if (statusCode != 0)
            {
                Trace.WriteLine("MSOLDatasourceProvider:SaveFolderSelections - SaveValidatedConfigInfo failed with error: " + outParams);
            }

            return statusCode;
        }

        /// <summary>
        /// Does nothing when the name equals the current one, which may first be read from
        /// configuration. Otherwise the name goes to the contract's default side when the global
        /// default translator type is 302, and to the other side if not.
        /// </summary>
        public void SetSelectedOutlookProfile(String newOutlookProfileName)
        {
            String oldOutlookProfileName = this.SelectedOutlookProfile;
            if (oldOutlookProfileName != newOutlookProfileName)
            {
                Contract contract = SyncAPI.ActiveProfile.GetContractById(ContractId);
                if (MSOLGeneralProvider.TranslatorType == SyncAPI.GlobalProvider.DefaultTranslatorType)
                {
                    contract.DefaultSubSelection = newOutlookProfileName;
                }
                else
                {
                    contract.OtherSubSelection = newOutlookProfileName;
                }
                // The contract is saved and Outlook access is reset before the cached name is
                // updated, so an exception in these steps leaves the old name cached.
                contract.ForceFullSync();
                contract.Save();
                ResetOLAccessUpdateProfile();
                this.SelectedOutlookProfile = newOutlookProfileName;
            }
        }

        /// <summary>
        /// Both sub-selection getters reload the contract from the active profile on each call.
        /// </summary>
        public String GetDefaultSubSelection()
        {
            Contract contract = SyncAPI.ActiveProfile.GetContractById(ContractId);
            return contract.DefaultSubSelection;
        }

        public String GetOtherSubSelection()
        {
            Contract contract = SyncAPI.ActiveProfile.GetContractById(ContractId);
            return contract.OtherSubSelection;
        }

        /// <summary>
        /// Runs the top-level query only for its effect on the caches; the returned folder list is
        /// discarded.
        /// </summary>
        private void PopulateFolderProperties()
        {
            GetAvailableDataSources(String.Empty);
        }

        /// <summary>
        /// Sends the "ResetOLAccess" selector through SaveValidatedConfigInfo, independent of the
        /// folder validation flag. A failure is only traced and its status returned.
        /// </summary>
        private Int32 ResetOLAccessUpdateProfile()
        {
            SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_VERBOSE,"MSOLDatasourceProvider:ResetOLAccessUpdateProfile");
   
            Int32 statusCode = 0;
            String outParams = null;
            
            _configDataSourceInfo.SaveValidatedConfigInfo("ResetOLAccess", out statusCode, out outParams);

            if (statusCode != 0)
            {
                Trace.WriteLine("MSOLDatasourceProvider:SaveFolderSelections - SaveValidatedConfigInfo failed with error: " + outParams);
            }

            return statusCode;
        }

        /// <summary>
        /// Each folder is written with its ToString id. For example, primary "S1,F1" with
        /// subfolders and one additional "S2,F2" gives &lt;?xml version='1.0'
        /// ?&gt;&lt;Parameters&gt;&lt;FolderId&gt;S1,F1&lt;/FolderId&gt;&lt;WinHandle&gt;&lt;/WinHandle&gt;&lt;SubFolders&gt;True&lt;/SubFolders&gt;&lt;SyncFolders&gt;&lt;FolderId&gt;S2,F2&lt;/FolderId&gt;&lt;/SyncFolders&gt;&lt;/Parameters&gt;.
        /// A null or empty additional array omits SyncFolders.
        /// </summary>
        private String BuildConfigString(OLFolder primaryFolder, Boolean includeSubfolders, OLFolder[] additionalFolders)
        {
            String strOutput = String.Empty;

            strOutput  = "<?xml version='1.0' ?>";
            strOutput += "<Parameters><FolderId>";
            strOutput += primaryFolder.ToString();
            strOutput += "</FolderId><WinHandle></WinHandle><SubFolders>";
            strOutput += includeSubfolders == true ? "True" : "False";
            strOutput += "</SubFolders>";
            if (null != additionalFolders && additionalFolders.Length > 0)
            {
                strOutput += "<SyncFolders>";
                foreach (var item in additionalFolders)
                {
                    strOutput += "<FolderId>";
                    strOutput += item.ToString();
                    strOutput += "</FolderId>";
                }
                strOutput += "</SyncFolders>";
            }
            strOutput += "</Parameters>";

            return strOutput;
        }
    }
}
