using System;

namespace Torrora.Media.Source
{
    /// <summary>
    /// Represents an exception occurring in the FolderWatcherEventQueue class.
    /// </summary>
    internal class FolderWatcherEventQueueException :
        Exception
    {
        /// <summary>
        /// Creates a new exception with a message.
        /// </summary>
        /// <param name="message">
        /// A message describing the error condition.
        /// </param>
        internal FolderWatcherEventQueueException(String message)
            : base(message)
        {
        }
    }
}
