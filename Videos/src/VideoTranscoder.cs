/*
 * Wraps pooled transcoder services to fetch thumbnails, read video metadata and run transcodes
 * with progress reporting. Thumbnail, metadata and transcode calls each acquire a service from the
 * pool, run the remote call on a separate Task, and release the service in a finally block. A
 * VideoTranscoderServicePoolException raised by the task makes the pool Reset, and metadata reads
 * retry recursively on that failure. Transcode keeps its service in a field so that
 * StopTranscoding and Dispose, called from other threads, can reach it. They set a cancel flag
 * that the Transcode polling loop acts on.
 */
namespace Videos
{
    using System;
    using System.Drawing;
    using System.Threading;

    using Torrora.Application.Logging;
    using Torrora.Application.Utilities.Constants;
    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities;
    using CalneVio.Services.Tasks;
    using Torrora.Media;
    using Torrora.Media.DataAccess.Accessors;
    using Torrora.Media.Format;
    using Torrora.Media.Interfaces.Aliases;
    using Torrora.Media.Videos.Interface;

    using VideoProperties = Torrora.Media.Videos.Interface.VideoProperties;

    /// <summary>
    /// Provides an API and methods to acquire video thumbnails, media info, and to transcode video or audio files.
    /// </summary>
    public class VideoTranscoder : DisposableBase, IVideoTranscoder
    {
        /// <summary>
        /// Number of extra GetVideoInfo attempts after a pool failure; with 4, one call can make up
        /// to five remote requests, at levels 4, 3, 2, 1 and 0.
        /// </summary>
        private const int TranscoderRetryCount = 4;
        /// <summary>
        /// Source of every transcoder service this class uses; services are checked out per call
        /// and handed back in finally blocks.
        /// </summary>
        private readonly IVideoTranscoderServicePool _transcoderServicePool;
        /// <summary>
        /// Service checked out by the running Transcode call; it is null when no transcode is in
        /// progress, which is how StopTranscoding and Dispose tell whether there is anything to
        /// stop.
        /// </summary>
        private Torrora.Media.Videos.Interface.IVideoTranscoder _transcoderService;
        /// <summary>
        /// Read by the Transcode polling loop; StopTranscoding sets it and Transcode clears it
        /// when a new transcode starts.
        /// </summary>
        private bool _cancelRequested;
        /// <summary>
        /// Used in GetVideoInfo to apply MPEG-4 attributes to the result; the single-argument
        /// constructor supplies a fresh MediaFileInfoBuilder.
        /// </summary>
        private IMediaFileInfoBuilder _mediaFileInfoBuilder;

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoTranscoder"/> class.
        /// </summary>
        /// <param name="transcoderServicePool"></param>
        /// <param name="mediaFileInfoBuilder"></param>
        public VideoTranscoder(IVideoTranscoderServicePool transcoderServicePool, IMediaFileInfoBuilder mediaFileInfoBuilder)
        {
            this._transcoderServicePool = transcoderServicePool;
            this._mediaFileInfoBuilder = mediaFileInfoBuilder;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoTranscoder"/> class.
        /// </summary>
        /// <param name="transcoderServicePool">Provides access to the transcoder services</param>
        public VideoTranscoder(IVideoTranscoderServicePool transcoderServicePool)
            : this(transcoderServicePool, new MediaFileInfoBuilder())
        {
           
        }

        /// <summary>
        /// Raised when the transcode progress has been updated. Listen to this event to update the progress bar in
        /// the UI.
        /// </summary>
        public event EventHandler<TranscodeProgressEventArgs> TranscodeProgressUpdated;

        /// <summary>
        /// Gets a thumbnail for the supplied video file.
        /// </summary>
        /// <param name="videoFilePath">The path of the video file from which to grab the thumbnail</param>
        /// <param name="width">The desired width of the thumbnail in pixels.</param>
        /// <param name="height">The desired height of the thumbnail in pixels.</param>
        /// <param name="offSetInSeconds">The length of the video in seconds to offset in order to grab the correct
        /// thumbnail frame.</param>
        /// <param name="requestedHeight"></param>
        /// <returns></returns>
        public Bitmap GetVideoThumbnail(IFilePath videoFilePath, int width, int height, int offSetInSeconds, int requestedHeight)
        {
            // Stays null unless the task's operation assigns it before the method returns, so a
            // failed or timed-out request yields null.
            Bitmap bmp = null;

            // Acquired outside the try, so if acquisition throws, nothing is released and the
            // exception reaches the caller.
            Torrora.Media.Videos.Interface.IVideoTranscoder transcoderService = this._transcoderServicePool.AcquireVideoTranscoderService();
            try
            {
                try
                {
                    var task = new Task("ThumbnailTask", LogManager.Logger);

                    // Only pool-level failures trigger a pool Reset, which, if it can take the
                    // pool lock, disposes every pooled service and restarts the worker process;
                    // the delegate returns false in every case.
                    task.ExceptionDelegate = exception =>
                        {
                            if (exception is VideoTranscoderServicePoolException)
                            {
                                this._transcoderServicePool.Reset();
                            }

                            return false;
                        };

                    // The argument order differs from this method's own: the service takes
                    // requestedHeight before offSetInSeconds.
                    task.AddOperation(() => { bmp = transcoderService.GetThumbnail(videoFilePath.OriginalPath, width, height, requestedHeight, offSetInSeconds); });
                    task.RunOnNewThread(ThreadPriority.Lowest);

                    // If the task has not ended within the 10000 wait, it is canceled and the
                    // method goes on to release the service and return bmp.
                    if (!task.IsEndedWait(10000))
                    {
                        task.Cancel();
                    }
                }
                catch (Exception exception)
                {
                    // log the exception, then return null
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, "EXCEPTION -- MESSAGE: Could not get thumbnail from video file: " + videoFilePath.OriginalPath);
                    LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_FILE_TRANSCODE_ERROR);
                    bmp = null;
                }
            }
            finally
            {
                // Runs on every path, including timeout and the catch above, so the service goes
                // back to the pool.
                this._transcoderServicePool.ReleaseVideoTranscoderService(transcoderService);
            }

            return bmp;
        }

        /// <summary>
        /// Gets the video information for the supplied video file.
        /// </summary>
        /// <param name="video"></param>
        /// <returns></returns>
        public VideoInfo GetVideoInfo(IFsdsFileItem video)
        {
            return this.GetVideoInfo(video.Id, video.FilePath);
        }

        /// <summary>
        /// Gets the video information for the supplied video file.
        /// </summary>
        /// <param name="videoId"></param>
        /// <param name="videoFilePath"></param>
        /// <returns></returns>
        public VideoInfo GetVideoInfo(IMediaRef videoId, IFilePath videoFilePath)
        {
            // Defaults: the thumbnail is taken 120 seconds in at a height of 112, with the full
            // retry budget.
            return this.GetVideoInfo(videoId, videoFilePath, 120, 112, VideoTranscoder.TranscoderRetryCount);
        }

        /// <summary>
        /// Returns null when no service can be acquired; a request that times out or fails without
        /// a pool exception still returns the builder's result, just without properties from the
        /// service.
        /// </summary>
        private VideoInfo GetVideoInfo(IMediaRef videoId, IFilePath videoFilePath, int offSetInSeconds, int requestedHeight, int retriesRemaining)
        {
            Torrora.Media.Videos.Interface.IVideoTranscoder transcoderService;
            Torrora.Media.Videos.Interface.VideoProperties props = null;
            var task = new Task("VideoInfoTask", LogManager.Logger);

            try
            {
                transcoderService = this._transcoderServicePool.AcquireVideoTranscoderService();
            }
            catch (VideoTranscoderException)
            {
                // An acquisition failure is logged and turned into a null result rather than
                // thrown.
                LogManager.FENRETOLogger.WriteToLog(LogConstants.Transcoder.AcquireVideoTranscoderServiceFailed, string.Format("Failed to get transcoderService for {0}", videoFilePath.OriginalPath));
                return null;
            }

            try
            {
                // The builder starts from defaults plus the file id and path; the id is cast with
                // as, so an id of another IMediaRef type reaches the builder as null.
                var builder = new VideoInfoBuilder(videoId as IntegerFsdsFileItemId, videoFilePath, 0, 0, false, "UnsupportedCodecs");

                // Same pool reset as in GetVideoThumbnail, plus a log entry for every failure
                // type.
                task.ExceptionDelegate = exception =>
                {
              
                    if (exception is VideoTranscoderServicePoolException)
                    {
                        this._transcoderServicePool.Reset();
                    }

                    LogManager.FENRETOLogger.WriteToLog(LogConstants.Transcoder.VideoTranscoderServiceFailed, string.Format("Failure getting VideoInfo: {0}", videoFilePath.OriginalPath));
                    return false;
                };

                task.AddOperation(() =>
                {
                    // Uses NativePath, while thumbnails use OriginalPath; props is captured by the
                    // closure and read back after the wait.
                    props = transcoderService.GetVideoPropertiesAndThumbnail(videoFilePath.NativePath, requestedHeight, offSetInSeconds);
                });

                task.RunOnNewThread(ThreadPriority.Lowest);

                // Properties reach the builder only when the task ends within the 20000 wait with
                // a non-null result.
                if (task.IsEndedWait(20000))
                {
                    if (props != null)
                    {
                        builder.SetProperties(props);
                    }
                }
                else
                {
                    task.Cancel();
                }

                // Retries only for pool-level failures, which include the client's retry exception
                // for channel errors; other failure types fall through to return info without
                // properties.
                if (props == null && task.FailureReason is VideoTranscoderServicePoolException && retriesRemaining > 0)
                {
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.Transcoder.VideoTranscoderRetry, string.Format("Failure getting VideoInfo was possibly caused on another thread.  Retries remaining: {0}", retriesRemaining));
                    --retriesRemaining;

                    // The service is returned before recursing so the nested call can acquire from
                    // the pool again, possibly after the ExceptionDelegate has reset it.
                    this._transcoderServicePool.ReleaseVideoTranscoderService(transcoderService);

                    VideoInfo retryInfo = GetVideoInfo(videoId, videoFilePath, offSetInSeconds, requestedHeight, retriesRemaining);
                    // Logged as failed only when the nested call returns null, as it does when no
                    // service can be acquired; a nested result built without properties still logs
                    // as successful.
                    if (retryInfo != null || retriesRemaining == 0)
                    {
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG,
                                                         string.Format("Acquiring VideoInfo for {0}: {1}",
                                                                       videoFilePath.FileName, retryInfo != null ? "successful" : "failed"));
                    }

                    return retryInfo;
                }

                // Reached both on success and on failures that are not retried, so MPEG-4
                // attributes are applied either way.
                builder.ApplyMpeg4Attributes(this._mediaFileInfoBuilder);

                return builder.GetVideoInfo();
            }
            finally
            {
                this._transcoderServicePool.ReleaseVideoTranscoderService(transcoderService);
            }
        }

        /// <summary>
        /// Transcodes a file according to the supplied profile.
        /// </summary>
        /// <param name="transcodeProfile"></param>
        public TranscodeResult Transcode(TranscodeProfile transcodeProfile)
        {
            TranscodeProgressEventArgs transcodeProgressEventArgs;

            // Cleared before acquiring so a cancel left by an earlier transcode or by Dispose does
            // not stop this one; a StopTranscoding call made before the field below is assigned
            // finds it null and has no effect.
            this._cancelRequested = false;
            // Stored in a field rather than a local so StopTranscoding and Dispose on other
            // threads can reach the running service.
            this._transcoderService = this._transcoderServicePool.AcquireVideoTranscoderService();

            try
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_VIDEO_TRANSCODING_STARTED_PARAMS, string.Format("{0}{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}", LogConstants.VIDEO_TRANSCODER_PROPERTIES,
                    transcodeProfile.InputFile,
                    transcodeProfile.OutputFile,
                    transcodeProfile.VideoEncoderSettings.ImageScalerSettings.TargetWidth,
                    transcodeProfile.VideoEncoderSettings.ImageScalerSettings.TargetHeight,
                    transcodeProfile.VideoEncoderSettings.VideoBitrateConverterSettings.TargetVideoBitrate,
                    transcodeProfile.VideoEncoderSettings.FrameRateConverterSettings.TargetFrameRate,
                    transcodeProfile.AudioEncoderSettings.AudioBitrateSettings.TargetAudioBitrate,
                    transcodeProfile.VideoEncoderSettings.VideoEncoder));

                // Catches a StopTranscoding that arrived between acquiring the service and
                // starting the task; the early return still passes through the finally that
                // releases the service.
                if (this._cancelRequested)
                {
                    return TranscodeResult.Canceled;
                }

                var task = new Task("Transcoding Task", LogManager.Logger);
                task.AddOperation(() =>
                {
                    this._transcoderService.Transcode(transcodeProfile);
                });
                // Unlike the metadata calls, the transcode runs on the thread pool with no overall
                // timeout; this thread only polls.
                task.RunOnThreadPool();

                //TranscodeProgress object only gets created once and is used to determine how many seconds are remaining in the transcode
                long durationInMilliSeconds = -1;
                var helper = new TranscodeProgressHelper();

                // Each pass checks for cancellation, reads progress and sleeps for the helper's
                // interval, until the remote Transcode call returns or throws.
                while (!task.IsEnded)
                {
                    // If stopping fails with InvalidOperationException, the loop keeps polling
                    // and, with the flag still set, tries again on the next pass; any other
                    // exception from Stop leaves through the catch blocks below.
                    if (this._cancelRequested && this.TryStopTranscoding())
                    {
                        return TranscodeResult.Canceled;
                    }

                    // Duration is requested on every pass until the service reports a positive
                    // value, and the helper is re-initialized with each answer; for example, -1 on
                    // the first pass, 0 on the second and 90000 on the third, after which it is
                    // never fetched again.
                    if (durationInMilliSeconds <= 0)
                    {
                        durationInMilliSeconds = this._transcoderService.GetDuration();
                        helper.Initialize(durationInMilliSeconds);
                    }

                    // No progress events are raised while the duration is unknown, since remaining
                    // time can't be derived without it.
                    if (durationInMilliSeconds > 0)
                    {
                        long currentPositionInMilliSeconds = this._transcoderService.GetCurrentPosition();
                        int remainingInSeconds = helper.GetSecondsRemaining(currentPositionInMilliSeconds);

                        this.RaiseTranscodeProgressUpdated(new TranscodeProgressEventArgs(currentPositionInMilliSeconds, durationInMilliSeconds, remainingInSeconds));
                    }

                    helper.Sleep();
                }

                // A stop that ended the task before the loop saw the flag still reports Canceled.
                if (this._cancelRequested)
                {
                    return TranscodeResult.Canceled;
                }

                // A failed task's exception is rethrown here so the catch blocks below log it and,
                // for pool failures, reset the pool.
                if (task.IsFailed)
                    throw task.FailureReason;

                transcodeProgressEventArgs = new TranscodeProgressEventArgs(durationInMilliSeconds, durationInMilliSeconds, 0);
                // The final event reports position equal to duration with 0 seconds left; if the
                // duration was never positive, 1 of 1 is reported so the ratio still shows
                // completion.
                if (durationInMilliSeconds <= 0)
                {
                    transcodeProgressEventArgs = new TranscodeProgressEventArgs(1, 1, 0);
                }

                this.RaiseTranscodeProgressUpdated(transcodeProgressEventArgs);
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_VIDEO_TRANSCODING_ENDED_SUCCESSFULLY,
                    "Transcoding completed for: " + transcodeProfile.InputFile);
            }
            catch (VideoTranscoderServicePoolException exception)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, "BBTEXCEPTION -- MESSAGE: Could not transcode video file: " + transcodeProfile.InputFile);
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_ALWAYS_LOG);
                // Pool-level failures reset the pool before rethrowing, so later acquisitions
                // start with a restarted worker process.
                this._transcoderServicePool.Reset();
                throw;
            }
            catch (Exception exception)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_ALWAYS_LOG, "EXCEPTION -- MESSAGE: Could not transcode video file: " + transcodeProfile.InputFile);
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_ALWAYS_LOG);
                throw;
            }
            finally
            {
                // Clearing the field after release makes later StopTranscoding and Dispose calls
                // no-ops until the next Transcode.
                this._transcoderServicePool.ReleaseVideoTranscoderService(this._transcoderService);
                this._transcoderService = null;
            }

            return TranscodeResult.Success;
        }

        /// <summary>
        /// Used by the polling loop; true means Stop was issued, and false means Stop threw
        /// InvalidOperationException and should be tried again.
        /// </summary>
        private bool TryStopTranscoding()
        {
            try
            {
                this.StopTranscoding(); 
                return true;
            }
            catch (InvalidOperationException)
            {
            }

            return false;
        }

        /// <summary>
        /// Stops the video transcoding.
        /// </summary>
        public void StopTranscoding()
        {
            // Does nothing when no Transcode is running; setting the flag before Stop keeps the
            // cancel recorded even if Stop throws, so the polling loop retries it.
            if (this._transcoderService != null)
            {
                // The flag stays true after the remote Stop call so the polling loop sees it.
                this._cancelRequested = true;
                this._transcoderService.Stop();
            }
        }

        /// <summary>
        /// Copies the delegate to a local before the null check so a handler removed on another
        /// thread between the check and the call cannot cause a null invocation; handlers run on
        /// the thread that called Transcode.
        /// </summary>
        private void RaiseTranscodeProgressUpdated(TranscodeProgressEventArgs args)
        {
            EventHandler<TranscodeProgressEventArgs> handler = this.TranscodeProgressUpdated;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #region Dispose pattern

        /// <summary>
        /// Disposal does not stop the remote transcode itself; it only sets the flag, leaving the
        /// Transcode polling loop to call Stop and return Canceled.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._transcoderService != null)
                {
                    // The running Transcode call releases the service when it stops.
                    this._cancelRequested = true;
                }
            }

            base.Dispose(disposing);
        }

        #endregion Dispose pattern
    }
}
