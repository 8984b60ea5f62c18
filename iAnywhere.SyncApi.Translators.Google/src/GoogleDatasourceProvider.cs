/*
 * Backs the Google data source preferences for one profile and contract. Username, Password,
 * SavePassword, DisplayName and URL read and write contract values in the preferences manager
 * under the translator short name, using the ids held by the contract provider built in the
 * constructor. Datasources lists the data sources known to the config data source info as
 * display-name-to-URL pairs. Save and ValidateCredentials delegate to that same config object and
 * pass its integer status back, with zero treated as success and any other value traced.
 */
using System;
using System.Collections.Generic;

using iAnywhere.SyncApi.Configuration;
using iAnywhere.SyncApi.DataSources;

using System.Diagnostics;
using System.Xml;

namespace iAnywhere.SyncApi.Translators.Google
{
    public class GoogleDatasourceProvider : DatasourceProvider
    {
        private GoogleGeneralProvider _general;

        private ConfigDataSourceInfo _configDataSourceInfo; 
        private PreferencesManager _preferenceManager;

        public GoogleDatasourceProvider(int profileId, int contractId, int appId)
            : base(profileId, contractId, appId)
        {
            // _contract is inherited from DatasourceProvider. Every property accessor below takes
            // ProfileId and ContractId from it, so it has to exist before any of them is used.
            _contract = new EmptyContractProvider(new EmptyProfileProvider(new GoogleGeneralProvider(), profileId), profileId, contractId);
            _general = new GoogleGeneralProvider();
            _configDataSourceInfo = SyncObject.Instance.GetSyncObjectConfigDataSourceInfo(profileId, contractId, appId, TransConsts.TranslatorShortName);
            _preferenceManager = SyncObject.Instance.GetPreferencesManager();
        }

        public string Username
        {
            get
            {
                string ret = "";

                _preferenceManager.GetContractText(TransConsts.TranslatorShortName, _contract.ProfileId, _contract.ContractId, Preferences.UserID, ref ret);

                return ret;
            }
            set
            {
                // The whole translator's preferences are saved at once, but only when
                // SetContractText returns true, which this code treats as the value having
                // changed.
                bool fChanged = _preferenceManager.SetContractText(TransConsts.TranslatorShortName, _contract.ProfileId, _contract.ContractId, Preferences.UserID, value, false);

                if (fChanged)
                {
                    _preferenceManager.Save(TransConsts.TranslatorShortName);
                }

            }
        }

        public string Password
        {
            get
            {
                string ret = "";

                _preferenceManager.GetContractEncryptedText(TransConsts.TranslatorShortName, _contract.ProfileId, _contract.ContractId, Preferences.Password, ref ret);

                return ret;
            }
            set
            {
                // Defaults to empty, so when SavePassword is false any stored password is
                // overwritten with an empty string. SavePassword is read from the store here, so
                // it has to be set before Password.
                string storedPassword = "";
                if (SavePassword == true)
                    storedPassword = value;

                bool fChanged = _preferenceManager.SetContractEncryptedText(TransConsts.TranslatorShortName, _contract.ProfileId, _contract.ContractId, Preferences.Password, storedPassword);
                
                // Saved at once on change, like Username.
                if (fChanged)
                {
                    _preferenceManager.Save(TransConsts.TranslatorShortName);
                }
            }
        }

        public bool SavePassword
        {
            get
            {
                bool ret = false;

                _preferenceManager.GetContractBool(TransConsts.TranslatorShortName, _contract.ProfileId, _contract.ContractId, Preferences.SavePassword, ref ret);

                return ret;
            }
            set
            {
                // Unlike the Username and Password setters, this setter and those of DisplayName
                // and URL do not call Save on the preferences manager themselves.
                _preferenceManager.SetContractBool(TransConsts.TranslatorShortName, _contract.ProfileId, _contract.ContractId, Preferences.SavePassword, value, false);
            }
        }

        public string DisplayName
        {
            get
            {
                string ret = "";

                _preferenceManager.GetContractText(TransConsts.TranslatorShortName, _contract.ProfileId, _contract.ContractId, Preferences.DisplayName, ref ret);

                return ret;
            }
            set
            {
                _preferenceManager.SetContractText(TransConsts.TranslatorShortName, _contract.ProfileId, _contract.ContractId, Preferences.DisplayName, value, false);
            }

        }

        public string URL
        {
            get
            {
                string ret = "";

                _preferenceManager.GetContractText(TransConsts.TranslatorShortName, _contract.ProfileId, _contract.ContractId, Preferences.GoogleURL, ref ret);

                return ret;
            }
            set
            {
                _preferenceManager.SetContractText(TransConsts.TranslatorShortName, _contract.ProfileId, _contract.ContractId, Preferences.GoogleURL, value, false);
            }

        }

        public Dictionary<string, string> Datasources
        {
            get
            {
                Dictionary<string, string> displayDictionary = new Dictionary<string,string>();
                string datasources = "";
                // The result is parsed as XML with Datasources/Datasource nodes, each holding
                // child elements named by Preferences.DisplayName and Preferences.GoogleURL. A
                // null or empty result yields an empty dictionary.
                _configDataSourceInfo.GetAvailableDataSources("Datasource", ref datasources);
                

                if (string.IsNullOrEmpty(datasources))
                    return displayDictionary;

                XmlDocument xml = new XmlDocument();
                // LoadXml throws XmlException if the text is not well-formed, and nothing here
                // catches it.
                xml.LoadXml(datasources);
                XmlNodeList listNodes = xml.SelectNodes("Datasources/Datasource");

                foreach (XmlNode dsn in listNodes)
                {
                    // A missing child leaves the empty string and other children are ignored. For
                    // example, <Datasource><URL>u</URL></Datasource> maps the key "" to "u".
                    string displayName = "";
                    string googleUrl = "";
                    XmlNodeList nodes = dsn.ChildNodes;
                    foreach (XmlNode x in nodes)
                    {
                        
                        if (x.Name == Preferences.DisplayName)
                            displayName = x.InnerText;
                        else if (x.Name == Preferences.GoogleURL)
                            googleUrl = x.InnerText;
                    }
                    // If two entries share a display name, including two with no display name,
                    // the first is kept.
                    if (!displayDictionary.ContainsKey(displayName))
                        displayDictionary.Add(displayName, googleUrl);
                }
                return displayDictionary;
            }
        }

        public int Save()
        {
            int result;
            string winStatus;
            // winStatus is used only in the trace message when result is nonzero.
            _configDataSourceInfo.SaveValidatedConfigInfo("", out result, out winStatus);
            if (result != 0)
            {
                Trace.WriteLine("GoogleDatasourceProvider:Save - SaveValidatedConfigInfo failed with error: " + winStatus);
            }
            return result;
        }

        public int ValidateCredentials(string username, string password, bool savePassword)
        {
            // Clears the shared SyncAPI error before the call, then returns the data source info's
            // result unchanged and traces any nonzero value.
            SyncAPI.Error.ClearError();
            int result = _configDataSourceInfo.ValidateCredentials(username, password, savePassword);
            if (result != 0)
            {
                Trace.WriteLine(String.Format("GoogleDatasourceProvider:ValidateCredentials - ValidateCredentials returned {0}", result));
            }
            return result;
        }
    }
}
