/*
 * An ICommand that runs a given action as the single operation of a Task and shows its progress in
 * a TaskProgressView opened with ShowModalWindow. Execute builds a fresh Task and TaskViewModel on
 * every call, pairing the task with the supplied progress view model. The main description names
 * the task, the detail description goes to the view, and the view offers cancelling according to
 * CancelEnabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using log4net;
using CalneVio.Common.Extensions;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Logging;
using CalneVio.Services.Tasks;

namespace CalneVio.Common.Commands
{
    public class ActionWithProgressCommand : ICommand
    {
        private static readonly ILog _logger = PlatformLogService.GetLogger("CalneVio.Common.ActionWithProgressCommand");

        private readonly Action _action;
        private readonly string _actionDetailDescription;
        private readonly IProgressViewModel _progressModel;
        private readonly string _actionMainDescription;
        private bool CancelEnabled { get; set; }

        /// <summary>
        /// This overload passes true for cancelEnabled.
        /// </summary>
        public ActionWithProgressCommand(
            Action action,
            IProgressViewModel progressModel,
            string actionMainDescription,
            string actionDetailDescription)
                : this(action, progressModel, actionMainDescription, actionDetailDescription, true)
        {
        }

        public ActionWithProgressCommand(
            Action action,
            IProgressViewModel progressModel,
            string actionMainDescription,
            string actionDetailDescription,
            bool cancelEnabled)
        {
            _action = action;
            _progressModel = progressModel;
            _actionMainDescription = actionMainDescription;
            _actionDetailDescription = actionDetailDescription;
            CancelEnabled = cancelEnabled;
        }

        public void Execute(object parameter)
        {
            var task = new Task(_actionMainDescription, _logger);            
            // The lambda reads the action field when the operation runs.
            task.AddOperation(new Operation(() => _action.Invoke()));
            
            var taskModel = new TaskViewModel(task, _progressModel);
            var progressView = new TaskProgressView(new List<TaskViewModel>() { taskModel },
                _actionDetailDescription, true, CancelEnabled);
            progressView.ShowModalWindow();
        }

        public bool CanExecute(object parameter)
        {
            // Only a null action disables the command. CanExecuteChanged is never raised and the
            // field is readonly, so this answer holds for the command's lifetime.
            return _action != null;
        }

        public event EventHandler CanExecuteChanged;
    }
}
