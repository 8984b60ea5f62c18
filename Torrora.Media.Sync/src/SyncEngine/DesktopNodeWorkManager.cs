/*
 * Schedules a sync batch on the desktop side. Commands are generated with no device, assignment
 * work is appended to the regular work and reported as completed at once, and the call stops if
 * nothing is left. Only when a sync context is present does it look up or create the source node's
 * work scheduler, keyed by that node's Pin, start a notification watcher and hand every work item
 * to that scheduler in one batch; without a context nothing is scheduled.
 */
using System.Linq;
using System.Threading;
using Torrora.Media.Device.Local;
using Torrora.Media.Device.PathAssignment;
using Torrora.Media.Sync.SyncNodes;
using Torrora.Media.Transport;
using CalneVio.Services.Common.Scheduler;
using Microsoft.Practices.Unity;
using System.Collections.Generic;

namespace Torrora.Media.Sync.SyncEngine
{
    public class DesktopNodeWorkManager : NodeWorkManager
    {
        #region Fields (6) 

        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly DataTransportConnectionManager _connectionManager;
        private readonly INodeWorkFactory _nodeWorkFactory;
        private readonly IPathAssigner _pathAssigner;

        private readonly object _workSchedulerRegistrationLock = new object();
        /// <summary>
        /// Caches one scheduler per source-node Pin so event handlers are attached to each
        /// scheduler once; read and written only under the lock above.
        /// </summary>
        private readonly IDictionary<uint, IWorkScheduler > _workSchedulerCache;
        #endregion Fields 

        #region Constructors (1) 

        public DesktopNodeWorkManager(IPathAssigner pathAssigner, INodeWorkFactory nodeWorkFactory, IUnityContainer unityContainer)
        {
            _pathAssigner = pathAssigner;
            _nodeWorkFactory = nodeWorkFactory;
            _unityContainer = unityContainer;

            _connectionManager = new DataTransportConnectionManager();
            _cancellationTokenSource = new CancellationTokenSource();
            _workSchedulerCache = new Dictionary<uint, IWorkScheduler>();
        }

        #endregion Constructors 

        #region Properties (1) 

        public override string Name => "Desktop";

        #endregion Properties 

        #region Methods (3) 

        // Public Methods (1) 

        public override void Schedule(ScheduledWork scheduledWork)
        {
            // This runs before the null check on SyncContext below, so GetSourceDevice checks
            // SyncContext itself.
            scheduledWork.NotificationTarget = GetSourceDevice(scheduledWork);
            // The device argument is null here, unlike the device-side manager, which passes its
            // device info.
            scheduledWork.GenerateCommands(_pathAssigner, _connectionManager, null);
            List<WorkDescription> assignmentWorkDescriptions = scheduledWork.AssignmentWorkDescriptions.ToList();
            List<WorkDescription> workDescriptions = scheduledWork.WorkDescriptions.ToList();

            workDescriptions.AddRange(assignmentWorkDescriptions);
            // Raises WorkItemCompleted for each assignment before the empty check and before any
            // item is scheduled.
            PublishPathAssignment(assignmentWorkDescriptions);

            // Returns only when both the regular and the assignment lists were empty.
            if (workDescriptions.Count == 0)
                return;
            bool isSilentWorkItemsOnly = IsSilentWorkItemsOnly(workDescriptions);

            if (scheduledWork.SyncContext != null)
            {
                IWorkScheduler workScheduler;
                lock (_workSchedulerRegistrationLock)
                {
                    // Lookup and insert share the lock so two concurrent calls for the same Pin
                    // cannot both add it, which Dictionary.Add would reject, or register handlers
                    // twice.
                    if (!_workSchedulerCache.TryGetValue(scheduledWork.SyncContext.SourceNode.Pin, out workScheduler))
                    {
                        // Throws InvalidCastException if the source node does not implement
                        // IDeviceNode.
                        workScheduler = ((IDeviceNode)scheduledWork.SyncContext.SourceNode).WorkScheduler;
                        _workSchedulerCache.Add(scheduledWork.SyncContext.SourceNode.Pin, workScheduler);
                        RegisterWorkScheduler(workScheduler);
                    }
                }

                StartNotificationWatcherThread(scheduledWork, workDescriptions, workScheduler);
                List<IWorkItem> workItems = new List<IWorkItem>();
                foreach (WorkDescription workDescription in workDescriptions)
                {
                    // Every item gets the same token and, through GetAggregateProgress, the same
                    // shared progress view model.
                    IWorkItem workItem = _nodeWorkFactory.CreateWorkItem(workDescription, _cancellationTokenSource.Token,
                                                            GetAggregateProgress(isSilentWorkItemsOnly));
                    SubscribeToWorkItemCancelEvent(workItem);

                    workItems.Add(workItem);
                }
                workScheduler.ScheduleBatch(workItems);
            }
        }
        #endregion Methods 

        private static CalneVio.Services.Device.IDevice GetSourceDevice(ScheduledWork scheduledWork)
        {
            CalneVio.Services.Device.IDevice device = null;
            // A source node that is not a DeviceNode yields a null notification target.
            if (scheduledWork.SyncContext != null && scheduledWork.SyncContext.SourceNode as DeviceNode != null)
            {
                device = (scheduledWork.SyncContext.SourceNode as DeviceNode).Device.AssociatedDevice;
            }
            return device;
        }

        private void RegisterWorkScheduler(IWorkScheduler workScheduler)
        {
            workScheduler.WorkItemStartedEvent += OnWorkItemStarted;
            workScheduler.WorkItemEndedEvent += OnWorkItemEnded;
            workScheduler.WorkQueueIdleEvent += OnWorkQueueIdle;
        }
    }
}
