/*
 * Forwards each IVideoTranscoder call over a named-pipe WCF channel to the transcoder worker
 * process and maps failures into two exception types. Initialize must run first: it opens the
 * channel factory, creates the channel and calls the remote Initialize, and the pool does this
 * right after the factory builds the client. The remaining operations forward to the remote
 * service, turning a TranscodeError fault into VideoTranscoderException and any other exception
 * into a logged retry exception that the pool and VideoTranscoder treat as a pool failure.
 * IsAvailable instead reports failure as false, which the pool uses to discard dead clients.
 */
namespace Videos
{
    using System;
    using System.Drawing;
    using System.ServiceModel;

    using Torrora.Application.Logging;
    using Torrora.Application.Utilities.Constants;
    using Torrora.Common.Utilities;
    using Torrora.Media.Videos.Interface;

    using VideoProperties = Torrora.Media.Videos.Interface.VideoProperties;

    /// <summary>
    /// Proxy class that interacts with the video transcoding service that is contained within the worker process. 
    /// This object should be used to obtain video file metadata (GetVideoInfo), to acquire a video thumbnail
    /// (GetThumbnail), and to transcode audio/video files.
    /// </summary>
    public class VideoTranscoderServiceClient : DisposableBase, Torrora.Media.Videos.Interface.IVideoTranscoder
    {
        /// <summary>
        /// Derives from VideoTranscoderServicePoolException so that channel-level failures trigger
        /// the pool Reset in VideoTranscoder's task handlers and the retries in GetVideoInfo and in
        /// the pool's GetNewVideoTranscoderService.
        /// </summary>
        private class VideoTranscoderRetryException : VideoTranscoderServicePoolException
        {
            internal VideoTranscoderRetryException(string message, Exception innerException)
                : base(message, innerException) { }
        }
        /// <summary>
        /// Owns the channel and is closed by Dispose; it stays null if Initialize was never called,
        /// in which case Dispose does nothing.
        /// </summary>
        private ChannelFactory<Torrora.Media.Videos.Interface.IVideoTranscoder> _channelFactory;
        /// <summary>
        /// Every operation goes through this proxy, so calls other than IsAvailable that are made
        /// before Initialize fail and are wrapped as retry exceptions.
        /// </summary>
        private Torrora.Media.Videos.Interface.IVideoTranscoder _service;

        /// <summary>
        /// Sets up the communication channel between the requesting application and the video transcoder service.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // Binding settings come from the configuration entry named NamedPipeBinding, and
                // the endpoint is a local named pipe, so the worker process the pool starts must
                // be listening before this succeeds.
                _channelFactory = new ChannelFactory<Torrora.Media.Videos.Interface.IVideoTranscoder>(new NetNamedPipeBinding("NamedPipeBinding"), new EndpointAddress("net.pipe://localhost/TorroraTranscoderWorkerProcess"));
                _channelFactory.Open();

                _service = _channelFactory.CreateChannel();
                // The remote Initialize runs before the client-side OperationTimeout is raised to
                // TimeSpan.MaxValue, so only later calls, such as a long Transcode, are exempt
                // from the default timeout.
                this._service.Initialize();

                ((IContextChannel)this._service).OperationTimeout = TimeSpan.MaxValue;
                
            }
            catch (FaultException<TranscodeError> faultException)
            {
                // Faults the service declares as TranscodeError keep their detail in
                // VideoTranscoderException; everything else, including failure to open the pipe,
                // is logged and becomes the retry exception.
                throw new VideoTranscoderException(faultException);
            }
            catch (Exception exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_ALWAYS_LOG);
                throw new VideoTranscoderRetryException("Failed to initialize WCF Channel", exception);
            }
        }

        /// <summary>
        /// Gets the video properties (a.k.a. video metadata) of the supplied video.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public VideoProperties GetVideoProperties(string filePath)
        {
            try
            {
                // Each forwarding method uses the same mapping: declared faults pass through as
                // VideoTranscoderException, and other exceptions are logged and wrapped with a
                // message naming the operation.
                return this._service.GetVideoProperties(filePath);
            }
            catch (FaultException<TranscodeError> faultException)
            {
                throw new VideoTranscoderException(faultException);
            }
            catch (Exception exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_ALWAYS_LOG);
                throw new VideoTranscoderRetryException("Failed to retrieve Video Properties", exception);
            }
        }

        /// <summary>
        /// Gets the video properties (a.k.a. video metadata) and thumbnail of the supplied video.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="thumbnailHeight"></param>
        /// <param name="thumbnailOffsetInSeconds"></param>
        /// <returns></returns>
        public VideoProperties GetVideoPropertiesAndThumbnail(string filePath, int thumbnailHeight, int thumbnailOffsetInSeconds)
        {
            try
            {
                // VideoTranscoder.GetVideoInfo calls this on its task thread; a wrapped retry
                // exception here is what makes it retry with a fresh service.
                return this._service.GetVideoPropertiesAndThumbnail(filePath, thumbnailHeight, thumbnailOffsetInSeconds);
            }
            catch (FaultException<TranscodeError> faultException)
            {
                throw new VideoTranscoderException(faultException);
            }
            catch (Exception exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_ALWAYS_LOG);
                throw new VideoTranscoderRetryException("Failed to retrieve Video Properties", exception);
            }
        }

        /// <summary>
        /// Gets a thumbnail for the supplied video.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="desiredHeight"></param>
        /// <param name="offsetInSeconds"></param>
        /// <returns></returns>
        public Bitmap GetThumbnail(string filePath, int width, int height, int desiredHeight, int offsetInSeconds)
        {
            try
            {
               // VideoTranscoder passes its requestedHeight as desiredHeight here, after width and
               // height.
               return this._service.GetThumbnail(filePath, width, height, desiredHeight, offsetInSeconds);
            }
            catch (FaultException<TranscodeError> faultException)
            {
                throw new VideoTranscoderException(faultException);
            }
            catch (Exception exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_ALWAYS_LOG);
                throw new VideoTranscoderRetryException("Failed to retrieve thumbnail", exception);
            }
        }

        /// <summary>
        /// Gets the video transcoded.
        /// </summary>
        /// <param name="profile"></param>
        public void Transcode(TranscodeProfile profile)
        {
            try
            {
                // Blocks until the worker finishes the transcode; VideoTranscoder runs it on a
                // pool thread and meanwhile polls GetDuration and GetCurrentPosition on this same
                // client.
                this._service.Transcode(profile);
            }
            catch (FaultException<TranscodeError> faultException)
            {
                throw new VideoTranscoderException(faultException);
            }
            catch (Exception exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_ALWAYS_LOG);
                throw new VideoTranscoderRetryException("Failed to transcode", exception);
            }
        }

        /// <summary>
        /// Stops the video transcoding.
        /// </summary>
        public void Stop()
        {
            try
            {
                // Called through VideoTranscoder.StopTranscoding while another thread is still
                // blocked in Transcode on this client.
                this._service.Stop();
            }
            catch (FaultException<TranscodeError> faultException)
            {
                throw new VideoTranscoderException(faultException);
            }
            catch (Exception exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_ALWAYS_LOG);
                throw new VideoTranscoderRetryException("Failed to Stop", exception);
            }
        }

        /// <summary>
        /// Gets the duration of a video file that is being transcoded.
        /// </summary>
        /// <returns></returns>
        public long GetDuration()
        {
            try
            {
                // VideoTranscoder keeps polling this until it returns a positive value, so 0 or a
                // negative value counts as unknown.
                return this._service.GetDuration();
            }
            catch (FaultException<TranscodeError> faultException)
            {
                throw new VideoTranscoderException(faultException);
            }
            catch (Exception exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_ALWAYS_LOG);
                throw new VideoTranscoderRetryException("Failed to GetDuration", exception);
            }
        }

        /// <summary>
        /// Gets the position through which the file has been transcoded.
        /// </summary>
        /// <returns></returns>
        public long GetCurrentPosition()
        {
            try
            {
                // VideoTranscoder compares this with GetDuration to derive progress and seconds
                // remaining.
                return this._service.GetCurrentPosition();
            }
            catch (FaultException<TranscodeError> faultException)
            {
                throw new VideoTranscoderException(faultException);
            }
            catch (Exception exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_ALWAYS_LOG);
                throw new VideoTranscoderRetryException("Failed to GetCurrentPosition", exception);
            }
        }

        /// <summary>
        /// Determines if the transcoder service is available.
        /// </summary>
        /// <returns></returns>
        public bool IsAvailable()
        {
            try
            {
                // Swallows every exception as false; the pool disposes a dequeued client that
                // reports false and looks for another.
                return this._service.IsAvailable();
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Dispose pattern
        /// <summary>
        /// Close shuts the factory down gracefully; on communication or timeout errors, Abort tears
        /// it down instead and disposal completes quietly, while any other error aborts the factory
        /// and is rethrown.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._channelFactory != null)
                {
                    try
                    {
                        this._channelFactory.Close();
                    }
                    catch (CommunicationException)
                    {
                        this._channelFactory.Abort();
                    }
                    catch (TimeoutException)
                    {
                        this._channelFactory.Abort();
                    }
                    catch (Exception)
                    {
                        this._channelFactory.Abort();
                        throw;
                    }
                }
            }
        }
        #endregion
    }
}
