/*
 * Keeps, as a process-wide singleton, two tables guarded by one lock. The first lists the device's
 * sync databases, grouped by data type name and read from an IDatabaseService. The second holds
 * the chosen service info per data type, persisted to DataSources.xml in a config directory.
 * LoadSyncDbInfo must run first: it rebuilds the device table for address book, calendar, memos
 * and tasks, repairs missing defaults and the calendar case with several candidate sources, then
 * reloads the saved choices. GetServiceChangeInfo pairs the default database with the one matching
 * the saved choice, and hands over HandleServiceChange as the callback that replaces a choice.
 * SaveSyncDbInfo fills in missing address book SIDs, then writes the whole choice table back to
 * the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device.Interfaces;

namespace CalneVio.DataSync
{
    public sealed partial class SyncDbInfoManager : IDisposable
    {
        /// <summary>
        /// Creates the instance lazily under s_padlock. Later calls return the same object until
        /// DestroyInstance clears it; after that, the next call builds a fresh instance with empty
        /// tables.
        /// </summary>
        public static SyncDbInfoManager CreateInstance()
        {
            lock (s_padlock)
            {
                if (s_instance == null)
                {
                    LogService.Logger.DebugFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::CreateInstance] Create singleton");
                    s_instance = new SyncDbInfoManager();                    
                }
            }
            return s_instance;
        }

        /// <summary>
        /// Returns null until CreateInstance has run, and again after DestroyInstance.
        /// </summary>
        public static SyncDbInfoManager GetInstance()
        {
            lock (s_padlock)
            {
                return s_instance;
            }
        }

        /// <summary>
        /// Destroy singleton instance
        /// </summary>
        public static void DestroyInstance()
        {
            // Only drops the static reference. It does not call Dispose, so the old instance keeps
            // its tables for any caller still holding it.
            lock (s_padlock)
            {
                s_instance = null;
            }
        }
        
        /// <summary>
        /// Returns true once the device table is rebuilt and validated. Any exception is logged and
        /// yields false, possibly leaving the table partly filled. The result of LoadServiceInfo
        /// does not affect the return value. A missing DataSources.xml leaves the choice table as
        /// it was, and a file that fails to read sets it to null.
        /// </summary>
        public bool LoadSyncDbInfo(IDatabaseService dbService, string configDir)
        {
            lock (m_accessLock)
            {
                try
                {
                    // Only these four database names are kept; every other database the device
                    // reports is skipped.
                    string[] dbOfInterest = {
                        SyncDbDataType.AddressBook,
                        SyncDbDataType.Calendar,
                        SyncDbDataType.Memos,
                        SyncDbDataType.Tasks,
                    };

                    // Rebuilt from scratch on each call, so entries from an earlier load are
                    // dropped even if this load later fails.
                    m_syncDbInfoByDbName = new SortedList<string, List<SyncDbInfo>>();
                    bool supportsMultiSource = true;
                    IDatabaseInformationList dbList;
                    // The multi-source list is tried first. A DatabaseException with NotAvailable
                    // switches to the single-source list, and any other error is rethrown to the
                    // outer catch, which returns false.
                    try
                    {
                        dbList = dbService.MultiSourceDatabaseInformation;
                    }
                    catch (DatabaseException ex)
                    {
                        if (ex.DetailedError == DatabaseError.NotAvailable)
                        {
                            // In single-source mode every kept entry is marked Default below, so
                            // defaults come from this flag rather than from the device.
                            supportsMultiSource = false;
                            dbList = dbService.DatabaseInformation;
                        }
                        else
                        {
                            throw;
                        }
                    }

                    foreach (IDatabaseInformation dbInfo in dbList)
                    {
                        // Null entries in the device list are skipped rather than failing the
                        // load.
                        if (dbInfo != null)
                        {
                            // Array.IndexOf uses default string equality, so a name must match
                            // exactly, including case.
                            if (Array.IndexOf<string>(dbOfInterest, dbInfo.Name) >= 0)
                            {
                                SyncDbInfo syncDbInfo = new SyncDbInfo(dbInfo);
                                if (!supportsMultiSource)
                                {
                                    syncDbInfo.Default = true;
                                }

                                // Bind server info with underlying database info
                                syncDbInfo.ServiceInfo.SID = GetSyncDbSID(dbService, dbInfo);

                                // Entries are grouped by ServiceInfo.DataType, in the order the
                                // device lists them; that order later decides which entry wins
                                // ties.
                                AddSyncDbInfo(syncDbInfo);
                                LogService.Logger.DebugFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::LoadSyncDbInfo] Device sync db: name:\"{0}\", service:\"{1}\", msscid:\"{2}\", sid:\"{3}\", read-only={4}, default={5}",
                                    syncDbInfo.ServiceInfo.DataType,
                                    syncDbInfo.ServiceInfo.ServiceName,
                                    syncDbInfo.ServiceInfo.MSSCID,
                                    syncDbInfo.ServiceInfo.SID,
                                    syncDbInfo.ReadOnly,
                                    syncDbInfo.Default);
                            }
                        }
                    }

                    // The order matters here. Defaults are repaired first, so every present type
                    // has one before the calendar pass looks at its sources. Saved choices are
                    // loaded last, after the device table they are matched against.
                    ValidateDefaultSyncDbs(dbOfInterest);
                    ValidateCompositeSyncDbs(dbOfInterest);

                    LoadServiceInfo(configDir);

                    return true;
                }
                catch (System.Exception ex)
                {
                    LogService.Logger.Error("[Torrora::Desktop::DataSync::SyncDbInfoManager::LoadSyncDbInfo] Exception: ", ex);
                }

                LogService.Logger.Error("[Torrora::Desktop::DataSync::SyncDbInfoManager::LoadSyncDbInfo] Fail to retrieve sync db info from device");
                return false;
            }
        }
        
        /// <summary>
        /// Only saved choices whose DataType appears in dataTypes are examined, but SaveServiceInfo
        /// writes every entry in the table. If no choice table is loaded, reading its Count throws
        /// and the method logs and returns false.
        /// </summary>
        public bool SaveSyncDbInfo(IDatabaseService dbService, string configDir, List<string> dataTypes)
        {
            lock (m_accessLock)
            {
                try
                {
                    for (int i = 0; i < m_serviceInfoByDataType.Count; ++i)
                    {
                        SyncDbServiceInfo serviceInfo = m_serviceInfoByDataType.Values[i];
                        if (!dataTypes.Contains(serviceInfo.DataType))
                        {
                           continue;
                        }

                        // Only an address book choice with no SID is bound to a device database;
                        // all other choices are written back exactly as held.
                        if (string.IsNullOrEmpty(serviceInfo.SID) && serviceInfo.DataType == SyncDbDataType.AddressBook)
                        {
                            bool supportsMultiSource = true;
                            IDatabaseInformationList dbList;
                            try
                            {
                                dbList = dbService.MultiSourceDatabaseInformation;
                            }
                            catch (DatabaseException ex)
                            {
                                if (ex.DetailedError == DatabaseError.NotAvailable)
                                {
                                    supportsMultiSource = false;
                                    dbList = dbService.DatabaseInformation;
                                }
                                else
                                {
                                    throw;
                                }
                            }

                            // Fetches the device database for the choice's data type from
                            // whichever list was obtained above.
                            IDatabaseInformation dbInfo = dbList.Database(serviceInfo.DataType);
                            if (dbInfo != null)
                            {
                                // Bind server info with underlying database info
                                if (supportsMultiSource == false || dbInfo.ServiceMCID == serviceInfo.MSSCID)
                                {
                                   serviceInfo.SID = GetSyncDbSID(dbService, dbInfo);
                                }
                            }

                        }
                    }

                    // The return value is the result of writing the file; a write failure also
                    // drops the in-memory choice table.
                    return SaveServiceInfo(configDir);
                }
                catch (System.Exception ex)
                {
                    LogService.Logger.Error("[Torrora::Desktop::DataSync::SyncDbInfoManager::SaveSyncDbInfo] Exception: ", ex);
                }

                LogService.Logger.Error("[Torrora::Desktop::DataSync::SyncDbInfoManager::SaveSyncDbInfo] Fail to save sync db info to disk");
                return false;
            }
        }

        /// <summary>
        /// Collect change information for server
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public SyncDbChangeInfo GetServiceChangeInfo(string dataType)
        {
            // The lock covers only the three lookups. Each of the three results may be null: the
            // default when the type has no default entry, the saved choice when none was loaded,
            // and the matched database when there is no choice or no device entry equals it. The
            // supplied callback takes no lock of its own.
            lock (m_accessLock)
            {
                SyncDbInfo defaultInfo = GetDefaultSyncDbInfo(dataType);

                SyncDbServiceInfo serviceInfo = GetPreviousSyncDbServiceInfo(dataType);
                SyncDbInfo serviceDbInfo = FindSyncDbInfo(serviceInfo);

                return new SyncDbChangeInfo(
                    defaultInfo,
                    serviceDbInfo,
                    serviceInfo,
                    new SyncDbChangeInfo.ChangeService(HandleServiceChange));
            }
        }

        /// <summary>
        /// Takes no lock itself; GetServiceChangeInfo calls it while holding m_accessLock. Returns
        /// null when no choice table is loaded or the type has no saved entry.
        /// </summary>
        internal SyncDbServiceInfo GetPreviousSyncDbServiceInfo(string dataType)
        {
            SyncDbServiceInfo serviceInfo = null;
            if (m_serviceInfoByDataType != null)
            {
                m_serviceInfoByDataType.TryGetValue(dataType, out serviceInfo);
            }
            return serviceInfo;
        }
        
        /// <summary>
        /// Returns the first entry in the type's list that is flagged Default. When none exists it
        /// logs an error and returns null. A null dataType or an unloaded table returns null
        /// without logging.
        /// </summary>
        internal SyncDbInfo GetDefaultSyncDbInfo(string dataType)
        {
            if (dataType != null && m_syncDbInfoByDbName != null)
            {
                List<SyncDbInfo> syncDbInfoList;
                if (m_syncDbInfoByDbName.TryGetValue(dataType, out syncDbInfoList))
                {
                    for (int i = 0; i < syncDbInfoList.Count; ++i)
                    {
                        SyncDbInfo syncDbInfo = syncDbInfoList[i];
                        // Lists are keyed by ServiceInfo.DataType when filled through
                        // AddSyncDbInfo, so the second test holds for those entries and the
                        // Default flag decides.
                        if (syncDbInfo.Default && syncDbInfo.ServiceInfo.DataType == dataType)
                        {
                            return syncDbInfo;
                        }
                    }
                }
                LogService.Logger.ErrorFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::GetDefaultSyncDbInfo] No default sync db found for \"{0}\"", dataType);
            }
            return null;
        }
        
        /// <summary>
        /// Matching relies on SyncDbServiceInfo.IsEqualTo; the first equal entry in device order is
        /// returned. A null serviceInfo returns null without logging.
        /// </summary>
        internal SyncDbInfo FindSyncDbInfo(SyncDbServiceInfo serviceInfo)
        {
            if (serviceInfo != null && m_syncDbInfoByDbName != null)
            {
                List<SyncDbInfo> syncDbInfoList;
                if (m_syncDbInfoByDbName.TryGetValue(serviceInfo.DataType, out syncDbInfoList))
                {
                    for(int i = 0; i < syncDbInfoList.Count; ++i)
                    {
                        SyncDbInfo syncDbInfo = syncDbInfoList[i];
                        if (syncDbInfo.ServiceInfo.DataType == serviceInfo.DataType && syncDbInfo.ServiceInfo.IsEqualTo(serviceInfo))
                        {
                            return syncDbInfo;
                        }
                    }
                }
                LogService.Logger.DebugFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::FindSyncDbInfo] No sync db  found for service info. Type:\"{0}\", service:\"{1}\", msscid:\"{2}\", sid:\"{3}\", selector:{4}", 
                    serviceInfo.DataType, serviceInfo.ServiceName, serviceInfo.MSSCID, serviceInfo.SID, serviceInfo.ServiceSelector);
            }
            return null;
        }

        /// <summary>
        /// Replaces the saved choice for the data type with the very object passed in, creating the
        /// table if needed. The change stays in memory until SaveSyncDbInfo writes the file, and
        /// this method takes no lock itself.
        /// </summary>
        internal bool HandleServiceChange(SyncDbServiceInfo serviceInfo)
        {
            if (serviceInfo != null)
            {
                if (m_serviceInfoByDataType == null)
                {
                    m_serviceInfoByDataType = new SortedList<string, SyncDbServiceInfo>();
                }

                // Set new service info
                if (m_serviceInfoByDataType.ContainsKey(serviceInfo.DataType))
                {
                    // The existing key is removed first because SortedList.Add throws on a
                    // duplicate key.
                    m_serviceInfoByDataType.Remove(serviceInfo.DataType);
                }

                SyncDbServiceInfo newServiceInfo = serviceInfo;
                m_serviceInfoByDataType.Add(newServiceInfo.DataType, newServiceInfo);

                LogService.Logger.DebugFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::HandleServiceChange] Change sync db service info. Type:\"{0}\", service:\"{1}\", msscid:\"{2}\", sid:\"{3}\", selector:{4}",
                    newServiceInfo.DataType, newServiceInfo.ServiceName, newServiceInfo.MSSCID, newServiceInfo.SID, newServiceInfo.ServiceSelector);
                return true;
            }
            else
            {
                string type = serviceInfo != null ? serviceInfo.DataType : "unspecified";
                LogService.Logger.ErrorFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::HandleServiceChange] Fail to record sync db service for \"{0}\"", type);
                return false;
            }
        }
        
        /// <summary>
        /// Runs for each name of interest that has no default entry. It marks the first read-only
        /// entry as the default, or the first entry when none is read-only. For example, a list of
        /// A (writable), B (read-only) and C (read-only) makes B the default. Types the device did
        /// not report only produce a warning. GetDefaultSyncDbInfo also logs an error for each type
        /// it checks that lacks a default.
        /// </summary>
        protected void ValidateDefaultSyncDbs(string[] dbOfInterest)
        {
            SyncDbInfo defaultSyncDbInfo = null;

            // Ensure that database entries have a valid default sync database
            // The API does this internally, so if we don't have a default at this point then the device is reporting bad data
            string dbName = null;
            List<SyncDbInfo> dbInfoList = null;
            SyncDbInfo syncDbInfo = null;

            foreach (string dbNameOfInterest in dbOfInterest)
            {
                dbName = dbNameOfInterest;
                // Check if there is a default entry for the database
                if (GetDefaultSyncDbInfo(dbName) == null)
                {
                    // Lists exist only after AddSyncDbInfo has put at least one entry in them, so
                    // dbInfoList[0] below is always present.
                    if (m_syncDbInfoByDbName.TryGetValue(dbName, out dbInfoList))
                    {
                        LogService.Logger.ErrorFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::ValidateDefaultSyncDbs Device error: no default sync db for \"{0}\"", dbName);
                        defaultSyncDbInfo = null;
                        // Default to the first read-only value or the first entry
                        foreach (SyncDbInfo userDbInfo in dbInfoList)
                        {
                            syncDbInfo = userDbInfo;
                            if (syncDbInfo.ReadOnly)
                            {
                                defaultSyncDbInfo = syncDbInfo;
                                break;
                            }
                        }
                        if (defaultSyncDbInfo == null)
                        {
                            defaultSyncDbInfo = dbInfoList[0];
                        }
                        // Sets the flag on the shared SyncDbInfo object, so later
                        // GetDefaultSyncDbInfo calls return this entry.
                        defaultSyncDbInfo.Default = true;
                        LogService.Logger.WarnFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::ValidateDefaultSyncDbs] Set default sync db: name:\"{0}\", service:\"{1}\", msscid:\"{2}\", sid:\"{3}\", read-only={4}",
                            defaultSyncDbInfo.ServiceInfo.DataType, defaultSyncDbInfo.ServiceInfo.ServiceName, defaultSyncDbInfo.ServiceInfo.MSSCID, defaultSyncDbInfo.ServiceInfo.SID, defaultSyncDbInfo.ReadOnly);
                    }
                    else
                    {
                        LogService.Logger.WarnFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::ValidateDefaultSyncDbs No sync db for \"{0}\"", dbName);
                    }
                }
            }
        }
        
        /// <summary>
        /// Acts only on Calendar. Sources named SpecialSyncDbServices.GallaViaCalendar become
        /// candidates; all other sources count as associated, and their writable record counts are
        /// summed. With several candidates, the first writable one whose count is positive and
        /// equals the sum is chosen. Failing that, the first writable candidate flagged Default is
        /// chosen; otherwise the first candidate stays selected. Example: candidates X (7 records)
        /// and Y (5), associated P (3), Q (2) and read-only R (9) give a sum of 5, so Y is chosen.
        /// Default flags are not changed here.
        /// </summary>
        protected void ValidateCompositeSyncDbs(string[] dbOfInterest)
        {
            // Device bug: multiple default databases in calendar
            // Need to promote user data source which contains associated services.

            List<SyncDbInfo> defaultSyncDbInfoList = null;
            List<SyncDbInfo> syncDbInfoList = null;
            SyncDbInfo syncDbInfo = null, syncDbInfoTemp = null;
            SyncDbInfo selectedInfo = null;
            SyncDbInfo defaultSyncDbInfo = null;
            List<string> defaultServiceNames = null;
            SyncDbServiceInfo serviceInfo = null;
            // These locals are declared outside the loop and reset at the start of each Calendar
            // pass.
            int totalRecords = 0;
            List<SyncDbInfo> associatedServiceList = null;
            string dbName = null;
            bool decided = false;

            // Find trouble shooter syncDB with associated services
            foreach (string dbNameOfInterest in dbOfInterest)
            {
                dbName = dbNameOfInterest;
                if (dbName == SyncDbDataType.Calendar && m_syncDbInfoByDbName.TryGetValue(dbName, out syncDbInfoList))
                {
                    totalRecords = 0;
                    associatedServiceList = new List<SyncDbInfo>();
                    defaultSyncDbInfoList = new List<SyncDbInfo>();
                    foreach(SyncDbInfo userDbInfo in syncDbInfoList)
                    {
                        syncDbInfo = userDbInfo;
                        serviceInfo = syncDbInfo.ServiceInfo;
                        if (serviceInfo.ServiceName == SpecialSyncDbServices.GallaViaCalendar)
                        {
                            defaultSyncDbInfoList.Add(syncDbInfo);
                        }
                        else
                        {
                            // All the rest of the data sources are associated services.
                            associatedServiceList.Add(syncDbInfo);
                            // Due to the device OS has known bug about database record count, we have to filter out read only database.
                            // And we have to calculate all associated services' total count.
                            if (false == syncDbInfo.ReadOnly)
                            {
                                totalRecords += syncDbInfo.RecordCount;
                            }
                        }
                    }

                    // A single candidate is selected without any count or read-only check.
                    if (defaultSyncDbInfoList.Count > 0)
                    {
                        selectedInfo = defaultSyncDbInfoList[0];
                    }
                    else
                    {
                        selectedInfo = null;
                    }

                    // Tie-breaking runs only when two or more candidates exist.
                    if (defaultSyncDbInfoList.Count > 1)
                    {
                        decided = false;
                        // Find the calendar source whose record count matches the associated services
                        foreach (SyncDbInfo item in defaultSyncDbInfoList)
                        {
                            syncDbInfoTemp = item;
                            if (false == syncDbInfoTemp.ReadOnly)
                            {
                                // We use the bug database record count to decide which data source is the right default.
                                // It's not reliant logic, Just use it as one policy to choose default.
                                // Because all data sources has the default tag
                                if (syncDbInfoTemp.RecordCount > 0 && syncDbInfoTemp.RecordCount == totalRecords)
                                {
                                    LogService.Logger.WarnFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::ValidateCompositeSyncDbs] Exist multiple \"{0}\" sync dbs. Break ties by syncable record count", syncDbInfoTemp.ServiceInfo.ServiceName);
                                    selectedInfo = syncDbInfoTemp;
                                    decided = true;
                                    break;
                                }
                            }
                        }

                        // If this fallback also finds nothing, selectedInfo remains the first
                        // candidate, even if it is read-only.
                        if (decided == false)
                        {
                            foreach(SyncDbInfo item in defaultSyncDbInfoList)
                            {
                                syncDbInfoTemp = item;
                                if (false == syncDbInfoTemp.ReadOnly)
                                {
                                    // Default
                                    if (syncDbInfoTemp.Default)
                                    {
                                        LogService.Logger.WarnFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::ValidateCompositeSyncDbs] Exist multiple \"{0}\" sync dbs. Break ties by first default and not read-only", syncDbInfoTemp.ServiceInfo.ServiceName);
                                        selectedInfo = syncDbInfoTemp;
                                        decided = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // With no candidate at all, nothing in the calendar table is changed.
                    if (null != selectedInfo)
                    {
                        defaultServiceNames = new List<string>();
                        foreach (SyncDbInfo item in associatedServiceList)
                        {
                            syncDbInfoTemp = item;
                            if (false == syncDbInfoTemp.ReadOnly)
                            {
                                // Read-only sources and sources named
                                // SpecialSyncDbServices.Default are left out of the list. In the
                                // example above the list becomes the names of P and Q.
                                if (syncDbInfoTemp.ServiceInfo.ServiceName != SpecialSyncDbServices.Default)
                                {
                                    defaultServiceNames.Add(syncDbInfoTemp.ServiceInfo.ServiceName);
                                }
                            }
                        }

                        // Replaces any list the selected entry held before.
                        selectedInfo.ServiceInfo.AssociatedServices = defaultServiceNames;
                        LogService.Logger.WarnFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::ValidateCompositeSyncDbs]Identify \"{0}\" as the sync db for the following services: {1}", selectedInfo.ServiceInfo.ServiceName, string.Join(", ", defaultServiceNames.ToArray()));
                    }

                }

            }
        }

        /// <summary>
        /// Appends the entry to its type's list, keeping device order. It needs
        /// m_syncDbInfoByDbName to be non-null, which LoadSyncDbInfo ensures before calling.
        /// </summary>
        protected void AddSyncDbInfo(SyncDbInfo syncDbInfo)
        {
            List<SyncDbInfo> syncDbInfoList = null;
            if (m_syncDbInfoByDbName.TryGetValue(syncDbInfo.ServiceInfo.DataType, out syncDbInfoList))
            {
                syncDbInfoList.Add(syncDbInfo);
            }
            else
            {
                syncDbInfoList = new List<SyncDbInfo>();
                syncDbInfoList.Add(syncDbInfo);
                m_syncDbInfoByDbName.Add(syncDbInfo.ServiceInfo.DataType, syncDbInfoList);
            }
        }

        /// <summary>
        /// Returns true only when the file exists and parses. A missing file returns false and
        /// leaves the table untouched, while any exception sets it to null. A duplicate DataType in
        /// the file makes SortedList.Add throw, so the whole load fails.
        /// </summary>
        protected bool LoadServiceInfo(string configDir)
        {
            string configFile = null;
            try
            {
                configFile = Path.GetFullPath(Path.Combine(configDir, "DataSources.xml"));
                if (File.Exists(configFile))
                {
                    m_serviceInfoByDataType = new SortedList<string, SyncDbServiceInfo>();

                    XmlDocument configDoc = new XmlDocument();
                    // With a null XmlResolver, external resources referenced by the document are
                    // not fetched while loading.
                    configDoc.XmlResolver = null;
                    configDoc.Load(configFile);                    
                    // The path is relative to the document, so only SyncDatabase children of a
                    // SyncDatabases root are read; any other root yields an empty table.
                    XmlNodeList dbInfoNodeList = configDoc.SelectNodes("SyncDatabases/SyncDatabase");
                    foreach (XmlElement dbInfoElem in dbInfoNodeList)
                    {
                        SyncDbServiceInfo serviceInfo = new SyncDbServiceInfo();
                        // Elements that ReadFromXml rejects are skipped without failing the load.
                        if (serviceInfo.ReadFromXml(dbInfoElem))
                        {
                            m_serviceInfoByDataType.Add(serviceInfo.DataType, serviceInfo);
                            LogService.Logger.DebugFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::LoadServiceInfo] Retrieve sync db service info. Type:\"{0}\", service:\"{1}\", msscid:\"{2}\", sid:\"{3}\", selector:{4}",
                                serviceInfo.DataType, serviceInfo.ServiceName, serviceInfo.MSSCID, serviceInfo.SID, serviceInfo.ServiceSelector);
                        }
                    }
                    return true;
                }
                else
                {
                    LogService.Logger.DebugFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::LoadServiceInfo] Data source file does not exist - \"{0}\"", configFile);
                    return false;
                }
            }
            catch (System.Exception ex)
            {                
                LogService.Logger.Error("[Torrora::Desktop::DataSync::SyncDbInfoManager::LoadServiceInfo] Exception: ", ex);
            }

            m_serviceInfoByDataType = null;
            LogService.Logger.ErrorFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::LoadServiceInfo] Fail to load sync db service info from \"{0}\"", configDir);
            return false;
        }

        /// <summary>
        /// Builds a new document and overwrites the file. Entries are written in SortedList key
        /// order, and a null table writes an empty SyncDatabases root. Returns false on any
        /// exception.
        /// </summary>
        protected bool SaveServiceInfo(string configDir)
        {
            string configFile = null;
            try
            {
                XmlDocument configDoc = new XmlDocument();

                XmlElement SyncDatabaseListElement = configDoc.CreateElement("SyncDatabases");
                configDoc.AppendChild(SyncDatabaseListElement);
                if (m_serviceInfoByDataType != null)
                {
                    for (int i = 0; i < m_serviceInfoByDataType.Count; ++i)
                    {
                        SyncDbServiceInfo serviceInfo = m_serviceInfoByDataType.Values[i];
                        XmlElement dbInfoElement = configDoc.CreateElement("SyncDatabase");
                        // An entry whose WriteToXml returns false is left out of the file but
                        // stays in memory.
                        if (serviceInfo.WriteToXml(dbInfoElement))
                        {
                            SyncDatabaseListElement.AppendChild(dbInfoElement);
                            LogService.Logger.DebugFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::SaveServiceInfo] Save sync db service info. Type:\"{0}\", service:\"{1}\", msscid:\"{2}\", sid:\"{3}\", selector:{4}",
                                serviceInfo.DataType, serviceInfo.ServiceName, serviceInfo.MSSCID, serviceInfo.SID, serviceInfo.ServiceSelector);
                        }
                    }
                }

                configFile = Path.GetFullPath(Path.Combine(configDir, "DataSources.xml"));
                configDoc.Save(configFile);
                return true;
            }
            catch (System.Exception ex)
            {
                LogService.Logger.Error("[Torrora::Desktop::DataSync::SyncDbInfoManager::SaveServiceInfo] Exception: ", ex);
            }

            // After a failed write the choice table is dropped. GetServiceChangeInfo then reports
            // no saved choice until the file is loaded again.
            m_serviceInfoByDataType = null; // make sure reset memory data
            LogService.Logger.ErrorFormat("[Torrora::Desktop::DataSync::SyncDbInfoManager::SaveServiceInfo] Fail to save sync db service info to \"{0}\"", configDir);
            return false;
        }

        /// <summary>
        /// One saved service choice per data type. It is null until loaded or until
        /// HandleServiceChange creates it.
        /// </summary>
        protected SortedList<string, SyncDbServiceInfo> m_serviceInfoByDataType = null;
        /// <summary>
        /// The device databases per data type, in device order. It is rebuilt by each
        /// LoadSyncDbInfo call.
        /// </summary>
        protected SortedList<string, List<SyncDbInfo>> m_syncDbInfoByDbName = null;

        #region Singleton
        private static SyncDbInfoManager s_instance = null;
        /// <summary>
        /// Guards only s_instance; the instance tables use m_accessLock.
        /// </summary>
        private static Object s_padlock = new Object();
        #endregion

        #region Data Access Lock
        /// <summary>
        /// Held by LoadSyncDbInfo, SaveSyncDbInfo and GetServiceChangeInfo so that they do not
        /// interleave on the two tables.
        /// </summary>
        private object m_accessLock;
        #endregion

        #region Construction/Destruction
        /// <summary>
        /// Instances come only from CreateInstance, and both tables start null until LoadSyncDbInfo
        /// runs.
        /// </summary>
        private SyncDbInfoManager()
        {
            m_accessLock = new object();
        }
        #endregion

        #region Disposable

        ~SyncDbInfoManager()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        /// <summary>
        /// Clears and nulls both tables; a second call finds both null and does nothing.
        /// </summary>
        private void _Dispose()
        {
            if (m_serviceInfoByDataType != null)
            {
                m_serviceInfoByDataType.Clear();
                m_serviceInfoByDataType = null;
            }

            if (m_syncDbInfoByDbName != null)
            {
                m_syncDbInfoByDbName.Clear();
                m_syncDbInfoByDbName = null;
            }
        }

        /// <summary>
        /// Only forwards to _Dispose, so both branches of Dispose(bool) do the same work.
        /// </summary>
        private void _DisposeRelease()
        {
            _Dispose();
            return;
        }

        protected void Dispose(bool bRelease)
        {
            if (bRelease)
            {
                _DisposeRelease();
            }
            else
            {
                _Dispose();
            }
        }

        /// <summary>
        /// Disposing leaves s_instance in place, so GetInstance keeps returning this object with
        /// empty tables until DestroyInstance runs. A later LoadSyncDbInfo call rebuilds them.
        /// </summary>
        public void Dispose()
        {
            // Dispose() calls Dispose(true)
            Dispose(true);
            // take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
