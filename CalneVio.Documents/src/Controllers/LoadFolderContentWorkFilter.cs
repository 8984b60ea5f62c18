/*
 * Filters folder-load work so only the latest request runs: with no current work the next always
 * proceeds, otherwise both items must be folder-load tasks.
 */
using System;
using CalneVio.Services.Tasks.Runner;

namespace CalneVio.Documents.Controllers
{
    public class LoadFolderContentWorkFilter : IMostRecentWorkFilter
    {
        #region Implementation of IWorkFilter

        public bool TryProcessNextWork(IWork currentWork, IWork nextWork)
        {
            if (currentWork != null)
            {
                var currentTask = currentWork as LoadFolderContentTask;
                var nextTask = nextWork as LoadFolderContentTask;
                if (currentTask == null || nextTask == null)
                    throw new InvalidOperationException();

                // Example: a load of path A is still running and the next asks for A again, so it
                // returns false; if the next asks for B, the load of A is cancelled and B runs.
                if (!currentTask.IsEnded && currentTask.SelectedPath.Equals(nextTask.SelectedPath))
                    return false;

                currentWork.Cancel();
            }

            return true;
        }
        #endregion
    }
}
