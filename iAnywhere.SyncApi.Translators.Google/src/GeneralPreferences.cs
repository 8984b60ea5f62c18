/*
 * Reads and writes the Google translator's per-contract account settings for one profile, contract
 * and application. UserID, Password and SavePassword go through the shared preferences manager,
 * keyed by the translator short name plus the profile and contract ids. The Database* properties
 * go through a config data source info object fetched for the same ids. The two stores are saved
 * separately: Save flushes the preferences manager and SaveDatabaseSettings flushes the data
 * source settings, so a caller that changes both kinds must call both.
 */
using System;
using System.Runtime.InteropServices;

using iAnywhere.SyncApi.DataSources; 

namespace iAnywhere.SyncApi.Translators.Google
{
    [ComVisible(false)]
    public class GeneralPreferences
    {
        private PreferencesManager preferenceManager;
        
        /// <summary>
        /// Together with the translator short name, the profile and contract ids select which
        /// contract's values the preference properties read and write.
        /// </summary>
        private int m_profileID;
        private int m_contractID;
        private int m_appID;

        private ConfigDataSourceInfo m_pConfigDataSourceInfo; // for config datasource

        public GeneralPreferences(int profileId, int contractId, int appId)
        {
            m_profileID = profileId;
            m_contractID = contractId;
            m_appID = appId;
            
            preferenceManager = SyncObject.Instance.GetPreferencesManager();
            m_pConfigDataSourceInfo = SyncObject.Instance.GetSyncObjectConfigDataSourceInfo(profileId, contractId, appId, TransConsts.TranslatorShortName);
        }

        public string UserID
        {
            get
            {
                // Starts empty, so the getter returns an empty string if the manager leaves the
                // ref argument untouched.
                string ret = "";

                preferenceManager.GetContractText(TransConsts.TranslatorShortName, m_profileID, m_contractID, Preferences.UserID, ref ret);

                return ret;
            }
            set
            {
                preferenceManager.SetContractText(TransConsts.TranslatorShortName, m_profileID, m_contractID, Preferences.UserID, value, false);
            }
        }

        public string Password
        {
            get
            {
                string ret = "";

                preferenceManager.GetContractEncryptedText(TransConsts.TranslatorShortName, m_profileID, m_contractID, Preferences.Password, ref ret);

                return ret;
            }
            set
            {
                // SavePassword is read from the store at call time, so it must be set before
                // Password. When it is false, an empty string is stored in place of the value,
                // which overwrites any password saved earlier.
                if (SavePassword == true)
                    preferenceManager.SetContractEncryptedText(TransConsts.TranslatorShortName, m_profileID, m_contractID, Preferences.Password, value);
                else  //password should not be saved in profile
                    preferenceManager.SetContractEncryptedText(TransConsts.TranslatorShortName, m_profileID, m_contractID, Preferences.Password, "");
            }
        }

        public bool SavePassword
        {
            get
            {
                bool ret = false;

                preferenceManager.GetContractBool(TransConsts.TranslatorShortName, m_profileID, m_contractID, Preferences.SavePassword, ref ret);

                return ret;
            }
            set
            {
                preferenceManager.SetContractBool(TransConsts.TranslatorShortName, m_profileID, m_contractID, Preferences.SavePassword, value, false);
            }
        }

        public string DatabasePassword
        {
            get
            {
                // The database credentials and the two settings below live in the data source
                // info, not the preferences manager, and in this class they are written out by
                // SaveDatabaseSettings.
                return m_pConfigDataSourceInfo.GetPassword();
            }
            set
            {
                m_pConfigDataSourceInfo.SetPassword(value);
            }
        }

        public string DatabaseUserID
        {
            get
            {
                return m_pConfigDataSourceInfo.GetUserId();
            }
            set
            {
                m_pConfigDataSourceInfo.SetUserId(value);
            }
        }

        public string DatabaseDisplayName
        {
            // Get
            get
            {
                return m_pConfigDataSourceInfo.GetSetting(Preferences.DisplayName);
            }

            // Set
            set
            {
                m_pConfigDataSourceInfo.SetSetting(Preferences.DisplayName, value);
            }
        }


        public string DatabaseURL
        {
            // Get
            get
            {
                return m_pConfigDataSourceInfo.GetSetting(Preferences.GoogleURL);
            }

            // Set
            set
            {
                m_pConfigDataSourceInfo.SetSetting(Preferences.GoogleURL, value);
            }
        }

        public void SaveDatabaseSettings()
        {
            m_pConfigDataSourceInfo.SaveSettings();
        }

        public bool Save()
        {
            try
            {
                // Any exception from the manager's save is caught and reported as false; a normal
                // return yields true.
                preferenceManager.Save(TransConsts.TranslatorShortName);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
