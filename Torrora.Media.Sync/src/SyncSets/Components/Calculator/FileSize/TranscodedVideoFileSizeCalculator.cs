using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Videos.Interface;

namespace Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize
{
  /// <summary>
  /// This class takes into account if the item will have to be transcoded when the computation is
  /// done to find out the size.  If the transcoding will happen, the estimated size of the transcoded
  /// file is reported back.  The source file size is reported back in cases where the file on the device
  /// will be direct play.
  /// </summary>
  public class TranscodedVideoFileSizeCalculator : IFileSizeCalculator
  {
    private uint _userChosenVideoBitrate;
    private readonly ITransformBroker _transformBroker;

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="transcoderVideoBitrate">Fetched from the transcoder configuration; The desired video bitrate.</param>
    /// <param name="transformBroker">The transform broker.</param>
    public TranscodedVideoFileSizeCalculator(uint transcoderVideoBitrate, ITransformBroker transformBroker)
    {
      this._userChosenVideoBitrate = transcoderVideoBitrate;
      this._transformBroker = transformBroker;
    }

    /// <summary>
    /// The method that returns the estimated size of the video to sync.
    /// </summary>
    /// <param name="item">The IMediaItem whose size is called for.</param>
    /// <param name="context">A file size context object.</param>
    /// <returns>The estimated size.</returns>
    public long SizeOf(IMediaItem item, ISyncSetContext context)
    {
      IFsdsFileItem fsdsFileItem = item as IFsdsFileItem;

      long sizeOfFile;
      item.Location.TryGetFileSizeInBytes(FileInfoRefreshPolicy.UseCacheOrFileSystem, out sizeOfFile);

      if (fsdsFileItem != null && this._transformBroker.IsTransformRequired(item.Id, fsdsFileItem.FilePath, true) == TransformRequired.Transform)
      {
        VideoInfo videoInfo = global::Videos.VideoUtilities.GetVideoInfo(null, item.Id, fsdsFileItem.FilePath, MediaSource.FileSystem);
        if (videoInfo == null || videoInfo.LengthOfVideoInSeconds == 0)
        {
          // Something wrong with this file, we will estimate it to the full file size and move on.
          return sizeOfFile - 1;
        }

        long sourceFileSize;
        fsdsFileItem.FilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.UseCacheOrFileSystem, out sourceFileSize);

        // Video Only Bitrate computation
        uint videoOnlyBitrate = global::Videos.VideoUtilities.GetVideoBitrate(videoInfo.AverageBitrate,
          videoInfo.LengthOfVideoInSeconds, sourceFileSize, videoInfo.AverageAudioBitrate, videoInfo.NumberOfAudioChannels);
        // The video bitrate is capped at the transcoder's configured bitrate. A source below the
        // cap keeps its own bitrate.
        if (videoOnlyBitrate > this._userChosenVideoBitrate)
        {
          videoOnlyBitrate = this._userChosenVideoBitrate;
        }

        long estimatedTranscodedFileSize = global::Videos.VideoUtilities.EstimateTranscodedVideoSize(
          videoOnlyBitrate, 160000u, videoInfo.LengthOfVideoInSeconds);

        // Pick the smaller of the two file sizes.
        if (estimatedTranscodedFileSize < sizeOfFile)
        {
          return estimatedTranscodedFileSize;
        }
        return sizeOfFile;

      }
      return sizeOfFile;
    }

    /// <summary>
    /// The method that simply returns the source file size.
    /// </summary>
    /// <param name="item">The IMediaItem whose file size is to be returned.</param>
    /// <returns>The source file size.</returns>
    public long SizeOf(IMediaItem item)
    {
      // This uses an empty context, so SizeInfoCache, Capability and the other context properties
      // are null.
      return SizeOf(item, new SyncSetContext());
    }
  }
}
