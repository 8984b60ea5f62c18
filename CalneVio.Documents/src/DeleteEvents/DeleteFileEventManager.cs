using System;
using Torrora.Common.Utilities.Events;

namespace CalneVio.Documents.DeleteEvents
{
    /// <summary>
    /// Delete file event manager class.
    /// </summary>
    public class DeleteFileEventManager
    {
        /// <summary>
        /// Defines the delete file event.
        /// </summary>
        public event EventHandler<DeleteFileStatusEventArgs> DeleteFileStatusUpdated;

        /// <summary>
        /// Defines the delete file cancel event.
        /// </summary>
        public event EventHandler<DeleteFileCancelledEventArgs> DeleteFileCancelled;

        /// <summary>
        /// Raise the delete file event.
        /// </summary>
        /// <param name="args">Delete file event arguments.</param>
        public void RaiseDeleteFileStatusUpdated(DeleteFileStatusEventArgs args)
        {
            // Raising goes through Eventer with this manager as the sender.
            Eventer.Raise(this, DeleteFileStatusUpdated, args);
        }

        /// <summary>
        /// Raise the delete file cancel event.
        /// </summary>
        /// <param name="reason">Reason of the event being cancelled.</param>
        public void RaiseDeleteFileCancelled(DeleteFileCancelledReason reason)
        {
            var args = new DeleteFileCancelledEventArgs(reason);
            Eventer.Raise(this, DeleteFileCancelled, args);
        }
    }
}
