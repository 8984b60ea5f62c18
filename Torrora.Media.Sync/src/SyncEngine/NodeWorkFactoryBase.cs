/*
 * Base for factories that turn work descriptions into scheduler work items, sharing the action
 * that runs a description's transfer command.
 */
using System;
using System.Threading;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Common.Scheduler;
using Torrora.Media.Transport;

// ReSharper disable once CheckNamespace
namespace Torrora.Media.Sync.SyncEngine
{
    public abstract class NodeWorkFactoryBase : INodeWorkFactory
    {
        public abstract IWorkItem CreateWorkItem(WorkDescription workDescription, CancellationToken token, AggregateProgressViewModel aggregateProgressViewModel);

        protected static Action<object> BuildCopyAction(WorkDescription workDescription)
        {
            // Runs the captured description's command but writes the status onto the argument,
            // which must be a WorkDescription. A DataTransportException still records its Status
            // before being rethrown, so the work item sees the failure.
            return o =>
            {
                try
                {
                    ((WorkDescription)o).TransportStatus = workDescription.Command.Execute();
                }
                catch (DataTransportException ex)                
                {
                    ((WorkDescription)o).TransportStatus = ex.Status;
                    throw;
                }
            };
        }
    }
}
