using System;
using System.ServiceModel;
using System.Drawing;
using System.Runtime.Serialization;

namespace Torrora.Media.Videos.Interface
{
    /// <summary>
    /// Carried in the fault details of every operation that declares it, so callers receive the
    /// error message as data.
    /// </summary>
    [DataContract]
    public class TranscodeError
    {
        /// <summary>
        /// The only serialized member, so the message is all a client receives.
        /// </summary>
        [DataMember]
        public String ErrorMessage;

        public TranscodeError(String error)
        {
            this.ErrorMessage = error;
        }
    }

    /// <summary>
    /// Local exception type for transcode failures; it is not a data contract and is not listed in
    /// any fault contract.
    /// </summary>
    public class TranscodeException : Exception
    {
        public TranscodeException(string message) : base(message) { }

        public TranscodeException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Interface used to transcode videos
    /// </summary>
    [ServiceContract]
    public interface IVideoTranscoder
    {
        /// <summary>
        /// Initializes the transcoder
        /// </summary>
        /// <exception cref="TranscodeException"><c>TranscodeException</c>When transcoder failed to initialize</exception>					
        [OperationContract]
        [FaultContract(typeof(TranscodeError))]
        void Initialize();

        /// <summary>
        /// Returns the settings for the video file
        /// </summary>
        /// <exception cref="TranscodeException"><c>TranscodeException</c>When transcoder failed to retrieve the file's properties</exception>					
        [OperationContract]
        [FaultContract(typeof(TranscodeError))]
        VideoProperties GetVideoProperties(String filePath);
        /// <summary>
        /// Like GetVideoProperties, but also fills in the Thumbnail, taken thumbnailOffsetInSeconds
        /// into the video and scaled to thumbnailHeight.
        /// </summary>
        [FaultContract(typeof(TranscodeError))]
        [OperationContract]
        VideoProperties GetVideoPropertiesAndThumbnail(String filePath, int thumbnailHeight, int thumbnailOffsetInSeconds);
        /// <summary>
        /// Returns a System.Drawing Bitmap, so the image type is part of the service contract.
        /// </summary>
        [FaultContract(typeof(TranscodeError))]
        [OperationContract]
        Bitmap GetThumbnail(String filePath, int width, int height, int desiredHeight, int offsetInSeconds);

        /// <summary>
        /// Transcode a video file
        /// </summary>
        /// <param name="profile">a profile containing all the transcode information<seealso cref="TranscodeProfile"/></param>
        /// <exception cref="TranscodeException"><c>TranscodeException</c>When transcoder failed to transcode the file</exception>					
        [FaultContract(typeof(TranscodeError))]
        [OperationContract]
        void Transcode(TranscodeProfile profile);

        /// <summary>
        /// Stops the running transcode; it takes no identifier, so it acts on the instance's
        /// current transcode.
        /// </summary>
        [FaultContract(typeof(TranscodeError))]
        [OperationContract]
        void Stop();

        /// <summary>
        /// Duration and position are both longs and carry no unit, so progress is best read as
        /// position relative to duration.
        /// </summary>
        [FaultContract(typeof(TranscodeError))]
        [OperationContract]
        long GetDuration();
  
        /// <summary>
        /// Gets the current position
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TranscodeError))]
        long GetCurrentPosition();

        /// <summary>
        /// This is the only operation with no fault contract, so any failure here does not reach
        /// the caller as a TranscodeError.
        /// </summary>
        [OperationContract]
        bool IsAvailable();
    }
}
