/*
 * Parses one SyncSection XML element into typed sync settings. IlsSectionData drives the work: it
 * reads DataType, then takes the organizer, device and sync options from a SectionData child. It
 * falls back to the older layout, where the organizer name is the text of an Organizer element
 * directly under the section, and finally reads Operation and IsSelected. The organizer-specific
 * classes each read named children of the Organizer element they are handed and leave a property
 * at its default when that child is absent. Flags count as true only when their text or attribute
 * is exactly "1", and every parse error ends in the IlsSectionData constructor's catch, which
 * marks the section invalid.
 */
using System;
using System.Text;
using System.Xml;

namespace CalneVio.DataSync.Organizer.Model
{
    #region DeviceData

    /// <summary>
    /// Reads the four attributes of a DataSource child. Without DataSource every property stays
    /// null. With it, a missing attribute becomes an empty string, because XmlElement.GetAttribute
    /// returns empty for absent attributes.
    /// </summary>
    internal class IlsDeviceData
    {
        internal string DbService
        {
            get;
            private set;
        }

        internal string DbMsscid
        {
            get;
            private set;
        }

        internal string DbSid
        {
            get;
            private set;
        }

        internal string DbSelector
        {
            get;
            private set;
        }

        internal IlsDeviceData(XmlNode xmlData)
        {
            if (xmlData != null)
            {
                XmlElement oDataSourceNode = xmlData.SelectSingleNode("DataSource") as XmlElement;
                if (oDataSourceNode != null)
                {
                    this.DbService = oDataSourceNode.GetAttribute("serviceName");
                    this.DbMsscid = oDataSourceNode.GetAttribute("msscid");
                    this.DbSid = oDataSourceNode.GetAttribute("sid");
                    this.DbSelector = oDataSourceNode.GetAttribute("selector");
                }
            }
        }
    }

    #endregion

    #region OrganizerData

    /// <summary>
    /// Outlook settings taken from children of the Organizer element: profile name, past-alarm
    /// flag, and the mapped folders with the index of the default one.
    /// </summary>
    internal class IlsMsOutlookData
    {
        #region Properties

        internal string MapiProfile
        {
            get;
            private set;
        }

        internal bool RemovePastAlarms
        {
            get;
            private set;
        }

        internal string[] MappedFolders
        {
            get;
            private set;
        }

        internal int DefaultMappedFolderIndex
        {
            get;
            private set;
        }

        #endregion

        #region Constructor

        internal IlsMsOutlookData(XmlNode xmlData)
        {
            if (xmlData != null)
            {
                XmlNode xmlNode;
                xmlNode = xmlData.SelectSingleNode("MapiProfile");
                if (xmlNode != null)
                {
                    this.MapiProfile = xmlNode.InnerText;
                }

                xmlNode = xmlData.SelectSingleNode("RemovePastAlarms");
                if (xmlNode != null)
                {
                    // Only the exact text "1" is true; "true" or " 1" give false.
                    this.RemovePastAlarms = (xmlNode.InnerText == "1");
                }

                xmlNode = xmlData.SelectSingleNode("MappedFolders");
                if (xmlNode != null)
                {
                    XmlNodeList folders = xmlNode.SelectNodes("Folder");
                    // With no Folder children MappedFolders stays null rather than an empty array,
                    // and DefaultMappedFolderIndex stays 0.
                    if (folders != null && folders.Count > 0)
                    {
                        MappedFolders = new string[folders.Count];
                        for (int i = 0; i < folders.Count; i++)
                        {
                            MappedFolders[i] = folders[i].InnerText;
                            XmlAttribute defaultFolderAttribute = folders[i].Attributes["default"];
                            // If several folders are marked default the last one wins: with Folder
                            // elements A, B default="1", C default="1" the index ends at 2. If
                            // none is marked the index stays 0, the first folder.
                            if (defaultFolderAttribute != null && defaultFolderAttribute.Value == "1")
                            {
                                DefaultMappedFolderIndex = i;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Reads a single MainIdOrSharedProfile value into two flags that are never both true.
    /// </summary>
    internal class IlsOutlookExpressData
    {
        internal bool UseMainId
        {
            get;
            private set;
        }

        internal bool UseSharedProfile
        {
            get;
            private set;
        }

        internal IlsOutlookExpressData(XmlNode xmlData)
        {
            if (xmlData != null)
            {
                XmlNode xmlNode;
                xmlNode = xmlData.SelectSingleNode("MainIdOrSharedProfile");
                if (xmlNode != null)
                {
                    // "0" selects UseMainId and "1" UseSharedProfile; any other text or a missing
                    // element leaves both false.
                    if (xmlNode.InnerText == "0")
                    {
                        this.UseMainId = true;
                    }
                    else if (xmlNode.InnerText == "1")
                    {
                        this.UseSharedProfile = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lotus Notes paths taken as the raw InnerText of NotesIniPath, AddressDbPath and
    /// JournalDbPath. An absent element leaves its path null, while an empty element gives an empty
    /// string.
    /// </summary>
    internal class IlsLotusNotesData
    {
        internal string NotesIniPath
        {
            get;
            private set;
        }

        internal string AddressDbPath
        {
            get;
            private set;
        }

        internal string JournalDbPath
        {
            get;
            private set;
        }

        internal IlsLotusNotesData(XmlNode xmlData)
        {
            if (xmlData != null)
            {
                XmlNode xmlNode;
                xmlNode = xmlData.SelectSingleNode("NotesIniPath");
                if (xmlNode != null)
                {
                    this.NotesIniPath = xmlNode.InnerText;
                }

                xmlNode = xmlData.SelectSingleNode("AddressDbPath");
                if (xmlNode != null)
                {
                    this.AddressDbPath = xmlNode.InnerText;
                }

                xmlNode = xmlData.SelectSingleNode("JournalDbPath");
                if (xmlNode != null)
                {
                    this.JournalDbPath = xmlNode.InnerText;
                }
            }
        }
    }

    /// <summary>
    /// GroupWise user name and login command, each null when its element is absent.
    /// </summary>
    internal class IlsGroupWiseData
    {
        internal string UserName
        {
            get;
            private set;
        }

        internal string LoginCommand
        {
            get;
            private set;
        }

        internal IlsGroupWiseData(XmlNode xmlData)
        {
            if (xmlData != null)
            {
                XmlNode xmlNode;
                xmlNode = xmlData.SelectSingleNode("UserName");
                if (xmlNode != null)
                {
                    this.UserName = xmlNode.InnerText;
                }

                xmlNode = xmlData.SelectSingleNode("LoginCommand");
                if (xmlNode != null)
                {
                    this.LoginCommand = xmlNode.InnerText;
                }
            }
        }
    }

    /// <summary>
    /// Data file path for the ASCII organizer; null when DataFile is absent.
    /// </summary>
    internal class IlsAsciiData
    {
        internal string DataFile
        {
            get;
            private set;
        }

        internal IlsAsciiData(XmlNode xmlData)
        {
            if (xmlData != null)
            {
                XmlNode xmlNode = xmlData.SelectSingleNode("DataFile");
                if (xmlNode != null)
                {
                    this.DataFile = xmlNode.InnerText;
                }
            }
        }
    }

    #endregion

    #region SectionData

    internal class IlsSectionData
    {
        #region Properties

        /// <summary>
        /// True for any non-null node that parses without an exception, whether or not an organizer
        /// name was recognised. False for a null node or after any exception.
        /// </summary>
        internal bool IsValid
        {
            get;
            private set;
        }

        // DataInfo
        internal IlsDataType DataType
        {
            get;
            private set;
        }

        internal IlsOrganizerType OrganizerType
        {
            get;
            private set;
        }

        internal IlsOperationType OperationType
        {
            get;
            private set;
        }

        internal bool IsSelected
        {
            get;
            private set;
        }

        // SyncOptions
        internal bool ConfirmChanges
        {
            get;
            private set;
        }

        internal bool ConfirmDeletes
        {
            get;
            private set;
        }

        internal bool HasActiveFilter
        {
            get;
            private set;
        }

        /// <summary>
        /// Stays at the enum's default value when SyncOptions has no ConflictResolution element.
        /// </summary>
        internal IlsConflictOptionType ConflictResolution
        {
            get;
            private set;
        }

        // TasksSpecific
        internal bool IncludeCompletedTasks
        {
            get;
            private set;
        }

        // CalendarSpecific
        internal IlsDateRangeType DateRangeType
        {
            get;
            private set;
        }

        /// <summary>
        /// FromDate and ToDate are set only for CustomDates calendar sections; otherwise they keep
        /// default(DateTime).
        /// </summary>
        internal DateTime FromDate
        {
            get;
            private set;
        }

        internal DateTime ToDate
        {
            get;
            private set;
        }

        /// <summary>
        /// DaysBeforeToday and DaysAfterToday are set only for DaysBeforeAfterToday calendar
        /// sections, and each stays 0 when its attribute is missing.
        /// </summary>
        internal int DaysBeforeToday
        {
            get;
            private set;
        }

        internal int DaysAfterToday
        {
            get;
            private set;
        }

        /// <summary>
        /// At most one of the organizer data properties from here on is set, matching
        /// OrganizerType; Yahoo and unmatched names set none.
        /// </summary>
        internal IlsDeviceData DeviceData
        {
            get;
            private set;
        }

        internal IlsMsOutlookData MsOutlookData
        {
            get;
            private set;
        }

        internal IlsOutlookExpressData OutlookExpressData
        {
            get;
            private set;
        }

        internal IlsLotusNotesData LotusNotesData
        {
            get;
            private set;
        }

        internal IlsGroupWiseData GroupWiseData
        {
            get;
            private set;
        }

        internal IlsAsciiData AsciiData
        {
            get;
            private set;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters: DataType is read first because LoadSyncOptions picks the tasks or
        /// calendar options by it. Operation and IsSelected are read only once the section is
        /// already valid.
        /// </summary>
        internal IlsSectionData(XmlNode xmlData)
        {
            try
            {
                if (xmlData != null)
                {
                    XmlNode xmlNode;

                    xmlNode = xmlData.SelectSingleNode("DataType");
                    if (xmlNode != null)
                    {
                        // Enum.Parse is case-sensitive; a text that is neither a member name nor a
                        // number throws and lands in the catch below. A missing DataType element
                        // leaves the enum default.
                        this.DataType = (IlsDataType)Enum.Parse(typeof(IlsDataType), xmlNode.InnerText);
                    }

                    bool loadOldOrganizer = false;

                    // SectionData marks the newer layout. Without it only the legacy Organizer
                    // element is read, and device and sync options stay unset.
                    xmlNode = xmlData.SelectSingleNode("SectionData");
                    if (xmlNode != null)
                    {
                        this.LoadOrganizerOptions(xmlNode);

                        // if organizer is unknown, let's try the legacy config
                        if (this.OrganizerType == IlsOrganizerType.Unknown)
                        {
                            // An unmatched EnglishName also triggers the legacy read, but device
                            // and sync options are still taken from SectionData.
                            loadOldOrganizer = true;
                        }

                        this.LoadDeviceOptions(xmlNode);
                        this.LoadSyncOptions(xmlNode);
                        this.IsValid = true;
                    }
                    else
                    {
                        loadOldOrganizer = true;
                    }                                      

                    if ( loadOldOrganizer)
                    {
                        // Marks the section valid even if the legacy name matches no organizer, so
                        // a valid section may keep OrganizerType unchanged.
                        this.LoadOldOrganizerOptions(xmlData);
                        this.IsValid = true;
                    }

                    if (this.IsValid)
                    {
                        xmlNode = xmlData.SelectSingleNode("Operation");
                        if (xmlNode != null)
                        {
                            // An unknown Operation text throws here after IsValid was set; the
                            // catch then turns the section invalid again.
                            this.OperationType = (IlsOperationType)Enum.Parse(typeof(IlsOperationType), xmlNode.InnerText);
                        }

                        xmlNode = xmlData.SelectSingleNode("IsSelected");
                        if (xmlNode != null)
                        {
                            // Selected only for the exact text "1".
                            this.IsSelected = (xmlNode.InnerText == "1");
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Properties assigned before the failure keep their values; only IsValid is reset,
                // and ConfigurationData discards such sections.
                LogService.Logger.Debug(ex);
                this.IsValid = false;
            }
        }


        private void LoadDeviceOptions(XmlNode xmlSectionData)
        {
            if (xmlSectionData != null)
            {
                XmlNode deviceDataNode = xmlSectionData.SelectSingleNode("DeviceData");
                if (deviceDataNode != null)
                {
                    this.DeviceData = new IlsDeviceData(deviceDataNode);
                }
            }
        }

        /// <summary>
        /// Joins only the node's own text and CDATA children, skipping child elements, then trims.
        /// The legacy Organizer element holds its name as text alongside elements such as
        /// NotesIniPath, whose text InnerText would include. For &lt;Organizer&gt;Lotus
        /// Notes&lt;NotesIniPath&gt;n.ini&lt;/NotesIniPath&gt;&lt;/Organizer&gt; this returns
        /// "Lotus Notes", where InnerText would give "Lotus Notesn.ini".
        /// </summary>
        private static string GetOwnText(XmlNode node)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
                {
                    sb.Append(child.Value);
                }
            }
            return sb.ToString().Trim();
        }

        private void LoadOldOrganizerOptions(XmlNode xmlData)
        {
            if (xmlData != null)
            {
                XmlNode xmlNode = xmlData.SelectSingleNode("Organizer");
                // A missing Organizer element gives an empty name, which matches no branch and
                // leaves OrganizerType unchanged.
                string sOrganizer = (xmlNode != null ? GetOwnText(xmlNode) : "");
                // Names must match exactly, including case; the same Organizer node is then handed
                // to the data class, which reads its child elements.
                if (string.Compare(sOrganizer, "Microsoft Outlook") == 0)
                {
                    this.OrganizerType = IlsOrganizerType.MicrosoftOutlook;
                    this.MsOutlookData = new IlsMsOutlookData(xmlNode);
                }
                else if (string.Compare(sOrganizer, "Microsoft Outlook Express") == 0)
                {
                    this.OrganizerType = IlsOrganizerType.OutlookExpress;
                    this.OutlookExpressData = new IlsOutlookExpressData(xmlNode);
                }
                else if (string.Compare(sOrganizer, "Lotus Notes") == 0)
                {
                    this.OrganizerType = IlsOrganizerType.LotusNotes;
                    this.LotusNotesData = new IlsLotusNotesData(xmlNode);
                }
                else if (string.Compare(sOrganizer, "Yahoo!") == 0)
                {
                    // Yahoo carries no extra settings, so no data object is created.
                    this.OrganizerType = IlsOrganizerType.Yahoo;
                }
                else if (string.Compare(sOrganizer, "Novell GroupWise") == 0)
                {
                    this.OrganizerType = IlsOrganizerType.GroupWise;
                    this.GroupWiseData = new IlsGroupWiseData(xmlNode);
                }
                else if (string.Compare(sOrganizer, "ASCII Importer/Exporter") == 0)
                {
                    this.OrganizerType = IlsOrganizerType.Ascii;
                    this.AsciiData = new IlsAsciiData(xmlNode);
                }
            }
        }

        private void LoadOrganizerOptions(XmlNode xmlSectionData)
        {
            if (xmlSectionData != null)
            {
                XmlNode organizerData = xmlSectionData.SelectSingleNode("Organizer");
                if (organizerData != null)
                {
                    XmlElement xmlEnglishNameElement = (organizerData.SelectSingleNode("EnglishName") as XmlElement); 
                    // Unlike the legacy path, the EnglishName text is used untrimmed, so
                    // surrounding whitespace makes the name match nothing.
                    string sOrganizer = (xmlEnglishNameElement != null ? xmlEnglishNameElement.InnerText : "");
                    if (string.Compare(sOrganizer, "Microsoft Outlook") == 0)
                    {
                        this.OrganizerType = IlsOrganizerType.MicrosoftOutlook;
                        // The data classes read children of the Organizer element, which are
                        // siblings of EnglishName.
                        this.MsOutlookData = new IlsMsOutlookData(organizerData);
                    }
                    else if (string.Compare(sOrganizer, "Microsoft Outlook Express") == 0)
                    {
                        this.OrganizerType = IlsOrganizerType.OutlookExpress;
                        this.OutlookExpressData = new IlsOutlookExpressData(organizerData);
                    }
                    else if (string.Compare(sOrganizer, "Lotus Notes") == 0)
                    {
                        this.OrganizerType = IlsOrganizerType.LotusNotes;
                        this.LotusNotesData = new IlsLotusNotesData(organizerData);
                    }
                    else if (string.Compare(sOrganizer, "Yahoo!") == 0)
                    {
                        this.OrganizerType = IlsOrganizerType.Yahoo;
                    }
                    else if (string.Compare(sOrganizer, "Novell GroupWise") == 0)
                    {
                        this.OrganizerType = IlsOrganizerType.GroupWise;
                        this.GroupWiseData = new IlsGroupWiseData(organizerData);
                    }
                    else if (string.Compare(sOrganizer, "ASCII Importer/Exporter") == 0)
                    {
                        this.OrganizerType = IlsOrganizerType.Ascii;
                        this.AsciiData = new IlsAsciiData(organizerData);
                    }
                }
            }
        }

        private void LoadSyncOptions(XmlNode xmlSectionData)
        {
            if (xmlSectionData != null)
            {
                XmlNode syncOptions = xmlSectionData.SelectSingleNode("SyncOptions");
                if (syncOptions != null)
                {
                    XmlElement xmlElement;

                    // Each confirmation attribute counts as true only for the exact value "1"; a
                    // missing attribute gives false.
                    xmlElement = (syncOptions.SelectSingleNode("Confirmation") as XmlElement);
                    if (xmlElement != null)
                    {
                        XmlAttribute xmlAttribute;
                        xmlAttribute = xmlElement.Attributes["changes"];
                        this.ConfirmChanges = (xmlAttribute != null && xmlAttribute.Value == "1");

                        xmlAttribute = xmlElement.Attributes["deletes"];
                        this.ConfirmDeletes = (xmlAttribute != null && xmlAttribute.Value == "1");
                    }

                    xmlElement = (syncOptions.SelectSingleNode("ConflictResolution") as XmlElement);
                    if (xmlElement != null)
                    {
                        XmlAttribute xmlAttribute = xmlElement.Attributes["option"];
                        // If the option attribute is absent or names no member, the exception
                        // reaches the constructor's catch and the whole section becomes invalid.
                        this.ConflictResolution = (IlsConflictOptionType)Enum.Parse(typeof(IlsConflictOptionType), xmlAttribute.Value);
                    }

                    xmlElement = (syncOptions.SelectSingleNode("FilterData") as XmlElement);
                    if (xmlElement != null)
                    {
                        XmlAttribute xmlAttribute = xmlElement.Attributes["hasActiveFilter"];
                        this.HasActiveFilter = (xmlAttribute != null && xmlAttribute.Value == "1");
                    }

                    // Uses the DataType already read by the constructor; for other data types the
                    // tasks and calendar settings keep their defaults.
                    if (this.DataType == IlsDataType.Tasks)
                    {
                        xmlElement = (syncOptions.SelectSingleNode("TasksSpecific") as XmlElement);
                        if (xmlElement != null)
                        {
                            XmlAttribute xmlAttribute = xmlElement.Attributes["includeCompletedTasks"];
                            this.IncludeCompletedTasks = (xmlAttribute != null && xmlAttribute.Value == "1");
                        }
                    }
                    else if (this.DataType == IlsDataType.Calendar)
                    {
                        xmlElement = (syncOptions.SelectSingleNode("CalendarSpecific") as XmlElement);
                        if (xmlElement != null)
                        {
                            XmlAttribute xmlAttribute = xmlElement.Attributes["dateRangeType"];
                            // dateRangeType must be present and valid, as with the conflict
                            // option; a failure invalidates the section.
                            this.DateRangeType = (IlsDateRangeType)Enum.Parse(typeof(IlsDateRangeType), xmlAttribute.Value);

                            if (this.DateRangeType == IlsDateRangeType.CustomDates)
                            {
                                xmlAttribute = xmlElement.Attributes["fromDate"];
                                // Dates are stored as Windows file times, counts of 100-nanosecond
                                // ticks from the file-time epoch in UTC; 864000000000 is one day
                                // after that epoch. Both attributes are required for CustomDates,
                                // and the results have DateTimeKind.Utc.
                                FromDate = DateTime.FromFileTimeUtc(long.Parse(xmlAttribute.Value));
                                xmlAttribute = xmlElement.Attributes["toDate"];
                                ToDate = DateTime.FromFileTimeUtc(long.Parse(xmlAttribute.Value));
                            }
                            else if (this.DateRangeType == IlsDateRangeType.DaysBeforeAfterToday)
                            {
                                xmlAttribute = xmlElement.Attributes["daysBeforeToday"];
                                if (xmlAttribute != null)
                                {
                                    // Non-numeric or out-of-range text throws and invalidates the
                                    // section.
                                    this.DaysBeforeToday = int.Parse(xmlAttribute.Value);
                                }

                                xmlAttribute = xmlElement.Attributes["daysAfterToday"];
                                if (xmlAttribute != null)
                                {
                                    this.DaysAfterToday = int.Parse(xmlAttribute.Value);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }

    #endregion
}
