/*
 * Builds the sync set for video items from a destination's assigned paths. Create computes a
 * default bitrate, puts it into a transcoded-size calculator, and places that calculator in one
 * shared context. The size-on-disk calculator and the default filter are built from that context
 * and combined into an item collection. That collection is then paired with a folder tree typed
 * for IFsdsFileItem thumbnails.
 */
using System.Collections.Generic;
using Torrora.Media.Device;
using Torrora.Common.Filesystem;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncSets.Components;
using Torrora.Media.Sync.SyncSets.Components.Calculator;
using Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize;
using Torrora.Media.Sync.SyncSets.Components.Filter;
using Torrora.Media.Sync.SyncSets.Folder;
using Torrora.Application.Utilities;
using Videos;

namespace Torrora.Media.Sync.SyncSets.Factory
{
	public class VideoSyncSetFactory
	{
    //Low Quality encoding
    public ISyncSet Create(IDestinationAssignedPaths assignedPaths,
                           ICapability capability,
                           IRecentInfoCache cache,
                           int lowVideoQualityBitrate,
                           int highVideoQualityBitrate,
                           ITransformBroker transformBroker)
    {
      // The same root list feeds both the context and the FolderSyncSet, so item sizes and folder
      // overhead are measured against the same roots.
      IList<IFolderPath> rootFolders = assignedPaths.GetRootFolderPaths(false);
      // The default bitrate comes from the registry factor applied to the low–high range, and it
      // is used to estimate transcoded sizes.
      uint defaultBitrate = VideoUtilities.CalculateVideoQualityBitrate(
        (double)RegistryManagerMediaSync.GetVideoQualityBitrateFactor(),
        lowVideoQualityBitrate, highVideoQualityBitrate);
      // Both components built next read this one context, so they share its cache and file size
      // calculator.
      ISyncSetContext context = new SyncSetContext
                                  {
                                    RootFolders = rootFolders,
                                    AssignedPaths = assignedPaths,
                                    Capability = capability,
                                    SizeInfoCache = cache,
                                    FileSizeCalculator = new TranscodedVideoFileSizeCalculator(defaultBitrate, transformBroker)
                                  };
      ISizeOnDiskCalculator sizeOnDiskCalculator = new SizeOnDiskCalculator(context);
      ISyncSetFilter<IFsdsFileItem> filter = new SyncSetDefaultFilter<IFsdsFileItem>(context);

      // Item sizes are counted here, while folder and thumbnail overhead are counted by the
      // FolderSyncSet built next.
      ISyncSetItems<IFsdsFileItem> syncSetItems = new SyncSetItems<IFsdsFileItem>(sizeOnDiskCalculator, filter);
      // IFsdsFileItem folders add 2048 thumbnail bytes for each video.
      FolderSyncSet folderSyncSet = new FolderSyncSet(typeof (IFsdsFileItem), rootFolders, assignedPaths);
      return new VideoSyncSet(syncSetItems, folderSyncSet);
    }
	}
}
