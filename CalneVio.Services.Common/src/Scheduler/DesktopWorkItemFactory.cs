/*
 * Wraps a caller's action and its argument into a scheduler work item for file transfers. The
 * action is captured in a Task that is created but not started and is bound to the caller's token.
 * The item has no client, and the argument is stored on it as well as captured.
 */
using System;
using log4net;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using System.Threading;
using System.Threading.Tasks;

namespace CalneVio.Services.Common.Scheduler
{
    public class DesktopWorkItemFactory
    {
        private readonly ILog _logger;

        public DesktopWorkItemFactory(ILog logger)
        {
            _logger = logger;
        }


        public IWorkItem CreateFileTransferWorkItem(string description, INotifyProgress progress, Action<object> action, object actionParameter, CancellationToken cancellationToken)
        {
            var task = new Task(() => action(actionParameter), cancellationToken);

            WorkItem workItem = new WorkItem(null, description, WorkType.FileTransferOperation, task, cancellationToken, progress, _logger, actionParameter);

            return workItem;
        }

    }
}
