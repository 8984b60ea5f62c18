/*
 * Wraps one record of a device database so its fields can be read and edited by ID and position.
 * An instance starts either from a full record or from a summary. For a summary, the full record
 * is fetched from the service on first use, through ReadRecord or the Record getter. Field changes
 * are made on the held record, and UpdateRecord sends it to the service: it adds the record if it
 * was created new and updates it otherwise, then refreshes the summary state. After DeleteRecord
 * succeeds, Uninitialize clears every reference, and later calls find nothing to work on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using CalneVio.Services.Device.DatabaseAPI;

namespace CalneVio.CertSync
{
    /// <summary>
    /// Holds the service, the database handle and either a record or a summary. Most methods depend
    /// on ReadRecord filling m_record from the summary when needed.
    /// </summary>
    public class DeviceDbRecordAccess
    {
        /// <summary>
        /// newlyCreatedRecord decides whether the first UpdateRecord adds the record or updates it.
        /// The instance is valid only when a record is supplied.
        /// </summary>
        public DeviceDbRecordAccess(IDatabaseService dbService, DatabaseHandle dbHandle, IDatabaseRecord record, [MarshalAs(UnmanagedType.U1)]bool newlyCreatedRecord)
        {
            m_isNew = newlyCreatedRecord;
            m_dbHandle = dbHandle;
            m_dbService = dbService;
            m_record = record;
            m_isValid = m_record != null;
        }

        /// <summary>
        /// Only the summary is kept here. The full record is fetched lazily, so field access may
        /// still fail later if that fetch throws.
        /// </summary>
        public DeviceDbRecordAccess(IDatabaseService dbService, DatabaseHandle dbHandle, IDatabaseSummary summary)
        {
            m_isNew = false;
            m_dbHandle = dbHandle;
            m_dbService = dbService;
            m_summary = summary;
            m_isValid = m_summary != null;
        }

        /// <summary>
        /// Set once in a constructor and cleared only by Uninitialize. It does not reflect later
        /// load failures.
        /// </summary>
        public bool Valid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
	            return m_isValid;
            }
        }
        /// <summary>
        /// The record's flag wins over the summary's when both exist.
        /// </summary>
        public bool Dirty
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (m_record != null)
		            return m_record.Dirty;
                else if (m_summary != null)
		            return m_summary.Dirty;
                else
                    return false;
            }
        }
        /// <summary>
        /// Falls back to UniqueId(0) when neither a record nor a summary is held, for example after
        /// DeleteRecord.
        /// </summary>
        public UniqueId Uid
        {
            get
            {
	            if (m_record != null)
		            return m_record.Uid;
                else if (m_summary != null)
                    return m_summary.Uid;
                else
                {
                    return new UniqueId(0);
                }
            }
        }
        public IDatabaseRecord Record
        {
            get
            {
	            // Loads the record the same way ReadRecord does. On an exception it logs and
	            // returns null, leaving m_record unset, so the next access tries the fetch again.
	            Exception ex = null;
                if ((m_record == null) && (m_summary != null) && (m_dbService != null))
                {
                    try
                    {

                        RecordHandle Handle = m_summary.Handle;
                        m_record = m_dbService.GetDatabaseRecord(m_dbHandle, Handle);
                    }
                    catch (Exception _ex)
                    {
                        ex = _ex;
                        LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbRecordAccess::Record::get] Exception: ", ex);
                    }
                }
                return m_record;
            }
        }

        /// <summary>
        /// Returns true once the add or update call succeeds, even if the summary refresh is
        /// skipped or only logged. It returns false when there is no service or record, or when any
        /// step throws.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool UpdateRecord()
        {
            IDatabaseSummary _SummaryRecord = null;
            string strRecUid = "undefined";
            Exception ex = null;

	        if (m_dbService != null && m_record != null)
	        {
		        try
                {
			        // update values in the device
		            if(m_isNew)
                    {
                        m_dbService.AddDatabaseRecord(m_dbHandle, m_record);
                        // The flag is cleared only after a successful add, so a failed add is
                        // retried as an add on the next call.
                        m_isNew = false;
                    }
                    else
                        m_dbService.UpdateDatabaseRecord(m_dbHandle, m_record);
                    if (m_record != null)
                        strRecUid = string.Format("{0:D}", m_record.Uid);
		     
			        // When the record's handle equals RecordHandle(0xFFFF), the same raw value
			        // Uninitialize gives the database handle, the summary refresh is skipped and
			        // only logged at debug level.
			        if (m_record.Handle != new RecordHandle(0xFFFF))
			        {
				        // An existing summary is updated in place so this object's copy stays in
				        // step. Otherwise a new summary is built only for the SetSummaryState call
				        // and is not stored in m_summary.
				        _SummaryRecord = m_summary;
				        if (_SummaryRecord == null)
				            _SummaryRecord = DatabaseFactory.CreateSummary();

				        if (_SummaryRecord != null)
				        {
					        _SummaryRecord.Handle	= m_record.Handle;
					        _SummaryRecord.Version	= m_record.Version;
                            _SummaryRecord.Uid = m_record.Uid;
					        // After a successful write the summary is marked clean with State 0.
					        _SummaryRecord.Dirty	= false;
					        _SummaryRecord.State	= 0;
					        m_dbService.SetSummaryState(m_dbHandle, _SummaryRecord);
                        }
                        else
                            LogService.Logger.ErrorFormat("[Torrora::Desktop::CertSync::DeviceDbRecordAccess::UpdateRecord] Failed to update record summary state. Uid: {0}", strRecUid);
                    }
                    else
                        LogService.Logger.DebugFormat("[Torrora::Desktop::CertSync::DeviceDbRecordAccess::UpdateRecord] Skip updating record summary due to invalid handle. Uid: {0}",
                            strRecUid);
			        return true;
		        }
		        catch (Exception _ex)
                {
			        ex = _ex;
			        LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbRecordAccess::UpdateRecord] Exception: ", ex);
		        }
            }
            // Reached both when preconditions fail and after a caught exception. The uid is logged
            // when a record exists.
            if (m_record != null)
                strRecUid = string.Format("{0:D}", m_record.Uid);
            LogService.Logger.ErrorFormat("[Torrora::Desktop::CertSync::DeviceDbRecordAccess::UpdateRecord] Failed to update record. Uid: {0}", strRecUid);
	        return false;
        }

        /// <summary>
        /// Needs only a handle, so a summary-only instance can delete without loading the record.
        /// The record's handle is preferred over the summary's.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool DeleteRecord()
        {
	        if (m_dbService != null)
	        {
		        if ((m_record != null || m_summary != null))
                {
			        Exception ex = null;
                    try
                    {
                        RecordHandle Handle;
                        if (m_record != null)
                            Handle = m_record.Handle;
                        else
				            Handle = m_summary.Handle;

                        m_dbService.DeleteDatabaseRecord(m_dbHandle, Handle);
				        // Clears all state after deletion, so Valid becomes false and later
				        // operations return false or defaults.
				        Uninitialize();
				        return true;
                    }
                    catch (Exception _ex)
			        {
				        ex = _ex;
				        LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbRecordAccess::DeleteRecord] Exception: ", ex);
			        }
		        }
	        }
	        return false;
        }

		///////////////////////
		//
		// bool HasField(BYTE nFieldID, Position, *pDataLength)
		//
		// Check if the record has the field associated with the specified nFieldID;
		// Return its data length in *pDataLength
		//
		// Parameters:
		// nFieldID:	The field ID
		// nPosition:	The field position. The 1st field item starts from position 0.
		// 
		// Returns:
		//	true      - if field exists. Data length would be returned in parameter *pDataLength
		//	false     - if the specified field does not exist
		//
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool HasField(byte nFieldID, uint nPosition, int* rnDataLength)
        {
            // The length is written only when the field exists. On false, *rnDataLength is left
            // untouched.
            IDatabaseRecordField field = null;
            field = GetField(nFieldID, nPosition);
	        if (field != null)
	        {
		        *rnDataLength = field.Length;
		        return true;
	        }
	        else
		        return false;
        }

		///////////////////////
		//
		// GetField(BYTE nFieldID, Position)
		//
		// Find field corespond with nFieldID
		// get data from a field that is found by field ID
		//
		// Parameters:
		// nFieldID - the field ID
		// nPosition - the field position. The 1st field item starts from position 0.
		// 
		// Returns:
		//	IDatabaseRecordField
		//

		protected IDatabaseRecordField GetField(byte nFieldID, uint nPosition)
        {
            // Position 0 uses FindField, meaning the first match. Higher positions index the
            // FindFields list. For example, with three fields of one tag, position 2 returns the
            // third field and position 3 returns null. Null is also returned when the record can't
            // be loaded or the lookup throws.
            List<IDatabaseRecordField> fields_found = null;
            IDatabaseRecordField field = null;
            field = null;

            if (ReadRecord())
            {
                try
                {
                    FieldTag tagKey = new FieldTag(nFieldID);
                    if (nPosition > 0)
                    {
                        fields_found = m_record.FindFields(tagKey, true);
                        if (fields_found != null && fields_found.Count > 0 && nPosition < fields_found.Count)
                            field = fields_found[(int)nPosition];
                    }
                    else
                    {
                        field = m_record.FindField(tagKey, true);
                    }
                }
                catch (Exception _ex)
                {
                    Exception ex = _ex;
                    LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbRecordAccess::GetField] Exception: ", ex);
                }
            }
            return field;
        }

        /// <summary>
        /// Replaces the data of the field at the given position, or appends fields until that
        /// position exists. Null or empty data deletes the field instead and always reports true,
        /// whatever the deletion returns.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool SetField(byte nFieldID, UInt32 nPosition, byte* pData, int nDataLength)
        {
	        IDatabaseRecordField field;
	        FieldTag            tagKey;
	        List<IDatabaseRecordField> fields_found;
	        byte[]             fData;

	        fields_found = null;
	        field = null;
	        fData = null;

	        if (pData == null || nDataLength <= 0)
	        {
		        DeleteField(nFieldID, nPosition);
		        return true;
	        }

	        if (ReadRecord())
	        {
		        try
                {
			        tagKey = new FieldTag(nFieldID);
			        // The caller's buffer is copied into a managed array, so the record does not
			        // keep the native pointer.
			        fData = new byte[nDataLength];
                    IntPtr nPtr = new IntPtr(pData);
                    Marshal.Copy(nPtr, fData, 0, nDataLength);
        			
			        UInt32		i;
			        UInt32		nCount = 0;

			        if (nPosition > 0)
                    {
				        fields_found = m_record.FindFields(tagKey, true);
				        if (fields_found != null && fields_found.Count > 0)
                        {
					        nCount = (UInt32)fields_found.Count;
					        if (nPosition < nCount)
						        field = fields_found[(int)nPosition];
                        }
                    }
                    else
				        field = m_record.FindField(tagKey, true);

			        if (field != null)
                    {
				        field.SetData(tagKey, fData);
                    }
                    else
					        {
				        // Pads with one-byte filler fields up to the requested position. For
				        // example, with one existing field and nPosition 3, nCount is 1, two
				        // fillers are added at 1 and 2, and the data lands at index 3. When no
				        // matching field exists for position 0, nCount stays 0 and only the data
				        // field is added.
				        for (i = nCount; i < nPosition; i++)
					            field = m_record.AddField(tagKey, new byte[1]);
				        field = m_record.AddField(tagKey, fData);
			        }
		        }
		        catch (Exception _ex)
                {
                    Exception ex = _ex;
			        field = null;
			        LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbRecordAccess::SetField] Exception: ", ex);
		        }
	        }
	        // False when the record could not be loaded or an exception occurred, since field is
	        // null in both cases.
	        return field != null;
        }

        /// <summary>
        /// A field that does not exist counts as success. Only RemoveField's result or an exception
        /// can make this return false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool DeleteField(byte nFieldID, UInt32 nPosition)
        {
            IDatabaseRecordField field = null;
            try
            {
                field = GetField(nFieldID, nPosition);

                if (field != null)
                    return m_record.RemoveField(field);
                else
                    return true;
            }
            catch (Exception _ex)
            {
                Exception ex = _ex;
                LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbRecordAccess::DeleteField] Exception: ", ex);
            }
            return false;
        }

		///////////////////////
		//
		// DeleteFields(BYTE nFieldID)
		//
		// Delete all fields with the specified field ID
		//
		// Parameters:
		// nFieldID - the field ID which is to be deleted
		// 
		// Returns:
		//	TRUE
		//	FALSE
		//
        [return: MarshalAs(UnmanagedType.U1)]
        public bool DeleteFields(byte nFieldID)
        {
            List<IDatabaseRecordField> fields_found = null;
            IDatabaseRecordField field = null;
            field = null;

            // result is combined with &=, so any failed removal makes this method return false.
            bool result = false;

            // If the record cannot be loaded, result stays false. If no fields match, result is
            // true.
            if (ReadRecord())
            {
                try
                {
                    result = true;
                    FieldTag tagKey = new FieldTag(nFieldID);
                    fields_found = m_record.FindFields(tagKey, true);
                    if (fields_found != null)
                    {
                        foreach (IDatabaseRecordField _field in fields_found)
                        {
                            field = _field;
                            if (field != null)
                                result &= m_record.RemoveField(field);
                        }
                    }
                }
                catch (Exception _ex)
                {
                    result = false;
                    Exception ex = _ex;
                    LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbRecordAccess::DeleteFields] Exception: ", ex);
                }
            }
            return result;
        }

		///////////////////////
		//
		// bool ReadRecord()
		//
		// Read data from record into memory
		//
		// Returns:
		//	TRUE
		//	FALSE
		//
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool ReadRecord()
        {
	        Exception ex = null;
            // Fetches only when no record is held and a summary exists. An instance built from a
            // record never calls the service here.
            if ((m_record == null) && (m_dbService != null) && (m_summary != null))
            {
                try
                {
                    RecordHandle Handle = m_summary.Handle;
                    m_record = m_dbService.GetDatabaseRecord(m_dbHandle, Handle);
                }
                catch (Exception _ex)
                {
                    ex = _ex;
                    // Unlike the Record getter, a failed fetch explicitly resets m_record to null
                    // before returning false.
                    m_record = null;
                    LogService.Logger.Error("[Torrora::Desktop::CertSync::DeviceDbRecordAccess::ReadRecord] Exception: ", ex);
                }
            }
            return m_record != null;
        }

        /// <summary>
        /// Drops every reference and sets a 0xFFFF database handle, so Valid becomes false and
        /// methods guarded by the service or record return false.
        /// </summary>
        protected void Uninitialize()
        {
            m_isValid = false;
            m_dbHandle = new DatabaseHandle(0xFFFF);
            m_dbService = null;
            m_record = null;
            m_summary = null;
        }

		// Current operating record
        protected bool m_isNew;
        /// <summary>
        /// True when the instance was built with a non-null record or summary, until Uninitialize
        /// runs.
        /// </summary>
        protected bool m_isValid;
        protected DatabaseHandle m_dbHandle;
        protected IDatabaseService m_dbService;
        /// <summary>
        /// Used as the source for lazy loading, for its handle in DeleteRecord, and as the object
        /// refreshed by UpdateRecord.
        /// </summary>
        protected IDatabaseSummary m_summary;
        /// <summary>
        /// Null until supplied or loaded. Every field edit and every call to UpdateRecord works on
        /// this object.
        /// </summary>
        protected IDatabaseRecord m_record;
    }
}
