/*
 * Pairs a runnable task with the progress view model that can cancel it and the results view model
 * that records its outcome. It also carries a priority and a status, which TaskProgressViewModel
 * orders by and updates.
 */
using System.Windows.Threading;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;
using IValidatable = Torrora.Common.Utilities.IValidatable;
using Task = CalneVio.Services.Tasks.Task;
using Validate = Torrora.Common.Utilities.Validate;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Defines a view model for encapsulating a single task.
    /// </summary>
    public class TaskViewModel : ViewModelBase
    {
        #region Fields
        private TaskStatus _status;
        #endregion

        #region Constructor

        /// <summary>
        /// Supplies an empty TaskResultViewModel. It has no details, so on its own it never causes
        /// DoneWithWarnings.
        /// </summary>
        public TaskViewModel(Task task, IProgressViewModel progressViewModel)
            : this(task, progressViewModel, new TaskResultViewModel())
        {
        }

        public TaskViewModel(Task task, IProgressViewModel progressViewModel, TaskResultViewModel resultsViewModel)
        {
            Validate.ParamNotNull(task, "task");
            Validate.ParamNotNull(progressViewModel, "progressViewModel");

            Task = task;
            ProgressViewModel = progressViewModel;
            // Not validated: the three-argument overload accepts a null results view model, and
            // TaskProgressViewModel checks for that case.
            ResultsViewModel = resultsViewModel;

            // Always set the priority to normal and status to pending for new tasks.
            Priority = TaskPriority.Normal;
            // Written to the field directly, so construction raises no Status change and does not
            // go through the Dispatcher.
            _status = TaskStatus.Pending;
        }

        #endregion

        #region Properties

        public Task Task
        {
            get;
            private set;
        }

        public IProgressViewModel ProgressViewModel
        {
            get;
            private set;
        }

        public TaskResultViewModel ResultsViewModel
        {
            get; 
            private set;
        }

        public TaskPriority Priority
        {
            get;
            set;
        }

        public TaskStatus Status
        {
            get
            {
                return _status;
            }

            set
            {
                // Some tasks may get updated from background threads, so manage the Dispatcher.
                Dispatcher.InvokeHandler(delegate
                                             {
                                                 _status = value;
                                                 OnPropertyChanged("Status");
                                             });
            }
        }

        #endregion
    }
}
