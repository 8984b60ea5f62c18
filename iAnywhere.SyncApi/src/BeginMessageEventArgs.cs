using System;
using System.Threading;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Class that defines the attributes passed in the arguments to the
    /// start message event to the client (i.e. SyncMobi)
    /// </summary>
    public class BeginMessageEventArgs : EventArgs
    {
        private int _messageId;
        private string _message;
        private ManualResetEvent _messageCompleteEvent;
        private ReturnPackage _returnPackage;

        /// <summary>
        /// The return package is shared by reference, so ReturnValue set by the client reaches the
        /// waiting side.
        /// </summary>
        internal BeginMessageEventArgs(int messageId, string message, ManualResetEvent messageCompleteEvent,
                                        ref ReturnPackage returnPackage)
        {
            _messageId = messageId;
            _message = message;
            // The client must signal this event when done with the message, or the waiting side
            // does not continue.
            _messageCompleteEvent = messageCompleteEvent;
            _returnPackage = returnPackage;
        }

        /// <summary>
        /// Gets the string id of the associated message text
        /// </summary>
        public int MessageId { get { return _messageId; } }

        /// <summary>
        /// Gets the string containing the resolved message text
        /// </summary>
        public string Message { get { return _message; } }

        /// <summary>
        /// Gets the event that is signaled when the messaging client (i.e. SyncMobi) is done
        /// processing the message
        /// </summary>
        public ManualResetEvent MessageCompleteEvent { get { return _messageCompleteEvent; } }

        /// <summary>
        /// Gets or sets the return value from the client (i.e. SyncMobi) to SyncAPI
        /// </summary>
        public SyncEventReturn ReturnValue
        {
            get { return _returnPackage.ReturnValue; }
            // Set before signaling MessageCompleteEvent so the waiting side reads the final value.
            set { _returnPackage.ReturnValue = value; }
        }
    }
}
