// ReSharper disable once CheckNamespace
namespace Torrora.Media.CommandRunner.SyncEvents
{
    /// <summary>
    /// 	Provided for entities that wish to know facts relating to the synchronization.  Entities can register to receive sync events, which are then passed to them.
    /// </summary>
    public interface ISyncEventClient
    {
        /// <summary>
        /// Lets a client subscribe to sync events through the given manager.
        /// </summary>
        void RegisterEventManager(SyncEventManager eventManager);
    }
}
