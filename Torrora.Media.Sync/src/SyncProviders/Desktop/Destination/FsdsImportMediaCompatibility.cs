/*
 * Narrows the desktop compatibility check for imports. An item whose location is already among the
 * managed media paths loaded from the source transaction files counts as incompatible.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Destination
{
    internal sealed class FsdsImportMediaCompatibility: FsdsMediaCompatibility
    {
        internal FsdsImportMediaCompatibility(ICapability capability, IEnumerable<ISyncTransactionDataAccess> transactionDataAccessFiles)
            : base(capability, transactionDataAccessFiles)
        {
        }

        protected override bool GetItemCompatibility(IMediaItem item)
        {
            if (item.Location != null)
            {
                bool isManagedMediaOnSource = _managedMediaOnSource.Contains((IFullPath) item.Location);
                return (!isManagedMediaOnSource && base.GetItemCompatibility(item));
            }
            // Items with no location are compatible, as in the base rule.
            return true;
        }
    }
}
