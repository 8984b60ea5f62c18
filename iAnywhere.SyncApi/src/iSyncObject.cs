/*
 * Gathers engine setup, profiles, translators, filters, field mapping, preferences, and the shared
 * log, conflict, error and delete lists behind one object. The enums and MessageID constants below
 * are the shared values passed through these calls and through the other interfaces. Several enums
 * give one value two names, and a switch may list only one name per value.
 */
using System;
using System.Linq;
using NorriRix;

namespace iAnywhere.SyncApi
{
    public interface ISyncObject
    {
        /// <summary>
        /// The parent form is passed as an untyped Object, so any window type compiles; the Int32
        /// result is the only status returned.
        /// </summary>
        Int32 InitializeEngine(String languageCode, Object parentForm);
        Int32 UnInitializeEngine();

        String GetUserDataPath();
        /// <summary>
        /// SetUserDataPath returns a Boolean, unlike the Int32 results of the engine and profile
        /// calls.
        /// </summary>
        Boolean SetUserDataPath(String sUserDataPath);

        //Gets the PreferencesManager Object
        PreferencesManager GetPreferencesManager();

        //Run-time functions
        String GetStringValueFromTranslator(Int32 lAppId, Int32 lContractId, Int32 lProfileId, Int32 lTransStrId);

        //Property Methods
        TranslatorList GetTranslatorList();
        /// <summary>
        /// This looks up a translator by its name string rather than by id.
        /// </summary>
        Translator GetNamedTranslator(string transName);

        /// <summary>
        /// The two-name overload omits the default translator name; the three-name overload takes
        /// it before the other name, so argument order decides which translator is default.
        /// </summary>
        Int32 CreateProfile(String profileName, String otherTransName);
        Int32 CreateProfile(String profileName, String defaultTransName, String otherTransName);
        /// <summary>
        /// Profile names come back as an untyped Object; profiles are then activated and deleted by
        /// name, each returning Int32.
        /// </summary>
        Object GetProfileNames();
        Int32 SetActiveProfile(String profileName);
        Int32 DeleteProfile(String profileName);

        /// <summary>
        /// Filterable fields come either as one Object or through a First/Next pair; the Next call
        /// takes no contract, so it relies on state left by the last First call.
        /// </summary>
        Object GetFilterableFieldsForContract(iAnywhere.SyncApi.Contracts.Contract pContract, Boolean bDevice);
        iAnywhere.SyncApi.General.FilterField GetFirstFilterableFieldForContract(iAnywhere.SyncApi.Contracts.Contract pContract, Boolean bDevice);
        iAnywhere.SyncApi.General.FilterField GetNextFilterableFieldsForContract();

        //Filter Management
        iAnywhere.SyncApi.Contracts.FilterList GetFilterList(iAnywhere.SyncApi.Contracts.Contract contract);

        //Email Filter Functions
        iAnywhere.SyncApi.Contracts.ContractMailFilter LoadContractEmailFilters(iAnywhere.SyncApi.Contracts.Contract pContract);
        /// <summary>
        /// Mail filters are loaded and saved as a ContractMailFilter object tied to the given
        /// contract, and saving returns no result.
        /// </summary>
        void SaveContractEmailFiltersToFile(iAnywhere.SyncApi.Contracts.Contract pContract, iAnywhere.SyncApi.Contracts.ContractMailFilter pMailFilter);

        /// <summary>
        /// GetSyncString takes a long resource id, while the MessageID constants are int; an int
        /// converts to long implicitly.
        /// </summary>
        String GetSyncString(long nResourceID);
        String GetHelpFile();

        Object GetTrialPIMItems();
        Boolean IsEvalVersion();

        /// <summary>
        /// SyncLog, ConflictList, ErrorWarningList and DeleteConfirmation are all get-only, so
        /// callers work with the returned objects rather than replacing them.
        /// </summary>
        iAnywhere.SyncApi.General.SyncLog SyncLog
        {
            get;
        }

        FieldMapping GetFieldMapping(iAnywhere.SyncApi.Contracts.Contract contract, int maxRecordCount, bool reverseOrder);

        iAnywhere.SyncApi.SyncActions.ConflictList ConflictList
        {
            get;
        }

        iAnywhere.SyncApi.SyncActions.ErrorWarningList ErrorWarningList
        {
            get;
        }

        iAnywhere.SyncApi.SyncActions.DeleteConfirmation DeleteConfirmation
        {
            get;
        }

        SyncAPIType APIType
        {
            get;
        }
    }

    /// <summary>
    /// Eval is 0, Binary is 1 and Source is 2, so an unset field of this type reads as Eval.
    /// </summary>
    public enum SyncAPIType
    {
        Eval = 0,
        Binary,
        Source
    }

    /// <summary>
    /// Uninitialized is the zero member, so a new field of this type starts as Uninitialized
    /// without any assignment.
    /// </summary>
    internal enum SyncApiUserType
    {
        Uninitialized = 0,
        CSharpForms,
        CSharpWPF,
        Unmanaged
    }

    /// <summary>
    /// Values are not contiguous: Contacts is 1, Calendar 2, Tasks 3, Email 20 and Notes 23; zero
    /// is not a member, so default(SyncAppType) names no application.
    /// </summary>
    public enum SyncAppType
    {
        Contacts = 1,
        Calendar,
        Tasks,
        Email = 20,
        Notes = 23,
    }

    /// <summary>
    /// Values start at 1, so zero is not a member, and each of the three later names is an alias of
    /// an earlier value.
    /// </summary>
    public enum FullSyncOverwriteOption
    {
        CombineRecords = 1,
        DeleteDefaultRecords,
        DeleteOtherRecords,
        // Organizer facade names: the default records are the device's, the other records the desktop's.
        NoOverwrite = CombineRecords,
        /// <summary>
        /// DeviceSyncApplicationRecords and DeleteDefaultRecords are both 2, so a switch cannot
        /// give each its own case label; the compiler rejects the duplicate.
        /// </summary>
        DeviceSyncApplicationRecords = DeleteDefaultRecords,
        DesktopSyncApplicationRecords = DeleteOtherRecords
    }

    /// <summary>
    /// Used to indicate the kind of user interaction required by the
    /// InvokeAssemblyUserInteraction SyncEvent.
    /// </summary>
    public enum SyncEventReturn
    {
        /// <summary> Continue executing the sync session.</summary>
        ContinueSync = 1,
        /// <summary> Stop the sync session immediately. No more data will be 
        /// communicated between the mobile device and the PC.</summary>
        CancelSync,
        /// <summary> Stop communication until the info acquisition is ready.
        /// The application will then restart the sync session and perform 
        /// the info acquisition requested. </summary>
        AbortSync,
        // Names the interaction and configuration callers use for the same answers.
        SaveChanges = ContinueSync,
        /// <summary>
        /// Cancel and ReturnCancel are both 2, like CancelSync, and ReturnOK and SaveChanges are
        /// both 1; Enum.ToString on such a value may return any of its names.
        /// </summary>
        Cancel = CancelSync,
        ReturnOK = ContinueSync,
        ReturnCancel = CancelSync,
        /// <summary>
        /// ReturnError has the value 3 of AbortSync, so an error answer carries the
        /// stop-and-restart meaning described for AbortSync rather than the cancel meaning.
        /// </summary>
        ReturnError = AbortSync
    }

    /// <summary>
    /// Used to specify the intended ExecProgressBar section inside the ExecProgress object.
    /// </summary>
    internal enum StatusText
    {
        /// <summary>
        /// Line indexes run from 0 to 2, one per status line.
        /// </summary>
        Line1SyncPhase = 0,
        Line2EngineDetail = 1,
        Line3TransDetail = 2
    }

    //
    // Msg_FirstCustomTranslatorMessageID ~ Msg_LastCustomTranslatorMessageID are reserved for the native code to
    // load message text from the translator. 
    //
    #region Constants
    public static class MessageID
    {
        // MessageID's range between 13000 and 13999
        public const int Msg_ExplicitEmptyString = 13000;

        /// <summary>
        /// 15009 has no constant, so ids within a block need not be contiguous.
        /// </summary>
        public const int Msg_StatusReading_s = 15000;
        public const int Msg_StatusConverting_s = 15001;
        public const int Msg_StatusUpdating_s = 15002;
        public const int Msg_StatusRead_d = 15003;
        public const int Msg_StatusConverting_d_d = 15004;
        public const int Msg_StatusUpdating_d_d = 15005;
        public const int Msg_StatusGetStatus_s = 15006;
        public const int Msg_StatusLoadingTrans_s = 15007;
        public const int Msg_StatusGetFieldInfo_s = 15008;
        public const int Msg_StatusBatchUpdateInProgress_s = 15010;
        public const int Msg_StatusReadSyncStatus_d = 15011;
        public const int Msg_StatusUnloadingTrans = 15012;
        public const int Msg_StatusPrepareSyncPreview = 15013;
        public const int Msg_StatusCompleteSync = 15014;
        public const int Msg_DefaultProfileName = 15015;
        public const int Msg_StatusMatchingRecords = 15016;
        /// <summary>
        /// Both bounds are internal, so code outside this assembly cannot use them; a range check
        /// is id &gt;= 19000 &amp;&amp; id &lt;= 19999, and 19500, for example, falls inside.
        /// </summary>
        internal const int Msg_FirstCustomTranslatorMessageID = 19000;
        internal const int Msg_LastCustomTranslatorMessageID = 19999; //Mask 19xxx

        // Translator application errors/warnings
        public const int Msg_RecurringRecordCount_d = 21000;
        public const int Msg_MultiDayPortionChangedLtNts4 = 21001;
        public const int Msg_OneOfTwoFieldsRequired = 21002;
        public const int Msg_ModifiedSharedCalNotSync = 21003;
        public const int Msg_FolderNotSupportedLtNts4 = 21004;
        public const int Msg_TaskAlarmTimeModified = 21005;

        // Nokia Series80 Translator...
        public const int Msg_TruncateField = 23000;
        public const int Msg_RecordDeletionProgress = 23001;

        // MSOL 2007 Professional ...
        public const int Msg_MultiDayPortionChangedMSOL = 27000;
        public const int Msg_ReminderAfterStartTimeMSOL = 27001;
        public const int Msg_SubjectLengthTruncate = 27002;
        public const int Msg_MultipleRecurringInstancesOnSameDayMSOL = 27003;
        public const int Msg_RecurrenceExceptionOutOfSequenceMSOL = 27004;
        public const int Msg_GetRecurrenceInfo = 27005;
        public const int Msg_StartDateNotMappedMSOL = 27006;
        public const int Msg_InvalidStartDateNotification = 27007;
        public const int Msg_DeletedRecurringInstanceCorrupt = 27008;
        public const int Msg_NoModPermissionForRecord = 27009;

        // Data Sync translators (starting at 31000)
        public const int Msg_ReadingStatusDataSync = 31000;
        public const int Msg_ReadingAllDataDataSync = 31001;
        public const int Msg_SlowSyncModeDataSync = 31002;
        public const int Msg_ReceivingUpdates_d = 31003;
        public const int Msg_ReceivingUpdates_d_d = 31004;
        public const int Msg_SendingUpdates_d_d = 31005;
        public const int Msg_SendingDeletions_d_d = 31006;
        public const int Msg_InitiateSync = 31007;
        public const int Msg_GettingDeviceInformationDataSync = 31008;
        public const int Msg_SynchronizingWithDevice = 31009;
        public const int Msg_UnknownPackage = 31010;
        public const int Msg_SendingSISyncMessage = 31011;
        public const int Msg_ReceivingMessageFromDeviceDataSync = 31012;
        public const int Msg_PreparingToSendDataToDevice = 31013;
        public const int Msg_SendingMessageToDeviceDataSync = 31014;
        public const int Msg_InitiateServerSync1 = 31015;
        public const int Msg_InitiateServerSync2 = 31016;
        public const int Msg_TextExtractionError_d = 31017;
        public const int Msg_MappedFieldNotFound = 31018;
        public const int Msg_EmptyMandatoryField = 31019;
        public const int Msg_xFieldsRequired_s = 31020;
        public const int Msg_OversizedRecord = 31021;
        public const int Msg_OversizedObject = 31022;
        public const int Msg_DataStoreCapacity = 31023;
        public const int Msg_FieldNotMapped_s = 31024;
        public const int Msg_InvalidEmailAddress = 31025;
        public const int Msg_InvalidPhoneNumber = 31026;
        public const int Msg_DurationExceedsInterval = 31027;
        public const int Msg_InvalidFieldValue_s = 31028;
        public const int Msg_FieldTruncated = 31029;
        public const int Msg_FieldLengthExceeded_s_d = 31030;
        public const int Msg_CombinedFieldTruncated_s_s_d = 31031;
        public const int Msg_CombinedFieldNotSynced_s_s_d = 31032;
        public const int Msg_MaxOccurrencesReached_d_s_s = 31033;
        public const int Msg_WrnOverDelExceptionLimit = 31034;
        public const int Msg_ReminderAfterStartTimeDataSync = 31035;

        // WinVistaContacts version related messages...
        public const int Msg_NameAndCompanyEmptyWinVista = 37000;

        // WSEMail version related messages.
        public const int Msg_DataSourceUnavailableLoadingDefaultGrpWse = 41000;
        public const int Msg_UnableToReadConfigFileLoadingDefaultGrpWse = 41001;
        public const int Msg_AlarmTimeExpired = 41002;
        public const int Msg_DateBefore1970NotSupported = 41003;
        public const int Msg_OneOfTheseFieldsRequired = 41004;
        public const int Msg_CannotCreateCompletedTask = 41005;

        // Desktop Manager based sync...
        public const int Msg_StartDesktopManagerSync = 47000;

        // TORRORA GallaVia translator related messages...
        public const int Msg_PictureTooLargeTorroraBB = 47001;
        /// <summary>
        /// These continue from 47000 in the block above, so the two blocks share one
        /// thousand-range.
        /// </summary>
        public const int Msg_OneOfThreeFieldsRequiredTorroraBB = 47002;

        // Outlook (built-in) translator related messages...
        public const int Msg_ContactNotesFieldMaxSize = 53000;
        public const int Msg_ContactSuffixFieldMaxSize = 53001;
        public const int Msg_DescriptionFieldNotMappedLtOrg97 = 53002;
        public const int Msg_InvalidDescription = 53003;
        public const int Msg_StartDateFieldNotMappedLtOrg97 = 53004;
        public const int Msg_InvalidStartDateLtOrg97 = 53005;
        public const int Msg_StartDateOutOfRange = 53006;
        public const int Msg_EndDateOutOfRange = 53007;
        public const int Msg_DueDateOutOfRange = 53008;
        public const int Msg_AnniversaryNotEnabled = 53009;
        public const int Msg_PlannerNotEnabled = 53010;
        public const int Msg_InvalidContactRecord = 53011;
    }
    #endregion

    /// <summary>
    /// General is 1 and Profiles is 2; User is another name for 1, and 0 is not a member.
    /// </summary>
    public enum PreferenceScope
    {
        PrefScope_General = 1,
        PrefScope_Profiles,
        User = PrefScope_General
    }

    /// <summary>
    /// Used to control the set of available translators returned by the associated functions
    /// </summary>
    public enum eTransListContains
    {
        /// <summary>
        /// Members 1, 2, 4 and 8 are single bits, so they can be combined with |, as AllTranslators
        /// does to get 3.
        /// </summary>
        DefaultTranslator = 1,
        OtherTranslators = 2,  //aka Non-Default translators
        AllTranslators = (DefaultTranslator | OtherTranslators), // 3
        OtherDeviceTranslators = 4,
        OtherPimTranslators = 8,
        AllDeviceTranslators = 22,
        // Organizer facade names.
        eDefaultTranslators = DefaultTranslator,
        eDevices = AllTranslators,
    };

}
