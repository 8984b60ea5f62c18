/*
 * Runs a series of task view models one after another on a thread-pool thread, tracking which one
 * is active and setting each one's final status. Tasks are enumerated in priority order: High,
 * then Normal, then Low. Cancelling sets a flag that the run loop checks before and after each
 * task, and forwards to the active task's own cancel command. When the loop ends,
 * AreAllTasksComplete is set and Completed is raised through the dispatcher. Run requires the
 * Dispatcher to be set first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using IValidatable = Torrora.Common.Utilities.IValidatable;
using Validate = Torrora.Common.Utilities.Validate;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Defines a top-level view model for coordinating the progress of a list of
    /// executing tasks.
    /// </summary>
    /// <remarks>
    /// Design: Include a list of tasks along with some information about the results
    /// of each task (active task, active task results, successfully completed,
    /// processed so far, etc.). Each task will include a list of its results that
    /// will need to be shown in the event of a failure or warning (could be a list or
    /// a collection of devices, some ConnectionResult, etc.) Each task should include
    /// its own command for managing its behavior (cancel, reset, etc.) in whatever
    /// context it needs those actions (so this code doesn't need to understand them).
    /// Only this code will handle updating the partial and total progress.
    /// </remarks>
    public class TaskProgressViewModel : ViewModelBase
    {
        #region Fields

        private TaskViewModel _activeTask;
        private TaskResultViewModel _activeResult;
        private bool _areAllTasksComplete;
        private bool _isCancelled;
        private bool _isCancellable;

        #endregion

        #region Constructor

        public TaskProgressViewModel(IEnumerable<TaskViewModel> tasks, string description)
            : this(tasks, description, true)
        {
        }

        public TaskProgressViewModel(IEnumerable<TaskViewModel> tasks, string description, bool isCancellable)
        {
            Validate.ParamNotNull(tasks, "tasks");
            Validate.ParamNotNullOrEmpty(description, "description");

            // Tasks holds a lazy iterator, not a list. Each enumeration walks the source three
            // times and reads Priority at that moment, so priority changes made before Run still
            // affect the order.
            Tasks = GetTasksByPriorty(tasks);
            Description = description;
            AreAllTasksComplete = false;
            IsCancellable = isCancellable;

            CreateCommands();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised once per Run, on the dispatcher, after every task has a final status, whether
        /// tasks succeeded, failed or were cancelled.
        /// </summary>
        public event EventHandler Completed;

        #endregion

        #region Properties

        public ICommand CancelCommand
        {
            get;
            private set;
        }

        public ICommand SetActiveResultCommand
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public TaskResultViewModel ActiveResult
        {
            get
            {
                return _activeResult;
            }

            // Unlike ActiveTask, this is set directly without the dispatcher.
            // SetActiveResultCommand toggles it.
            set
            {
                _activeResult = value;
                OnPropertyChanged("ActiveResult");
            }
        }

        public TaskViewModel ActiveTask
        {
            get
            {
                return _activeTask;
            }

            set
            {
                // Run assigns this from the thread-pool thread, so both the field write and the
                // change notification are marshalled through the dispatcher.
                Dispatcher.InvokeHandler(delegate
                                             {
                                                 _activeTask = value;
                                                 OnPropertyChanged("ActiveTask");
                                             });
            }
        }

        public bool AreAllTasksComplete
        {
            get
            {
                return _areAllTasksComplete;
            }

            private set
            {
                _areAllTasksComplete = value;
                OnPropertyChanged("AreAllTasksComplete");
            }
        }

        public bool IsCancelled
        {
            get
            {
                return _isCancelled;
            }

            private set
            {
                _isCancelled = value;
                OnPropertyChanged("IsCancelled");
            }
        }

        public bool IsCancellable
        {
            get
            {
                return _isCancellable;
            }

            private set
            {
                _isCancellable = value;
                OnPropertyChanged("IsCancellable");
            }
        }

        public IEnumerable<TaskViewModel> Tasks
        {
            get; 
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns at once, because the work runs on the thread pool. Each task is started and
        /// waited on before the next begins, so tasks never overlap. A failed task does not stop
        /// the loop; only IsCancelled does.
        /// </summary>
        public void Run()
        {
            Validate.ParamNotNull(Dispatcher, "Dispatcher not set for view model.");

            Action runImpl = delegate
            {
                foreach (TaskViewModel task in Tasks)
                {
                    // Once cancelled, each remaining task is skipped without running. Its own
                    // cancel command is still executed when present, and the task is marked
                    // Cancelled.
                    if (IsCancelled)
                    {
                        ICommand taskCancelCommand = task.ProgressViewModel.CancelCommand;
                        if (taskCancelCommand != null)
                        {
                            taskCancelCommand.Execute(null);
                        }
                        task.Status = TaskStatus.Cancelled;
                        continue;
                    }

                    // The status becomes Active before ActiveTask is published and the task is
                    // started.
                    task.Status = TaskStatus.Active;
                    ActiveTask = task;
                    task.Task.Run();

                    // Wait for the task to complete.
                    task.Task.IsEndedWait();

                    // Failure takes precedence over cancellation: a task that failed while a
                    // cancel was pending is still reported as Failed.
                    if (task.Task.IsFailed)
                    {
                        task.Status = TaskStatus.Failed;
                    }
                    // We really don't care if the task was cancelled, we're not going to attempt the next one.
                    else if (IsCancelled)
                    {
                        task.Status = TaskStatus.Cancelled;
                    }
                    else
                    {
                        // If the subtask flagged that it's done with warnings (?) or actually has some
                        // results data, post "done with warnings" so the client gets the clue.
                        if (task.Status == TaskStatus.DoneWithWarnings || task.ResultsViewModel != null &&
                            task.ResultsViewModel.Details.Count > 0)
                        {
                            // DoneWithWarnings is reached in two ways. Either the task changed its
                            // own status to DoneWithWarnings while running, since it was Active
                            // before, or its results view model holds at least one detail. A
                            // results view model built with an empty summary has no details and
                            // yields Done.
                            task.Status = TaskStatus.DoneWithWarnings;
                        }
                        else
                        {
                            task.Status = TaskStatus.Done;
                        }
                    }
                }

                // Runs after the loop, whatever the individual outcomes were.
                Dispatcher.InvokeHandler(delegate
                {
                    AreAllTasksComplete = true;
                    Eventer.Raise(this, Completed);
                });
            };

            // Wraps the loop in a single-operation task so Run does not block its caller.
            var progTask = new Services.Tasks.Task("TaskProgressViewModel Task");
            progTask.AddOperation(new Services.Tasks.Operation(() => runImpl()));
            progTask.RunOnThreadPool();
        }

        /// <summary>
        /// Order is kept within each priority. Example: A Normal, B High, C Low, D High yields B,
        /// D, A, C. A task with any other priority value is never yielded.
        /// </summary>
        private IEnumerable<TaskViewModel> GetTasksByPriorty(IEnumerable<TaskViewModel> tasks)
        {
            foreach (TaskViewModel task in tasks)
            {
                if (task.Priority == TaskPriority.High)
                {
                    yield return task;
                }
            }

            foreach (TaskViewModel task in tasks)
            {
                if (task.Priority == TaskPriority.Normal)
                {
                    yield return task;
                }
            }

            foreach (TaskViewModel task in tasks)
            {
                if (task.Priority == TaskPriority.Low)
                {
                    yield return task;
                }
            }
        }

        private void CreateCommands()
        {
            // Create the CancelCommand.
            Action<object> cancelAction = arg =>
                                              {
                                                  // The flag is set first, so the run loop starts no
                                                  // further task once the current one returns, even if
                                                  // that task ignores its own cancel.
                                                  IsCancelled = true;
                                                  var activeTask = ActiveTask;
                                                  ICommand cancelCommand = activeTask != null ? activeTask.ProgressViewModel.CancelCommand : null;
                                                  if (cancelCommand != null)
                                                  {
                                                      // CanExecute receives the caller's argument, while
                                                      // Execute is always given null.
                                                      if (cancelCommand.CanExecute(arg))
                                                      {
                                                          cancelCommand.Execute(null);
                                                      }
                                                  }
                                              };

            // Defers to the active task's cancel command. With no active task, or an active task
            // without a cancel command, cancelling is allowed.
            Predicate<object> canCancelAction = arg =>
                                                    {
                                                        var activeTask = ActiveTask;
                                                        if (activeTask != null)
                                                        {
                                                            var cmd = activeTask.ProgressViewModel.CancelCommand;
                                                            if (cmd != null)
                                                            {
                                                                return cmd.CanExecute(arg);
                                                            }
                                                        }

                                                        return true;
                                                    };

            CancelCommand = new CommandBase(cancelAction, canCancelAction);

            // Create the SetActiveResultCommand.
            Action<object> setActiveResultAction = delegate(object arg)
                                                       {
                                                           // Works as a toggle: passing the result that is
                                                           // already active clears it, and any other result
                                                           // replaces it. The cast throws when the argument is
                                                           // neither null nor a TaskResultViewModel.
                                                           var newActResult = (TaskResultViewModel)arg;
                                                           if (ActiveResult != newActResult)
                                                           {
                                                               ActiveResult = newActResult;
                                                           }
                                                           else
                                                           {
                                                               ActiveResult = null;
                                                           }
                                                       };

            SetActiveResultCommand = new CommandBase(setActiveResultAction);
        }

        #endregion
    }
}
