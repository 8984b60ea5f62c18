/*
 * Named integer codes for success and for error conditions, with no behaviour, state or call order
 * of their own. Success is 0, and every other value is a positive code placed in a numbered block,
 * each block introduced by a comment naming the part of the system it belongs to. The blocks
 * appear in ascending order from 12001 up to 52065, and no two constants share a value. Because
 * each member is a const, C# copies the number into the compiled code that uses it, so a changed
 * value reaches another assembly only after that assembly is rebuilt.
 */
using System.IO;
using System.Globalization;
using System.ComponentModel.Design;
using iAnywhere.SyncApi;
namespace iAnywhere.SyncApi
{
    /* Error IDs */
    public static class ErrorID
    {
        /// <summary>
        /// Zero is reserved for success and lies below the lowest error code, 12001, so comparing a
        /// result with Success or with 0 is enough to tell success apart from every code declared
        /// in this class. Since const fields are compile-time constants, this value and all the
        /// others can be used directly in switch case labels and attribute arguments.
        /// </summary>
        public const int Success= 0;

        /* Engine */
        public const int ERR_UnableToLoadTranslator= 12001;
        /// <summary>
        /// The first block is not contiguous: 12001 is followed by 12003 and 12005, and later
        /// entries skip 12007-12008, 12010, 12012-12015 and more. The compiler accepts two
        /// constants with the same value, so search the whole class before giving a new code a
        /// number from one of these gaps. A reused number would make two different failures look
        /// identical to any code that compares them.
        /// </summary>
        public const int ERR_CaughtCOMError= 12003;
        public const int ERR_CaughtIndeterminateException= 12005;
        public const int ERR_ConfigNotFound= 12006;
        public const int ERR_MSXMLNotInstalled= 12009;
        public const int ERR_InvalidArg= 12011;
        /// <summary>
        /// Generic unknown-failure codes are spread over several blocks, for example 12016 here,
        /// 20019, 22002, 24009, 28000, 38007 and 40041. Each is its own value, so a check written
        /// against one of them does not catch the others.
        /// </summary>
        public const int ERR_ErrorUnknown= 12016;
        public const int ERR_UnsupportedOperation= 12017;
        public const int ERR_InvalidPointer= 12019;
        public const int ERR_UnableToLoadConfig= 12023;
        public const int ERR_UnableToCreateProcess= 12028;
        public const int ERR_UnknownOS= 12029;
        public const int ERR_PathNotExists= 12039;
        public const int ERR_PathAccessDenied= 12040;
        public const int ERR_FileCopyError= 12044;
        /// <summary>
        /// 12048 to 12058 form an unbroken run of logging and conversion codes. The conversion
        /// entries are split by direction, for example 12057 for string to date and 12058 for date
        /// to string, so the code chosen has to match the direction of the conversion that failed.
        /// </summary>
        public const int ERR_LogNotEnabled= 12048;
        public const int ERR_LogFileOpeningError= 12049;
        public const int ERR_LogFileCloseError= 12050;
        public const int ERR_LogFileWriteError= 12051;
        public const int ERR_InvalidId= 12052;
        public const int ERR_ConvertStrToInt= 12053;
        public const int ERR_ConvertStrToFloat= 12054;
        public const int ERR_ConvertStrToBool= 12055;
        public const int ERR_InvalidDateTimeConvFlag= 12056;
        public const int ERR_ConvertStrToDate= 12057;
        public const int ERR_ConvertDateToStr= 12058;
        public const int ERR_InvalidRecurringObj= 12060;
        /// <summary>
        /// The database codes run from 12061 to 12079, with 12068 and 12070 unused. Several of them
        /// name opposite states of the same thing, such as 12064 and 12065 or 12066 and 12072, and
        /// each member of such a pair is a separate value.
        /// </summary>
        public const int ERR_CorruptDB= 12061;
        public const int ERR_FieldTypeMismatch= 12062;
        public const int ERR_UnableToAddRecord= 12063;
        public const int ERR_DBNotEmpty= 12064;
        public const int ERR_DBEmpty= 12065;
        public const int ERR_DBNotOpen= 12066;
        public const int ERR_InvalidRecordPosition= 12067;
        public const int ERR_DBSchemaEmpty= 12069;
        public const int ERR_DBOperationDenied= 12071;
        public const int ERR_DBOpen= 12072;
        public const int ERR_DBEditModeOff= 12073;
        public const int ERR_IndexNameExists= 12074;
        public const int ERR_NoMoreIndexes= 12075;
        public const int ERR_RecordIdNotFound= 12076;
        public const int ERR_FailRemoveKey= 12077;
        public const int ERR_ComparisonResultNotFound= 12078;
        public const int ERR_NoModifiedInfo= 12079;
        /* Common to Notes and Outlook */
        public const int ERR_FieldTypeNotFound= 12080;
        /// <summary>
        /// The repeated "Common to" headings around this entry only label the lines. The values
        /// carry the 12xxx sequence straight on, 12080 through 12085 with no gap.
        /// </summary>
        public const int ERR_StrFieldCompareException= 12081;
        /* Common to Notes and Outlook */
        public const int ERR_DBInternalError= 12082;
        /// <summary>
        /// Record-id codes exist in more than one block: 12083 here, 14081, 20040 and 52062. They
        /// are different numbers, so a handler that recognises one of them treats the others as
        /// unrelated errors.
        /// </summary>
        public const int ERR_InvalidRecId= 12083;
        public const int ERR_FieldNotFound= 12084;
        /// <summary>
        /// 12085 has a name much like 14059 further down, yet the two values differ. Whichever one
        /// a method reports is the one a caller has to compare against.
        /// </summary>
        public const int ERR_FieldAlreadyExists= 12085;
        /// <summary>
        /// 12096 is the highest value in the first block, and 12086 to 12095 are unused. The next
        /// block begins at 14000, so 12097 to 13999 contain no named code in this class.
        /// </summary>
        public const int ERR_MultipleRecurringInstancesOnSameDay=12096;

        //Sync Engine

        /* Utilities */
        public const int ERR_UserCancel= 14000;
        /// <summary>
        /// The 14000 block starts at 14000 and runs one by one up to 14108. The "Internal errors"
        /// heading before 14009 only marks a change of topic; the numbering continues without a
        /// break.
        /// </summary>
        public const int ERR_InsufficientMemory = 14001;
        public const int ERR_InternalError = 14002;
        public const int ERR_DiskFull = 14003;
        public const int ERR_FeatureNotImplmented = 14004;
        public const int ERR_SeriousError_s_s = 14005;
        public const int ERR_UserInterfaceError = 14006;
        public const int ERR_UnableToInitDataStore = 14007;
        public const int ERR_InvalidClient = 14008;

        /* Internal errors */
        public const int ERR_InvalidPassword = 14009;
        public const int ERR_UnableToLogin = 14010;
        public const int ERR_SyncEngineNotOpen = 14011;
        public const int ERR_NoOpOnCurrentUser = 14012;
        public const int ERR_NoOpOnAdminUser = 14013;
        public const int ERR_RequiredOpNotPerformed = 14014;
        public const int ERR_InvalidContractIds = 14015;
        public const int ERR_SyncServerId = 14016;
        public const int ERR_SetAppPath = 14017;
        public const int ERR_CreateUserPath = 14018;
        public const int ERR_SetDataPath = 14019;
        public const int ERR_SetTempDataPath = 14020;
        public const int ERR_StartLogging = 14021;
        public const int ERR_UnableToInitDatabase = 14022;
        public const int ERR_ReadTranslators = 14023;
        public const int ERR_UpdateTranslators = 14024;
        public const int ERR_InstallTranslators = 14025;
        public const int ERR_InvalidMapConstFile = 14026;
        public const int ERR_InvalidMapRulesFile = 14027;
        public const int ERR_InvalidConflictAction = 14028;
        public const int ERR_InvalidVerboseLevel = 14029;
        public const int ERR_InvalidIndex = 14030;
        public const int ERR_InvalidType = 14031;
        public const int ERR_InvalidAttribute = 14032;
        public const int ERR_InvalidName = 14033;
        public const int ERR_InvalidDisplayName = 14034;
        public const int ERR_InvalidPrivilege = 14035;
        public const int ERR_InvalidUserName = 14036;
        public const int ERR_InvalidModuleName = 14037;
        public const int ERR_InvalidTransId = 14038;
        public const int ERR_InvalidAppId = 14039;
        public const int ERR_InvalidFieldId = 14040;
        public const int ERR_InvalidProfileId = 14041;
        public const int ERR_InvalidContractId = 14042;
        public const int ERR_InvalidFilter = 14043;
        public const int ERR_InvalidFilterText = 14044;
        /// <summary>
        /// 14045 to 14050 are add failures for six kinds of object, and 14072 to 14077 are internal
        /// collection codes. The first five kinds appear in the same order in both runs, so for
        /// them the collection code is the add code plus 27: for example 14047 for adding a user
        /// pairs with 14074 for the user collection. The sixth entries differ (field versus
        /// supported selection), so map by name past that point.
        /// </summary>
        public const int ERR_UnableToAddTrans = 14045;
        public const int ERR_UnableToAddApp = 14046;
        public const int ERR_UnableToAddUser = 14047;
        public const int ERR_UnableToAddProfile = 14048;
        public const int ERR_UnableToAddContract = 14049;
        public const int ERR_UnableToAddField = 14050;
        public const int ERR_SaveUnregisteredContract = 14051;
        public const int ERR_RegisterContract = 14052;
        public const int ERR_UnregisterContract = 14053;
        public const int ERR_RegisterTranslator = 14054;
        public const int ERR_UnregisterTranslator = 14055;
        public const int ERR_UnableToAddAdminUser = 14056;
        public const int ERR_UnableToDeleteAdminUser = 14057;
        public const int ERR_DefaultFilterFieldUnavailable = 14058;
        /// <summary>
        /// 14059 and 12085 have similar names but are separate values. 14060 and 14061 follow the
        /// same "exists" pattern for filters and users.
        /// </summary>
        public const int ERR_FieldExists = 14059;
        public const int ERR_FilterExists = 14060;
        public const int ERR_UserExists = 14061;
        public const int ERR_DeleteField = 14062;
        public const int ERR_DeleteFilter = 14063;
        public const int ERR_DeleteProfile = 14064;
        public const int ERR_DeleteUser = 14065;
        public const int ERR_DeleteTranslator = 14066;
        /// <summary>
        /// 14067 covers the not-enabled case. 14068 to 14071 then come as get/set pairs, first for
        /// direction and then for mode.
        /// </summary>
        public const int ERR_AVINotEnabled = 14067;
        public const int ERR_GetAVIDirection = 14068;
        public const int ERR_SetAVIDirection = 14069;
        public const int ERR_GetAVIMode = 14070;
        public const int ERR_SetAVIMode = 14071;
        public const int ERR_InternalTransCollection= 14072;
        public const int ERR_InternalAppCollection= 14073;
        public const int ERR_InternalUserCollection= 14074;
        public const int ERR_InternalProfileCollection= 14075;
        public const int ERR_InternalContractCollection= 14076;
        public const int ERR_InternalSupportedSelectionCollection= 14077;
        public const int ERR_InvalidContract= 14078;
        public const int ERR_InvalidApp= 14079;
        public const int ERR_RecordExist = 14080;
        public const int ERR_InvalidRecordId= 14081;
        public const int ERR_InvalidCommandLineArgs = 14082;
        public const int ERR_COMInit= 14083;
        public const int ERR_UnableToOpenFile_s= 14084;
        public const int ERR_InvalidLogFile= 14085;
        /// <summary>
        /// 14086 to 14098 are the setup-prefixed codes in one unbroken run. 14099, which comes
        /// right after them, is not setup-prefixed.
        /// </summary>
        public const int ERR_SetupNotOpened= 14086;
        public const int ERR_SetupInvalidTransIniFile= 14087;
        public const int ERR_SetupInvalidTransName= 14088;
        public const int ERR_SetupInvalidIndex= 14089;
        public const int ERR_SetupInvalidClient= 14090;
        public const int ERR_SetupInvalidUser= 14091;
        public const int ERR_SetupUnableToUninstallRandSync= 14092;
        public const int ERR_SetupInvalidDllName= 14093;
        public const int ERR_SetupInvalidAppCount= 14094;
        public const int ERR_SetupInvalidAppName= 14095;
        public const int ERR_SetupInvalidIniFile = 14096;
        public const int ERR_SetupInvalidTransCount = 14097;
        public const int ERR_SetupInvalidTransAttribute = 14098;
        public const int ERR_GenerateDefaultMapping= 14099;
        public const int ERR_FilterCannotGetData = 14100;
        public const int ERR_NoAppFoundTransUpdate = 14101;
        public const int ERR_NoAppFoundTransInstall = 14102;
        /// <summary>
        /// Several codes refer to a synchronisation that is already running: 14103 here and, in the
        /// 16000 block, 16003, 16004 and 16009, each tied to the operation that was refused. They
        /// are distinct values, so a caller checking for one will not match the others.
        /// </summary>
        public const int ERR_SyncInProgress = 14103;
        public const int ERR_CannotRunSimultaneously = 14104;
        public const int ERR_PleaseSelectApps = 14105;
        public const int ERR_InvalidReturnError= 14106;
        public const int ERR_SetIconFiles= 14107;
        public const int ERR_NotLogin= 14108;
        /// <summary>
        /// 14109, 14110 and 14112 are unused. The run that breaks at 14108 resumes at 14111 and
        /// then continues without gaps from 14113 to 14132.
        /// </summary>
        public const int ERR_CRFileException = 14111;
        public const int ERR_LinkFileCopyError = 14113;
        public const int ERR_CurrentLinkDBNotExist = 14114;
        public const int ERR_DefaultLinkDBNotExist = 14115;
        public const int ERR_DataConversionNotDone = 14116;
        public const int ERR_InvalidMapping = 14117;
        public const int ERR_NoFieldInMap = 14118;
        public const int ERR_InCompatibleFieldsMapped = 14119;
        public const int ERR_ModInfoFileOpen = 14120;
        public const int ERR_InvalidModInfoFile = 14121;
        public const int ERR_InvalidUpdatedRecordInfo = 14122;
        public const int ERR_InvalidDeletedRecordId = 14123;
        public const int ERR_InvalidFieldData = 14124;
        public const int ERR_InvalidNumericValue_s = 14125;
        public const int ERR_InvalidBooleanValue_s = 14126;
        public const int ERR_InvalidDatetimeValue_s = 14127;
        public const int ERR_DuplicateRecId = 14128;
        public const int ERR_InitTranslator = 14129;
        /// <summary>
        /// 14130 and 14131 are two memory codes of their own, separate from 14001. The digits at
        /// the end of the names are part of the identifiers as written.
        /// </summary>
        public const int ERR_NotEnoughMemoryApp1 = 14130;
        public const int ERR_NotEnoughMemoryApp2 = 14131;
        /// <summary>
        /// 14132 closes the 14000 block. The next public code, 16000, starts the engine block.
        /// </summary>
        public const int ERR_FailedToResetProfile = 14132;

        //Engine
        public const int ERR_EngineInitializationFailed = 16000;
        /// <summary>
        /// The engine block from 16000 to 16044 has no gaps, so the next code in sequence here
        /// would be 16045.
        /// </summary>
        public const int ERR_StartSyncNoCurrentProfile = 16001;
        public const int ERR_SyncStartEngineLoginFailed = 16002;
        public const int ERR_SyncStartFailedAlreadyInProgress = 16003;
        public const int ERR_SetActiveProfileFailedSyncInProgress = 16004;
        public const int ERR_SetActiveProfileReceivedInvalidProfile = 16005;
        public const int ERR_InitializeEngineInvalidIdentityMap = 16006;
        public const int ERR_InitializeUserSpace = 16007;
        public const int ERR_ActivatorCreateInstanceFailed = 16008;
        public const int ERR_CreateProfileFailedSyncInProgress = 16009;
        public const int ERR_ProfileDeletionFailed = 16010;
        public const int ERR_ThreadMustBeMta = 16011;
        public const int ERR_CreateProfileDefaultTranslatorNotFound = 16012;
        public const int ERR_CreateProfileOtherTranslatorNotFound = 16013;
        public const int ERR_CreateProfileTwoDevicesSpecified = 16014;
        public const int ERR_EvalVersionRequiresDefaultTranslatorMatch = 16015;
        public const int ERR_ProfileNameAlreadyExists = 16016;
        public const int ERR_BackupContractSpecifiedContractDoesNotExist = 16017;
        public const int ERR_RestoreContractSpecifiedContractDoesNotExist = 16018;
        public const int ERR_RestoreContractBackupContractDoesNotExist = 16019;
        public const int ERR_RestoreContractCouldNotCreateContract = 16020;
        public const int ERR_RestoreContractCouldNotRestoreContract = 16021;
        public const int ERR_RemoveContractFailed = 16022;
        public const int ERR_SaveContractFailed = 16023;
        public const int ERR_GetFilterByIdInvalidIndex = 16024;
        /// <summary>
        /// 16025 and 16026 are the two out-of-range results for the same count: one for a value
        /// below zero and one for a value that is too large. The upper limit itself is not fixed in
        /// this class.
        /// </summary>
        public const int ERR_NumberOfDaysToSaveNegative = 16025;
        public const int ERR_NumberOfDaysToSaveTooLarge = 16026;
        /// <summary>
        /// 16027 and 16028 cover a null contract passed to the backup load and to the live load.
        /// 16029 covers a live load whose identifier does not match.
        /// </summary>
        public const int ERR_LoadBackupContractPassedNullContract = 16027;
        public const int ERR_LoadLiveContractPassedNullContract = 16028;
        public const int ERR_LoadLiveContractIdMissmatch = 16029;
        public const int ERR_InvalidErrorListFormat = 16030;
        public const int ERR_ResetContractFailed = 16031;
        public const int ERR_ContractInitializationException = 16032;
        public const int ERR_InvalidEngineErrorObject = 16033;
        /// <summary>
        /// 16034 to 16037 form two pairs, restore and then backup. Each pair gives a file-copy code
        /// followed by a loading code.
        /// </summary>
        public const int ERR_RestoreFileCopyException = 16034;
        public const int ERR_RestoredContractLoadingException = 16035;
        public const int ERR_BackupFileCopyException = 16036;
        public const int ERR_BackupContractLoadingException = 16037;
        public const int ERR_GetStringValueException = 16038;
        public const int ERR_GetConfigInfoException = 16039;
        public const int ERR_ValidateConfigInfoException = 16040;
        public const int ERR_SaveValidatedConfigInfoException = 16041;
        public const int ERR_ValidateCredentialsException = 16042;
        public const int ERR_ChangeProcessingException = 16043;
        public const int ERR_ConfigurationUpgrade = 16044;

        //custom translator error IDs range
        internal const int ERR_FirstCustomTranslatorErrorID = 18000;
        /// <summary>
        /// These two bounds are internal, so unlike the public codes only this assembly sees them.
        /// Together they mark 18000 to 18999, a span of 1000 numbers that holds no named constant
        /// of this class: the engine block ends at 16044 and the next block starts at 20000.
        /// Numbers taken from that span therefore cannot collide with the named codes.
        /// </summary>
        internal const int ERR_LastCustomTranslatorErrorID = 18999;
        // DB2GW error IDs
        public const int ERR_NotesSessionInitFailure = 20000;
        /// <summary>
        /// The 20000 block has gaps at 20020, 20026-20027, 20034-20036 and 20039, and it ends at
        /// 20043.
        /// </summary>
        public const int ERR_DatabaseOpenFailure = 20001;
        public const int ERR_RecordPositionFailure = 20002;
        public const int ERR_AppInfoFileSave = 20003;
        public const int ERR_InvalidDateTime = 20004;
        public const int ERR_UnsupportedApptType = 20005;
        public const int ERR_CreateDocument = 20006;
        public const int ERR_SaveDocument = 20007;
        public const int ERR_GetItem = 20008;
        public const int ERR_UnsupportedFieldType = 20009;
        /// <summary>
        /// Field-not-found has a separate code in several blocks: 12084, 20010, 26062, 30027, 38003
        /// and 40038. Each is a different value, so pick the one belonging to the block that
        /// reports it.
        /// </summary>
        public const int ERR_FieldNotFoundLtNts4 = 20010;
        public const int ERR_GetDocument = 20011;
        public const int ERR_OpenDocument = 20012;
        public const int ERR_OpenViewFolder = 20013;
        public const int ERR_OpenDatabase = 20014;
        public const int ERR_UnableToReadConfigFile = 20015;
        public const int ERR_NoResourceDll = 20016;
        public const int ERR_CheckNotesIni = 20017;
        public const int ERR_UnableToCreateWindow = 20018;
        public const int ERR_UnknownError = 20019;
        public const int ERR_BrowseForNotesDB = 20021;
        public const int ERR_WrongDatabaseType = 20022;
        public const int ERR_Exception = 20023;
        public const int ERR_OpenDatabaseError = 20024;
        public const int ERR_NotesNotInstalled = 20025;
        public const int ERR_SharedCalNewFeatureMsg = 20028;
        public const int ERR_SharedCalUserActionForUpdateMsg = 20029;
        public const int ERR_SharedCalTurnOffMsg = 20030;
        public const int ERR_InvalidSelection = 20031;
        public const int ERR_EditDocument = 20032;
        public const int ERR_DeleteDocument = 20033;
        /// <summary>
        /// 20037 and 52060 name the same missing-file condition in two blocks, with different
        /// values.
        /// </summary>
        public const int ERR_FileDoesNotExist = 20037;
        public const int ERR_SetFieldLtNts4 = 20038;
        public const int ERR_InvalidRecordIdLtNts4 = 20040;
        public const int ERR_GetFieldLtNts4 = 20041;
        /// <summary>
        /// Credential failures likewise have one value per block: 20042 here, 22001 and 40001.
        /// </summary>
        public const int ERR_InvalidCredentialsLtNts4 = 20042;
        public const int ERR_InvalidDataSourceLtNts4 = 20043; 

        //Google
        public const int ERR_ContactTechSupport = 22000;
        public const int ERR_InvalidCredentials = 22001; 
        /// <summary>
        /// The 22000 block uses 22000 to 22009, then 22012, 22013 and 22017. 22010, 22011 and 22014
        /// to 22016 are unused.
        /// </summary>
        public const int ERR_UnknownException = 22002;
        public const int ERR_FailAddInfo = 22003;
        public const int ERR_FailLoadResourceString = 22004;
        public const int ERR_NoAchiveCreated = 22005;
        public const int ERR_AppInfoNotStored = 22006;
        public const int ERR_InvalidRecordCount = 22007;
        public const int ERR_RecurringRecordError = 22008;
        public const int ERR_FailAccessTransObject = 22009;
        /// <summary>
        /// 22012 and 22013 form an error/warning pair. The 24000 block has a matching pair at 24019
        /// and 24020, again with the warning one above the error.
        /// </summary>
        public const int ERR_NotificationErrorGoogle = 22012;
        public const int ERR_NotificationWarningGoogle = 22013;
        public const int ERR_InvalidDataSourceGoogle = 22017;

        //Yahoo Calendar
        public const int ERR_LoginFailed = 24000;
        /// <summary>
        /// 24000 to 24012 run without a gap, followed by 24014 to 24016 and the notification pair.
        /// 24013, 24017 and 24018 are unused.
        /// </summary>
        public const int ERR_RequestTimeout = 24001;
        public const int ERR_SendRequestFailed = 24002;
        public const int ERR_RequestReturnedError = 24003;
        public const int ERR_TitleTruncated = 24004;
        public const int ERR_NoteTruncated = 24005;
        public const int ERR_DeleteRecordFailed = 24006;
        public const int ERR_UnsupportedRecurrence = 24007;
        public const int ERR_ContactBirthdayVsAnn = 24008;
        /// <summary>
        /// From here on, several names repeat names from the 22000 block with a suffix added. No
        /// single offset converts between them: 22002 pairs with 24009 and 22003 with 24010, both a
        /// difference of 2007, but 22006 pairs with 24012, a difference of 2006. Convert between
        /// these codes by name, never by arithmetic.
        /// </summary>
        public const int ERR_UnknownExceptionYahoo = 24009;
        public const int ERR_FailAddInfoYahoo = 24010;
        public const int ERR_FailLoadResourceStringYahoo = 24011;
        public const int ERR_AppInfoNotStoredYahoo = 24012;
        public const int ERR_InvalidRecordCountYahoo = 24014;
        public const int ERR_RecurringRecordErrorYahoo = 24015;
        public const int ERR_FailAccessTransObjectYahoo = 24016;
        public const int ERR_NotificationErrorYahoo = 24019;
        public const int ERR_NotificationWarningYahoo = 24020;

        //Outlook Backend (26000 - 27999)
        public const int ERR_NoReadPermission = 26000;
        /// <summary>
        /// The header reserves 26000 to 27999 for this block. The values used stop at 26084, so the
        /// rest of that span is free for new codes of the same group.
        /// </summary>
        public const int ERR_NoWritePermission = 26001;
        public const int ERR_NoModPermissionForRecord = 26002;
        public const int ERR_UnableToOpenFolder = 26003;
        public const int ERR_InvalidField = 26004;
        public const int ERR_FieldTypeNotSupported = 26005;
        public const int ERR_OutlookNotInstalledAndRanOnce = 26006;
        public const int ERR_CannotSyncWithOutlookProfile = 26007;
        public const int ERR_InvalidStartDate = 26008;
        public const int ERR_InvalidMsgClass = 26009;
        public const int ERR_InvalidFreeBusy = 26010;
        public const int ERR_UnableToGetAccessPermission = 26011;
        public const int ERR_LoadContactDefaultFolder = 26012;
        public const int ERR_LoadAppointmentDefaultFolder = 26013;
        public const int ERR_LoadTaskDefaultFolder = 26014;
        public const int ERR_LoadEmailDefaultFolder = 26015;
        public const int ERR_LoadNotesDefaultFolder = 26016;
        public const int ERR_OutlookExpressCannotBeSimpleMAPIClient = 26017;
        public const int ERR_OutlookNotDefaultMailClient = 26018;
        public const int ERR_MAPILogonFailedMismatchedProfileName = 26019;
        public const int ERR_MissingModDate = 26020;
        /// <summary>
        /// 26021 is unused before 26022, and 26023 is unused before 26024.
        /// </summary>
        public const int ERR_YearlyRecurrenceByMonthDayNotSupported = 26022;
        public const int ERR_Outlook97And98NotSupported = 26024;
        public const int ERR_FormChangedReDoMapping = 26025;
        public const int ERR_UnableToOpenPrevFolderS = 26026;
        public const int ERR_EnterAtLeastOneRecord = 26027;
        /// <summary>
        /// Logon failures have several codes: 26019 and 26084 for specific causes, 26028 here, and
        /// 28001 in the 28000 block. Each one is distinct.
        /// </summary>
        public const int ERR_MapiLogonFailure = 26028;
        public const int ERR_NoFormMgrInterfacePtr = 26029;
        public const int ERR_InvalidForm = 26030;
        public const int ERR_UnableToResolveMsgClass = 26031;
        public const int ERR_GetCustomFieldsForMsgClass = 26032;
        public const int ERR_GetRecordId = 26033;
        public const int ERR_GetModifiedInfo = 26034;
        public const int ERR_InvalidFieldS = 26035;
        public const int ERR_InvalidAppontment = 26036;
        public const int ERR_AppointmentNotInRange = 26037;
        public const int ERR_CDORegisteredRestartPC = 26039;
        public const int ERR_CannotRegisterCDO = 26040;
        public const int ERR_IncludeSubfolders = 26041;
        public const int ERR_FolderIsDescendentOf = 26042;
        public const int ERR_DataSourceUnavailableLoadingDefault = 26043;
        public const int ERR_NotesLengthTruncate = 26045;
        public const int ERR_OldVersionCDO = 26046;
        public const int ERR_NeedToUpgradeCDO = 26047;
        public const int ERR_RestartForCDOUpgrade = 26048;
        public const int ERR_PleaseUpgradeCDOTo = 26049;
        public const int ERR_NeedDifferentOutlookProfile = 26050;
        public const int ERR_AppNotInstalled = 26051;
        public const int ERR_OutlookProfileNameNotFound = 26052;
        public const int ERR_OutlookSelectedFolderNotFound = 26053;
        public const int ERR_CannotChangeOutlookProfileName = 26055;
        public const int ERR_NotAnOutlookProfile = 26056;
        public const int ERR_AppInfoNotStoredMSOL = 26057;
        public const int ERR_AddNewRecordMSOL = 26058;
        public const int ERR_UnableToReadConfigFileMSOL = 26061;
        public const int ERR_FieldNotFoundMSOL = 26062;
        public const int ERR_OutlookClickToRunNotSupported = 26063;
        public const int ERR_UnableToRetrieveFolder = 26064;
        public const int ERR_NoValidatedFolders = 26065;
        /// <summary>
        /// 26066 and 12003 both name COM exceptions, but they are different values.
        /// </summary>
        public const int ERR_ComException = 26066;
        /// <summary>
        /// 26067 to 26070 and 26079 are unused. The block resumes here at 26071 and ends at 26084.
        /// </summary>
        public const int ERR_DefaultFolderFailed = 26071;
        public const int ERR_MoveNextFolderFailed = 26072;
        /// <summary>
        /// Go-to-record failures have three codes: 26073 here, 30005 and 40015. The identifiers at
        /// 26073 and 40015 differ only in the case of one letter, and C# treats them as two
        /// separate names, so check the value when choosing between them.
        /// </summary>
        public const int ERR_GotoRecord = 26073;
        public const int ERR_MoveToSummaryRecord = 26074;
        public const int ERR_InvalidEndDateOutlook = 26075;
        public const int ERR_InvalidDuration = 26076;
        public const int ERR_InvalidReminder = 26077;
        public const int ERR_UnableSetBusyStatus = 26078;
        public const int ERR_UnableGetMail = 26080;
        public const int ERR_FolderNotSupportedOutlook = 26081;
        public const int ERR_GetFieldFailed = 26082;
        public const int ERR_ApplicationInitFailed = 26083;
        public const int ERR_MAPILogonFailedProfileNotInitialized_s = 26084;

        // Simple MAPI error IDs (28000 - 28047)
        public const int ERR_UnknownFailure= 28000; // MAPI_E_FAILURE
        /// <summary>
        /// The trailing comments give, where present, the Simple MAPI error name that each of 28000
        /// to 28021 stands for. The block header bounds this group at 28000 - 28047.
        /// </summary>
        public const int ERR_LoginFailure= 28001; // MAPI_E_LOGIN_FAILURE
        public const int ERR_MapiAccessDenied= 28002;
        public const int ERR_TooManySessions= 28003; // MAPI_E_TOO_MANY_SESSIONS
        public const int ERR_TooManyFilesAttachment= 28004; // MAPI_E_TOO_MANY_FILES
        public const int ERR_TooManyRecipients= 28005; // MAPI_E_TOO_MANY_RECIPIENTS
        public const int ERR_AttachmentNotFound= 28006; // MAPI_E_ATTACHMENT_NOT_FOUND
        public const int ERR_AttachmentOpenFailure= 28007; // MAPI_E_ATTACHMENT_OPEN_FAILURE
        public const int ERR_AttachmentWriteFailure= 28008; // MAPI_E_ATTACHMENT_WRITE_FAILURE
        public const int ERR_UnknownRecipient= 28009; // MAPI_E_UKNOWN_RECIPIENT
        public const int ERR_BadRecipientType= 28010; // MAPI_E_BAD_RECIPTYPE
        public const int ERR_NoMessages= 28011; // MAPI_E_NO_MESSAGES
        public const int ERR_InvalidMessage= 28012; // MAPI_E_INVALID_MESSAGE
        public const int ERR_TextTooLarge= 28013; // MAPI_E_TEXT_TOO_LARGE
        public const int ERR_InvalidSession= 28014; // MAPI_E_INVALID_SESSION
        public const int ERR_TypeNotSupported= 28015; // MAPI_E_TYPE_NOT_SUPPORTED
        public const int ERR_AmbiguousRecipient= 28016; // MAPI_E_AMBIG_RECIP
        public const int ERR_MessageInUse= 28017; // MAPI_E_MESSAGE_IN_USE
        public const int ERR_NetworkFailure= 28018; // MAPI_E_NETWORK_FAILURE
        public const int ERR_InvalidEditFields= 28019; // MAPI_E_INVALID_EDITFIELDS
        public const int ERR_InvalidRecipients= 28020; // MAPI_E_INVALID_RECIPS
        public const int ERR_MapiNotSupported= 28021; // MAPI_E_NOT_SUPPORTED
        //For WABs
        public const int ERR_InvalidWABFile = 28022;
        /// <summary>
        /// 28022 to 28025 continue the same numbering under a separate heading, so the 28000 -
        /// 28047 span covers them as well.
        /// </summary>
        public const int ERR_LoadWAB32 = 28023;
        public const int ERR_FileOpen = 28024;
        public const int ERR_FileSize = 28025;
        //Error for migration utilities - Verify Backend
        public const int ERR_NoOutlookExpress = 28026;
        public const int ERR_OutlookExpressNotDefault = 28027;
        //For OE
        public const int ERR_LoadLibrary = 28028;
        public const int ERR_InboxFile = 28029;
        public const int ERR_OpenFailure = 28030;
        public const int ERR_FromAddrFieldEmpty = 28031;
        /// <summary>
        /// 28032 and 20015 have identifiers that differ only in letter case; 26061 and 36027 name
        /// the same kind of failure again. All four are separate values.
        /// </summary>
        public const int ERR_UnabletoReadConfigFile = 28032;
        /// <summary>
        /// 28033 to 28037 are unused. 28047 is the top of the header's 28000 - 28047 span, so this
        /// block has no room left beyond it.
        /// </summary>
        public const int ERR_GetFieldMSOE = 28038;
        public const int ERR_NavigationMSOE = 28039;
        public const int ERR_DeleteRecordMSOE = 28040;
        public const int ERR_RecordIDMSOE = 28041;
        public const int ERR_LastModificationMSOE = 28042;
        public const int ERR_AppInfoFileSaveMSOE = 28043;
        public const int ERR_GetRecordMSOE = 28044;
        public const int ERR_EditRecordMSOE = 28045;
        public const int ERR_AddNewRecordMSOE = 28046;
        public const int ERR_UpdateRecordMSOE = 28047;

        // DataSync Error IDs(29000 - 30999)
        public const int ERR_InvalidClientMsg = 30000;
        /// <summary>
        /// The header's span starts at 29000, but the values used start at 30000, so 29000 to 29999
        /// hold no named code here.
        /// </summary>
        public const int ERR_UnableToConnect = 30001;
        public const int ERR_NoFieldMap = 30002;
        public const int ERR_AppNotSupported = 30003;
        public const int ERR_GoTo = 30005;
        public const int ERR_Delete = 30006;
        public const int ERR_DeleteAll = 30007;
        public const int ERR_LoadStatus = 30008;
        public const int ERR_ParsingRecord = 30009;
        /// <summary>
        /// The 30000 block has frequent gaps, for example 30004, 30010 to 30012, 30014 and 30016 to
        /// 30018.
        /// </summary>
        public const int ERR_InvalidFieldValue = 30013;
        public const int ERR_InternalSyncML_d = 30015;
        public const int ERR_WrongDataType = 30019;
        public const int ERR_DeviceCapacityFull = 30023;
        public const int ERR_NoReadStoredAppInfo = 30024;
        public const int ERR_NoReadStoredDevInfo = 30025;
        public const int ERR_CommunicationFailureDataSync = 30026;
        public const int ERR_FieldNotFoundDataSync = 30027;
        public const int ERR_UnsupportedFieldTypeDataSync = 30029;
        public const int ERR_UpdateRecordDataSync = 30030;
        public const int ERR_NokiaPCSuiteError = 30035;
        public const int ERR_TransferAborted = 30036;
        public const int ERR_AuthenticationError = 30037;
        public const int ERR_UnsupportedDeviceDataSync = 30039;
        public const int ERR_MSFileNotFound = 30040;
        public const int ERR_CompFileNotFound = 30041;
        public const int ERR_DeviceNotAvailable = 30042;
        public const int ERR_UnableToGetDeviceInfoDataSync = 30047;
        public const int ERR_UnableToReadTransPath = 30048;
        public const int ERR_UnableToReadTransDataPath = 30049;
        public const int ERR_UnableToFindDefaultFieldMap = 30050;
        public const int ERR_UnableToFindSelectedDevice = 30055;
        public const int ERR_InvalidFieldDataType = 30059;
        public const int ERR_UnsupportedAppType = 30060;
        /// <summary>
        /// 30061 is the highest value in this block, well below the header's upper bound of 30999.
        /// </summary>
        public const int ERR_ErrorConvertingVCalToRecurring = 30061;

        // DataSync Connect Error IDs
        public const int ERR_FailLoadResourceStringSyncConnect = 34002;
        /// <summary>
        /// Only 34002 and 34004 are defined in the 34000 range; 34000, 34001 and 34003 are unused.
        /// </summary>
        public const int ERR_FailAccessTransObjectSyncConnect = 34004;

        // Common Outlook and OE (36000 - 37999)
        public const int ERR_GetField = 36000;
        /// <summary>
        /// 36000 to 36014 hold the generic record-operation codes. 28038 to 28047 repeat most of
        /// them with a suffix, but the offsets vary: 36000 pairs with 28038, a difference of 7962,
        /// while 36014 pairs with 28047, a difference of 7967. Translate between the two sets by
        /// name.
        /// </summary>
        public const int ERR_SetField = 36001;
        public const int ERR_Navigation = 36002;
        public const int ERR_DeleteRecord = 36004;
        public const int ERR_RecordID = 36005;
        public const int ERR_AttachmentOpen = 36006;
        public const int ERR_AttachmentSize = 36007;
        public const int ERR_FileLastModification = 36008;
        public const int ERR_LastModification = 36009;
        public const int ERR_AppInfoSave = 36010;
        public const int ERR_GetRecord = 36011;
        public const int ERR_EditRecord = 36012;
        public const int ERR_AddNewRecord = 36013;
        public const int ERR_UpdateRecord = 36014;
        public const int ERR_Datetime = 36015;
        public const int ERR_AttachmentRead = 36016;
        public const int ERR_OpenAccessor = 36017;
        public const int ERR_CloseAccessor = 36018;
        public const int ERR_NoContacts = 36019;
        public const int ERR_NoCalendar = 36020;
        public const int ERR_NoEmail = 36021;
        /// <summary>
        /// 36022 and 12029 both concern the operating system but are separate codes.
        /// </summary>
        public const int ERR_UnsupportedOS = 36022;
        public const int ERR_MissingNameHasFormatted = 36024;
        public const int ERR_InvalidCalendarObjectType = 36025;
        public const int ERR_UnableSetRecurrenceRule = 36026;
        public const int ERR_UnableReadConfigFile = 36027;
        public const int ERR_InvalidDataSourceWinVista = 36029;
       //Common across all adapters (38000 - 39999)
        public const int ERR_InvalidDataType = 38000;
        /// <summary>
        /// The header gives 38000 - 39999 for codes shared across adapters. Only five are used:
        /// 38000 and 38001, then 38003, 38005 and 38007.
        /// </summary>
        public const int ERR_NoFieldsDefined = 38001;
        public const int ERR_FieldNotFoundAndroid = 38003;
        public const int ERR_UnsupportedFieldTypeAndroid = 38005;
        public const int ERR_UnknownExceptionAndroid = 38007;

        // Groupwise Backend Error IDs
        public const int  ERR_UnableToOpenPrevDataSource= 40000;
        /// <summary>
        /// The 40000 block has no span in its heading. It runs from 40000 to 40041.
        /// </summary>
        public const int ERR_InvalidCredentialsGrpWse = 40001;
        public const int ERR_UnexpectedAppType = 40002;
        public const int ERR_UnableToFeedTreeCtrl= 40003;
        public const int ERR_NoGrpWse = 40004;
        public const int ERR_UnableToSaveSelection = 40005;
        public const int ERR_UnableToCreateSession = 40006;
        public const int ERR_MultiLoginSupportFailure = 40007;
        /// <summary>
        /// 40008 and 14000 both describe a cancellation by the user but are different values.
        /// </summary>
        public const int ERR_LoginCancelled = 40008;
        public const int ERR_AccoutInitFailure = 40009;
        public const int ERR_QIFailed = 40010;
        public const int ERR_ModifyRecord = 40011;
        public const int ERR_NoObject = 40012;
        public const int ERR_ObjectMethodFailed = 40013;
        public const int ERR_GetObjectFailure = 40014;
        public const int ERR_GoToRecord = 40015;
        public const int ERR_GroupWiseMustRunOnce = 40016;
        public const int ERR_QIAccountFailed = 40017;
        public const int ERR_GroupWiseTrans = 40018;
        /// <summary>
        /// 40019, 40029 to 40031, 40034, 40037 and 40039 are unused.
        /// </summary>
        public const int ERR_NoTransUtil = 40020;
        public const int ERR_FieldTypeNotMatch = 40021;
        public const int ERR_InvalidLangIndex = 40022;
        public const int ERR_InvalidFieldIndex = 40023;
        public const int ERR_FailedToGetLangID = 40024;
        public const int ERR_WrongDefaultLangID = 40025;
        public const int ERR_NoFileName = 40026;
        public const int ERR_DeleteRecords = 40027;
        public const int ERR_NoFolderExisted = 40028;
        public const int ERR_FieldTypeNotSupportedGrpWse = 40032;
        public const int ERR_AppInfoNotStoredGrpWse = 40033;	// Parameter is name of data store
        public const int ERR_AddNewRecordGrpWse = 40035;
        public const int ERR_InvalidFieldGrpWse = 40036;
        public const int ERR_FieldNotFoundGrpWse = 40038;
        public const int ERR_LoginFailureGrpWse = 40040;
        public const int ERR_UnknownExceptionGrpWse = 40041;

        //TORRORA GallaVia error IDs (46000- 46999)
        public const int ERR_DeviceNotAvailableTorroraBB = 46001;
        /// <summary>
        /// Only 46001 and 46002 are defined in the 46000 - 46999 span named by the heading; 46000
        /// is unused.
        /// </summary>
        public const int ERR_CompFileNotFoundTorroraBB = 46002;

        //Lotus Organizer Backend (52000 - 54999)
        public const int ERR_OrganizerNotInstalled = 52000; // Lotus organizer not installed
        /// <summary>
        /// The heading reserves 52000 to 54999 for this block, and the values start at 52000.
        /// </summary>
        public const int ERR_UnsupportedVersion = 52001;    // Unsupported version of Lotus Organizer API
        public const int ERR_LoadOrganizerAPI = 52002;		// Cannot load Organizer API
        public const int ERR_UnloadOrganizerAPI = 52003;	// Cannot unload Organizer API
        public const int ERR_InitOrganizerAPI = 52004;		// Error initializing Organizer API
        public const int ERR_UninitOrganizerAPI = 52005;	// Error uninitializing Organizer API
        public const int ERR_GetUserName = 52006;			// Error getting user name
        public const int ERR_InvalidUser = 52007;           // Invalid User
        public const int ERR_IncompatibleAPIModule = 52008; // Incompatible API module
        public const int ERR_GetOrganizerAPIVersion = 52009;// Error obtaining Organizer API version
        public const int ERR_DefaultFileNotFound = 52010;	// Cannot locate default file 
        public const int ERR_EmptyFileName = 52011;		    // Empty filename supplied
        public const int ERR_FileInUse = 52012;				// Your default Lotus Organizer file is already in use. 
        public const int ERR_UnsupportedFileTypeLtOrg97 = 52013;// Unexpected return from OIFileOpen()
        public const int ERR_OpenPasswordFile = 52014;			// The file you selected has a password
        								                    	
        /// <summary>
        /// 52014 and 52015 are the open-side and save-side password codes. 52017 and 52018 follow
        /// for a wrong password and a mismatch.
        /// </summary>
        public const int ERR_SavePasswordFile = 52015;			// A password is needed to save the specified file.  

        public const int ERR_OpenFile = 52016;					// Cannot open Organizer file
        public const int ERR_IncorrectPassword = 52017;			// Cannot open Organizer file - incorrect password
        public const int ERR_PasswordMismatch = 52018;			// The password does not match that of the specified file.
        public const int ERR_FileOpenPIMError = 52019;			// Cannot open Organizer file
        public const int ERR_OpenBackendNotesFile = 52020;		// Error opening backend Notes database file
        public const int ERR_UnableToFindSection = 52021;		// Unable to find %s section
        public const int ERR_InvalidSection = 52022;			// Invalid %s section encountered in file
        public const int ERR_GetModifiedDateTime = 52023;		// Cannot get modified date/time
        public const int ERR_AlarmRecordIdNotFound = 52024;		// Cannot check alarm record-id in notepad
        public const int ERR_OpenAlarmSection = 52025;			// Cannot open alarm section
        public const int ERR_OpenAlarmRecord = 52026;			// Cannot open alarm record
        public const int ERR_CloseRecord = 52027;				// Error closing record

        /// <summary>
        /// 52028 to 52034 are add codes, one per record type, and 52035 to 52039 are modify codes.
        /// For the first five types the modify code is the add code plus 7: contact goes from 52028
        /// to 52035, and anniversary from 52032 to 52039. The alarm and repeat types, 52033 and
        /// 52034, have no modify code in this class.
        /// </summary>
        public const int ERR_AddContactRecord = 52028;			// Error adding Contact record
        public const int ERR_AddAppointmentRecord = 52029;		// Error adding Calendar record
        public const int ERR_AddCallsRecord = 52030;			// Error adding Call To record
        public const int ERR_AddTaskRecord = 52031;				// Error adding Task record
        public const int ERR_AddAnniversaryRecord = 52032;		// Error adding Anniversary Calendar record
        // Pseudo-Alarm Record
        public const int ERR_AddAlarmRecord = 52033;			// Error adding Calendar Alarm
        // Repeat Record
        public const int ERR_AddRepeatRecord = 52034;			// Error adding Calendar Alarm Repeat record

        public const int ERR_ModifyContactRecord = 52035;		// Error modifying Contact record
        public const int ERR_ModifyAppointmentRecord = 52036;	// Error modifying Calendar record
        public const int ERR_ModifyCallsRecord = 52037;			// Error modifying Call record
        public const int ERR_ModifyTaskRecord = 52038;			// Error modifying Task record
        public const int ERR_ModifyAnniversaryRecord = 52039;	// Error modifying Anniversary Calendar record
        /// <summary>
        /// 52040 to 52043 and 52047 are unused. Start and end time each pair a not-mapped code with
        /// an invalid-value code, while end date has only the not-mapped code 52046.
        /// </summary>
        public const int ERR_StartTimeFieldNotMapped = 52044;	// Start Time field not mapped
        public const int ERR_InvalidStartTime = 52045;			// Invalid Start Time
        public const int ERR_EndDateFieldNotMapped = 52046;		// End Date field not mapped
        public const int ERR_EndTimeFieldNotMapped = 52048;		// End Time field not mapped
        public const int ERR_InvalidEndTime = 52049;			// Invalid End Time
        /// <summary>
        /// 52055 stands alone between 52049 and 52060; 52050 to 52054 and 52056 to 52059 are
        /// unused.
        /// </summary>
        public const int ERR_AddNotepadRecord = 52055;			// Error adding Notepad record

        /// <summary>
        /// 52060 to 52065 repeat conditions that other blocks also define. A missing file here is
        /// 52060 but 20037 elsewhere, and a record modification failure is 52065 but 40011
        /// elsewhere, so use the code that belongs to this block.
        /// </summary>
        public const int ERR_FileDoesNotExistLtOrg97 = 52060;		// File does not exist  
        public const int ERR_InvalidFieldIdLtOrg97 = 52061;			// Invalid field ID  
        public const int ERR_InvalidRecordIdLtOrg97 = 52062;		// Invalid record ID  
        public const int ERR_UnsupportedFieldTypeLtOrg97 = 52063;	// Unsupported field type  
        public const int ERR_DeleteRecordLtOrg97 = 52064;		// Error deleting Organizer record  
        /// <summary>
        /// 52065 is the largest value in the whole class. A new code placed after it stays inside
        /// the heading's 52000 - 54999 span.
        /// </summary>
        public const int ERR_ModifyRecordLtOrg97 = 52065;		// Error modifying Organizer record  
    };
}
