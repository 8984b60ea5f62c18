using System;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Event data for status messages.
    /// </summary>
    /// <remarks>
    /// Event data for status messages.
    /// </remarks>
    public class StatusEventArgs : EventArgs
    {
        /// <summary>
        /// The _message id
        /// </summary>
        /// <remarks>
        /// The _message id
        /// </remarks>
        private int _messageId = 0;
        /// <summary>
        /// The _message
        /// </summary>
        /// <remarks>
        /// The _message
        /// </remarks>
        private string _message = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusEventArgs">StatusEventArgs</see> class.
        /// </summary>
        /// <param name="messageId">The message id.</param>
        /// <param name="message">The message.</param>
        /// <remarks>
        /// Initializes a new instance of the <see cref="StatusEventArgs">StatusEventArgs</see> class.
        /// </remarks>
        internal StatusEventArgs(int messageId, string message)
        {
            // The message is stored as given and may be null. Handlers should not assume the text
            // is present.
            _messageId = messageId;
            _message = message;
        }
        /// <summary>
        /// Gets the message id.
        /// </summary>
        /// <value>The message id.</value>
        /// <remarks>
        /// Gets the message id.
        /// </remarks>
        public int MessageId
        {
            get
            {
                return _messageId;
            }
        }
        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        /// <remarks>
        /// Gets the message.
        /// </remarks>
        public string Message
        {
            get
            {
                return _message;
            }
        }
    }
}
