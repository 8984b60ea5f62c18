namespace CalneVio.Services.Tasks.Runner
{
    /// <summary>
    /// Provides the interface to optimize the performance of the work available to the <see cref="Runner"/>.
    /// </summary>
    /// <remarks>
    /// Optimizes the performance by making sure that the next work is the most recent work for a specific queue.
    /// </remarks>
    public interface IMostRecentWorkFilter
    {
        /// <param name="currentWork">The current work for consideration.</param>
        /// <param name="nextWork">The new work for consideration.</param>
        bool TryProcessNextWork(IWork currentWork, IWork nextWork);
    }
}
