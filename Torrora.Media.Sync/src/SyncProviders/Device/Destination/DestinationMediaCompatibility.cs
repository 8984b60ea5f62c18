/*
 * Decides whether media items are compatible with a destination device and caches each decision by
 * integer media id. IsCompatible sorts items into containers, library folders and single items.
 * Single items go through the cache, which calls the overridable GetItemCompatibility only the
 * first time an id is seen.
 */
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Device;



namespace Torrora.Media.Sync.SyncProviders.Device.Destination
{
    public class DestinationMediaCompatibility: DisposableBase, IContentCompatibility
    {
        private readonly ICapability _capability;

        private readonly Dictionary<IntegerMediaId, bool> _itemCompatibility;

        public DestinationMediaCompatibility(ICapability capability)
        {
            Validate.ParamNotNull(capability, "capability");
            _capability = capability;
            _itemCompatibility = new Dictionary<IntegerMediaId, bool>();
        }

        public ICapability Capability
        {
            get
            {
                return _capability;
            }
        }

        public virtual bool IsCompatible(IMediaItem item)
        {
            // A container is compatible if any item it contains is compatible. The loop does not
            // stop early, so every contained item gets its result cached. An empty container is
            // incompatible.
            if (item is IMediaItemProvider)
            {
                var container = ((IMediaItemProvider) item); 
                bool isAnyCompatible = false;
                foreach (var containedMedia in container.GetMediaItems<IMediaItem>())
                {
                    if (IsItemCompatible(containedMedia))
                    {
                        isAnyCompatible = true;
                    }
                }
                return isAnyCompatible;
            }
            if (item is ILibraryFolder)
            {
                return true;
            }
            return IsItemCompatible(item);
        }

        private bool IsItemCompatible(IMediaItem item)
        {
            IntegerMediaId mediaId = item.Id as IntegerMediaId;
            bool compatible = false;
            // Do not check for items without library id
            lock (_itemCompatibility)
            {
                // Items whose id is not an IntegerMediaId are never evaluated and return false.
                if (mediaId != null && (!_itemCompatibility.TryGetValue(mediaId, out compatible)))
                {
                    // We haven't yet checked this item
                    compatible = GetItemCompatibility(item);
                    _itemCompatibility[mediaId] = compatible;
                }
            }

            return compatible;
        }

        protected virtual bool GetItemCompatibility(IMediaItem item)
        {
            IMediaItemStatus status = item as IMediaItemStatus;
            // Only items that expose a status and were last seen as present or unknown on the
            // destination pass.
            return (status != null && 
                (
                    status.LastKnownDestinationStatus == MediaItemStatusDestination.Present || 
                    status.LastKnownDestinationStatus == MediaItemStatusDestination.Unknown
                ));
        }
    }
}
