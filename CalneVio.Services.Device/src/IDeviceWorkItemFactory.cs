using System;
using CalneVio.Services.Common.Scheduler;
using System.Threading;
using Torrora.Common.Utilities;

namespace CalneVio.Services.Device
{
    public interface IDeviceWorkItemFactory
    {
        /// <summary>
        /// A null online leaves that state unconstrained; acquiredCompleteDelegate runs once the
        /// device is acquired, and token can stop the work.
        /// </summary>
        IWorkItem CreateDeviceOperationWorkItem(IDeviceClient client, string description, INotifyProgress progress, TransportType transport, bool? online = null, WorkType workItemType = default(WorkType), DeviceAcquiredCompleteDelegate acquiredCompleteDelegate = null, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// The action receives actionParameter when the item runs.
        /// </summary>
        IWorkItem CreateFileTransferWorkItem(IDeviceClient client, string description, INotifyProgress progress,
            Action<Object> action, Object actionParameter, CancellationToken cancellationToken);
    }
}
