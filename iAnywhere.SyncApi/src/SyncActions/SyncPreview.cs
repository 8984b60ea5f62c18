/*
 * Builds a snapshot of a pending sync for preview. SyncPreview.Initialize reads the global
 * SyncObject state once: it decides from the error/warning counts whether this is the initial
 * preview, collects conflicts, delete confirmations and errors into read-only lists, and then
 * creates one SyncPreviewContract for each selected contract in the active profile. Each
 * SyncPreviewContract filters those shared lists by its contract id and loads its records lazily
 * through LoadRecords, which walks the shared SyncStatus cursor. Building a contract can trigger
 * that load, so ShowDestinationRecordsInPreview has to be set before Initialize to affect it. The
 * conflict getters build display copies of the loaded records, trimmed as requested.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using iAnywhere.SyncApi.Contracts;

namespace iAnywhere.SyncApi.SyncActions
{
	public class SyncPreview : IDisposable
	{
		#region Fields

		/// <summary>
		/// These read-only views are assigned only by Initialize, so their properties return null
		/// until it completes.
		/// </summary>
		IList<Conflict> conflicts;
		IList<SyncPreviewContract> contracts;
		IList<DeleteConfirmationEntry> deleteConfirmations;
		IList<ErrorWarning> errorWarnings;

		private bool initialized;
		private bool initialPreview;
		private bool notifyUser;
		private bool isEarlyConflictPreview;
		private bool showDestinationRecordsInPreview;
		private SyncStatus syncStatus;

		#endregion

        public SyncPreview(SyncStatus syncStatus)
        {
            this.syncStatus = syncStatus;
            this.initialized = false;
            this.isEarlyConflictPreview = false;
            // Destination records are shown by default; see ShowDestinationRecordsInPreview for
            // when a change takes effect.
            this.showDestinationRecordsInPreview = true;
        }

        public void Initialize()
        {
			// Once initialization has finished, later calls, such as the one from
			// BeginPreviewEventArgs, leave every list unchanged.
			if (this.initialized)
			{
				return;
			}

            // Without a status there is nothing to preview; the method leaves initialized false
            // and every list null, so a later call will try again.
            if (syncStatus == null)
            {
                return;
            }

			int errorWarningCount = this.CountErrorWarnings(false);
			int errorWarningCountAll = this.CountErrorWarnings(true);
			// The preview is initial when there are no new entries, or when the total is not below
			// the new count. Example: 0 new gives true at once; 3 new and 5 total gives !(5 < 3),
			// which is true.
			this.initialPreview = ((errorWarningCount <= 0) || !(errorWarningCountAll < errorWarningCount));
			// An initial preview lists every error/warning; otherwise it lists only the new ones.
			this.errorWarnings = this.GetErrorWarnings(this.initialPreview).AsReadOnly();
            this.isEarlyConflictPreview = syncStatus.ContainsEarlyConflictInformation;

            List<Conflict> conflictList = new List<Conflict>();
            // Conflicts are copied only for an initial preview whose status carries early conflict
            // information, and only when the global conflict list exists; otherwise the list stays
            // empty.
            if ((this.initialPreview) && (SyncObject.Instance.ConflictList != null) && isEarlyConflictPreview)
            {
                conflictList.AddRange(SyncObject.Instance.ConflictList.Conflicts as List<Conflict>);
            }
            this.conflicts = conflictList.AsReadOnly();

			List<DeleteConfirmationEntry> deleteConfirmationList = new List<DeleteConfirmationEntry>();
            // Entries are collected for both apps of each selected contract, default app first and
            // then the other app, so they come out grouped by contract in profile order.
            if (this.initialPreview && SyncObject.Instance.DeleteConfirmation != null)
            {
                int i = 0;
                while (i < SyncAPI.ActiveProfile.ContractCount)
                {
                    Contract contract = SyncAPI.ActiveProfile.GetContract(i);
                    if (contract.Selected)
                    {
                        this.AddDeleteConfirmations(contract.ContractId, contract.DefaultSyncAppId, deleteConfirmationList);
                        this.AddDeleteConfirmations(contract.ContractId, contract.OtherSyncAppId, deleteConfirmationList);
                    }

                    i++;
                }
            }
            this.deleteConfirmations = deleteConfirmationList.AsReadOnly();

            List<SyncPreviewContract> syncPreviewContracts = new List<SyncPreviewContract>(SyncAPI.ActiveProfile.ContractCount);

            SyncPreviewContract syncPreviewContract;

            notifyUser = false;
            for (int i = 0; i < SyncAPI.ActiveProfile.ContractCount; i++)
            {
                Contract contract = SyncAPI.ActiveProfile.GetContract(i);
                if (contract.Selected)
                {
                    // Contracts are created after the shared lists above are assigned, because the
                    // SyncPreviewContract constructor filters Conflicts, ErrorWarnings and
                    // DeleteConfirmations and reads InitialPreview. The index passed is the
                    // contract's position in the profile, not its position in this list.
                    syncPreviewContract = new SyncPreviewContract(this, contract, i);

                    syncPreviewContracts.Add(syncPreviewContract);

                    // The preview notifies the user if any selected contract does.
                    if (syncPreviewContract.NotifyUser)
                    {
                        notifyUser = true;
                    }
                }
            }
            contracts = syncPreviewContracts.AsReadOnly();

            // This flag is set last, so an exception part-way through leaves the preview
            // uninitialized and a later Initialize call runs the whole sequence again.
            initialized = true;
        }

        #region Public Methods

        /// <summary>
        /// contractIndex indexes Contracts, which holds only the selected contracts. The method
        /// builds a new SyncPreviewRecord from each default-app record flagged HasConflict and
        /// returns those new records; reading DefaultAppRecords may trigger its first load.
        /// </summary>
        public List<SyncPreviewRecord> GetDefaultAppConflictRecords(int contractIndex, bool includeOnlyConflictedFields, bool includeOnlyKeyFields)
        {
            int defaultAppRecordsCount = Contracts[contractIndex].DefaultAppRecords.Count;
            List<SyncPreviewRecord> conflictedDefaultAppRecords = new List<SyncPreviewRecord>();
            for (int defaultAppRecordsIndex = 0; defaultAppRecordsIndex < defaultAppRecordsCount; defaultAppRecordsIndex++)
            {
                SyncPreviewRecord defaultAppRecord = Contracts[contractIndex].DefaultAppRecords[defaultAppRecordsIndex];
                if (defaultAppRecord.HasConflict)
                {
                    SyncPreviewRecord displayRecord = new SyncPreviewRecord(defaultAppRecord);
                    if (includeOnlyConflictedFields)
                    {
                        displayRecord = displayRecord.GetConflictedFieldRecord();
                    }
                    if (includeOnlyKeyFields)
                    {
                        // The key-field filter is applied to the result of the conflicted-field
                        // step, so when both flags are set the two filters combine.
                        displayRecord = displayRecord.GetKeyFieldRecord();
                    }
                    conflictedDefaultAppRecords.Add(displayRecord);
                }
            }
            return conflictedDefaultAppRecords;
        }

        /// <summary>
        /// Other-app records take their conflict marks from the default side. Each conflicted
        /// other-app record is matched to the unfiltered default-app conflict record whose LinkedID
        /// equals its ID, and every field copies IsConflicted from the default field whose LinkedId
        /// equals its Id. A conflicted other-app record with no matching default-app record is left
        /// out of the result.
        /// </summary>
        public List<SyncPreviewRecord> GetOtherAppConflictRecords(int contractIndex, bool includeOnlyConflictedFields, bool includeOnlyKeyFields)
        {
            List<SyncPreviewRecord> conflictedDefaultAppRecords = GetDefaultAppConflictRecords(contractIndex, false, false);
            // Dictionary.Add throws on a repeated key, so each conflicted default-app record must
            // have a distinct LinkedID.
            Dictionary<string, SyncPreviewRecord> conflictedDefaultAppRecordsDict = new Dictionary<string, SyncPreviewRecord>(conflictedDefaultAppRecords.Count);
            foreach (SyncPreviewRecord conflictedDefaultAppRecord in conflictedDefaultAppRecords)
            {
                // the dictionary will be used to find conflicted fields in the other app conflict records
                conflictedDefaultAppRecordsDict.Add(conflictedDefaultAppRecord.LinkedID, conflictedDefaultAppRecord);
            }

            int otherAppRecordsCount = Contracts[contractIndex].OtherAppRecords.Count;
            List<SyncPreviewRecord> conflictedOtherAppRecords = new List<SyncPreviewRecord>(otherAppRecordsCount);
            for (int otherAppRecordsIndex = 0; otherAppRecordsIndex < otherAppRecordsCount; otherAppRecordsIndex++)
            {
                SyncPreviewRecord otherAppRecord = Contracts[contractIndex].OtherAppRecords[otherAppRecordsIndex];
                if (otherAppRecord.HasConflict)
                {
                    // copy record
                    SyncPreviewRecord displayRecord = new SyncPreviewRecord(otherAppRecord);
                    SyncPreviewRecord conflictedDefaultAppRecord;
                    if (conflictedDefaultAppRecordsDict.TryGetValue(displayRecord.ID, out conflictedDefaultAppRecord))
                    {
                        // display the conflicted fields
                        Dictionary<string, SyncPreviewRecord.RecordField> conflictedFieldDictionary = new Dictionary<string, SyncPreviewRecord.RecordField>(conflictedDefaultAppRecord.Fields.Count);
                        foreach (SyncPreviewRecord.RecordField conflictedField in conflictedDefaultAppRecord.Fields)
                        {
                            // Likewise, the field LinkedIds within one default-app record must be
                            // distinct.
                            conflictedFieldDictionary.Add(conflictedField.LinkedId, conflictedField);
                        }

                        SyncPreviewRecord.RecordField matchingConflictedField;
                        foreach (SyncPreviewRecord.RecordField otherAppField in displayRecord.Fields)
                        {
                            if (conflictedFieldDictionary.TryGetValue(otherAppField.Id, out matchingConflictedField))
                            {
                                // The flags are set before the filters below, so
                                // GetConflictedFieldRecord sees the values copied from the default
                                // side.
                                otherAppField.IsConflicted = matchingConflictedField.IsConflicted;
                            }
                        }
                        if (includeOnlyConflictedFields)
                        {
                            displayRecord = displayRecord.GetConflictedFieldRecord();
                        }
                        if (includeOnlyKeyFields)
                        {
                            displayRecord = displayRecord.GetKeyFieldRecord();
                        }
                        conflictedOtherAppRecords.Add(displayRecord);
                    }
                }
            }
            return conflictedOtherAppRecords;
        }

        #endregion
        #region Public Properties

        public IList<Conflict> Conflicts
        {
            get
            {
                return this.conflicts;
            }
        }

        public IList<SyncPreviewContract> Contracts
        {
            get
            {
                return this.contracts;
            }
        }

        public IList<DeleteConfirmationEntry> DeleteConfirmations
        {
            get
            {
                return this.deleteConfirmations;
            }
        }

        public IList<ErrorWarning> ErrorWarnings
        {
            get
            {
                return this.errorWarnings;
            }
        }

        public bool Initialized
        {
            get
            {
                return this.initialized;
            }
        }

        public bool InitialPreview
        {
            get
            {
                return this.initialPreview;
            }
        }

        public bool NotifyUser
        {
            get
            {
                return this.notifyUser;
            }
        }

        public SyncStatus SyncStatus
        {
            get
            {
                return this.syncStatus;
            }
        }

        /// <summary>
        /// Reads the global delete-confirmation store by position for one contract and app pair: it
        /// fetches each record id, then the action chosen for that id, and appends one entry per
        /// record. Nothing is added when the store or the list is null or the count is zero.
        /// </summary>
        internal void AddDeleteConfirmations(int contractId, int appId, List<DeleteConfirmationEntry> list)
        {
            if ((SyncObject.Instance.DeleteConfirmation == null) || (list == null))
            {
                return;
            }

            int deleteCount = SyncObject.Instance.DeleteConfirmation.GetCount(contractId, appId);
            for (int i = 0; i < deleteCount; i++)
            {
                string recordId = SyncObject.Instance.DeleteConfirmation.GetRecordId(contractId, appId, i);
                DeleteConfirmation.DeleteRecordAction deleteRecordAction = SyncObject.Instance.DeleteConfirmation.GetAction(contractId, appId, recordId);

                list.Add(new DeleteConfirmationEntry(contractId, appId, recordId, deleteRecordAction));
            }
        }

        /// <summary>
        /// Counts global error/warnings, either all of them or only those marked IsNew. The result
        /// is 0 when the global list is missing or is not a List&lt;ErrorWarning&gt;, because the
        /// as cast then yields null.
        /// </summary>
        internal int CountErrorWarnings(bool includeAll)
        {
            int i = 0;
            if (SyncObject.Instance.ErrorWarningList != null)
            {
                List<ErrorWarning> errorWarningList = SyncObject.Instance.ErrorWarningList.ErrorsAndWarningsList as List<ErrorWarning>;
                if (errorWarningList != null)
                {
                    foreach (ErrorWarning errorWarning in errorWarningList)
                    {
                        if (includeAll || errorWarning.IsNew)
                        {
                            i++;
                        }
                    }
                }
            }
            return i;
        }

        /// <summary>
        /// Maps a status item position to its contract id and turns any exception from the lookup
        /// into -1.
        /// </summary>
        internal int GetContractIdFromSelectedIndex(int index)
        {
            try
            {
                return syncStatus.GetContractId(index);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Scans the status items in order for the first one whose contract id matches. LoadRecords
        /// passes this position to the SyncStatus record cursors; the method returns -1 when no
        /// item matches.
        /// </summary>
        internal int GetSelectedIndexOfContract(Contract c)
        {
            for (int i = 0; i < syncStatus.StatusItemCount; i++)
            {
                if (GetContractIdFromSelectedIndex(i) == c.ContractId)
                {
                    return i;
                }
            }

            return -1;
        }

		/// <summary>
		/// Uses the same filter and the same null handling as CountErrorWarnings, but returns the
		/// entries instead of counting them.
		/// </summary>
		internal List<ErrorWarning> GetErrorWarnings(bool includeAll)
		{
			List<ErrorWarning> list = new List<ErrorWarning>();
			if (SyncObject.Instance.ErrorWarningList != null)
			{
				List<ErrorWarning> errorWarningList = SyncObject.Instance.ErrorWarningList.ErrorsAndWarningsList as List<ErrorWarning>;
				if (errorWarningList != null)
				{
					foreach (ErrorWarning errorWarning in errorWarningList)
					{
						if (includeAll || errorWarning.IsNew)
						{
							list.Add(errorWarning);
						}
					}
				}
			}
			return list;
		}

		public bool IsEarlyConflictPreview
		{
			get 
            { 
                return this.isEarlyConflictPreview; 
            }
		}

        /// <summary>
        /// LoadRecords reads this flag at load time. Records a contract has already cached keep the
        /// setting they were loaded with, and loads can already happen inside Initialize.
        /// </summary>
        public bool ShowDestinationRecordsInPreview
		{
            get
            {                
                return this.showDestinationRecordsInPreview;
            }
            set
            {
                this.showDestinationRecordsInPreview = value;
            }
        }

		#region IDisposable Members

		/// <summary>
		/// Disposes the SyncStatus passed to the constructor; LoadRecords reads records from that
		/// same status.
		/// </summary>
		public void Dispose()
		{
			this.syncStatus.Dispose();
		}

		#endregion
		#endregion Others
    }

    /// <summary>
    /// Gives a per-contract view of a SyncPreview. The constructor copies out the entries that
    /// carry this contract's id, and each app's records load on first access.
    /// </summary>
    public class SyncPreviewContract
    {
        #region Fields

        IList<Conflict> _conflicts;
        Contract _contract;
        int _defaultAppId;
        private IList<SyncPreviewRecord> _defaultAppRecords;
        IList<DeleteConfirmationEntry> _deleteConfirmations;
        IList<ErrorWarning> _errorWarnings;
        bool _notifyUser;
        int _otherAppId;
        private IList<SyncPreviewRecord> _otherAppRecords;
        /// <summary>
        /// _profileIndex is the contract's position in the active profile; _selectedIndex is its
        /// position among the SyncStatus items, or -1 if it has none.
        /// </summary>
        int _profileIndex;
        int _selectedIndex;
        SyncPreview _syncPreview;

        #endregion

        #region Public Properties

        public IList<Conflict> Conflicts
        {
            get
            {
                return this._conflicts;
            }
        }

        public Contract Contract
        {
            get
            {
                return this._contract;
            }
        }

        /// <summary>
        /// The name is rebuilt on each read: the default translator's name, " - ", then the display
        /// name of the app matching this contract's SyncAppType.
        /// </summary>
        public string DefaultAppDisplayName
        {
            get
            {
                Translator defaultTranslator = SyncObject.Instance.GetTranslatorList().GetDefaultTranslator();
                return (defaultTranslator.GetDisplayName() + " - " + defaultTranslator.GetApp(this._contract.SyncAppType).GetDisplayname());
            }
        }

        public int DefaultAppId
        {
            get
            {
                return this._defaultAppId;
            }
        }

        public IList<SyncPreviewRecord> DefaultAppRecords
        {
            get
            {
                // get records only when the user requests them to minimize the amount of memory we use
                if (this._defaultAppRecords == null)
                {
                    // Loaded once and then cached read-only; the load moves the shared SyncStatus
                    // cursor.
                    _defaultAppRecords = this.LoadRecords(this.DefaultAppId).AsReadOnly();
                }
                return _defaultAppRecords;
            }
        }
        public IList<DeleteConfirmationEntry> DeleteConfirmations
        {
            get
            {
                return this._deleteConfirmations;
            }
        }

        public IList<ErrorWarning> ErrorWarnings
        {
            get
            {
                return this._errorWarnings;
            }
        }

        public bool NotifyUser
        {
            get
            {
                return this._notifyUser;
            }
        }

        public int OtherAppId
        {
            get
            {
                return this._otherAppId;
            }
        }

        public IList<SyncPreviewRecord> OtherAppRecords
        {
            get
            {
                if (this._otherAppRecords == null)
                {
                    // Cached the same way as DefaultAppRecords, for the other app's id.
                    this._otherAppRecords = this.LoadRecords(this.OtherAppId).AsReadOnly();
                }
                return this._otherAppRecords;
            }
        }

        public int ProfileIndex
        {
            get
            {
                return this._profileIndex;
            }
        }

        /// <summary>
        /// Counts the distinct record IDs in each app's list separately and adds the two counts. An
        /// ID present in both apps counts twice, and repeats within one app count once. Example:
        /// default IDs a, a, b and other IDs b, c give 2 + 2 = 4. Reading this property loads both
        /// record lists.
        /// </summary>
        public int RecordCount
        {
            get
            {
                Dictionary<string, string> defaultAppTable = new Dictionary<string, string>();
                IEnumerator<SyncPreviewRecord> enumerator = DefaultAppRecords.GetEnumerator();
                SyncPreviewRecord record;
                while (enumerator.MoveNext())
                {
                    record = enumerator.Current;
                    if (!defaultAppTable.ContainsKey(record.ID))
                    {
                        defaultAppTable.Add(record.ID, null);
                    }
                }

                Dictionary<string, string> otherAppTable = new Dictionary<string, string>();
                enumerator = OtherAppRecords.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    record = enumerator.Current;
                    if (!otherAppTable.ContainsKey(record.ID))
                    {
                        otherAppTable.Add(record.ID, null);
                    }
                }

                return ( defaultAppTable.Count + otherAppTable.Count );
            }
        }

        public int SelectedIndex
        {
            get
            {
                return this._selectedIndex;
            }
        }

        public SyncPreview SyncPreview
        {
            get
            {
                return this._syncPreview;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Must run after the preview has assigned its Conflicts, ErrorWarnings and
        /// DeleteConfirmations, because it filters each of them by ContractId.
        /// </summary>
        internal SyncPreviewContract(SyncPreview syncPreview, Contract contract, int profileIndex)
        {
            this._syncPreview = syncPreview;
            this._contract = contract;
            this._profileIndex = profileIndex;
            this._selectedIndex = syncPreview.GetSelectedIndexOfContract(contract);
            this._defaultAppId = contract.DefaultSyncAppId;
            this._otherAppId = contract.OtherSyncAppId;
            int contractId = contract.ContractId;
            List<Conflict> conflictList = new List<Conflict>();
            // Conflicts are kept only in an initial preview and only while at least one side is
            // unresolved. ConflictedRecordIdList marks sides resolved, so a conflict with both
            // sides marked before this point is excluded.
            if (syncPreview.InitialPreview)
            {
                foreach (Conflict conflict in syncPreview.Conflicts)
                {
                    if (conflict.GetContractId() == contractId)
                    {
                        if (!conflict.IsApp1ConflictResolved() || !conflict.IsApp2ConflictResolved())
                        {
                            conflictList.Add(conflict);
                        }
                    }
                }
            }
            this._conflicts = conflictList.AsReadOnly();

            List<ErrorWarning> errorWarningList = new List<ErrorWarning>();
            foreach (ErrorWarning warning in syncPreview.ErrorWarnings)
            {
                if (warning.ContractId == contractId)
                {
                    errorWarningList.Add(warning);
                }
            }
            this._errorWarnings = errorWarningList.AsReadOnly();

            List<DeleteConfirmationEntry> deleteConfirmationList = new List<DeleteConfirmationEntry>();
            foreach (DeleteConfirmationEntry entry in syncPreview.DeleteConfirmations)
            {
                if (entry.ContractId == contractId)
                {
                    deleteConfirmationList.Add(entry);
                }
            }
            this._deleteConfirmations = deleteConfirmationList.AsReadOnly();

			// The || chain stops at the first true operand. When errors, conflicts or delete
			// confirmations exist, the record lists are not touched here; otherwise
			// DefaultAppRecords, and then OtherAppRecords if the first is empty, load now during
			// construction.
			this._notifyUser = ((this._errorWarnings.Count > 0) || ( ( this._conflicts.Count > 0) || ( ( this._deleteConfirmations.Count > 0) || ( ( this.DefaultAppRecords.Count > 0 ) 
                || ( this.OtherAppRecords.Count > 0 ) ) ) ) );
        }
        #endregion

        #region Methods

        /// <summary>
        /// Walks the shared SyncStatus cursor over this contract's status item for one app and
        /// builds a SyncPreviewRecord at each chosen position. With E = IsEarlyConflictPreview and
        /// S = ShowDestinationRecordsInPreview, the loops run as follows: New and Mod when E or not
        /// S, Del only when E, ActionDb only when not E and S, and MergeConflictDb only when
        /// nothing was added before it.
        /// </summary>
        public List<SyncPreviewRecord> LoadRecords(int appId)
        {
            string syncLogMsg = "";

            // Posts an empty detail line to the status listener before loading begins.
            SyncObject.Instance._engineEventListener.InvokeStatusDelegate(StatusText.Line2EngineDetail, MessageID.Msg_ExplicitEmptyString, syncLogMsg);

            syncLogMsg = "SyncPreviewContract::LoadRecords - Msg_ExplicitEmptyString";
            SyncObject.Instance.SyncLog.LogMessage(2, syncLogMsg);
            
            // app is 1 only when appId equals the other app's id; any other value, including the
            // default app id, reads slot 0.
            int app = 0;
			if (appId == this._otherAppId)
			{
				app = 1;
            }

            bool showDestinationRecordsInPreview = this._syncPreview.ShowDestinationRecordsInPreview;
            
            SyncStatus syncStatus = this._syncPreview.SyncStatus;
            List<SyncPreviewRecord> list = new List<SyncPreviewRecord>();
            // This set is empty unless the preview is both initial and early-conflict, so the
            // filtered loops add nothing in any other case. Building the set also marks conflict
            // sides resolved.
            HashSet<string> conflictedRecords = this.ConflictedRecordIdList(appId);
            Dictionary<string, Conflict> conflictDictionary = this.GetConflictDictionary(this._conflicts);
            
            // DoEvents lets the Windows Forms message loop process pending messages so the UI
            // keeps responding during a long read; UI handlers can therefore run in the middle of
            // this method.
            Application.DoEvents();

            // The localized message uses a %d placeholder, which is rewritten to {0} so that
            // string.Format can fill it.
            string format = SyncObject.Instance.GetSyncString(MessageID.Msg_StatusRead_d).Replace("%d", "{0}");
            int numberOfRecordsInPreview = 0;

            if (this.SyncPreview.IsEarlyConflictPreview || !showDestinationRecordsInPreview)
            {
                syncLogMsg = "SyncPreviewContract::LoadRecords - syncStatus NewRecord loop";
                SyncObject.Instance.SyncLog.LogMessage(2, syncLogMsg);
                bool hasRecord = syncStatus.MoveToFirstNewRecord(this._selectedIndex, app);
                while (hasRecord)
                {
                    if (conflictedRecords.Contains(syncStatus.GetRecordId()))
                    {
                        list.Add(new SyncPreviewRecord(this, SyncPreviewRecord.RecordType.Add, appId, conflictDictionary, this._errorWarnings, this._deleteConfirmations));
                    }
                    hasRecord = syncStatus.MoveToNextRecord();
                    // The counter increases for each record visited, not each record added, and it
                    // carries on into the ActionDb loop. It reports after 50, 100 and so on; the
                    // Mod, Del and MergeConflict loops do not count.
                    if ((++numberOfRecordsInPreview) % 50 == 0)
                    {
                        string str = string.Format(format, numberOfRecordsInPreview);
                        SyncObject.Instance._engineEventListener.InvokeStatusDelegate(StatusText.Line2EngineDetail, MessageID.Msg_StatusRead_d, str);
                        Application.DoEvents();
                    }
                }
            }

            Application.DoEvents();

            if (this.SyncPreview.IsEarlyConflictPreview || !showDestinationRecordsInPreview)
            {
                syncLogMsg = "SyncPreviewContract::LoadRecords - syncStatus ModRecord loop";
                SyncObject.Instance.SyncLog.LogMessage(2, syncLogMsg);
                for (bool hasRecord = syncStatus.MoveToFirstModRecord(this._selectedIndex, app); hasRecord; hasRecord = syncStatus.MoveToNextRecord())
                {
                    if (conflictedRecords.Contains(syncStatus.GetRecordId()))
                    {
                        list.Add(new SyncPreviewRecord(this, SyncPreviewRecord.RecordType.Modify, appId, conflictDictionary, this._errorWarnings, this._deleteConfirmations));
                    }
                }
            }

            Application.DoEvents();

            if (this.SyncPreview.IsEarlyConflictPreview)
            {
                syncLogMsg = "SyncPreviewContract::LoadRecords - syncStatus DelRecord loop";
                SyncObject.Instance.SyncLog.LogMessage(2, syncLogMsg);
                for (bool hasRecord = syncStatus.MoveToFirstDelRecord(this._selectedIndex, app); hasRecord; hasRecord = syncStatus.MoveToNextRecord())
                {
                    if (conflictedRecords.Contains(syncStatus.GetRecordId()))
                    {
                        list.Add(new SyncPreviewRecord(this, SyncPreviewRecord.RecordType.Delete, appId, conflictDictionary, this._errorWarnings, this._deleteConfirmations));
                    }
                }
            }

            Application.DoEvents();
            
            if (!this.SyncPreview.IsEarlyConflictPreview)
            {
                if (showDestinationRecordsInPreview)
                {
                    syncLogMsg = "SyncPreviewContract::LoadRecords - syncStatus ActionDbRecord loop";
                    SyncObject.Instance.SyncLog.LogMessage(2, syncLogMsg);
                    bool hasRecord = syncStatus.MoveToFirstActionDbRecord(this._selectedIndex, app);
                    while (hasRecord)
                    {
                        // Each action record is tested as new, then modified, then deleted, and a
                        // record matching none of these is skipped. Unlike the other loops, this
                        // one applies no conflict filter.
                        if (syncStatus.IsRecordNew())
                        {
                            list.Add(new SyncPreviewRecord(this, SyncPreviewRecord.RecordType.Add, appId, conflictDictionary, this._errorWarnings, this._deleteConfirmations));
                        }
                        else if (syncStatus.IsRecordModified())
                        {
                            list.Add(new SyncPreviewRecord(this, SyncPreviewRecord.RecordType.Modify, appId, conflictDictionary, this._errorWarnings, this._deleteConfirmations));
                        }
                        else if (syncStatus.IsRecordDeleted())
                        {
                            list.Add(new SyncPreviewRecord(this, SyncPreviewRecord.RecordType.Delete, appId, conflictDictionary, this._errorWarnings, this._deleteConfirmations));
                        }
                        hasRecord = syncStatus.MoveToNextRecord();
                        if ((++numberOfRecordsInPreview) % 50 == 0)
                        {
                            string str = string.Format(format, numberOfRecordsInPreview);
                            SyncObject.Instance._engineEventListener.InvokeStatusDelegate(StatusText.Line2EngineDetail, MessageID.Msg_StatusRead_d, str);
                            Application.DoEvents();
                        }
                    }
                }
            }

            Application.DoEvents();

            // This fallback reads merge-conflict records only when every earlier loop added
            // nothing. Its records get RecordType.Unknown and must still be in conflictedRecords.
            if (list.Count == 0)
            {
                syncLogMsg = "SyncPreviewContract::LoadRecords - syncStatus MergeConflictDbRecord loop";
                SyncObject.Instance.SyncLog.LogMessage(2, syncLogMsg);
                for (bool hasRecord = syncStatus.MoveToFirstMergeConflictDbRecord(this._selectedIndex, app); hasRecord; hasRecord = syncStatus.MoveToNextRecord())
                {
                    if (conflictedRecords.Contains(syncStatus.GetRecordId()))
                    {
                        list.Add(new SyncPreviewRecord(this, SyncPreviewRecord.RecordType.Unknown, appId, conflictDictionary, this._errorWarnings, this._deleteConfirmations));
                    }
                }
            }

            Application.DoEvents();
            return list;
        }

        /// <summary>
        /// Stores each conflict under two keys, the app1 prefix plus its app1 record id and the
        /// app2 prefix plus its app2 record id, so the same raw id from both apps cannot collide.
        /// Example: app1 id 7 and app2 id 9 give ID1|7 and ID2|9. Assigning through the indexer
        /// means a later conflict with the same key replaces an earlier one; the capacity of twice
        /// the count fits both keys of every conflict.
        /// </summary>
        private Dictionary<string, Conflict> GetConflictDictionary(IList<Conflict> conflictList)
        {
            Dictionary<string, Conflict> conflictDictionary = new Dictionary<string, Conflict>(2 * conflictList.Count);
            foreach (Conflict conflict in conflictList)
            {
                string app1key = App1RecordIdPrefix + conflict.GetApplication1RecordId();
                string app2key = App2RecordIdPrefix + conflict.GetApplication2RecordId();
                conflictDictionary[app1key] = conflict;
                conflictDictionary[app2key] = conflict;
            }
            return conflictDictionary;
        }
        #endregion

        #region Internal Fields

        // this is pre-pended to a record id to create a new id for conflicts stored in a dictionary.
        // these ids let us tell which conflict states/wins are for the first app and which are
        // for the second app
        internal static string App1RecordIdPrefix = "ID1|";
        internal static string App2RecordIdPrefix = "ID2|";

        #endregion

        #region Internal Methods

        // goes through this conflict list and returns a list of all the sr ids for the given application
        internal HashSet<string> ConflictedRecordIdList(int appId)
        {
            HashSet<string> recordIds = new HashSet<string>();

            // only an initial early conflict preview has conflicted records to look up
            if (!this._syncPreview.InitialPreview || !this._syncPreview.IsEarlyConflictPreview)
            {
                return recordIds;
            }

            // go through all conflicts and add them to the record id list
            foreach (Conflict conflict in this._conflicts)
            {
                // make sure the statuses/app ids are in the normal order
                int app1Id = conflict.GetApplication1Id();
                int app2Id = conflict.GetApplication2Id();
                SyncObject.eRecordStatus app1Status = conflict.GetApplication1RecordStatus();
                SyncObject.eRecordStatus app2Status = conflict.GetApplication2RecordStatus();
                // get the contracts type of sync to see if its client wins
                iAnywhere.SyncApi.Contracts.SyncType contractSyncType = SyncAPI.ActiveProfile.GetContractById(conflict.GetContractId()).SyncType;
                OneWaySyncDirection contractSyncDirection = SyncAPI.ActiveProfile.GetContractById(conflict.GetContractId()).OneWaySyncDirection;
                // for client wins apps that have losing deletes, we NEED to display the losing records
                // in the preview. we will look at the conflict and overshadow all app/status order
                // problems to say that its an exception (it swaps apps and displays it normally)
                if (contractSyncType == SyncType.ClientWinsNoDelete && ( app1Status == SyncObject.eRecordStatus.DelRec || app2Status == SyncObject.eRecordStatus.DelRec ) )
                {
                    // the ordering is causing the delete record to overshadow the good mod rec
                    // swap so the delete record is always the last record
                    int tmpAppId = app1Id;
                    // Example: in a ClientWinsNoDelete contract where appId is app1 with DelRec,
                    // the swap puts appId in the app2 slot, so the app2 record id is taken and
                    // app2 is marked resolved.
                    app1Id = app2Id;
                    app2Id = tmpAppId;
                }
                // otherwise we want the modify to overshadow the delete
                else if( contractSyncType != SyncType.ClientWinsNoDelete
                    && app1Status != app2Status && ( ( app1Id == appId && app1Status == SyncObject.eRecordStatus.DelRec ) // or 3 of the cross scenarios                        
                        || ( app2Id == appId && app2Status == SyncObject.eRecordStatus.ModRec && app1Status != SyncObject.eRecordStatus.DelIgnoredRec )
                        || ( app2Id == appId && app2Status == SyncObject.eRecordStatus.DelRec )
                        || ( app1Id == appId && app1Status == SyncObject.eRecordStatus.ModRec && app2Status != SyncObject.eRecordStatus.DelIgnoredRec ) ) )
                { 
                    // The swap happens only when the statuses differ, the contract is not
                    // ClientWinsNoDelete, and one of the four cases holds. Example: appId is app1
                    // with ModRec and app2 is DelRec; the fourth case matches because DelRec is
                    // not DelIgnoredRec, so appId moves to the app2 slot and the app2 record id is
                    // taken.
                    int tmpAppId = app1Id;
                    app1Id = app2Id;
                    app2Id = tmpAppId;
                }


                // add the record sr id, english display does not matter because the ony thing that matters
                // is if these are in the contained if that will tell the load records if it should
                // load the record or not, levation checks don't matter
                if (app1Id == appId)
                {
                    // Each conflict adds at most one id, and none when neither slot equals appId.
                    // Marking the side resolved changes the shared Conflict, which alters the
                    // unresolved-conflict filter for any contract constructed later.
                    recordIds.Add(conflict.GetApplication1RecordId());
                    conflict.SetApp1ConflictResolved(true);
                }
                else if (app2Id == appId)
                {
                    recordIds.Add(conflict.GetApplication2RecordId());
                    conflict.SetApp2ConflictResolved(true);
                }
            }

            return recordIds;
        }

        #endregion
    }
}
