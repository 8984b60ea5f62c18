using System;

namespace CalneVio.Documents.DeleteEvents
{
    /// <summary>
    /// This file defines the event args used to communicate when deleting a file is cancelled..
    /// </summary>
    public class DeleteFileCancelledEventArgs : EventArgs
    {
        public DeleteFileCancelledEventArgs(DeleteFileCancelledReason reason)
        {
            // The reason is kept so that handlers can tell why the delete stopped.
            Reason = reason;
        }

        public DeleteFileCancelledReason Reason { get; set; }
    }
}
