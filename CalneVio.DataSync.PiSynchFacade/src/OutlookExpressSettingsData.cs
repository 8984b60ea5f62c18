/*
 * Gives lazily cached, typed access to stored preferences through inherited helpers. The user
 * name, password and save-password flag are each read once with GetText or GetBool at fixed
 * /Preferences paths. Each set writes straight back with SetText or SetBool. GetDataPath maps a
 * PiCategory to its per-category preference folder, and SaveYahoo forwards to the inherited Save.
 */
using System;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Translators.LtNts4;
using iAnywhere.SyncApi.Translators.MSOL;
using System.Globalization;
using CalneVio.DataSync.PiSynchFacade;

public class OutlookExpressSettingsData : TranslatorSettingsData
{

    internal override String TranslatorName { get { return "Outlook"; } }

    public static String PREFMAN_XPATH_PREF_YAHOO_PASSWORD { get { return "/Preferences/Password"; } }

    public static String PREFMAN_XPATH_PREF_YAHOO_SAVE_PASSWORD { get { return "/Preferences/SavePassword"; } }

    public static String PREFMAN_XPATH_PREF_YAHOO_YAHOOID { get { return "/Preferences/YahooID"; } }

    private const string _calendarDataPath = "Calendar";
    private const string _contactsDataPath = "Contacts";
    private const string _tasksDataPath = "Tasks";
    private const string _memosDataPath = "Memos";

    private string _userName;
    private string _password;
    private bool?  _savePassword;

    private PreferencesManager  SyncSdkPreferencesManager { get; set; }

    public OutlookExpressSettingsData(SynchEngine engine, SyncObject syncObject_, IBasicSynchConfiguration configBase, SynchProfile profile)
        : base(engine, syncObject_, configBase, profile)
    {
    }

    /// <summary>
    /// Builds the folder path for a category, e.g. PiCategory.Tasks gives "/Preferences/Tasks/"
    /// with a trailing slash; any category other than the four handled throws ArgumentException.
    /// </summary>
    internal string GetDataPath( PiCategory piCategory )
    {
        string path = "/Preferences/";
        switch( piCategory )
        {
            case PiCategory.Calendar:
                path += _calendarDataPath;
                break;
            case PiCategory.Contacts:
                path += _contactsDataPath;
                break;
            case PiCategory.Tasks:
                path += _tasksDataPath;
                break;
            case PiCategory.Notes:
                path += _memosDataPath;
                break;
            default:
                throw new ArgumentException( "Unsupport PiCatogory" );
        }
        path += "/";
        return path;
    }

    public String UserName
    {
        get
        {
            // The field is made non-null before the read, so a read that leaves it untouched still
            // caches the empty string and the stored value is not fetched again; the setter
            // updates the cache and writes through at once.
            if (_userName == null)
            {
                _userName = "";
                GetText(PREFMAN_XPATH_PREF_YAHOO_YAHOOID, false, ref _userName);
            }
            return _userName;
        }
        set
        {
            _userName = value;
            SetText(PREFMAN_XPATH_PREF_YAHOO_YAHOOID, false, _userName);
        }
    }

    public String Password
    {
        get
        {
            if (_password == null)
            {
                _password = "";
                // Same pattern as UserName, but passes true for the second argument where UserName
                // passes false.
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

    public bool SavePassword
    {
        get
        {
            // The nullable field records whether the flag has been loaded: null means not yet
            // read, so a stored false is cached too and not read again.
            if (_savePassword == null)
            {
                bool sp = false;
                GetBool(PREFMAN_XPATH_PREF_YAHOO_SAVE_PASSWORD, ref sp);
                _savePassword = sp;
            }
            return (bool)_savePassword;
        }
        set
        {
            _savePassword = value;
            SetBool(PREFMAN_XPATH_PREF_YAHOO_SAVE_PASSWORD, (bool)_savePassword);
        }
    }

    public bool SaveYahoo()
    {
        return Save();
    }

}
