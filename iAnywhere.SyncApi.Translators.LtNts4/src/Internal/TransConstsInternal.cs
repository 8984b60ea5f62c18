/*
 * Holds the fixed values the LtNts4 translator relies on, each exposed as a read-only static
 * property that returns a literal. These values are the translator's short name, the keys under
 * which its general preferences are read and written, and the numeric ids passed to the
 * data-source configuration object. The public wrappers in the parent namespace (TransConsts,
 * LtNts4GeneralPreferencesXpaths, Settings, StringIds) forward to these properties, while
 * LtNts4DatasourceProvider reads AvailableDataInternal directly. All four classes carry
 * ComVisible(false), hold no state, and return the same value on every call.
 */
namespace iAnywhere.SyncApi.Translators.LtNts4.Internal
{
    using System;
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TransConstsInternal
    {
        /// <summary>
        /// Returned by TransConsts.TranslatorShortName, which LtNts4GeneralProvider passes as the
        /// section name on every preference read and write and LtNts4DatasourceProvider passes to
        /// GetSyncObjectConfigDataSourceInfo. Changing this literal makes all of those calls target
        /// a different section than before.
        /// </summary>
        public static string TRANS_SUBDIR_NAME
        {
            get
            {
                return "LtNts4";
            }
        }
        /// <summary>
        /// Only static members are declared, so an instance carries nothing; this constructor just
        /// allows one to be created.
        /// </summary>
        public TransConstsInternal()
        {
        }

    }
    /// <summary>
    /// Keys passed to the preferences manager. Where a trailing comment names a value type,
    /// LtNts4GeneralProvider must use the matching typed call on that key: text, encrypted text,
    /// bool or integer.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PreferenceXpathsInternal
    {
        public static string PREFMAN_XPATH_PREF_LTNTS4_CALENDAR_ENTRY_TYPE
        {
            get
            {
                return "CalendarEntryType";
            }
        } // Int
        public static string PREFMAN_XPATH_PREF_LTNTS4_ADDITIONAL_PATH
        {
            get
            {
                return "AdditionalPath";
            }
        }
        public static string PREFMAN_XPATH_PREF_LTNTS4_DECRYPT_EMAIL
        {
            get
            {
                return "DecryptEmail";
            }
        } // Bool
        public static string PREFMAN_XPATH_PREF_LTNTS4_NOTES_INI_FILENAME
        {
            get
            {
                return "NotesINIFilename";
            }
        } // String
        public static string PREFMAN_XPATH_PREF_LTNTS4_PHOTOLINK_ENABLED
        {
            get
            {
                return "PhotoLinkEnabled";
            }
        }
        /// <summary>
        /// Password and ActivePassword are two separate encrypted slots: the
        /// LtNts4GeneralProvider.Password setter writes the value into one and blanks the other,
        /// depending on SavePassword.
        /// </summary>
        public static string PREFMAN_XPATH_PREF_LTNTS4_PASSWORD
        {
            get
            {
                return "Password";
            }
        } // Encrypted String
        public static string PREFMAN_XPATH_PREF_LTNTS4_ACTIVEPASSWORD
        {
            get
            {
                return "ActivePassword";
            }
        } // Encrypted String
        public static string PREFMAN_XPATH_PREF_LTNTS4_SAVE_PASSWORD
        {
            get
            {
                return "SavePassword";
            }
        } // Bool
        public static string PREFMAN_XPATH_PREF_LTNTS4_SHOWSHAREDCALS_NEW_FEATURE_MESSAGE
        {
            get
            {
                return "ShowSharedCalsNewFeatureMsg";
            }
        }
        public static string PREFMAN_XPATH_PREF_LTNTS4_SYNC_SHARED_CALENDARS
        {
            get
            {
                return "SyncSharedCalendars";
            }
        } // Bool
        public static string PREFMAN_XPATH_PREF_LTNTS4_DISABLE_ATTENDEE_FIELDS
        {
            get
            {
                return "DisableAttendeeFields";
            }
        }
        public static string PREFMAN_XPATH_PREF_LTNTS4_DISABLE_MAIL_FOLDERS
        {
            get
            {
                return "DisableMailFolders";
            }
        }
        public static string PREFMAN_XPATH_PREF_LTNTS4_ENABLE_VIEW_FORM_SELECTION
        {
            get
            {
                return "EnableViewFormSelection";
            }
        }
        /// <summary>
        /// Unlike the other keys, this value begins with a slash and a parent element, so it is a
        /// rooted path rather than a bare element name. It is reached through
        /// Settings.SharedCalendarsAllowed, not through LtNts4GeneralPreferencesXpaths.
        /// </summary>
        public static string PREFMAN_XPATH_SETTING_LTNTS4_SHARED_CALENDARS_ALLOWED
        {
            get
            {
                return "/Settings/SharedCalendarsAllowed";
            }
        }
    }
    /// <summary>
    /// Ids reached through the public StringIds wrappers. The five calendar entry type ids are
    /// consecutive, and LtNts4DatasourceProvider.NotesCalendarTypes passes them to GetStringValue
    /// in declaration order, Appointment first and Reminder last.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StringIdsInternal
    {
        public static int TRANSLATOR_STRING_ID_PASSWORD
        {
            get
            {
                return 107;
            }
        }
        public static int IDS_CalEntryType_Appointment
        {
            get
            {
                return 91;
            }
        }
        public static int IDS_CalEntryType_Meeting
        {
            get
            {
                return 92;
            }
        }
        public static int IDS_CalEntryType_AllDayEvent
        {
            get
            {
                return 93;
            }
        }
        public static int IDS_CalEntryType_Anniversary
        {
            get
            {
                return 94;
            }
        }
        public static int IDS_CalEntryType_Reminder
        {
            get
            {
                return 95;
            }
        }
    }
    /// <summary>
    /// Selectors passed to ConfigDataSourceInfo.GetDataSourceString by LtNts4DatasourceProvider. It
    /// reads server name, database filename and title in its constructor, and the display name,
    /// data directory, browse filter and INI check message on demand through its properties.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AvailableDataInternal
    {
        public static int LN_TRANSLATOR_STRING_ID_SERVERNAME
        {
            get
            {
                return 1;
            }
        }
        public static int LN_TRANSLATOR_STRING_ID_DATABASEFILENAME
        {
            get
            {
                return 2;
            }
        }
        public static int LN_TRANSLATOR_STRING_ID_DATABASETITLE
        {
            get
            {
                return 3;
            }
        }
        public static int LN_TRANSLATOR_STRING_ID_NOTESDATADIRECTORY
        {
            get
            {
                return 4;
            }
        }
        /// <summary>
        /// Also exposed as StringIds.BrowseDialogFilter, so the same number is reachable from two
        /// public wrappers.
        /// </summary>
        public static int LN_TRANSLATOR_STRING_ID_BROWSEDIALOGFILTER
        {
            get
            {
                return 5;
            }
        }
        public static int LN_TRANSLATOR_STRING_ID_HELPBUTTONTEXT
        {
            get
            {
                return 6;
            }
        }
        public static int LN_TRANSLATOR_STRING_ID_CHECKNOTESINI
        {
            get
            {
                return 7;
            }
        }
        public static int LN_TRANSLATOR_STRING_ID_JOURNALNOTAVAILABLE
        {
            get
            {
                return 8;
            }
        }
        public static int LN_TRANSLATOR_STRING_ID_FULLSYNCREQUIRED
        {
            get
            {
                return 9;
            }
        }
        /// <summary>
        /// Sits outside the consecutive 1 to 9 run used by the other selectors. It is read both in
        /// the provider's constructor and by its DatabaseDisplayName property.
        /// </summary>
        public static int LN_TRANSLATOR_STRING_ID_DATABASEDISPLAYNAME
        {
            get
            {
                return 16385;
            }
        }
    }
}
