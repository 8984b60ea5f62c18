/*
 * Adapts an Atom/GData feed service to the record-oriented IArchive interface, so a caller can
 * browse data sources and fields, walk records, read field values, and add, update or delete
 * entries. Subclasses supply the data sources, field list, entry loading, field extraction and
 * new-entry creation through the abstract methods. The base class keeps the shared state: loaded
 * entries go into an EntryCollection with a cursor, the current record's values go into
 * fieldDataMap_, and errors pile up in a queue that the caller drains. Writes follow a fixed
 * order: StartAddNewRecord or StartEditRecord prepares EditEntry, then UpdateRecord sends it with
 * GoogleService.Insert or Update.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Google.GData;
using Google.GData.Client;
using Google.GData.Extensions;

namespace iAnywhere.SyncApi.Translators.Google
{
    public abstract class GoogleBaseArchive : IArchive
    {
        // database results
        protected int rsSuccess = 0;
        protected int rsFail = 1;
        protected int rsError = 2;
        protected int rsWarning = 3;
        protected int rsCancel = 4;
        protected int rsEof = 5;
        protected int rsBof = 6;
        protected int rsNotImpl = 7;
        protected int rsNotEnoughMemory = 8;

        protected int m_nArchiveType;
        /// <summary>
        /// Set by StartAddNewRecord and cleared by StartEditRecord. UpdateRecord reads it to choose
        /// Insert or Update, then clears it whether or not the call succeeded.
        /// </summary>
        protected bool m_bAddingRecord;

        /// <summary>
        /// Called by GetFirstFieldInfo only while m_fields is null or empty, so a non-empty result
        /// is cached for later enumerations.
        /// </summary>
        protected abstract List<FieldInfo> GetFields();

        /// <summary>
        /// Called lazily by GetFirstDataSource and SelectDataSource. A null result makes
        /// GetFirstDataSource return rsError and leaves the cache null, so the next call asks
        /// again.
        /// </summary>
        protected abstract List<DataSource> GetDataSources();

        /// <summary>
        /// Expected to fill Entries for the given source. GetRecordCount calls it only while
        /// Entries is empty and retries it if it throws.
        /// </summary>
        protected abstract void LoadEntries(DataSource selectedDataSource);

        /// <summary>
        /// Fills the map that GetStringField, GetDateField, GetTimeField and GetBoolField read.
        /// GoToRecord passes null here when the id is not in Entries.
        /// </summary>
        protected abstract bool GetFieldDataMap(AtomEntry entry, FieldDataMap fieldDataMap);

        /// <summary>
        /// Supplies the blank entry that StartAddNewRecord places in EditEntry and UpdateRecord
        /// later inserts.
        /// </summary>
        protected abstract AtomEntry NewEntry();

        public Service GoogleService
        {
            get { return googleService; }
            set { googleService = value; }
        }

        protected EntryCollection<AtomEntry> Entries
        {
            get { return entries; }
            set { entries = value; }
        }

        protected AtomEntry BaseEntry
        {
            get { return baseEntry; }
            set { baseEntry = value; }
        }

        protected AtomEntry EditEntry
        {
            get { return editEntry; }
            set { editEntry = value; }
        }

        /// <summary>
        /// Number of attempts GetRecordCount makes at loading entries. Only the last failure is
        /// recorded as an error.
        /// </summary>
        protected int cnst_max_query_tries = 3;

        /// <summary>
        /// Entries loaded for m_selectedDataSource. SelectDataSource clears it when a different
        /// source is picked, which makes the next GetRecordCount reload.
        /// </summary>
        private EntryCollection<AtomEntry> entries = new EntryCollection<AtomEntry>();
        /// <summary>
        /// FIFO queues of messages. The Get*String methods remove items as they read them, so each
        /// message is returned once.
        /// </summary>
        private List<string> m_arStrErrors;
        private List<string> m_arStrWarnings;
        private List<string> m_arStrFields;
        protected List<FieldInfo> m_fields;
        /// <summary>
        /// Cursor for GetNextFieldInfo, reset to 0 by GetFirstFieldInfo.
        /// </summary>
        private int m_nFieldIndex;
        private List<DataSource> m_dataSources;
        /// <summary>
        /// Cursor for GetNextDataSource, reset to 0 by GetFirstDataSource.
        /// </summary>
        private int m_nDataSourceIndex;
        protected DataSource m_selectedDataSource;
        protected string m_username;
        protected string m_password;

        private Service googleService;
        private AtomEntry baseEntry;
        private AtomEntry editEntry;
        /// <summary>
        /// Snapshot made by BeginBatchDeleteAllRecords. BatchDeleteAllRecords(int) removes items
        /// from it in batches and sets it to null once it is empty.
        /// </summary>
        protected List<AtomEntry> batchDeleteEntryList;

        /// <summary>
        /// Values of the record last positioned by GoToRecord, keyed by field id.
        /// </summary>
        protected FieldDataMap fieldDataMap_ = new FieldDataMap();
        /// <summary>
        /// Set when UpdateRecord is called with bPreSavingBaseRecord. While it is set, the next
        /// UpdateRecord reports the saved entry instead of sending anything. StartAddNewRecord and
        /// StartEditRecord clear it.
        /// </summary>
        protected bool bBaseRecordPreSaved_ = false;

        /// <summary>
        /// Shared by all instances and returned as is by GetMaxDescriptionLength.
        /// </summary>
        static int m_nMaxDescriptionLen = 8192;

        /// <summary>
        /// If building the LanguageBundle throws, the error is queued and langBundle stays null, so
        /// GetResourceString then returns null.
        /// </summary>
        public GoogleBaseArchive()
        {
            m_bAddingRecord = false;
            this.m_arStrErrors = new List<string>();
            this.m_arStrWarnings = new List<string>();
            this.m_arStrFields = new List<string>();
            try
            {
                langBundle = new LanguageBundle();
            }
            catch (Exception e)
            {
                AddGenericError("GoogleBaseArchive.constructor", e);
            }
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the queues and language bundle are ready
        /// before the archive type is stored.
        /// </summary>
        public GoogleBaseArchive(int nArchiveType)
            : this()
        {
            m_nArchiveType = nArchiveType;
            m_bAddingRecord = false;
        }

        /// <summary>
        /// Returns the last '/'-separated segment of the entry's absolute Id URI. For example, an
        /// Id ending in "/entry42" gives "entry42", and a URI ending in '/' gives an empty string.
        /// A null entry gives null. EntryCollection keys its index with this value.
        /// </summary>
        public static string getId(AtomEntry entry)
        {
            if (null != entry)
            {
                string[] links = entry.Id.AbsoluteUri.Split('/');
                if (null != links && links.Length > 0)
                {
                    return links[links.Length - 1];
                }
            }
            return null;
        }

        #region IArchive Members

        /// <summary>
        /// The cached data source list is dropped only when an old value and a new value are both
        /// non-null and differ. Setting credentials for the first time, or passing null, keeps the
        /// cache.
        /// </summary>
        public int SetCredentials(string userName, string password)
        {
            if ((m_username != null && userName != null && !m_username.Equals(userName))
                || (m_password != null && password != null && !m_password.Equals(password)))
            {
                /* invalidate the stale data sources */
                m_dataSources = null;
            }
            m_username = userName;
            m_password = password;
            return rsSuccess;
        }

        public int GetMaxDescriptionLength()
        {
            return m_nMaxDescriptionLen;
        }

        /// <summary>
        /// Resets the cursor and loads the sources on first use, then hands off to
        /// GetNextDataSource, so an empty list returns rsEof right away.
        /// </summary>
        public int GetFirstDataSource(out string displayName, out string id, out bool bIsLeafNode)
        {
            displayName = "";
            id = "";
            bIsLeafNode = true;

            m_nDataSourceIndex = 0;
            if (m_dataSources == null)
            {
                m_dataSources = this.GetDataSources();
            }
            if (m_dataSources == null)
            {
                return rsError;
            }
            return GetNextDataSource(out displayName, out id, out bIsLeafNode);
        }

        /// <summary>
        /// Returns the source at the cursor and advances it. Once all sources have been returned,
        /// every later call returns rsEof until GetFirstDataSource resets the cursor.
        /// </summary>
        public int GetNextDataSource(out string displayName, out string id, out bool bIsLeafNode)
        {
            displayName = "";
            id = "";
            bIsLeafNode = true;

            if (m_nDataSourceIndex >= m_dataSources.Count)
            {
                return rsEof;
            }

            DataSource ds = m_dataSources[m_nDataSourceIndex];
            displayName = ds.DisplayName;
            id = ds.ID;
            bIsLeafNode = ds.LeafNode;

            m_nDataSourceIndex++;
            return rsSuccess;
        }

        /// <summary>
        /// Returns rsSuccess when the id matches, rsError when the list exists but no source has
        /// that id, and rsFail only when GetDataSources gives null. Entries is cleared only when
        /// the match is a different object from the current selection, so selecting the same source
        /// again keeps the loaded records.
        /// </summary>
        public int SelectDataSource(string id)
        {
            int stress = rsFail;
            if (m_dataSources == null)
            {
                m_dataSources = this.GetDataSources();
            }
            if (m_dataSources != null)
            {
                foreach (DataSource ds in m_dataSources)
                {
                    if (ds.ID == id)
                    {
                        // Comparison is by reference, so an equal but separately created
                        // DataSource still counts as a change.
                        if (m_selectedDataSource != ds)
                        {
                            Entries.Clear();
                        }
                        m_selectedDataSource = ds;
                        stress = rsSuccess;
                        break;
                    }
                }
                if (stress != rsSuccess)
                {
                    return rsError;
                }
            }
            return stress;
        }

        /// <summary>
        /// The outputs start with nFieldType 0, but any path that reaches GetNextFieldInfo
        /// overwrites them with -1 defaults. If GetFields throws, the error is queued and false is
        /// returned.
        /// </summary>
        public bool GetFirstFieldInfo(out string strFieldDisplayName, out string strFieldID, out int nFieldType, out int nFieldFlags, out int nDisplayOrder)
        {
            strFieldDisplayName = "";
            strFieldID = "";
            nFieldType = 0;
            nFieldFlags = -1;
            nDisplayOrder = -1;

            try
            {
                m_nFieldIndex = 0;
                if (m_fields == null || m_fields.Count == 0)
                {
                    m_fields = this.GetFields();
                }
            }
            catch (Exception e)
            {
                AddGenericError("GoogleBaseArchive.GetFirstFieldInfo", e);
                return false;
            }
            return GetNextFieldInfo(out strFieldDisplayName, out strFieldID, out nFieldType, out nFieldFlags, out nDisplayOrder);
        }

        /// <summary>
        /// Returns false with -1 outputs when there are no fields or the cursor has passed the end.
        /// Otherwise it copies one FieldInfo, casting its Type to int, and advances.
        /// </summary>
        public bool GetNextFieldInfo(out string strFieldDisplayName, out string strFieldID, out int nFieldType, out int nFieldFlags, out int nDisplayOrder)
        {
            bool stress = false;

            strFieldDisplayName = "";
            strFieldID = "";
            nFieldType = -1;
            nFieldFlags = -1;
            nDisplayOrder = -1;

            if (m_fields == null || m_nFieldIndex >= m_fields.Count)
            {
                return stress;
            }
            try
            {
                FieldInfo field = m_fields[m_nFieldIndex];
                strFieldDisplayName = field.DisplayName;
                strFieldID = field.ID;
                nFieldType = (int)field.Type;
                nFieldFlags = field.Flags;
                nDisplayOrder = field.DisplayOrder;

                m_nFieldIndex++;
                stress = true;
            }
            catch (Exception e)
            {
                AddGenericError("GoogleBaseArchive.GetNextFieldInfo", e);
            }
            return stress;
        }

        /// <summary>
        /// Returns -1 only if all attempts throw. An empty result set is not cached as loaded:
        /// Entries stays at Count 0, so every call runs LoadEntries again. For example, with three
        /// tries, two failures and then a success return the count and queue no error.
        /// </summary>
        public int GetRecordCount()
        {
            int nRecordCount = -1;
            for (int tries = 1; tries <= cnst_max_query_tries; ++tries)
            {
                try
                {
                    if (Entries.Count == 0)
                    {
                        LoadEntries(m_selectedDataSource);
                    }
                    nRecordCount = Entries.Count;
                    break;
                }
                catch (Exception e)
                {
                    if (tries >= cnst_max_query_tries)
                    {
                        AddGenericError("GoogleBaseArchive.GetRecordCount", e);
                    }
                }
            }
            return nRecordCount;
        }

        /// <summary>
        /// Resets the entry cursor and reports whether at least one entry is present. It does not
        /// load entries; GetRecordCount does that.
        /// </summary>
        public bool MoveFirstRecord()
        {
            bool bSuccess = false;
            try
            {
                bSuccess = Entries.MoveFirstEntry();
            }
            catch (Exception e)
            {
                AddGenericError("GoogleBaseArchive.MoveFirstRecord", e);
            }
            return bSuccess;
        }

        public bool MoveNextRecord()
        {
            bool bSuccess = false;
            try
            {
                bSuccess = Entries.MoveNextEntry();
            }
            catch (Exception e)
            {
                AddGenericError("GoogleBaseArchive.MoveNextRecord", e);
            }
            return bSuccess;
        }

        /// <summary>
        /// Returns the id of the entry at the cursor, or null when the cursor is outside the list,
        /// because getId gives null for a null entry.
        /// </summary>
        public string GetRecordID()
        {
            string strID = "";
            try
            {
                return Entries.CurrentEntryId;
            }
            catch (Exception e)
            {
                AddGenericError("GoogleBaseArchive.GetRecordID", e);
            }
            return strID;
        }

        /// <summary>
        /// Moves the cursor to the id and refills fieldDataMap_ for the field getters. It must run
        /// before the Get*Field calls for that record.
        /// </summary>
        public virtual bool GoToRecord(string id)
        {
            return GetFieldDataMap(Entries.MoveToEntry(id), fieldDataMap_);
        }

        /// <summary>
        /// Removes the entry through the entry's own Delete call and then from the local
        /// collection. An id that is not loaded does nothing and still returns true.
        /// </summary>
        public virtual bool DeleteRecord(string strRecordID)
        {
            bool bSuccess = false;
            try
            {
                Entries.DeleteEntry(strRecordID);
                bSuccess = true;
            }
            catch (Exception e)
            {
                Add1ParameterError("GoogleBaseArchive.DeleteRecord", strRecordID, e);
            }
            return bSuccess;
        }

        /// <summary>
        /// Deletes every loaded entry in one batch request. On success the batch helper clears
        /// Entries.
        /// </summary>
        public virtual bool DeleteAllRecords()
        {
            return BatchDeleteAllRecords(Entries);
        }

        /// <summary>
        /// Copies every loaded entry, in order, into batchDeleteEntryList. An empty Entries gives
        /// an empty list, and the first BatchDeleteAllRecords(int) call then returns rsEof.
        /// </summary>
        public virtual int BeginBatchDeleteAllRecords()
        {
            batchDeleteEntryList = new List<AtomEntry>(Entries.Count);

            if (!Entries.MoveFirstEntry())
            {
                return rsSuccess;
            }

            do
            {
                batchDeleteEntryList.Add(Entries.CurrentEntry);
            }
            while (Entries.MoveNextEntry());
            return rsSuccess;
        }

        /// <summary>
        /// Sends up to nBatchSize entries from the front of the snapshot per call. Example: with 5
        /// entries and a batch size of 2, calls send 2, 2 and 1 entries, and the fourth call finds
        /// the list empty, sets it to null and returns rsEof. Only the temporary collection is
        /// cleared after a batch; Entries keeps its items.
        /// </summary>
        public virtual int BatchDeleteAllRecords(int nBatchSize)
        {
            if (null == batchDeleteEntryList)
            {
                ErrorHandler.SetSyncError(23312u, "No DeleteEvent list is created.", "GoogleBaseArchive.cs", 676u, 1);
                return rsError;
            }

            if (0 == batchDeleteEntryList.Count)
            {
                batchDeleteEntryList = null;
                return rsEof;
            }

            EntryCollection<AtomEntry> eventCollection = new EntryCollection<AtomEntry>();
            int i = 0;
            // The pre-increment means that at most nBatchSize entries are taken per call.
            while (0 < batchDeleteEntryList.Count && ++i <= nBatchSize)
            {
                AtomEntry eventEntry = batchDeleteEntryList[0];
                if (null != eventEntry)
                {
                    eventCollection.Add(eventEntry);
                    batchDeleteEntryList.RemoveAt(0);
                }
            }

            if (!BatchDeleteAllRecords(eventCollection))
            {
                ErrorHandler.SetSyncError(23313u, "Failed at BatchDeleteAllRecords.", "GoogleBaseArchive.cs", 702u, 1);
                return rsError;
            }

            return rsSuccess;
        }

        public virtual bool UpdateRecord(ref string strRecordID, out string strModifiedInfo, bool bPreSavingBaseRecord)
        {
            // Pre-saved path: nothing goes to the service. It reports the id and timestamp of
            // BaseEntry, or of the current entry when BaseEntry is null, and then clears
            // BaseEntry. bBaseRecordPreSaved_ stays true until the next Start call.
            if (bBaseRecordPreSaved_)
            {
                // return the corresponding (previously created) edit record
                if (null == BaseEntry)
                {
                    this.BaseEntry = Entries.CurrentEntry;
                }
                strRecordID = getId(BaseEntry);
                // Ticks of the Updated time, in the same format that GetModifiedInfo returns.
                strModifiedInfo = BaseEntry.Updated.Ticks.ToString();
  
                // a new edit entry will be created at StartEditRecord
                this.BaseEntry = null;
                return true;
            }

            bool bSuccess = false;
            // These are the values the caller sees if Insert or Update throws.
            strModifiedInfo = "NA";
            strRecordID = "";
            try
            {
                AtomEntry updatedEntry = null;
                // A new record is inserted into the selected data source and added to Entries so
                // it can be found by id later. An existing record is updated in place, and its id
                // and timestamp are read from the entry returned by the service.
                if (m_bAddingRecord)
                {
                    // Inserts at the URI of the selected data source. Adding the returned entry
                    // also moves the collection cursor to it.
                    updatedEntry = GoogleService.Insert(new Uri(m_selectedDataSource.GetURIString()), this.EditEntry);
                    Entries.Add(updatedEntry);
                }
                else
                {
                    updatedEntry = GoogleService.Update(this.EditEntry);
                }

                strRecordID = getId(updatedEntry);
                strModifiedInfo = updatedEntry.Updated.Ticks.ToString();
                // Arms the pre-saved path for the next UpdateRecord call, but only after a
                // successful send.
                if (bPreSavingBaseRecord)
                {
                    bBaseRecordPreSaved_ = true;
                }
                bSuccess = true;
            }
            catch (Exception e)
            {
                AddGenericError("GoogleBaseArchive.UpdateRecord", e);
            }
            m_bAddingRecord = false;
            return bSuccess;
        }

        public virtual bool SaveSettings(string strSelection, string strSubSelection)
        {
            return true;
        }

        /// <summary>
        /// Uses the entry at the cursor. It returns ticks in the same form as UpdateRecord, so the
        /// two values can be compared.
        /// </summary>
        public virtual string GetModifiedInfo()
        {
            AtomEntry entry = Entries.CurrentEntry;
            return entry.Updated.Ticks.ToString();
        }

        public virtual bool StartAddNewRecord()
        {
            bool bSuccess = false;
            try
            {
                // If NewEntry throws, the flags are left unchanged and the error is queued.
                this.EditEntry = NewEntry();
                m_bAddingRecord = true;
                bBaseRecordPreSaved_ = false;
                bSuccess = true;
            }
            catch (Exception e)
            {
                AddGenericError("GoogleBaseArchive.StartAddNewRecord", e);
            }
            return bSuccess;
        }

        public virtual bool StartEditRecord(string strRecordID)
        {
            bool bSuccess = false;
            try
            {
                // MoveToEntry returns null for an unknown id, so EditEntry can become null here
                // while the method still returns true.
                this.EditEntry = Entries.MoveToEntry(strRecordID);
                m_bAddingRecord = false;
                bBaseRecordPreSaved_ = false;
                bSuccess = true;
            }
            catch (Exception e)
            {
                AddGenericError("GoogleBaseArchive.StartEditRecord", e);
            }
            return bSuccess;
        }

        public virtual bool GetStringField(string strFieldID, out string strFieldData)
        {
            bool bSuccess = false;
            strFieldData = "";
            try
            {
                FieldData fld = new FieldData();
                // TryGetValue replaces fld. A missing field id gives false with an empty string,
                // and GetData gives false when the stored field is not of String type.
                if (fieldDataMap_.TryGetValue(strFieldID, out fld))
                {
                    bSuccess = fld.GetData(ref strFieldData);
                }
            }
            catch (Exception e)
            {
                Add1ParameterError("GoogleBaseArchive.GetStringField", strFieldID, e);
            }
            return bSuccess;
        }

        public virtual bool SetStringField(string strFieldID, string strFieldData)
        {
            return false;
        }

        public virtual bool GetDateField(string strFieldID, out DateTime dtFieldData)
        {
            bool bSuccess = false;
            dtFieldData = DateTime.MinValue;
            try
            {
                // Resets to the default DateTime, which has the same value as DateTime.MinValue,
                // before the lookup.
                dtFieldData = new DateTime();
                FieldData fld = new FieldData();
                if (fieldDataMap_.TryGetValue(strFieldID, out fld))
                {
                    bSuccess = fld.GetData(ref dtFieldData);
                }
            }
            catch (Exception e)
            {
                Add1ParameterError("GoogleBaseArchive.GetDateField", strFieldID, e);
            }
            return bSuccess;
        }

        public virtual bool SetDateField(string strFieldID, DateTime dtFieldData)
        {
            return false;
        }

        public virtual bool GetTimeField(string strFieldID, out DateTime dtFieldData)
        {
            bool bSuccess = false;
            dtFieldData = DateTime.MinValue;
            try
            {
                FieldData fld = new FieldData();
                TimeSpan tsFieldData = TimeSpan.MinValue;
                // Succeeds only when the field exists and is typed Time or TimeSpan. The result
                // keeps dtFieldData's MinValue day and takes only the time of day.
                if (fieldDataMap_.TryGetValue(strFieldID, out fld) && fld.GetData(ref tsFieldData))
                {
                    // we just reset the day part so that application users don't get confused with this bogus 'day' part.
                    dtFieldData += tsFieldData;
                    bSuccess = true;
                }
            }
            catch (Exception e)
            {
                Add1ParameterError("GoogleBaseArchive.GetTimeField", strFieldID, e);
            }
            return bSuccess;
        }

        public virtual bool SetTimeField(string strFieldID, DateTime dtFieldData)
        {
            return false;
        }

        /// <summary>
        /// Numeric fields, the setters and the recurrence members below return false or zero in
        /// this class. Subclasses may override them.
        /// </summary>
        public virtual bool GetNumericField(string strFieldID, out int nFieldData)
        {
            nFieldData = 0;
            return false;
        }

        public virtual bool SetNumericField(string strFieldID, int nFieldData)
        {
            return false;
        }

        public virtual bool GetBoolField(string strFieldID, out bool bFieldData)
        {
            bool bSuccess = false;
            bFieldData = false;
            try
            {
                FieldData fld = new FieldData();
                if (fieldDataMap_.TryGetValue(strFieldID, out fld))
                {
                    bSuccess = fld.GetData(ref bFieldData);
                }
            }
            catch (Exception e)
            {
                Add1ParameterError("GoogleBaseArchive.GetBoolField", strFieldID, e);
            }
            return bSuccess;
        }

        public virtual bool SetBoolField(string strFieldID, bool bFieldData)
        {
            return false;
        }

        //Recurrences
        public virtual bool GetRecurrenceString(out string strRecurrence)
        {
            strRecurrence = "";
            return false;
        }

        public virtual bool SetRecurrenceString(string strRecurrence)
        {
            return false;
        }

        public virtual bool GoToExceptionRecord(string strRecordID)
        {
            return false;
        }

        public virtual int GetExceptionRecordCount()
        {
            return 0;
        }

        public virtual bool GetExceptionRecordInfo(int nIndex, ref string sDate, ref string sExceptionRecId, ref bool bIsDeleted)
        {
            return false;
        }

        public virtual bool BeginAddRecurringException() { return false; }

        public virtual bool AddRecurringRecordException(DateTime dtExceptionDateOrig, DateTime dtExceptionDateNew, bool bDeletedException) { return false; }

        public virtual bool EndAddRecurringRecordException() { return false; }

        /// <summary>
        /// Empties both queues. Queued messages are otherwise lost only by being read.
        /// </summary>
        public void ClearNotificationErrorsAndWarnings()
        {
            m_arStrErrors.Clear();
            m_arStrWarnings.Clear();
        }

        /// <summary>
        /// The same as GetNextErrorString, because reading removes the message. An empty string
        /// means that no more errors are queued.
        /// </summary>
        public string GetFirstErrorString()
        {
            return GetNextErrorString();
        }

        public string GetNextErrorString()
        {
            string str = "";
            if (m_arStrErrors.Count > 0)
            {
                str = m_arStrErrors[0];
                m_arStrErrors.RemoveAt(0);
            }
            return str;
        }

        /// <summary>
        /// The same as GetNextWarningString. An empty string means that no more warnings are
        /// queued.
        /// </summary>
        public string GetFirstWarningString()
        {
            return GetNextWarningString();
        }

        public string GetNextWarningString()
        {
            string str = "";
            if (m_arStrWarnings.Count > 0)
            {
                str = m_arStrWarnings[0];
                m_arStrWarnings.RemoveAt(0);
            }
            return str;
        }

        #endregion

        protected void AddErrorString(string s)
        {
            m_arStrErrors.Add(s);
        }

        /// <summary>
        /// Produces messages such as "Error in Name: message". The 1- and 2-parameter variants add
        /// the arguments in parentheses after the name.
        /// </summary>
        protected void AddGenericError(string methodName, Exception e)
        {
            AddErrorString("Error in " + methodName + ": " + e.Message);
        }

        protected void Add1ParameterError(string methodName, string param1, Exception e)
        {
            AddErrorString("Error in " + methodName + "(" + param1 + "): " + e.Message);
        }

        protected void Add2ParameterError(string methodName, string param1, string param2, Exception e)
        {
            AddErrorString("Error in " + methodName + "(" + param1 + ", " + param2 + "): " + e.Message);
        }

        protected void Add2ParameterError(string methodName, string param1, DateTime param2, Exception e)
        {
            AddErrorString("Error in " + methodName + "(" + param1 + ", " + param2.ToString() + "): " + e.Message);
        }

        protected void Add2ParameterError(string methodName, string param1, bool param2, Exception e)
        {
            AddErrorString("Error in " + methodName + "(" + param1 + ", " + param2.ToString() + "): " + e.Message);
        }

        /// <summary>
        /// An empty collection returns true without a request. The batch feed is built from the
        /// first entry's feed. Every entry is marked for deletion and sent to that feed's Batch URI
        /// in one call. On success the passed collection is cleared. If a result fails, the first
        /// such result is queued as an error, false is returned, and the collection is kept.
        /// </summary>
        protected bool BatchDeleteAllRecords(EntryCollection<AtomEntry> entryCollection)
        {
            bool bSuccess = false;
            try
            {
                bool bHasEntry = entryCollection.MoveFirstEntry();
                if (!bHasEntry)
                {
                    return true;
                }

                AtomFeed originalFeed = entryCollection.CurrentEntry.Feed;
                AtomFeed batchFeed = new AtomFeed(originalFeed);

                while (bHasEntry)
                {
                    AtomEntry entry = entryCollection.CurrentEntry;
                    entry.BatchData = new GDataBatchEntryData(GDataBatchOperationType.delete);
                    batchFeed.Entries.Add(entry);
                    bHasEntry = entryCollection.MoveNextEntry();
                }

                AtomFeed resultFeed = GoogleService.Batch(batchFeed, new Uri(batchFeed.Batch));
                foreach (AtomEntry resultEntry in resultFeed.Entries)
                {
                    // A result counts as a failure only when its status is not 200 and its batch
                    // id has no underscore.
                    if (resultEntry.BatchData.Status.Code != 200 && !resultEntry.BatchData.Id.Contains("_"))
                    {
                        string strError = "Delete record failed (status code " + resultEntry.BatchData.Status.Code + "): " + resultEntry.BatchData.Status.Reason;
                        AddErrorString(strError);
                        return false;
                    }
                }
                entryCollection.Clear();
                bSuccess = true;
            }
            catch (Exception e)
            {
                AddGenericError("GoogleBaseArchive.BatchDeleteRecords", e);
            }
            return bSuccess;
        }

        /// <summary>
        /// Returns null when there is no bundle or no string for the id. The string is passed
        /// through string.Format only when args are given, so a bare resource with literal braces
        /// is returned unchanged.
        /// </summary>
        protected string GetResourceString(uint id, params object[] args)
        {
            if (langBundle == null)
            {
                return null;
            }
            string strResource = langBundle.GetString(id);
            if (strResource == null)
            {
                return null;
            }
            if (args.Length == 0)
            {
                return strResource;
            }
            return string.Format(strResource, args);
        }

        /// <summary>
        /// Passes sync errors to a native export of Google.dll through P/Invoke. The strings are
        /// marshalled as platform-dependent LPTStr.
        /// </summary>
        public static class ErrorHandler
        {
            [DllImport("Google.dll", EntryPoint = "SetFatalErrorCallback")]
            private static extern void SetFatalErrorCallback(uint ErrorCode, [MarshalAs(UnmanagedType.LPTStr)]String szDesc, 
                [MarshalAs(UnmanagedType.LPTStr)]String szFile, uint nLine, int errAttrib);

            public static void SetSyncError(uint ErrorCode, string szDesc, string szFile, uint nLine, int errAttrib)
            {
                SetFatalErrorCallback(ErrorCode, szDesc, szFile, nLine, errAttrib);
            }
        }

        /// <summary>
        /// An immutable descriptor of one source. UpdateRecord inserts new entries at the URI that
        /// GetURIString returns.
        /// </summary>
        [ComVisible(false)]
        public abstract class DataSource
        {
            private readonly string id;
            private readonly string displayName;
            private readonly bool leafNode;

            public DataSource(string id, string displayName, bool leafNode)
            {
                this.id = id;
                this.displayName = displayName;
                this.leafNode = leafNode;
            }

            public string ID { get { return id; } }

            public string DisplayName { get { return displayName; } }

            public bool LeafNode { get { return leafNode; } }

            public abstract string GetURIString();
        }

        /// <summary>
        /// Holds one typed value. The protected constructor throws "Field Type Mismatch" when the
        /// FieldInfo type does not match the constructor used, and each GetData overload returns
        /// false for a field of another type.
        /// </summary>
        [ComVisible(false)]
        public class FieldData
        {
            private FieldInfo fieldInfo_;
            private string strData_;
            private bool bData_;
            private DateTime dtData_;

            public FieldData()
            {
                strData_ = "";
                bData_ = false;
                dtData_ = DateTime.MinValue;
            }

            protected FieldData(FieldInfo fieldInfo, FieldType requiredFieldType)
                :this()
            {
                if (fieldInfo.Type != requiredFieldType)
                {
                    throw new Exception("Field Type Mismatch");
                }
                this.fieldInfo_ = fieldInfo;
            }

            //constructor to handle string fields
            public FieldData(FieldInfo fieldInfo, string strData)
                    : this(fieldInfo, FieldType.String)
            {
                strData_ = strData;
            }

            // copy the String data of this object to outgoing String variable strData
            public bool GetData(ref string strData)
            {
                if (fieldInfo_.Type != FieldType.String)
                {
                    return false;
                }
                strData = this.strData_;
                return true;
            }

            //constructor to handle date fields
            public FieldData(FieldInfo fieldInfo, DateTime dtData)
                :this(fieldInfo, FieldType.Date)
            {
                // Only the date part is kept; any time of day is discarded.
                this.dtData_ = dtData.Date;
            }

            //copy the Date data of this object to outgoing DateTime variable dtData
            public bool GetData(ref DateTime dtData)
            {
                if (fieldInfo_.Type != FieldType.Date)
                {
                    return false;
                }
                dtData = this.dtData_;
                return true;
            }

            //constructor to handle time fields
            public FieldData(FieldInfo fieldInfo, TimeSpan tsData)
                    : this(fieldInfo, FieldType.Time)
            {
                // The time is stored as an offset from DateTime.MinValue, so GetData returns only
                // the time of day. For example, a span of 1 day 2 hours is read back as 2 hours.
                this.dtData_ = DateTime.MinValue;
                if (tsData > TimeSpan.MinValue)
                {
                    this.dtData_ += tsData;
                }
            }

            //copy the Time data of this object to outgoing TimeSpan variable tsData
            public bool GetData(ref TimeSpan tsData)
            {
                // Accepts both Time and TimeSpan field types, but only Time fields can be built by
                // the constructors shown.
                if (fieldInfo_.Type != FieldType.TimeSpan
                        && fieldInfo_.Type != FieldType.Time)
                {
                    return false;
                }
                tsData = dtData_.TimeOfDay;
                return true;
            }

            //constructor to handle bool fields
            public FieldData(FieldInfo fieldInfo, bool bData)
                    : this(fieldInfo, FieldType.Bool)
            {
                this.bData_ = bData;
            }

            //copy the Bool data of this object to outgoing bool variable bData
            public bool GetData(ref bool bData)
            {
                if (fieldInfo_.Type != FieldType.Bool)
                {
                    return false;
                }
                bData = bData_;
                return true;
            }

        }

        protected LanguageBundle langBundle;

        /// <summary>
        /// Maps a field id to its current value for the record last loaded by GoToRecord.
        /// </summary>
        protected class FieldDataMap : Dictionary<string, FieldData>
        {
            public FieldDataMap()
                : base()
            {
            }
        }

        /// <summary>
        /// A list of entries with a matching id-to-index dictionary and a cursor. The cursor is -1
        /// before the first entry and can move past the end, in which case CurrentEntry is null.
        /// </summary>
        protected class EntryCollection<T> where T : AtomEntry
        {
            private List<T> entries = new List<T>();
            private Dictionary<String, int> idToIndex = new Dictionary<string, int>();
            private int nCurrentEntry = -1;

            public EntryCollection()
            {
            }

            public void Clear()
            {
                entries.Clear();
                idToIndex.Clear();
                nCurrentEntry = -1;
            }

            /// <summary>
            /// Appends the entry and moves the cursor to it. The index uses Dictionary.Add, so a
            /// second entry with the same id makes it throw after the entry is already in the list.
            /// </summary>
            public void Add(T entry)
            {
                entries.Add(entry);
                nCurrentEntry = entries.Count - 1;
                idToIndex.Add(GoogleBaseArchive.getId(entry), nCurrentEntry);
            }

            /// <summary>
            /// Calls the entry's own Delete before it removes the entry locally. If Delete throws,
            /// the local list and index are unchanged.
            /// </summary>
            public void DeleteEntry(string strEntryID)
            {
                T entry = MoveToEntry(strEntryID);
                if (null != entry)
                {
                    entry.Delete();
                    entries.RemoveAt(nCurrentEntry);
                    idToIndex.Remove(strEntryID);
                    ShiftIndicesAfter(nCurrentEntry);
                }
            }

            /// <summary>
            /// Same as DeleteEntry, but only removes the entry locally, without calling Delete.
            /// </summary>
            public void RemoveEntry(string strEntryID)
            {
                T entry = MoveToEntry(strEntryID);
                if (null != entry)
                {
                    entries.RemoveAt(nCurrentEntry);
                    idToIndex.Remove(strEntryID);
                    ShiftIndicesAfter(nCurrentEntry);
                }
            }

            /// <summary>
            /// Keeps the index in line with the list after a RemoveAt. Example: with ids a, b and c
            /// at 0, 1 and 2, removing b at 1 lowers c to 1 and leaves a at 0. Keys are copied
            /// first because the dictionary is changed inside the loop.
            /// </summary>
            private void ShiftIndicesAfter(int nRemovedIndex)
            {
                foreach (string key in new List<string>(idToIndex.Keys))
                {
                    if (idToIndex[key] > nRemovedIndex)
                    {
                        idToIndex[key]--;
                    }
                }
            }

            public int Count
            {
                get { return entries.Count; }
            }

            public T CurrentEntry
            {
                get
                {
                    if (0 <= nCurrentEntry && entries.Count > nCurrentEntry)
                    {
                        return entries[nCurrentEntry];
                    }
                    return null;
                }
            }

            public string CurrentEntryId
            {
                get { return GoogleBaseArchive.getId(CurrentEntry); }
            }

            public bool MoveFirstEntry()
            {
                nCurrentEntry = -1;
                return MoveNextEntry();
            }

            /// <summary>
            /// Always increments, so repeated calls keep the cursor past the end until
            /// MoveFirstEntry or MoveToEntry resets it.
            /// </summary>
            public bool MoveNextEntry()
            {
                return (++nCurrentEntry < entries.Count);
            }

            /// <summary>
            /// An unknown id returns null and leaves the cursor where it was.
            /// </summary>
            public T MoveToEntry(string id)
            {
                T entry = null;
                int nIndex;
                if (idToIndex.TryGetValue(id, out nIndex))
                {
                    nCurrentEntry = nIndex;
                    entry = CurrentEntry;
                }
                return entry;
            }
        }
    }
}
