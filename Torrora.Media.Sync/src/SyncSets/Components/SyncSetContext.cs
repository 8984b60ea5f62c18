using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize;


namespace Torrora.Media.Sync.SyncSets.Components
{
  /// <summary>
  /// The data object for the size on disk components.
  /// </summary>
  public class SyncSetContext : ISyncSetContext
  {
    /// <summary>
    /// Root destination folders. The size on disk of each item is estimated with respect to 
    /// one of these root folders by calculating their master/slave relationship.
    /// </summary>
    public IList<IFolderPath> RootFolders 
    { 
      get; 
      set; 
    }

    /// <summary>
    /// The calculator delegate responsible for calculating the actual file size of a given media item.
    /// </summary>
    public IFileSizeCalculator FileSizeCalculator 
    { 
      get; 
      set; 
    }

    /// <summary>
    /// The source to destination assigned paths collection.
    /// </summary>
    public IDestinationAssignedPaths AssignedPaths 
    { 
      get; 
      set; 
    }

    /// <summary>
    /// The cache object holding the sizes and other meta data about items.
    /// The usage of this is optional when the cache is not available the images in question
    /// will have their sizes read every time.  If the cache is available, it avoids reading the
    /// actual image for size information.  The cache is more important on build mode where the size
    /// of the images must be discovered for every single image so that the maximum amount of images
    /// possible can fit into the device.
    /// </summary>
    public IRecentInfoCache SizeInfoCache
    {
      get;
      set;
    }

    /// <summary>
    /// The capabilities of the attached device.
    /// </summary>
    public ICapability Capability { get; set; }
  }
}
