/*
 * Reads and edits which Outlook folders are chosen for synchronization, through the iAnywhere MSOL
 * data source provider. The constructor checks its inputs, loads the preference group and
 * provider, then builds the default folder, the primary folder, the additional selected folders
 * and the root folders as OutlookSyncFolderInfo objects. SelectFolder,
 * RemoveFolder(SyncFolderInfo), SelectDefaultFolder and the PrimaryFolder setter change the
 * selection in memory and then push it: the folders are validated and saved, the preference group
 * is saved, and the provider is loaded again. Loading and saving run in delegates passed to the
 * engine's EnqueueTaskSynchronous, while folder listing reads the provider directly.
 * RemoveFolder(int) changes only the in-memory list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Configuration;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.Translators.MSOL;

namespace CalneVio.DataSync.PiSynchFacade
{
     /// <summary>
     /// This class handles iAnywhere.DataSync settings for synchronizing Outlook
     /// </summary>
    public class OutlookSyncFolderSettings : SyncFolderSettings
    {
        /// <summary>
        /// Engine whose EnqueueTaskSynchronous runs every preference-group load and save in this
        /// class.
        /// </summary>
        private SynchEngine _engine;

        /// <summary>
        /// Kept from the constructor argument; no member shown here reads it.
        /// </summary>
        private SyncObject _syncObject_;
        private OutlookDatasourcePreferenceGroup _preferenceGroup_;
        private MSOLDatasourceProvider _dataSourceProvider_;

        /// <summary>
        /// These three ids are filled once in the constructor and passed to the preference group's
        /// Initialize on every Read.
        /// </summary>
        private int _profileId = 0;
        private int _contractId = 0;
        private int _appId = 0;

        /// <summary>
        /// Backing field for PrimaryFolder, so loading can set the primary without running the
        /// setter's push.
        /// </summary>
        private OutlookSyncFolderInfo _primaryFolder = null;

        /// <summary>
        /// Constructor that reads the settings
        /// </summary>
        internal OutlookSyncFolderSettings(SynchConfigurationBase configBase, SynchEngine engine, SynchProfile profile, SyncObject syncObject_)
        {
            _engine = engine;

            // Assigned before the checks because IsFolderTypeCompatible, which each
            // OutlookSyncFolderInfo constructor calls, reads ConfigBase.Component.
            ConfigBase = configBase;
            _syncObject_ = syncObject_;

            if (null == configBase)
            {
                throw new ArgumentNullException("configBase", "A valid configuration base object is required");
            }
            if (configBase.TargetEndpoint != Endpoint.Outlook)
            {
                throw new ArgumentNullException("configBase", "Cannot instantiate for anything other than outlook.");
            }

            if (null == profile)
            {
                throw new InvalidOperationException("Failed to get active sync profile");
            }

            // The contract is picked by the configured component, and it supplies both the
            // contract id and the other-app id used by Read.
            Contract contract = profile.GetContract(ConfigBase.Component);
            if (null == contract)
            {
                throw new InvalidOperationException("Failed to get the contract for the active sync profile");
            }

            // The profile id comes from SyncAPI.ActiveProfile rather than from the profile
            // argument, which only supplies the contract.
            _profileId = SyncAPI.ActiveProfile.Id;
            _contractId = contract.ContractId;
            _appId = contract.OtherSyncAppId;
            
            // Read must run before the null check below, because it is what assigns
            // _dataSourceProvider_.
            this.Read();

            if (null == _dataSourceProvider_)
            {
                throw new InvalidOperationException("Failed to get config data source info object");
            }

            // Created before loading so that SelectFolder and RemoveFolder have a list to work on
            // even if loading fails partway.
            SelectedFolders = new List<SyncFolderInfo>();

            try
            {
                // If loading throws, the exception is logged and IsFolderSyncingSupported keeps
                // its default of false, so construction still succeeds.
                IsFolderSyncingSupported = LoadFolderSettings();
            }
            catch (Exception ex)
            {
                LogService.Logger.ErrorFormat("Failed to load Folder Settings with:{0}", ex);
            }
        }

        private void Read()
        {
            // Replaces both the preference group and the provider with fresh instances, so any
            // object read earlier from the old provider is no longer tied to them.
            _engine.EnqueueTaskSynchronous(delegate()
            {
                _preferenceGroup_ = new OutlookDatasourcePreferenceGroup();
                _preferenceGroup_.Initialize(_profileId, _contractId, _appId);
                _dataSourceProvider_ = (MSOLDatasourceProvider)_preferenceGroup_.GetDataProvider();
            });
        }

        /// <summary>
        /// Configuration base object used by iAnywhere.DataSync
        /// </summary>
        private SynchConfigurationBase ConfigBase { get; set; }

        /// <summary>
        /// Stores the current synchronized folder type
        /// </summary>
        public string SelectedFolderType { get; private set; }

        /// <summary>
        /// The primary Outlook folder to synchronize, switch the primary when removing folders
        /// </summary>
        public override SyncFolderInfo PrimaryFolder
        {
            get
            {
                return _primaryFolder;
            }
            set
            {
                // A value that is not an OutlookSyncFolderInfo becomes null. Each assignment
                // immediately pushes the whole selection to the engine.
                _primaryFolder = value as OutlookSyncFolderInfo;
                this.PushChangeToIanywhere();
            }
        }

        /// <summary>
        /// Constant defining the default message class
        /// </summary>
        public static int DefaultMsgClassNameId
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Loads the Outlook folder settings using iAnywhere.DataSync and parses the data into the correct values
        /// </summary>
        internal bool LoadFolderSettings()
        {
            if (null == _dataSourceProvider_)
            {
                LogService.Logger.Error("Error - no valid config data source info object");
                return false;
            }

            // Without a default folder nothing else is loaded, and the method reports that folder
            // syncing is unsupported.
            OLFolder defaultSyncFolder = _dataSourceProvider_.DefaultFolder;
            if (null == defaultSyncFolder)
            {
                LogService.Logger.Error("Error - DataSource could not give a valid default folder");
                return false;
            }

            DefaultFolder = new OutlookSyncFolderInfo(this, defaultSyncFolder);

            try
            {
                // Written to the field, not the property, so that reading the stored selection
                // does not save it straight back.
                this._primaryFolder = new OutlookSyncFolderInfo(this, this._dataSourceProvider_.SelectedFolder);

                if (null == SelectedFolders)
                {
                    SelectedFolders = new List<SyncFolderInfo>();
                }
                SelectedFolders.Add(PrimaryFolder);
                // The folder type is taken only from the primary folder, not from the additional
                // ones.
                SelectedFolderType = PrimaryFolder.FolderType;
                
                //  Load any additional sync folders for this data source
                if (null == SelectedFolders)
                {
                    throw new ArgumentOutOfRangeException("Additional Sync Folders present without any SelectedFolders");
                }
                // Additional folders are appended after the primary, so the primary sits at index
                // 0 right after loading.
                foreach (OLFolder syncFolder in _dataSourceProvider_.AdditionalFolders)
                {
                    OutlookSyncFolderInfo folder = new OutlookSyncFolderInfo(this, syncFolder);
                    SelectedFolders.Add(folder);
                }

                // True only when the primary equals the default folder by StoreId and FolderId and
                // there are no additional folders; with the default as primary plus one additional
                // folder, Count is 2 and the flag is false.
                DefaultFolderSelected = PrimaryFolder == DefaultFolder && SelectedFolders.Count == 1;

                foreach (OLFolder syncFolder in _dataSourceProvider_.RootFolders)
                {
                    OutlookSyncFolderInfo folder = new OutlookSyncFolderInfo(this, syncFolder);

                    // Created lazily, so if the provider reports no root folders
                    // AvailableTopLevelFolders stays as it was, possibly null.
                    if (AvailableTopLevelFolders == null)
                    {
                        AvailableTopLevelFolders = new List<SyncFolderInfo>();
                    }

                    this.AvailableTopLevelFolders.Add(folder);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building folders returns false, leaving whatever lists were
                // filled before the exception.
                LogService.Logger.Error("Failed to load sync folder info", ex);
                return false;
            }

            // Folder syncing counts as supported when the default folder alone is selected, or
            // when at least one root folder is available to choose from.
            if (!DefaultFolderSelected && (null == AvailableTopLevelFolders || 0 >= AvailableTopLevelFolders.Count))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the given folder's children and adds them into its SubFolders property
        /// </summary>
        public bool LoadSubFolders(SyncFolderInfo parentFolderInfo)
        {
            if (null == _dataSourceProvider_)
            {
                LogService.Logger.Error("Error - no valid config data source info object");
                return false;
            }

            try
            {
                // Asks the provider for the children of the parent's underlying OLFolder, passed
                // in its string form with an empty first argument.
                OLFolder[] subFolders = _dataSourceProvider_.GetAvailableDataSources(string.Empty, ((parentFolderInfo as OutlookSyncFolderInfo)._OlFoler_).ToString()).ToArray();

                foreach (OLFolder syncFolder in subFolders)
                {
                    OutlookSyncFolderInfo folder = new OutlookSyncFolderInfo(this, syncFolder);
                    // AddSubFolder only adds when the parent's list already exists; the SubFolders
                    // getter creates that list before calling this method, which is how the
                    // children end up there.
                    parentFolderInfo.AddSubFolder(folder);
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("Failed to load sync folder info", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks whether a given folder is compatible with the current connection
        /// </summary>
        internal bool IsFolderTypeCompatible(SyncFolderInfo folderInfo)
        {
            // KnownFolderType is set only for the four recognised numeric folder types, so
            // unrecognised or unparsable types and root folders are never compatible, and a
            // compatible folder must match the configured component.
            return (!folderInfo.IsRootFolder
                && folderInfo.KnownFolderType != null
                && folderInfo.KnownFolderType == ConfigBase.Component);
        }

        /// <summary>
        /// Adds a folder to the synced folders list
        /// </summary>
        public override bool SelectFolder(SyncFolderInfo folderInfo)
        {
            // Rejects null, root folders and folders whose type does not match the component,
            // without touching the selection.
            if (null == folderInfo || !IsFolderTypeCompatible(folderInfo))
            {
                LogService.Logger.ErrorFormat("Invalid folder to select");
                return false;
            }

            // The == operator compares StoreId and FolderId, so a separately built object for an
            // already selected folder returns true with no push.
            foreach (SyncFolderInfo folder in SelectedFolders)
            {
                if (folder == folderInfo)
                {
                    return true;
                }
            }

            // The folder is added before the push, and it stays in SelectedFolders even when the
            // push reports failure.
            SelectedFolders.Add(folderInfo);
            if (!PushChangeToIanywhere())
            {
                LogService.Logger.ErrorFormat("Failed to validate and save sync folder. Name: {0}", folderInfo.DisplayName);
                return false;
            }
            // Cleared only after a successful push, since the selection now holds more than the
            // default folder.
            DefaultFolderSelected = false;
            return true;
        }

        /// <summary>
        /// Pushes the changes to iAnywhere.DataSync
        /// </summary>
        private bool PushChangeToIanywhere()
        {
            // Stays 0 if the delegate never assigns it; after the delegate it holds the sum of the
            // validate and save return codes.
            int result = 0;
            _engine.EnqueueTaskSynchronous(delegate()
            {
                // Every selected folder other than PrimaryFolder takes one slot. Example: with 3
                // selected folders including the primary there are 2 extra slots.
                OLFolder[] additionalFolders = new OLFolder[SelectedFolders.Count(f => f != PrimaryFolder)];

                // Walks SelectedFolders in order, skipping the primary, so additionalFolders keeps
                // the list order of the non-primary folders.
                int index = 0, newIndex = 0;
                for (; index < SelectedFolders.Count; ++index)
                {
                    if (SelectedFolders[index] == PrimaryFolder)
                    {
                        continue;
                    }

                    additionalFolders[newIndex] = ((OutlookSyncFolderInfo)SelectedFolders[index])._OlFoler_;
                    ++newIndex;
                }

                // The primary is passed on its own and all other selected folders are passed as
                // the additional array.
                result = _dataSourceProvider_.ValidateSelectedFolders(
                    ((OutlookSyncFolderInfo)PrimaryFolder)._OlFoler_,
                    false, additionalFolders);

                result += _dataSourceProvider_.SaveSelectedFolders();

                // The preference group is saved and then loaded again with Read, so later calls
                // work on the stored state.
                _preferenceGroup_.SavePreferenceGroup();
                Read();
            });

            // Success requires the validate and save return codes to add up to 0.
            return 0 == result;
        }

        /// <summary>
        /// Used when the user is presented with a checkbox list to select and remove folders
        /// </summary>
        /// <param name="folderIndex">The index of the folder in the selected folders list</param>
        public bool RemoveFolder(int folderIndex)
        {
            // Removes the folder from memory only; nothing is pushed to the sync engine. If the
            // primary folder is removed, the first remaining folder becomes the primary.
            SyncFolderInfo removed = SelectedFolders[folderIndex];
            SelectedFolders.RemoveAt(folderIndex);
            if (removed == _primaryFolder && SelectedFolders.Count > 0)
            {
                _primaryFolder = SelectedFolders[0] as OutlookSyncFolderInfo;
            }
            // Returns true whenever the index is valid; an index out of range throws from the list
            // access above.
            return true;
        }

        /// <summary>
        /// Removes a given folder from the synced folders list
        /// </summary>
        public override bool RemoveFolder(SyncFolderInfo folderInfo)
        {
            if (null == folderInfo)
            {
                throw new ArgumentNullException("folderInfo");
            }

            if (!SelectedFolders.Contains(folderInfo))
            {
                throw new ArgumentException("Parameter is not contained in the Selected Folders list", "folderInfo");
            }

            // Removing the only selected folder does not empty the list; it falls back to the
            // default folder, which rebuilds the list as just that folder.
            if (SelectedFolders.Count == 1)
            {
                return this.SelectDefaultFolder();
            }

            // By this point the list held at least two folders, so at least one remains after
            // removal.
            SelectedFolders.Remove(folderInfo);

            bool val = false;

            if (PrimaryFolder == folderInfo)
            {
                if (0 == SelectedFolders.Count)
                {
                    val = this.SelectDefaultFolder();
                }
                else
                {
                    // Assigning PrimaryFolder already pushes through its setter; val takes the
                    // result of the explicit push that follows.
                    PrimaryFolder = SelectedFolders[0];
                    val = PushChangeToIanywhere();
                }
            }
            else
            {
                val = PushChangeToIanywhere();
            }

            if (!val)
            {
                LogService.Logger.ErrorFormat(
                    "Failed to validate and set primary sync folder: {0}",
                    PrimaryFolder.DisplayName);
            }

            return val;
        }

        /// <summary>
        /// Sets the default folder to be synchronized
        /// </summary>
        public override bool SelectDefaultFolder()
        {
            // Set before the engine call, so the flag is true whether or not the push succeeds.
            DefaultFolderSelected = true;
            int result = 0;
            _engine.EnqueueTaskSynchronous(delegate()
            {
                // Validates the default folder as primary with an empty additional-folder array,
                // so every other selection is dropped from the stored settings.
                result = _dataSourceProvider_.ValidateSelectedFolders(((OutlookSyncFolderInfo)DefaultFolder)._OlFoler_, false, new OLFolder[] { });
                result += _dataSourceProvider_.SaveSelectedFolders();
                _preferenceGroup_.SavePreferenceGroup();
                Read();
            });
            if (0 != result)
            {
                LogService.Logger.ErrorFormat(
                    "Failed to validate and set Default folder as primary sync folder. ");
            }
            else
            {
                // The in-memory list is replaced only after a successful push; on failure
                // SelectedFolders keeps its previous contents.
                SelectedFolders = new List<SyncFolderInfo>();
                SelectedFolders.Add(DefaultFolder);
                // Assigning through the property runs one more push, with the default folder as
                // the only selected folder.
                PrimaryFolder = SelectedFolders[0];
            }

            return 0 == result;
        }
    }
}
