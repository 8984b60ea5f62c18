namespace CalneVio.Services.Common.Scheduler
{
    /// <summary>
    /// Implemented by a work item's task parameter that can stop its work when the scheduler skips
    /// the item because its cancellation was requested (see WorkItem.ExecuteCancel).
    /// </summary>
    public interface ICancellableWork
    {
        void ExecuteCancel();
    }
}
