using System;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// Numeric values are explicit identifiers, not in order; keep them stable.
    /// </summary>
    public enum Endpoint
    {
        GallaVia = 121,
        OutlookExpress = 423,
        Outlook = 302,
        LotusNotes = 201,
        GroupWise = 221,
        Vista = 441,
        Yahoo = 241,
		Google = 231,

        // Names the organizer uses for the same endpoints.
        Gallavia = GallaVia, EasMobileDataProvider = GallaVia,
        Groupwise = GroupWise, Partner = GroupWise,
        HostDevice = LotusNotes,
        WinNative = Vista, ActiveSyncNativeApp = Vista, Win32PlainCalendar = Vista,
        Win32PlainContact = OutlookExpress
    }

    /// <summary>
    /// Notes is 23, not 4; code must not assume the values are consecutive.
    /// </summary>
    public enum PiCategory
    {
        Contacts = 1,
        Calendar = 2,
        Tasks = 3,
        Notes = 23,

        // Names the organizer uses for the same categories.
        Contact = Contacts, AddressBook = Contacts, PI_CONTACT_CATEGORY = Contacts,
        PI_APPOINTMENT_CATEGORY = Calendar, NativeCalendar = Calendar,
        Task = Tasks, PI_TASK_CATEGORY = Tasks, NativeTasks = Tasks,
        Memo = Notes, Memos = Notes, PI_MEMO_CATEGORY = Notes, NotesDb = Notes,
    }

    public enum SynchDirection
    {
        /// <summary>
        /// To and from GallaVia, conflicts notified
        /// </summary>
        TwoWay = 0,
        /// <summary>
        /// Only From GallaVia, Conflicts capped so no data added to GallaVia
        /// </summary>
        FromGallaVia = 1,
        /// <summary>
        /// Only To GallaVia, Conflict capped so no data removed from GallaVia
        /// </summary>
        ToGallaVia = 2,
        /// <summary>
        /// Only From GallaVia, Conflicts capped so no data added to GallaVia, All existing data removed from PIM
        /// </summary>
        ReplaceAllFromGallaVia = 3,
        /// <summary>
        /// Only To GallaVia, Conflict capped so no data removed from GallaVia, All existing data removed from GallaVia
        /// </summary>
        ReplaceAllToGallaVia = 4,

        // Names the organizer uses: Export sends the device's data to the computer, Import the
        // computer's to the device, and a Merge (wipe) direction replaces the receiving side.
        Twoway = TwoWay, Undefined = TwoWay,
        Export = FromGallaVia, Import = ToGallaVia,
        ExportMerge = ReplaceAllFromGallaVia, DeviceInitiatedExport = ReplaceAllFromGallaVia,
        ImportMerge = ReplaceAllToGallaVia, DeviceInitiatedImport = ReplaceAllToGallaVia,
    }

    /// <summary>
    /// Bit 0 is unused, so the flags start at 2; All is the union of the five named flags.
    /// </summary>
    [Flags()]
    internal enum SynchConfigurationChangeList
    {
        None = 0,
        PiCategory = 1 << 1,
        Endpoint   = 1 << 2,
        Direction  = 1 << 3,
        FieldMapping = 1 << 4,
        Filter = 1 << 5,
        All = PiCategory | Endpoint | Direction | FieldMapping | Filter
    }


    /// <summary>
    /// Values are implicit from 0, so adding members in the middle renumbers the rest.
    /// </summary>
    public enum ConflictHandlingOption
    {
        NotifyAlways,
        NoSync,
        Duplicate,
        DeviceWins,
        PimWins,

        // Names the organizer uses.
        Notify = NotifyAlways, Ignore = NoSync, Identical = Duplicate, TorroraWins = PimWins,
    }

    /// <summary>
    /// Defines the behavior of deletion confirmation.
    /// </summary>
    public enum ConfirmationOption
    {
        /// <summary>
        /// Always prompt confirmation for both addition and deletion commands.
        ///
        /// Not applicable for Tasks, and Calendar component "Sync all Events".
        /// </summary>
        Any,

        /// <summary>
        /// Never prompt confirmation for both addition and deletion commands.
        /// 
        /// Not applicable for Tasks.
        /// </summary>
        None,

        /// <summary>
        /// Only prompt confirmation for deletion commands. Add commands will not
        /// require one.
        /// 
        /// Not applicable for Tasks.
        /// </summary>
        DeletionOnly,

        // Names the organizer uses.
        AnyChange = Any, DontConfirm = None, DeleteOnly = DeletionOnly,
    }

    /// <summary>
    /// Controls the level of logs desktop manager sync generates.
    /// </summary>
    public enum SynchLogLevel
    {
        /// <summary>
        /// Desktop manager sync agent does not writes sync logs.
        /// </summary>
        NoLogs = 0,
        None = NoLogs,

        /// <summary>
        /// The basic option provides just enough information about the synchronization
        /// process to help you determine whether the process was successful.
        /// </summary>
        Basic = 1,

        /// <summary>
        /// The Full(Doesn't include PIM data) option logs every record processed during
        /// synchronization. This information can be very helpful in debugging
        /// situations. This detailed logging only covers whether an individual PIM
        /// record was successfully synchronized; it does not provide details about the
        /// nature of the succes or error. If you successfully synchronize 50 PIM records,
        /// information for all 50 records will be included in the sync agent log file.
        /// </summary>
        /// <remarks>
        /// The "Tasks only" flag deprecates below function as well:
        /// 02: Logs the binary data in addition to header data. If you select this
        ///     option, the synchronizaiton process may run significantly slower because
        ///     all Personal Information Manager (PIM) data is logged during
        ///     synchronization. You should use this option only if a Customer Support
        ///     Representative asks you to do so.
        /// 04: Lets you view all of your PIM data that was sent to the handheld when
        ///     you synchronize. The PIM data logged by this option is the same as the
        ///     data that logged by the option #FFFF (see above).
        /// </remarks>
        FullWithoutPrivateData = 2,

        /// <summary>
        /// The Full option logs every record processed during synchronization. This
        /// information can be very helpful in debugging situations. This detailed
        /// logging only covers whether an individual PIM record was synchronized
        /// successfully; it does not provide details about the nature of the success or
        /// error.
        /// If you successfully synchronize 50 PIM records, information for all
        /// 50 records will be included in the sync agent log file.
        /// 02: Logs the binary data in addition to header data. If you select this
        ///     option, the synchronization process may run significantly slower because
        ///     all Personal Information Manager (PIM) data is logged during
        ///     synchronization. You should use this option only if a Customer Support
        ///     Representative asks you to do so.
        /// 04: Lets you view all of your PIM data that was sent to the handheld when
        ///     you synchronize. The PIM data logged by this option is the same as the
        ///     data that logged by the option #FFFF (see above).
        /// </summary>
        Full = 3,

        /// <summary>
        /// 
        /// The complete option logs the entire synchronization session. This
        /// information can be very helpful in debugging
        /// situations. This detailed logging covers both communication and binary data
        /// logging.
        /// </summary>
        /// <remarks>
        /// BIG WARNING: Complete logging produces top secret data!
        /// </remarks>
        Complete = 4
    }
}
