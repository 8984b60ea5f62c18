/*
 * Declares one event, Blocked, which a work object raises with WorkBlockedEventArgs.
 */
using System;

namespace CalneVio.Services.Common.Scheduler
{
    public interface IBlockingWork
    {
        event EventHandler<WorkBlockedEventArgs> Blocked;
    }
}
