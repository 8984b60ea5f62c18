/*
 * A command that deletes the path passed as its parameter. A file path is deleted by itself, and a
 * folder path is deleted together with all the files and folders inside it. Any other parameter,
 * null included, throws ArgumentException, and CanExecute is always true.
 */
using System;
using System.Windows.Input;
using Torrora.Common.Filesystem;

namespace CalneVio.Common.Commands
{
    public class DeleteFile : ICommand
    {
        public void Execute(object parameter)
        {
            var file = parameter as IFilePath;
            if (file != null)
            {
                file.TryDelete();
                return;
            }
            
            var folder = parameter as IFolderPath;
            if (folder != null)
            {
                folder.TryDelete(FolderDeleteOptions.AllFilesAndFolders);
                return;
            }

            throw new ArgumentException("Expecting file or folder.");
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
