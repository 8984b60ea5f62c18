namespace CalneVio.Services.Tasks.Runner
{
    /// <summary>
    /// Provides the interface for running an unit of work.
    /// </summary>
    public interface IWork
    {
        /// <summary>
        /// Execute the unit of work.
        /// </summary>
        void Run();

        /// <summary>
        /// Cancels the unit of work.
        /// </summary>
        void Cancel();
    }
}
