using System;

namespace Torrora.Media.Transport
{
    /// <summary>
    /// An exception that wraps objects for the new MobileIO abstraction layer in the TransportService.
    /// The exception holds a status that details what exactly failed.
    /// </summary>
    public class DataTransportException : Exception
    {
        private readonly string _message;
        private readonly DataTransportStatus _status;

        /// <summary>
        /// The base message is left empty and Message is overridden to return the inner exception's
        /// message, or "" when there is none.
        /// </summary>
        public DataTransportException(DataTransportStatus status, Exception ex)
            : base ("", ex)
        {
            _status = status;
            _message = ex == null ? "" : ex.Message;
        }

        /// <summary>A failure with a status and no inner exception (Torrora.Media.CommandRunner SyncCommands).</summary>
        public DataTransportException(DataTransportStatus status)
            : this(status, null)
        {
        }

        public override string Message
        {
            get
            {
                return _message;
            }
        }

        public DataTransportStatus Status
        {
            get
            {
                return _status;
            }
        }
    }
}
