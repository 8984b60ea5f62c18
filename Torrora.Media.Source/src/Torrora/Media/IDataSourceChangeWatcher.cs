using System;

namespace Torrora.Media
{
    /// <summary>
    /// Watches a data source and reports when it has changed.
    /// </summary>
    public interface IDataSourceChangeWatcher : IDisposable
    {
        /// <summary>
        /// Occurs when the data source has changed.
        /// </summary>
        event EventHandler DataSourceChanged;

        /// <summary>
        /// Starts watching.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops watching.
        /// </summary>
        void Stop();
    }
}
