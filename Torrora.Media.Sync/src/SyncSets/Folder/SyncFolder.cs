/*
 * Models one node of a tree that mirrors destination folders and estimates the disk space a folder
 * costs. The cost is one cluster for the folder itself plus its thumbnail bytes rounded up to
 * whole clusters. Child nodes are created as files arrive at deeper paths and are dropped when
 * they become empty. AddFileToTree and RemoveFileFromTree return the change in total size so
 * callers can keep running totals. The number of thumbnail bytes per item depends on the media
 * type given at construction. Each node locks its own object, and recursive calls take the locks
 * from the parent down to the child.
 */
using System;
using Torrora.Common.Utilities;
using Torrora.Common.Filesystem;
using System.Collections.Generic;
using Torrora.Media.Music;
using Torrora.Media.Sync.SyncSets.Exceptions;

namespace Torrora.Media.Sync.SyncSets.Folder
{
  public sealed class SyncFolder
  {
    #region Fields (8) 

    
    private readonly IFolderPath _folderPath;
    private readonly IDictionary<IFolderPath, SyncFolder> _childFolders;
    private readonly long _clusterSize;
    /// <summary>
    /// Set to one cluster at construction and never changed afterwards.
    /// </summary>
    private readonly long _sizeOfFolder;
    private readonly Type _type;
    private int _numberOfItems;
    /// <summary>
    /// Holds a 512-byte base while the folder has any item, plus a per-item amount that depends on
    /// _type.
    /// </summary>
    private long _sizeOfThumbsInBytes;
    private readonly Object _folderLock = new Object();

    #endregion Fields 

    #region Constructors (2) 

    public SyncFolder(Type type, IFolderPath folder, long clusterSize)
    {
      Validate.ParamNotNull(folder, "folder");
      _folderPath = folder;
      _childFolders = new Dictionary<IFolderPath, SyncFolder>();
      _clusterSize = clusterSize;
      _type = type;
      _sizeOfFolder = _clusterSize;
    }

    private SyncFolder(IFolderPath folder, IDictionary<IFolderPath, SyncFolder> childFolders, int numberOfItems, long sizeOfFolder, long sizeOfBbThumbsInBytes, long clusterSize, Type type)
    {
      _folderPath = folder;
      _childFolders = childFolders;
      _numberOfItems = numberOfItems;
      _sizeOfFolder = sizeOfFolder;
      _sizeOfThumbsInBytes = sizeOfBbThumbsInBytes;
      _clusterSize = clusterSize;
      _type = type;
    }

    #endregion Constructors 

    #region Properties (4) 

    /// <summary>
    /// With 4096-byte clusters and 768 thumbnail bytes this gives 4096 + 4096 = 8192. An empty
    /// folder costs exactly one cluster.
    /// </summary>
    public long TotalSize
    {
      get
      {
        return _sizeOfFolder + RoundUpByChunkSize(_sizeOfThumbsInBytes, _clusterSize);
      }
    }

    public long TotalSizeIncludingChildren
    {
      get
      {
        long totalSize = TotalSize;
        foreach (SyncFolder childFolder in _childFolders.Values)
        {
          totalSize += childFolder.TotalSizeIncludingChildren;
        }

        return totalSize;
      }
    }


    public IFolderPath Path
    {
      get { return _folderPath; }
    }

    public IDictionary<IFolderPath, SyncFolder> ChildFolders
    {
      get { return _childFolders; }
    }

    #endregion Properties 

    #region Methods (10) 

    // Public Methods (6) 

    public long AddFileToTree(IFullPath fullPath)
    {
      lock (_folderLock)
      {
        long diff = 0;
        // A file belongs to this node only when its parent folder is exactly this folder.
        if (_folderPath.Equals(fullPath.Parent))
        {
          _numberOfItems++;
          long currentSize = TotalSize;
          // The first item adds the 512-byte base. The block after it is not an else, so every
          // item, the first included, also adds its per-file bytes: a first track gives 768, a
          // second gives 1024.
          if (_numberOfItems == 1)
          {
            _sizeOfThumbsInBytes = 512L;
          }
          {
            _sizeOfThumbsInBytes += GetSizeOfThumbsForFile();
          }
          // The change is measured after rounding. With 4096-byte clusters a second track returns
          // 0, because 1024 bytes still fit in one cluster.
          diff = TotalSize - currentSize;
        }
        else
        {
          // Steps one level down toward the file. A child created here counts its own cluster as
          // growth.
          IFolderPath childFolderPath = GetChildFolderPath(fullPath);
          if (!_childFolders.ContainsKey(childFolderPath))
          {
            var folder = new SyncFolder(_type, childFolderPath, _clusterSize);
            _childFolders.Add(childFolderPath, folder);
            diff += folder.TotalSize;
          }
          diff += _childFolders[childFolderPath].AddFileToTree(fullPath);
        }
        return diff;
      }
    }

    public long RemoveFileFromTree(IFullPath fullPath)
    {
      lock (_folderLock)
      {
        long diff = 0;
        if (_folderPath.Equals(fullPath.Parent))
        {
          _numberOfItems--;
          long currentSize = TotalSize;
          // Mirrors the add: the per-file bytes come off, and the 512-byte base comes off with the
          // last item, so the thumbnail bytes return to 0.
          _sizeOfThumbsInBytes -= GetSizeOfThumbsForFile();
          if (_numberOfItems == 0)
          {
            _sizeOfThumbsInBytes -= 512L;
          }
          diff = currentSize - TotalSize;
        }
        else
        {
          IFolderPath childFolderPath = GetChildFolderPath(fullPath);
          // The file must have been added earlier. Otherwise the lookup throws
          // KeyNotFoundException.
          SyncFolder childSyncFolder = _childFolders[childFolderPath];
          diff += childSyncFolder.RemoveFileFromTree(fullPath);
          // An emptied child is removed, and its own cluster is counted as freed.
          if (childSyncFolder.IsEmpty())
          {
            diff += childSyncFolder.TotalSize;
            _childFolders.Remove(childFolderPath);
          }
        }
        return diff;
      }
    }

    private long GetSizeOfThumbsForFile()
    {
      // IMusicTrack is tested first. A type matching both interfaces gets 256. A type matching
      // neither gets no thumbnail bytes.
      if (typeof(IMusicTrack).IsAssignableFrom(_type))
      {
        return 256L;
      }
      if (typeof(IFsdsFileItem).IsAssignableFrom(_type))
      {
        return 2048L;
      }
      //default
      return 0;
    }

    /// <summary>
    /// Walks the tree, each folder before its children, and lists folders that hold items directly.
    /// </summary>
    public void FindBbThumbsFolders(IList<IFolderPath> bbThumbsFolders)
    {
      Validate.ParamNotNull(bbThumbsFolders, "bbThumbsFolders");
      lock (_folderLock)
      {
        //current folder
        if (IsBbThumbsRequired())
        {
          bbThumbsFolders.Add(_folderPath);
        }
        //child folders
        foreach (var childFolder in _childFolders.Values)
        {
          childFolder.FindBbThumbsFolders(bbThumbsFolders);
        }
      }
    }

    public void FindFoldersWithNumberOfItemsAndSize(IList<SyncFolderData> allFolders)
    {
      Validate.ParamNotNull(allFolders, "allFolders");
      lock (_folderLock)
      {
				// The snapshot includes this folder's own cost only. TotalSizeOnDisk does not
				// include children.
				allFolders.Add(new SyncFolderData { FolderPath = _folderPath, NumberOfItems = _numberOfItems, SizeOfFolder = _sizeOfFolder, SizeOfThumbsInBytes = _sizeOfThumbsInBytes, TotalSizeOnDisk = TotalSize });
        //child folders
        foreach (var childFolder in _childFolders.Values)
        {
          childFolder.FindFoldersWithNumberOfItemsAndSize(allFolders);
        }
      }
    }

    public bool IsEmpty()
    {
      // Thumbnail bytes are not checked. An item count of 0 with no children is enough.
      return _numberOfItems == 0 && _childFolders.Count == 0;
    }
    /// <summary>
    /// Copies child nodes in depth, while path objects are shared with the original.
    /// </summary>
    public SyncFolder GetClone()
    {
      lock (_folderLock)
      {
        IDictionary<IFolderPath, SyncFolder> childFolderClone = new Dictionary<IFolderPath, SyncFolder>();
        foreach (SyncFolder childFolder in _childFolders.Values)
        {
          childFolderClone.Add(childFolder.Path, childFolder.GetClone());
        }
        return new SyncFolder(_folderPath, childFolderClone, _numberOfItems, _sizeOfFolder, _sizeOfThumbsInBytes, _clusterSize, _type);
      }
    }

    private bool IsBbThumbsRequired()
    {
      return _numberOfItems > 0;
    }

    /// <summary>
    /// Callers reach this only when the file lies below this folder. For folder /a and file
    /// /a/b/c/x.mp3, the walk goes from /a/b/c up to /a/b, whose parent is /a.
    /// </summary>
    private IFolderPath GetChildFolderPath(IFullPath fullPath)
    {
      lock (_folderLock)
      {
        IFolderPath parentFolder = fullPath.Parent;
        while (!_folderPath.Equals(parentFolder.Parent))
        {
          parentFolder = parentFolder.Parent;
        }
        return parentFolder;
      }
    }


    private long RoundUpByChunkSize(long value, long chunkSize)
    {
      // Integer ceiling: 768 with 4096 gives (768 + 4095) / 4096 = 1, so 4096; 0 gives 0. checked
      // makes an overflow throw OverflowException, and a zero chunk size throws
      // DivideByZeroException.
      var sectorIndex = checked(value + chunkSize - 1) / chunkSize;
      return sectorIndex * chunkSize;
    }

    #endregion Methods 

    #region Nested Classes
    /// <summary>
    /// Plain copy of one folder's counters. Later changes to the tree do not update it.
    /// </summary>
    public class SyncFolderData
    {
      public IFolderPath FolderPath { get; set; }
      public int NumberOfItems { get; set; }
      public long SizeOfFolder { get; set; }
      public long SizeOfThumbsInBytes { get; set; }
      public long TotalSizeOnDisk { get; set; }
    }
    #endregion
  }
}
