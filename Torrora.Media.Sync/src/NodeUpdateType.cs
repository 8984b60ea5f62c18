using CalneVio.Services.Device.Remote;
using Torrora.Media.DataAccess.DbHelper;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Describes whether changes to a SyncNode are added or removed.
    /// </summary>
    public enum NodeUpdateType
    {
        /// <summary>
        /// Tells whether a node was added to or removed from the set.
        /// </summary>
        Added,
        Removed
    }
}
