namespace CalneVio.Services.Tasks.Runner
{
    /// <summary>
    /// Factory for the first-in, first-out work queue.
    /// </summary>
    /// <remarks>
    /// This is used by <see cref="RunnerPool"/> by default.
    /// </remarks>
    public class WorkQueueFactory : IWorkCollectionFactory
    {
        /// <summary>
        /// Creates a work queue.
        /// </summary>
        /// <returns>An instance of the work queue.</returns>
        public IWorkCollection Create()
        {
            // Each call returns a new, unshared queue, so each runner gets its own.
            return new WorkQueue();
        }
    }
}
