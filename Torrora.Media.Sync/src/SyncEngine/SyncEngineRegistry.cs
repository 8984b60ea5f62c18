using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Media.Sync.SyncNodes;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Holds at most one sync engine per device node and guards the map with one lock.
    /// </summary>
    public class SyncEngineRegistry : DisposableBase
    {
        #region Private Fields
        private readonly IDictionary<INode, ISyncEngine> _syncEngines = new Dictionary<INode, ISyncEngine>();
        private readonly object _lock = new object();
        #endregion

        #region Internal Methods
        /// <summary>
        /// Create a sync engine for the source and target nodes given
        /// </summary>
        /// <param name="desktopNode"></param>
        /// <param name="deviceNode"></param>
        internal void CreateSyncEngine(IDesktopNode desktopNode, IDeviceNode deviceNode)
        {
            ISyncEngine syncEngine;
            lock (_lock)
            {
                // Engines are keyed by device node only, so a second call for the same device
                // throws even with a different desktop node.
                if (!_syncEngines.TryGetValue(deviceNode, out syncEngine))
                {
                    syncEngine = new SyncEngine(desktopNode, deviceNode);
                    _syncEngines.Add(deviceNode, syncEngine);
                }
                else
                {
                    throw new InvalidOperationException("Sync engine already exists for passed nodes.");
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Remove the sync engine corresponding to the node provided
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public ISyncEngine RemoveSyncEngine(DeviceNode node)
        {
            ISyncEngine syncEngine;
            lock (_lock)
            {
                if (_syncEngines.TryGetValue(node, out syncEngine))
                {
                    // Relationships are deleted before the engine leaves the map, while it can
                    // still be found by other callers.
                    syncEngine.DeleteAllSyncRelationships();
                    _syncEngines.Remove(node);
                }
            }
            // Returns null when the node had no engine; the removed engine is not disposed here.
            return syncEngine;
        }

        /// <summary>
        /// Returns the source engine specified
        /// </summary>
        /// <param name="sourceNode"></param>
        /// <param name="targetNode"></param>
        /// <returns></returns>
        public ISyncEngine GetSyncEngine(INode sourceNode, INode targetNode)
        {
            // Tries the source node first, then the target; null when neither has an engine.
            return GetSyncEngine(sourceNode) ?? GetSyncEngine(targetNode);
        }

        /// <summary>
        /// Gets the sync engine for the source node
        /// </summary>
        /// <param name="sourceNode"></param>
        /// <returns></returns>
        public ISyncEngine GetSyncEngine(INode sourceNode)
        {
            ISyncEngine syncEngine;
            lock (_lock)
            {
                _syncEngines.TryGetValue(sourceNode, out syncEngine);
            }
            return syncEngine;
        }
        #endregion

        #region IDisposable Methods
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Reads the map without taking the lock, so it must not run at the same time as
                // create or remove.
                foreach (ISyncEngine syncEngine in _syncEngines.Values)
                {
                    syncEngine.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Removes all sync relationships between nodes (leaving copied items in place)
        /// </summary>
        /// <param name="node"></param>
        public void ResetAllSyncRelationships(INode node)
        {
            // Throws KeyNotFoundException when the node has no registered engine, and does not
            // take the lock.
            _syncEngines[node].BlacklistAllSyncRelationships(node);
        }
        #endregion
    }
}
