/*
 * Owns the OleDb connection to a per-user Jet backup database and hands out one archive object per
 * profile and data type. Initialize reads a migrate flag from the host's preferences, copies the
 * template database into the user folder unless a copy is already there, and opens the connection.
 * CreateArchive then maps the profile GUID to a numeric ProfileID in Profiles, builds the archive
 * subclass for the type and, on first use, creates its table and records it in Archives. The
 * subclasses here only bind BaseArchive to a field table. Initialize must run before
 * CreateArchive, and Unintialize closes the connection and releases the host object.
 */
using System;
using iAnywhere.SyncApi.Translators.Backup;
using System.Data.OleDb;

using NorriRix;


namespace iAnywhere.SyncApi.Translators.Backup
{
	// Contact Archive class
	[System.Runtime.InteropServices.Guid("70C1677E-ACC6-4af3-8741-2205B1A9BB71")]
	public class ContactArchive : BaseArchive, IContactArchive
	{

		/// <summary>
		/// Only contacts pass photoSyncEnabled through; every other archive passes false, so
		/// attachment-flagged fields are always skipped in its field walk.
		/// </summary>
		public ContactArchive(string strProfileID, int nArchiveType, OleDbConnection olConnection, bool photoSyncEnabled)
			: base(strProfileID, nArchiveType, "ContactFields", olConnection, photoSyncEnabled)
		{
		}
	};

	// Calendar Archive class
	[System.Runtime.InteropServices.Guid("0B6CCE66-5722-4594-A58F-2BEB2BAC838F")]
	class CalendarArchive : BaseArchive, ICalendarArchive
	{
		public CalendarArchive(string strProfileID, int nArchiveType, OleDbConnection olConnection)
			: base(strProfileID, nArchiveType, "CalendarFields", olConnection, false)
		{
		}
	};

	//Email Archive class
	[System.Runtime.InteropServices.Guid("6E1E4D56-F742-493e-8746-EA9D7C54B1EE")]
	class EmailArchive : BaseArchive, IEmailArchive
	{
		public EmailArchive(string strProfileID, int nArchiveType, OleDbConnection olConnection)
			: base(strProfileID, nArchiveType, "EmailFields", olConnection, false)
		{
		}
	};

	//Tasks Archive class
	[System.Runtime.InteropServices.Guid("9EB690C2-93A2-43f1-AD80-2C9A63AEB9DF")]
	class TasksArchive : BaseArchive, ITasksArchive
	{
		public TasksArchive(string strProfileID, int nArchiveType, OleDbConnection olConnection)
			: base(strProfileID, nArchiveType, "TasksFields", olConnection, false)
		{
		}
	};

	//Notes Archive class
	[System.Runtime.InteropServices.Guid("C6AFED9E-1CDC-416d-879C-B9AA5A756F5C")]
	class NotesArchive : BaseArchive, INotesArchive
	{
		public NotesArchive(string strProfileID, int nArchiveType, OleDbConnection olConnection)
			: base(strProfileID, nArchiveType, "NotesFields", olConnection, false)
		{
		}
	};

	// DBConst
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DBConst
	{
		/*      Supported STANDARD application types      */
		public const int APP_TYPE_CONTACT = 1;
		/// <summary>
		/// These type codes choose the subclass in InitializeArchive and form the ArcType part of
		/// the table name.
		/// </summary>
		public const int APP_TYPE_APPOINTMENT = 2;
		public const int APP_TYPE_TODO = 3;
		public const int APP_TYPE_MAIL = 20;
		public const int APP_TYPE_NOTEPAD = 23;

		/// <summary>
		/// Field type codes as stored in column 2 of each field table and in
		/// ArchiveDataField.nFieldType. CreateTable makes columns only for fixed-point, bool,
		/// string, date and time.
		/// </summary>
		public const int NotUsed = -1;
		public const int FixedPtFld = 1;
		public const int FloatPtFld = 2;
		public const int BoolFld = 3;
		public const int StringFld = 4;
		public const int DateFld = 5;
		public const int TimeFld = 6;
		public const int DateTimeFld = 7;
		public const int TimeSpanFld = 8;
		public const int BinaryFld = 9;

		public const double NoDate = 1.7e308;

		/// <summary>
		/// When migrate is on, every GUID maps to this ProfileID, so all profiles share one set of
		/// tables, e.g. ArcID_10000_ArcType_1 for contacts.
		/// </summary>
		public const int MigrateDataProfileID = 10000;
		public const int logLevelFull = 2;

	} //DBConst

	[System.Runtime.InteropServices.Guid("CDF7C1D4-FA17-41b2-818F-8627282566C4")]
	public interface IDBTrans
	{
		string ArchiveID { set; }
		// DLL Initialize
		bool Initialize([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]string strUserDataPath,
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]string strBaseDataPath,
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)]object iSync3);
		// Create Archive
		BaseArchive CreateArchive(string strProfileGUID, int nArchiveType, bool photoSyncEnabled);
		void Unintialize();
	}

	// Main DBTrans class
	[System.Runtime.InteropServices.Guid("86ACF9DA-2F6B-4336-AB4F-FA4A5A900D70")]
	public class DBTrans : IDBTrans
	{
		// Constructor
		public DBTrans()
		{
			m_strArchiveID = "";
			m_strUserDataPath = "";
			m_strBaseDataPath = "";
			m_MigrateData = false;
			xcpcSync3 = null;
		}

		// DLL Initialize
		public bool Initialize([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]string strBaseDataPath,
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]string strUserDataPath,
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)]object iSync3)
		{
			// The first argument is stored as the base path and the second as the user path.
			bool bRetVal = true;
			m_strBaseDataPath = strBaseDataPath;
			m_strUserDataPath = strUserDataPath;

			//Added for migration support;
			/* 
			 * Migrate/Backup Options
			 */
			try
			{
				m_MigrateData = false;
				// A failed cast or preference read is swallowed below. m_MigrateData then stays
				// false, and xcpcSync3 stays null if the cast itself failed, which makes Log do
				// nothing.
				xcpcSync3 = (NorriRix.XCPCSync3)iSync3;
				Log("DBTrans Initialize PreferencesManager.");
				IRPreferencesManager iPrefManager = xcpcSync3.PreferencesManager;
				if (iPrefManager != null)
				{
					Log("DBTrans PreferencesManager is not null - Check Migrate Data Value.");
					object VT;
					// VT starts as boxed false so the lookup has a default; the cast back needs
					// the returned value to be a bool.
					VT = m_MigrateData;
					iPrefManager.GetTransElementValue("SyncConnect", "/Settings/MigrateData", ref VT);
					m_MigrateData = (bool)VT;
					if (m_MigrateData == true)
					{
						Log("DBTrans PreferencesManager is not null - Migrate Data Value = TRUE.");
					}
					else
					{
						Log("DBTrans PreferencesManager is not null - Migrate Data Value = FALSE.");
					}
					Log("DBTrans PreferencesManager is not null - Finished checking migrate data value.");
				}
				Log("DBTrans PreferencesManager is initialized.");
			}
			catch (Exception)
			{
				// bad.
			}

			string strBaseDB;
			// The paths are joined directly to the file name, so each must already end with a
			// separator.
			strBaseDB = m_strBaseDataPath + @"SyncBackup.mdb";
			string strUserDB;
			strUserDB = m_strUserDataPath + @"SyncBackup.mdb";

			// Copying with overwrite off keeps an existing user database. Every IOException, not
			// only an existing file, is ignored here, and the open below then reports any real
			// problem.
			try
			{
				// Copy template file for each time
				System.IO.File.Copy(strBaseDB, strUserDB, false);
			}
			catch (System.IO.IOException)
			{
				//File alrady exists just use it
				//can ignore this error
			}

			// A failed open is logged and returns false, but the unopened connection object is
			// kept.
			m_dbConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + strUserDB + ";User Id=admin;Password=;");
			try
			{
				m_dbConnection.Open();
			}
			catch (OleDbException e)
			{
				Log("DBTrans::Initialize - Error opening OleDB connection.  Connecting to DB at - " + m_strUserDataPath + " - Exception - " + e.Message);
				bRetVal = false;
			}

			Log("DBTrans Initialized");
			return bRetVal;
		}

		// DLL Unintailize
		public void Unintialize()
		{
			// Needs Initialize to have run, because m_dbConnection is null before that.
			m_dbConnection.Close();
			Log("DBTrans Uninitialized");
			System.Runtime.InteropServices.Marshal.ReleaseComObject(xcpcSync3);
		}

		public string ArchiveID
		{
			set
			{
				m_strArchiveID = value;
			}
		}

		// Create Archive - Opens Archive if it already exists
		public BaseArchive CreateArchive(string strProfileGUID, int nArchiveType, bool photoSyncEnabled)
		{
			int nProfileID = -1;
			OleDbCommand olComm;


			BaseArchive arBase = null;
			Log("DBTrans CreateArchive");

			try
			{
				// With migrate on, the GUID is not looked up at all and the shared migrate
				// ProfileID is used.
				if (m_MigrateData == true)
				{
					nProfileID = DBConst.MigrateDataProfileID;
				}
				else
				{
					nProfileID = GetProfileID(strProfileGUID);
				}

				// An unknown GUID gets a new Profiles row and is then looked up again; if that
				// second lookup still gives -1, the check below returns null.
				if (nProfileID == -1)
				{
					// Create new entry
					olComm = new OleDbCommand("Insert Into Profiles (ProfileGUID) Values (?)", m_dbConnection);
					olComm.Parameters.AddWithValue("@ProfileGUID", strProfileGUID ?? "");
					olComm.ExecuteNonQuery();

					// Get pofile ID
					nProfileID = GetProfileID(strProfileGUID);
				}

				// The numeric ID is passed as text and becomes part of the archive table name.
				arBase = InitializeArchive(nProfileID.ToString(), nArchiveType, photoSyncEnabled);

			}
			catch (Exception e)
			{
				Log("DBTrans::CreateArchive - Error creating Archive type - " + nArchiveType + ". - Exception - " + e.Message);
				arBase = null;
			}

			// Nulls the result even when no exception occurred.
			if (nProfileID == -1)
			{
				arBase = null;
			}

			return arBase;
		}

		/// <summary>
		/// Writes at the full log level through the host's IRXCPCSync3Log interface. It does
		/// nothing before a successful Initialize, and any logging failure is swallowed.
		/// </summary>
		internal void Log(string message)
		{
			if (xcpcSync3 != null)
			{
				try
				{
					IRXCPCSync3Log ilog = (IRXCPCSync3Log)xcpcSync3;
					ilog.Log(DBConst.logLevelFull, message);
				}
				catch (Exception)
				{
					// Not much we can do here.
					// Probably our coverage logging failed.
				}
			}
		}

		// Create specific Archive
		private BaseArchive InitializeArchive(string strProfileID, int nArchiveType, bool photoSyncEnabled)
		{
			Log("DBTrans InitializeArchive");
			// Check to see if we have it in the archive
			OleDbCommand olComm = new OleDbCommand("select * from Archives where ProfileID = " + strProfileID + " and ArchiveType = " + nArchiveType + "", m_dbConnection);
			// Only whether an Archives row exists for this ProfileID and ArchiveType pair matters;
			// it decides whether the table must still be created.
			bool bFound = false;
			OleDbDataReader olReader = olComm.ExecuteReader();
			// Only the existence of a row matters. The reader is closed right after the check.
			if (olReader.Read())
			{
				bFound = true;
			}
			olReader.Close();

			BaseArchive arBase = null;

			// Create archive class as appropriate for type of archive
			switch (nArchiveType)
			{
				// Each branch also keeps the new archive in a per-type field, replacing the
				// earlier one. An unlisted type falls to the default branch and reuses the last
				// contact archive, which is null if none has been made yet.
				case DBConst.APP_TYPE_CONTACT:
					m_arContractArchive = CreateContactArchive(strProfileID, nArchiveType, photoSyncEnabled);
					arBase = m_arContractArchive;
					break;
				case DBConst.APP_TYPE_APPOINTMENT:
					m_arCalendarArchive = CreateCalendarArchive(strProfileID, nArchiveType);
					arBase = m_arCalendarArchive;
					break;
				case DBConst.APP_TYPE_TODO:
					m_arTasksArchive = CreateTasksArchive(strProfileID, nArchiveType);
					arBase = m_arTasksArchive;
					break;
				case DBConst.APP_TYPE_MAIL:
					m_arEmailArchive = CreateEmailArchive(strProfileID, nArchiveType);
					arBase = m_arEmailArchive;
					break;
				case DBConst.APP_TYPE_NOTEPAD:
					m_arNotesArchive = CreateNotesArchive(strProfileID, nArchiveType);
					arBase = m_arNotesArchive;
					break;
				default:
					arBase = m_arContractArchive;
					break;
			}

			// The table is created only when no Archives row exists, and the Archives row is
			// inserted only after CreateTable succeeds; if CreateTable fails, null is returned.
			if (bFound == false)
			{
				// Need to create new archive
				if (arBase.CreateTable())
				{
					// Add to Archives table
					olComm = new OleDbCommand("insert into Archives (ProfileId, ArchiveType) values ('" + strProfileID + "', " + nArchiveType + ")", m_dbConnection);
					olComm.ExecuteNonQuery();
				}
				else
				{
					arBase = null;
				}
			}

			return arBase;
		}

		//Contact Archive
		private ContactArchive CreateContactArchive(string strProfileID, int nArchiveType, bool photoSyncEnabled)
		{
			return new ContactArchive(strProfileID, nArchiveType, m_dbConnection, photoSyncEnabled);
		}
		//Calendar Archive
		private CalendarArchive CreateCalendarArchive(string strProfileID, int nArchiveType)
		{
			return new CalendarArchive(strProfileID, nArchiveType, m_dbConnection);
		}
		//Tasks Archive
		private TasksArchive CreateTasksArchive(string strProfileID, int nArchiveType)
		{
			return new TasksArchive(strProfileID, nArchiveType, m_dbConnection);
		}
		//Email Archive
		private EmailArchive CreateEmailArchive(string strProfileID, int nArchiveType)
		{
			return new EmailArchive(strProfileID, nArchiveType, m_dbConnection);
		}
		//Notes Archive
		private NotesArchive CreateNotesArchive(string strProfileID, int nArchiveType)
		{
			return new NotesArchive(strProfileID, nArchiveType, m_dbConnection);
		}

		//Helper functions
		public static string MakeArchiveName(string strProfileID, int nArchiveType)
		{
			// Example: profile "3" and type 20 give ArcID_3_ArcType_20.
			return "ArcID_" + strProfileID + "_ArcType_" + nArchiveType;
		}

		// Get Profile ID
		private int GetProfileID(string strProfileGUID)
		{
			// Takes column 0 of the first matching Profiles row, or -1 when none matches; a null
			// GUID is matched as "".
			int nProfileID = -1;
			OleDbCommand olComm = new OleDbCommand("select * from Profiles where ProfileGUID = ?", m_dbConnection);
			olComm.Parameters.AddWithValue("@ProfileGUID", strProfileGUID ?? "");
			OleDbDataReader olReader = olComm.ExecuteReader();
			if (olReader.Read())
			{
				nProfileID = olReader.GetInt32(0);
			}

			olReader.Close();

			return nProfileID;
		}

		OleDbConnection m_dbConnection;
		string m_strArchiveID;
		string m_strUserDataPath;
		string m_strBaseDataPath;
		bool m_MigrateData; // contain the actual migrate/backup flag.

		ContactArchive m_arContractArchive;
		CalendarArchive m_arCalendarArchive;
		TasksArchive m_arTasksArchive;
		EmailArchive m_arEmailArchive;
		NotesArchive m_arNotesArchive;

		private XCPCSync3 xcpcSync3;

	} // Class
}
