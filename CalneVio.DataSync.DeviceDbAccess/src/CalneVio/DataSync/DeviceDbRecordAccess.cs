/*
 * Gives field-level read and write access to one device database record, working from either a
 * loaded record or a summary whose record is fetched through the service on first use by
 * ReadRecord or the Record getter. Fields are addressed by a tag byte plus a position among the
 * fields sharing that tag. UpdateRecord writes the record back, adding it the first time for a new
 * record and updating it afterwards, then stamps the summary with the record's handle, version and
 * uid. DeleteRecord removes the record and calls Uninitialize, after which Valid is false and
 * every record operation returns false.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using CalneVio.Services.Device.DatabaseAPI;

namespace CalneVio.DataSync
{
	public class DeviceDbRecordAccess
	{
		/// <summary>
		/// newlyCreatedRecord decides whether the first UpdateRecord adds the record or updates an
		/// existing one.
		/// </summary>
		public DeviceDbRecordAccess( IDatabaseService dbService, DatabaseHandle dbHandle, IDatabaseRecord record, [MarshalAs(UnmanagedType.U1)] bool newlyCreatedRecord )
		{
			m_isNew = newlyCreatedRecord;
			m_dbHandle = dbHandle;
			m_dbService = dbService;
			m_record = record;
			m_isValid = null != m_record;
		}

		/// <summary>
		/// The record is not loaded here; the first field access loads it from the summary's
		/// handle.
		/// </summary>
		public DeviceDbRecordAccess( IDatabaseService dbService, DatabaseHandle dbHandle, IDatabaseSummary summary )
		{
			m_isNew = false;
			m_dbHandle = dbHandle;
			m_dbService = dbService;
			m_summary = summary;
			m_isValid = null != m_summary;
		}
	
		///// attributes
	
		public bool Valid
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_isValid; }
		}
	
		/// Return true if the item has been modified since it has been last committed
		public bool Dirty
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get {
				// The loaded record takes precedence over the summary.
				if (null != m_record)
				{ return m_record.Dirty; }

				if (null != m_summary)
				{ return m_summary.Dirty; }
				
				return false;
			}
		}

		/// Return unique identifier associated with the item
		public UniqueId Uid
		{
			get {
				if (null != m_record)
				{ return m_record.Uid; }

				if (null != m_summary)
				{ return m_summary.Uid; }

				return (new UniqueId(0)); // Uid is invalid since the item is not valid
			}
		}
		public IDatabaseRecord Record
		{
			get {
				// Same lazy load as ReadRecord, but a failure is only logged and the getter
				// returns null.
				if ((null == m_record) && (null != m_summary) && (null != m_dbService))
				{
					try {
						RecordHandle handle = m_summary.Handle;
						m_record = m_dbService.GetDatabaseRecord( m_dbHandle, handle );
					}
					catch( System.Exception e ) {
						LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbRecordAccess::Record::get] Exception: ", e );
					}
				}
			
				return m_record;
			}
		}

		///// entries
		[return: MarshalAs(UnmanagedType.U1)]
		public bool UpdateRecord( )
		{
			IDatabaseSummary summary = null;

			if ((null != m_dbService) && (null != m_record))
			{
				try {
					// Calling AddDatabaseRecord and UpdateDatabaseRecord
					// also normalizes the record and updates device handle, uid, version
					// i.e. no updates needed from caller's perspective
					if (m_isNew) {
						m_dbService.AddDatabaseRecord( m_dbHandle, m_record );
						// Clearing the flag makes every later UpdateRecord call
						// UpdateDatabaseRecord instead of adding a duplicate.
						m_isNew = false;
					}
					else {
						m_dbService.UpdateDatabaseRecord( m_dbHandle, m_record );
					}

					// A handle equal to ushort.MaxValue counts as invalid, so no summary is
					// written, yet the method still returns true.
					if( m_record.Handle != new RecordHandle( ushort.MaxValue ) )
					{
						// Reuses the existing summary when there is one; otherwise a fresh summary
						// is created to carry the state.
						summary = (null != m_summary) ? m_summary : DatabaseFactory.CreateSummary();
						if( summary != null )
						{
							summary.Handle = m_record.Handle;
							summary.Version = m_record.Version;
							summary.Uid = m_record.Uid;
							// The summary is marked clean because the record was just written.
							summary.Dirty = false;
							summary.State = 0;
							m_dbService.SetSummaryState( m_dbHandle, summary );
						}
						else {
							string identityString = (null != m_record) ? string.Format("{0:D}", m_record.Uid.GetValueAsLong()) : "undefined";
							LogService.Logger.ErrorFormat( "[Torrora::Desktop::DataSync::DeviceDbRecordAccess::UpdateRecord] Failed to update record summary state. Uid: {0}", identityString );
						}
					}
					else {
						string identityString = (null != m_record) ? string.Format("{0:D}", m_record.Uid.GetValueAsLong()) : "undefined";
						LogService.Logger.DebugFormat( "[Torrora::Desktop::DataSync::DeviceDbRecordAccess::UpdateRecord] Skip updating record summary due to invalid handle. Uid: {0}", identityString );
					}

					return true;
				}
				catch( Exception e ) {
					LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbRecordAccess::UpdateRecord] Exception: ", e );
				}
			}

			// Reached when the service or record is null, or when add or update threw.
			string identity = (null != m_record) ? string.Format("{0:D}", m_record.Uid.GetValueAsLong()) : "undefined";
			LogService.Logger.ErrorFormat( "[Torrora::Desktop::DataSync::DeviceDbRecordAccess::UpdateRecord] Failed to update record. Uid: {0}", identity );
			return false;
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		public bool DeleteRecord()
		{
			if( (null != m_dbService)
				&& ((null != m_record) || (null != m_summary)))
			{
				try {
					// The record's handle is preferred; the summary's handle is used when only a
					// summary exists.
					RecordHandle handle = ( null != m_record ) ? m_record.Handle : m_summary.Handle;
					m_dbService.DeleteDatabaseRecord( m_dbHandle, handle );
					// Clears all state, so a second DeleteRecord returns false.
					Uninitialize();
					return true;
				}
				catch( Exception e ) {
					LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbRecordAccess::DeleteRecord] Exception: ", e );
				}
			}
			return false;
		}
	
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool HasField( byte nFieldID, uint nPosition,
			int* rnDataLength )
		{
			IDatabaseRecordField recordField = null;

			recordField = GetField( nFieldID, nPosition );
			if( recordField != null ) {
				*rnDataLength = recordField.Length;
				return true;
			}
			return false;
		}
	
		/// <summary>
		/// Position 0 uses FindField; a position of 1 or more indexes the FindFields list and
		/// yields null when the position is not below the count.
		/// </summary>
		protected IDatabaseRecordField GetField( byte nFieldID, uint nPosition )
		{
			List<IDatabaseRecordField> recordFields = null;
			IDatabaseRecordField recordField = null;

			if (ReadRecord()) {
				try {
					FieldTag fieldTag = new FieldTag( nFieldID );

					if (nPosition > 0) 
					{
						recordFields = m_record.FindFields( fieldTag, true );
						if ((null != recordFields) && (recordFields.Count > 0) && (nPosition < recordFields.Count))
						{
							recordField = recordFields[(int)nPosition];
						}
					}
					else 
					{
						recordField = m_record.FindField( fieldTag, true );
					}
				}
				catch( Exception e ) {
					LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbRecordAccess::GetField] Exception: ", e );
				}
			}
						
			return recordField;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetField( byte nFieldID, uint nPosition,
			byte* pData, int nDataLength )
		{
			IDatabaseRecordField recordField = null;
			FieldTag fieldTag = default(FieldTag);
			List<IDatabaseRecordField> recordFields = null;			
			byte[] data = null;

			// Null or empty data means removal, and true is returned whatever DeleteField reports.
			if( (null == pData) || (nDataLength <= 0 ) ) {
				DeleteField( nFieldID, nPosition );
				return true; // valid
			}

			if (ReadRecord())
			{
				try {
					fieldTag = new FieldTag( nFieldID );
					data = new byte[nDataLength];

					IntPtr unmanagedDataPtr = new IntPtr(pData);
					Marshal.Copy( unmanagedDataPtr, data, 0, nDataLength );

					uint fieldCnt = 0;
					// For a position of 1 or more, fieldCnt records how many same-tag fields
					// exist, so missing ones can be padded below.
					if (nPosition > 0) 
					{
						recordFields = m_record.FindFields( fieldTag, true );
						if ((null != recordFields) && (recordFields.Count > 0))
						{
							fieldCnt = (uint) recordFields.Count;
							if (nPosition < fieldCnt)
							{
								recordField = recordFields[(int)nPosition];
							}
						}
					}
					else 
					{
						recordField = m_record.FindField( fieldTag, true );
					}

					if (null != recordField)
					{
						recordField.SetData( fieldTag, data );
					}
					else 
					{
						// Pads one-byte zero fields up to the requested position. Example: with 1
						// existing field and nPosition 3, fieldCnt is 1, two padding fields are
						// added at indices 1 and 2, then the data lands at index 3.
						for (uint I = fieldCnt; I < nPosition; I++)
						{
							// fill in fields-gap
							recordField = m_record.AddField( fieldTag, new byte[]{ 0 } );
						}
						// add the field itself
						recordField = m_record.AddField( fieldTag, data );
					}
				}
				catch( Exception e ) {
					// Any exception makes the method return false even if a field was partly
					// added.
					recordField = null;
					LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbRecordAccess::SetField] Exception: ", e );
				}
			}
			return (null != recordField);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool DeleteField( byte nFieldID, uint nPosition )
		{
			IDatabaseRecordField recordField = null;

			try {
				recordField = GetField( nFieldID, nPosition );
				if( recordField != null ) {
					// GetField has already loaded m_record, so it is not null here.
					return m_record.RemoveField( recordField );
				}
				else {
					// Attempt to delete a nonexisting field doesn't result in an error
					return true;
				}
			}
			catch( Exception e ) {
				LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbRecordAccess::DeleteField] Exception: ", e );
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool DeleteFields( byte nFieldID )
		{
			bool fieldRemoved = false;
	
			List<IDatabaseRecordField> recordFields = null;

			if (ReadRecord())
			{
				try {
					// Starts true so that finding no fields counts as success; only an unreadable
					// record or a failed removal returns false.
					fieldRemoved = true;
					FieldTag fieldTag = new FieldTag( nFieldID );
					recordFields = m_record.FindFields( fieldTag, true );
					if( null != recordFields ) {
						foreach( IDatabaseRecordField curField in recordFields ) {
							if( null != curField ) {
								// fieldRemoved is combined with &=, so any failed removal
								// makes this method return false.
								fieldRemoved &= m_record.RemoveField( curField );
							}
						}
					}
				}
				catch( Exception e ) {
					fieldRemoved = false;
					LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbRecordAccess::DeleteFields] Exception: ", e );
				}
			}
			return fieldRemoved;
		}
	
		///// utilities
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool ReadRecord()
		{
			// Loads the record only once; later calls reuse m_record.
			if( (null == m_record) && (null != m_dbService) && (null != m_summary) )
			{
				try {
					RecordHandle handle = m_summary.Handle;
					m_record = m_dbService.GetDatabaseRecord( m_dbHandle, handle );
				}
				catch( Exception e ) {
					m_record = null;
					LogService.Logger.Error( "[Torrora::Desktop::DataSync::DeviceDbRecordAccess::ReadRecord] Exception: ", e );
				}
			}
			return (null != m_record);
		}
	
		protected void Uninitialize()
		{
			m_isValid = false;
			// ushort.MaxValue marks the database handle as unusable.
			m_dbHandle = new DatabaseHandle( ushort.MaxValue );
			m_dbService = null;
			m_record = null;
			m_summary = null;
		}

		///// attributes
		protected bool m_isNew;
		/// <summary>
		/// Set from whether a record or summary was passed in; only Uninitialize changes it
		/// afterwards.
		/// </summary>
		protected bool m_isValid;
		protected DatabaseHandle m_dbHandle;
		/// <summary>
		/// Null after Uninitialize, which makes update, delete and lazy loading fail.
		/// </summary>
		protected IDatabaseService m_dbService;
		/// <summary>
		/// Source of the handle for lazy loading and the object that UpdateRecord refreshes.
		/// </summary>
		protected IDatabaseSummary m_summary;
		/// <summary>
		/// Either supplied by the constructor or loaded lazily from m_summary.
		/// </summary>
		protected IDatabaseRecord m_record;	
};

} // Torrora::Desktop::DataSync
