/*
 * Describes device sync databases and the services bound to them, and decides what to do when a
 * saved service choice no longer matches the device. SyncDbServiceInfo carries one service's
 * identifiers and round-trips them through XML attributes. SyncDbInfo wraps one device database
 * record and builds a SyncDbServiceInfo from it. SyncDbChangeInfo holds the default database, the
 * previously used database and the previously saved service info, and reports through Change
 * whether the previous choice still applies. After SetAction picks a database, SyncDbChangeInfo
 * passes that database's service info to the handler given to its constructor and returns the
 * handler's result.
 */
namespace CalneVio.DataSync
{
    using System.Runtime.InteropServices;
    using CalneVio.Services.Logging;

    /// <summary>
    /// Each property builds a new managed string from a null-terminated UTF-16 buffer held by
    /// Module1, so every read allocates a fresh string.
    /// </summary>
    public class SyncDbDataType
    {
        public static unsafe string AddressBook
        {
            get
            {
                return new string((char*)Module1.AddressBook_Wch);
            }
        }

        public static unsafe string Calendar
        {
            get
            {
                return new string((char*)Module1.Calendar_Wch);
            }
        }

        public static unsafe string Memos
        {
            get
            {
                return new string((char*)Module1.Memos_Wch);
            }
        }

        public static unsafe string Tasks
        {
            get
            {
                return new string((char*)Module1.Tasks_Wch);
            }
        }
    } // class SyncDbDataType

    /// <summary>
    /// Fixed service names kept as string literals, unlike the data type names above, which are
    /// read from native buffers.
    /// </summary>
    public class SpecialSyncDbServices
    {
        public static string Default
        {
            get
            {
                return "Default";
            }
        }

        public static string GallaViaCalendar
        {
            get
            {
                return "GallaVia Calendar";
            }
        }

    } // class SpecialSyncDbServices

    /// <summary>
    /// Identifies one sync service for a data type. The setters are internal, so code outside this
    /// assembly fills an instance only through the constructor or ReadFromXml.
    /// </summary>
    public class SyncDbServiceInfo
    {
        /// <summary>
        /// Change in SyncDbChangeInfo treats a User selection as still valid even when the previous
        /// database is not the default one.
        /// </summary>
        public enum Selector
        {
            Default = 0,
            User = 1
        } // enum Selector

        public string DataType
        {
            get { return this.m_dataType; }

            internal set
            {
                m_dataType = value;
            }
        }

        public string ServiceName
        {
            get { return this.m_serviceName; }

            internal set
            {
                m_serviceName = value;
            }
        }

        public string MSSCID
        {
            get { return this.m_msscid; }

            internal set
            {
                m_msscid = value;
            }
        }

        public string SID
        {
            get { return this.m_sid; }

            internal set
            {
                m_sid = value;
            }
        }

        public Selector ServiceSelector
        {
            get { return this.m_selector; }

            internal set
            {
                m_selector = value;
            }
        }

        /// <summary>
        /// True only when AssociatedServices is non-null and has at least one entry. The getter's
        /// return is marshaled as a one-byte value for native callers.
        /// </summary>
        public bool IsCompositeService
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (m_associatedServices != null && m_associatedServices.Count > 0);
            }
        }

        public System.Collections.Generic.List<string> AssociatedServices
        {
            get
            {
                return this.m_associatedServices;
            }

            internal set
            {
                m_associatedServices = value;
            }
        }

        /// <summary>
        /// Starts with Selector.Default. All string fields and the associated list stay null until
        /// they are set.
        /// </summary>
        public SyncDbServiceInfo()
        {
            m_selector = Selector.Default;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool ReadFromXml(System.Xml.XmlElement xmlElemSyncDb)
        {
            const string methodName = "[Torrora::Desktop::DataSync::SyncDbServiceInfo::ReadFromXml]";

            if (xmlElemSyncDb != null)
            {
                try
                {
                    // set sync db attributes
                    m_dataType      = xmlElemSyncDb.GetAttribute("dataType");
                    // GetAttribute returns an empty string for an absent attribute, so missing
                    // names, ids and types come back empty rather than null.
                    m_serviceName   = xmlElemSyncDb.GetAttribute("serviceName");
                    m_msscid        = xmlElemSyncDb.GetAttribute("msscid");
                    m_sid           = xmlElemSyncDb.GetAttribute("sid");
                    // Enum.Parse throws when the selector attribute is missing or is not a name or
                    // number it accepts. The catch logs the exception and the method returns
                    // false.
                    m_selector      = (Selector)System.Enum.Parse(typeof(Selector), xmlElemSyncDb.GetAttribute("selector"));

                    return true;
                }
                catch (System.Exception _e)
                {
                    LogService.Logger.Error(methodName + " Exception: ", _e);
                }
            }

            // Reached both for a null element and after a caught exception, so every false result
            // is logged here.
            LogService.Logger.Error(methodName + " Error loading sync db service info");

            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool WriteToXml(System.Xml.XmlElement xmlElemSyncDb)
        {
            const string methodName = "[Torrora::Desktop::DataSync::SyncDbServiceInfo::WriteToXml]";

            if (xmlElemSyncDb != null)
            {
                try
                {
                    xmlElemSyncDb.SetAttribute("dataType", this.DataType);
                    xmlElemSyncDb.SetAttribute("serviceName", this.ServiceName);
                    xmlElemSyncDb.SetAttribute("msscid", this.MSSCID);
                    xmlElemSyncDb.SetAttribute("sid", this.SID);
                    // Writes the enum name, such as User, which ReadFromXml parses back.
                    // AssociatedServices is neither written nor read, so it does not survive the
                    // round trip.
                    xmlElemSyncDb.SetAttribute("selector", this.ServiceSelector.ToString());

                    return true;
                }
                catch (System.Exception _e)
                {
                   LogService.Logger.Error(methodName + " Exception: ", _e);
                }
            }

            LogService.Logger.Error(methodName + " Error saving sync db service info");

            return false;
        }

        /// <summary>
        /// Two infos match only when DataType is equal. Then MSSCID decides if both have one,
        /// otherwise SID if both have one, otherwise they count as equal. Example: same type, one
        /// MSSCID empty, SIDs "a" and "b", so the result is false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsEqualTo(SyncDbServiceInfo Current)
        {
            bool isEqual = false;

            if (DataType == Current.DataType)
            {
                if (!string.IsNullOrEmpty(MSSCID) && !string.IsNullOrEmpty(Current.MSSCID))
                {
                    // string.Compare is case-sensitive and culture-aware, while the DataType check
                    // above uses ordinal equality.
                    isEqual = string.Compare(MSSCID, Current.MSSCID) == 0 ? true : false;
                }
                else if (!string.IsNullOrEmpty(SID) && !string.IsNullOrEmpty(Current.SID))
                {
                    isEqual = string.Compare(SID, Current.SID) == 0 ? true : false;
                }
                else
                {
                    isEqual = true; // applies to special services that 
                                    // use the same record is as default services 
                }
            }

            return isEqual;
        }

        protected string m_dataType;
        protected string m_serviceName;
        protected string m_msscid;
        protected string m_sid;
        protected System.Collections.Generic.List<string> m_associatedServices;
        protected Selector m_selector;
    } // class SyncDbServiceInfo

    /// <summary>
    /// Snapshot of one device database as reported by IDatabaseInformation, with a newly built
    /// SyncDbServiceInfo describing its service.
    /// </summary>
    public class SyncDbInfo
    {
        public bool ReadOnly
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.m_readOnly; }

            [param: MarshalAs(UnmanagedType.U1)]
            internal set { this.m_readOnly = value; }
        }

        public bool Default
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.m_default; }

            [param: MarshalAs(UnmanagedType.U1)]
            internal set { this.m_default = value; }
        }

        public SyncDbServiceInfo ServiceInfo
        {
            get { return this.m_serviceInfo; }
            internal set { m_serviceInfo = value; }
        }

        public int RecordCount
        {
            get { return this.m_recordCount; }

            internal set
            {
                m_recordCount = value;
            }
        }

        public SyncDbInfo(CalneVio.Services.Device.DatabaseAPI.IDatabaseInformation dbInfo)
        {
            m_readOnly          = false;
            m_default           = false;
            m_recordCount       = 0;

            // These go through the internal setters and overwrite the false defaults set just
            // above.
            ReadOnly            = dbInfo.ReadOnly;
            Default             = dbInfo.IsDefault;

            // The new service info gets no SID and keeps Selector.Default, so IsEqualTo with it
            // can match only by MSSCID or by the all-empty fallback.
            m_serviceInfo            = new SyncDbServiceInfo();

            m_serviceInfo.DataType  = dbInfo.Name;
            m_serviceInfo.ServiceName  = dbInfo.ServiceName;
            m_serviceInfo.MSSCID  = dbInfo.ServiceMCID;
            m_recordCount       = dbInfo.NumberOfRecords;
        }

        protected bool                        m_readOnly;
        protected bool                        m_default;
        protected SyncDbServiceInfo           m_serviceInfo;
        protected int                         m_recordCount;
    } // class SyncDbInfo

    /// <summary>
    /// Describes a pending choice between the default database and the previously used one, and
    /// forwards the chosen database's service info to a ChangeService handler.
    /// </summary>
    public class SyncDbChangeInfo
    {
        [return: MarshalAs(UnmanagedType.U1)]
        internal delegate bool ChangeService(SyncDbServiceInfo serviceInfo);

        /// <summary>
        /// The extra names are aliases with the same numeric values, so UseDefault equals
        /// SelectDefaultDb and RestorePreviousService equals SelectPreviousDb.
        /// </summary>
        public enum ActionType
        {
            None = 0,
            SelectDefaultDb = 1,
            SelectPreviousDb = 2,
            // Names the organizer uses.
            UseDefault = SelectDefaultDb, UsePrevious = SelectPreviousDb, RestorePreviousService = SelectPreviousDb
        }

        public enum ChangeType
        {
            None = 0,
            PreviousDbUnavailable = 1,
            PreviousDbNotDefault = 2,
            // Names the organizer uses.
            notModified = None, ServiceNotFound = PreviousDbUnavailable, ServiceSwtiched = PreviousDbNotDefault
        }

        /// <summary>
        /// Derived on each read from the three stored references, and the databases are compared by
        /// reference. Example: saved service info, a previous database that is not the default
        /// object, and selector Default give PreviousDbNotDefault. The same case with selector User
        /// gives None, as does any case without saved service info.
        /// </summary>
        public ChangeType Change
        {
            get
            {
                // rules for changing db are :  
                // - if user changes the service for ndb/sync db which is no longer
                //   associated with default service, then ask user for what to do
                // 
                if (m_prevServiceInfo != null)
                {
                    if (m_prevSyncDbInfo == null)
                    {
                        return ChangeType.PreviousDbUnavailable;
                    }
                    else if (m_prevSyncDbInfo != m_defaultSyncDbInfo &&
                            m_prevServiceInfo.ServiceSelector != SyncDbServiceInfo.Selector.User)
                    {
                        return ChangeType.PreviousDbNotDefault;
                    }
                }

                return ChangeType.None;
            }
        }

        public ActionType Action
        {
            get
            {
                return m_actionType;
            }
        }

        public string PreviousServiceName
        {
            get
            {
                return m_prevServiceInfo != null ? m_prevServiceInfo.ServiceName : null;
            }
        }

        public string DefaultServiceName
        {
            get
            {
                return m_defaultSyncDbInfo != null ? m_defaultSyncDbInfo.ServiceInfo.ServiceName : null;
            }
        }

        public SyncDbInfo PreviousService
        {
            get
            {
                return m_prevSyncDbInfo;
            }
        }

        public SyncDbInfo DefaultService
        {
            get
            {
                return m_defaultSyncDbInfo;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetAction(ActionType action)
        {
            const string methodName = "[Torrora::Desktop::DataSync::SyncDbChangeInfo::SetAction]";

            // && binds tighter than ||, so this rejects only a request for a database that is
            // absent. None and available choices pass through.
            if (action == ActionType.SelectDefaultDb && m_defaultSyncDbInfo == null ||
                action == ActionType.SelectPreviousDb && m_prevSyncDbInfo == null)
            {
                return false;
            }

            // set action
            m_actionType = action;

            // set the info selector accordingly
            if (m_actionType == ActionType.SelectPreviousDb && m_prevSyncDbInfo != null)
            {
                // Marks the previous database's own service info as user-chosen, so a later
                // WriteToXml of it stores selector User.
                m_prevSyncDbInfo.ServiceInfo.ServiceSelector = SyncDbServiceInfo.Selector.User;
            }

            // inform the service of action to take
            SyncDbInfo syncDbInfo = GetSyncDb();
            // With action None, GetSyncDb falls back as described there. So this is null only when
            // the database it picks is itself null.
            if (syncDbInfo != null)
            {
                // Returns the handler's result, or false when no handler is subscribed.
                return raise_ServiceChangeHandler(syncDbInfo.ServiceInfo);
            }

            LogService.Logger.ErrorFormat(methodName + " Error: invalid action");
            return false;
        }

        /// <summary>
        /// An explicit action wins. Without one, the previous database is used only when both the
        /// saved service info and a previous database exist. Otherwise the default is used, and it
        /// may be null.
        /// </summary>
        public SyncDbInfo GetSyncDb()
        {
            if (Action == ActionType.SelectDefaultDb)
            {
                return m_defaultSyncDbInfo;
            }
            else if (Action == ActionType.SelectPreviousDb)
            {
                return m_prevSyncDbInfo;
            }
            else if (m_prevServiceInfo != null && m_prevSyncDbInfo != null)
            {
                return m_prevSyncDbInfo;
            }
            else
            {
                return m_defaultSyncDbInfo;
            }
        }

        internal event ChangeService ServiceChangeHandler;

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool raise_ServiceChangeHandler(SyncDbServiceInfo serviceInfo)
        {
            // Copies the event to a local first, so the null check and the call see the same
            // delegate. With several subscribers, the last one's return value is what comes back.
            ChangeService mulDel = this.ServiceChangeHandler;

            if (mulDel != null)
            {
                return mulDel(serviceInfo);
            }
            else
            {
                return false;
            }
        }

        internal SyncDbChangeInfo(SyncDbInfo            defaultSyncDbInfo,
                                  SyncDbInfo            previousSyncDbInfo,
                                  SyncDbServiceInfo     previousServiceInfo,
                                  ChangeService         serviceChangeHandler)
        {
            m_actionType        = ActionType.None;
            m_defaultSyncDbInfo = defaultSyncDbInfo;
            m_prevSyncDbInfo    = previousSyncDbInfo;
            m_prevServiceInfo   = previousServiceInfo;

            // If the given handler is null, the event stays empty and raise_ServiceChangeHandler
            // returns false.
            ServiceChangeHandler  += serviceChangeHandler;
        }

        protected ActionType        m_actionType;
        protected SyncDbInfo        m_defaultSyncDbInfo;
        protected SyncDbInfo        m_prevSyncDbInfo;
        protected SyncDbServiceInfo m_prevServiceInfo;
    } // class SyncDbChangeInfo
}//namespace CalneVio.DataSync
