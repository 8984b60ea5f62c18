/*
 * Defines one uint value type that carries two things at once: four high attribute bits
 * (Mandatory, Mapped, DefaultFilter, Filterable) and, in the low bits, an ordinal field identifier
 * from 1 to 1000. Identifiers are grouped in blocks by hundreds, with gaps left inside and between
 * blocks. Because the attribute bits lie far above the largest identifier, an identifier and
 * attribute bits can be ORed into one value and both read back. Several names share a value, so a
 * number alone does not always name a single field.
 */
using System;
using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Translators
{
    /// <summary>
    /// Enumarable for flag values
    /// </summary>
    [ComVisible(false)]
    [Flags]
    public enum FieldFlags : uint
    {
        /// <summary>
        /// Zero carries neither an identifier nor any attribute bit, and it is the enum's default
        /// value.
        /// </summary>
        None = 0,

        /// <summary>
        /// Mandatory through Filterable occupy bits 27 to 30, while identifiers need at most 10
        /// bits (1000 &lt; 1024). So Category | Filterable is 0x40000002, and masking off the high
        /// bits gives back 2.
        /// </summary>
        Mandatory = 0x08000000,
        /// <summary>
        /// Bit 31 is left unused, so any combination of these flags stays positive when cast to a
        /// signed int.
        /// </summary>
        Filterable = 0x40000000,
        DefaultFilter = 0x20000000,
        Mapped = 0x10000000,
        /// <summary>
        /// Hidden has the same value as Mandatory, so setting either sets both, and a test for one
        /// also matches the other.
        /// </summary>
        Hidden = Mandatory,

        // PalmOS / PocketPC / Outlook Flags mandatory and hidden uses mixed bits
        Confidential = 1, 
        Category = 2, 
        /// <summary>
        /// Identifiers below the attribute bits are plain ordinals, not single bits. For example,
        /// AlarmDateTime 7 has the same bits as Confidential 1, Category 2 and Repeat 4 combined,
        /// so an identifier is recognized by comparing the whole low part rather than by a bit
        /// test.
        /// </summary>
        Reminder = 3, 
        Repeat = 4, 
        AlarmDate = 5, 
        AlarmTime = 6, 
        AlarmDateTime = 7,
        
        StartDate = 8, 
        StartTime = 9, 
        /// <summary>
        /// Date, time and combined date-time come in runs of three, here StartDate 8, StartTime 9
        /// and StartDateTime 10; the Alarm, End, Completion and Creation runs follow the same
        /// order.
        /// </summary>
        StartDateTime = 10, 
        
        EndDate = 11, 
        EndTime = 12, 
        EndDateTime = 13, 
        ReminderType = 14,

        // Appointment supported in both platfrom
        Description = 20, 
        Note = 21, 
        AlarmDescription = 22, 
        HasAttachment =30,
        Attachment = 31,
    
        /// <summary>
        /// Custom1 to Custom20 run from 71 to 90, so CustomN equals 70 + N; for example, Custom12
        /// is 82.
        /// </summary>
        Custom1 = 71, 
        Custom2 = 72, 
        Custom3 = 73, 
        Custom4 = 74, 
        Custom5 = 75,
        Custom6 = 76, 
        Custom7 = 77, 
        Custom8 = 78, 
        Custom9 = 79, 
        Custom10 = 80,
        Custom11 = 81, 
        Custom12 = 82, 
        Custom13 = 83, 
        Custom14 = 84, 
        Custom15 = 85,
        Custom16 = 86, 
        Custom17 = 87, 
        Custom18 = 88, 
        Custom19 = 89, 
        Custom20 = 90,

        Location = 101,
        BusyStatus = 102,

        RequiredAttendees = 103, 
        OptionalAttendees = 104,

        EventType = 105,

        MeetingOrganizer = 106, 
        InformationalAttendees = 107,

        MultidayEvent = 108,
        MultidayPortionChanged = 109,
        MeetingRequestID = 110, 
        MeetingRequestResponse = 111, 
        MeetingRequestDateTime = 112, 
        MeetingRequestLocation = 113, 
        
        // ToDo only
        CompletionDate = 201, 
        CompletionTime = 202, 
        CompletionDatetime = 203, 
        Priority = 204, 
        Completed = 205,

        PercentComplete = 206,

        // PocketPC / Outlook
        ElapsedTime = 207,
        Mileage = 208, 
        BillingInformation = 210, 
        CompletionStatus = 211,
        
        //contact
        //PalmOS/Outlook
        FirstName = 301, 
        LastName = 302, 
        Title = 303,
        Name = 304,
        YomiFirstName = 305, 
        YomiLastName = 306, 
        YomiName = 307, 
        JobPosition = 308,
        Company = 309, 
        YomiCompany = 310, 
        Department = 311,
        /// <summary>
        /// The business, home and other address blocks list the same twelve fields in the same
        /// order, from street to email. Each home value is its business value plus 14 and each
        /// other value is plus 45, e.g. BusinessStreet 312, HomeStreet 326, OtherStreet 357.
        /// </summary>
        BusinessStreet = 312, 
        BusinessPOBox = 313, 
        BusinessCity = 314, 
        BusinessState = 315, 
        BusinessZip = 316,
        BusinessCountry = 317, 
        BusinessAddress = 318, 
        BusinessPhone = 319, 
        BusinessExtension = 320, 
        BusinessFax = 321,
        BusinessPhone2 = 322, 
        BusinessEmail = 323,

        HomeSpouse = 324, 
        HomeChildren = 325, 
        HomeStreet = 326, 
        HomePOBox = 327, 
        HomeCity = 328, 
        HomeState = 329, 
        HomeZip = 330, 
        HomeCountry = 331, 
        HomeAddress = 332, 
        HomePhone = 333,
        HomeExtension = 334, 
        HomeFax = 335, 
        HomePhone2 = 336, 
        HomeEmail = 337, 
        PhonePager = 338,
        PhoneMobile = 339, 
        BusinessWeb = 340, 
        HomeWeb = 341, 
        Assistant = 342, 
        PhoneAssistant = 343,
        Manager = 344, 
        Profession = 345, 
        MiddleName = 346, 
        Suffix = 347, 
        NickName = 348,
        Birthday = 349, 
        Anniversary = 350,
        PhoneCar = 351, 
        PhoneCompanyMain = 352, 
        PhoneRadio = 353, 
        PhoneTelex = 354, 
        PhoneISDN = 355, 
        PhoneTTYTDD = 356,

        OtherStreet = 357, 
        OtherPOBox = 358, 
        OtherCity = 359, 
        OtherState = 360, 
        OtherZip = 361,
        OtherCountry = 362, 
        OtherAddress = 363, 
        OtherPhone = 364, 
        OtherExtension = 365, 
        OtherFax = 366,
        OtherPhone2 = 367, 
        OtherEmail = 368, 
        OtherWeb = 369, 
        Hobby = 370, 
        FTPSite = 371,
        CustomerID = 372, 
        OrganizationID = 373, 
        GovernmentID = 374, 
        ComputerNetworkName = 375,
        Account = 376, 
        ReferredBy = 377, 
        URLFreeTime = 378, 
        PhoneCallback = 379, 
        PhonePrimary = 380,
        InstantMessageAddress = 381, 
        InstantMessageAddress2 = 382, 
        PhoneMobile2 = 383, 
        Note2 = 384,
        InstantMessageAddress3 = 385,

        Repeatedyearly = 401, 
        ZodiacSign = 402,

        EstimatedEffort = 501, 
        ActualEffort = 502,

        // Notes/JotNotes
        CreationDate = 601, 
        CreationTime = 602, 
        CreationDateTime = 603,
        PageTitle = 604, 
        PageNote = 605, 
        PageNum = 606, 
        PageColor = 607, 
        PageStyle = 608,
        NoteCategories = 609,

        // Email
        Subject = 20, 
        /// <summary>
        /// Subject and Body reuse 20 and 21, the values of Description and Note, so these pairs
        /// cannot be told apart by value.
        /// </summary>
        Body = 21, 
        From =701,
        To =702, 
        CC =703, 
        BCC =704, 
        SentDate =705, 
        ReceivedDate =706,

        Size = 707, 
        Sent = 708, 
        Read =709, 
        MailInfo =710, 
        MailID = 711,

        // shared fields
         // email type used by twoway to build the SMTP protocol for sending the
         // message either to an SMTP or to HotMail,
        // email content can be either in HTML or in Text,
        // the problem is that when you send an email to HotMail, you can't send
        // text only so we need to build it up with "<html><text></text></html>"
        EmailType = 801, // 0 = local SMTP or Outlook API, 1 = HotMail(MS exchange server)
        SendRichInfo = 802, // instructs the Registry.SendRichInfo == 1 Or Not == 0

        // Expense
        ExpenseDate = 901,
        ExpenseType = 902,
        ExpenseAmount = 903,
        ExpenseSubmitted = 904,
        ExpenseWith = 905,
        Generic = 999,
        Other = 1000,
}
}
