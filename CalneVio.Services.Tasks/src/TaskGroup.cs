/*
 * Groups Task objects so they can be cancelled together: Cancel sets a flag and cancels each
 * member that has not ended. Once the flag is set, AddTask throws TaskGroupCancelledException and
 * ThrowIfCancelRequested throws ThreadCancelledException. Membership and the flag share one lock.
 */
using System;
using System.Collections.Generic;

using Torrora.Common.Utilities;
using CalneVio.Services.Tasks.Exceptions;

namespace CalneVio.Services.Tasks
{
    public class TaskGroup : ICancelable
    {
        private readonly IList<Task> _tasks;
        private readonly string _name;
        private bool _cancelled;
        private readonly object _groupLock = new object();

        public TaskGroup(string name)
        {
            _name = name;
            _cancelled = false;
            _tasks = new List<Task>();
        }

        public string Name
        {
            get { return _name; }
        }

        public int Count
        {
            get {
                lock (_groupLock) {
                    return _tasks.Count;
                }
            }
        }

        public void AddTask(Task task)
        {
            lock (_groupLock) {
                if (_cancelled) {
                    throw new TaskGroupCancelledException("Add failed beacuse the Task Group has been cancelled.");
                }

                _tasks.Add(task);
            }
        }

        public void RemoveTask(Task task)
        {
            lock (_groupLock) {
                // Removing a task that is not in the group has no effect.
                _tasks.Remove(task);
            }
        }

        public void Cancel()
        {
            lock (_groupLock) {
                // The flag is set under the same lock AddTask takes, so no task can join after
                // this loop and escape cancellation.
                _cancelled = true;
                foreach (var task in _tasks) {
                    if (!task.IsEnded) {
                        task.Cancel();
                    }
                }
            }
        }

        public void AddChild(ICancelable child)
        {
            // Child cancelables are refused; only tasks added with AddTask are cancelled with the
            // group.
            throw new NotSupportedException();
        }

        public bool IsCancelRequested
        {
            get { return _cancelled; }
        }

        public void ThrowIfCancelRequested()
        {
            lock (_groupLock) {
                if (_cancelled) {
                    throw new ThreadCancelledException();
                }
            }
        }
   }
}
