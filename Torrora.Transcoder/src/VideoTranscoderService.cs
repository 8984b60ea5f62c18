/*
 * Exposes a DirectShowTranscoder over WCF, forwarding each operation to the single engine this
 * instance holds and turning any exception into a logged TranscodeError fault. Because instances
 * are per session with multiple concurrency, overlapping calls of one session reach the same
 * _transcoder, e.g. GetCurrentPosition while Transcode is still running. Dispose releases the
 * engine together with the session's instance.
 */
using System;
using System.Drawing;
using System.ServiceModel;
using Torrora.Media.Transcoder;
using Torrora.Media.Videos.Interface;
using Torrora.Media.Videos.Transcoder;

namespace Videos
{
    /// <summary>
    /// The worker's WCF service (hosted by Program.StartServiceAndWait). Each client session (one Videos
    /// VideoTranscoderServiceClient) gets its own engine; the client asks for the duration and position from another
    /// thread while Transcode runs, so calls of one session may overlap. Failures reach the client as TranscodeError
    /// faults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class VideoTranscoderService : IVideoTranscoder, IDisposable
    {
        /// <summary>
        /// One engine per session, created with the service instance and never replaced.
        /// </summary>
        private readonly DirectShowTranscoder _transcoder = new DirectShowTranscoder();

        public void Initialize()
        {
            // The void operations return a dummy true so they can share the generic Run wrapper.
            Run(() => { _transcoder.Initialize(); return true; });
        }

        public VideoProperties GetVideoProperties(string filePath)
        {
            return Run(() => _transcoder.GetVideoProperties(filePath));
        }

        public VideoProperties GetVideoPropertiesAndThumbnail(string filePath, int thumbnailHeight, int thumbnailOffsetInSeconds)
        {
            return Run(() => _transcoder.GetVideoPropertiesAndThumbnail(filePath, thumbnailHeight, thumbnailOffsetInSeconds));
        }

        public Bitmap GetThumbnail(string filePath, int width, int height, int desiredHeight, int offsetInSeconds)
        {
            return Run(() => _transcoder.GetThumbnail(filePath, width, height, desiredHeight, offsetInSeconds));
        }

        public void Transcode(TranscodeProfile profile)
        {
            Run(() => { _transcoder.Transcode(profile); return true; });
        }

        public void Stop()
        {
            Run(() => { _transcoder.Stop(); return true; });
        }

        public long GetDuration()
        {
            return Run(() => _transcoder.GetDuration());
        }

        public long GetCurrentPosition()
        {
            return Run(() => _transcoder.GetCurrentPosition());
        }

        public bool IsAvailable()
        {
            // Not wrapped in Run, so an exception here is neither logged nor turned into a
            // TranscodeError fault.
            return _transcoder.IsAvailable();
        }

        public void Dispose()
        {
            _transcoder.Dispose();
        }

        /// <summary>
        /// Logs the message through Program.LogService and rethrows it as
        /// FaultException&lt;TranscodeError&gt;, with the same text as both the detail and the
        /// reason, so the client gets a typed fault; only the message travels, not the original
        /// exception.
        /// </summary>
        private static T Run<T>(Func<T> operation)
        {
            try
            {
                return operation();
            }
            catch (Exception exception)
            {
                Program.LogService.Logger.Error(exception.Message);
                throw new FaultException<TranscodeError>(new TranscodeError(exception.Message), exception.Message);
            }
        }
    }
}
