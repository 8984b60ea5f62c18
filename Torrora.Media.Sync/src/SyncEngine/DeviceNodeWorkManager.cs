/*
 * Schedules sync or delete batches on the device side through one injected work scheduler, whose
 * events are hooked once in the constructor. Commands are generated with the device info,
 * assignment work is appended and reported as completed, a notification watcher is started, copy
 * hints are placed on priority files, and items are created with cleanup work moved behind all
 * other work before one batch is scheduled. Unlike the desktop manager there is no early return,
 * so an empty batch still starts a watcher and is passed to the scheduler. Cancelling from the
 * progress view also tells a DeviceNodeWorkScheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Services.Common.Scheduler;
using Torrora.Media.Device;
using Torrora.Media.Device.Local;
using Torrora.Media.Device.PathAssignment;
using Torrora.Media.Sync.SyncNodes;
using Torrora.Media.Transport;
using Microsoft.Practices.Unity;
using CalneVio.Common.ViewModel;
using IPathAssigner = Torrora.Media.Device.PathAssignment.IPathAssigner;

namespace Torrora.Media.Sync.SyncEngine
{
    public class DeviceNodeWorkManager : NodeWorkManager
    {
        #region Fields (6) 

        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly DataTransportConnectionManager _connectionManager;
        private readonly INodeWorkFactory _nodeWorkFactory;
        private readonly IPathAssigner _pathAssigner;
        private readonly IWorkScheduler _workScheduler;
        /// <summary>
        /// May be null; GetTargetDevice then gives a null notification target.
        /// </summary>
        private readonly IGallaViaInfo _device;
        #endregion Fields 

        #region Constructors (1) 

        public DeviceNodeWorkManager(IPathAssigner pathAssigner, IWorkScheduler workScheduler, INodeWorkFactory nodeWorkFactory, IUnityContainer unityContainer, IGallaViaInfo device)
        {
            _pathAssigner = pathAssigner;
            _workScheduler = workScheduler;
            _nodeWorkFactory = nodeWorkFactory;
            _unityContainer = unityContainer;
            _device = device;

            _connectionManager = new DataTransportConnectionManager();
            _cancellationTokenSource = new CancellationTokenSource();
            SubscribeToEvents();
        }

        #endregion Constructors 

        #region Properties (1) 

        public override string Name => "Media Sync Scheduler Client";

        #endregion Properties 

        #region Methods (3)

        // Public Methods (1) 

        public override void Schedule(ScheduledWork scheduledWork)
        {
            scheduledWork.NotificationTarget = GetTargetDevice();

            scheduledWork.GenerateCommands(_pathAssigner, _connectionManager, _device);
            List<WorkDescription> assignmentWorkDescriptions = scheduledWork.AssignmentWorkDescriptions.ToList();
            List<WorkDescription> workDescriptions = scheduledWork.WorkDescriptions.ToList();
            List<IFilePath> copyHintPriorityFiles = scheduledWork.CopyHintPriorityFiles.ToList();

            workDescriptions.AddRange(assignmentWorkDescriptions);
            PublishPathAssignment(assignmentWorkDescriptions);

            // Expects "Silent" to include won't display Progress.
            bool isSilentWorkItemsOnly = IsSilentWorkItemsOnly(workDescriptions);

            // Started without a sync-context check; the base method picks the sync or the delete
            // watcher.
            StartNotificationWatcherThread(scheduledWork, workDescriptions, _workScheduler);

            // A hint that throws InvalidOperationException is skipped so the rest still get
            // theirs; other exceptions end the call before anything is scheduled.
            foreach(var file in copyHintPriorityFiles)
            {
                try
                {
                    file.AddPrepareForCopyHint();
                }
                catch (InvalidOperationException) { }
            }

            Queue<WorkDescription> workDescriptionsQueue = new Queue<WorkDescription>(workDescriptions);
            // Holds cleanup descriptions already deferred once, so each is requeued a single time
            // and then turned into an item.
            HashSet<WorkDescription > completedCleanupWork = new HashSet<WorkDescription>();
            List<IWorkItem> workItemBatch = new List<IWorkItem>(workDescriptionsQueue.Count);
            // Example: queue [Cleanup C, Copy A, Copy B]. C is requeued and marked, A and B become
            // items, then C comes back, is found in the set and becomes the last item, giving A,
            // B, C.
            while (workDescriptionsQueue.Count > 0)
            {
                WorkDescription workDescription = workDescriptionsQueue.Dequeue();
                // IMPORTANT NOTE: cleanup requires all move/copy work to be completed first.
                if (workDescription.WorkType == WorkType.Cleanup && !completedCleanupWork.Contains(workDescription))
                {
                    // we don't complete the cleanup work yet, it is possible we run into exception later
                    // only when we are sure we complete everything else we complete the cleanup work
                    workDescriptionsQueue.Enqueue(workDescription);
                    completedCleanupWork.Add(workDescription);
                    continue;
                }
                // All items share the manager's token and the one aggregate progress view model.
                IWorkItem workItem = _nodeWorkFactory.CreateWorkItem(workDescription, _cancellationTokenSource.Token,
                                                                     GetAggregateProgress(isSilentWorkItemsOnly));
                SubscribeToWorkItemCancelEvent(workItem);

                workItemBatch.Add(workItem);
            }
            _workScheduler.ScheduleBatch(workItemBatch);
        }

        protected override AggregateProgressViewModel CreateAggregateProgressViewModel()
        {
            AggregateProgressViewModel aggregateProgressViewModel = base.CreateAggregateProgressViewModel();

            // Kept so the replacement command can still run the base cancel behaviour after
            // notifying the device.
            var originalCommand = aggregateProgressViewModel.CancelCommand;
            // Override CancelCommand to notify the Device that the Transfer has been cancelled
            aggregateProgressViewModel.CancelCommand = new CommandBase(param =>
                 {
                     // The device is told only when the scheduler is a DeviceNodeWorkScheduler;
                     // the original command runs in every case, with a null parameter.
                     if (_workScheduler is DeviceNodeWorkScheduler)
                     {
                         ((DeviceNodeWorkScheduler)_workScheduler).NotifyOnProgressCancel();
                     }
                     originalCommand.Execute(null);
                 }
            );

            return aggregateProgressViewModel;
        }

        #endregion Methods 

        private CalneVio.Services.Device.IDevice GetTargetDevice()
        {
            CalneVio.Services.Device.IDevice device = null;
            if (_device != null)
            {
                device = _device.AssociatedDevice;
            }
            return device;
        }

        private void SubscribeToEvents()
        {
            // Runs once per instance from the constructor, so each instance adds one handler per
            // event.
            _workScheduler.WorkItemEndedEvent += OnWorkItemEnded;
            _workScheduler.WorkItemStartedEvent += OnWorkItemStarted;
            _workScheduler.WorkQueueIdleEvent += OnWorkQueueIdle;
        }
    }
}
