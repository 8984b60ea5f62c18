namespace CalneVio.Services.DeviceManager
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Torrora.Common.Utilities;
    using CalneVio.Services.Common.Scheduler;
    using CalneVio.Services.Device;

    /// <summary>
    /// Device work item factory class.
    /// </summary>
    internal class DeviceWorkItemFactory : IDeviceWorkItemFactory
    {
        private readonly Device _device;
        private readonly log4net.ILog _logger;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="device">Device instance.</param>
        /// <param name="logger">Logger instance.</param>
        internal DeviceWorkItemFactory(Device device, log4net.ILog logger)
        {
            this._device = device;
            this._logger = logger;
        }

        #region IDeviceWorkItemFactory

        /// <summary>
        /// Create a device operation work item.
        /// </summary>
        /// <param name="client">Client submitting the work item.</param>
        /// <param name="description">Description of the work to be performed.</param>
        /// <param name="progress">Progress object that can be used to track task progress.</param>
        /// <param name="transport">Transport that will be requested if required to execute operation.</param>
        /// <param name="online">Value indicating whether or not device needs to be online to handle the request.</param>
        /// <param name="workType">Work type of device operation.</param>
        /// <param name="action">Action to perform when the device is available.</param>
        /// <param name="cancellationToken">A cancellation token used to cancel the work item.</param>
        /// <returns>The IWorkItem instance.</returns>
        public IWorkItem CreateDeviceOperationWorkItem(IDeviceClient client, string description, INotifyProgress progress, TransportType transport, bool? online, WorkType workType, DeviceAcquiredCompleteDelegate action, CancellationToken cancellationToken)
        {
            // SystemConfiguration is reserved for CreateInternalWorkItem. Callers get null here
            // and must check for it.
            if (workType == WorkType.SystemConfiguration)
            {
                LogService.Logger.Debug("Cannot create task of type SystemConfiguration. It is reserved.");
                return null;
            }

            // The task is created unstarted, so nothing touches the device until the scheduler
            // runs the item. If the token is cancelled first, the action never runs.
            var workTask = new Task(
                () => this._device.HandleDeviceRequest(online, client, transport, action),
                cancellationToken);

            return new WorkItem(client, description, workType, workTask, cancellationToken, progress, this._logger, null);
        }

        /// <summary>
        /// Create a file transfer work item.
        /// </summary>
        /// <param name="client">Client submitting the work item.</param>
        /// <param name="description">Description of the work to be performed.</param>
        /// <param name="progress">Progress object that can be used to track task progress.</param>
        /// <param name="action">Action to perform during the task.</param>
        /// <param name="actionParameter">Action parameter</param>
        /// <param name="cancellationToken">A cancellation token used to cancel the work item.</param>
        /// <returns>The IWorkItem instance.</returns>
        public IWorkItem CreateFileTransferWorkItem(IDeviceClient client, string description, INotifyProgress progress, Action<object> action, object actionParameter, CancellationToken cancellationToken)
        {
            // The parameter is captured for the action and also handed to the work item. The
            // scheduler sees the same object the action receives.
            var workTask = new Task(() => action(actionParameter), cancellationToken);
            return new WorkItem(client, description, WorkType.FileTransfer, workTask, cancellationToken, progress, this._logger, actionParameter);
        }

        /// <summary>
        /// Create an internal work item.
        /// </summary>
        /// <param name="action">The action to perform.</param>
        /// <param name="cancellationToken">A cancellation token used to cancel the work item.</param>
        /// <returns>The IWorkItem instance.</returns>
        /// <remarks>This type of work item is never expected to be enqueued on the scheduler.</remarks>
        public IWorkItem CreateInternalWorkItem(Action action, CancellationToken cancellationToken)
        {
            var workTask = new Task(action, cancellationToken);
            // The item has no client, description or progress. SystemConfiguration is refused by
            // CreateDeviceOperationWorkItem, so only this method produces that type.
            return new WorkItem(null, null, workType: WorkType.SystemConfiguration, task: workTask, cancellationToken: cancellationToken, progress: null, logger: this._logger);
        }
        #endregion
    }
}
