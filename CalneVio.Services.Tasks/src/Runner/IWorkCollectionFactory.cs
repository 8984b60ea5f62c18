namespace CalneVio.Services.Tasks.Runner
{
    /// <summary>
    /// Provides an interface to create <see cref="IWorkCollection"/> instances.
    /// </summary>
    public interface IWorkCollectionFactory
    {
        /// <summary>
        /// Instructs the factory to create an instance of <see cref="IWorkCollection"/>.
        /// </summary>
        /// <returns>An instance of <see cref="IWorkCollection"/>.</returns>
        IWorkCollection Create();
    }
}
