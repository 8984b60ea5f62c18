/*
 * Builds a video sync set for the folders handed out by the assigned paths. One context holding
 * those roots, the paths, the capability and a default file size calculator feeds both the size
 * calculator and the filter, which together form the item set. A folder sync set over the same
 * roots and file-item type is paired with it.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncSets.Components;
using Torrora.Media.Sync.SyncSets.Components.Calculator;
using Torrora.Media.Sync.SyncSets.Folder;
using Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize;
using Torrora.Media.Sync.SyncSets.Components.Filter;

namespace Torrora.Media.Sync.SyncSets.Factory
{
	public class VideoImportSyncSetFactory
	{
		public ISyncSet Create(IDestinationAssignedPaths assignedPaths, ICapability capability)
		{
			IList<IFolderPath> rootFolderPaths = assignedPaths.GetRootFolderPaths(false);

			// Set up our sync set objects
			ISyncSetContext context = new SyncSetContext
			                          	{
			                          		RootFolders = rootFolderPaths,
			                          		AssignedPaths = assignedPaths,
			                          		Capability = capability,
			                          		SizeInfoCache = null,
			                          		FileSizeCalculator = new DefaultFileSizeCalculator()
			                          	};

			// Calculator and filter share one context, so both see the same roots and capability
			// and no size info cache.
			ISizeOnDiskCalculator sizeOnDiskCalculator = new SizeOnDiskCalculator(context);
			ISyncSetFilter<IFsdsFileItem> filter = new SyncSetDefaultFilter<IFsdsFileItem>(context);
			ISyncSetItems<IFsdsFileItem> items = new SyncSetItems<IFsdsFileItem>(sizeOnDiskCalculator, filter);

			// The same root list instance goes to the folder set, keeping folders and items over
			// identical roots.
			FolderSyncSet folderSyncSet = new FolderSyncSet(typeof (IFsdsFileItem), rootFolderPaths, assignedPaths);
			return new VideoSyncSet(items, folderSyncSet);
		}
	}
}
