/*
 * Wraps a delegate as a WPF ICommand: Execute runs the stored action between two debug log lines
 * naming its method, and CanExecute defers to an optional predicate, treating a missing predicate
 * as always executable.
 */
using System;
using System.Windows.Input;
using log4net;
using CalneVio.Services.Logging;

namespace CalneVio.Common
{
    public class CommandBase : ICommand
    {
        private static ILog _logger = PlatformLogService.GetLogger("CalneVio.Common.CommandBase");
        
        private readonly Action<object> _action;
        private Predicate<object> _canExecute;

        public CommandBase(Action<object> action)
            : this(action, null)
        {
        }

        public CommandBase(Action<object> action, Predicate<object> canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Re-evaluation is driven by CommandManager.RequerySuggested, so subscribers are
            // attached there rather than kept by this instance, and this class does not raise the
            // event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual void Execute(object parameter)
        {
            string name = string.Format("{0}.{1}", _action.Method.DeclaringType.FullName, _action.Method.Name);
            _logger.DebugFormat("Start: {0}", name);
            _action(parameter);
            _logger.DebugFormat("Finish: {0}", name); 
        }
    }
}
