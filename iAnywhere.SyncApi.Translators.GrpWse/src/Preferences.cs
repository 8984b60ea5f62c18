/*
 * Gives per-profile access to this translator's preferences and publishes the names they are
 * stored under. GeneralPreferences reads and writes the user id, password and save-password flag
 * through the shared preferences manager, and persists only when Save is called. TransConsts and
 * Preferences forward to the internal constants, so every key used here and by the providers is
 * scoped by the translator short name.
 */
using System;
using iAnywhere.SyncApi.Configuration;
using iAnywhere.SyncApi.Translators.GrpWse.Internal;

namespace iAnywhere.SyncApi.Translators.GrpWse
{    
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GeneralPreferences
    {
        PreferencesManager preferenceManager;
        int profileId;
        int contractId;
        int appId;

        /// <summary>
        /// Only the profile id is used by the properties; the contract and app ids are stored
        /// alongside it.
        /// </summary>
        public GeneralPreferences(int profileId, int contractId, int appId)
        {
            this.profileId = profileId;
            this.contractId = contractId;
            this.appId = appId;
            preferenceManager = SyncObject.Instance.GetPreferencesManager();            
        }

        public String UserID
        {
            get
            {
                string retValue = "";
                preferenceManager.GetProfileText(TransConsts.TranslatorShortName, profileId, Preferences.UserId, ref retValue);
                return retValue;
            }
            set
            {
                // Unlike GrpWseProfileProvider, none of these setters saves; changes need a call
                // to Save.
                preferenceManager.SetProfileText(TransConsts.TranslatorShortName, profileId, Preferences.UserId, value, false);
            }
        }
        
        public String Password
        {
            get
            {
                String retValue = "";
                preferenceManager.GetProfileEncryptedText(TransConsts.TranslatorShortName, profileId, Preferences.Password, ref retValue);
                return retValue;

            }
            set
            {
                // SavePassword is read at the time of the assignment, so set it first. When it is
                // false, an empty string replaces any stored password.
                if (SavePassword)
                {
                    preferenceManager.SetProfileEncryptedText(TransConsts.TranslatorShortName, profileId, Preferences.Password, value);
                }
                else
                {
                    preferenceManager.SetProfileEncryptedText(TransConsts.TranslatorShortName, profileId, Preferences.Password,"");
                }
            }
        }

        public Boolean SavePassword
        {
            get
            {
                bool retValue = false;
                preferenceManager.GetProfileBool(TransConsts.TranslatorShortName, profileId, Preferences.SavePassword, ref retValue);
                return retValue;
            }
            set
            {
                preferenceManager.SetProfileBool(TransConsts.TranslatorShortName, profileId, Preferences.SavePassword, value, false);
            }
        }

        /// <summary>
        /// Returns false only when the manager throws; the manager's own return value is not looked
        /// at.
        /// </summary>
        public bool Save()
        {
            try
            {
                preferenceManager.Save(TransConsts.TranslatorShortName);
            }
            catch (System.Exception)
            {
                 return false;
            }
            return true;
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class TransConsts
    {
        /// <summary>
        /// Evaluates to the internal subdirectory name, so the short name and the subdirectory
        /// always match.
        /// </summary>
        public static string TranslatorShortName
        {
            get { return TransConstsInternal.TRANS_SUBDIR_NAME; }
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class Preferences
    {
        /// <summary>
        /// These are the key names passed to the preferences manager for each profile setting.
        /// </summary>
        public static string UserId
        {
            get { return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_GRPWSE_USERID; }
        }
        public static string Password
        {
            get { return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_GRPWSE_PASSWORD; }
        }
        public static string SavePassword
        {
            get { return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_GRPWSE_SAVE_PASSWORD; }
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class Interaction
    {
        public static string Password
        {
            get { return "Password"; }
        }
    }
}
