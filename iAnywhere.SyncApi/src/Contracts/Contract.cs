using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Contracts
{
    /// <summary>Corresponds to the type of data that can be synchronized.</summary>
    /// <remarks>
    /// <para>
    /// Currently, only the TwoWaySync is supported. In the future, "Backup" and "OneWaySync"
    /// will also be supported.
    /// </para>
    /// </remarks>
    public enum SyncType { TwoWaySync, Backup, OneWaySync, ClientWinsNoDelete,
        // Names the organizer facade uses (a one-way replace-all is a one-way sync made as a full sync).
        TwoWay = TwoWaySync, Synchronize = TwoWaySync, OneWay = OneWaySync, Clone = OneWaySync };

    /// <summary>
    /// Determines how two-way conflict records are resolved.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Copy Both - Copies both records to the corresponding mobility applications. For example, consider that both the Lotus Notes
    /// mail record, and the Microsoft Outlook mail record have a modified Subject line. Copying both records leaves
    /// the original records, both of which now have new Subject lines, and adds the new records (each containing only one
    /// of the new Subject lines).
    /// </para>
    /// <para>
    /// Ignore - Does not change the corresponding records at all. Instead, the synchronization records an error
    /// in the conflicts list.
    /// </para>
    /// <para>
    /// Overwrite - The record in the default mobility application, or the other mobility application overwrites the corresponding record.
    /// </para>
    /// </remarks>
    public enum TwoWayConflictResolutionMethod
    {
        /// <summary>
        /// Prompt the user for an action to resolve the two-way conflict.
        /// </summary>
        PromptUser,

        /// <summary>
        /// Overwrite the record in the other mobility application with the record from the default mobility application
        /// </summary>
        OverwriteDefault,

        /// <summary>
        /// Overwrite the record in the default mobility application with the record from the other mobility application.
        /// </summary>
        OverwriteOther,

        /// <summary>
        /// Ignore the change.
        /// </summary>
        IgnoreRecord,

        /// <summary>
        /// Copy both the default mobility application record and the other mobility application record.
        /// </summary>
        CopyBoth,

        /// <summary>Organizer facade name: its conflict handling decides (the user is asked through it).</summary>
        UseNewer = PromptUser
    }

    /// <summary>
    /// Direction in which a one-way synchronization takes place.
    /// </summary>
    /// <remarks>
    /// <para>
    /// One-way synchronization occurs when synchronization either sends records from the Windows Sync Center
    /// to the mobility application, or sends records from the mobility application to the Windows Sync Center.
    /// </para>
    /// </remarks>
    public enum OneWaySyncDirection
    {
        /// <summary>
        /// Sync direction for the default mobility application to the other mobility application.
        /// </summary>
        DefaultToOther,

        /// <summary>
        /// Sync direction for the other mobility application sent to the default mobility application.
        /// </summary>
        OtherToDefault,

        // Organizer facade names: the default application is the device.
        SsoFromDevice = DefaultToOther,
        SsoToDevice = OtherToDefault,
        Restore = DefaultToOther
    }

    /// <summary>
    /// Represents what action to take when either the default synchronization application
    /// record, or the other synchronization application record is deleted.
    /// </summary>
    public enum SyncActionWhenSyncAppRecordDeleted
    {
        LeaveCorrespondingRecord,
        DeleteCorrespondingRecord,
        Prompt,
        DeleteOnOtherSyncAppAndDevice = DeleteCorrespondingRecord
    }

#if SYNCAPI_OTHER_BUILD // SyncAppType stands three times; the one in iSyncObject.cs (ids 1,2,3,20,23) is built
    /// <summary>The type of a sync application.</summary>
    /// <remarks>
    /// The enum is used as a parameter with a call to SyncObject.GetTranslatorListByAppType on <see cref="SyncObject.SyncObject"/>.
    /// </remarks>
    public enum SyncAppType { Email, Calendar, Contact, Task, Note, Text, Web, Other, AddressBook, Favorites, Snippets }
#endif

    /// <summary>
    /// FullSync is what the user chose. ForcedFullSync is set by the engine or by a filter change,
    /// and the user cannot turn it off.
    /// </summary>
    public enum SyncMode
    {
        IncrementalSync,
        FullSync,
        ForcedFullSync
    };

    /// <summary>
    /// Contracts define what happens when each of the mobility applications is synchronized.
    /// </summary>
    /// <remarks>
    /// For example, the mpcomc translator allows you to synchronize the Outlook item "contact" with contact items in
    /// twelve other applications. That group of thirteen match types is called a context. The combination of two of 
    /// the thirteen is called a contract. There are seventy-eight possible contracts for the mpcomc translator. 
    /// </remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IContract))]
    public class Contract : IContract, System.IDisposable
    {
        private int _contractId;

        /// <summary>
        /// Looked up again on every access by contract id. Any change to the profile's Contracts
        /// collection is seen at once.
        /// </summary>
        private NorriRix.IRContract3 engineContract
        {
            get
            {
                return (NorriRix.IRContract3)SyncObject.Instance._currentEngineProfile.Contracts.get_Contract(_contractId);
            }
        }

        private int filterOnAppId;
        private bool isSelected;
        private bool photoSyncSelected;
        private SyncType syncType;
        private SyncMode syncMode;
        private TwoWayConflictResolutionMethod twoWayConflictResolutionMethod;
        private SyncActionWhenSyncAppRecordDeleted syncActionWhenDefaultAppRecordDeleted;
        private SyncActionWhenSyncAppRecordDeleted syncActionWhenOtherAppRecordDeleted;
        private OneWaySyncDirection oneWaySyncDirection;
        private bool contractIsModified;
        private bool _ForceFullSyncNeeded;

        /// <summary>Contract Identification number.</summary>
        public int ContractId
        {
            get
            {
                return engineContract.Id;
            }
        }


        /// <summary>Display name of the default mobility application.</summary>
        /// <remarks>
        /// <para><b>GOTCHA!</b> 
        /// For example, the mpcomc.dll reports the Display name of the default mobility application as "Outlook". However,
        /// Windows Sync Center displays the mobility application name of "mpcomc: Outlook" and the Synchronize
        /// dialog displays the mobility application name as "Outlook". Calling GetDefaultTransId and then using
        /// GetShortName on the returned value returns "mpcomc". </para>
        /// </remarks>
        public string DefaultSyncAppDisplayName
        {
            get
            {
                return engineContract.App1DisplayName;
            }
        }

        /// <summary>
        /// Application identifier for the default mobility application.
        /// </summary>
        /// <remarks>
        /// For example, the id returned from TranslatorApp.GetIDAppnum.
        /// </remarks>
        public int DefaultSyncAppId
        {
            get
            {
                return engineContract.App1Id;
            }
        }

        /// <summary>
        /// Display name of the other mobility application.
        /// </summary>
        /// <remarks>
        /// <para><b>GOTCHA!</b> 
        /// For example, the mpcomc.dll reports the Display name of the mobility application as "Exchange Server" when you
        /// click the "Synchronize" button. However, displaying the other mobility application name in the main
        /// dialog box shows "mpcomc: Exchange Server".
        /// </para>
        /// </remarks>
        public string OtherSyncAppDisplayName
        {
            get
            {
                return engineContract.App2DisplayName;
            }
        }

        /// <summary>
        /// Application identifier for the other mobility application.
        /// </summary>
        public int OtherSyncAppId
        {
            get
            {
                return engineContract.App2Id;
            }
        }

        /// <summary>
        /// Application type of a contract.
        /// </summary>
        /// <remarks>
        /// This property is the same as TranslatorApp.GetDataType. Hypothetically, you should be able to use either property
        /// without differences in applications behavior.
        /// </remarks>
        public SyncAppType SyncAppType
        {
            get
            {
                return (SyncAppType)engineContract.SyncAppType;
            }
        }

        /// <summary>
        /// Holds an app id. The two ApplyFilters properties are derived from it and always point at
        /// one app or the other.
        /// </summary>
        internal int FilterOnAppId
        {
            get
            {
                return filterOnAppId;
            }
            set
            {
                filterOnAppId = value;
            }
        }

        /// <summary>
        /// Set determines if photo synchronization is selected.
        /// </summary>
        /// <value>
        /// <para> True -  photo synchronization is selected. </para>
        /// <para> False - photo synchronization is not selected. </para>
        /// </value>
        public bool PhotoSyncSelected
        {
            get
            {
                return photoSyncSelected;
            }
            set
            {
                photoSyncSelected = value;
                contractIsModified = true;
            }
        }

        /// <summary>
        /// Gets or sets whether filters defined by the application are applied for default synchronization
        /// application.
        /// </summary>
        /// <value>
        /// <para> True - filter is applied. </para>
        /// <para> False - filter is not applied. </para>
        /// </value>
        public bool ApplyFiltersToDefaultSyncApp
        {
            get
            {
                // True only when the stored id equals App1's id. If filterOnAppId matches neither
                // app, both ApplyFilters properties read false.
                return DefaultSyncAppId == filterOnAppId;
            }
            set
            {
                if (value)
                {
                    // Setting false moves the filter to the other app instead of removing it. One
                    // app must always have the filter.
                    filterOnAppId = DefaultSyncAppId;
                }
                else
                {
                    filterOnAppId = OtherSyncAppId;
                }
                contractIsModified = true;
            }
        }

        /// <summary>
        /// Gets or sets whether filters defined by the application are applied for other synchronization
        /// application.
        /// </summary>
        /// <remarks>
        /// One mobility application must have filters applied to it.
        /// </remarks>
        /// <value>
        /// <para> True - filter is applied. </para>
        /// <para> False - filter is not applied. </para>
        /// </value>
        public bool ApplyFiltersToOtherSyncApp
        {
            get
            {
                return OtherSyncAppId == filterOnAppId;
            }
            set
            {
                if (value)
                {
                    filterOnAppId = OtherSyncAppId;
                }
                else
                {
                    filterOnAppId = DefaultSyncAppId;
                }
                contractIsModified = true;
            }
        }

        /// <summary>
        /// Determines whether this contract is valid for synchronization.
        /// </summary>
        /// <remarks>
        /// A valid two-way contract includes at least two synchronization applications.
        /// </remarks>
        /// <value>
        /// <para> True - this contract is valid for synchronization. </para>
        /// <para> False - this contract is not valid for synchronization. </para>
        /// </value>
        public bool ValidForSync
        {
            get
            {
                // The engine reports validity as an int, and any nonzero value counts as valid.
                if (engineContract.IsValid != 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Determines whether this contract is selected for synchronization.
        /// </summary>
        /// <value>
        /// <para> True - this contract is selected for synchronization. </para>
        /// <para> False - this contract is not selected for synchronization. </para>
        /// </value>
        public bool Selected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                contractIsModified = true;
            }
        }

        /// <summary>
        /// Contracts can be in one of two synchronization modes: full sync mode or incremental sync mode.
        /// </summary>
        /// <remarks>
        /// <para> In API, this is defined as the UI state of the gui full sync checkbox.</para>
        /// <para> SyncMode is a contract-specific property.</para>
        /// </remarks>
        /// <value>
        /// <para> True -  This contract is in full synchronization mode.</para>
        /// <para> False - This contract is in incremental synchronization mode.</para>
        /// </value>
        public bool FullSync
        {
            get
            {
                // Both FullSync and ForcedFullSync read as true here.
                if (syncMode == SyncMode.IncrementalSync)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            set
            {
                // A forced full sync cannot be cleared by the user. Setting it to true replaces
                // the forced mode with the user-chosen FullSync.
                if (value == false && syncMode == SyncMode.ForcedFullSync)
                {
                    throw new System.ArgumentException("ForcedFullSync cannot be modified manually");
                }

                if (value == true)
                {
                    syncMode = SyncMode.FullSync;
                }
                else
                {
                    syncMode = SyncMode.IncrementalSync;
                }
                contractIsModified = true;
            }
        }

        /// <summary>
        /// Any contract-specific forced-mode triggers make FullSync a read-only property.
        /// </summary>
        /// <value>
        /// <para> True -  This contract is in forced full synchronization mode. </para>
        /// <para> False - This contract is in incremental synchronization mode. </para>
        /// </value>
        public bool FullSyncPropertyWritable
        {
            get
            {
                if (syncMode == SyncMode.ForcedFullSync)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>Synchronization type property.</summary>
        /// <value>
        /// <para>
        /// TwoWaySync - two way synchronization
        /// </para>
        /// <para>
        /// Backup - does not perform synchronization. This type is for future expansion.
        /// </para>
        /// <para>
        /// OneWaySync - does not perform synchronization. This type is for future expansion.
        /// </para>
        /// </value>
        public SyncType SyncType
        {
            get
            {
                return syncType;
            }
            set
            {
                syncType = value;
                contractIsModified = true;
            }
        }

        /// <summary>
        /// Resolution to take for two-way conflicts.
        /// </summary>
        /// <value>
        /// See the TwoWayConflictResolutionMethod enum.
        /// </value>
        /// <remarks>
        /// <para><b>API Use</b></para>
        /// <para>For TwoWaySync types of contracts only.</para>
        /// </remarks>
        public TwoWayConflictResolutionMethod TwoWayConflictResolution
        {
            get
            {
                return twoWayConflictResolutionMethod;
            }
            set
            {
                twoWayConflictResolutionMethod = value;
                contractIsModified = true;
            }
        }

        /// <summary>
        /// Determines what action to take when a record corresponding to a record in the
        /// default mobility application is deleted.
        /// </summary>
        /// <value>
        /// See the SyncActionWhenSyncAppRecordDeleted enum.
        /// </value>
        public SyncActionWhenSyncAppRecordDeleted SyncActionWhenDefaultSyncAppRecordDeleted
        {
            get
            {
                return syncActionWhenDefaultAppRecordDeleted;
            }
            set
            {
                syncActionWhenDefaultAppRecordDeleted = value;
                contractIsModified = true;
            }
        }

        /// <summary>
        /// Determines what action to take when a record corresponding to a record in the
        /// other mobility application is deleted.
        /// </summary>
        /// <value>
        /// See the SyncActionWhenSyncAppRecordDeleted enum.
        /// </value>
        public SyncActionWhenSyncAppRecordDeleted SyncActionWhenOtherSyncAppRecordDeleted
        {
            get
            {
                return syncActionWhenOtherAppRecordDeleted;
            }
            set
            {
                syncActionWhenOtherAppRecordDeleted = value;
                contractIsModified = true;
            }
        }

        /// <summary>
        /// If the synchronization is completed from another mobility application to the default mobility application, what is the sync type?
        /// </summary>
        /// <value>
        /// <para> OtherToDefault - synchronize information from the other mobility application
        /// to the default mobility application. </para>
        /// <para> DefaultToOther - synchronize information from the default
        /// mobility application to the other mobility application. </para>
        /// </value>
        public OneWaySyncDirection OneWaySyncDirection
        {
            get
            {
                return oneWaySyncDirection;
            }
            set
            {
                oneWaySyncDirection = value;
                contractIsModified = true;
            }
        }

        /// <summary>
        /// Returns the unique translator ID of the default synchronization application.
        /// </summary>
        /// <returns>
        /// The unique ID of the default synchronization application.
        /// </returns>
        /// 
        /// Use TranslatorList.GetTranslatorBytransId with this id to get the proper translator reference.
        public int GetDefaultTransId()
        {
            return engineContract.Trans1Id;
        }

        /// <summary>
        /// Returns the unique translator ID of the other synchronization application.
        /// </summary>
        /// <returns>
        /// The unique ID of the other synchronization application.
        /// </returns>
        /// <remarks>
        /// Use TranslatorList.GetTranslatorBytransId with this id to get the proper translator reference.
        /// </remarks>
        public int GetOtherTransId()
        {
            return engineContract.Trans2Id;
        }

        /// <summary>
        /// Determines whether a filter sub-selection has been set for a specific mobility
        /// application by calling XCPCSyncProfileMgr.put_Contracts.
        /// </summary>
        /// <remarks>
        /// <para><b>API Use</b></para>
        /// <para>The filter only stores this property. Call Translator.SetFilterSubSelectionList
        /// to store the GUID filter information.</para>
        /// </remarks>
        internal string DefaultSubSelection
        {
            get
            {
                return engineContract.SrcSubSelection;
            }
            // Writes straight to the engine, unlike the other settings. A real change marks the
            // contract so the next Save forces a full sync.
            set
            {
                string oldSubSelection = engineContract.SrcSubSelection;
                if (oldSubSelection == value)
                    return;

                engineContract.SrcSubSelection = value;
                contractIsModified = true;
                _ForceFullSyncNeeded = true;
            }
        }

        /// <summary>
        /// Determines whether a filter sub-selection has been set for a specific mobility
        /// application by calling XCPCSyncProfileMgr.put_Contracts.
        /// </summary>
        /// <remarks>
        /// <para><b>API Use</b></para>
        /// <para>The filter only stores this property. Call Translator.SetFilterSubSelectionList
        /// to store the GUID filter information.</para>
        /// </remarks>
        internal string OtherSubSelection
        {
            get
            {
                return engineContract.DstSubSelection;
            }
            set
            {
                string oldSubSelection = engineContract.DstSubSelection;
                if (oldSubSelection == value)
                    return;

                engineContract.DstSubSelection = value;
                contractIsModified = true;
                _ForceFullSyncNeeded = true;
            }
        }

        /// <summary>
        /// Forces the next synchronization between the default mobility application and
        /// the other mobility application to compare records, and overwrite the
        /// records in the opposite mobility application.
        /// </summary>
        /// <remarks>
        /// <para><b>API Use</b></para>
        /// <para>Synchronization engine clears this property after each synchronization.</para>
        /// </remarks>
        internal void ForceFullSync()
        {
            // Not marked as modified. It takes effect only through the mode that Save writes and
            // the engine reads back.
            syncMode = SyncMode.ForcedFullSync;
        }

        internal Contract(NorriRix.IRContract3 pContract)
        {
            _contractId = pContract.Id;

            // If reading from the engine fails, these defaults are used and an API error stays set
            // for the caller to check.
            if (false == InitializeLocalStorage())
            {
                filterOnAppId = 0;
                syncType = SyncType.TwoWaySync;
                isSelected = false;
                photoSyncSelected = false;
                twoWayConflictResolutionMethod = TwoWayConflictResolutionMethod.PromptUser;
                syncMode = SyncMode.FullSync;
                oneWaySyncDirection = OneWaySyncDirection.DefaultToOther;
                syncActionWhenDefaultAppRecordDeleted = SyncActionWhenSyncAppRecordDeleted.Prompt;
                syncActionWhenOtherAppRecordDeleted = SyncActionWhenSyncAppRecordDeleted.Prompt;
            }

            contractIsModified = false;
        }

        /// <summary>
        /// The argument is ignored. The result depends only on the engine contract's current
        /// resolution fields.
        /// </summary>
        internal TwoWayConflictResolutionMethod ConvertTwoWayEngineResolutionMethod(SyncObject.eTwoWayResMethod twoWayResMethod)
        {
            TwoWayConflictResolutionMethod retVal;

            // We need to determine the type of (API) resolution from the engine resolution parameter and
            // the contract the method is called on.
            if (engineContract.ResolutionMethod == (int)SyncObject.eTwoWayResMethod.twrPromptUser)
            {
                retVal = TwoWayConflictResolutionMethod.PromptUser;
            }
            else if (engineContract.ResolutionMethod == (int)SyncObject.eTwoWayResMethod.twrPreferredWins)
            {
                // Are we overwriting?
                if (engineContract.PreferredTransId == engineContract.Trans2Id)
                {
                    retVal = TwoWayConflictResolutionMethod.OverwriteDefault;
                }
                else if (engineContract.PreferredTransId == engineContract.Trans1Id)
                {
                    retVal = TwoWayConflictResolutionMethod.OverwriteOther;
                }
                else
                {
                    // PreferredWins with a preferred id matching neither translator is read as
                    // CopyBoth, which is what Save writes for CopyBoth.
                    retVal = TwoWayConflictResolutionMethod.CopyBoth;
                }
            }
            else if (engineContract.ResolutionMethod == (int)SyncObject.eTwoWayResMethod.twrIgnore)
            {
                retVal = TwoWayConflictResolutionMethod.IgnoreRecord;
            }
            else
            {
                // Unknown engine resolution values map to IgnoreRecord.
                retVal = TwoWayConflictResolutionMethod.IgnoreRecord;
            }

            return retVal;
        }

        internal bool InitializeLocalStorage()
        {
            bool bRetVal = false;

            try
            {
                // Assigns engine contract values to their API contract (IRContract3 interface) counterparts:
                filterOnAppId = engineContract.FilterOnAppId;
                syncType = (SyncType)engineContract.SyncType;
                isSelected = (engineContract.IsSelected == 0) ? false : true;
                photoSyncSelected = (engineContract.PhotoSync == 0) ? false : true;
                twoWayConflictResolutionMethod = ConvertTwoWayEngineResolutionMethod((SyncObject.eTwoWayResMethod)engineContract.ResolutionMethod);

                // This verifies the correct SyncMode, FullSync, Incremental Sync or Forced FullSync is chosen.
                if (engineContract.DevForceFullSync != 0)
                {
                    syncMode = SyncMode.ForcedFullSync;
                }
                else if (engineContract.GuiForceFullSync != 0)
                {
                    syncMode = SyncMode.FullSync;
                }
                else
                {
                    syncMode = SyncMode.IncrementalSync;
                }

                // This verifies the correct one-way sync direction is chosen if we're doing OneWay Sync.
                if (engineContract.SourceAppIsMaster == 1)
                {
                    oneWaySyncDirection = OneWaySyncDirection.DefaultToOther;
                }
                else
                {
                    oneWaySyncDirection = OneWaySyncDirection.OtherToDefault;
                }

                // This verifies the correct actions when the records are deleted in application 1 and application 2:
                if (engineContract.RemindOnDeleteApp1 != 0)
                {
                    syncActionWhenDefaultAppRecordDeleted = SyncActionWhenSyncAppRecordDeleted.Prompt;
                }
                else if (engineContract.DeleteRecordsApp1 != 0)
                {
                    syncActionWhenDefaultAppRecordDeleted = SyncActionWhenSyncAppRecordDeleted.DeleteCorrespondingRecord;
                }
                else
                {
                    syncActionWhenDefaultAppRecordDeleted = SyncActionWhenSyncAppRecordDeleted.LeaveCorrespondingRecord;
                }

                if (engineContract.RemindOnDeleteApp2 != 0)
                {
                    syncActionWhenOtherAppRecordDeleted = SyncActionWhenSyncAppRecordDeleted.Prompt;
                }
                else if (engineContract.DeleteRecordsApp2 != 0)
                {
                    syncActionWhenOtherAppRecordDeleted = SyncActionWhenSyncAppRecordDeleted.DeleteCorrespondingRecord;
                }
                else
                {
                    syncActionWhenOtherAppRecordDeleted = SyncActionWhenSyncAppRecordDeleted.LeaveCorrespondingRecord;
                }

                bRetVal = true;
            }
            catch (System.Exception exceptionObject)
            {
                string originalMessage = "Exception caught initializing contract: %1. Stack Trace: %2";
                System.Collections.Generic.List<string> messageParams = new System.Collections.Generic.List<string>();
                messageParams.Add(exceptionObject.Message);
                messageParams.Add(exceptionObject.StackTrace);

                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
                System.Diagnostics.StackFrame stackInfo = stackTrace.GetFrame(0);
                int lineNumberd = stackInfo.GetFileLineNumber();
                string fileName = stackInfo.GetFileName();

                SyncAPI.Error.SetAPIErrorWithParameters((int)SyncAPIErrorConstants.SyncAPIError_RestoreContractInitializeLocalStorageFailed, originalMessage, messageParams, fileName, lineNumberd, iAnywhere.SyncApi.Error.Attributes.KnownErrorWithHardcodedText);
            }

            return bRetVal;
        }

        /// <summary>
        /// Individual contract properties can be modified by while calling calling XCPCSyncProfileMgr.put_Contracts.
        /// </summary>
        /// <remarks>
        /// <para><b>API Use</b></para> 
        /// <para>Saving prior to changing profiles is crucial since the customized changes remain in local memory/storage as
        /// long as the device is on. If you do not save properties before changing profiles,
        /// the customizations are permanently lost unless the properties are saved.</para>
        /// </remarks>
        public bool Save()
        {
            SyncAPI.Error.ClearError();

            // An unmodified contract returns early and does not save the engine profile.
            if (contractIsModified == false)
            {
                return true;
            }

            bool retVal = false;
            try
            {
                // Assigns API contract values to their engine contract (IRContract3) counterparts:

                engineContract.FilterOnAppId = filterOnAppId;
                engineContract.SyncType = (int)syncType;

                if (isSelected == true)
                    engineContract.IsSelected = 1;
                else
                    engineContract.IsSelected = 0;

                if (photoSyncSelected == true)
                    engineContract.PhotoSync = 1;
                else
                    engineContract.PhotoSync = 0;

                // Handle the case where a filter has been modified.
                if (_ForceFullSyncNeeded)
                {
                    ForceFullSync();
                    _ForceFullSyncNeeded = false;
                }

                // The user-chosen FullSync and the forced full sync both set the GUI flag, which
                // the engine clears after the full sync. IncrementalSync writes 0.
                if (syncMode != SyncMode.IncrementalSync)
                {
                    engineContract.GuiForceFullSync = 1;
                }
                else
                {
                    engineContract.GuiForceFullSync = 0;
                }


                switch (twoWayConflictResolutionMethod)
                {
                    case TwoWayConflictResolutionMethod.PromptUser:
                        // this one should work by itself, as prompt won't involve automatic changes
                        engineContract.ResolutionMethod = (int)SyncObject.eTwoWayResMethod.twrPromptUser;
                        break;
                    case TwoWayConflictResolutionMethod.OverwriteDefault:
                        // Overwrite the second app with the first.
                        engineContract.ResolutionMethod = (int)SyncObject.eTwoWayResMethod.twrPreferredWins;
                        engineContract.PreferredTransId = engineContract.Trans2Id;
                        break;
                    case TwoWayConflictResolutionMethod.OverwriteOther:
                        // Overwrite the first app with the second.
                        engineContract.ResolutionMethod = (int)SyncObject.eTwoWayResMethod.twrPreferredWins;
                        engineContract.PreferredTransId = engineContract.Trans1Id;
                        break;
                    case TwoWayConflictResolutionMethod.IgnoreRecord:
                        // Presently the engine ignores SrcActionPar for twrIgnore, but we'll still
                        // assign twrIgnore to SrcActionPar.
                        engineContract.ResolutionMethod = (int)SyncObject.eTwoWayResMethod.twrIgnore;
                        engineContract.DeletedModifiedAction = 1;
                        engineContract.ModifiedDeletedAction = 1;
                        engineContract.ModifiedModifiedAction = 1;
                        break;
                    // PreferredTransId is cleared to match neither translator, so loading it back
                    // yields CopyBoth.
                    case TwoWayConflictResolutionMethod.CopyBoth:
                        // Copy both records: copy the modified record to the client, and a copy
                        // of the server-modified record as a new record.
                        // NOTE: We  can't do this the same way as we do above in OverwriteDefault 
                        // and OverwriteOther, so we have this each modificationMethod as ClientTwoCopy. 
                        // The MappingTable resolve will handle it correctly from there.
                        engineContract.ResolutionMethod = (int)SyncObject.eTwoWayResMethod.twrPreferredWins;
                        engineContract.PreferredTransId = 0;
                        engineContract.ModifiedModifiedAction = (int)SyncObject.twoWayActionTypes.actionClientTwoCopies;
                        break;
                    default:
                        break;
                } // switch

                switch (oneWaySyncDirection)
                {
                    case OneWaySyncDirection.DefaultToOther:
                        engineContract.SourceAppIsMaster = 1;

                        break;
                    default:
                        engineContract.SourceAppIsMaster = 0;
                        break;
                }  // switch

                switch (syncActionWhenDefaultAppRecordDeleted)
                {
                    case SyncActionWhenSyncAppRecordDeleted.DeleteCorrespondingRecord:
                        engineContract.DeleteRecordsApp1 = 1;
                        engineContract.RemindOnDeleteApp1 = 0;
                        break;
                    case SyncActionWhenSyncAppRecordDeleted.LeaveCorrespondingRecord:
                        engineContract.DeleteRecordsApp1 = 0;
                        engineContract.RemindOnDeleteApp1 = 0;
                        break;
                    case SyncActionWhenSyncAppRecordDeleted.Prompt:
                        engineContract.DeleteRecordsApp1 = 0;
                        engineContract.RemindOnDeleteApp1 = 1;
                        break;
                    default:
                        // Should never be here.
                        break;
                }  // switch

                switch (syncActionWhenOtherAppRecordDeleted)
                {
                    case SyncActionWhenSyncAppRecordDeleted.DeleteCorrespondingRecord:
                        engineContract.DeleteRecordsApp2 = 1;
                        engineContract.RemindOnDeleteApp2 = 0;
                        break;
                    case SyncActionWhenSyncAppRecordDeleted.LeaveCorrespondingRecord:
                        engineContract.DeleteRecordsApp2 = 0;
                        engineContract.RemindOnDeleteApp2 = 0;
                        break;
                    case SyncActionWhenSyncAppRecordDeleted.Prompt:
                        engineContract.DeleteRecordsApp2 = 0;
                        engineContract.RemindOnDeleteApp2 = 1;
                        break;
                    default:
                        // Should never be here.
                        break;
                }  // switch

                // Cleared only after every engine write has succeeded. An exception leaves the
                // contract marked as modified, so a later Save tries again.
                contractIsModified = false;
                retVal = true;
            }
            catch (System.Exception exceptionObject)
            {
                string originalMessage = "Exception caught saving contract: %1. Stack Trace: %2";
                System.Collections.Generic.List<string> messageParams = new System.Collections.Generic.List<string>();
                messageParams.Add(exceptionObject.Message);
                messageParams.Add(exceptionObject.StackTrace);

                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
                System.Diagnostics.StackFrame stackInfo = stackTrace.GetFrame(0);
                int lineNumberd = stackInfo.GetFileLineNumber();
                string fileName = stackInfo.GetFileName();

                SyncAPI.Error.SetAPIErrorWithParameters((int)SyncAPIErrorConstants.SyncAPIError_ContractSaveGeneralError, originalMessage, messageParams, fileName, lineNumberd, iAnywhere.SyncApi.Error.Attributes.KnownErrorWithHardcodedText);
            }

            // This calls an engine function to store the current profile with any
            // changes needed. The build has the capability to properly save individual
            // contract information given the contract index and the crucial b-trans id.
            // NOTE: To ensure the added contracts from profile cloning are tracked, this
            // test/call is left to C. And not to overlap with b-trans id save.
            if (SyncObject.Instance._currentEngineProfile != null)
                SyncObject.Instance._currentEngineProfile.Save();

            return retVal;
        }

        /// <summary>
        /// Discard any changes made to the contract properties since the last save (or call to Refresh).
        /// This reverts the contract to the last saved values.
        /// </summary>
        public bool DiscardChanges()
        {
            SyncAPI.Error.ClearError();

            if (false == InitializeLocalStorage())
            {
                return false;
            }

            contractIsModified = false;

            return true;
        }

        /// <summary>
        /// Refreshes the values in contracts to their current values in the engine.
        /// </summary>
        public bool Refresh()
        {
            SyncAPI.Error.ClearError();

            // Refuses to reload over unsaved changes and returns false. Use DiscardChanges to drop
            // them.
            if (contractIsModified == false && InitializeLocalStorage())
            {
                return true;
            }

            return false;
        }

        public void Dispose()
        {
        }
    } // Contract
}
