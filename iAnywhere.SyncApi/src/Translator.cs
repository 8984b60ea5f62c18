using System;
using System.Collections.Generic;
using Microsoft.Win32;
using NorriRix;

namespace iAnywhere.SyncApi
{
	/// <summary>
	/// Sync Translator Class
	/// </summary>
	/// <remarks>Because we are marking this class as ComVisible for interop purposes,
	/// we must explicitly state the class does not support IDispatch.  If the class
	/// does not support IDispatch, you must implicitly State the ClassInterface.</remarks>
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(ITranslator))]
	public class Translator : ITranslator
	{
		public IRSyncEngine2 SE
		{
			get { return m_pSyncEngine; }
		}

		public string RegPath
		{
			get { return m_sRegPath; }
		}

		List<TranslatorApp> m_lApps;
		int m_nAttribute;
		int m_nID;
		int m_nType;
		IRSyncEngine2 m_pSyncEngine;
		string m_sDescription;
		string m_sRegPath;
		string m_sTransDisplayName;
		string m_sTransName;
		string m_sTransShortName;

		/// <summary>
		/// Default construction for when we need to create an empty translator object.
		/// </summary>
		internal Translator()
		{
			m_sTransName = "";
			m_sTransDisplayName = "";
			m_sTransShortName = "";
			m_sDescription = "";
			m_nType = 0;
			m_nAttribute = 0;
			m_nID = -1;
			m_lApps = new List<TranslatorApp>();
			m_sRegPath = "";
			m_pSyncEngine = null;
		}

		internal Translator(IRTranslator pTrans, string sRegXCPCSync, IRSyncEngine2 pSyncEngine)
		{
			// Copies every value out of the native translator so the object can still be used
			// after the native one is released; only the sync engine reference is kept.
			m_sTransName = pTrans.Name;
			m_sTransDisplayName = pTrans.DisplayName;
			m_sTransShortName = pTrans.ShortName;
			m_sDescription = pTrans.Description;
			m_nType = pTrans.Type;
			m_nAttribute = pTrans.Attribute;
			m_nID = pTrans.Id;

			m_lApps = new List<TranslatorApp>();
			// The Applications collection is cast and read again for every pass of the loop.
			for (int i = 0; i < ((IRTransApps)pTrans.Applications).Count; i++)
			{
				m_lApps.Add(new TranslatorApp((IRTransApp)((IRTransApps)pTrans.Applications)[i]));
			}

			// The registry path is built as the given root, then "Translators", then the
			// translator name; SupportsPhotoSync reads from it.
			m_sRegPath = sRegXCPCSync + "\\Translators\\" + m_sTransName;
			m_pSyncEngine = pSyncEngine;
		}

		internal Translator(Translator pTrans, List<TranslatorApp> TransApps)
		{
			// Create some member variables
			m_sTransName = pTrans.GetName();
			m_sTransDisplayName = pTrans.GetDisplayName();
			m_sTransShortName = pTrans.GetShortName();
			m_sDescription = pTrans.GetDescription();
			m_nType = pTrans.GetTranType();
			m_nAttribute = pTrans.GetTransAttribute();
			m_nID = pTrans.GetID();

			// Create the list of apps under this translator
			m_lApps = new List<TranslatorApp>();
			for (int i = 0; i < TransApps.Count; i++)
			{
				TranslatorApp ta = TransApps[i];
				// Each app is copied, so later changes to the given list do not reach this
				// translator.
				m_lApps.Add(new TranslatorApp(ta));
			}

			m_sRegPath = pTrans.RegPath;
			// An object built by the default constructor has a null engine, and copies of it keep
			// that null; the record methods below will then throw.
			m_pSyncEngine = pTrans.SE; // might be null
		}

		/// <summary>
		/// Returns the display name of the translator.
		/// </summary>
		public override string ToString()
		{
			return m_sTransDisplayName;
		}

		/// <summary>
		/// Gets the friendly name. This is the same item that can be accessed from the display name.
		/// </summary>
		public string GetShortName()
		{
			return m_sTransShortName;
		}

		/// <summary>
		/// Gets the translators description information
		/// </summary>
		public string GetDescription()
		{
			return m_sDescription;
		}

		/// <summary>
        /// Returns if this is a handheld device type translator type based on its attributes.
		/// </summary>
		public bool IsDeviceTranslator()
		{
			// All bits of the flag must be set; other attribute bits do not matter.
			return (GetTransAttribute() & (int)rsTransAttribute.rsRemoteTrans) ==
				(int)rsTransAttribute.rsRemoteTrans;
		}

		/// <summary>
		/// Gets the Translator DisplayName data
		/// </summary>
		public string GetDisplayName()
		{
			return m_sTransDisplayName;
		}

		/// <summary>
		/// Gets the Translator Name data
		/// </summary>
		public string GetName()
		{
			return m_sTransName;
		}

		/// <summary>
		/// Gets the Translator ID data
		/// </summary>
		/// <returns>
		/// This value is only valid for the current instance of this translator. 
		/// Should be accessed, not persisted.
		/// </returns>
		public int GetID()
		{
			return m_nID;
		}

		/// <summary>
		/// Gets the Translator Type data
		/// </summary>
		public int GetTranType()
		{
			return m_nType;
		}

		/// <summary>
		/// Returns a 32 bit long containing the attributes of this translator.
		/// </summary>
		public int GetTransAttribute()
		{
			return m_nAttribute;
		}

		/// <summary>
		/// Does this translator support Photo Sync?
		/// </summary>
		public bool SupportsPhotoSync()
		{
			bool rv = false;
			int nSupportScheduled = 0;

			try
			{
				// Reads the key under HKEY_LOCAL_MACHINE. A missing key, a missing PLEnabled value
				// or a value that is not an int all end up as 0, which means no support.
				RegistryKey rk = Registry.LocalMachine.OpenSubKey(m_sRegPath);
				if (rk != null)
				{
					nSupportScheduled = (int)rk.GetValue("PLEnabled");
				}
			}
			catch (Exception)
			{
				nSupportScheduled = 0;
			}

			// Any positive value counts as enabled; zero or a negative value does not.
			if (nSupportScheduled > 0)
				rv = true;

			return rv;
		}

		/// <summary>
		/// Gets a single TranslatorApp element from its app type in the TranslatorApp vector.
		/// </summary>
		/// <param name="syncAppType">App Type value (Bookmarks = 1, Calendar = 2, ...</param>
		/// <returns>App</returns>
		public TranslatorApp GetApp(SyncAppType syncAppType)
		{
			// Variables
			TranslatorApp tReturn = null;

			// Begin
			for (int x = 0; x < m_lApps.Count; x++)
			{
				// Returns the first match, so when two apps share a type the later one is never
				// returned here.
				if (m_lApps[x].GetAppType() == syncAppType)
				{
					tReturn = m_lApps[x];
					break;
				}
			}

			// Return
			return tReturn;
		}

		/// <summary>
		/// Returns the TranslatorApp vector
		/// </summary>
		public object GetApps()
		{
			// Variables
			List<TranslatorApp> lReturn = new List<TranslatorApp>();

			// Fill the List
			for (int x = 0; x < m_lApps.Count; x++)
			{
				lReturn.Add(m_lApps[x]);
			}

			// Return the List
			return lReturn;
		}

		/// <summary>
		/// Gets a single TranslatorApp element from its ID in the TranslatorApp list.
		/// </summary>
		/// <param name="nAppId">Unique TranslatorApp identifier</param>
		public TranslatorApp GetAppFromId(int nAppId)
		{
			// Variables
			TranslatorApp tReturn = null;

			// Begin
			for (int x = 0; x < m_lApps.Count; x++)
			{
				if (m_lApps[x].GetAppID() == nAppId)
				{
					tReturn = m_lApps[x];
					break;
				}
			}

			// Return
			return tReturn;
		}

		/// <summary>
		/// Gets the TranslatorApp vector Size
		/// </summary>
		public int GetAppCount()
		{
			return m_lApps.Count;
		}

		public bool IsAppSupported(SyncAppType syncAppType)
		{
			bool bResult = false;
			TranslatorApp app = GetApp(syncAppType);
			if (app != null)
			{
				bResult = true;
			}
			return bResult;
		}

		/// <summary>
		/// Return which AppTypes are supported by this Translator.
		/// </summary>
		public SyncAppType[] GetSupportedSyncAppTypes()
		{
			List<SyncAppType> list = new List<SyncAppType>();

			// Tests every named SyncAppType, including NoType, Sync_600 and Sync_3X, so any of
			// these can be reported when an app carries that type.
			SyncAppType[] enumList = (SyncAppType[])Enum.GetValues(typeof(SyncAppType));
			foreach (SyncAppType syncAppType in enumList)
			{
				TranslatorApp app = this.GetApp(syncAppType);
				if (app != null)
				{
					list.Add(syncAppType);
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Gets the unique IDs from the application data.
		/// </summary>
		public object GetApplicationRecordIDs(int nAppType)
		{
			object[] outIDs = null;
			List<string> sIDs = null;

			try
			{
				// The engine fills outIDs by reference; if it leaves it null the method returns
				// null rather than an empty list. Each element is cast to string, so an element of
				// another type throws.
				m_pSyncEngine.GetRecordIDsFromTrans(m_nID, nAppType, ref outIDs);
				if (outIDs != null)
				{
					sIDs = new List<string>();
					for (int i = 0; i < outIDs.GetLength(0); i++)
					{
						string sID = (string)outIDs.GetValue(i);
						sIDs.Add(sID);
					}
				}
			}
			catch
			{
				throw;
			}

			return sIDs;
		}

		/// <summary>
		/// Gets the number of unique IDs in the application data.
		/// </summary>
		public int GetApplicationRecordIdCount(int nAppType)
		{
			List<string> sIDs = null;
			// Fetches the whole ID list from the engine on every call.
			sIDs = (List<string>)GetApplicationRecordIDs(nAppType);
			if (sIDs != null) return sIDs.Count;
			return 0;
		}

		/// <summary>
		/// Gets the unique ID in the application data at a certain index.
		/// </summary>
		public string GetApplicationRecordIdAt(int nAppType, int index)
		{
			string sResult = "";
			List<string> sIDs = null;
			// Gets the full list again for each index, so walking all n IDs this way makes n+1
			// engine calls counting the count call. An index out of range gives an empty string.
			sIDs = (List<string>)GetApplicationRecordIDs(nAppType);
			if (sIDs != null && index >= 0 && index < sIDs.Count)
			{
				sResult = sIDs[index];
			}
			return sResult;
		}

		/// <summary>
		/// Gets the application record associated with the supplied ID.
		/// </summary>
		public string GetApplicationRecord(int nAppType, string sRecordID)
		{
			try
			{
				return m_pSyncEngine.GetRecordFromTrans(this.m_nID, nAppType, sRecordID);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Adds an application record to the application.
		/// </summary>
		public string AddApplicationRecord(int nAppType, string sRecord)
		{
			try
			{
				return m_pSyncEngine.AddRecordToTrans(this.m_nID, nAppType, sRecord);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Deletes the application record identified by the supplied ID.
		/// </summary>
		public void DeleteApplicationRecord(int nAppType, string sRecordId)
		{
			try
			{
				m_pSyncEngine.DeleteRecordFromTrans(this.m_nID, nAppType, sRecordId);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Updates the application record identified by the supplied ID.
		/// </summary>
		public void UpdateApplicationRecord(int nAppType, string sRecordId, string sRecord)
		{
			try
			{
				m_pSyncEngine.UpdateRecordToTrans(this.m_nID, nAppType, sRecordId, sRecord);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Flags that identify translator standard attributes.
		/// </summary>
		[System.Runtime.InteropServices.ComVisible(false)]
		public enum rsTransAttribute
		{
			rsPreInstalledTrans = 1, // This is a pre-installed translator
			rsAddOnTrans = 2, // This is an add on translator
			rsLocalTrans = 4, // This translator has turned on local only via settings
			rsRemoteTrans = 8, // This translator has turned on remote only via settings
			rsTransHasSettings = 16, // This translator has a settings dialog
			rsTransSuppEnum = 32, // This translator can enumerate instances like Symbian mobile phones and ASX
			rsTransSupportScheduledSync = 64, // This translator can be used for scheduled sync
			rsTransSupportBackupTrans = 128, // This translator can be used for backup
			rsTransNoSupportRandomRecordAccess = 256, // This translator does not support random record access
			rsTransNoFilterSupport = 512, // This translator does not support notification filters
			rsTransEventTodoShareDatastore = 1024, // mobile sync translators that rely on outlook for their calendar and todo datastores
			rsTransLoadsByProxy = 4096,	// Translator's can be loaded by proxy - that is we can coordinate their load/unload with the UI process ASvnc
		}
	}

#if SYNCAPI_OTHER_BUILD // SyncAppType stands three times; the one in iSyncObject.cs (ids 1,2,3,20,23) is built
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum SyncAppType
	{
		NoType = 0,
		Bookmarks = 1,
		Calendar = 2,
		ContactsCombined = 3,
		ContactsBusiness = 4,
		ContactsPersonal = 5,
		ContactsWork = 6,
		ContactsOther = 7,
		Favorites = 8,
		InternetMessages = 9,
		MessagesAll = 10,
		MessagesMobilePhone = 11,
		MessagesInbox = 12,
		MessagesOutbox = 13,
		MessagesSent = 14,
		Notes = 15,
		NotesMemo = 16,
		NotesMemoFolder = 17,
		NotesMemoPocketWord = 18,
		NotesMemoText = 19,
		Phone = 20,
		Tasks = 21,
		FilesMobile = 22,
		ArchivedFiles = 23,
		MessagesAny = 25,
		Data_Navigator = 26,

		/// <summary>
		/// 1073741824 is 2 to the 30th power, bit 30 alone.
		/// </summary>
		Sync_600 = 1073741824,
		Sync_3X = -1,
	}
#endif

	[System.Runtime.InteropServices.ComDefaultInterface(typeof(ITranslatorApp))]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class TranslatorApp : ITranslatorApp
	{
		int m_nAppAttribute;
		int m_nAppId;
		SyncAppType m_nAppType;
		string m_sAppDisplayName;
		string m_sAppName;

		internal TranslatorApp(IRTransApp pApp)
		{
			m_sAppName = pApp.Name;
			m_sAppDisplayName = pApp.DisplayName;
			m_nAppId = pApp.Id;
			// The native type is cast without checking, so an unknown number gives a SyncAppType
			// with no name.
			m_nAppType = (SyncAppType)pApp.Type;
			m_nAppAttribute = pApp.Attribute;
		}

		internal TranslatorApp(TranslatorApp pApp)
		{
			m_sAppName = pApp.GetAppName();
			m_sAppDisplayName = pApp.GetDisplayname();
			m_nAppId = pApp.GetAppID();
			m_nAppType = pApp.GetAppType();
			m_nAppAttribute = pApp.GetAttribute();
		}

		/// <summary>
		/// Returns the App Name
		/// </summary>
		public string GetAppName()
		{
			return m_sAppName;
		}

		/// <summary>
		/// Gets the Attribute for this profile
		/// </summary>
		public int GetAttribute()
		{
			return m_nAppAttribute;
		}

		/// <summary>
		/// Gets the Unique ID for this TranslatorApp
		/// </summary>
		public int GetAppID()
		{
			return m_nAppId;
		}

		public SyncAppType GetAppType()
		{
			return m_nAppType;
		}

		/// <summary>
		/// Gets the display name. This is what is used to label grouphead nodes in the treeview.
		/// </summary>
		public string GetDisplayname()
		{
			return m_sAppDisplayName;
		}


		/// <summary>
		/// Does this app support the the ability to rename data sources in gui.
		/// </summary>
		public bool IsDataSourceConfigurable()
		{
			// Bit 1024 of the app attribute flags is what marks a data source as configurable.
			if ((m_nAppAttribute & 1024) == 0)
			{
				return false;
			}

			return true;
		}
	}
}
