/*
 * Answers software loader callbacks without any user interface. Progress, task, cancel-state and
 * begin/end notifications are ignored, and errors are written to the log. Message boxes are
 * answered with 0, and every file overwrite prompt is answered with Cancel.
 */
using CalneVio.Services.Logging;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.Shell.ViewModel
{
    public class LoaderClientEventHandler : ILoaderClientEventHandler
    {
        public void OnOperationBegin(string operationDescription)
        {
        }

        public void OnOperationEnd(string operationDescription)
        {      
        }

        public void OnCancelStateChange(bool cancellable)
        {
        }

        public void OnTaskUpdate(ITaskUpdateSummary taskSummary)
        {
        }

        public void OnProgressUpdate(IProgressUpdateSummary progressDetails)
        {
        }

        public void OnOperationError(string errorDescription)
        {
            LogService.Logger.ErrorFormat("LoaderClientEventHandler::OnOperationError: {0}", errorDescription);
        }

        public uint OnDisplayMessageBox(string title, string message, uint type)
        {
            // The answer is 0 whatever the title, message or box type.
            return 0;
        }

        public LoaderClientEventPromptResult OnFileOverwritePrompt(IMediaCardFileInformation currentFile, IMediaCardFileInformation newFile)
        {
            return LoaderClientEventPromptResult.Cancel;
        }
    }
}
