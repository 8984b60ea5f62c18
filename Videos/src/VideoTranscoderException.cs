using System;
using System.ServiceModel;
using Torrora.Media.Videos.Interface;

namespace Videos
{
    /// <summary>
    /// A transcoder failure that is not worth a pool reset: a fault the worker declared (its TranscodeError
    /// message) or a pool that gave up acquiring a service.
    /// </summary>
    public class VideoTranscoderException : Exception
    {
        public VideoTranscoderException(string message)
            : base(message)
        {
        }

        public VideoTranscoderException(FaultException<TranscodeError> faultException)
            : base(faultException.Detail != null ? faultException.Detail.ErrorMessage : faultException.Message, faultException)
        {
        }
    }
}
