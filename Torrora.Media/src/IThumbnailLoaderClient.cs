/*
 * Hands out media items one per Take call, cancellable by token, and signals when requests start
 * and stop.
 */
using System;
using System.Threading;

namespace Torrora.Media
{
    public interface IThumbnailLoaderClient : IThumbnailAccess, IDisposable
    {
        event EventHandler ThumbnailRequestsStarted;

        event EventHandler ThumbnailRequestsStopped;

        void Take(out IMediaItem item, CancellationToken token);
    }
}
