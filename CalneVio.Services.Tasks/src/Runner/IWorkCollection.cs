using System.Collections.Generic;

namespace CalneVio.Services.Tasks.Runner
{
    /// <summary>
    /// Provides the interface for storing units of work that will be pulled from <see cref="Runner"/>s held in <see cref="RunnerPool"/>s.
    /// </summary>
    public interface IWorkCollection
    {
        /// <summary>
        /// Instructs the collection to hold the specified unit of work.
        /// </summary>
        /// <param name="work">The work to be placed in the collection.</param>
        void Add(IWork work);

        /// <summary>
        /// Gets an enumeration of the next unit of work to do.
        /// </summary>
        IEnumerable<IWork> Next();

        /// <summary>
        /// Gets the count of the number of units of work in the collection.
        /// </summary>
        int Count { get; }
    }
}
