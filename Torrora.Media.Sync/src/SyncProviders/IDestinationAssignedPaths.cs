using System;
using System.Collections.Generic;
using Torrora.Media.Device;
using Torrora.Media.Format;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Sync.SyncProviders
{
  public interface IDestinationAssignedPaths : ISyncSelectionListener, IDisposable
  {
    /// <summary>
    /// Returns the path assigner for a given media type.
    /// </summary>
    IPathAssigner GetPathAssigner( Type type );

    /// <summary>
    /// Get the full path that this item would be assigned.
    /// This assumes that you want to assume the current root folder.
    /// </summary>
    IFullPath GetAssignedPathForMediaItem( IMediaItem item );

    /// <summary>
    /// Will return the assigned path, and check for renames of tracks and albums
    /// if the path actually exists already.
    ///
    /// If no path exists, it assigns a new path but does not guarantee that it 
    /// is valid for a particular device.
    /// </summary>
    IFullPath GetAssignedPathWithCheckForRenames( IMediaItem item );

    /// <summary>
    /// Returns paths found on the device, keyed by media ref.
    /// </summary>
    IDictionary<IMediaRef, IFullPath> GetOrphanedPathsOnDevice();
    
    IList<IFolderPath> GetRootFolderPaths( bool forAllDrives );
    void InitializeWithSupportedMediaTypes( SupportedTypes supportedTypes );

    /// <summary>
    /// When containPathWithinCurrentRoot is true, the assigned path is kept inside the current root
    /// folder.
    /// </summary>
    IFullPath GetAssignedPathForMediaItem( IMediaItem item, bool containPathWithinCurrentRoot );
  }
}
