using Microsoft.Practices.Composite.Presentation.Events;
using System.Runtime.Serialization;
using CalneVio.Common.Events;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Class to encapsulate settings for sharing media (settings parameter is for easy expansion later if needed)
    /// </summary>
    public class MediaSharingSettings 
    {

        /// <summary>
        /// Management media sharing
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Media Share Name
        /// </summary>
        public string MediaShareName { get; set; }
    }

    /// <summary>
    /// Signals that Media Sharing has started
    /// </summary>
    public class MediaSharingStarted : CompositePresentationEvent<VoidType> { }

    /// <summary>
    /// Signals that Media Sharing has stopped
    /// </summary>
    public class MediaSharingStopped : CompositePresentationEvent<VoidType> { }

    /// <summary>
    /// Wraps an exception raised while sharing media
    /// </summary>
    public class MediaSharingException : System.Exception
    {
        /// <summary>
        /// Keeps the inner message as its own and the inner exception as the cause; a null argument
        /// throws on reading its Message.
        /// </summary>
        public MediaSharingException(System.Exception exception): base(exception.Message, exception)
        {
        }
    }

    #region MediaSharingError

    /// <summary>
    /// MediaSharingError
    /// </summary>
    [DataContract]
    public class MediaSharingError
    {
        /// <summary>
        /// ErrorMessage
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorMessage"></param>
        public MediaSharingError(string errorMessage)
            : base()
        {
            // Stored as given; a null message is kept as null.
            ErrorMessage = errorMessage;
        }
	}
	#endregion
}
