using System.Collections.Generic;
using System.Linq;

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// The base for per-source folder selection: one primary folder plus any number of extra
    /// folders in SelectedFolders.
    /// </summary>
    public abstract class SyncFolderSettings
    {
        /// <summary>
        /// Returns the folder selected as the primary sync folder
        /// </summary>
        public abstract SyncFolderInfo PrimaryFolder { get; set; }

        /// <summary>
        /// Selects the default folder to sync
        /// </summary>
        public abstract bool SelectDefaultFolder();

        /// <summary>
        /// Selects another folder to sync
        /// </summary>
        public abstract bool SelectFolder(SyncFolderInfo syncFolderInfo);

        /// <summary>
        /// Removes a folder from the ones to sync
        /// </summary>
        public abstract bool RemoveFolder(SyncFolderInfo syncFolderInfo);

        /// <summary>
        /// The default folder to sync, determined by the component
        /// </summary>
        public SyncFolderInfo DefaultFolder { get; protected set; }

        /// <summary>
        /// Whether or not folder sync is available
        /// </summary>
        public bool IsFolderSyncingSupported { get; protected set; }
        
        /// <summary>
        /// List of available root folders to sync
        /// </summary>
        public List<SyncFolderInfo> AvailableTopLevelFolders { get; protected set; }

        /// <summary>
        /// List of folders currently selected to sync
        /// </summary>
        public List<SyncFolderInfo> SelectedFolders { get; protected set; }

        /// <summary>
        /// True only when the default folder is the single selected folder.
        /// </summary>
        public bool DefaultFolderSelected { get; protected set; }

        protected SyncFolderSettings() { }
    }
}
