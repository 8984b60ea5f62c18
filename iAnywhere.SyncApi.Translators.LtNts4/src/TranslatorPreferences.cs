/*
 * Publishes the LtNts4 constants under public names by forwarding each static getter to the
 * matching value in the Internal namespace, so the literals stay in one place.
 * LtNts4GeneralProvider takes its section name and preference keys from here, and
 * LtNts4DatasourceProvider takes the calendar entry type ids from StringIds. Interaction is the
 * exception: its getters return literals written directly in this file. Every class carries
 * ComVisible(false) and holds no state.
 */
namespace iAnywhere.SyncApi.Translators.LtNts4
{
    using iAnywhere.SyncApi;
    using iAnywhere.SyncApi.Configuration;
    using iAnywhere.SyncApi.Translators.LtNts4.Internal;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class TransConsts
    {
        /// <summary>
        /// Passed as the section name to every PreferencesManager call in LtNts4GeneralProvider,
        /// and as the translator name to GetSyncObjectConfigDataSourceInfo in
        /// LtNts4DatasourceProvider.
        /// </summary>
        public static string TranslatorShortName
        {
            get
            {
                return TransConstsInternal.TRANS_SUBDIR_NAME;
            }
        }
        public TransConsts()
        {
        }

    }
    /// <summary>
    /// Each property returns a string equal to its own name, e.g. Password returns "Password".
    /// Renaming a property does not change the stored key, which comes from
    /// PreferenceXpathsInternal.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LtNts4GeneralPreferencesXpaths
    {
        public static string CalendarEntryType
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_CALENDAR_ENTRY_TYPE;
            }
        }
        public static string AdditionalPath
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_ADDITIONAL_PATH;
            }
        }
        public static string DecryptEmail
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_DECRYPT_EMAIL;
            }
        }
        public static string NotesINIFilename
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_NOTES_INI_FILENAME;
            }
        }
        public static string PhotoLinkEnabled
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_PHOTOLINK_ENABLED;
            }
        }
        /// <summary>
        /// Password and ActivePassword are the two encrypted slots that LtNts4GeneralProvider
        /// switches between according to SavePassword.
        /// </summary>
        public static string Password
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_PASSWORD;
            }
        }
        public static string ActivePassword
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_ACTIVEPASSWORD;
            }
        }
        public static string SavePassword
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_SAVE_PASSWORD;
            }
        }
        public static string ShowSharedCalsNewFeatureMsg
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_SHOWSHAREDCALS_NEW_FEATURE_MESSAGE;
            }
        }
        public static string SyncSharedCalendars
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_SYNC_SHARED_CALENDARS;
            }
        }
        public static string DisableAttendeeFields
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_DISABLE_ATTENDEE_FIELDS;
            }
        }
        public static string DisableMailFolders
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_DISABLE_MAIL_FOLDERS;
            }
        }
        public static string EnableViewFormSelection
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_LTNTS4_ENABLE_VIEW_FORM_SELECTION;
            }
        }
    }
    /// <summary>
    /// Kept apart from the preference keys because its value is the rooted path
    /// "/Settings/SharedCalendarsAllowed" rather than a bare element name.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Settings
    {
        public static string SharedCalendarsAllowed
        {
            get
            {
                return PreferenceXpathsInternal.PREFMAN_XPATH_SETTING_LTNTS4_SHARED_CALENDARS_ALLOWED;
            }
        }
    }
    /// <summary>
    /// Integer ids for ConfigDataSourceInfo.GetStringValue. NotesCalendarTypes reads the five
    /// calendar entry ids in the order Appointment, Meeting, AllDayEvent, Anniversary, Reminder,
    /// and its list follows that order.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StringIds
    {
        public static int Password
        {
            get
            {
                return StringIdsInternal.TRANSLATOR_STRING_ID_PASSWORD;
            }
        }
        /// <summary>
        /// Draws on AvailableDataInternal, not StringIdsInternal, so it returns the same number as
        /// the selector LtNts4DatasourceProvider uses for its BrowseDialogFilter property.
        /// </summary>
        public static int BrowseDialogFilter
        {
            get
            {
                return AvailableDataInternal.LN_TRANSLATOR_STRING_ID_BROWSEDIALOGFILTER;
            }
        }
        public static int CalEntryTypeAppointment
        {
            get
            {
                return StringIdsInternal.IDS_CalEntryType_Appointment;
            }
        }
        public static int CalEntryTypeMeeting
        {
            get
            {
                return StringIdsInternal.IDS_CalEntryType_Meeting;
            }
        }
        public static int CalEntryTypeAllDayEvent
        {
            get
            {
                return StringIdsInternal.IDS_CalEntryType_AllDayEvent;
            }
        }
        public static int CalEntryTypeAnniversary
        {
            get
            {
                return StringIdsInternal.IDS_CalEntryType_Anniversary;
            }
        }
        public static int CalEntryTypeReminder
        {
            get
            {
                return StringIdsInternal.IDS_CalEntryType_Reminder;
            }
        }
    }
    /// <summary>
    /// Unlike the other classes in this file, these getters return literals written here rather
    /// than forwarding to the Internal namespace.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Interaction
    {
        public static string DataSources
        {
            get
            {
                return "DataSources";
            }
        }
        public static string IniLocation
        {
            get
            {
                return "IniLocation";
            }
        }
        /// <summary>
        /// Returns the same text as LtNts4GeneralPreferencesXpaths.Password, though the two come
        /// from separate literals.
        /// </summary>
        public static string Password
        {
            get
            {
                return "Password";
            }
        }
        public static string Settings
        {
            get
            {
                return "Settings";
            }
        }
    }
}
