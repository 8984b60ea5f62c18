/*
 * Holds one Outlook folder as described by a folder XML element from the configuration layer: its
 * store and folder ids, parent, path, ancestor list, flags and access level. The
 * "StoreID,FolderID" string from ToString serves as the folder's identity. BuildConfigString in
 * MSOLDatasourceProvider sends it, and IsAncestorOf matches it against the ancestor list. Compare,
 * InSameStore and IsChildOf relate two folders by their ids, and callers fill Children through
 * AddChild to build a tree.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace iAnywhere.SyncApi.Translators.MSOL
{
    public class OLFolder
    {
        public enum AccessPerms
        {
            /// <summary>
            /// Several names share the value 1, so READONLY, Read, ReadOnly, ReadSend and
            /// ReadSendDelete all compare equal.
            /// </summary>
            NOACCESS =	0,
            READONLY =	1,
            WRITEONLY =	2,
            READWRITE =	3,
            // Names the Outlook folder dialog (MSOL.Interactions) and the organizer facade use.
            Read = READONLY, Write = WRITEONLY, NoPerms = NOACCESS,
            ReadOnly = READONLY, ReadSend = READONLY, ReadSendDelete = READONLY
        }
        #region Private Data Objects
        private String m_StoreID;
        private String m_FolderID;
        private String m_ParentID;
        private String m_DisplayName;
        private String m_FolderType;
        private String m_ContainerClass;
        private String m_Path;
        private String[] m_Ancestors;
        private Boolean m_RootFolder;
        private Boolean m_HasChildFolders;
        private Boolean m_IncludeSubFolders;
        private Boolean m_IncludeInSync;
        private Int64 m_FolderPermissions;
        private AccessPerms m_Access;
        /// <summary>
        /// Created for every instance, including one built from a null node, so Children is never
        /// null.
        /// </summary>
        private List<OLFolder> m_children = new List<OLFolder>();
        #endregion

        #region Constructors
        /// <summary>
        /// Every child element except IncludeInSync must be present, because each one is
        /// dereferenced. Permissions and Access must parse as Int64, an Access number outside 0 to
        /// 3 is kept as an unnamed enum value, and Ancestors is split on '|'.
        /// </summary>
        public OLFolder(XmlNode FolderNode)
        {
            // A null node gives empty strings, false flags and READWRITE access. Path and
            // Ancestors stay null in that case.
            if (null == FolderNode)
            {
                m_StoreID = "";
                m_FolderID = "";
                m_ParentID = "";
                m_DisplayName = "";
                m_FolderType = "";
                m_ContainerClass = "";
                m_RootFolder = false;
                m_HasChildFolders = false;
                m_IncludeSubFolders = false;
                m_IncludeInSync = false;
                m_FolderPermissions = 0;
                m_Access = AccessPerms.READWRITE;
                return;
            }
            // StoreID
            m_StoreID = FolderNode.SelectSingleNode("StoreID").InnerText;
            // FolderID
            m_FolderID = FolderNode.SelectSingleNode("FolderID").InnerText;
            // ParentID
            m_ParentID = FolderNode.SelectSingleNode("ParentID").InnerText;
            // DisplayName
            m_DisplayName = FolderNode.SelectSingleNode("DisplayName").InnerText;
            // FolderType
            m_FolderType = FolderNode.SelectSingleNode("FolderType").InnerText;
            // ContainerClass
            m_ContainerClass = FolderNode.SelectSingleNode("ContainerClass").InnerText;
            // Path
            m_Path = FolderNode.SelectSingleNode("Path").InnerText;
            // Permissions
            m_FolderPermissions = Int64.Parse(FolderNode.SelectSingleNode("Permissions").InnerText);
            // Access
            m_Access = (AccessPerms)Int64.Parse(FolderNode.SelectSingleNode("Access").InnerText);
            // Ancestors
            this.m_Ancestors = FolderNode.SelectSingleNode("Ancestors").InnerText.Split('|');
            //IsRootFolder
            if (FolderNode.SelectSingleNode("IsRootFolder").InnerText.ToLowerInvariant() == "true")
                m_RootFolder = true;
            else
                m_RootFolder = false;
            //HasChildFolders
            if(FolderNode.SelectSingleNode("HasChildFolders").InnerText.ToLowerInvariant() == "true")
                m_HasChildFolders = true;
            else
                m_HasChildFolders = false;
            //IncludeSubFolders
            if(FolderNode.SelectSingleNode("IncludeSubfolders").InnerText.ToLowerInvariant() == "true")
                m_IncludeSubFolders = true;
            else
                m_IncludeSubFolders = false;
            //IncludeInSync
            XmlNode IncludeInSyncNode = FolderNode.SelectSingleNode("IncludeInSync");
            // IncludeInSync is optional. When it is absent, the field keeps its default of false.
            if (IncludeInSyncNode != null)
            {
                // As with the other flags, only the text "true" in any letter case counts as true;
                // "1" or "yes" gives false.
                if (IncludeInSyncNode.InnerText.ToLowerInvariant() == "true")
                    m_IncludeInSync = true;
                else
                    m_IncludeInSync = false;
            }
        }
        #endregion

        public String StoreID
        {
            get { return m_StoreID; }
        }

        public String FolderID
        {
            get { return m_FolderID; }
        }

        public String ParentID
        {
            get { return m_ParentID; }
        }

        public String DisplayName
        {
            get { return m_DisplayName; }
            // DisplayName is the only settable property, and changing it also changes
            // FullFolderPath.
            set { m_DisplayName = value; }
        }

        public String FolderType
        {
            get { return m_FolderType; }
        }

        public String ContainerClass
        {
            get { return m_ContainerClass; }
        }

        public String FolderPath
        {
            get { return m_Path; }
        }

        public String FullFolderPath
        {
            // Plain concatenation with no separator added: Path "A/" and name "B" give "A/B". For
            // a folder built from a null node, the result is an empty string.
            get { return this.m_Path + m_DisplayName; }
        }

        public Boolean IsRootFolder
        {
            get { return m_RootFolder; }
        }

        public Boolean HasChildFolders
        {
            get { return m_HasChildFolders; }
        }

        public Boolean IncludeSubFolders
        {
            get { return m_IncludeSubFolders; }
        }

        public Boolean IncludeInSync
        {
            get { return m_IncludeInSync; }
        }

        public List<OLFolder> Children
        {
            get { return m_children; }
        }

        public override String ToString()
        {
            // Example: StoreID "S1" and FolderID "F1" give "S1,F1".
            return this.m_StoreID + "," + this.m_FolderID;
        }

        public Boolean Compare(OLFolder oFolder)
        {
            // Two folders are equal when both StoreID and FolderID match under String.Compare,
            // which is case-sensitive. A null argument gives false.
            if (null == oFolder) return false;

            if (String.Compare(this.m_StoreID, oFolder.StoreID) == 0 &&
                String.Compare(this.m_FolderID, oFolder.FolderID) == 0)
            {
                return true;
            }

            return false;
        }

        public Boolean InSameStore(OLFolder oFolder)
        {
            if (String.Compare(this.m_StoreID, oFolder.StoreID) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when both folders share a store and this folder's ParentID equals the other
        /// folder's FolderID. Deeper descendants give false.
        /// </summary>
        public Boolean IsChildOf(OLFolder oFolder)
        {
            // Make sure this is in the same store
            if (!this.InSameStore(oFolder))
                return false;

            // See if the this.ParentID == oFolder.FolderID
            if (String.Compare(this.m_ParentID, oFolder.FolderID) == 0)
            {
                return true;
            }

            return false;
        }

        public Boolean IsAncestorOf(OLFolder oFolder)
        {
            // Tests whether the other folder's "StoreID,FolderID" string is one of the entries
            // this folder read from its own Ancestors element.
            foreach(string s in this.m_Ancestors)
            {
                if (String.Compare(s, oFolder.ToString()) == 0)
                    return true;
            }


            return false;
        }

        public void AddChild(OLFolder oFolder)
        {
            // No duplicate or parent check is made, so the same folder can be added more than
            // once.
            this.m_children.Add(oFolder);
        }

        public AccessPerms GetAccessPermissions()
        {
            // Returns the level parsed from Access. The Permissions number is stored separately.
            return m_Access;
        }
    }
}
