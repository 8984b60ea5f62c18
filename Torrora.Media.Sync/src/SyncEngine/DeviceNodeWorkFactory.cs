/*
 * Builds device file-transfer work items: each description's command is registered with the shared
 * progress view model, a copy action is built for it, and the caller's cancellation token is
 * linked to the command's own cancel source before the item factory receives the device client.
 */
using System;
using System.Threading;
using Torrora.Common.Utilities;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.Services.Common.Scheduler;

namespace Torrora.Media.Sync.SyncEngine
{
    public class DeviceNodeWorkFactory : NodeWorkFactoryBase
    {
        #region Fields (2) 

        private readonly IDeviceClient _deviceClient;
        private readonly IDeviceWorkItemFactory _deviceWorkItemFactory;

        #endregion Fields 

        #region Constructors (1) 

        public DeviceNodeWorkFactory(IDeviceWorkItemFactory deviceWorkItemFactory, IDeviceClient deviceClient)
        {
            _deviceWorkItemFactory = deviceWorkItemFactory;
            _deviceClient = deviceClient;
        }

        #endregion Constructors 

        #region Methods (1) 

        // Public Methods (1) 

        public override IWorkItem CreateWorkItem(WorkDescription workDescription, CancellationToken token, AggregateProgressViewModel aggregateProgressViewModel)
        {
            // Registered before the item exists, so the aggregate progress already tracks this
            // command.
            aggregateProgressViewModel.AddProgressNotifier(workDescription.Command);
            Action<object> copyAction = BuildCopyAction(workDescription);
            // The work item gets the command's token, not the caller's; the caller's token reaches
            // it only through the Register call below.
            CancellationTokenSource cancellationTokenSource = workDescription.Command.CancelTokenSource;
            // Couple the Device Client Base to the Desktop Side logic. When the Desktop Side logic is cancelled, then this triggers Cancelling the Device Side logic
            token.Register(cancellationTokenSource.Cancel);
            // The description's string form is passed along with the description itself.
            return _deviceWorkItemFactory.CreateFileTransferWorkItem(_deviceClient, workDescription.ToString(),
                                                                     aggregateProgressViewModel, copyAction,
                                                                     workDescription,
                                                                     cancellationTokenSource.Token);
        }

        #endregion Methods 
    }
}
