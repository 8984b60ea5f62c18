using System;

namespace CalneVio.Services.Tasks
{
    /// <summary>
    /// Indicates an expectation for any class representing transitions.
    /// </summary>
    public interface ITransition : IDisposable
    {
        /// <summary>
        /// Gets or sets a value indicating whether or not this <see cref="ITransition"/> has completed successfully.
        /// </summary>
        bool Success { get; set; }
    }
}
