/*
 * Composite presentation event carrying a BackupRestoreProgressViewModel payload between
 * publishers and subscribers.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace CalneVio.BackupRestore.ViewModel
{
    public class ProgressStartEvent : CompositePresentationEvent<BackupRestoreProgressViewModel>
    {
        public ProgressStartEvent()
        {
        }
    }
}
