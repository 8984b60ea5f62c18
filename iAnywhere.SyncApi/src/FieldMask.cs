/*
 * Defines integer codes naming record fields, grouped mostly in blocks by hundreds (custom slots
 * 71 to 90, meeting codes in the 100s, task codes in the 200s, contact codes in the 300s, note
 * page codes in the 600s, mail codes in the 700s and expense codes in the 900s). It also holds
 * enumerated values for completion status, priority, response, importance and availability, plus
 * bit masks for a flag word. IsFieldTypeOf is the only method: it ANDs a flag word with a mask and
 * reports whether any bit is shared. Being const, these numbers are compiled into any code that
 * uses them.
 */
using System;

namespace iAnywhere.SyncApi
{
    /// <remarks>
    /// Specifies the field types used when mapping a <see cref="iAnywhere.SyncApi.ConnectionDef.SyncRecord"/>
    /// to a <see cref="iAnywhere.SyncApi.ConnectionDef.Record"/> array.  Use these fields to build a map when
    /// calling <see cref="SyncRecord.set_Map"/>.
    /// </remarks>
    /// <example>
    /// &lt;none&gt;
    /// </example>
    /// <seealso cref="iAnywhere.SyncApi.ConnectionDef.SyncRecord"/>
    /// <seealso cref="iAnywhere.SyncApi.ConnectionDef.Record"/>
    public static class FieldMask
    {
        /// <summary>
        /// Values 1 through 14 are consecutive, and the Date, Time and DateTime variants of one
        /// concept sit on adjacent numbers, e.g. alarm 5, 6, 7 and start 8, 9, 10.
        /// </summary>
        public const int FIELD_CONFIDENTIAL = 1;
        public const int FIELD_CATEGORY = 2;
        public const int FIELD_REMINDER = 3;
        public const int FIELD_REPEAT = 4;
        public const int FIELD_ALARM_DATE = 5;
        public const int FIELD_ALARM_TIME = 6;
        public const int FIELD_ALARM_DATETIME = 7;
        public const int FIELD_START_DATE = 8;
        public const int FIELD_START_TIME = 9;
        public const int FIELD_START_DATETIME = 10;
        public const int FIELD_END_DATE = 11;
        public const int FIELD_END_TIME = 12;
        public const int FIELD_END_DATETIME = 13;
        public const int FIELD_REMINDER_TYPE = 14;

        /// <summary>
        /// FIELD_SUBJECT and FIELD_BODY further down reuse 20 and 21, so one switch on field codes
        /// cannot carry case labels for both FIELD_DESCRIPTION and FIELD_SUBJECT, since they would
        /// be duplicate labels.
        /// </summary>
        public const int FIELD_DESCRIPTION = 20;
        public const int FIELD_NOTE = 21;
        public const int FIELD_ALARM_DESCRIPTION = 22;

        public const int FIELD_HAS_ATTACHMENT = 30;
        public const int FIELD_ATTACHMENT = 31;
        public const int FIELD_ATTACHMENT_HASH = 32;

        /// <summary>
        /// Twenty custom slots run from 71 to 90 without gaps, so FIELD_CUSTOMn equals 70 + n, e.g.
        /// FIELD_CUSTOM13 = 83.
        /// </summary>
        public const int FIELD_CUSTOM1 = 71;
        public const int FIELD_CUSTOM2 = 72;
        public const int FIELD_CUSTOM3 = 73;
        public const int FIELD_CUSTOM4 = 74;
        public const int FIELD_CUSTOM5 = 75;
        public const int FIELD_CUSTOM6 = 76;
        public const int FIELD_CUSTOM7 = 77;
        public const int FIELD_CUSTOM8 = 78;
        public const int FIELD_CUSTOM9 = 79;
        public const int FIELD_CUSTOM10 = 80;

        public const int FIELD_CUSTOM11 = 81;
        public const int FIELD_CUSTOM12 = 82;
        public const int FIELD_CUSTOM13 = 83;
        public const int FIELD_CUSTOM14 = 84;
        public const int FIELD_CUSTOM15 = 85;
        public const int FIELD_CUSTOM16 = 86;
        public const int FIELD_CUSTOM17 = 87;
        public const int FIELD_CUSTOM18 = 88;
        public const int FIELD_CUSTOM19 = 89;
        public const int FIELD_CUSTOM20 = 90;

        /// <summary>
        /// Meeting-related codes run from 101 to 116 without gaps.
        /// </summary>
        public const int FIELD_LOCATION = 101;
        public const int FIELD_BUSY_STATUS = 102;
        public const int FIELD_REQUIRED_ATTENDEES = 103;
        public const int FIELD_OPTIONAL_ATTENDEES = 104;
        public const int FIELD_EVENT_TYPE = 105;
        public const int FIELD_MEETING_ORGANIZER = 106;
        public const int FIELD_INFORMATIONAL_ATTENDEES = 107;
        public const int FIELD_MULTIDAY_EVENT = 108;
        public const int FIELD_MULTIDAY_PORTION_CHANGED = 109;
        public const int FIELD_MEETING_REQUEST_ID = 110;
        public const int FIELD_MEETING_REQUEST_RESPONSE = 111;
        public const int FIELD_MEETING_REQUEST_DATETIME = 112;
        public const int FIELD_MEETING_REQUEST_LOCATION = 113;
        public const int FIELD_ACCEPTED_ATTENDEES = 114;
        public const int FIELD_DECLINED_ATTENDEES = 115;
        public const int FIELD_HIDDEN_ORGANIZER = 116;

        /// <summary>
        /// 209 is not assigned: FIELD_MILEAGE is 208 and FIELD_BILLING_INFORMATION is 210.
        /// </summary>
        public const int FIELD_COMPLETION_DATE = 201;
        public const int FIELD_COMPLETION_TIME = 202;
        public const int FIELD_COMPLETION_DATETIME = 203;
        public const int FIELD_PRIORITY = 204;
        public const int FIELD_COMPLETED = 205;
        public const int FIELD_PERCENT_COMPLETE = 206;
        public const int FIELD_ELAPSED_TIME = 207;
        public const int FIELD_MILEAGE = 208;
        public const int FIELD_BILLING_INFORMATION = 210;
        public const int FIELD_COMPLETION_STATUS = 211;


        /// <summary>
        /// Contact codes run from 301 to 385 without gaps.
        /// </summary>
        public const int FIELD_FNAME = 301;
        public const int FIELD_LNAME = 302;
        public const int FIELD_TITLE = 303;
        public const int FIELD_NAME = 304;
        public const int FIELD_YOMI_FNAME = 305;
        public const int FIELD_YOMI_LNAME = 306;
        public const int FIELD_YOMI_NAME = 307;
        public const int FIELD_JOB_POSITION = 308;
        public const int FIELD_COMPANY = 309;
        public const int FIELD_YOMI_COMPANY = 310;
        public const int FIELD_DEPARTMENT = 311;
        public const int FIELD_BUSINESS_STREET = 312;
        public const int FIELD_BUSINESS_POBOX = 313;
        public const int FIELD_BUSINESS_CITY = 314;
        public const int FIELD_BUSINESS_STATE = 315;
        public const int FIELD_BUSINESS_ZIP = 316;
        public const int FIELD_BUSINESS_COUNTRY = 317;
        public const int FIELD_BUSINESS_ADDRESS = 318;
        public const int FIELD_BUSINESS_PHONE = 319;
        public const int FIELD_BUSINESS_EXT = 320;
        public const int FIELD_BUSINESS_FAX = 321;
        public const int FIELD_BUSINESS_PHONE2 = 322;
        public const int FIELD_BUSINESS_EMAIL = 323;
        public const int FIELD_HOME_SPOUSE = 324;
        public const int FIELD_HOME_CHILDREN = 325;
        public const int FIELD_HOME_STREET = 326;
        public const int FIELD_HOME_POBOX = 327;
        public const int FIELD_HOME_CITY = 328;
        public const int FIELD_HOME_STATE = 329;
        public const int FIELD_HOME_ZIP = 330;
        public const int FIELD_HOME_COUNTRY = 331;
        public const int FIELD_HOME_ADDRESS = 332;
        public const int FIELD_HOME_PHONE = 333;
        public const int FIELD_HOME_EXT = 334;
        public const int FIELD_HOME_FAX = 335;
        public const int FIELD_HOME_PHONE2 = 336;
        public const int FIELD_HOME_EMAIL = 337;
        public const int FIELD_PHONE_PAGER = 338;
        public const int FIELD_PHONE_MOBILE = 339;
        public const int FIELD_BUSINESS_WEB = 340;
        public const int FIELD_HOME_WEB = 341;
        public const int FIELD_ASSISTANT = 342;
        public const int FIELD_PHONE_ASSISTANT = 343;
        public const int FIELD_MANAGER = 344;
        public const int FIELD_PROFESSION = 345;
        public const int FIELD_MNAME = 346;
        public const int FIELD_SUFFIX = 347;
        public const int FIELD_NICK_NAME = 348;
        public const int FIELD_BIRTHDAY = 349;
        public const int FIELD_ANNIVERSARY = 350;
        public const int FIELD_PHONE_CAR = 351;
        public const int FIELD_PHONE_COMPANY_MAIN = 352;
        public const int FIELD_PHONE_RADIO = 353;
        public const int FIELD_PHONE_TELEX = 354;
        public const int FIELD_PHONE_ISDN = 355;
        public const int FIELD_PHONE_TTY_TDD = 356;
        public const int FIELD_OTHER_STREET = 357;
        public const int FIELD_OTHER_POBOX = 358;
        public const int FIELD_OTHER_CITY = 359;
        public const int FIELD_OTHER_STATE = 360;
        public const int FIELD_OTHER_ZIP = 361;
        public const int FIELD_OTHER_COUNTRY = 362;
        public const int FIELD_OTHER_ADDRESS = 363;
        public const int FIELD_OTHER_PHONE = 364;
        public const int FIELD_OTHER_EXT = 365;
        public const int FIELD_OTHER_FAX = 366;
        public const int FIELD_OTHER_PHONE2 = 367;
        public const int FIELD_OTHER_EMAIL = 368;
        public const int FIELD_OTHER_WEB = 369;
        public const int FIELD_HOBBY = 370;
        public const int FIELD_FTP_SITE = 371;
        public const int FIELD_CUSTOMER_ID = 372;
        public const int FIELD_ORGANIZATION_ID = 373;
        public const int FIELD_GOVERNMENT_ID = 374;
        public const int FIELD_COMPUTER_NETWORK_NAME = 375;
        public const int FIELD_ACCOUNT = 376;
        public const int FIELD_REFERRED_BY = 377;
        public const int FIELD_URL_FREETIME = 378;
        public const int FIELD_PHONE_CALLBACK = 379;
        public const int FIELD_PHONE_PRIMARY = 380;
        public const int FIELD_INSTANT_MESSAGE_ADDRESS = 381;
        public const int FIELD_INSTANT_MESSAGE_ADDRESS2 = 382;
        public const int FIELD_PHONE_MOBILE2 = 383;
        public const int FIELD_NOTE2 = 384;
        public const int FIELD_INSTANT_MESSAGE_ADDRESS3 = 385;
        /// <summary>
        /// 401 and 402 start a separate block after the contact range.
        /// </summary>
        public const int FIELD_REPEATEDYEARLY = 401;
        public const int FIELD_ZODIACSIGN = 402;

        public const int FIELD_ESTIMATED_EFFORT = 501;
        public const int FIELD_ACTUAL_EFFORT = 502;
        
        /// <summary>
        /// Creation Date, Time and DateTime follow the same adjacent-triple layout as the alarm and
        /// start codes: 601, 602, 603.
        /// </summary>
        public const int FIELD_CREATION_DATE = 601;
        public const int FIELD_CREATION_TIME = 602;
        public const int FIELD_CREATION_DATETIME = 603;
        public const int FIELD_PAGE_TITLE = 604;
        public const int FIELD_PAGE_NOTE = 605;
        public const int FIELD_PAGE_NUM = 606;
        public const int FIELD_PAGE_COLOR = 607;
        public const int FIELD_PAGE_STYLE = 608;
        public const int FIELD_NOTE_CATEGORIES = 609;

        /// <summary>
        /// These equal FIELD_DESCRIPTION and FIELD_NOTE (20 and 21), so comparing a code with
        /// FIELD_SUBJECT is the same test as comparing it with FIELD_DESCRIPTION.
        /// </summary>
        public const int FIELD_SUBJECT = 20;
        public const int FIELD_BODY = 21;
        public const int FIELD_FROM = 701;
        public const int FIELD_TO = 702;
        public const int FIELD_CC = 703;
        public const int FIELD_BCC = 704;
        public const int FIELD_SENT_DATE = 705;
        public const int FIELD_RECEIVED_DATE = 706;
        public const int FIELD_SIZE = 707;
        public const int FIELD_SENT = 708;
        public const int FIELD_READ = 709;
        public const int FIELD_MAILINFO = 710;
        public const int FIELD_MAILID = 711;

        public const int FIELD_EMAIL_TYPE = 801;
        public const int FIELD_SEND_RICH_INFO = 802;

        public const int FIELD_EXPENSE_DATE = 901;
        public const int FIELD_EXPENSE_TYPE = 902;
        public const int FIELD_EXPENSE_AMOUNT = 903;
        public const int FIELD_EXPENSE_SUBMITTED = 904;
        public const int FIELD_EXPENSE_WITH = 905;

        /// <summary>
        /// FIELD_GENERIC (999) and FIELD_OTHER (1000) lie above every other field code defined
        /// here.
        /// </summary>
        public const int FIELD_GENERIC = 999;
        public const int FIELD_OTHER = 1000;

        /// <summary>
        /// Completion statuses use only even numbers from 0 to 8, so odd values such as 1 or 3
        /// match none of them.
        /// </summary>
        public const int COMPLETION_STATUS_NOTSTARTED = 0;
        public const int COMPLETION_STATUS_INPROGRESS = 2;
        public const int COMPLETION_STATUS_COMPLETED  = 4;
        public const int COMPLETION_STATUS_WAITING    = 6;
        public const int COMPLETION_STATUS_DEFERRED   = 8;

        /// <summary>
        /// PRIORITY_NONE is negative, so a test such as priority &gt;= PRIORITY_LOW excludes it
        /// while keeping LOW, NORMAL and HIGH.
        /// </summary>
        public const int PRIORITY_NONE = -1;
        public const int PRIORITY_LOW = 0;
        public const int PRIORITY_NORMAL = 1;
        public const int PRIORITY_HIGH = 2;

        /// <summary>
        /// Response statuses are consecutive from 0 to 3.
        /// </summary>
        public const int RESPONSE_STATUS_SIMPLE    = 0;
        public const int RESPONSE_STATUS_ASSIGNED  = 1;
        public const int RESPONSE_STATUS_ACCEPTED  = 2;
        public const int RESPONSE_STATUS_DECLINED  = 3;

        // Only used for MAIL:IMPORTANCE/FIELD_EMAIL_TYPE
        // for PIM, use the AVAILABLITY_* constants
        public const int IMPORTANCE_LOW = 0;
        public const int IMPORTANCE_NORMAL = 1;
        public const int IMPORTANCE_HIGH = 2;

        /// <summary>
        /// Availability codes run from 0 to 3 and overlap numerically with the priority, importance
        /// and response values, so only the field a number came from tells which meaning applies.
        /// </summary>
        public const int AVAILABLITY_FREE      = 0;
        public const int AVAILABLITY_TENATIVE  = 1;
        public const int AVAILABLITY_BUSY      = 2;
        public const int AVAILABLITY_OO        = 3;

        /// <summary>
        /// Keeps the low 16 bits of a flag word; e.g. 0x02000131 &amp; FIELD_ID_MASK gives 0x131 =
        /// 305, dropping the 0x02000000 bit.
        /// </summary>
        public const int FIELD_ID_MASK               = 0x0000FFFF;
        /// <summary>
        /// Read as an int, 0x80000000 is int.MinValue, the sign bit, so a flag word with this bit
        /// set is negative.
        /// </summary>
        public  const UInt32 PRIMARY_FIELD_MASK       = 0x80000000; // first bit is set - primary field for a given record type
        /// <summary>
        /// A single bit, bit 25, above the FIELD_ID_MASK range and separate from
        /// PRIMARY_FIELD_MASK.
        /// </summary>
        public  const UInt32 KEY_FIELD_MASK           = 0x02000000; // primary/key field in contact
 
        /// <returns>
        /// Returns true is retVal represents a field of the specified type
        /// </returns>
        /// <remarks>
        /// <code>
        ///     bool boolVal  = FieldMask.IsFieldTypeOf(retVal, FieldMask.KEY_FIELD_MASK);
        /// </code>
        /// </remarks>
        /// <param name="fieldFlags">
        /// An integer representing the masked sum of certain types of flags.
        /// </param>
        /// <param name="fieldMask">
        /// An integer value representing a series of values of a specific field 
        /// type.  Known values are <list type="bullet">
        /// <item>FieldMask.PRIMARY_FIELD_MASK which represents primary field flags</item>
        /// <item>FieldMask.KEY_FIELD_MASK which represents key field flags</item>
        /// </list>
        /// </param>
        public static bool IsFieldTypeOf(int fieldFlags, int fieldMask)
        {
            // True when any bit of fieldMask is also set in fieldFlags, not only when all are. For
            // example, flags 0x02000131 with mask 0x02000000 give 0x02000000, so the result is
            // true, while the same flags with mask 0x80000000 read as an int give 0, so the result
            // is false. A zero mask always yields false.
            return ((fieldFlags & fieldMask) != 0);
        }
    }
}
