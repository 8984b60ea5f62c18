/*
 * Starts tasks that log a debug line with the task id when started and another when finished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalneVio.Common.Logger;

namespace CalneVio.Common.Extensions
{
    public class TaskWithLogging
    {
        public static Task StartNew(Action action, string logMessage, TaskCreationOptions options = TaskCreationOptions.None)
        {
            var task = new Task(() => action(), options);

            LogService.Logger.Debug(string.Format("TASK {0} Starting: {1}", task.Id, logMessage));

            // The continuation has no options, so the Ending line is logged whether the action
            // completes, faults or is cancelled.
            task.ContinueWith(t => LogService.Logger.Debug(string.Format("TASK {0} Ending", t.Id)));
            task.Start();

            return task;
        }

        public static Task StartNew(Action action, CancellationToken cancellationToken, string logMessage, TaskCreationOptions options = TaskCreationOptions.None)
        {
            // If the token is cancelled before the action runs, the action is skipped, but the
            // continuation still logs Ending.
            var task = new Task(() => action(), cancellationToken, options);

            LogService.Logger.Debug(string.Format("TASK {0} Starting: {1}", task.Id, logMessage));

            task.ContinueWith(t => LogService.Logger.Debug(string.Format("TASK {0} Ending", t.Id)));
            task.Start();

            return task;
        }
    }
}
