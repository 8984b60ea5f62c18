using System;
using System.IO;
using System.Security;
using System.Windows;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Logger;
using CalneVio.Common.Resources;

namespace CalneVio.Common
{
    /// <summary>
    /// A command that works on the file system: a file-system error it meets is logged and shown
    /// to the user with the command's error message instead of escaping.
    /// </summary>
    public class SafeFileSystemCommand : CommandBase
    {
        private readonly string _errorMessage;

        public SafeFileSystemCommand(Action<object> action, string errorMessage)
            : this(action, null, errorMessage)
        {
        }

        public SafeFileSystemCommand(Action<object> action, Predicate<object> canExecute, string errorMessage)
            : base(action, canExecute)
        {
            _errorMessage = errorMessage;
        }

        public override void Execute(object parameter)
        {
            try
            {
                base.Execute(parameter);
            }
            catch (Exception ex)
            {
                if (!SafeFileSystem.IsFileSystemError(ex))
                {
                    throw;
                }
                SafeFileSystem.ReportError(_errorMessage, ex);
            }
        }
    }

    /// <summary>
    /// A function that works on the file system: on a file-system error it logs and shows the error
    /// message and gives the type's default.
    /// </summary>
    public class SafeFileSystemFunc<T>
    {
        private readonly Func<T> _function;
        private readonly string _errorMessage;

        public SafeFileSystemFunc(Func<T> function, string errorMessage)
        {
            _function = function;
            _errorMessage = errorMessage;
        }

        public T Execute()
        {
            try
            {
                return _function();
            }
            catch (Exception ex)
            {
                if (!SafeFileSystem.IsFileSystemError(ex))
                {
                    throw;
                }
                SafeFileSystem.ReportError(_errorMessage, ex);
                return default(T);
            }
        }
    }

    internal static class SafeFileSystem
    {
        internal static bool IsFileSystemError(Exception ex)
        {
            return ex is IOException || ex is UnauthorizedAccessException || ex is SecurityException || ex is NotSupportedException;
        }

        internal static void ReportError(string errorMessage, Exception ex)
        {
            LogService.Logger.Error(errorMessage, ex);
            MessageDialogBox.ShowMessage(Language.ProductName, errorMessage, ex.Message, MessageBoxImage.Error, MessageBoxButton.OK);
        }
    }
}
