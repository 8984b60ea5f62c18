using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Format;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncProviders;
using Videos;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.Videos
{
    /// <summary>
    /// This is a facade that encapsulates access to the media sync controller.
    /// Its purpose is to be wired up to the UI (View/ViewModel), allowing the user
    /// to sync their media. The sync may proceed in the background.
    /// </summary>
    public class VideoSyncProxy : FsdsSyncProxy
    {
        internal VideoSyncProxy(IProxyOperations controller, ISyncSourceProvider sourceProvider,
            ISyncDestinationProvider destinationProvider, IMediaItemComparer fileItemComparer,
            ProgressDataEventManager progressDataEventManager, MediaSource mediaSource)
            : base(controller, sourceProvider, destinationProvider, fileItemComparer, progressDataEventManager, mediaSource)
        {
        }

        /// <summary>
        /// Device support is checked first; a Valid item is then checked against destination
        /// compatibility. Any other status comes back unchanged, and disposal gives AssertFailed.
        /// </summary>
        public MediaItemStatus IsItemSupportedForSync(IFsdsFileItem fileItem, VideoInfo info)
        {            
            try
            {
                if (!VideoUtilities.IsVideoSupportedOnDevice(info))
                {
                    return MediaItemStatus.CircumstancesNotCompatibleWithDestinationDevice;
                }

                if (fileItem.LastKnownStatus == MediaItemStatus.Valid)
                {
                    var contentCompatibility = DestinationProvider.Compatibility;
                    return contentCompatibility.IsCompatible(fileItem) ?
                         MediaItemStatus.Valid :
                         MediaItemStatus.CircumstancesNotCompatibleWithDestinationDevice;
                }
            }
            catch (ObjectDisposedException)
            {
                return MediaItemStatus.AssertFailed;
            }

            return fileItem.LastKnownStatus;            
        }

        /// <summary>
        /// For every Fsds item on the device that is still in the library, path assignment is run
        /// again so renames are picked up; the returned path is discarded.
        /// </summary>
        public void ReassignPaths()
        {
            // We don't need to calculation "distinct" output keys as here output should be
            // same if we 100% guarantee same Id is unique each "path".
            foreach (var id in DestinationProvider.Content.GetExistingMediaIds<IntegerFsdsFileItemId>())
            {
                if (DestinationProvider.Content.IsMediaItemPresent(id))
                {
                    var item = Library[id];
                    if (item != null)
                    {
                        // Result ignored.
                        DestinationProvider.AssignedPaths.GetAssignedPathWithCheckForRenames(item);
                    }
                }
            }
        }
    }
}
