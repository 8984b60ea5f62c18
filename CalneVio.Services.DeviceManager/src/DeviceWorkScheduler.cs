namespace CalneVio.Services.DeviceManager
{
    using global::CalneVio.Services.Common.Scheduler;
    using Microsoft.Practices.Prism;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Composite.Presentation.Events;
    using CalneVio.Services.Device;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CalneVio.Services.Device.Events;

    /// <summary>
    /// Support serial device operations for the given device object.
    /// </summary>
    /// <remarks>This scheduler is for use in device operations that require a physical device.</remarks>
    internal class DeviceWorkScheduler : WorkScheduler
    {
        private readonly Device _device;
        private bool _isBatchOperationModeEnabled;

        /// <summary>
        /// Counts, per device, how many schedulers are currently holding a transfer batch. The
        /// dictionary is static, so every scheduler for the same device shares it, and it is only
        /// touched under the lock below. Batch mode is switched on when a count goes from zero to
        /// one, and off when it returns to zero.
        /// </summary>
        private static IDictionary<Device, int> __numberOfQueuesInDataTransfer = new Dictionary<Device, int>();
        private static readonly object __numberOfQueuesInDataTransferLock = new object();

        private bool _volumeRemountEnabled;
        private ManualResetEventSlim _waitForVolumesMounted;

        /// <summary>Initializes a new instance of the <see cref="DeviceWorkScheduler"/> class.</summary>
        /// <param name="device">The device object this scheduler is associated with.</param>
        /// <param name="logger">Log to write information to.</param>
        public DeviceWorkScheduler(Device device, log4net.ILog logger)
            : base(logger, device.ToString())
        {
            this._device = device;
            lock (__numberOfQueuesInDataTransferLock)
            {
                // Creates the entry for this device so the increment and decrement below find a
                // key. The dictionary indexer throws KeyNotFoundException for a missing key.
                if (!__numberOfQueuesInDataTransfer.ContainsKey(this._device))
                    __numberOfQueuesInDataTransfer[this._device] = 0;
            }
        }

        #region WorkScheduler overrides
        /// <summary>Notifies subclasses that the work queue is about to start processing queued work.</summary>
        protected override void BeginWorkQueueProcessing()
        {
            // Allows one remount attempt for each run of the queue. RemountVolumes clears this
            // flag before it asks the device to remount.
            this._volumeRemountEnabled = true;
            base.BeginWorkQueueProcessing();
        }

        /// <summary>Notifies subclasses that the work item is about to be processed.</summary>
        /// <param name="workItem">The <see cref="WorkItem"/> that is about to be processed.</param>
        protected override void BeginWorkItemProcessing(WorkItem workItem)
        {
            // The scheduler flag stops repeated transfer items from counting again while this
            // scheduler already holds batch mode.
            if (workItem.Type == WorkType.Transfer && !this._isBatchOperationModeEnabled)
            {
                lock (__numberOfQueuesInDataTransferLock)
                {
                    __numberOfQueuesInDataTransfer[this._device]++;
                    this._isBatchOperationModeEnabled = true;
                    // Only the scheduler that moves the count from zero to one switches the device
                    // into batch mode.
                    if (__numberOfQueuesInDataTransfer[this._device] == 1)
                    {
                        this._device.InternalDevice.EnableBatchOperationMode(true);
                    }
                }
            }
            base.BeginWorkItemProcessing(workItem);
        }

        /// <summary>Notifies subclasses that the work item has been processed.</summary>
        /// <param name="workItem">The <see cref="WorkItem"/> that has been processed.</param>
        protected override void EndWorkItemProcessing(WorkItem workItem)
        {
            bool isFaulted = workItem.IsFaulted;
            base.EndWorkItemProcessing(workItem);
            // Only a finished transfer item on a scheduler that holds batch mode can release it.
            if (!(workItem.Type == WorkType.Transfer && this._isBatchOperationModeEnabled))
                return;

            // Batch mode is kept while another transfer is still queued, so back-to-back transfers
            // share one batch.
            if (this._workQueue.Count == 0 || !this._workQueue.Any(item => item.Type == WorkType.Transfer))
            {
                lock (__numberOfQueuesInDataTransferLock)
                {
                    __numberOfQueuesInDataTransfer[this._device]--;
                    this._isBatchOperationModeEnabled = false;
                    // The last holder of the device switches batch mode off.
                    if (__numberOfQueuesInDataTransfer[this._device] == 0)
                    {
                        this._device.InternalDevice.EnableBatchOperationMode(false);
                    }
                }
            }
        }

        /// <summary>Override this method to handle work blocked event.</summary>
        protected override void OnWorkItemBlocked(object sender, WorkBlockedEventArgs e)
        {
            // The type check comes before the unboxing cast, because the cast throws
            // InvalidCastException for a reason of another type.
            if (e.Reason is DeviceWorkBlockedReason && (DeviceWorkBlockedReason)e.Reason == DeviceWorkBlockedReason.VolumeMountFailed)
            {
                HandleVolumesFailed(e);
            }
            else
            {
                base.OnWorkItemBlocked(sender, e);
            }
        }
        #endregion

        #region VolumeMountFailed
        /// <summary>
        /// Handle volume mount failed work blocked event.
        /// </summary>
        /// <param name="e">Event parameters.</param>
        /// <remarks>
        /// If volume re-mount is enabled,  this will request the device to re-mount its volumes.
        /// Otherwise the work queue is unblocked without retrying.
        /// </remarks>
        private void HandleVolumesFailed(WorkBlockedEventArgs e)
        {
            // Unblocks without a retry if this run has already tried a remount or the device has
            // gone away.
            if (!this._volumeRemountEnabled || !this._device.IsAttached || !this._device.IsConnected)
            {
                e.Unblock(false, TimeSpan.Zero);
                return;
            }
            // For a device reachable only over IP, blocked items are retried after 20 seconds
            // while PreviousAttempts is 0, 1 or 2. Only after that is a remount requested.
            if (!this._device.TransportSupported(TransportType.USB) && this._device.TransportSupported(TransportType.IP) && e.PreviousAttempts <= 2)
            {
                e.Unblock(true, TimeSpan.FromSeconds(20));
                return;
            }

            // The task is long running because RemountVolumes blocks for up to 60 seconds. This
            // keeps that wait off the thread that raised the block.
            Task.Factory.StartNew(() => this.RemountVolumes(e), e.CancelToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void RemountVolumes(WorkBlockedEventArgs e)
        {
            var volumeEvent = DeviceCommon.EventAggregator.GetEvent<DeviceAttributesChangedEvent>();
            this._waitForVolumesMounted = new ManualResetEventSlim();
            try
            {
                this.Logger.DebugFormat("[DeviceWorkScheduler] Volumes failed - attempting to re-mount");
                // Subscribes before requesting the remount so a MountSuccess published right away
                // is not missed. The filter passes only events for this device.
                volumeEvent.Subscribe(
                    this.OnDeviceAttributeChanged,
                    ThreadOption.PublisherThread,
                    false,
                    arg => arg.Device.Equals(this._device));

                // Cleared before the request, so another mount failure in the same run unblocks
                // without retrying.
                this._volumeRemountEnabled = false;
                if (this._device.RequestVolumeRemount(true) == false)
                {
                    // Returning still runs the finally block, which unblocks without a retry
                    // because the event was never set.
                    return;
                }

                // A 60-second timeout just returns. Cancellation throws
                // OperationCanceledException, which is logged below.
                this._waitForVolumesMounted.Wait(TimeSpan.FromSeconds(60), e.CancelToken);
            }
            catch (Exception ex)
            {
                this.Logger.DebugFormat("[DeviceWorkScheduler] Volumes failed: {0}", ex.Message);
            }
            finally
            {
                volumeEvent.Unsubscribe(this.OnDeviceAttributeChanged);
                // The item is retried only if a MountSuccess for this device was seen.
                e.Unblock(this._waitForVolumesMounted.IsSet, TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Device attribute change event handler.
        /// </summary>
        /// <param name="e">Device attribute change event data.</param>
        /// <remarks>If this event indicates that the device volumes have mounted successfully, it sets a flag to indicate re-mount is successful.</remarks>
        private void OnDeviceAttributeChanged(IDeviceAttributeChangedEventData e)
        {
            if (e.ChangedAttribute == DeviceAttributeChangeItem.MountVolumeAttribute && e.VolumeChangeDetail == DeviceVolumeEventType.MountSuccess)
            {
                this._waitForVolumesMounted.Set();
            }
        }
        #endregion
    }
}
