/*
 * Stores the active profile's credentials for this translator and checks them against every
 * selected contract. The properties read and write profile preferences through the shared
 * preferences manager under the translator short name. The Username and Password setters persist
 * as soon as the store succeeds, while the SavePassword setter does not. ValidateCredentials walks
 * the active profile's contracts, validates the given credentials on each selected one, and
 * restores each contract's stored credentials afterwards.
 */
using System;
using iAnywhere.SyncApi.Configuration;
using System.Diagnostics;
using iAnywhere.SyncApi.Contracts;

namespace iAnywhere.SyncApi.Translators.GrpWse
{
    public class GrpWseProfileProvider : ProfileProvider
    {
        //The GRPWSE Preference Manager
        private PreferencesManager _preferencesManager;

        public String Username
        {
            get
            {
                String username = "";
                _preferencesManager.GetProfileText(TransConsts.TranslatorShortName, ProfileId, Preferences.UserId, ref username);
                return username;
            }
            set
            {
                // The translator's preferences are saved only when SetProfileText reports success.
                bool result = _preferencesManager.SetProfileText(TransConsts.TranslatorShortName, ProfileId, Preferences.UserId, value, false);
                if (result == true)
                {
                    _preferencesManager.Save(TransConsts.TranslatorShortName);
                }
            }
        }

        public String Password
        {
            get
            {
                String password = "";
                _preferencesManager.GetProfileEncryptedText(TransConsts.TranslatorShortName, ProfileId, Preferences.Password, ref password);
                return password;
            }
            set
            {
                String password = "";
                // Unless SavePassword is already true, an empty string is stored instead of the
                // value, so set SavePassword first. For example, with SavePassword false, setting
                // "secret" clears the stored password.
                if (SavePassword)
                {
                    password = value;
                }

                bool result = _preferencesManager.SetProfileEncryptedText(TransConsts.TranslatorShortName, ProfileId, Preferences.Password, password);
                if (result == true)
                {
                    _preferencesManager.Save(TransConsts.TranslatorShortName);
                }
            }
        }

        public bool SavePassword
        {
            get
            {
                bool bSavePassword = false;
                _preferencesManager.GetProfileBool(TransConsts.TranslatorShortName, ProfileId, Preferences.SavePassword, ref bSavePassword);
                return bSavePassword;
            }
            set
            {
                // Unlike the Username and Password setters, no Save follows here; call Save to
                // persist it.
                _preferencesManager.SetProfileBool(TransConsts.TranslatorShortName, ProfileId, Preferences.SavePassword, value, false);
            }
        }


        /// <summary>
        /// The active profile's id is passed to the base once, when the provider is constructed.
        /// </summary>
        public GrpWseProfileProvider(GeneralProvider generalProvider)
            : base(generalProvider, SyncAPI.ActiveProfile.Id)
        {
            _preferencesManager = SyncObject.Instance.GetPreferencesManager();
        }

        public bool Save()
        {
            try
            {
                // An exception thrown by the manager becomes false.
                return _preferencesManager.Save(TransConsts.TranslatorShortName);
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns 0 unchanged when no contract is selected. Otherwise it returns the code from the
        /// last contract checked, which is the first failure, because the loop stops there.
        /// </summary>
        public int ValidateCredentials(string username, string password, bool savePassword)
        {
            int error = 0;
            SyncAPI.Error.ClearError();
            int profileId = SyncAPI.ActiveProfile.Id;
            int ContractCount = SyncAPI.ActiveProfile.ContractCount;
            int contractId;
            int appId;
            string origUserId="";
            string origPassword="";

            DataSources.ConfigDataSourceInfo configDataSourceInfo = null;

            for (int i = 0; i < ContractCount; i++)
            {
                //Loop through each selected contract.  Each contract could have a different appId
                Contract contract = SyncAPI.ActiveProfile.GetContract(i);
                if (contract.Selected)
                {
                    contractId = contract.ContractId;
                    // Picks the app id by translator role. If type 221 is the global default
                    // translator type, the contract's DefaultSyncAppId is used; otherwise its
                    // OtherSyncAppId is used.
                    if (GrpWseGeneralProvider.TranslatorType == SyncAPI.GlobalProvider.DefaultTranslatorType)
                    {
                        appId = contract.DefaultSyncAppId;
                    }
                    else
                    {
                        appId = contract.OtherSyncAppId;
                    }
                    configDataSourceInfo = SyncObject.Instance.GetSyncObjectConfigDataSourceInfo(profileId, contractId, appId);
                    // Captures the stored credentials of this contract, so they can be put back
                    // afterwards.
                    origUserId = configDataSourceInfo.GetUserId();
                    origPassword = configDataSourceInfo.GetPassword();
                    error = configDataSourceInfo.ValidateCredentials(username, password, savePassword );
                    // The originals are restored whether or not validation succeeded, so
                    // validating leaves the contract's saved credentials as they were.
                    configDataSourceInfo.SetUserId(origUserId);
                    configDataSourceInfo.SetPassword(origPassword);
                    if (error != (int)SyncResult.SUCCESS)
                    {
                        System.Diagnostics.Trace.WriteLine(String.Format("GrpWseDatasourceProvider:ValidateCredentials - ValidateCredentials returned {0}", error));
                        break;
                    }
                }
            }

            return error;
 
        }

    }
}
