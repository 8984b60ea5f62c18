using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Media.Device;
using Torrora.Media.Source.DesktopThumbnailDb;


namespace Torrora.Media.Source
{
  /// <summary>
  /// Thumbnail cache loader specific to device items
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Only refactored here."), 
  SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "IThumbnailDatabaseSession is never null"),
  SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "IThumbnailService is never expected to be null, should be enforced by calling code")]
  public class DeviceVisualThumbnailCacheLoader : ThumbnailCacheLoader<IVisualMediaItem>
  {
    private readonly IThumbnailService _desktopThumbnailService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ThumbnailCacheLoader{TMediaItem}" /> class.
    /// </summary>
    /// <param name="deviceThumbnailService">The thumbnail service.</param>
    /// <param name="thumbnailDatabaseSession">The thumbnail database session.</param>
    /// <param name="thumbnailAccess">The thumbnail access.</param>
    /// <param name="desktopThumbnailService">The Desktop thumbnail service.</param>
    /// <param name="mediaLibrary">The media library.</param>
    public DeviceVisualThumbnailCacheLoader(IThumbnailService deviceThumbnailService,
      IThumbnailDatabaseSession thumbnailDatabaseSession, IThumbnailLoaderClient thumbnailAccess, IThumbnailService desktopThumbnailService, IMediaLibrary mediaLibrary)
      : base(deviceThumbnailService, thumbnailDatabaseSession, thumbnailAccess, mediaLibrary)
    {
      _desktopThumbnailService = desktopThumbnailService;
    }

    /// <summary>
    /// Creates a new thumbnail record.
    /// </summary>
    protected override IThumbnailRecord CreateThumbnailRecord(IVisualMediaItem item, MemoryStream thumbnail)
    {
      var itemId = item.Id.AsInt64;
      // The container path is the parent folder of the item file; both casts assume the item is a
      // discrete item with a full path.
      var containerPath = ((IFullPath) ((IFullPath) ((IDiscreteMediaItem) item).FilePath).Parent).OriginalPath;
      var itemPath = ((IFullPath) ((IDiscreteMediaItem) item).FilePath).OriginalPath;
      // Stored as raw ticks so it can be compared with GetLastModifiedTime, which returns MinValue
      // for unverified items.
      var lastModified = (ulong) item.LastModified.Ticks;
      // New records always start in state zero.
      const int tmbState = 0;

      return new ThumbnailRecord(itemId, containerPath, itemPath, lastModified, tmbState, thumbnail.ToArray());
    }

    protected override Stream GetThumbnailFromService(IMediaItem mediaItem)
    {
      var deviceVisualTrack = mediaItem as IDeviceMediaItem;
      // Unverified device items have no device thumbnail, so the desktop copy is used when one is
      // known and null is returned otherwise.
      if (deviceVisualTrack != null && !deviceVisualTrack.IsVerified)
      {
        // Return thumbnail from desktop database if file was not in CG Extract folder
        if (deviceVisualTrack.OriginalDesktopItem != null)
        {
          return _desktopThumbnailService.GetThumbnail(deviceVisualTrack.OriginalDesktopItem);
        }
        return null;
      }

      // Verified device items and items that are not device items use the device thumbnail service
      // from the base class.
      return _thumbnailService.GetThumbnail(mediaItem);
    }

    protected override DateTime GetLastModifiedTime(IVisualMediaItem item)
    {
      // Device thumbnail cache does not track the last modified time for non extracted tracks.
      if (item.IsVerified())
      {
        return item.LastModified;
      }
      return DateTime.MinValue;
    }
  }
}
