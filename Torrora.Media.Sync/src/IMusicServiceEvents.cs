using Torrora.Media.Source;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// The events for music that are exposed at a higher level than the MusicManager.
    /// These events are exposed by this interface in aggregate form instead of separate
    /// events, to allow UI a consolidated location to manage event subscription/unsubscription
    /// instead of needing to inject the Sync Service and wire up events in the UI layer.
    /// </summary>
    public interface IMusicServiceEvents
    {
        /// <summary>
        /// Data source behind these events.
        /// </summary>
        IDataSource DataSource { get; }
        /// <summary>
        /// Blocks until the first data source load has finished.
        /// </summary>
        void WaitForInitialDataSourceLoad();
    }
}
