/*
 * Reads and writes the LtNts4 translator's general preferences (INI filename, the password pair,
 * the save-password flag, calendar entry type, email decryption and shared calendars) through the
 * shared PreferencesManager, always under the TransConsts.TranslatorShortName section. Only the
 * NotesINIFilename setter saves by itself; the other setters leave saving to Save, which the
 * preference groups call from SavePreferenceGroup. The password lives in one of two encrypted
 * slots chosen by SavePassword, and ActivePassword and IsNotesPasswordAvailable read across both.
 * ValidateCredentials stores new credentials, checks them against each selected contract's data
 * source, and puts the previous pair back when a check rejects them.
 */
namespace iAnywhere.SyncApi.Translators.LtNts4
{
    using System;
    using iAnywhere.SyncApi;
    using iAnywhere.SyncApi.Configuration;
    using iAnywhere.SyncApi.Contracts;
    using iAnywhere.SyncApi.DataSources;
    using iAnywhere.SyncApi.Translators.LtNts4.Internal;
    using iAnywhere.SyncApi.General;

    /// <summary>
    /// Manages the General Preferences that are not already available elsewhere.
    /// </summary>
    public class LtNts4GeneralProvider : GeneralProvider
    {
        /// <summary>
        /// Same literal as TransConsts.TranslatorShortName, which is the value the preference calls
        /// actually use.
        /// </summary>
        public const string TranslatorShortName = "LtNts4";
        /// <summary>
        /// ValidateCredentials compares this with the global default translator type to choose
        /// between a contract's default SyncApp id and its other SyncApp id.
        /// </summary>
        public const int TranslatorType = 201;

        /// <summary>
        /// Obtained once in the constructor; every property and Save go through it.
        /// </summary>
        private PreferencesManager preferenceManager;

        /// <summary>
        /// Initializes an instance of the <see cref="LtNts4GeneralProvider"/>.
        /// </summary>
        public LtNts4GeneralProvider()
        {
            preferenceManager = SyncObject.Instance.GetPreferencesManager();
        }

        /// <summary>
        /// get or set the Notes Ini Filename 
        /// </summary>
        public string NotesINIFilename
        {
            get
            {
                string notesINIFilename = "";

                // The local starts as an empty string, so if the manager does not assign it the
                // getter returns empty rather than null.
                preferenceManager.GetGeneralText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.NotesINIFilename, ref notesINIFilename);
                return notesINIFilename;
            }

            set
            {
                // Saves and raises PropertyChanged only when SetGeneralText reports true. On false
                // neither happens, so nothing bound to the property is notified.
                if ( preferenceManager.SetGeneralText( TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.NotesINIFilename, value, false ) )
                {
                    preferenceManager.Save(TransConsts.TranslatorShortName);
                    OnPropertyChanged("NotesINIFilename");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Notes Password.
        /// </summary>
        public string Password
        {
            get
            {
                string notesPassword = "";

                preferenceManager.GetGeneralEncryptedText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.Password, ref notesPassword);

                return notesPassword;
            }
            set
            {
                // The setter reads SavePassword first, so SavePassword must already hold the
                // intended value before Password is assigned.
                if (SavePassword)
                {
                    preferenceManager.SetGeneralEncryptedText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.Password, value);
                    // Blanking the active slot matters because the ActivePassword getter prefers a
                    // non-empty active value over the saved one.
                    preferenceManager.SetGeneralEncryptedText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.ActivePassword, "");
                }
                else
                {
                    preferenceManager.SetGeneralEncryptedText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.Password, "");
                    // With saving off, the saved slot is cleared and the value lives only in
                    // ActivePassword. For example, SavePassword false and value "x" makes Password
                    // read "" and ActivePassword read "x".
                    preferenceManager.SetGeneralEncryptedText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.ActivePassword, value); 
                }
            }
        }

        /// <summary>
        /// Gets or sets the SavePassword setting
        /// </summary>
        public bool SavePassword
        {
            get
            {
                bool notesSavePassword = false;

                // Reads false if the manager does not assign the value.
                preferenceManager.GetGeneralBool(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.SavePassword, ref notesSavePassword);

                return notesSavePassword;
            }
            set
            {
                preferenceManager.SetGeneralBool(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.SavePassword, value, false);
            }
        }

        /// <summary>
        /// Gets or sets the Calendar Entry type
        /// </summary>
        public Int32 CalendarEntryType 
        { 
            get 
            {
                Int32 calendarEntryType = 0;

                // Stored as an integer; reads 0 if the manager does not assign it.
                preferenceManager.GetGeneralInteger(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.CalendarEntryType, ref calendarEntryType);

                return calendarEntryType;
            }
            set
            {
                preferenceManager.SetGeneralInteger(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.CalendarEntryType, value, false);
            }
        } 

        /// <summary>
        /// Decrypt Email setting
        /// </summary>
        public bool DecryptEmail 
        { 
            get 
            {
                bool decryptEmail = false;

                preferenceManager.GetGeneralBool(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.DecryptEmail, ref decryptEmail);

                return decryptEmail;
            }
            set
            {
                preferenceManager.SetGeneralBool(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.DecryptEmail, value, false);
            }
        } 

        /// <summary>
        /// get or sets the status of the include shared calendars preference
        /// </summary>
        public bool SyncSharedCalendars 
        { 
            get 
            {
                    bool includeSharedCalendars = false;

                    preferenceManager.GetGeneralBool(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.SyncSharedCalendars, ref includeSharedCalendars);

                    return includeSharedCalendars;
            }
            set
            {
                preferenceManager.SetGeneralBool(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.SyncSharedCalendars, value, false);
            }
        } 

        /// <summary>
        /// Gets the availability of the Notes Password in the general preferences.
        /// </summary>
        public bool IsNotesPasswordAvailable
        {
            get
            {
                // Either slot being non-empty counts. A password entered with saving off therefore
                // still makes GetServerList in LtNts4DatasourceProvider query the available
                // servers, instead of offering only Local.
                if ((Password != null) && (Password.Length > 0))
                {
                    return true;
                }
                if ((ActivePassword != null) && (ActivePassword.Length > 0))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the active password, falling back to the saved password.
        /// </summary>
        public string ActivePassword
        {
            get
            {
                string activePassword = "";
                preferenceManager.GetGeneralEncryptedText(TransConsts.TranslatorShortName, LtNts4GeneralPreferencesXpaths.ActivePassword, ref activePassword);
                // A non-empty active value wins; otherwise the saved Password is returned. With
                // SavePassword true the setter has blanked the active slot, so this yields the
                // saved password.
                if (activePassword.Length > 0)
                {
                    return activePassword;
                }
                return Password;
            }
        }

        /// <summary>
        /// Attempts to save all preferences set in the general provider.
        /// </summary>
        /// <returns>Save result, indicates success or failure.</returns>
        public bool Save()
        {
            try
            {
                // Returns the manager's result. Any exception is swallowed and reported as false.
                return preferenceManager.Save(TransConsts.TranslatorShortName);
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Validate the Lotus Notes Credentials
        /// </summary>
        /// <param name="User">The user name.</param>
        /// <param name="Password">The password.</param>
        /// <param name="SavePassword">Whether the password is to be saved.</param>
        /// <returns>The error code of the validation, 0 on success.</returns>
        public int ValidateCredentials(string User, string Password, bool SavePassword)
        {
            int returnValue = 0;
            bool reset = false;

            SyncAPI.Error.ClearError();

            // Captures the old flag and password so both can be restored if the new credentials
            // are rejected.
            bool oldSavePassword = this.SavePassword;
            // With saving on, the old password sits in the saved slot. Otherwise ActivePassword
            // gives the unsaved value, or the saved one if the active slot is empty.
            string oldPassword = oldSavePassword ? this.Password : this.ActivePassword;

            // SavePassword is assigned before Password because the Password setter uses it to pick
            // the slot.
            this.SavePassword = SavePassword;
            this.Password = Password;

            // The new pair is written out before any contract is checked; the return value is
            // ignored.
            Save();
            int iCountProf;
            // Walks every contract of the active profile, checks only the selected ones, and stops
            // at the first nonzero result.
            for (iCountProf = 0; iCountProf < SyncAPI.ActiveProfile.ContractCount; iCountProf++)
            {
                Contract Con = SyncAPI.ActiveProfile.GetContract(iCountProf);
                if (Con.Selected)
                {
                    int iContId = Con.ContractId;
                    int iAppIds;
                    // The translator's own type decides which of the contract's two SyncApp ids
                    // addresses this translator's data source.
                    if (TranslatorType == SyncAPI.GlobalProvider.DefaultTranslatorType)
                        iAppIds = Con.DefaultSyncAppId;
                    else
                        iAppIds = Con.OtherSyncAppId;

                    ConfigDataSourceInfo dataSourceInfo = SyncObject.Instance.GetSyncObjectConfigDataSourceInfo(SyncAPI.ActiveProfile.Id, iContId, iAppIds);
                    // returnValue is overwritten for each contract, so it keeps the last checked
                    // result, or the first failing one because of the break.
                    returnValue = dataSourceInfo.ValidateCredentials(User, Password, SavePassword);

                    if (returnValue != 0)
                    {
                        // Reset is triggered by either this error code or the exact description
                        // text. Any other failure still breaks the loop but leaves reset false.
                        if (SyncAPI.Error.Code == 20042)
                            reset = true;
                        if (SyncAPI.Error.Description == "Invalid Credentials")
                            reset = true;
                        break;
                    }
                }
            }

            // On rejection, SavePassword is restored before Password so the old password goes back
            // to its original slot. For example, with old flag false and active "a", the flag
            // returns to false and the setter writes "a" into ActivePassword and blanks the saved
            // slot. The failing code is returned with the API error left set.
            if (reset)
            {
                this.SavePassword = oldSavePassword;
                this.Password = oldPassword;
                Save();
                return returnValue;
            }
            // Without a rejection, the new credentials are kept, any error from the loop is
            // cleared and 0 is returned, even when the loop stopped on a nonzero code that was not
            // a rejection.
            returnValue = 0;
            SyncAPI.Error.ClearError();
            return returnValue;
        }
    }
}
