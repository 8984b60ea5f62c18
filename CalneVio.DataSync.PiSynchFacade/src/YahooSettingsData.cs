using System;

using CalneVio.Common;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// Stores one online account's login settings under preference paths, read lazily and cached
    /// per instance.
    /// </summary>
    public class YahooSettingsData : TranslatorSettingsData
    {
        internal override string TranslatorName
        {
            // The translator name is the enum member name, so renaming Endpoint.Yahoo changes the
            // stored key.
            get { return Endpoint.Yahoo.ToString(); }
        }

        public static string PREFMAN_XPATH_PREF_YAHOO_PASSWORD
        {
            get
            {
                return "/Preferences/Password";
            }
        }
        public static string PREFMAN_XPATH_PREF_YAHOO_SAVE_PASSWORD
        {
            get
            {
                return "/Preferences/SavePassword";
            }
        }
        public static string PREFMAN_XPATH_PREF_YAHOO_YAHOOID
        {
            get
            {
                return "/Preferences/YahooID";
            }
        }

        const string _calendarDataPath = "Calendar";
        const string _contactsDataPath = "Contacts";
        const string _tasksDataPath = "Tasks";
        const string _memosDataPath = "Memos";

        /// <summary>
        /// Null means not yet read; an empty string is a valid cached result, so null is the only
        /// trigger for a reload.
        /// </summary>
        string _userName = null;
        string _password = null;
        bool? _savePassword = null;

        /// <summary>
        /// Builds the per-category preference folder, e.g. Calendar gives "/Preferences/Calendar/"
        /// with a trailing slash so callers can append a key.
        /// </summary>
        internal string GetDataPath(PiCategory piCategory)
        {
            string retVal = "/Preferences/";    //  /Preferences/

            // Notes maps to the "Memos" folder rather than a folder named after the category.
            switch (piCategory)
            {
                case PiCategory.Calendar:
                    retVal += _calendarDataPath;
                    break;

                case PiCategory.Contacts:
                    retVal += _contactsDataPath;
                    break;

                case PiCategory.Tasks:
                    retVal += _tasksDataPath;
                    break;

                case PiCategory.Notes:
                    retVal += _memosDataPath;
                    break;

                default:
                    // Any category outside the four mapped ones throws instead of returning a
                    // shared path.
                    throw new ArgumentException("Unsupport PiCatogory");
            }

            retVal += "/";                      // "/Preferences/Calendar/"

            return retVal;
        }

        private iAnywhere.SyncApi.PreferencesManager SyncSdkPreferencesManager
        {
            get;
            set;
        }

        public YahooSettingsData(SynchEngine engine, iAnywhere.SyncApi.SyncObject syncObject_, IBasicSynchConfiguration configBase, SynchProfile profile)
            : base(engine, syncObject_, configBase, profile)
        {
        }

        /// <summary>
        /// Attempts to retrieve the Yahoo Username, overwriting the previous results if necessary.
        /// If unable to retrieve the YahooID, this module will return an empty string.
        /// </summary>
        public string UserName
        {
            get
            {
                // Seeds the cache with an empty string before reading, so a failed read leaves an
                // empty name and is not retried.
                if (_userName == null)
                {
                    _userName = String.Empty;
                    GetText(PREFMAN_XPATH_PREF_YAHOO_YAHOOID, false, ref _userName);
                }
                return _userName;
            }
            set
            {
                // The setter writes through to the preference store at once; nothing is persisted
                // until Save runs.
                _userName = value;
                SetText(PREFMAN_XPATH_PREF_YAHOO_YAHOOID, false, _userName);
            }
        }

        /// <summary>
        /// Attempts to retrieve the Yahoo Password, overwriting the previous results if necessary.
        /// If unable to retrieve the password, this module will return an empty string.
        /// </summary>
        public string Password
        {
            get
            {
                if (_password == null)
                {
                    _password = String.Empty;
                    // The true flag here differs from the user name path, which passes false for
                    // the same call.
                    GetText(PREFMAN_XPATH_PREF_YAHOO_PASSWORD, true, ref _password);
                }
                return _password;
            }
            set
            {
                _password = value;
                SetText(PREFMAN_XPATH_PREF_YAHOO_PASSWORD, true, _password);
            }
        }

        /// <summary>
        /// Attempts to retrieve whether the Yahoo Password should be stored or not, overwriting the previous results if necessary.
        /// If unable to retrieve the value, this module will return false.
        /// </summary>
        public bool SavePassword
        {
            get
            {
                // The nullable flag distinguishes "never read" from a stored false.
                if (!_savePassword.HasValue)
                {
                    // Defaults to false when the stored value cannot be read.
                    var savePassword = false;
                    GetBool(PREFMAN_XPATH_PREF_YAHOO_SAVE_PASSWORD, ref savePassword);

                    _savePassword = savePassword;
                }
                return _savePassword.Value;
            }
            set
            {
                _savePassword = value;
                SetBool(PREFMAN_XPATH_PREF_YAHOO_SAVE_PASSWORD, _savePassword.Value);
            }
        }

        /// <summary>
        /// Persists every pending Set call made through the properties.
        /// </summary>
        public bool SaveYahoo()
        {
            return Save();
        }

    }
}
