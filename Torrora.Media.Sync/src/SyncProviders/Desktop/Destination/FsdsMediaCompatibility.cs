/*
 * Decides desktop destination compatibility from the synced items recorded in the given
 * transaction files. The constructor reads these files once into sets of managed paths. Derived
 * classes consult _managedMediaOnSource, and file-item paths are exposed through
 * ManagedFileItemsOnSource. Other items fall through to the status-based check of the device
 * destination base.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.DataAccess;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;


namespace Torrora.Media.Sync.SyncProviders.Desktop.Destination
{
    internal class FsdsMediaCompatibility: Device.Destination.DestinationMediaCompatibility
    {
        /// <summary>
        /// Holds the file path of every synced item in the transaction files and is shared with
        /// derived classes.
        /// </summary>
        protected HashSet<IFullPath> _managedMediaOnSource;
        private HashSet<IFilePath> _managedFileItemsOnSource;
        private IEnumerable<ISyncTransactionDataAccess> _sourceTransactionDataAccessFiles; 

        internal FsdsMediaCompatibility(ICapability capability, IEnumerable<ISyncTransactionDataAccess> transactionDataAccessFiles)
                : base(capability)
        {
            _managedMediaOnSource = new HashSet<IFullPath>();
            _managedFileItemsOnSource = new HashSet<IFilePath>();
            _sourceTransactionDataAccessFiles = transactionDataAccessFiles;
            LoadSourceMediaInformation();
        }

        public HashSet<IFilePath> ManagedFileItemsOnSource
        {
            get
            {
                return _managedFileItemsOnSource;
            }
        }

        public override bool IsCompatible(IMediaItem item)
        {
            IFsdsList list = item as IFsdsList;
            if (list != null && list.IsMissing)
            {
                // in case the content doesn't exist on the device(in the stored profile),
                // don't give it a chance to sync back to the device.
                return true;
            }
            return base.IsCompatible(item);
        }

        protected override bool GetItemCompatibility(IMediaItem item)
        {
            // Items without a location skip the status check and count as compatible.
            if (item.Location == null)
            {
                return true;
            }
            return base.GetItemCompatibility(item);
        }

        private void LoadSourceMediaInformation()
        {
            // Each file is read with DataAccessPolicy.AttemptUpgrade. Every value must be an
            // IManagedItem, or the cast throws.
            foreach (ISyncTransactionDataAccess transactionDataAccess in _sourceTransactionDataAccessFiles)
            {
                IDictionary<IMediaRef, ISyncedItem> sourceTemp = transactionDataAccess.GetSyncedItems(DataAccessPolicy.AttemptUpgrade);
                foreach (KeyValuePair<IMediaRef, ISyncedItem> kvp in sourceTemp)
                {
                    // This is an exact type comparison, so only keys of IntegerFsdsFileItemId
                    // itself, not derived types, add to the file-item set.
                    if (kvp.Key.GetType() == typeof(IntegerFsdsFileItemId))
                    {
                        _managedFileItemsOnSource.Add((IFilePath) ((IManagedItem) kvp.Value).FilePath);
                    }
                    
                    _managedMediaOnSource.Add(((IManagedItem) kvp.Value).FilePath);
                }
            }
        }  
    }
}
