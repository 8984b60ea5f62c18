/*
 * Holds three separately set byte counts for files, folders and metadata; TotalSizeIncrease adds
 * them up on each read, so 4096 file bytes, 512 folder bytes and 100 metadata bytes report 4708.
 */
namespace Torrora.Media.Sync.SyncSets
{
  public class SyncSetSizeSummary : ISyncSetSizeSummary
  {
    private long _fileSize;
    private long _folderSize;
    private long _metaDataSize;

    public long TotalSizeIncrease
    {
      get 
      { 
        return _fileSize + _folderSize + _metaDataSize; 
      }
    }

    public long FileSize
    {
      get 
      { 
        return _fileSize;
      }
      set 
      { 
        _fileSize = value; 
      }
    }

    public long FolderSize
    {
      get 
      { 
        return _folderSize;
      }
      set 
      { 
        _folderSize = value;
      }
    }

    public long MetaDataSize
    {
      get 
      { 
        return _metaDataSize;
      }
      set 
      { 
        _metaDataSize = value; 
      }
    }
  }
}
