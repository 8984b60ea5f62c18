using System;
using System.Collections.Generic;
using iAnywhere.SyncApi.Translators.MSOL;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// Holds the information for a generic synchronizable folder
    /// </summary>
    public abstract class SyncFolderInfo
    {
        /// <summary>
        /// Folder display name
        /// </summary>
        public string DisplayName { get; protected set; }

        /// <summary>
        /// Path to the folder, MAPI path for Outlook
        /// </summary>
        public string FolderPath { get; protected set; }

        /// <summary>
        /// Whether the folder can be selected to be synchronized
        /// </summary>
        public bool IsSelectable { get; protected set; }

        /// <summary>
        /// Type of the folder, MAPI type for Outlook
        /// </summary>
        public string FolderType { get; protected set; }

        /// <summary>
        /// Whether the folder is a root folder
        /// </summary>
        public bool IsRootFolder { get; protected set; }

        /// <summary>
        /// Whether the folder has child folders
        /// </summary>
        public bool HasChildFolders { get; protected set; }

        /// <summary>
        /// Implementations decide what counts as one store; a folder of another kind is never in
        /// the same store.
        /// </summary>
        public abstract bool InSameStore(SyncFolderInfo otherFolder);

        /// <summary>
        /// Equality is by identity in the sync source, not by reference, so the operators below and
        /// list lookups depend on it.
        /// </summary>
        public abstract override bool Equals(object obj);
        public abstract override int GetHashCode();

        /// <summary>
        /// Null-aware equality: two nulls are equal, one null is not, otherwise Equals decides.
        /// </summary>
        public static bool operator ==(SyncFolderInfo a, SyncFolderInfo b)
        {
            return object.ReferenceEquals(a, b) || ((object)a != null && (object)b != null && a.Equals(b));
        }

        public static bool operator !=(SyncFolderInfo a, SyncFolderInfo b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Whether a folder is read only or not, if the folder is read only it cannot be synchronized
        /// </summary>
        public bool IsReadOnly { get; protected set; }

        /// <summary>
        /// Type of the folder, known PIM folder types
        /// </summary>
        public PiCategory? KnownFolderType { get; protected set; }

        /// <summary>
        /// A list of this folder's subfolders
        /// </summary>
        public abstract List<SyncFolderInfo> SubFolders { get; }
        /// <summary>
        /// Only called while filling SubFolders; implementations may ignore the call when the list
        /// is not yet created.
        /// </summary>
        internal abstract void AddSubFolder(SyncFolderInfo folderInfo);

        /// <summary>
        /// Default constructor
        /// </summary>
        protected SyncFolderInfo() { }
    }

    /// <summary>
    /// Holds the information for an Outlook folder
    /// </summary>
    public class OutlookSyncFolderInfo : SyncFolderInfo
    {
        /// <summary>
        /// Stays null until SubFolders is first read, which marks the subfolders as not loaded yet.
        /// </summary>
        private List<SyncFolderInfo> _subFolders = null;

        /// <summary>
        /// Sync API outlook folder info
        /// </summary>
        internal OLFolder _OlFoler_ { get; private set; }

        /// <summary>
        /// Outlook settings object containing this folder info
        /// </summary>
        private OutlookSyncFolderSettings FolderSettings { get; set; }

        /// <summary>
        /// OutlookID where the folder is located in
        /// </summary>
        public string StoreId { get; private set; }

        /// <summary>
        /// Outlook folder ID
        /// </summary>
        public string FolderId { get; private set; }

        /// <summary>
        /// Outlook folder's parent ID
        /// </summary>
        public string ParentId { get; private set; }

        /// <summary>
        /// Outlook folder's container class, describes the types of items the folder is meant for.
        /// </summary>
        public string ContainerClass { get; private set; }

        /// <summary>
        /// Copied from the sync folder when the object is built and never changed afterwards.
        /// </summary>
        public bool IncludeSubFolders { get; private set; }

        internal OutlookSyncFolderInfo(OutlookSyncFolderSettings folderSettings, OLFolder folder)
        {
            _OlFoler_ = folder;

            FolderPath = folder.FullFolderPath;

            FolderSettings = folderSettings;

            StoreId = _OlFoler_.StoreID;
            FolderId = _OlFoler_.FolderID;
            ParentId = _OlFoler_.ParentID;

            DisplayName = _OlFoler_.DisplayName;
            FolderType = _OlFoler_.FolderType;
            ContainerClass = _OlFoler_.ContainerClass;

            IsRootFolder = _OlFoler_.IsRootFolder;
            HasChildFolders = _OlFoler_.HasChildFolders;
            IncludeSubFolders = _OlFoler_.IncludeSubFolders;

            // Any read-only permission level makes the folder read only, and a read-only folder is
            // never selectable.
            OLFolder.AccessPerms perms = folder.GetAccessPermissions();
            IsReadOnly = (perms == OLFolder.AccessPerms.ReadOnly
                || perms == OLFolder.AccessPerms.ReadSend
                || perms == OLFolder.AccessPerms.ReadSendDelete);

            int intType = 0;

            // A folder type that is not numeric leaves intType at 0, which falls to the default
            // case and gives no known type.
            int.TryParse(_OlFoler_.FolderType, out intType);

            // Only these four numeric types map to a category; any other type makes
            // KnownFolderType null and the folder unselectable.
            switch (intType)
            {
                case 1002: KnownFolderType = global::CalneVio.DataSync.PiSynchFacade.PiCategory.Calendar; break;
                case 1003: KnownFolderType = global::CalneVio.DataSync.PiSynchFacade.PiCategory.Contacts; break;
                case 1005: KnownFolderType = global::CalneVio.DataSync.PiSynchFacade.PiCategory.Notes; break;
                case 1006: KnownFolderType = global::CalneVio.DataSync.PiSynchFacade.PiCategory.Tasks; break;
                default: KnownFolderType = null; break;
            }

            // Must run after KnownFolderType and IsRootFolder are set, because the compatibility
            // check reads both.
            IsSelectable = FolderSettings.IsFolderTypeCompatible(this) && !IsReadOnly;

            PiSynchFacade.LogService.Logger.DebugFormat(
                "Folder {0} of {2} type has {1} access and is {3}selectable",
                folder.DisplayName, Enum.GetName(typeof(OLFolder.AccessPerms), perms),
                intType, IsSelectable ? "" : "not ");
        }

        /// <summary>
        /// Checks whether an object is an OutlookSyncFolderInfo and its StoreID and FolderID are the same as this one's
        /// </summary>
        public override bool Equals(object obj)
        {
            if (null == obj)
            {
                return false;
            }
            if (!(obj is OutlookSyncFolderInfo))
            {
                return false;
            }
            // Two folders are equal when both StoreId and FolderId match, using a
            // culture-sensitive string compare.
            return 0 == String.Compare(StoreId, ((OutlookSyncFolderInfo)obj).StoreId)
                && 0 == String.Compare(FolderId, ((OutlookSyncFolderInfo)obj).FolderId);
        }

        /// <summary>
        /// These overloads are chosen when both operands are typed as OutlookSyncFolderInfo, and
        /// they match the base class operators.
        /// </summary>
        public static bool operator !=(OutlookSyncFolderInfo a, OutlookSyncFolderInfo b)
        {
            return !(a == b);
        }

        public static bool operator ==(OutlookSyncFolderInfo a, OutlookSyncFolderInfo b)
        {
            return object.ReferenceEquals(a, b) || ((object)a != null && (object)b != null && a.Equals(b));
        }

        public override int GetHashCode()
        {
            // Must stay consistent with Equals. StoreId and FolderId must not be null or this
            // throws.
            return StoreId.GetHashCode() ^ FolderId.GetHashCode();
        }

        /// <summary>
        /// Checks if a folder is in the same store as another
        /// </summary>
        /// <param name="otherFolder"> The folder to be compared against </param>
        /// <returns> If the folders are an Outlook folders, it returns true if they are in the same store </returns>
        public override bool InSameStore(SyncFolderInfo otherFolder)
        {
            if (null == otherFolder)
            {
                return false;
            }
            if (!(otherFolder is global::CalneVio.DataSync.PiSynchFacade.OutlookSyncFolderInfo))
            {
                return false;
            }

            return 0 == String.Compare(StoreId, ((global::CalneVio.DataSync.PiSynchFacade.OutlookSyncFolderInfo)otherFolder).StoreId);
        }

        /// <summary>
        /// Checks whether a folder is the parent of another
        /// </summary>
        /// <param name="otherFolder"> The folder to be compared against </param>
        /// <returns> If the folders are Outlook folders, it returns true if otherFolder is the parent of the caller folder </returns>
        public bool IsChildOf(SyncFolderInfo otherFolder)
        {
            if (!InSameStore(otherFolder))
            {
                return false;
            }

            // InSameStore has already confirmed otherFolder is an OutlookSyncFolderInfo, so this
            // cast cannot fail.
            return 0 == (String.Compare(ParentId, ((OutlookSyncFolderInfo)otherFolder).FolderId));
        }

        /// <summary>
        /// Returns a list of the subfolders this folder contains
        /// </summary>
        public override List<SyncFolderInfo> SubFolders
        {
            get
            {
                // Loaded lazily and only once. The empty list is assigned before LoadSubFolders
                // runs so that AddSubFolder has a list to add to.
                if (_subFolders == null)
                {
                    _subFolders = new List<SyncFolderInfo>();

                    // If loading fails, the list keeps whatever was added and is not tried again.
                    if (HasChildFolders && FolderSettings != null)
                    {
                        if (!FolderSettings.LoadSubFolders(this))
                        {
                            PiSynchFacade.LogService.Logger.ErrorFormat("Failed to load sub-folders for folder {0}", DisplayName);
                        }
                    }
                }
                return _subFolders;
            }
        }

        /// <summary>
        /// Adds a subfolder to this folder's list of subfolders
        /// </summary>
        internal override void AddSubFolder(SyncFolderInfo subFolder)
        {
            // Adds are dropped unless SubFolders has started loading.
            if (_subFolders != null)
            {
                _subFolders.Add(subFolder);
            }
        }
    }
}
