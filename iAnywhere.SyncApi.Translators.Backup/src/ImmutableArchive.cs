/*
 * Keeps sync records in per-profile database tables through OleDb and exposes them through a
 * cursor-style interface. A derived archive names its field table. The constructor counts that
 * table's rows to size a buffer of pending field values and caches the field names, and
 * CreateTable builds the archive table from the same rows. Reading goes through one shared
 * OleDbDataReader: the field walk, the record walk and GoToRecord each replace it, and the
 * Get*Field methods read whatever row it is on, so starting one walk ends the other. Writing is
 * StartAddNewRecord, then Set*Field calls, then UpdateRecord. Failures are queued as strings and
 * drained one at a time by GetError.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
namespace iAnywhere.SyncApi.Translators.Backup
{
	/// <summary>
	/// COM-visible contract implemented by BaseArchive; a false or empty result usually means a
	/// message was queued for GetError.
	/// </summary>
	[System.Runtime.InteropServices.Guid("5462A2D3-E07C-42da-969B-EE7F2B884B2A")]
	public interface IBaseArchive
	{
		bool GetFirstFieldInfo(out string strFieldDisplayName, out string strFieldID, out int nFieldType, out int nFieldFlags, out int nDisplayOrder);
		bool GetNextFieldInfo(out string strFieldDisplayName, out string strFieldID, out int nFieldType, out int nFieldFlags, out int nDisplayOrder);
		int GetRecordCount();
		bool MoveFirstRecord();
		bool MoveNextRecord();
		bool GoToRecord(string strRecordID);
		string GetRecordID();
		string GetModifiedInfo();
		bool StartAddNewRecord();
		bool SetStringField(string strFieldID, string strFieldData);
		bool SetDateTimeField(string strFieldID, DateTime dtFieldData);
		bool SetNumberField(string strFieldID, int nFieldData);
		/// <summary>
		/// The flag travels as an int: 0 means false, any other value means true.
		/// </summary>
		bool SetBoolField(string strFieldID, int bFieldData);
		bool GetStringField(string strFieldID, out string strFieldData);
		bool GetDateTimeField(string strFieldID, out DateTime dtFieldData);
		bool GetBoolField(string strFieldID, out int bFieldData);
		bool GetNumberField(string strFieldID, out int nFieldData);
		bool UpdateRecord(out string strRecordID, out string strModifiedInfo);
		bool DeleteRecord(string strRecordID);
		bool DeleteAllRecords();
		string GetError();
		string GetWarning();
	}


	/// <summary>
	/// One pending value for the record being added; nFieldType selects which data member
	/// UpdateRecord binds, and -1 marks a slot that has not been filled.
	/// </summary>
	struct ArchiveDataField
	{
		public string strFieldName;
		public int nFieldType;
		public string strFieldData;
		public int nFieldData;
		public DateTime dtFieldData;
		public bool bFieldData;
	}

	// Base Archive class
	[System.Runtime.InteropServices.Guid("35CF47AB-BD67-46f7-A175-84FAFB6B711D")]
	public abstract class BaseArchive : IBaseArchive
	{
		/// <summary>
		/// Field flag values (column 1 of the field table) that GetFirstFieldInfo and
		/// GetNextFieldInfo skip when photo sync is off.
		/// </summary>
		const int attachmentFieldFlag = 31;
		const int attachmentHashFieldFlag = 32;

		public static class ErrorHandler
		{
			[System.Runtime.InteropServices.DllImport("SyncConnect.dll")]
			private static extern void SetFatalErrorCallback(uint ErrorCode, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string szDesc,
				[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string szFile, uint nLine, int errAttrib);

			/// <summary>
			/// Forwards straight to the native SetFatalErrorCallback export, with the strings
			/// marshalled as LPTStr.
			/// </summary>
			public static void SetSyncError(uint ErrorCode, string szDesc, string szFile, uint nLine, int errAttrib)
			{
				SetFatalErrorCallback(ErrorCode, szDesc, szFile, nLine, errAttrib);
			}


		}

		protected int m_nArchiveType;
		protected string m_strProfileID;
		protected string m_strTableName;
		protected OleDbConnection m_olConnection;
		/// <summary>
		/// Sets up only the message queues and reader state; m_arRecordData is allocated only by
		/// the field-table constructor, so Set*Field needs an archive built that way.
		/// </summary>
		public BaseArchive()
		{
			m_olReader = null;
			m_bAddingRecord = false;
			m_arStrErrors = new List<string>();
			m_arStrWarnings = new List<string>();
		}

		protected string m_strFieldTable;

		/// <summary>
		/// Chains through the four-argument constructor first, so m_olConnection is already set
		/// when the queries below run. Example: a field table of 12 rows gives a 12-slot buffer and
		/// 12 cached names taken from column 0. Any failure is rethrown as a new Exception that
		/// carries the archive type, rather than being queued.
		/// </summary>
		public BaseArchive(string strProfileID, int nArchiveType, string strFieldTable, OleDbConnection olConnection, bool photoSyncEnabled)
			: this(strProfileID, nArchiveType, olConnection, photoSyncEnabled)
		{
			m_strFieldTable = strFieldTable;

			// Create array for all field added to this record.  Should match number of fields in field table
			int nFieldCount = 0;
			try
			{
				OleDbCommand olComm = new OleDbCommand("Select count(*) from " + m_strFieldTable, m_olConnection);
				nFieldCount = (int)olComm.ExecuteScalar();
				m_arRecordData = new ArchiveDataField[nFieldCount];
				CleanRecordDataArray();

				// Keep names of all fields that may be stored in this archive table
				m_arFieldNames = new List<string>();
				olComm = new OleDbCommand("select * from " + m_strFieldTable, m_olConnection);
				OleDbDataReader olReader = olComm.ExecuteReader();
				try
				{
					while (olReader.Read())
					{
						m_arFieldNames.Add(olReader.GetString(0));
					}
				}
				finally
				{
					olReader.Close();
				}
			}
			catch (Exception e)
			{
				throw new Exception("Error creating Archvie type " + nArchiveType + ".  Exception - " + e.Message);
			}
		}

		/// <summary>
		/// Example: profile "7" and type 1 give table ArcID_7_ArcType_1 via
		/// DBTrans.MakeArchiveName. m_strFieldTable is not set here, so it stays null unless the
		/// field-table constructor assigns it.
		/// </summary>
		public BaseArchive(string strProfileID, int nArchiveType, OleDbConnection olConnection, bool photoSyncEnabled)
			: this()
		{
			m_nArchiveType = nArchiveType;

			// Create archive table name
			m_strTableName = DBTrans.MakeArchiveName(strProfileID, nArchiveType);

			m_strProfileID = strProfileID;
			m_olConnection = olConnection;
			m_olReader = null;
			m_bAddingRecord = false;
			this.photoSyncEnabled = photoSyncEnabled;
		}

		// Create Archive Table
		public virtual bool CreateTable()
		{
			// Builds one CREATE TABLE statement: RecordID AUTOINCREMENT first, then a column for
			// each field-table row, then ModifiedInfo. Returns false with a queued error if any
			// step throws.
			bool bRet = true;
			// Create table command
			string strCreateCommand = "Create table " + m_strTableName + " (RecordID AUTOINCREMENT, ";

			try
			{
				// Get info on fields from FieldsTable
				OleDbCommand olComm = new OleDbCommand("select * from " + m_strFieldTable, m_olConnection);
				OleDbDataReader olReader;
				olReader = olComm.ExecuteReader();

				while (olReader.Read())
				{
					int nFieldType;
					int nFieldLen = -1;

					// Field-table columns as read in this class: 0 name, 1 flags, 2 type, 3
					// display order, 4 string length.
					nFieldType = olReader.GetInt32(2);

					string strFieldName = olReader.GetString(0);

					// String add field
					if (nFieldType == DBConst.StringFld)
					{
						// Check to see if field len var has been set
						nFieldLen = olReader.GetInt32(4);
					}


					// String add field
					if (nFieldType == DBConst.StringFld)
					{
						// Example: length 100 gives TEXT(100); 256 or more gives MEMO. Rows whose
						// type is not string, date, time, bool or fixed-point get no column at
						// all.
						if (nFieldLen < 256)
						{
							strCreateCommand = strCreateCommand + strFieldName + " TEXT(" + nFieldLen + "), ";
						}
						else
						{
							// Too large for Access must use Memo - Unlimited length
							strCreateCommand = strCreateCommand + strFieldName + " MEMO, ";
						}
					}
					else if ((nFieldType == DBConst.DateFld) || (nFieldType == DBConst.TimeFld))
					{
						strCreateCommand = strCreateCommand + strFieldName + " DATETIME, ";
					}
					else if (nFieldType == DBConst.BoolFld)
					{
						strCreateCommand = strCreateCommand + strFieldName + " YESNO, ";
					}
					else if (nFieldType == DBConst.FixedPtFld)
					{
						strCreateCommand = strCreateCommand + strFieldName + " INTEGER, ";
					}
				}

				// Close reader for field table
				olReader.Close();

				// The trailing ", " left by the last field column is closed off by this final
				// column.
				strCreateCommand = strCreateCommand + "ModifiedInfo DATETIME)";

				olComm = new OleDbCommand(strCreateCommand, m_olConnection);
				olComm.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				m_arStrErrors.Add("Error geting creating table " + m_strTableName + ". - " + e.Message);
				bRet = false;
			}

			return bRet;

		}
		// Get Acrive Fields
		public bool GetFirstFieldInfo(out string strFieldDisplayName, out string strFieldID, out int nFieldType, out int nFieldFlags, out int nDisplayOrder)
		{
			// Outputs are preset to "" and -1 so the caller sees defined values when false comes
			// back. A new reader over the field table replaces any open reader, including a record
			// walk. The field ID returned is always the display name.
			bool bRet = false;

			strFieldDisplayName = "";
			strFieldID = "";
			nFieldType = -1;
			nFieldFlags = -1;
			nDisplayOrder = -1;

			try
			{
				// Query for all fields stored for this archive table
				m_olCommand = new OleDbCommand("Select * from " + m_strFieldTable, m_olConnection);
				if (m_olReader != null)
					ResetDataReader();
				m_olReader = m_olCommand.ExecuteReader();

				if (m_olReader.Read())
				{
					bRet = true;
					// Get field info from db
					strFieldDisplayName = m_olReader.GetString(0);
					strFieldID = strFieldDisplayName;
					nFieldType = m_olReader.GetInt32(2);
					nFieldFlags = m_olReader.GetInt32(1);
					nDisplayOrder = m_olReader.GetInt32(3);

					//If we aren't syncing photos and we encounter a photo field,
					//recursively call GetNextFieldInfo until we run out of records or find a valid field
					//This is currently necessary because not all APIs can handle skipping
					//fields in the middle of a sync
					if (!photoSyncEnabled)
					{
						if (nFieldFlags == attachmentFieldFlag || nFieldFlags == attachmentHashFieldFlag)
						{
							// A skipped attachment row is handed to GetNextFieldInfo, which
							// recurses once for each further consecutive attachment row.
							return GetNextFieldInfo(out strFieldDisplayName, out strFieldID, out nFieldType, out nFieldFlags, out nDisplayOrder);
						}
					}
				}
			}
			catch (Exception e)
			{
				m_arStrErrors.Add("Error getting first field info. - " + e.Message);
				bRet = false;
			}

			return bRet;

		}

		/// <summary>
		/// Requires a reader opened by GetFirstFieldInfo; with a null reader the call throws inside
		/// the try, queues an error and returns false.
		/// </summary>
		public bool GetNextFieldInfo(out string strFieldDisplayName, out string strFieldID, out int nFieldType, out int nFieldFlags, out int nDisplayOrder)
		{
			bool bRet = false;

			strFieldDisplayName = "";
			strFieldID = "";
			nFieldType = -1;
			nFieldFlags = -1;
			nDisplayOrder = -1;

			try
			{
				// Get Next field infor
				if (m_olReader.Read())
				{
					bRet = true;

					// Get field info from db
					strFieldDisplayName = m_olReader.GetString(0);
					strFieldID = strFieldDisplayName;
					nFieldType = m_olReader.GetInt32(2);
					nFieldFlags = m_olReader.GetInt32(1);
					nDisplayOrder = m_olReader.GetInt32(3);

					//If we aren't syncing photos and we encounter a photo field,
					//recursively call GetNextFieldInfo until we run out of records or find a valid field
					//This is currently necessary because not all APIs can handle skipping
					//fields in the middle of a sync
					if (!photoSyncEnabled)
					{
						if (nFieldFlags == attachmentFieldFlag || nFieldFlags == attachmentHashFieldFlag)
						{
							return GetNextFieldInfo(out strFieldDisplayName, out strFieldID, out nFieldType, out nFieldFlags, out nDisplayOrder);
						}
					}
				}
				else
				{
					// No more fileds
					ResetDataReader();
					// After the last row the reader is closed and cleared, so a further
					// GetNextFieldInfo call queues an error.
					bRet = false;
				}
			}
			catch (Exception e)
			{
				m_arStrErrors.Add("Error getting next field info. - " + e.Message);
				bRet = false;
			}

			return bRet;
		}

		void ResetDataReader()
		{
			m_olReader.Close();
			m_olReader = null;
		}

		// Get count of records stored in Archive
		public int GetRecordCount()
		{
			// Stays -1 when the query fails. The cast below needs count(*) to come back as an
			// Int32; otherwise the cast throws and the error is queued.
			int nRecCount = -1;
			try
			{
				// Query for record count
				OleDbCommand olComm = new OleDbCommand("Select count(*) from " + m_strTableName, m_olConnection);
				nRecCount = (int)olComm.ExecuteScalar();
			}
			catch (Exception e)
			{
				m_arStrErrors.Add("Error getting record count for " + m_strTableName + ". - " + e.Message);
			}

			return nRecCount;
		}

		// Move To is kind of procedural since we are treading data as records
		public bool MoveFirstRecord()
		{
			// Replaces whatever the shared reader was on, including a field walk. With no ORDER
			// BY, rows arrive in the provider's order.
			m_olCommand = new OleDbCommand("Select * from " + m_strTableName, m_olConnection);
			if (m_olReader != null)
				ResetDataReader();

			try
			{
				m_olReader = m_olCommand.ExecuteReader();

			}
			catch (Exception e)
			{
				m_arStrErrors.Add("Error in MoveFirstRecord in backup database. - " + e.Message);
				return false;
			}

			// On success this returns whether the table has at least one row. When ExecuteReader
			// fails, the error is queued and false is returned.
			return MoveNextRecord();
		}


		// Go to next record
		public bool MoveNextRecord()
		{
			// Needs a reader from MoveFirstRecord; this method has no try, so a null reader throws
			// to the caller. On false the reader is cleared, after which GetStringField returns ""
			// and the other getters queue errors.
			bool bRet = false;

			if (m_olReader.Read())
			{
				bRet = true;
			}
			else
			{
				ResetDataReader();
			}

			return bRet;
		}

		// Get Record identfier
		public string GetRecordID()
		{
			string strID = "";
			if (m_olReader != null)
			{
				try
				{
					// The current row's integer RecordID as decimal text, e.g. 42 becomes "42"; ""
					// when there is no reader or the read fails.
					strID = ((int)m_olReader["RecordID"]).ToString();
				}
				catch (Exception e)
				{
					m_arStrErrors.Add("Error getting record ID in backup database. - " + e.Message);
				}
			}
			return strID;
		}


		// Get modified info
		public string GetModifiedInfo()
		{
			string strModInfo = "";
			if (m_olReader != null)
			{
				try
				{
					// Produces a 14-character timestamp from the row's ModifiedInfo; "" when there
					// is no reader or the value is not a DateTime.
					strModInfo = ((DateTime)m_olReader["ModifiedInfo"]).ToString("yyyyMMddhhmmss");
				}
				catch (Exception e)
				{
					m_arStrErrors.Add("Error getting modified info in backup database. - " + e.Message);
				}
			}
			return strModInfo;
		}


		// Make specific record active
		public bool GoToRecord(string strRecordID)
		{
			// The ID text is bound to an Integer parameter, so text the provider cannot convert
			// fails inside the try and is queued. When no row matches, false is returned and the
			// reader stays open with no current row.
			bool bRet = false;

			if (m_olReader != null)
				ResetDataReader();

			try
			{
				m_olCommand = new OleDbCommand("select * from " + m_strTableName + " where RecordID = ?", m_olConnection);
				m_olCommand.Parameters.Add("@RecordID", OleDbType.Integer).Value = strRecordID;
				m_olReader = m_olCommand.ExecuteReader();

				if (m_olReader.Read())
				{
					bRet = true;
				}
			}
			catch (Exception e)
			{
				m_arStrErrors.Add("Error getting record " + strRecordID + " in backup database. - " + e.Message);
			}

			return bRet;
		}

		/// <summary>
		/// Resets the write index and marks every slot unused. Old data members are left in place,
		/// but UpdateRecord reads only slots below m_nCurArrayField.
		/// </summary>
		void CleanRecordDataArray()
		{
			m_nCurArrayField = 0;
			for (int i = 0; i < m_arRecordData.Length; i++)
			{
				m_arRecordData[i].nFieldType = -1;
			}
		}

		// Start adding new record
		public bool StartAddNewRecord()
		{
			// Must come before the Set*Field calls; without it UpdateRecord inserts nothing.
			m_bAddingRecord = true;

			CleanRecordDataArray();

			return true;
		}

		/// <summary>
		/// Each Set*Field call appends to the next slot in call order, with no check of the name
		/// until UpdateRecord. The buffer holds as many slots as the field table has rows, so one
		/// call too many throws IndexOutOfRangeException, which is not caught here. A name set
		/// twice occupies two slots.
		/// </summary>
		public bool SetStringField(string strFieldID, string strFieldData)
		{
			bool bRet = true;

			m_arRecordData[m_nCurArrayField].strFieldName = strFieldID;
			m_arRecordData[m_nCurArrayField].nFieldType = DBConst.StringFld;
			m_arRecordData[m_nCurArrayField].strFieldData = strFieldData;

			m_nCurArrayField++;

			return bRet;
		}

		public bool SetDateTimeField(string strFieldID, DateTime dtFieldData)
		{
			bool bRet = true;

			m_arRecordData[m_nCurArrayField].strFieldName = strFieldID;
			// Stored as DateTimeFld, which UpdateRecord binds as an OleDb Date.
			m_arRecordData[m_nCurArrayField].nFieldType = DBConst.DateTimeFld;
			m_arRecordData[m_nCurArrayField].dtFieldData = dtFieldData;

			m_nCurArrayField++;

			return bRet;

		}

		public bool SetNumberField(string strFieldID, int nFieldData)
		{
			bool bRet = true;

			m_arRecordData[m_nCurArrayField].strFieldName = strFieldID;
			m_arRecordData[m_nCurArrayField].nFieldType = DBConst.FixedPtFld;
			m_arRecordData[m_nCurArrayField].nFieldData = nFieldData;

			m_nCurArrayField++;

			return bRet;

		}

		public bool SetBoolField(string strFieldID, int bFieldData)
		{
			bool bRet = true;
			bool bDataToAdd = true;
			// Example: 0 stores false; 1 or -1 stores true.
			if (bFieldData == 0)
				bDataToAdd = false;

			m_arRecordData[m_nCurArrayField].strFieldName = strFieldID;
			m_arRecordData[m_nCurArrayField].nFieldType = DBConst.BoolFld;
			m_arRecordData[m_nCurArrayField].bFieldData = bDataToAdd;

			m_nCurArrayField++;

			return bRet;

		}

		/// <summary>
		/// Returns true with "" when there is no reader or the column is DBNull. An unknown column
		/// name or a non-string value throws, which is queued as an error with false returned.
		/// </summary>
		public bool GetStringField(string strFieldID, out string strFieldData)
		{
			bool bRet = false;
			strFieldData = "";
			try
			{
				if (m_olReader != null)
				{
					object fieldValue = m_olReader[strFieldID];
					if (fieldValue != DBNull.Value)
					{
						// We know from field listing that these guys are strings - not memos.
						strFieldData = ((string)m_olReader[strFieldID]);
					}
				}
				bRet = true;
			}
			catch (Exception e)
			{
				m_arStrErrors.Add("Error geting string field " + strFieldID + " in backup database. - " + e.Message);
			}

			return bRet;
		}

		/// <summary>
		/// DBNull and an InvalidCastException both return true with DateTime.MinValue and queue
		/// nothing. Other failures, such as a null reader or an unknown column, queue an error and
		/// return false.
		/// </summary>
		public bool GetDateTimeField(string strFieldID, out DateTime dtFieldData)
		{
			bool bRet = false;
			dtFieldData = DateTime.MinValue;
			try
			{
				object fieldValue = m_olReader[strFieldID];
				if (DBNull.Value.Equals(fieldValue))
				{
					bRet = true; // Don't want to skip fields, so allow placing empy field
				}
				else
				{
					dtFieldData = (DateTime)(fieldValue);
					bRet = true;
				}

			}
			catch (System.InvalidCastException)
			{
				// Type didn't cast, but we'll set to empty since don't know what went wrong
				bRet = true;
			}
			catch (Exception e)
			{
				m_arStrErrors.Add("Error geting date/time field " + strFieldID + " in backup database. - " + e.Message);
			}

			return bRet;
		}

		/// <summary>
		/// Returns 1 for true and 0 otherwise. There is no DBNull branch here: a null column fails
		/// the bool cast and is queued, returning false.
		/// </summary>
		public bool GetBoolField(string strFieldID, out int bFieldData)
		{
			bool bRet = false;
			bFieldData = 0;
			bool bData = false;
			try
			{
				bData = (bool)(m_olReader[strFieldID]);
				if (bData == true)
					bFieldData = 1;
				bRet = true;
			}
			catch (Exception e)
			{
				m_arStrErrors.Add("Error geting true/flase field " + strFieldID + " in backup database. - " + e.Message);
			}

			return bRet;
		}

		/// <summary>
		/// Any InvalidCastException, including one from a DBNull column, returns 0 with true and
		/// queues nothing; other failures queue an error and return false.
		/// </summary>
		public bool GetNumberField(string strFieldID, out int nFieldData)
		{
			bool bRet = false;
			nFieldData = 0;
			try
			{
				nFieldData = (int)(m_olReader[strFieldID]);
				bRet = true;
			}
			catch (System.InvalidCastException)
			{
				// Type didn't cast, but we'll set to empty since don't know what went wrong
				nFieldData = 0;
				return true; // Don't want to skip fields, so allow placing empy field
			}
			catch (Exception e)
			{
				m_arStrErrors.Add("Error geting numeric field " + strFieldID + " in backup database. - " + e.Message);
			}

			return bRet;
		}


		// Update record
		public bool UpdateRecord(out string strRecordID, out string strModifiedInfo)
		{
			// Only inserts. With no add pending it returns false, queues nothing and leaves the ID
			// "" and the modified info "NA"; strModifiedInfo also stays "NA" after a successful
			// insert.
			bool bRetVal = false;
			strModifiedInfo = "NA";
			strRecordID = "";
			string strQuery = "";
			// Update record
			if (m_bAddingRecord)
			{
				// Add new record
				try
				{
					// Build query to add
					strQuery = "insert into " + m_strTableName + " (";

					// Every buffered name is checked against the cached field names, ignoring
					// case, before any SQL runs; the first unknown name aborts the whole insert.
					// Names go into the SQL text, while values go in as parameters.
					for (int i = 0; i < m_nCurArrayField; i++)
					{
						if (!IsArchiveField(m_arRecordData[i].strFieldName))
						{
							throw new Exception("Unknown field " + m_arRecordData[i].strFieldName);
						}
						strQuery = strQuery + m_arRecordData[i].strFieldName + ", ";
					}

					strQuery = strQuery + "ModifiedInfo ) values (";

					OleDbCommand olComm = new OleDbCommand();
					olComm.Connection = m_olConnection;

					// OleDb binds ? placeholders by position, so the parameters must be added in
					// column order; both loops walk the same indexes. Example: Name (string) then
					// Age (number) gives "insert into T (Name, Age, ModifiedInfo ) values (?, ?,
					// ?)" bound to @p0, @p1 and @ModifiedInfo.
					for (int i = 0; i < m_nCurArrayField; i++)
					{
						string strParamName = "@p" + i;
						switch (m_arRecordData[i].nFieldType)
						{
							case DBConst.StringFld:
								strQuery = strQuery + "?, ";
								// A null string is bound as DBNull, so the column is stored empty.
								olComm.Parameters.AddWithValue(strParamName, (object)m_arRecordData[i].strFieldData ?? DBNull.Value);
								break;

							case DBConst.DateFld:
							case DBConst.TimeFld:
							case DBConst.DateTimeFld:
								strQuery = strQuery + "?, ";
								olComm.Parameters.Add(strParamName, OleDbType.Date).Value = m_arRecordData[i].dtFieldData;
								break;

							case DBConst.BoolFld:
								strQuery = strQuery + "?, ";
								olComm.Parameters.Add(strParamName, OleDbType.Boolean).Value = m_arRecordData[i].bFieldData;
								break;

							case DBConst.FixedPtFld:
								strQuery = strQuery + "?, ";
								olComm.Parameters.Add(strParamName, OleDbType.Integer).Value = m_arRecordData[i].nFieldData;
								break;
						}
					}

					strQuery = strQuery + "?)";
					// Every inserted row is stamped with the local time of the insert.
					olComm.Parameters.Add("@ModifiedInfo", OleDbType.Date).Value = DateTime.Now;

					olComm.CommandText = strQuery;
					olComm.ExecuteNonQuery();

					// The add flag is cleared only after the insert succeeds. After a failure it
					// stays set and the buffer is kept, so another UpdateRecord call retries the
					// same values.
					m_bAddingRecord = false;
					// @@IDENTITY returns the last autoincrement value produced on this connection,
					// which is the new row's RecordID.
					olComm = new OleDbCommand("select @@IDENTITY", m_olConnection);
					int nRecID = (int)(olComm.ExecuteScalar());
					strRecordID = nRecID.ToString();
					bRetVal = true;
				}
				catch (Exception e)
				{
					m_arStrErrors.Add("Error updating record in backup database. - " + e.Message);
				}
			}
			return bRetVal;
		}

		/// <summary>
		/// A linear search ignoring case; a null name, or no cached list, always gives false.
		/// </summary>
		private bool IsArchiveField(string strFieldName)
		{
			if (m_arFieldNames == null || strFieldName == null)
				return false;
			foreach (string strName in m_arFieldNames)
			{
				if (string.Equals(strName, strFieldName, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		// Delete Record
		public bool DeleteRecord(string strRecordID)
		{
			// Returns true even when no row has that ID; only an exception gives false.
			bool bRetVal = false;
			try
			{
				OleDbCommand olComm = new OleDbCommand("Delete from " + m_strTableName + " where RecordID = ?", m_olConnection);
				olComm.Parameters.Add("@RecordID", OleDbType.Integer).Value = strRecordID;
				olComm.ExecuteNonQuery();
				bRetVal = true;
			}
			catch (Exception e)
			{
				m_arStrErrors.Add("Error Deleting record " + strRecordID + " from backup database.  - " + e.Message);
			}

			return bRetVal;

		}

		// Delete All records in table
		public bool DeleteAllRecords()
		{
			// Empties the archive table but keeps the table itself.
			bool bRetVal = false;
			try
			{
				OleDbCommand olComm = new OleDbCommand("Delete from " + m_strTableName, m_olConnection);
				olComm.ExecuteNonQuery();
				bRetVal = true;
			}
			catch (Exception e)
			{
				m_arStrErrors.Add("Error Deleting all records from backup database.  - " + e.Message);
			}

			return bRetVal;

		}


		// On Error get error
		public string GetError()
		{
			// Messages are returned first in, first out, and each call removes one. An empty queue
			// throws, so callers should ask only after a failure result.
			string strRetVal = "";

			if (m_arStrErrors.Count > 0)
			{
				strRetVal = m_arStrErrors[0];
				m_arStrErrors.RemoveAt(0);
			}
			else
			{
				throw new Exception("No Error");
			}
			return strRetVal;
		}

		// On Error get error
		public string GetWarning()
		{
			// m_arStrWarnings is private and this class never adds to it, so this call always
			// throws "No Warning".
			string strRetVal = "";

			if (m_arStrWarnings.Count > 0)
			{
				strRetVal = m_arStrWarnings[0];
				m_arStrWarnings.RemoveAt(0);
			}
			else
			{
				throw new Exception("No Warning");
			}
			return strRetVal;
		}

		/// <summary>
		/// Number of filled buffer slots, which is also the index the next Set*Field call writes.
		/// </summary>
		int m_nCurArrayField;
		List<string> m_arStrErrors;
		List<string> m_arStrWarnings;

		private OleDbCommand m_olCommand;
		/// <summary>
		/// The single reader shared by the field walk, the record walk and GoToRecord; the
		/// Get*Field and GetRecordID calls read its current row.
		/// </summary>
		private OleDbDataReader m_olReader;
		private bool m_bAddingRecord;
		private ArchiveDataField[] m_arRecordData;
		/// <summary>
		/// Null when the archive was built without a field table, in which case IsArchiveField
		/// rejects every name.
		/// </summary>
		private List<string> m_arFieldNames;

		private bool photoSyncEnabled;
	}//CLASS

}
