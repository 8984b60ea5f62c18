/*
 * Turns each work description into a file transfer work item whose progress feeds an aggregate
 * view model and whose cancellation follows the scheduler token.
 */
using System.Threading;
using CalneVio.Common.Common;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using Torrora.Application.Logging;

namespace Torrora.Media.Sync.SyncEngine
{
    public class DesktopNodeWorkFactory : NodeWorkFactoryBase
    {
        private readonly DesktopWorkItemFactory _desktopWorkItemFactory;

        public DesktopNodeWorkFactory()
        {
            _desktopWorkItemFactory = new DesktopWorkItemFactory(LogManager.Logger);
        }
        public override IWorkItem CreateWorkItem(WorkDescription workDescription, CancellationToken token, AggregateProgressViewModel aggregateProgressViewModel)
        {
            aggregateProgressViewModel.AddProgressNotifier(workDescription.Command);

            // The action runs the command and records its transport status.
            var action = BuildCopyAction(workDescription);

            var cancelTokenSource = workDescription.Command.CancelTokenSource;
            // Cancelling the scheduler token now also cancels the command's own source, whose
            // token is the one passed to the work item.
            token.Register(cancelTokenSource.Cancel);

            return _desktopWorkItemFactory.CreateFileTransferWorkItem(
                workDescription.ToString(), 
                aggregateProgressViewModel, 
                action,
                workDescription, 
                cancelTokenSource.Token);
        }

    }
}
