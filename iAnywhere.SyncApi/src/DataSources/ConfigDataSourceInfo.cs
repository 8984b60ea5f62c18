using System;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Security;

namespace iAnywhere.SyncApi.DataSources
{
    /// <summary>
    /// Utility class that defines the data source configuration methods that will be
    /// used by the translators via the SyncMobi interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    internal class ConfigDataSourceInfo
	{
        /// <summary>
        /// Setting names used as keys in the preferences store; renaming them orphans values
        /// already saved under the old names.
        /// </summary>
        private const string USER_ID = "UserId";
        private const string PASSWORD = "Password";

        private readonly int m_nAppId;
        private readonly int m_nContractId;
        private readonly int m_nProfileId;
        private readonly NorriRix.IRSyncEngine2 m_SyncEngine;
        private readonly PreferencesManager m_PrefMan;
        private string m_transName;
        private ConfigStorageAccess storageAccess;

        /// <summary>
        /// Storage tier where a setting was last found, from most general to most specific;
        /// SetSetting writes back to this tier.
        /// </summary>
        private enum ConfigStorageAccess
        {
            GeneralAccess,
            ProfileAccess,
            ContractAccess,
            DataSourceAccess
        };


        /// <summary>
        /// Without a translator name, writes start at the general tier until a successful read
        /// moves them elsewhere.
        /// </summary>
        internal ConfigDataSourceInfo(int nProfileId, int nContractId,
            int nAppId, NorriRix.IRSyncEngine2 SyncEngine,
            PreferencesManager prefMan)
        {
            m_nProfileId = nProfileId;
            m_nContractId = nContractId;
            m_nAppId = nAppId;
            m_SyncEngine = SyncEngine;
            m_PrefMan = prefMan;

            storageAccess = ConfigStorageAccess.GeneralAccess;
        }


        /// <summary>
        /// With a translator name, writes start at the contract tier until a read finds the value
        /// at another tier.
        /// </summary>
        internal ConfigDataSourceInfo(int nProfileId, int nContractId,
            int nAppId, NorriRix.IRSyncEngine2 SyncEngine,
            PreferencesManager prefMan, string transName)
        {
            m_nProfileId = nProfileId;
            m_nContractId = nContractId;
            m_nAppId = nAppId;
            m_SyncEngine = SyncEngine;
            m_PrefMan = prefMan;
            m_transName = transName;

            storageAccess = ConfigStorageAccess.ContractAccess;
        }

        /// <summary>
        /// Gets string values stored by the translators
        /// </summary>
        /// <param name="nTransStrId">Id of the string to retrieve.</param>
        internal string GetStringValue(int nTransStrId)
        {
			// Starts empty so a failed engine call that does not throw still returns an empty
			// string.
			string LangString="";
			int lErrorId = 0;
             
            try 
			{
				m_SyncEngine.GetStringValueFromTranslator(m_nAppId, m_nContractId, m_nProfileId, 
                        nTransStrId, ref LangString, ref lErrorId);
			}
			catch (Exception vError) 
			{
				// On failure the exception text is returned in place of the string, so callers
				// cannot tell an error from a value by the result alone.
				LangString = vError.Message;
                SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_GetStringValueException,
                    LangString);
			}

			return LangString;
        }


        /// <summary>
        /// Gets string values stored by the translators
        /// </summary>
        /// <param name="nTransStrId">Id of the string to retrieve.</param>
        internal string GetDataSourceString(int nTransStrId)
        {
			// Any exception is swallowed and the empty default is returned.
			string DataString = "";

			try 
			{
				m_PrefMan.GetTransText(m_nProfileId, m_nContractId, m_nAppId, nTransStrId, 
					ref DataString);
			}
			catch (Exception)
			{
			}

			return DataString;
        }


        /// <summary>
        /// Returns false both when the preferences call reports false and when it throws.
        /// </summary>
        internal bool GetAvailableDataSources(string Selector, ref string ConfigString)
        {
			bool retVal = false;

			try 
			{
				retVal = m_PrefMan.GetTransXml(m_nProfileId, m_nContractId, m_nAppId, 
						Selector, ref ConfigString);
			}
			catch (Exception)
			{
			}

            return retVal;
        }


        /// <summary>
        /// Returns the engine error id; zero means success. On an exception the id is whatever the
        /// engine set before throwing, or the exception's HRESULT when it set none.
        /// </summary>
        internal int GetConfigInfo(string Selector, ref string ConfigString)
        {
            int lErrorId = 0;
            string ErrorString = "";

             try
            {
                 m_SyncEngine.GetConfigInfo(m_nAppId, m_nContractId,
                    m_nProfileId, Selector, ref ConfigString, ref lErrorId, ref ErrorString);

            }
            catch (Exception vError)
            {
                if (lErrorId == 0)
                {
                    lErrorId = Marshal.GetHRForException(vError);
                }
                SyncAPI.Error.SetAPIErrorWithDescription(lErrorId, vError.Message);
            }

            return lErrorId;
        }


        /// <summary>
        /// The engine may rewrite ConfigString, which is why it is passed by reference.
        /// </summary>
        internal void ValidateConfigInfo(string Selector, ref string ConfigString,
                out int lErrorId, out string ErrorString)
        {
            lErrorId = 0;
            ErrorString = "";

            try 
			{
				 m_SyncEngine.ValidateConfigInfo(m_nAppId, m_nContractId,
					m_nProfileId, Selector, ref ConfigString, 
                     ref lErrorId, ref ErrorString);
                // This error id is replaced with a full-sync-required message so the client shows
                // a readable text instead of the engine's own.
                if (lErrorId == XCPCConstants.CONST_DataStoreChangedFullSyncRequired)
                {
                    ErrorString = SyncApiStrings.FullSyncRequired;
                }
           }
            catch (Exception vError)
            {
                // The exception message is parsed as XML to fill the API error, and its code and
                // description are returned to the caller.
                SyncAPI.Error.SetAPIErrorWithXmlString(vError.Message);

                lErrorId = SyncAPI.Error.Code;
                ErrorString = SyncAPI.Error.Description;
           }
        }


        internal void SaveValidatedConfigInfo(string Selector, out int lErrorId, out string ErrorString)
        {
            lErrorId = 0;
            ErrorString = "";

            try
            {
                m_SyncEngine.SaveValidatedConfigInfo(m_nAppId, m_nContractId,
                            m_nProfileId, Selector, ref lErrorId, ref ErrorString);
           }
			catch (Exception vError) 
            {
				// Any exception is reported with this fixed error id, overriding whatever the
				// engine set.
				lErrorId = 16041;
				ErrorString = vError.Message;

                SyncAPI.Error.SetAPIErrorWithDescription(
                    16041,
                    ErrorString);
            }
        }


        /// <summary>
        /// Returns zero on success, otherwise the error id also recorded in SyncAPI.Error.
        /// </summary>
        internal int ValidateCredentials(string UserName, string Password, bool SavePassword)
        {
            const string cs_Selector = "Credentials";

            string Credentials;
			int lErrorId = 0;
			string ErrorString = "";

            try
			{
				// The user name and password are escaped, so characters such as "<" or "&" do not
				// change the XML.
				Credentials = string.Format(
					"<?xml version=\"1.0\"?><Credentials><Username>{0}</Username><Password>{1}</Password>",
					SecurityElement.Escape(UserName), 
					SecurityElement.Escape(Password));

                // The closing tag is appended in both branches; the document is only complete
                // after this step.
                if (SavePassword)
                {
                    Credentials += "<SavePassword>TRUE</SavePassword></Credentials>";
                }
                else
                {
                    Credentials += "<SavePassword>FALSE</SavePassword></Credentials>";
                }

				m_SyncEngine.ValidateConfigInfo(m_nAppId, m_nContractId,
					m_nProfileId, cs_Selector, ref Credentials, 
					ref lErrorId, ref ErrorString);

                if (lErrorId != 0) 
                {
                    return SyncAPI.Error.SetAPIErrorWithDescription(lErrorId, ErrorString);
                }
            }
			catch (Exception vError) 
            {
                // Matches an element like "<Code>5</Code>"; an exception message of that shape is
                // treated as a structured engine error.
                Regex XmlRegex = new Regex("<([^>]+)>[^<]*</(\\1)>");

                if (XmlRegex.IsMatch(vError.Message))
                {
                    return SyncAPI.Error.SetAPIErrorWithXmlString(vError.Message);
                }
                else
                {
				    SyncAPI.Error.SetAPIErrorWithDescription(
                        16042,
                        vError.Message);

                    ErrorString = vError.Message;
                    return 16042;
                }
			}

            return 0;
        }

        /// <summary>
        /// Get the user ID to access this data source.
        /// </summary>
        /// <returns>The user ID to access this data source.</returns>
        internal string GetUserId()
        {
            return GetSetting(USER_ID);
        }


        /// <summary>
        /// Set the user ID to access this data source.
        /// </summary>
        /// <param name="userId">User ID to access a data source.</param>
        /// <returns>True if successful, Faulse otherwise.</returns>
        internal bool SetUserId(string userId)
        {
            return SetSetting(USER_ID, userId, false);
        }


        /// <summary>
        /// Get password that will be used to access the data source.
        /// </summary>
        /// <returns>Password that will be used to access the data source.</returns>
        internal string GetPassword()
        {
            // The password is always read through the encrypted lookups.
            return GetSetting(PASSWORD, true);
        }


        /// <summary>
        /// Set password that will be used to access the data source.
        /// </summary>
        /// <param name="password">Password that will be used to access the data source.</param>
        /// <returns>True if the password was successfull saved, False otherwise</returns>
        internal bool SetPassword(string password)
        {
            // Written to whichever tier the last successful read found, or the constructor's
            // default tier if none.
            return SetSetting(PASSWORD, password, true);
        }


        #region Support methods for Translators

        /// <summary>
        /// Get the value for the specified setting.
        /// </summary>
        /// <param name="name">Setting identifier.</param>
        /// <param name="encrypt">If true, encrypt the value.</param>
        /// <returns>The value for the requested setting.</returns>
        internal string GetSetting(string name, bool encrypt)
        {
            // An empty string means not found, so a setting stored as an empty value is looked up
            // again at the next tier.
            string datastr = "";
            ConfigStorageAccess cfgStorageAccess = ConfigStorageAccess.ContractAccess; 

            if (encrypt)
            {
                m_PrefMan.GetContractEncryptedText(m_transName,
                    m_nProfileId, m_nContractId, name, ref datastr);

            }
            else
            {
                m_PrefMan.GetContractText(m_transName,
                    m_nProfileId, m_nContractId, name, ref datastr);
            }

            // Falls back from contract to profile to general; the first non-empty value wins.
            if (datastr == "")
            {
                cfgStorageAccess = ConfigStorageAccess.ProfileAccess;

                if (encrypt)
                {
                    m_PrefMan.GetProfileEncryptedText(m_transName, m_nProfileId, name, ref datastr);
                }
                else
                {
                    m_PrefMan.GetProfileText(m_transName, m_nProfileId, name, ref datastr);
                }
            }


            if (datastr == "")
            {
                cfgStorageAccess = ConfigStorageAccess.GeneralAccess;

                if (encrypt)
                {
                    m_PrefMan.GetGeneralEncryptedText(m_transName, name, ref datastr);
                }
                else
                {
                    m_PrefMan.GetGeneralText(m_transName, name, ref datastr);
                }
            }

            // The tier is only updated on a hit, so a miss keeps the previous target for later
            // writes.
            if (datastr != "")
            {
                storageAccess = cfgStorageAccess;
            }

            return datastr;
        }

        /// <summary>
        /// Get the value for the specified setting.
        /// </summary>
        /// <param name="name">Setting identifier.</param>
        /// <returns>The value for the requested setting.</returns>
        internal string GetSetting(string name)
        {
            return GetSetting(name, false);
        }


        /// <summary>
        /// Get the value for the specified setting.
        /// </summary>
        /// <param name="name">Setting identifier.</param>
        /// <returns>The value for the requested setting.</returns>
        internal bool GetSettingBool(string name)
        {
            // Falls back through the tiers by the reader's return value, so a stored false still
            // counts as found.
            bool datavalue = false;
            ConfigStorageAccess cfgStorageAccess = ConfigStorageAccess.ContractAccess; 

            if (!m_PrefMan.GetContractBool(m_transName, m_nProfileId, m_nContractId, name, 
                ref datavalue))
            {
                cfgStorageAccess = ConfigStorageAccess.ProfileAccess; 

                if (!m_PrefMan.GetProfileBool(m_transName, m_nProfileId, name, ref datavalue))
                {
                    cfgStorageAccess = ConfigStorageAccess.GeneralAccess; 

                    m_PrefMan.GetGeneralBool(m_transName, name, ref datavalue);
                }
            }

            // Unlike GetSetting, the tier is updated even when nothing is found, leaving it at the
            // general tier.
            storageAccess = cfgStorageAccess;

            return datavalue;
        }


        /// <summary>
        /// Sets the value for the specified setting.
        /// </summary>
        /// <param name="name">Setting identifier.</param>
        /// <param name="value">Value of the requested setting.</param>
        /// <param name="encrypt">If true, encrypt the value.</param>
        /// <returns>True if successful, False otherwise</returns>
        internal bool SetSetting(string name, string value, bool encrypt)
        {
            // The target tier comes from the last successful read, so call a getter first to
            // overwrite a value where it lives.
            if (storageAccess == ConfigStorageAccess.ContractAccess)
            {
                if (encrypt)
                {
                    return m_PrefMan.SetContractEncryptedText(m_transName, m_nProfileId, m_nContractId, name, value);
                }
                else
                {
                    // The trailing false is passed to every plain setter; its meaning lies in
                    // PreferencesManager.
                    return m_PrefMan.SetContractText(m_transName, m_nProfileId, m_nContractId, 
                        name, value, false);
                }
            }
            else if (storageAccess == ConfigStorageAccess.ProfileAccess)
            {
                if (encrypt)
                {
                    return m_PrefMan.SetProfileEncryptedText(m_transName, m_nProfileId, name, value);
                }
                else
                {
                    return m_PrefMan.SetProfileText(m_transName, m_nProfileId, 
                        name, value, false);
                }
            }
            else
            {
                if (encrypt)
                {
                    return m_PrefMan.SetGeneralEncryptedText(m_transName, name, value);
                }
                else
                {
                    return m_PrefMan.SetGeneralText(m_transName, name, value, false);
                }
            }
        }


        /// <summary>
        /// Sets the value for the specified setting.
        /// </summary>
        /// <param name="name">Setting identifier.</param>
        /// <param name="value">Value of the requested setting.</param>
        /// <returns>True if successful, False otherwise</returns>
        internal bool SetSetting(string name, string value)
        {
            return SetSetting(name, value, false);
        }


        /// <summary>
        /// Sets the value for the specified setting.
        /// </summary>
        /// <param name="name">Setting identifier.</param>
        /// <param name="value">Value of the requested setting.</param>
        /// <returns>True if successful, False otherwise</returns>
        internal bool SetSetting(string name, bool value)
        {
            // Uses the same tier rule as the string overload.
            if (storageAccess == ConfigStorageAccess.ContractAccess)
            {
                return m_PrefMan.SetContractBool(m_transName, m_nProfileId, m_nContractId, 
                    name, value, false);
            }
            else if (storageAccess == ConfigStorageAccess.ProfileAccess)
            {
                return m_PrefMan.SetProfileBool(m_transName, m_nProfileId, 
                    name, value, false);
            }
            else
            {
                return m_PrefMan.SetGeneralBool(m_transName, name, value, false);
            }
        }


        /// <summary>
        /// Save configuration settings to the files.
        /// </summary>
        /// <returns>True if the settings were successfully saved, False otherwise</returns>
        internal bool SaveSettings()
        {
            // Translators are reset before saving so they reload configuration on next use.
            SyncObject.Instance.ResetTranslatorsInternal();
            return m_PrefMan.Save(this.m_transName);
        }


        #endregion

    }
}
