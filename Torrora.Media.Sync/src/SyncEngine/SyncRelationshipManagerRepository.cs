/*
 * Keeps one SyncRelationshipManager per relationship file for a single target node, creating each
 * on first request from a media source. The file lives in a per-node folder under the synced-items
 * cache, named from the media pair plus ".dat". All access to the manager dictionary goes through
 * one lock. SaveAll, BlackListAllRelationships and DeleteAll copy the managers under that lock and
 * then work on the copy outside it. Dispose disposes every open manager and empties the
 * dictionary.
 */
using System.Collections.Generic;
using Torrora.Application.Utilities;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Sync.SyncNodes;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Operations around the repository of SyncRelationshipManagers for a target node.
    /// </summary>
    public class SyncRelationshipManagerRepository : DisposableBase
    {
        /// <summary>
        /// Formatted as eight uppercase hex digits to name this node's cache folder, so a pin of
        /// 255 gives the folder "000000FF".
        /// </summary>
        private readonly uint _targetNodePin;
        private readonly IDesktopNode _desktopNode;
        /// <summary>
        /// Maps each relationship file path to its open manager, so repeated requests for the same
        /// media pair share one manager.
        /// </summary>
        private readonly Dictionary<IFilePath, SyncRelationshipManager> _syncRelationshipManagers;
        private readonly object _syncRelationshipManagersLock = new object();

        /// <summary>
        /// Constructor for SyncRelationshipManagerRepository.
        /// </summary>
        public SyncRelationshipManagerRepository(uint targetNodePin, INode desktopNode)
        {
            _targetNodePin = targetNodePin;
            // A node that is not an IDesktopNode makes this cast throw InvalidCastException, while
            // a null node passes through as null.
            _desktopNode = (IDesktopNode)desktopNode;
            _syncRelationshipManagers = new Dictionary<IFilePath, SyncRelationshipManager>();
        }

        /// <summary>
        /// Returns a sync relationship manager for a given media source.
        /// </summary>
        public SyncRelationshipManager GetManager(MediaSource mediaSource)
        {
            SyncRelationshipManager output;
            lock (_syncRelationshipManagersLock)
            {
                SyncMediaPair syncMediaPair = SyncMediaPairHelper.ToSyncMediaPair(mediaSource, _desktopNode);
                // The key depends only on the media pair, so every media source that maps to the
                // same pair reuses one manager and one file.
                IFilePath syncRelationshipFile = GetSyncRelationshipFile(syncMediaPair);
                if (!_syncRelationshipManagers.TryGetValue(syncRelationshipFile, out output))
                {
                    // iTunes and WMP pairs get a music manager, while FSDS and any other pair
                    // value get a visual-media manager.
                    switch (syncMediaPair)
                    {
                        case SyncMediaPair.iTunes:
                        case SyncMediaPair.WMP:
                            output = new MusicSyncRelationshipManager(syncRelationshipFile);
                            break;
                        case SyncMediaPair.FSDS:
                        default:
                            output = new VisualMediaSyncRelationshipManager(syncRelationshipFile);
                            break;
                    }
                    // The add runs only after the lookup missed and inside the same lock, so two
                    // concurrent callers cannot both insert the same key.
                    _syncRelationshipManagers.Add(syncRelationshipFile, output);
                }
            }
            return output;
        }

        /// <summary>
        /// Returns the filename associated with a SyncMediaPair.
        /// </summary>
        private IFilePath GetSyncRelationshipFile(SyncMediaPair syncPair)
        {
            IFolderPath cacheFolderForNode = Constants.MediaSyncConstantFolders.SyncedItemsCache.Combine<IFolderPath>(_targetNodePin.ToString("X8"));
            return cacheFolderForNode.ChildFileWithExtension(syncPair.ToString(), "dat");
        }

        /// <summary>
        /// Saves all open SyncRelationshipManagers.
        /// </summary>
        public void SaveAll()
        {
            List<SyncRelationshipManager> managersToSave;
            lock (_syncRelationshipManagersLock)
            {
                // Save runs on this copy outside the lock, so GetManager is not held up meanwhile;
                // managers added during the loop are not saved by this call.
                managersToSave = new List<SyncRelationshipManager>(_syncRelationshipManagers.Values);
            }

            foreach (SyncRelationshipManager manager in managersToSave)
            {
                manager.Save();
            }
        }

        /// <summary>
        /// Blacklists all sync relationships.
        /// </summary>
        public void BlackListAllRelationships()
        {
            List<SyncRelationshipManager> managersToDelete;
            lock (_syncRelationshipManagersLock)
            {
                managersToDelete = new List<SyncRelationshipManager>(_syncRelationshipManagers.Values);
            }

            foreach (SyncRelationshipManager manager in managersToDelete)
            {
                foreach (SyncRelationship relationship in manager.GetAllSyncRelationships())
                {
                    // The OR sets the blacklist bit and keeps the other flags; nothing here calls
                    // Save.
                    relationship.SyncMask |= SyncMask.UserBlacklistedItem;
                }
            }
        }

        /// <summary>
        /// Deletes all sync relationships.
        /// </summary>
        public void DeleteAll()
        {
            List<SyncRelationshipManager> managersToDelete;
            lock (_syncRelationshipManagersLock)
            {
                managersToDelete = new List<SyncRelationshipManager>(_syncRelationshipManagers.Values);
                // The dictionary is cleared in the same lock as the copy, so a later GetManager
                // builds a fresh manager instead of returning a deleted one.
                _syncRelationshipManagers.Clear();
            }

            foreach (SyncRelationshipManager manager in managersToDelete)
            {
                manager.Delete();
            }

            // The whole node folder is removed only when no manager was open; otherwise only the
            // open managers delete their own files.
            if (managersToDelete.Count == 0)
            {
                // if there are no existing sync relationship managers, delete the target device folder
                IFolderPath targetFolderInCache = Constants.MediaSyncConstantFolders.SyncedItemsCache.CombineFolder(_targetNodePin.ToString("X8"));
                targetFolderInCache.TryDelete(FolderDeleteOptions.AllFilesAndFolders);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose for SyncRelationshipManagerRepository.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose all open relationship managers
                lock (_syncRelationshipManagersLock)
                {
                    // Disposal happens inside the lock, so GetManager cannot hand out a manager
                    // while it is being disposed.
                    foreach (SyncRelationshipManager manager in _syncRelationshipManagers.Values)
                    {
                        manager.Dispose();
                    }

                    _syncRelationshipManagers.Clear();
                }
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
