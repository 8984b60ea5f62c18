using System;
using CalneVio.Services.Common.Scheduler;
using System.Threading;
using Torrora.Common.Utilities;

namespace CalneVio.Services.Device
{
    public interface IDeviceWorkItemFactory
    {
        /// <summary>
        /// A null online leaves that state unconstrained; the action runs once the device is
        /// acquired, and cancellationToken can stop the work.
        /// </summary>
        IWorkItem CreateDeviceOperationWorkItem(IDeviceClient client, string description, INotifyProgress progress, TransportType transport, bool? online, WorkType type, DeviceAcquiredCompleteDelegate action, CancellationToken cancellationToken);
        /// <summary>
        /// The action receives actionParameter when the item runs.
        /// </summary>
        IWorkItem CreateFileTransferWorkItem(IDeviceClient client, string description, INotifyProgress progress,
            Action<Object> action, Object actionParameter, CancellationToken cancellationToken);
    }
}
