/*
 * Keeps a model of the folder trees that synced items will create on the destination, so their
 * disk cost can be counted. There is one SyncFolder tree per root folder. Add and Remove map a
 * media item to its assigned path, find the root that contains it, and return how many bytes the
 * model grew or shrank by. A root holding nothing costs nothing in Size, so Add and Remove also
 * count a root's own size when it stops or starts being empty. Clone copies the trees in depth;
 * EmptySet and Clear rebuild empty roots and read cluster sizes from each volume again.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;
using Torrora.Media.Sync.SyncProviders;

namespace Torrora.Media.Sync.SyncSets.Folder
{
  public sealed class FolderSyncSet
  {
    #region Fields (5) 

    private readonly IDestinationAssignedPaths _assignedPaths;
    private readonly IList<IFolderPath> _rootFolderPaths;
    private readonly IList<SyncFolder> _rootFolders;
    /// <summary>
    /// After the loop this holds the cluster size of the last root. Each SyncFolder keeps the
    /// cluster size of its own volume.
    /// </summary>
    private readonly long _clusterSize;
    /// <summary>
    /// Passed to every SyncFolder this set creates; it selects the per-file thumbnail charge.
    /// </summary>
    private readonly Type _type;

    #endregion Fields 

    #region Constructors (3) 

    public FolderSyncSet(Type type, IList<IFolderPath> rootFoldersPaths, IDestinationAssignedPaths assignedPaths)
    {
      _rootFolderPaths = rootFoldersPaths;
      _assignedPaths = assignedPaths;
      _rootFolders = new List<SyncFolder>();
      _type = type;
      foreach (IFolderPath folder in rootFoldersPaths)
      {
        // Each root asks its own volume for its cluster size, with a forced drive refresh, so
        // roots on different volumes round to different cluster sizes.
        long clusterSize = folder.Volume.GetDriveSpace(DriveRefreshPolicy.Force).BytesPerCluster;
        _clusterSize = clusterSize;
        _rootFolders.Add(new SyncFolder(_type, folder, clusterSize));
      }
    }

    /// <summary>
    /// A single root with a cluster size the caller gives, so no drive query is made.
    /// </summary>
    public FolderSyncSet(IFolderPath rootFolder, long clusterSize, IDestinationAssignedPaths assignedPaths)
    {
      _clusterSize = clusterSize;
      _assignedPaths = assignedPaths;
      _rootFolders = new List<SyncFolder>();
      _rootFolders.Add(new SyncFolder(_type, rootFolder, clusterSize));
      _rootFolderPaths = new List<IFolderPath> { rootFolder };
    }

    /// <summary>
    /// Used by Clone to take over trees that are already copied, without querying drives.
    /// </summary>
    private FolderSyncSet(IList<IFolderPath> rootFolderPaths, IList<SyncFolder> rootFolders, long clusterSize, IDestinationAssignedPaths assignedPaths)
    {
      _rootFolders = rootFolders;
      _rootFolderPaths = rootFolderPaths;
      _assignedPaths = assignedPaths;
      _clusterSize = clusterSize;
    }

    #endregion Constructors 

    #region Properties (2) 

    public long Size
    {
      get
      {
        long totalSize = 0;
        foreach (var rootFolder in _rootFolders)
        {
          // Empty roots count 0. A destination root that receives nothing adds no folder cost.
          long size = rootFolder.IsEmpty() ? 0 : rootFolder.TotalSizeIncludingChildren;
          totalSize += size;
        }
        return totalSize;
      }
    }

    /// <summary>
    /// Flattens all roots into one list, each folder placed before its children.
    /// </summary>
    public IList<SyncFolder.SyncFolderData> AllFoldersWithNumberOfItemsAndSize
    {
      get
      {
        IList<SyncFolder.SyncFolderData> foldersWithHowManyItemsInThem = new List<SyncFolder.SyncFolderData>();
        foreach (var rootFolder in _rootFolders)
        {
          rootFolder.FindFoldersWithNumberOfItemsAndSize(foldersWithHowManyItemsInThem);
        }
        return foldersWithHowManyItemsInThem;
      }
    }

    #endregion Properties 

    #region Methods (7) 

    // Public Methods (6) 

    public long Add(IMediaItem item)
    {
      IFullPath fullPath = _assignedPaths.GetAssignedPathForMediaItem(item);
      // An item whose path lies under no root is ignored, and 0 is returned.
      SyncFolder rootFolder = GetRootFolderForFullPath(fullPath);
      long diff = 0;
      if (rootFolder == null)
      {
        return diff;
      }
      // Size skips empty roots, so the root's own size is added when it gets its first file. With
      // 4096-byte clusters and a track placed directly in an empty root, this adds 4096 and
      // AddFileToTree adds 4096 more (768 thumbnail bytes round up to one cluster), giving 8192.
      if (rootFolder.IsEmpty())
      {
        diff += rootFolder.TotalSize;
      }
      diff += rootFolder.AddFileToTree(fullPath);
      return diff;
    }

    internal SyncFolder GetRootFolderForFullPath(IFullPath fullPath)
    {
      foreach (var syncFolder in _rootFolders)
      {
        // The first root that contains the path wins, so the order of roots matters when roots
        // nest.
        if (FolderPath.IsAncestor(fullPath, syncFolder.Path))
        {
          return syncFolder;
        }
      }
      return null;
    }

    public long Remove(IMediaItem item)
    {
      IFullPath fullPath = _assignedPaths.GetAssignedPathForMediaItem(item);
      SyncFolder rootFolder = GetRootFolderForFullPath(fullPath);
      long diff = 0;
      if (rootFolder == null)
      {
        return diff;
      }
      // Removal returns the bytes freed as a positive number.
      diff = rootFolder.RemoveFileFromTree(fullPath);
      // Once the root is empty Size stops counting it, so its own size, by then a single cluster,
      // is reported as freed too.
      if (rootFolder.IsEmpty())
      {
        diff += rootFolder.TotalSize;
      }
      return diff;
    }

    public IList<IFolderPath> GetBbThumbsFolders()
    {
      IList<IFolderPath> bbThumbsFolders = new List<IFolderPath>();
      foreach (SyncFolder syncFolder in _rootFolders)
      {
        // Collects every folder in every root that holds at least one item directly.
        syncFolder.FindBbThumbsFolders(bbThumbsFolders);
      }
      return bbThumbsFolders;
    }

    public FolderSyncSet Clone()
    {
      IList<SyncFolder> rootFoldersClone = new List<SyncFolder>();
      foreach (SyncFolder rootFolder in _rootFolders)
      {
        rootFoldersClone.Add(rootFolder.GetClone());
      }
      IList<IFolderPath> rootFolderPaths = new List<IFolderPath>();
      foreach (IFolderPath rootFolderPath in _rootFolderPaths)
      {
        // Paths are rebuilt from OriginalPath, while the assigned paths are shared with the source
        // set.
        rootFolderPaths.Add(new FolderPath(rootFolderPath.OriginalPath));
      }
      return new FolderSyncSet(rootFolderPaths, rootFoldersClone, _clusterSize, _assignedPaths);
    }

    public FolderSyncSet EmptySet()
    {
      // Uses the same root path list and assigned paths, with new empty trees and cluster sizes
      // read again.
      return new FolderSyncSet(_type, _rootFolderPaths, _assignedPaths);
    }

    public void Clear()
    {
      // Resets this instance in place, unlike EmptySet, which returns a new one.
      _rootFolders.Clear();
      foreach (IFolderPath folder in _rootFolderPaths)
      {
        long clusterSize = folder.Volume.GetDriveSpace(DriveRefreshPolicy.Force).BytesPerCluster;
        _rootFolders.Add(new SyncFolder(_type, folder, clusterSize));
      }
    }

    #endregion Methods 
  }
}
