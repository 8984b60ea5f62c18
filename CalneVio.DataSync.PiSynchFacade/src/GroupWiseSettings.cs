/*
 * Holds a translator profile's credentials and address-book choice, reading and writing them
 * through SDK provider objects. The user name and remember-password flag pass straight through to
 * the profile provider. The password is cached in a field, and the selected address book is kept
 * locally until Save. Setters raise one of two modified flags, and Save writes only the groups
 * whose flag is set, the profile group first and the data source second. The data-source provider
 * is created the first time AvailableAddressbooks is read, and the selected address book is only
 * read from the provider after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using iAnywhere.SyncApi.Configuration;
using iAnywhere.SyncApi.Translators.GrpWse;
using CalneVio.Common;
using CalneVio.Services.Logging;
using log4net;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    ///     Represents the settings for the GrpWse Translator.
    ///     <para/>
    ///     This class allows the following data to be read and saved to and from a profile.
    ///     <list type="bullet">
    ///         <item>Username</item>
    ///         <item>Password</item>
    ///         <item>Remember Password</item>
    ///         <item>Selected Address Books</item>
    ///     </list>
    /// </summary>
    public class GroupWiseSettings : TranslatorSettingsData
    {
        #region Group Setting and Data
        
        /// <summary>
        /// Set by the UserName and SavePassword setters only when a profile provider exists, but
        /// always set by the Password setter; tells Save to write the profile group.
        /// </summary>
        private bool _profilePreferencesModified = false;
        /// <summary>
        /// Set only when SelectedAddressbook accepts a value; tells Save to apply the active data
        /// source.
        /// </summary>
        private bool _dataSourcePreferencesModified = false;
        /// <summary>
        /// Stays null until AvailableAddressbooks first runs, and every address-book member checks
        /// it for null before use.
        /// </summary>
        GrpWseDatasourceProvider _GrpWseDatasourceProvider;
        GrpWseGeneralProvider _GrpWseGeneralProvider;
        /// <summary>
        /// When null (second constructor given null), UserName returns "", SavePassword false and
        /// IsPasswordValid false, and Save skips the profile step.
        /// </summary>
        GrpWseProfileProvider _GrpWseProfileProvider;
        /// <summary>
        /// Local copy of the password; the provider only receives it during Save.
        /// </summary>
        private string _password;
        /// <summary>
        /// Cache for AvailableAddressbooks; an empty list is treated the same as not loaded.
        /// </summary>
        private List<string> _availableAddressbooks = null;
        /// <summary>
        /// Empty means not yet known, which lets the getter ask the provider.
        /// </summary>
        private string _selectedAddressbook = string.Empty;

        internal override string TranslatorName
        {
            get { return TransConsts.TranslatorShortName; }
        }

        private iAnywhere.SyncApi.PreferencesManager SyncSdkPreferencesManager { get; set; }

        #endregion Group Setting And Data

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public GroupWiseSettings(SynchEngine engine, iAnywhere.SyncApi.SyncObject syncObject_, IBasicSynchConfiguration configBase, SynchProfile profile)
            : base(engine, syncObject_, configBase, profile)
        {
            // The general provider is built first because the profile provider is constructed on
            // top of it; no data-source provider is created here.
            AccessProperty(delegate()
            {
                _GrpWseGeneralProvider = new GrpWseGeneralProvider();
                _GrpWseProfileProvider = new GrpWseProfileProvider(_GrpWseGeneralProvider);
            }
            );
        }

        /// <summary>
        /// Takes an already built profile provider and passes nulls and zeros to the base; no
        /// general or data-source provider is created by this constructor.
        /// </summary>
        public GroupWiseSettings(GrpWseProfileProvider dataProvider)
            : base(null, null, 0, 0, 0, 0)
        {
            _GrpWseProfileProvider = dataProvider;
        }
        #endregion Constructor

        /// <summary>
        /// Get or set the username pref
        /// </summary>
        public String UserName
        {
            get 
            {
                String userName = "";
                if (_GrpWseProfileProvider != null)
                {
                    AccessProperty(delegate()
                      {
                          userName = _GrpWseProfileProvider.Username;
                      }
                  );
                }
                return userName; 
            }
            set 
            {
                String userName = value;
                if (_GrpWseProfileProvider != null)
                {
                    AccessProperty(delegate()
                    {
                        _GrpWseProfileProvider.Username = userName;
                        _profilePreferencesModified = true;
                    }
                    );
                }
            }
        }

        /// <summary>
        /// Get or set the password pref
        /// </summary>
        public String Password
        {
            // Loads from the provider only while the cached value is null or empty, so a non-empty
            // value set locally is never replaced by a read.
            get 
            {
                if (string.IsNullOrEmpty(_password) && _GrpWseProfileProvider != null)
                {
                    AccessProperty(() => _password = _GrpWseProfileProvider.Password);
                }

                return _password; 
            }
            // Unlike UserName, this does not touch the provider; the value reaches it only in
            // Save, and the modified flag is set even when no provider exists.
            set
            {
                _password = value;
                _profilePreferencesModified = true;
            }
        }

        /// <summary>
        /// Get or set the save password pref
        /// </summary>
        public bool SavePassword
        {
            get 
            {
                bool savePassword = false;
                if (_GrpWseProfileProvider != null)
                {
                    AccessProperty(delegate()
                    {
                        savePassword = _GrpWseProfileProvider.SavePassword;
                    }
                    );
                }
                return savePassword; 
            }
            set 
            {
                bool savePassword = value;
                if (_GrpWseProfileProvider != null)
                {
                    AccessProperty(delegate()
                    {
                        _GrpWseProfileProvider.SavePassword = savePassword;
                        _profilePreferencesModified = true;
                    }
                    );
                }
            }
        }

        /// <summary>
        /// Get a list of available addressbooks from translator
        /// </summary>
        public List<string> AvailableAddressbooks
        {
            // An empty result leaves the cache empty, so each read asks the provider again until
            // at least one address book comes back.
            get
            {
                if (_availableAddressbooks == null || _availableAddressbooks.Count == 0)
                {
                    _availableAddressbooks = new List<string>();

                    if (_GrpWseDatasourceProvider == null)
                        _GrpWseDatasourceProvider = new GrpWseDatasourceProvider(ProfileId, ContractId, AppId);

                    _availableAddressbooks = GetListOfAddressBooks();
                }
                return _availableAddressbooks;
            }
        }

        /// <summary>
        /// Get or set the selected address book
        /// </summary>
        public string SelectedAddressbook
        {
            get
            {
                if (_GrpWseDatasourceProvider != null && string.IsNullOrEmpty(_selectedAddressbook))
                {
                    AccessProperty(() => _selectedAddressbook = _GrpWseDatasourceProvider.GetActiveDataSource());
                }
                
                return _selectedAddressbook;
            }
            // A value not in AvailableAddressbooks is ignored without error and leaves the
            // modified flag unset; reading AvailableAddressbooks here also creates the data-source
            // provider that Save needs for this step.
            set
            {
                if (AvailableAddressbooks.Contains(value))
                {
                    _selectedAddressbook = value;
                    _dataSourcePreferencesModified = true;
                }
            }
        }

        /// <summary>
        /// Validate the Password
        /// </summary>
        public bool IsPasswordValid
        {
            // True only when a profile provider exists, Password is not null and
            // ValidateCredentials returns 0; an empty password is still sent. Password yields the
            // local value if one is set, otherwise the one stored in the provider.
            get
            {
                bool valid = false;
                if (_GrpWseProfileProvider != null)
                {
                    AccessProperty(delegate()
                    {
                        if (this.Password != null)
                        {                         
                            DumpData();
                            iAnywhere.SyncApi.SyncObject.Instance.SyncLog.LogMessage(1, string.Format("TORRORA::: Begin Validation"));
                            int rcvd = _GrpWseProfileProvider.ValidateCredentials(UserName, Password, SavePassword); 
                            iAnywhere.SyncApi.SyncObject.Instance.SyncLog.LogMessage(1, string.Format("TORRORA::: End Validation"));
                            DumpData();
                            iAnywhere.SyncApi.SyncObject.Instance.SyncLog.LogMessage(1, string.Format("TORRORA::: Translator Id = {0} should be {1} = groupwise",
                                EndpointManager.GetTransType(this.TranslatorId), 221));                        
                            valid = (rcvd == 0); // 0 == Active
                        }
                    }
                    );
                }
                return valid;
            }
        }

        /// <summary>
        /// Saves the current instance to the current profile.
        /// If newTargetEndpoint or newContract should be modified it has to be done before calling Save().
        /// </summary>
        /// <returns>return if save succeded.</returns>
        public override bool Save()
        {
            // Combined with &= below, so any failed provider call leaves it false.
            bool success = true;

            AccessProperty(delegate()
            {
                if (_profilePreferencesModified && _GrpWseProfileProvider != null)
                {
                    _GrpWseProfileProvider.Username = UserName;
                    _GrpWseProfileProvider.SavePassword = SavePassword;
                    _GrpWseProfileProvider.Password = string.Empty; // To invalid password that has been validated.
                    success &= _GrpWseProfileProvider.Save();

                    //metadata is saved with current provider state so we have to override password
                    //with correct password - unless we do not want to save the password
                    _GrpWseProfileProvider.Password = Password;
                    // With SavePassword false only the first save, holding an empty password, is
                    // made; with true a second save stores the real one. Either way the provider
                    // keeps the password in memory afterwards.
                    if (this.SavePassword)
                    {
                        success &= _GrpWseProfileProvider.Save();
                    }
                }                

                // The address-book step runs only if the profile step did not fail, so a failed
                // profile save leaves the active data source unchanged.
                if (success && _dataSourcePreferencesModified && _GrpWseDatasourceProvider != null)
                {
                    success &= _GrpWseDatasourceProvider.SetActiveDataSource(_selectedAddressbook);
                }

            }
                );

            return success;
        }

        /// <summary>
        /// Returns an empty list when the data-source provider does not exist; otherwise returns
        /// the provider's list as given, logging the count and each name at debug level.
        /// </summary>
        private List<string> GetListOfAddressBooks()
        {

            List<string> availableAddressbooks = new List<string>();
            int success = 0;

            if (success == 0 && _GrpWseDatasourceProvider != null)
            {
                AccessProperty(delegate()
                {
                    availableAddressbooks = _GrpWseDatasourceProvider.GetAvailableDataSources();
                });

            }
            LogService.Logger.DebugFormat("number of available addressbooks={0}", availableAddressbooks.Count);
            foreach (string addressbook in availableAddressbooks)
            {
                LogService.Logger.DebugFormat("Addressbook name:{0}", addressbook);
            }

            return availableAddressbooks;
        }

    }
}
