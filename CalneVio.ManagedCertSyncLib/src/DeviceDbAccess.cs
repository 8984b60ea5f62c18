/*
 * Wraps one device database, reached through an IDatabaseService and a DatabaseHandle, and caches
 * its records as DeviceDbRecordAccess objects. Initialize must succeed first, since every read,
 * clean and direct count checks for a stored service before doing anything. A read rebuilds the
 * cache: the service calls HandleSummary, HandleRecord or HandleOneRecord once per record. Each
 * callback files the record under its Uid in the lookup table and the ordered list or, if that Uid
 * is already taken, in a separate duplicate list. The index, Uid and duplicate getters read only
 * that cache, and CreateRecordAccess adds a new record through the same filing path.
 */
using System;
using System.Collections.Generic;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DatabaseAPI;
using System.Timers;
using log4net;
using System.Runtime.InteropServices;


namespace CalneVio.CertSync
{
    public unsafe partial class DeviceDbAccess
    {

        protected int m_lMaxRecordUidOnDevice;
        /// <summary>
        /// Holds 0xFFFF until Initialize stores a real handle; Initialize refuses that value and
        /// Uninitialize puts it back.
        /// </summary>
        protected DatabaseHandle m_dbHandle;
        // The IDatabaseService to the device
        protected IDatabaseService m_dbService;

        // All records from the device
        protected List<DeviceDbRecordAccess> m_records;
        // Device records index by uid
        protected Dictionary<int, DeviceDbRecordAccess> m_recordsByUniqueId;
        // A list of device records with non-unique record Uids on device, which are out of the records understanding.
        protected List<DeviceDbRecordAccess> m_recordsWithNonUniqueId;

        // Constructor
        public DeviceDbAccess()
        {
            m_lMaxRecordUidOnDevice = 0;
            m_dbHandle = new DatabaseHandle(0xFFFF);
        }

        /// <summary>
        /// Stores the service and handle only when the service is non-null and the handle differs
        /// from the 0xFFFF value the constructor sets. It then runs the content protection query
        /// once, so later summaries carry their descriptions. It returns false, after logging, if
        /// that query throws; the service and handle stay stored in that case.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Initialize(IDatabaseService dbService, DatabaseHandle dbHandle)
        {
            if ((dbService != null) && (dbHandle != new DatabaseHandle(0xFFFF)))
            {
                // save the database service and handle
                m_dbService = dbService;
                m_dbHandle = dbHandle;
                try
                {
                    // we need to call ContentProtectionQuery before performing
                    // a read of the records
                    // need to query once before doing summarizes so
                    // that the content protection flags are cleared
                    // descriptions will not be returned otherwise
                    m_dbService.ContentProtectionQuery(dbHandle);
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbAccess::Initialize] Exception: ", e);
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops the service and the cached records and restores the 0xFFFF handle. Until
        /// Initialize runs again, reads and cleans return false, counts return -1 and the index and
        /// Uid getters return null.
        /// </summary>
        public void Uninitialize()
        {

            m_dbService = null;
            m_dbHandle = new DatabaseHandle(0xFFFF);
            m_records = null;
            m_recordsByUniqueId = null;
        }

        /// <summary>
        /// Blocks inside the service call while it passes each summary or full record to
        /// HandleSummary or HandleRecord. It returns true whenever that call comes back without
        /// throwing, however many records the callbacks accepted.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ReadRecords([MarshalAs(UnmanagedType.U1)] bool summaryOnly)
        {
            // read the database contents from the device
            // read either summary records or entire records based on flag passed in

            if (m_dbService != null)
            {
                try
                {
                    // Fresh collections must exist before the download, because the callbacks
                    // refuse every record and log an error when either one is null. The duplicate
                    // list starts out null and is created by the first duplicate Uid.
                    m_records = new List<DeviceDbRecordAccess>();
                    m_recordsByUniqueId = new Dictionary<int, DeviceDbRecordAccess>();
                    m_recordsWithNonUniqueId = null;

                    // setup to receive a summary or a record
                    if (summaryOnly)
                    {
                        // setup the handle summary delegate
                        // It is critical to keep a SafeNet reference to this delegate until GetDatabaseRecords or SummarizeDatabase returns.
                        HandleSummaryDelegate handleSummaryDelegate = HandleSummary;
                        // issue the read command - callbacks will be called until everything is downloaded
                        m_dbService.SummarizeDatabase(m_dbHandle, handleSummaryDelegate);
                    }
                    else
                    {
                        // Binds to the HandleRecord overload that takes a DatabaseError, which
                        // passes the record on to be filed only when no error is reported.
                        HandleRecordDelegate handleRecordDelegate = HandleRecord;
                        // issue the read command - callbacks will be called until everything is downloaded
                        m_dbService.GetDatabaseRecords(m_dbHandle, handleRecordDelegate);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbAccess::ReadRecords] Exception: ", e);
                }
            }

            // Reached when no service is stored or the read threw; in the second case both the
            // exception and this line are logged.
            LogService.Logger.ErrorFormat("[Torrora::Desktop::CertSync::DeviceDbAccess::ReadRecords] Failed to read device records {0}", summaryOnly ? "with summary only option" : "");
            return false;
        }


        /// <summary>
        /// Rebuilds the cache like ReadRecords but uses HandleOneRecord, which files at most one
        /// record and returns false so that no further records are read. DatabaseInvalidIndex means
        /// the database is empty and counts as success, leaving an empty cache.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ReadFirstRecord()
        {
            // read the first database record from the device
            if (m_dbService != null)
            {
                try
                {
                    m_records = new List<DeviceDbRecordAccess>();
                    m_recordsByUniqueId = new Dictionary<int, DeviceDbRecordAccess>();
                    m_recordsWithNonUniqueId = null;

                    // setup the handle summary delegate
                    // It is critical to keep a SafeNet reference to this delegate until GetDatabaseRecords or SummarizeDatabase returns.
                    HandleRecordDelegate handleRecordDelegate = HandleOneRecord;
                    // get the first record
                    m_dbService.GetDatabaseRecords(m_dbHandle, handleRecordDelegate);
                    return true;
                }
                catch (DatabaseException e)
                {
                    if (e.DetailedError == DatabaseError.DatabaseInvalidIndex)
                    {
                        // record index not valid - no records exist in db on device
                        return true;
                    }
                    LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbAccess::ReadFirstRecord] Exception: ", e);
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbAccess::ReadFirstRecord] Exception: ", e);
                }
            }
            // The message has no placeholders, so an empty argument array is passed.
            object[] so = { };  
            LogService.Logger.ErrorFormat("[Torrora::Desktop::CertSync::DeviceDbAccess::ReadFirstRecord] Failed to read a device record", so);
            return false;
        }

        /// <summary>
        /// A thin wrapper: true when the service call returns, false when no service is stored or
        /// the call throws and is logged. ClearDirtyFlags below works the same way.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool CleanDatabase()
        {
            // clean deleted records from the device database
            if (m_dbService != null)
            {
                try
                {
                    m_dbService.CleanDatabase(m_dbHandle);
                    return true;
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbAccess::CleanDatabase] Exception: ", e);
                }
            }
            return false;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool ClearDirtyFlags()
        {
            // clear the dirty flags on the device databse.
            if (m_dbService != null)
            {
                try
                {
                    m_dbService.ClearDatabaseDirtyFlags(m_dbHandle);
                    return true;
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbAccess::ClearDirtyFlags] Exception: ", e);
                }
            }
            return false;
        }


        /// <summary>
        /// With directFromDevice set and a service stored, this asks the device; otherwise it
        /// returns the cached count, which counts only records with a unique Uid. Example:
        /// directFromDevice true with no service falls through to the cache and gives 12 after a
        /// read of 12 unique records. It returns -1 when the cache is null, and also when the
        /// device query throws, because the cache branch is not tried after a failed query.
        /// </summary>
        public int GetRecordCount([MarshalAs(UnmanagedType.U1)] bool directFromDevice)
        {
            // get the number of records in this database.
            if (directFromDevice && (m_dbService != null))
            {
                try
                {
                    return (int)m_dbService.GetNumberOfDatabaseRecords(m_dbHandle);
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbAccess::GetRecordCount] Exception: ", e);
                }
            }
            else if (m_records != null)
            {
                return m_records.Count;
            }
            return -1;
        }

        /// <summary>
        /// Indexes follow the order in which records arrived in the last read, followed by any
        /// created since; an out-of-range index or an unread cache gives null.
        /// </summary>
        public DeviceDbRecordAccess GetRecordAccessByIndex(int index)
        {
            DeviceDbRecordAccess recordAccess = null;
            if ((m_records != null) && (index >= 0) && (index < m_records.Count))
            {
                recordAccess = m_records[index];
            }
            return recordAccess;
        }

        /// <summary>
        /// Searches only the unique-Uid table, so records in the duplicate list are never returned
        /// here. The key is the Uid's long value cast to int, the same key the callbacks use.
        /// </summary>
        public DeviceDbRecordAccess GetRecordAccessByUid(UniqueId uid)
        {
            DeviceDbRecordAccess recordAccess = null;
            if ((m_recordsByUniqueId != null) && (m_recordsByUniqueId.ContainsKey((int)uid.GetValueAsLong())))
            {
                recordAccess = m_recordsByUniqueId[(int)uid.GetValueAsLong()];
            }
            return recordAccess;
        }

        /// <summary>
        /// Needs a read first: HandleRecord files the new record only when the cache collections
        /// exist, and otherwise this returns null. The record gets its Uid from GenerateRecordUid
        /// and is filed with newlyCreatedRecord true. If that Uid were already in the table, the
        /// new record would go to the duplicate list and the lookup below would return the earlier
        /// record.
        /// </summary>
        public DeviceDbRecordAccess CreateRecordAccess()
        {
            // Create a new device record and return its DeviceDbRecordAccess
            IDatabaseRecord newRecord = null;
            UniqueId newRecordUid = new UniqueId();
            DeviceDbRecordAccess recordAccess = null;

            if (m_dbService != null)
            {
                newRecord = DatabaseFactory.CreateRecord();
                newRecordUid = GenerateRecordUid();
                newRecord.Uid = newRecordUid;

                if (HandleRecord(newRecord, true))
                {
                    recordAccess = GetRecordAccessByUid(newRecordUid);
                }
            }
            return recordAccess;
        }

        /// <summary>
        /// Returns 0 until a read has met a Uid that was already taken.
        /// </summary>
        public int GetDuplicateUidRecordCount()
        {
            int recordCount = 0;
            if (m_recordsWithNonUniqueId != null)
            {
                recordCount = m_recordsWithNonUniqueId.Count;
            }
            return recordCount;
        }

        public DeviceDbRecordAccess GetDuplicateUidRecordAccessByIndex(int index)
        {
            DeviceDbRecordAccess recordAccess = null;
            if ((m_recordsWithNonUniqueId != null) && (index >= 0) && (index < m_recordsWithNonUniqueId.Count))
            {
                recordAccess = m_recordsWithNonUniqueId[index];
            }
            return recordAccess;
        }


        // Handle the database record summary returned by the device
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool HandleSummary(IDatabaseSummary summary)
        {
            DeviceDbRecordAccess recordAccess = null;
            DeviceDbRecordAccess recordAccessWithDupUid = null;

            if ((m_records != null) && (m_recordsByUniqueId != null) && (summary != null))
            {
                // The first summary with a given int key takes the table slot, and every later one
                // goes to the duplicate list. Example: Uids 7, 9, 7 leave the list [7, 9], the
                // table {7, 9} and the duplicates [7], so GetRecordCount(false) gives 2 and
                // GetDuplicateUidRecordCount gives 1. Both paths return true so the download goes
                // on; a null collection or summary returns false and stops it.
                if (m_recordsByUniqueId.ContainsKey((int)summary.Uid.GetValueAsLong()) == false)
                {
                    recordAccess = new DeviceDbRecordAccess(m_dbService, m_dbHandle, summary);
                    m_records.Add(recordAccess);
                    m_recordsByUniqueId.Add((int)recordAccess.Uid.GetValueAsLong(), recordAccess);
                    return true;
                }
                else 
                {
                    LogService.Logger.WarnFormat("[Torrora::Desktop::CertSync::DeviceDbAccess::HandleSummary] Warn: skip record with duplicate Uid {0}", summary.Uid);
                    if (m_recordsWithNonUniqueId == null)
                    {
                        m_recordsWithNonUniqueId = new List<DeviceDbRecordAccess>();
                    }
                    recordAccessWithDupUid = new DeviceDbRecordAccess( m_dbService, m_dbHandle, summary );
                    m_recordsWithNonUniqueId.Add(recordAccessWithDupUid);
                    return true;
                }
            }
            // Each argument names one missing input, and the empty-string arms leave out the
            // inputs that are present.
            LogService.Logger.ErrorFormat("[Torrora::Desktop::CertSync::DeviceDbAccess::HandleSummary] Failed to read record summary. Error: {0}{1}{2}",
                m_records == null ? "m_records is null, " : "", m_recordsByUniqueId == null ? "m_recordsByUniqueId is null, " : "", summary == null ? "summary is null" : "");
            return false;
        }



        // Handle the database record returned by the device
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool HandleRecord(IDatabaseRecord record, [MarshalAs(UnmanagedType.U1)] bool newlyCreatedRecord)
        {
            DeviceDbRecordAccess recordAccess = null;
            DeviceDbRecordAccess recordAccessWithDupUid = null;

            if ((m_records != null) && (m_recordsByUniqueId != null) && (record != null))
            {
                // Uses the same filing rule as HandleSummary, but wraps a full record and passes
                // newlyCreatedRecord on; within this file it is true only when called from
                // CreateRecordAccess.
                if (m_recordsByUniqueId.ContainsKey((int)record.Uid.GetValueAsLong()) == false)
                {
                    recordAccess = new DeviceDbRecordAccess(m_dbService, m_dbHandle, record, newlyCreatedRecord);
                    m_records.Add(recordAccess);
                    m_recordsByUniqueId.Add((int)recordAccess.Uid.GetValueAsLong(), recordAccess);
                    return true;
                }
                else
                {
                    LogService.Logger.WarnFormat("[Torrora::Desktop::CertSync::DeviceDbAccess::HandleRecord] Warn: skip record with duplicate Uid {0:D}", record.Uid.GetValueAsLong());
                    if (m_recordsWithNonUniqueId == null)
                    {
                        m_recordsWithNonUniqueId = new List<DeviceDbRecordAccess>();
                    }
                    recordAccessWithDupUid = new DeviceDbRecordAccess(m_dbService, m_dbHandle, record, newlyCreatedRecord);
                    m_recordsWithNonUniqueId.Add(recordAccessWithDupUid);
                    return true;
                }
            }
            LogService.Logger.ErrorFormat("[Torrora::Desktop::CertSync::DeviceDbAccess::HandleRecord] Failed to handle record. Error: {0}{1}{2}",
                m_records == null ? "m_records is null, " : "", m_recordsByUniqueId == null ? "m_recordsByUniqueId is null, " : "", record == null ? "record is null" : "");
            return false;
        }

        // Handle incoming databse records until all records are downloaded from the device
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool HandleRecord(IDatabaseRecord record, DatabaseError error)
        {
            // An error reported for any record stops the download by returning false before that
            // record is filed.
            if (error == DatabaseError.NoError)
            {
                return HandleRecord(record, false);
            }
            else
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::CertSync::DeviceDbAccess::HandleRecord] Failed to read device record. Error: {0}", error);
                return false;
            }
        }


        // Handle the first database record returned by the device
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool HandleOneRecord(IDatabaseRecord record, DatabaseError error)
        {
            // Short-circuit evaluation skips filing when an error is reported; either way the
            // method returns false below, so at most one record is taken.
            if ((error != DatabaseError.NoError) || !HandleRecord(record, false))
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::CertSync::DeviceDbAccess::HandleOneRecord] Failed to read device record. Error: {0}", error);
            }

            // Set the return to false to halt reading of further records
            return false;
        }


        /// <summary>
        /// Checks the Uid table first and then scans the duplicate list, comparing the same
        /// int-cast Uid value. It returns false when neither holds the Uid, which is always the
        /// case before any read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool RecordUidExists(int lUniqueId)
        {
            // Check if a record uid exists in the device
            if ((m_recordsByUniqueId != null) && m_recordsByUniqueId.ContainsKey(lUniqueId))
            {
                return true;
            }

            if (m_recordsWithNonUniqueId != null)
            {
                DeviceDbRecordAccess recordAccess = null;
                UniqueId recordUid;

                foreach (DeviceDbRecordAccess tempAccess in m_recordsWithNonUniqueId)
                {
                    recordAccess = tempAccess;
                    if (recordAccess != null)
                    {
                        recordUid = recordAccess.Uid;
                        if ((int)recordUid.GetValueAsLong() == lUniqueId)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

    }
}
