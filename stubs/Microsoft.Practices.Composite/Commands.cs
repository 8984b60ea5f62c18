// Stand-in for the Composite WPF v2 commands (Microsoft.Practices.Composite.Presentation.Commands),
// written from the project's calls: DelegateCommand<T> runs a handler with a typed parameter,
// CompositeCommand runs every command registered with it.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter)
        {
            return _canExecuteMethod == null || _canExecuteMethod(parameter);
        }

        public void Execute(T parameter)
        {
            _executeMethod(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(Cast(parameter));
        }

        void ICommand.Execute(object parameter)
        {
            Execute(Cast(parameter));
        }

        private static T Cast(object parameter)
        {
            // A null parameter of a value-type command gives the type's default.
            return parameter == null ? default(T) : (T)parameter;
        }
    }

    /// <summary>
    /// Runs every registered command on Execute; can execute when it has commands and all of them
    /// can execute.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _registeredCommands = new List<ICommand>();
        private EventHandler _canExecuteChanged;

        // The registered commands are listened to only while this command has listeners itself: before that their
        // changes reach no one, and a command whose event is WPF's CommandManager.RequerySuggested is not touched.
        public event EventHandler CanExecuteChanged
        {
            add { lock (_registeredCommands) { if (_canExecuteChanged == null) Listen(true); _canExecuteChanged += value; } }
            remove { lock (_registeredCommands) { if (_canExecuteChanged != null && (_canExecuteChanged -= value) == null) Listen(false); } }
        }

        public IList<ICommand> RegisteredCommands
        {
            get
            {
                lock (_registeredCommands)
                {
                    return _registeredCommands.AsReadOnly();
                }
            }
        }

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            if (command == this)
            {
                throw new ArgumentException("A CompositeCommand cannot be registered with itself.");
            }
            lock (_registeredCommands)
            {
                if (_registeredCommands.Contains(command))
                {
                    throw new InvalidOperationException("The command is already registered.");
                }
                _registeredCommands.Add(command);
                if (_canExecuteChanged != null) command.CanExecuteChanged += ChildChanged;
            }
            OnCanExecuteChanged();
        }

        public virtual void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (_registeredCommands)
            {
                removed = _registeredCommands.Remove(command);
                if (removed && _canExecuteChanged != null) command.CanExecuteChanged -= ChildChanged;
            }
            if (removed)
            {
                OnCanExecuteChanged();
            }
        }

        public virtual bool CanExecute(object parameter)
        {
            ICommand[] commands = Snapshot();
            if (commands.Length == 0)
            {
                return false;
            }
            foreach (ICommand command in commands)
            {
                if (!command.CanExecute(parameter))
                {
                    return false;
                }
            }
            return true;
        }

        public virtual void Execute(object parameter)
        {
            // Commands registered or unregistered by a running command take effect on the next Execute.
            foreach (ICommand command in Snapshot())
            {
                command.Execute(parameter);
            }
        }

        protected virtual void OnCanExecuteChanged()
        {
            EventHandler handler = _canExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Listen(bool listen)
        {
            foreach (ICommand command in _registeredCommands)
            {
                if (listen) command.CanExecuteChanged += ChildChanged;
                else command.CanExecuteChanged -= ChildChanged;
            }
        }

        private EventHandler _childChanged;

        // One delegate, kept here: WPF's CommandManager holds the handlers it is given only weakly.
        private EventHandler ChildChanged
        {
            get { return _childChanged ?? (_childChanged = OnRegisteredCommandCanExecuteChanged); }
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }

        private ICommand[] Snapshot()
        {
            lock (_registeredCommands)
            {
                return _registeredCommands.ToArray();
            }
        }
    }
}
