using System;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;

namespace Torrora.Media.Sync.SyncControllers
{
  public interface ISynchronizer : IDisposable, ISyncEventClient
  {
    /// <summary>
    /// Takes a result and returns a result, so one result can be carried across several Sync calls.
    /// </summary>
    SyncResult Sync( SyncInfo info, SyncResult result );

    /// <summary>
    /// Similiar to Sync complete, do not run this more than once.
    /// This is to notify the controller to preprare for multi-sync,
    /// generally clearing queues.
    /// </summary>
    void PrepareTasksForMultiSync( SyncInfo info, SyncResult result );

    /// <summary>
    /// True once the sync has been cancelled.
    /// </summary>
    bool IsCancelled { get; }
  }
}
