/*
 * Treats all video content bound for the device as compatible, item by item, and passes the
 * capability and transaction data access files to the base class unchanged.
 */
using System.Collections.Generic;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Destination
{
    /// <summary>
    /// DestinationMediaCompatibility object for video device sync content
    /// </summary>
    internal sealed class VideoSyncMediaCompatibility : FsdsMediaCompatibility
    {
        internal VideoSyncMediaCompatibility(ICapability capability, IEnumerable<ISyncTransactionDataAccess> transactionDataAccessFiles)
            : base(capability, transactionDataAccessFiles)
        {           
        }

        /// <summary>
        /// Every item is accepted, whatever its type or state.
        /// </summary>
        protected override bool GetItemCompatibility(IMediaItem item)
        {
            return true;
        }
    }
}
