/*
 * A command that opens Windows Explorer at a path. An existing file is shown selected in its
 * folder through the /select switch; any other path is opened directly. The path is wrapped in
 * quotes, and a parameter that is not an IFullPath does nothing.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using Torrora.Common.Filesystem;

namespace CalneVio.Common.Commands
{
    public class OpenShellLocation : ICommand
    {
        public void Execute(object parameter)
        {
            var location = parameter as IFullPath;
            if (location != null)
            {
                if (location.IsFileExists)
                {
                    Process.Start("explorer.exe", "/select,\"" + location.NativePath + "\"");
                }
                else
                {
                    Process.Start("explorer.exe", "\"" + location.NativePath + "\"");
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
