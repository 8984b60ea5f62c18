/*
 * Wraps one device database reached through an IDatabaseService. Initialize stores the service,
 * handle and version and probes the database. ReadRecords or ReadFirstRecord then fill an
 * in-memory list and a dictionary keyed by uid, through callbacks that the service calls once per
 * summary or record. A record whose uid, cast to int, is already a key goes to a separate list of
 * duplicates instead. The lookup, count and creation methods read only these collections, so they
 * give null, 0 or -1 until a read has run after Initialize. Uninitialize, reached from Dispose and
 * the finalizer, drops the service and the collections.
 */
using System;
using System.Collections.Generic;
using CalneVio.Services.Device;
using CalneVio.Services.Device.DatabaseAPI;

namespace CalneVio.DataSync
{
    /// <summary>
    /// Provides access to the device PIM databases.
    /// </summary>
    public partial class DeviceDbAccess : IDisposable
    {
        //*************************************************************************
        // Constructor, destructor

        public DeviceDbAccess()
        {
        }
        /// <summary>
        /// Runs Uninitialize only when Dispose was not called, because Dispose suppresses
        /// finalization.
        /// </summary>
        ~DeviceDbAccess()
        {
           DoClean();
        }

        /// <summary>
        /// ReleaseResources and DoClean both end in Uninitialize, so disposing and finalizing do
        /// the same cleanup.
        /// </summary>
        private void ReleaseResources()
        {
            DoClean();
        }
        private void DoClean()
        {
            Uninitialize();
        }

        //*************************************************************************
        // Public methods

        public bool Initialize( IDatabaseService dbService, IDatabaseInformation dbInfo )
        {
            // Both arguments are required; if either is null, nothing is stored and false is
            // returned.
            if ( ( dbService != null ) && ( dbInfo != null ) )
            {
                m_dbService = dbService;
                m_dbHandle = dbInfo.Handle;
                m_dbVersion = dbInfo.Version;

                try
                {
                    // The query's result is not used; only an exception from it makes Initialize
                    // return false. The fields set above stay set in that case.
                    m_dbService.ContentProtectionQuery( m_dbHandle );

                    return true;
                }
                catch ( Exception ex )
                {
                    LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbAccess::Initialize] Exception: ", ex );
                }
            }

            return false;
        }
        public void Uninitialize()
        {
            // Once the service is null, every method that checks m_dbService returns its failure
            // value until Initialize is called again.
            m_dbService = null;
            m_dbHandle = new DatabaseHandle( ushort.MaxValue );

            if ( m_records != null )
            {
                m_records.Clear();
                m_records = null;
            }

            if ( m_recordsByUniqueId != null )
            {
                m_recordsByUniqueId.Clear();
                m_recordsByUniqueId = null;
            }

            if ( m_recordsWithNonUniqueId != null )
            {
                m_recordsWithNonUniqueId.Clear();
                m_recordsWithNonUniqueId = null;
            }
        }

        public DatabaseVersion DbVersion
        {
            // Uninitialize does not reset this, so it keeps returning the version from the last
            // Initialize that had non-null arguments.
            get { return m_dbVersion; }
        }

        /// <summary>
        /// summaryOnly chooses the path: SummarizeDatabase feeding HandleSummary, or
        /// GetDatabaseRecords feeding HandleRecord.
        /// </summary>
        public bool ReadRecords( bool summaryOnly )
        {
            if ( m_dbService != null )
            {
                HandleSummaryDelegate handleSummary = null;
                HandleRecordDelegate handleRecord   = null;

                try
                {
                    // The collections are recreated on each read, so a second read discards the
                    // first one's results. The duplicates list starts as null and is created by
                    // the handler at the first duplicate.
                    m_records              = new List<DeviceDbRecordAccess>();
                    m_recordsByUniqueId    = new Dictionary<int, DeviceDbRecordAccess>();
                    m_recordsWithNonUniqueId = null;

                    if ( summaryOnly )
                    {
                        handleSummary = new HandleSummaryDelegate( this.HandleSummary );
                        m_dbService.SummarizeDatabase( m_dbHandle, handleSummary );
                    }
                    else
                    {
                        handleRecord = new HandleRecordDelegate( this.HandleRecord );
                        m_dbService.GetDatabaseRecords( m_dbHandle, handleRecord );
                    }

                    // True only means the service call returned without throwing; the callbacks'
                    // own return values do not affect it.
                    return true;
                }
                catch ( Exception ex )
                {
                    LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbAccess::ReadRecords] Exception: ", ex );
                }
            }

            // Reached when there is no service or the service threw.
            LogService.Logger.ErrorFormat(
                "[Torrora::Desktop::DataSync::DeviceDbAccess::ReadRecords] Failed to read device records {0}",
                ( summaryOnly ) ? "with summary only option" : ""
                );

            return false;
        }
        /// <summary>
        /// Reads through HandleOneRecord, which stores a record and then always returns false to
        /// the service.
        /// </summary>
        public bool ReadFirstRecord()
        {
            DatabaseException dbEx        = null;
            Exception         ex          = null;
            HandleRecordDelegate   handleRecord   = null;

            if ( m_dbService != null )
            {
                try
                {
                    m_records          = new List<DeviceDbRecordAccess>();
                    m_recordsByUniqueId    = new Dictionary<int, DeviceDbRecordAccess>();
                    m_recordsWithNonUniqueId = null;
                    handleRecord       = new HandleRecordDelegate( this.HandleOneRecord );

                    m_dbService.GetDatabaseRecords( m_dbHandle, handleRecord );

                    return true;
                }
                catch ( DatabaseException dbex )
                {
                    dbEx = dbex;
                    // An EndOfRecords error counts as success; the collections then hold whatever
                    // the callback stored before the exception.
                    if ( dbEx.DetailedError == DatabaseError.EndOfRecords )
                    {
                        return true;
                    }
                    else
                    {
                        LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbAccess::ReadFirstRecord] Exception: ", dbEx );
                    }
                }
                catch ( Exception iex )
                {
                    ex = iex;
                    LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbAccess::ReadFirstRecord] Exception: ", ex );
                }
            }

            LogService.Logger.ErrorFormat(
                "[Torrora::Desktop::DataSync::DeviceDbAccess::ReadFirstRecord] Failed to read a device record" 
                );

            return false;
        }

        /// <summary>
        /// CleanDatabase and ClearDirtyFlags pass straight through to the service. They give false
        /// when there is no service or when it throws.
        /// </summary>
        public bool CleanDatabase()
        {
            if ( m_dbService != null )
            {
                try
                {
                    m_dbService.CleanDatabase( m_dbHandle );

                    return true;
                }
                catch ( Exception ex )
                {
                    LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbAccess::CleanDatabase] Exception: ", ex );
                }
            }

            return false;
        }
        public bool ClearDirtyFlags()
        {
            if ( m_dbService != null )
            {
                try
                {
                    m_dbService.ClearDatabaseDirtyFlags( m_dbHandle );

                    return true;
                }
                catch ( Exception ex )
                {
                    LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbAccess::ClearDirtyFlags] Exception: ", ex );
                }
            }

            return false;
        }

        /// <summary>
        /// With directFromDevice and a service, it asks the device; if that throws, it returns -1
        /// rather than the cached count. With directFromDevice but no service, it falls through to
        /// the cached count.
        /// </summary>
        public int GetRecordCount( bool directFromDevice )
        {
            if ( directFromDevice && ( m_dbService != null ) )
            {
                try
                {
                    UInt32 uiCount = m_dbService.GetNumberOfDatabaseRecords( m_dbHandle );

                    // The cast is unchecked by default, so a device count above int.MaxValue comes
                    // out negative: for example, 4294967295 becomes -1.
                    return (int)uiCount;
                }
                catch ( Exception ex )
                {
                    LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbAccess::GetRecordCount] Exception: ", ex );
                }
            }
            else if ( m_records != null )
            {
                return m_records.Count;
            }

            return -1;
        }

        public DeviceDbRecordAccess GetRecordAccessByIndex(int index)
        {
            DeviceDbRecordAccess access = null;

            if ( m_records != null )
            {
                // An out-of-range index, negative or at least Count, gives null instead of
                // throwing.
                if( ( index >= 0 ) && ( index < m_records.Count ) )
                {
                    access = m_records[index];
                }
            }

            return access;
        }
        public DeviceDbRecordAccess GetRecordAccessByUid( UniqueId uid )
        {
            DeviceDbRecordAccess access = null;

            if ( m_recordsByUniqueId != null )
            {
                // The key is the uid's long value truncated to int, so uids that differ only above
                // the low 32 bits find the same entry: for example, 0x100000005 and 5 both look up
                // key 5.
                if ( m_recordsByUniqueId.ContainsKey( (int)uid.GetValueAsLong() ) )
                {
                   access = m_recordsByUniqueId[ (int)uid.GetValueAsLong() ];
                }
            }

            return access;
        }

        /// <summary>
        /// A dbVersion of 0 means the record takes the database's version. The record is registered
        /// through HandleRecord with newlyCreatedRecord true and then fetched back by its uid.
        /// </summary>
        public DeviceDbRecordAccess CreateRecordAccess( byte dbVersion )
        {
           IDatabaseRecord      dbRecord = null;
           UniqueId             uid;
           DatabaseVersion      version;
           DeviceDbRecordAccess access   = null;

           if ( m_dbService != null )
           {
              dbRecord = DatabaseFactory.CreateRecord();

              if ( dbVersion != 0 )
              {
                 version = new DatabaseVersion( dbVersion );
              }
              else
              {
                 version = m_dbVersion;
              }
              dbRecord.Version = version;

              // GenerateRecordUid is defined elsewhere in this partial class. If its uid is
              // already a key, the new record goes to the duplicates list, and the lookup below
              // returns the earlier entry with that key.
              uid = GenerateRecordUid();
              dbRecord.Uid = uid;

              // When no read has set up the collections, HandleRecord returns false and this
              // method returns null.
              if ( HandleRecord( dbRecord, true ) )
              {
                 access = GetRecordAccessByUid( uid );
              }
           }

           return access;
        }

      /// <summary>
      /// Retrieve the number of records with non-unique Uid that are recognized by the database access
      /// </summary>
      /// <returns>number of records with non-unique Uid</returns>
      public int GetDuplicateUidRecordCount()
      {
         // 0 also covers the case where no duplicate was met since the last read, because the list
         // is only created at the first duplicate.
         int count;

         if ( m_recordsWithNonUniqueId != null )
         {
            count = m_recordsWithNonUniqueId.Count;
         }
         else
         {
            count = 0;
         }

         return count;

      }

      /// <summary>
      /// Retrieve a specific record with non-unique Uid stored at a particular index
      /// </summary>
      /// <param name="index">Index to the record with non-unique Uid</param>
      /// <returns>DeviceDbRecordAccess to the selected record with non-unique Uid or null if the index is out of range</returns>
      public DeviceDbRecordAccess GetDuplicateUidRecordAccessByIndex( int index )
      {
         DeviceDbRecordAccess access = null;

         if ( ( m_recordsWithNonUniqueId != null ) && ( index >= 0 ) && ( index < m_recordsWithNonUniqueId.Count ) )
         {
            access = m_recordsWithNonUniqueId[ index ];
         }

         return access;
      }

        //*************************************************************************
        // Protected methods

        protected bool HandleSummary( IDatabaseSummary summary )
        {
            // Callback used by ReadRecords with summaryOnly. Its return value goes back to the
            // service.
            DeviceDbRecordAccess access = null;

            // Works only after a read has created the collections; otherwise it logs which input
            // was null and returns false.
            if ( ( m_records != null ) && ( m_recordsByUniqueId != null ) && ( summary != null ) )
            {
                UniqueId uid = summary.Uid;
                // The first summary with a given key wins. Later ones go only to the duplicates
                // list, so they are missing from the index lookup, the uid lookup and the cached
                // count.
                if ( !m_recordsByUniqueId.ContainsKey( (int)uid.GetValueAsLong() ) )
                {
                    access = new DeviceDbRecordAccess( m_dbService, m_dbHandle, summary );
                    m_records.Add( access );

                    // The dictionary key comes from the new access object's Uid, not from the
                    // summary.
                    UniqueId accessUid = access.Uid;
                    m_recordsByUniqueId.Add( (int)accessUid.GetValueAsLong(), access );
                }
                else
                {
                    UniqueId uidErr = summary.Uid;
                    LogService.Logger.WarnFormat( "[Torrora::Desktop::DataSync::DeviceDbAccess::HandleSummary] Warn: skip record with duplicate Uid {0}",
                                                  uidErr );

                    if ( m_recordsWithNonUniqueId == null )
                    {
                       m_recordsWithNonUniqueId = new List<DeviceDbRecordAccess>();
                    }

                    access = new DeviceDbRecordAccess( m_dbService, m_dbHandle, summary );
                    m_recordsWithNonUniqueId.Add( access );
                }

                return true;
            }

            LogService.Logger.ErrorFormat(
                "[Torrora::Desktop::DataSync::DeviceDbAccess::HandleSummary] Failed to read record summary. Error: {0}{1}{2}",
                ( m_records != null              ) ? "" : "m_records is null, ",
                ( m_recordsByUniqueId != null    ) ? "" : "m_recordsByUniqueId is null, ",
                ( summary != null                ) ? "" : "summary is null"
                );

            return false;
        }

        /// <summary>
        /// Shared by the record callback and CreateRecordAccess. newlyCreatedRecord is forwarded to
        /// each DeviceDbRecordAccess built here, including one built for a duplicate.
        /// </summary>
        protected bool HandleRecord( IDatabaseRecord record, bool newlyCreatedRecord )
        {
            DeviceDbRecordAccess access = null;

            if ( ( m_records != null ) && ( m_recordsByUniqueId != null ) && ( record != null ) )
            {
                UniqueId uid = record.Uid;
                if ( !m_recordsByUniqueId.ContainsKey( (int)uid.GetValueAsLong() ) )
                {
                    access = new DeviceDbRecordAccess( m_dbService, m_dbHandle, record, newlyCreatedRecord );
                    m_records.Add( access );

                    UniqueId accessUid = access.Uid;
                    m_recordsByUniqueId.Add( (int)accessUid.GetValueAsLong(), access );
                }
                else
                {
                    UniqueId uidErr = record.Uid;
                    // Logs the numeric uid through {0:D}, while HandleSummary logs the UniqueId
                    // object itself.
                    LogService.Logger.WarnFormat( "[Torrora::Desktop::DataSync::DeviceDbAccess::HandleRecord] Warn: skip record with duplicate Uid {0:D}",
                                                  uidErr.GetValueAsLong() );

                    if ( m_recordsWithNonUniqueId == null )
                    {
                       m_recordsWithNonUniqueId = new List<DeviceDbRecordAccess>();
                    }

                    access = new DeviceDbRecordAccess( m_dbService, m_dbHandle, record, newlyCreatedRecord );
                    m_recordsWithNonUniqueId.Add( access );
                }

                return true;
            }

            LogService.Logger.ErrorFormat(
                "[Torrora::Desktop::DataSync::DeviceDbAccess::HandleRecord] Failed to handle record. Error: {0}{1}{2}",
                ( m_records != null           ) ? "" : "m_records is null, ",
                ( m_recordsByUniqueId != null ) ? "" : "m_recordsByUniqueId is null, ",
                ( record != null              ) ? "" : "record is null"
                );

            return false;
        }

        /// <summary>
        /// Callback form for ReadRecords. A non-Ok error logs, stores nothing and returns false to
        /// the service.
        /// </summary>
        protected bool HandleRecord( IDatabaseRecord record, DatabaseError error )
        {
            if ( error == DatabaseError.Ok )
            {
                return this.HandleRecord( record, false ); 
            }
            else
            {
                LogService.Logger.ErrorFormat(
                    "[Torrora::Desktop::DataSync::DeviceDbAccess::HandleRecord] Failed to read device record. Error: {0}",
                    error
                    );

                return false;
            }
        }

        protected bool HandleOneRecord( IDatabaseRecord record, DatabaseError error )
        {
            // A non-Ok error skips storing the record, because the || stops evaluating once the
            // first test is true.
            if ( ( error != DatabaseError.Ok ) ||
                 !HandleRecord(record, false ) )
            {
                LogService.Logger.ErrorFormat(
                    "[Torrora::Desktop::DataSync::DeviceDbAccess::HandleOneRecord] Failed to read device record. Error: {0}",
                    error
                    );
            }

            // The result is false whether or not the record was stored.
            return false;
        }

        /// <summary>
        /// Checks the dictionary first, then scans the duplicates list in order. It compares the
        /// argument with each uid truncated to int, in the same way as the dictionary keys.
        /// </summary>
        protected bool RecordUidExists( int lUniqueId )
        {
            if ( ( m_recordsByUniqueId != null ) && ( m_recordsByUniqueId.ContainsKey( lUniqueId ) ) )
            {
                return true;
            }
            else if ( m_recordsWithNonUniqueId != null )
            {
               foreach ( DeviceDbRecordAccess record in m_recordsWithNonUniqueId )
               {
                  if ( record != null )
                  {
                     UniqueId uid = record.Uid;
                     if ( (int)uid.GetValueAsLong() == lUniqueId )
                     {
                        return true;
                     }
                  }
               }
            }

            return false;
        }

        //*************************************************************************
        // Data members
        protected int                              m_lMaxRecordUidOnDevice;
        protected DatabaseHandle                   m_dbHandle;
        protected DatabaseVersion                  m_dbVersion;
        protected IDatabaseService                 m_dbService;
        /// <summary>
        /// Every entry added to m_records is also added to m_recordsByUniqueId under its truncated
        /// uid. The list keeps the order of arrival for index access.
        /// </summary>
        protected List<DeviceDbRecordAccess>       m_records;
        protected Dictionary<int, DeviceDbRecordAccess> m_recordsByUniqueId;
        protected List<DeviceDbRecordAccess>       m_recordsWithNonUniqueId;

        #region IDisposable Members

        /// <summary>
        /// Both branches end in Uninitialize, so cleanup does not depend on disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
            else
            {
                DoClean();
            }
        }

        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Stops the finalizer from running Uninitialize a second time after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
