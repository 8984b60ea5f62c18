/*
 * Event arguments for a copy request, carrying the sync context, the items to copy and their media
 * source, all set once by the constructor. Both types inherit CancelEventArgs, so a handler can
 * set Cancel for the raiser to read back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Torrora.Media.Sync.SyncEngine;

namespace Torrora.Media.Sync.SyncNodes
{
    public class RequestCopyToStartEventArgs : CancelEventArgs
    {
        public SyncContext SyncContext { get; private set; }
        public IEnumerable<IMediaItem> ItemsToCopy { get; private set; }
        public MediaSource MediaSource { get; private set; }

        public RequestCopyToStartEventArgs(SyncContext syncContext, IEnumerable<IMediaItem> itemsToCopy, MediaSource mediaSource)
        {
            SyncContext = syncContext;
            ItemsToCopy = itemsToCopy;
            MediaSource = mediaSource;
        }
    }
    /// <summary>
    /// Adds no members and reuses the base constructor, so handlers of either event see the same
    /// three values and the Cancel flag.
    /// </summary>
    public class CopyStartingEventArgs : RequestCopyToStartEventArgs
    {
        public CopyStartingEventArgs(SyncContext syncContext, IEnumerable<IMediaItem> itemsToCopy, MediaSource mediaSource) : 
            base(syncContext, itemsToCopy, mediaSource) { }
    }
}
