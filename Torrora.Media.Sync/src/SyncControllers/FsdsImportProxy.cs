using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.CommandRunner;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Format;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.Music;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Common;
using Torrora.Media.Sync.SyncProviders.Desktop.Destination;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem;
using System.Linq;

namespace Torrora.Media.Sync.SyncControllers
{
  /// <summary>
  /// Proxy for importing files from the device into the desktop file library; it never removes
  /// items.
  /// </summary>
  public class FsdsImportProxy : SyncControllerProxy
  {
    private readonly IMediaItemComparer _fileItemComparer;
    private readonly IFsdsCommandGeneratorHelper _commandGeneratorHelper;
    private readonly ProgressDataEventManager _progressDataEventManager;
    private readonly MediaSource _mediaSource;

    #region Constructor

    internal FsdsImportProxy(IProxyOperations controller, ISyncSourceProvider sourceProvider,
      ISyncDestinationProvider destinationProvider, IMediaItemComparer fileItemComparer,
      IFsdsCommandGeneratorHelper commandGeneratorHelper, ProgressDataEventManager progressDataEventManager,
      MediaSource mediaSource)
      : base(controller, sourceProvider, destinationProvider)
    {
      _fileItemComparer = fileItemComparer;
      _commandGeneratorHelper = commandGeneratorHelper;
      _progressDataEventManager = progressDataEventManager;
      _mediaSource = mediaSource;
    }

    #endregion Constructor

    #region Private members

    private FilesystemDataSource FileSystemDatasource
    {
      get { return (FilesystemDataSource)Source; }
    }

    #endregion Private members

    #region Properties

    public FsdsLibrary Library
    {
      get { return (FsdsLibrary)base.Library; }
    }

    public FsdsDataSourceWatcher Watcher
    {
      get { return (base.Watcher as FsdsDataSourceWatcher); }
    }

    internal DesktopMediaContent DestinationContent
    {
      get { return base.DestinationContent as DesktopMediaContent; }
    }

    internal FsdsMediaCompatibility ContentCompatibility
    {
      get { return (base.ContentCompatibility as FsdsMediaCompatibility); }
    }

    #endregion

    #region SyncControllerProxy overrides

    protected override bool AreItemsToBeAdded()
    {
      // Import is possible only when at least one file item is selected.
      return (GetSelectedMediaItems<IFsdsFileItem>().Count() > 0);
    }

    protected override bool AreItemsToBeRemoved()
    {
      return false;
    }

    /// <summary>
    /// Returning false means selected items are always copied, even if identical files already
    /// exist at the destination.
    /// </summary>
    protected override bool AreSourceSignaturesDifferent(string itemSignature, FileChecksum fileChecksum, IFilePath filePath)
    {
      //always import selected items regardless of whether destination files are
      //the same
      return false;
    }

    /// <summary>
    /// Collects compatible file items from all given lists; duplicates across lists are kept. If
    /// the library is disposed mid-scan, the items found so far are returned.
    /// </summary>
    public IList<IFsdsFileItem> GetAllFileItemsOnDevice(IEnumerable<IFsdsList> sourceLists)
    {
      List<IFsdsFileItem> returnValue = new List<IFsdsFileItem>();

      try
      {
        List<IFsdsFileItem> deviceFileItems = new List<IFsdsFileItem>();

        foreach (IFsdsList list in sourceLists)
        {
          deviceFileItems.AddRange(list.GetMediaItems<IFsdsFileItem>());
        }

        foreach (IFsdsFileItem item in deviceFileItems)
        {
          if (ContentCompatibility.IsCompatible(item))
          {
            returnValue.Add(item);
          }
        }
      }
      catch (ObjectDisposedException)
      {
        // Nothing we can do now but bail. this is a standard
        // way for libraries to dissappear while looking for content.
      }
      return returnValue;
    }

    //Return all source file items that exist on destination
    //Strategy: use Distinct()
    public IList<IFsdsFileItem> GetManagedFileItemsOnDevice(IEnumerable<IFsdsFileItem> sourceItemsForImport)
    {
      List<IFsdsFileItem> returnValue = new List<IFsdsFileItem>();

      try
      {
        IEnumerable<IFilePath> deviceFilePaths =
          ContentCompatibility.ManagedFileItemsOnSource.Distinct();

        // Paths are grouped by hash code; a lookup hit is confirmed by comparing the paths.
        ILookup<int, IFilePath> deviceContent =
          deviceFilePaths.ToLookup(filePath => filePath.GetHashCode());

        // results to be all source items whose FilePath exists on device
        IEnumerable<IFsdsFileItem> results =
          sourceItemsForImport.Where(fileItem => !IsNewItem(fileItem, deviceContent));

        returnValue.AddRange(results);
      }

      catch (ObjectDisposedException)
      {
        // Nothing we can do now but bail. this is a standard
        // way for libraries to dissappear while looking for content.
      }
      return returnValue;
    }

    /// <summary>
    /// Items not yet on the device by either test, so they are new to import.
    /// </summary>
    public IList<IFsdsFileItem> GetUnmanagedFileItemsOnDevice(IEnumerable<IFsdsFileItem> sourceItemsForImport)
    {
      List<IFsdsFileItem> returnValue = new List<IFsdsFileItem>();

      try
      {
        IEnumerable<IFilePath> deviceFilePaths =
          ContentCompatibility.ManagedFileItemsOnSource.Distinct();

        ILookup<int, IFilePath> deviceContent = 
          deviceFilePaths.ToLookup(filePath => filePath.GetHashCode());

        // results to be all source items whose FilePath does not exist on device
        IEnumerable<IFsdsFileItem> results = 
          sourceItemsForImport.Where(fileItem => IsNewItem(fileItem, deviceContent));

        returnValue.AddRange(results);
      }
      catch (ObjectDisposedException)
      {
        // Nothing we can do now but bail. this is a standard
        // way for libraries to dissappear while looking for content.
      }
      return returnValue;
    }

    /// <summary>
    /// Maps each device path to the library path of the file it was imported from; entries no
    /// longer in the library are skipped.
    /// </summary>
    public IDictionary<IFilePath, IFilePath> GetImportedFilesStillOnDevice()
    {
      IDictionary<IFilePath, IFilePath> returnValue = new Dictionary<IFilePath, IFilePath>();
      foreach (KeyValuePair<IMediaRef, IFilePath> pair in DestinationContent.FilePathsBySourceId)
      {
        IMediaRef mediaRef = pair.Key;
        IFilePath filePath = pair.Value;

        IFsdsFileItem fileItem = Library[mediaRef] as IFsdsFileItem;
        if (fileItem != null)
        {
          returnValue.Add(filePath, fileItem.FilePath);
        }
      }
      return returnValue;
    }

    public ISynchronizer CreateSynchronizer(AccessorCachedTransactionFiles cache, bool deleteFilesAfterImporting)
    {
      return new FsdsImportSynchronizer(SourceProvider, DestinationProvider, _mediaSource, cache, _fileItemComparer,
        _commandGeneratorHelper, _progressDataEventManager, deleteFilesAfterImporting);
    }

    /// <summary>
    /// Deletes from the file system data source; the item must be an IFsdsFileItem or the cast
    /// throws.
    /// </summary>
    public override void DeleteMediaItem(IMediaItem mediaItem)
    {
      IFsdsFileItem fileItemRef = (IFsdsFileItem)mediaItem;

      try
      {
        FileSystemDatasource.DeleteMediaItem(fileItemRef);
      }
      catch (ObjectDisposedException)
      {
        // Nothing we can do now but bail. this is a standard
        // way for libraries to dissappear while looking for content.
      }
    }

    #endregion SyncControllerProxy overrides

    #region Private members

    // item is a new item if it does not exist on device
    // according to either (1) file location, or
    // (2) source content 
    private bool IsNewItem(IMediaItem item, ILookup<int, IFilePath> deviceContent)
    {
        IFilePath itemPath = item.Location.AsFilePath();
        return !deviceContent[itemPath.GetHashCode()].Contains(itemPath)
           && !DestinationContent.IsMediaItemPresent(item.Id, true);
    }

    #endregion Private members

    #region Utility functions

    internal bool IsItemManaged(IFsdsFileItem item)
    {
      return (DestinationContent != null && DestinationContent.IsMediaItemPresent(item.Id, true));
    }

    /// <summary>
    /// Returns 0 while the content is disposed, for example during remount; the count updates
    /// later.
    /// </summary>
    internal int NumberOfManagedItemsOnDestination()
    {
      try
      {
        return DestinationContent.ExistingMediaIds.Count;
      }
      catch (ObjectDisposedException)
      {
        //let thigs go and we'll update when the device is full mounted
      }
      return 0;
    }

    #endregion
  }
}
