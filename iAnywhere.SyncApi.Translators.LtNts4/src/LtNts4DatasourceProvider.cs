namespace iAnywhere.SyncApi.Translators.LtNts4
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using iAnywhere.SyncApi;
    using iAnywhere.SyncApi.Configuration;
    using iAnywhere.SyncApi.DataSources;
    using iAnywhere.SyncApi.General;
    using iAnywhere.SyncApi.Translators.LtNts4.Internal;

    using System.Xml;
    using System.Text.RegularExpressions;

    /// <summary>
    /// <c>LtNts4DatasourceProvider</c> provides access to the values defined on the LtNts4 Database tab of the Administration UI.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LtNts4DatasourceProvider : DatasourceProvider
    {
        #region Constants
        /// <summary>
        /// Placeholder server name used when no password is available or no server name is given.
        /// </summary>
        const string LtNts4_LOCAL_SERVER_NAME = "Local";
        #endregion

        #region Private variables
        private LtNts4GeneralProvider _general;
        private ConfigDataSourceInfo _configDataSourceInfo;

        private string _serverName = "";
        private string _databaseFilename = "";
        private string _databaseTitle = "";
        #endregion

        #region Public method
        /// <summary>
        /// Initializes an instance of the <see cref="LtNts4DatasourceProvider"/>.
        /// </summary>
        /// <param name="profileId">The ID of the profile to use.</param>
        /// <param name="contractId">The ID of the contract to use.</param>
        /// <param name="appId">The ID of the SyncApp to use.</param>
        public LtNts4DatasourceProvider(int profileId, int contractId, int appId) : base(profileId, contractId, appId)
        {
            // The contract provider is built around its own general provider, separate from
            // _general below.
            _contract = new EmptyContractProvider(new EmptyProfileProvider(new LtNts4GeneralProvider(), profileId), profileId, contractId);
            _general = new LtNts4GeneralProvider();
            
            // All later lookups, validation and saving go through this per-profile, per-contract,
            // per-app data source info, so it must be set before any property is read.
            _configDataSourceInfo = SyncObject.Instance.GetSyncObjectConfigDataSourceInfo(profileId, contractId, appId, TransConsts.TranslatorShortName);

            _configDataSourceInfo.GetDataSourceString(AvailableDataInternal.LN_TRANSLATOR_STRING_ID_DATABASEDISPLAYNAME);
            // Cached once at construction. Later changes reach these fields only through the
            // setters.
            _serverName =  _configDataSourceInfo.GetDataSourceString(AvailableDataInternal.LN_TRANSLATOR_STRING_ID_SERVERNAME);
            _databaseFilename =  _configDataSourceInfo.GetDataSourceString(AvailableDataInternal.LN_TRANSLATOR_STRING_ID_DATABASEFILENAME);
            _databaseTitle =  _configDataSourceInfo.GetDataSourceString(AvailableDataInternal.LN_TRANSLATOR_STRING_ID_DATABASETITLE);
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Get or sets the Server Name configured for the Contract. 
        /// </summary>
        public string Server
        {
            get
            {
                return _serverName;
            }
            set
            {
                _serverName = value;
                OnPropertyChanged("Server");
            }
        }

        /// <summary>
        /// Get or sets the Database Filename configured for the Contract. 
        /// </summary>
        public string DatabaseFilename
        {
            get
            {
                return _databaseFilename;
            }
            // The new filename is stored only if the back end accepts it with the current server.
            // PropertyChanged fires either way, so the UI re-reads and shows the value actually
            // kept.
            set
            {
                // This validates against _serverName, so Server must be set before
                // DatabaseFilename.
                if (ValidateDatabasePreferences(_serverName, value) == 0)
                {
                    _databaseFilename = value;
                }
                OnPropertyChanged("DatabaseFilename");
            }
        }

        /// <summary>
        /// Gets the Database Title configured for the Contract. 
        /// </summary>
        public string DatabaseTitle
        {
            get
            {
                return _databaseTitle;
            }
            // The setter is private because the title comes only from the stored configuration.
            private set
            {
                _databaseTitle = value;
                OnPropertyChanged("DatabaseTitle");
            }
        }

        /// <summary>
        /// Gets the database display name.
        /// </summary>
        public string DatabaseDisplayName
        {
            // Unlike Server and DatabaseFilename, this is read from the data source on every call
            // rather than cached.
            get
            {
                return _configDataSourceInfo.GetDataSourceString(AvailableDataInternal.LN_TRANSLATOR_STRING_ID_DATABASEDISPLAYNAME);
            }
        }

        /// <summary>
        /// Gets the directory where the database files are located. 
        /// </summary>
        public string DataDirectory
        {
            get
            {
                return _configDataSourceInfo.GetDataSourceString(AvailableDataInternal.LN_TRANSLATOR_STRING_ID_NOTESDATADIRECTORY);
            }
        }

        /// <summary>
        /// Gets the string to be used in the Browse Dialog. 
        /// </summary>
        public string BrowseDialogFilter
        {
            get
            {
                return _configDataSourceInfo.GetDataSourceString(AvailableDataInternal.LN_TRANSLATOR_STRING_ID_BROWSEDIALOGFILTER);
            }
        }
        /// <summary>
        /// Gets the Notes Inifile check error message. 
        /// </summary>
        public string CheckNotesIniMessage
        {
            get
            {
                return _configDataSourceInfo.GetDataSourceString(AvailableDataInternal.LN_TRANSLATOR_STRING_ID_CHECKNOTESINI);
            }
        }
        
        /// <summary>
        /// Get the list of supported Notes Calendar Entry Types.  
        /// </summary>
        public ArrayList NotesCalendarTypes()
        {
            ArrayList types = new ArrayList();

            types.Add(_configDataSourceInfo.GetStringValue(StringIds.CalEntryTypeAppointment));
            types.Add(_configDataSourceInfo.GetStringValue(StringIds.CalEntryTypeMeeting));
            types.Add(_configDataSourceInfo.GetStringValue(StringIds.CalEntryTypeAllDayEvent));
            types.Add(_configDataSourceInfo.GetStringValue(StringIds.CalEntryTypeAnniversary));
            types.Add(_configDataSourceInfo.GetStringValue(StringIds.CalEntryTypeReminder));

            return types;
        }

        /// <summary>
        /// Gets the list of available Lotus Domino Servers.
        /// </summary>
        /// <returns>ArrayList of the available Lotus Domino servers</returns>
        public ArrayList GetServerList()
        {
            ArrayList Servers = null;

            Servers = new ArrayList();

            string selector = "AvailableServers";
            string sXmlData = string.Empty;

            // The back end is only queried for servers once some password (saved or active)
            // exists. Otherwise the list holds just the local placeholder.
            if (_general.IsNotesPasswordAvailable)
            {
                bool returnValue = _configDataSourceInfo.GetAvailableDataSources(selector, ref sXmlData);
                if (returnValue)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // A null resolver stops LoadXml from fetching any external DTD or entity the
                    // returned XML names.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(sXmlData);
                    // Only the text of ServerList/ServersAvailable/Server elements is taken. An
                    // empty result gives an empty list.
                    XmlNodeList nodes = xmlDoc.SelectNodes("ServerList/ServersAvailable/Server");
                    foreach (XmlNode node in nodes)
                    {
                        Servers.Add(node.InnerText);
                    }
                }
                else
                {
                    Servers.Add("LtNts4DatasourcePreferences:GetServerList() - call to _configDataSourceInfo.GetAvailableDataSources returned false");
                }
            }
            else
            {
                Servers.Add(LtNts4_LOCAL_SERVER_NAME);
            }
            return Servers;
        }

        /// <summary>
        /// Gets all the Lotus Notes databases found on the server.
        /// </summary>
        /// <param name="sServerName">The server to query.</param>
        /// <returns>Database titles keyed by path, or null if no data could be retrieved.</returns>
        public Dictionary<string, string> GetDatabaseList(string sServerName)
	    {
            Dictionary<string, string> databases = new Dictionary<string, string>();

		    string selector = "Databases";
		    // The server name goes in through the ref argument, and the XML result comes back in
		    // the same variable.
		    string config = sServerName;

		    if( !_configDataSourceInfo.GetAvailableDataSources( selector, ref config ) )
		    {
                SyncObject.Instance.SyncLog.LogMessage(SyncLog.SyncLogLevel.Warning, "LtNts4DatasourceProvider: call to GetAvailableDataSources failed to retrieve any data");
                // Null here means the query failed. An empty dictionary means the query worked but
                // no entries parsed.
                return null;
            }

		    XmlDocument dbinfo = new XmlDocument();
		    dbinfo.XmlResolver = null;
		    dbinfo.LoadXml( config );
            
		    XmlNodeList nodes = dbinfo.SelectNodes("DatabaseList/Database");
		    try
		    {
			    string path;
			    string name;
			    // A Database node without Name or Path throws a NullReferenceException. A repeated
			    // path throws from Dictionary.Add. Either one stops the loop, and the entries
			    // added so far are still returned.
			    foreach( XmlNode node in nodes)
			    {
				    name = node.SelectSingleNode("Name").InnerText;
				    path = node.SelectSingleNode("Path").InnerText;
                  
				    databases.Add(path, name);
			    }
		    }
		    catch(Exception ex)
		    {
                SyncObject.Instance.SyncLog.LogMessage(SyncLog.SyncLogLevel.Warning, "LtNts4DatasourceProvider: call to GetAvailableDataSources exception: " + ex.ToString());
            }

            return databases;
        }

        /// <summary>
        /// Validates the connection preferences.
        /// </summary>
        /// <param name="newServerName">The server name to validate.</param>
        /// <param name="newDatabaseName">The database filename to validate.</param>
        /// <returns>The error code of the validation, 0 on success.</returns>
        public int ValidateDatabasePreferences(string newServerName, string newDatabaseName)
        {
            // The error is cleared first so a stale error from an earlier call is not reported for
            // this one.
            SyncAPI.Error.ClearError();
            // A null or empty server name means the local placeholder.
            if (newServerName == null || newServerName.Length < 1)
            {
                newServerName = LtNts4_LOCAL_SERVER_NAME;
            }
            string selector = "Database";
            string sConfigData = null;

            // The values are escaped before being concatenated into the XML, so any markup
            // characters in them stay text.
            sConfigData = "<?xml version='1.0' ?>";
            sConfigData += "<Config><Database><ServerName>" + System.Security.SecurityElement.Escape(newServerName);
            sConfigData += "</ServerName><DbFilename>" + System.Security.SecurityElement.Escape(newDatabaseName) + "</DbFilename>";
            sConfigData += "</Database></Config>";

            int iErrorCode = 0;
            string sDescription = "";

            // The config string is passed by ref, so the back end may rewrite it.
            // SaveDatabasePreferences later saves whatever was last validated.
            _configDataSourceInfo.ValidateConfigInfo(selector, ref sConfigData, out iErrorCode, out sDescription);
            if (iErrorCode != 0)
            {
                // Matches a matched pair of element tags, like <a>text</a>. Such a description is
                // passed on as structured XML, and anything else as a plain code and text.
                Regex rx = new Regex("<([^>]+)>[^<]*</(\\1)>");
                if (rx.IsMatch(sDescription))
                {
                    SyncAPI.Error.SetAPIErrorWithXmlString(sDescription);
                }
                else
                {
                    SyncAPI.Error.SetAPIErrorWithDescription(iErrorCode, sDescription);
                }
            }
            return iErrorCode;
        }
        /// <summary>
        /// Attempts to save preferences.
        /// </summary>
        /// <returns>Always true; failures are logged.</returns>
        public bool SaveDatabasePreferences()
        {
            string selector = "Database";
            int iErrorCode = 0;
            string sErrorDescription = "";

            // This saves only what the last successful ValidateDatabasePreferences call left
            // behind. Failure is logged, not reported to the caller.
            _configDataSourceInfo.SaveValidatedConfigInfo(selector, out iErrorCode, out sErrorDescription);
            if (iErrorCode != 0)
            {
                SyncObject.Instance.SyncLog.LogMessage(SyncLog.SyncLogLevel.Warning, "LtNts4DatasourceProvider:SaveDatabasePreferences - SaveValidatedConfigInfo failed with error: " + sErrorDescription );
            }
            return true;
        }
        #endregion
    }
}
