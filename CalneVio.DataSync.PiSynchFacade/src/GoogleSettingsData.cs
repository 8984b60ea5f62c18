/*
 * Google translator settings built on TranslatorSettingsData, whose constructor receives the
 * engine, sync object, configuration and profile, and whose GetText, SetText, GetBool, SetBool and
 * Save do the preference access. Each property maps to one absolute preference path. Its cache
 * field starts null, the first get fills it, and a set replaces it before writing. GetDataPath
 * builds per-category paths, and SaveGoogle passes the base Save result straight back.
 */
using System;
using CalneVio.Services.Logging;
using iAnywhere.SyncApi;
using log4net;
using iAnywhere.SyncApi.Configuration;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// Settings for the "Google" translator. Values are read lazily and cached, and each setter
    /// writes through to the preferences right away.
    /// </summary>
    public class GoogleSettingsData : TranslatorSettingsData
    {

        #region Private Constant

        /// <summary>
        /// These are the segments GetDataPath appends after "/Preferences/". PiCategory.Notes uses
        /// the "Memos" segment, not "Notes".
        /// </summary>
        private const string _calendarDataPath = "Calendar";
        private const string _contactsDataPath = "Contacts";
        private const string _tasksDataPath = "Tasks";
        private const string _memosDataPath = "Memos";

        #endregion  Private Constant

        #region Group Setting and Data

        /// <summary>
        /// Null means not yet read. Setting UserName or Password to null clears the cache, so the
        /// next get reads the preference again.
        /// </summary>
        private string _userName = null;
        private string _password = null;
        private bool? _savePassword = null;

        internal override string TranslatorName
        {
            get { return "Google"; }
        }

        /// <summary>
        /// Each path starts at the preferences root, the same "/Preferences/" prefix that
        /// GetDataPath builds on.
        /// </summary>
        public static string PREFMAN_XPATH_PREF_GOOGLE_DISPLAY_NAME
        {
            get { return ("/Preferences/DisplayName"); }
        }

        public static string PREFMAN_XPATH_PREF_GOOGLE_PASSWORD
        {
            get { return ("/Preferences/Password"); }
        }

        public static string PREFMAN_XPATH_PREF_GOOGLE_SAVE_PASSWORD
        {
            get { return ("/Preferences/SavePassword"); }
        }

        public static string PREFMAN_XPATH_PREF_GOOGLE_URL
        {
            get { return ("/Preferences/URL"); }
        }

        public static string PREFMAN_XPATH_PREF_GOOGLE_USERNAME
        {
            get { return ("/Preferences/UserId"); }
        }

        public static string PREFMAN_XPATH_SETTING_GOOGLE_SHARED_CALENDARS_ALLOWED
        {
            get { return ("/Preferences/SharedCalendarsAllowed"); }
        }

        #endregion Group Setting And Data

        #region Constructor

        /// <summary>
        /// Nothing is read here; every cache stays empty until its first get.
        /// </summary>
        public GoogleSettingsData(SynchEngine engine, iAnywhere.SyncApi.SyncObject syncObject_, IBasicSynchConfiguration configBase, SynchProfile profile)
            : base(engine, syncObject_, configBase, profile)
        {
        }

        #endregion Constructor

        /// <summary>
        /// Builds the per-category preference path; for example, Tasks gives "/Preferences/Tasks/".
        /// Categories not listed here throw ArgumentException.
        /// </summary>
        internal string GetDataPath(PiCategory piCategory)
        {
            string retValue = "/Preferences/";
            switch (piCategory)
            {
                case PiCategory.Calendar:
                    retValue += _calendarDataPath;
                    break;
                case PiCategory.Contacts:
                    retValue += _contactsDataPath;
                    break;
                case PiCategory.Tasks:
                    retValue += _tasksDataPath;
                    break;
                // For example, Notes gives "/Preferences/Memos/".
                case PiCategory.Notes:
                    retValue += _memosDataPath;
                    break;
                default:
                    throw new ArgumentException("Unsupport PiCatogory");
            }

            // Every returned path ends with a slash, after the category segment.
            retValue += "/";
            return retValue;
        }

        public string UserName
        {
            get 
            { 
                if (_userName == null)
                {
                    // Set to empty before the read so that a missing preference is cached as empty
                    // and not read again on every access.
                    _userName = "";
                    GetText(PREFMAN_XPATH_PREF_GOOGLE_USERNAME, false, ref _userName);
                }
                return _userName; 
            }
            set 
            { 
                // The cache is updated before the write, so a later get returns this value without
                // reading the preference.
                _userName = value;
                SetText(PREFMAN_XPATH_PREF_GOOGLE_USERNAME, false, _userName);
            }
        }

        public string Password
        {
            get 
            { 
                if (_password == null)
                {
                    _password = "";
                    // The true argument, unlike the user name read, marks the password for the
                    // protected read and write path.
                    GetText(PREFMAN_XPATH_PREF_GOOGLE_PASSWORD, true, ref _password);                    
                }
                return _password; 
            }
            set 
            { 
                _password = value;
                SetText(PREFMAN_XPATH_PREF_GOOGLE_PASSWORD, true, _password);
            }
        }

        public bool SavePassword
        {
            get 
            { 
                // The nullable field separates a value not yet read from a stored false.
                if (!_savePassword.HasValue)
                {
                    // False is the starting value handed to GetBool by reference. Whatever it
                    // holds afterwards is cached, so the preference is read at most once until the
                    // property is set.
                    bool value = false;
                    GetBool(PREFMAN_XPATH_PREF_GOOGLE_SAVE_PASSWORD, ref value);
                    _savePassword = value;
                }
                return _savePassword.Value;
            }
            set 
            { 
                _savePassword = value;                
                // The value written is the one just cached, so the cache and the preference agree
                // after the set.
                SetBool(PREFMAN_XPATH_PREF_GOOGLE_SAVE_PASSWORD, _savePassword.Value);
            }
        }

        /// <summary>
        /// This adds nothing to base.Save; the caller gets the same success flag.
        /// </summary>
        public bool SaveGoogle()
        {
            return base.Save();
        }
    }  
}
