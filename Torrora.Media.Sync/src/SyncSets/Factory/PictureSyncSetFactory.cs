/*
 * Builds the picture sync set for a destination in one of two forms. One form keeps pictures at
 * full quality and sizes them with the default calculator. The other turns compression on: it
 * sizes each picture with a calculator built from the given ImageInfo and puts the recent-info
 * cache into the context. Both forms return a PictureSyncSet holding one item set and a
 * FolderSyncSet over the same root folders. Unlike the music factory, both contexts also carry the
 * device capability.
 */
using System.Collections.Generic;
using Torrora.Media.Device;
using Torrora.Common.Filesystem;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Images.Utilities;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncSets.Components;
using Torrora.Media.Sync.SyncSets.Components.Calculator;
using Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize;
using Torrora.Media.Sync.SyncSets.Components.Filter;
using Torrora.Media.Sync.SyncSets.Folder;

namespace Torrora.Media.Sync.SyncSets.Factory
{
	public class PictureSyncSetFactory
	{
		/// <summary>
		/// The full-quality context has no size-info cache. Only the compressed variant supplies
		/// one.
		/// </summary>
		public ISyncSet CreateWithFullQuality(IDestinationAssignedPaths assignedPaths, ICapability capability)
		{
			IList<IFolderPath> rootFolders = assignedPaths.GetRootFolderPaths(false);
		  ISyncSetContext context = new SyncSetContext
		                              {
		                                RootFolders = rootFolders,
		                                AssignedPaths = assignedPaths,
		                                Capability = capability,
		                                FileSizeCalculator = new DefaultFileSizeCalculator()
		                              };
      ISizeOnDiskCalculator sizeOnDiskCalculator = new SizeOnDiskCalculator(context);
		  ISyncSetFilter<IFsdsFileItem> filter = new SyncSetDefaultFilter<IFsdsFileItem>(context);

		  ISyncSetItems<IFsdsFileItem> syncSetItems = new SyncSetItems<IFsdsFileItem>(sizeOnDiskCalculator, filter);
		  // Typing the folder tree on IFsdsFileItem makes each SyncFolder charge 2048 thumbnail
		  // bytes per file.
		  FolderSyncSet folderSyncSet = new FolderSyncSet(typeof (IFsdsFileItem), rootFolders, assignedPaths);
      return new PictureSyncSet(syncSetItems, folderSyncSet);
		}

		public ISyncSet CreateWithCompressionOn(IDestinationAssignedPaths assignedPaths,
                                            ICapability capability,
                                            IRecentInfoCache cache,
                                            ImageInfo imageInfo)
		{
			IList<IFolderPath> rootFolders = assignedPaths.GetRootFolderPaths(false);
      ISyncSetContext context = new SyncSetContext
                                  {
                                    RootFolders = rootFolders,
                                    AssignedPaths = assignedPaths,
                                    Capability = capability,
                                    SizeInfoCache = cache,
                                    FileSizeCalculator = new CompressedPictureFileSizeCalculator(imageInfo)
                                  };
      ISizeOnDiskCalculator sizeOnDiskCalculator = new SizeOnDiskCalculator(context);
      ISyncSetFilter<IFsdsFileItem> filter = new SyncSetDefaultFilter<IFsdsFileItem>(context);

		  ISyncSetItems<IFsdsFileItem> syncSetItems = new SyncSetItems<IFsdsFileItem>(sizeOnDiskCalculator, filter);
      // This variant types the folder tree on IFsdsList instead of IFsdsFileItem. SyncFolder picks
      // its per-file thumbnail charge from this type.
      FolderSyncSet folderSyncSet = new FolderSyncSet(typeof (IFsdsList), rootFolders, assignedPaths);
      return new PictureSyncSet(syncSetItems, folderSyncSet);
		}
	}
}
