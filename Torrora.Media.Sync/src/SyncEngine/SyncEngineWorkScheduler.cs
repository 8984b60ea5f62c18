using System.Collections.Generic;

using CalneVio.Services.Device;
using Torrora.Media.Common;
using Torrora.Media.Sync.SyncNodes;
using Torrora.Media.Transport;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Stops the same source file from being queued twice while an earlier job for it is still
    /// pending.
    /// </summary>
    internal class SyncEngineWorkScheduler
    {
        private readonly IDeviceNode _deviceNode;
        private readonly object _schedulerLock = new object();
        private readonly HashSet<IntegerMediaId> _scheduledMediaIds = new HashSet<IntegerMediaId>();

        public SyncEngineWorkScheduler(IDeviceNode deviceNode)
        {
            _deviceNode = deviceNode;
        }

        /// <summary>
        /// Clears item out of collection tracking items that have already been queued or scheduled. This should be called once the item is no longer in the afferent queue.
        /// </summary>
        public void ClearFromQueue(WorkDescription description)
        {
            // Descriptions without an original work item were never tracked, so there is nothing
            // to remove.
            if (description.OriginalNodeWorkItem == null)
            {
                return;
            }

            lock (_schedulerLock)
            {
                _scheduledMediaIds.Remove((IntegerMediaId)description.OriginalNodeWorkItem.SourceMediaItem.Id);
            }

        }

        public void Schedule(SyncContext syncContext, List<NodeWorkItem> workItems)
        {
            List<NodeWorkItem> finalWorkItems = new List<NodeWorkItem>();
            lock (_schedulerLock)
            {
                foreach (NodeWorkItem workItem in workItems)
                {
                    if (workItem is NotifyWorkItem)   // user notification only -- do not schedule actual work
                    {
                        finalWorkItems.Add(workItem);
                        continue;
                    }

                    // Only file-backed sources carry an IntegerMediaId that can be tracked. Other
                    // sources pass through without deduplication.
                    if (!(workItem.SourceMediaItem is IFileMediaItem))    // devicemedia item, test source file media id
                    {
                        finalWorkItems.Add(workItem);
                        continue;
                    }
                    IntegerMediaId source = (IntegerMediaId)workItem.SourceMediaItem.Id;
                    // HashSet.Add returns false for an id that is already scheduled. The duplicate
                    // is then dropped until ClearFromQueue releases it.
                    if (_scheduledMediaIds.Add(source))
                    {
                        finalWorkItems.Add(workItem);    // only queue a source once per active job
                    }
                }
            }
            // The lock is released before scheduling. An empty batch schedules nothing.
            if (finalWorkItems.Count > 0)
            {
                syncContext.TargetNode.NodeWorkManager.Schedule(new ScheduledWork(syncContext.SourceMediaSource,
                    finalWorkItems, _deviceNode.MediaPaths, WorkOrigin.SyncEngine, syncContext));
            }
        }
    }
}
