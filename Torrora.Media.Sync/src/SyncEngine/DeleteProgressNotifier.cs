/*
 * Progress notifier for delete batches. When a delete work item it tracks starts without a cancel
 * request, it writes a formatted status line and the toast description onto the item's command.
 * Nothing is done when items end, since the base class handles completion and disposal.
 */
using System.Collections.Generic;
using CalneVio.Services.Common.Scheduler;
using System.Globalization;
using CalneVio.Common.Resources;

namespace Torrora.Media.Sync.SyncEngine
{
    public class DeleteProgressNotifier : ProgressNotifier
    {
        public DeleteProgressNotifier(IEnumerable<WorkDescription> workDescriptions, IWorkScheduler workScheduler)
            : base(workDescriptions, workScheduler)
        {
        }

        /// <summary>
        /// Construction subscribes to the scheduler's events; the watcher task then disposes the
        /// notifier once every tracked item has ended.
        /// </summary>
        public static DeleteProgressNotifier StartNotificationWatcherThread(
            IList<WorkDescription> workDescriptions, IWorkScheduler workScheduler)
        {
            var notifier = new DeleteProgressNotifier(workDescriptions, workScheduler);
            ProgressNotifier.StartNotificationWatcherThread(notifier);
            return notifier;
        }

        protected override void HandleWorkItemStarted(IWorkItem workitem, WorkDescription description)
        {
            if (!workitem.IsCancelRequested && description.WorkType == WorkType.Delete)
            {
                description.Command.Description = GetStatusMessage(description);
                // Read once, so Details and ToastDescription get the same value.
                var toastDescription = description.ToastDescription;
                description.Command.Details = toastDescription;
                description.Command.ToastDescription = toastDescription;
            }
        }

        protected override void HandleWorkItemEnded(IWorkItem workItem, WorkDescription description)
        {
            //nothing to do here
        }

        /// <summary>
        /// Formats a localized resource string with the name of the command's source media item,
        /// using the current culture.
        /// </summary>
        private string GetStatusMessage(WorkDescription description)
        {
            return string.Format(CultureInfo.CurrentCulture, Language.____ContextualNotificationDeletingFile1, description.Command.SourceMediaItem.Name);
        }

        protected override void HandleAllWorkItemsEnded(WorkType workType, bool fromShell = false)
        {
            /* Delete batches are not chained together, so the end of a batch is not known here.
             * For deletes, the status is set when each delete is started.
            */
        }
    }
}
