/*
 * Reads and writes the datasource (folder) configuration of one profile, contract and app. The
 * constructor fetches a ConfigDataSourceInfo keyed by those ids and the translator short name, and
 * every other method goes through it. GetActiveDataSource and GetAvailableDataSources both request
 * the "DataSources" config XML and read its FolderList element. SetActiveDataSource and Save pass
 * a value to SaveValidatedConfigInfo and inspect its out error.
 */
using System;
using System.Collections.Generic;
using iAnywhere.SyncApi.Configuration;
using System.Diagnostics;
using System.Xml;
using iAnywhere.SyncApi.DataSources;
using iAnywhere.SyncApi.General;

namespace iAnywhere.SyncApi.Translators.GrpWse
{
    public class GrpWseDatasourceProvider : DatasourceProvider
    {
        //The GRPWSE General Provider
        private GrpWseGeneralProvider _generalProvider;
        private ConfigDataSourceInfo _configDataSourceInfo;
        private PreferencesManager _preferencesManager;

        public GrpWseDatasourceProvider(int profileId, int contractId, int appId) : base(profileId, contractId, appId)
        {
            // Fills the base class's contract slot with empty contract and profile providers,
            // built on a separate general provider instance.
            _contract = new EmptyContractProvider(new EmptyProfileProvider(new GrpWseGeneralProvider(), profileId), profileId, contractId);
            _generalProvider = new GrpWseGeneralProvider();
            _configDataSourceInfo = SyncObject.Instance.GetSyncObjectConfigDataSourceInfo(profileId, contractId, appId, TransConsts.TranslatorShortName);
            _preferencesManager = SyncObject.Instance.GetPreferencesManager();
        }

        public string GetActiveDataSource()
        {
            // This fallback is returned when the config can't be read, is empty, or names no
            // selected folder with text.
            string ActiveDataSource = "<Default>";
            string ConfigXML = "";
            int result = _configDataSourceInfo.GetConfigInfo("DataSources", ref ConfigXML);

            if (result != (int)SyncResult.SUCCESS)
            {
                return ActiveDataSource;
            }
            if (String.IsNullOrEmpty(ConfigXML))
            {
                return ActiveDataSource;
            }

            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml throws XmlException on malformed XML; nothing here catches it, so it reaches
            // the caller.
            xmlDoc.LoadXml(ConfigXML);
            string Folder = "";
            XmlNodeList SelectedFolder = xmlDoc.SelectNodes("/FolderList/SelectedFolder/FolderName");
            // Only the first FolderName match is used; for example,
            // <FolderList><SelectedFolder><FolderName>Inbox</FolderName></SelectedFolder></FolderList>
            // yields "Inbox".
            if (SelectedFolder.Count >= 1)
            {
                if (SelectedFolder.Count > 1)
                {
                    //Should not have more than 1 SelectedFolder
                    Folder = SelectedFolder[0].InnerText;
                }
                else
                {
                    Folder = SelectedFolder[0].InnerText;
                }
            }

            if (!String.IsNullOrEmpty(Folder))
            {
                ActiveDataSource = Folder;
            }

            return ActiveDataSource;
        }

        public bool SetActiveDataSource(string NewActiveFolder)
        {
            int error = 0;
            string errorString = "";
            // Success needs both a SUCCESS code and an empty error string; any message, even with
            // a SUCCESS code, gives false.
            _configDataSourceInfo.SaveValidatedConfigInfo(NewActiveFolder, out error, out errorString);
            
            if (error == (int)SyncResult.SUCCESS && errorString == "")
            {
                    return true;
            }
            return false;
        }

        public List<string> GetAvailableDataSources()
        {
            SyncObject.Instance.SyncLog.LogMessage(SyncLog.SyncLogLevel.DEBUG,"GrpWse : GrpWseDatasourceProvider : Enter GetAvailableDataSources");
            List<string> listDataSources = new List<string>();
            string ConfigXML = "";

            int result = _configDataSourceInfo.GetConfigInfo("DataSources", ref ConfigXML);

            if (result != (int)SyncResult.SUCCESS)
            {
                return listDataSources;
            }
            if (String.IsNullOrEmpty(ConfigXML))
            {
                return listDataSources;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(ConfigXML);

            // Folder names are added in document order; a failed read, empty XML or no matches all
            // give an empty list.
            XmlNodeList availableFolders = xmlDoc.SelectNodes("/FolderList/AvailableFolders/FolderName");
            foreach (XmlNode availableFolder in availableFolders)
            {
                listDataSources.Add(availableFolder.InnerText);
            }
            return listDataSources;
        }

        public int Save()
        {
            int error = 0;
            string errorString = "";

            // Returns the raw error code rather than a bool; a failure is also traced with the
            // returned error string.
            _configDataSourceInfo.SaveValidatedConfigInfo("", out error, out errorString);

            if (error != (int)SyncResult.SUCCESS )
            {
                Trace.WriteLine( "GrpWseDatasourceProvider:Save - SaveValidatedConfigInfo failed with error: " + errorString);
            }
            return error;
        }
    }
}
