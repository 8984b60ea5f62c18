using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The user prompt result that users should return when OnFileOverwritePrompt is called.
    /// </summary>
    public enum LoaderClientEventPromptResult
    {
        /// <summary>
        /// None is zero, so an unset result does not answer the prompt. A handler should return one
        /// of the other values.
        /// </summary>
        None,
        Yes,
        No,
        /// <summary>
        /// Cancel differs from No: No skips this one file, while Cancel is the option that stops
        /// the operation.
        /// </summary>
        Cancel,
        /// <summary>
        /// YesAll approves this overwrite and the later ones in the same operation, so the handler
        /// is not prompted again for each file.
        /// </summary>
        YesAll
    }

    /// <summary>
    /// The interface for ILoaderEventHandler.
    /// </summary>
    public interface ILoaderClientEventHandler
    {
        /// <summary>
        /// Called when an operation begins.
        /// </summary>
        /// <param name="operationDescription">the operation description</param>
        void OnOperationBegin(string operationDescription);

        /// <summary>
        /// Called when an operation ends.
        /// </summary>
        /// <param name="operationDescription">the operation description</param>
        void OnOperationEnd(string operationDescription);

        /// <summary>
        /// Called when an operation fails.
        /// </summary>
        /// <param name="errorDescription">the error description</param>
        void OnOperationError(string errorDescription);

        /// <summary>
        /// Called when the cancellable state changes.
        /// </summary>
        /// <param name="cancellable">whether or not the operation is cancellable</param>
        void OnCancelStateChange(bool cancellable);

        /// <summary>
        /// Called when a task updates.
        /// </summary>
        /// <param name="taskSummary">the task summary</param>
        void OnTaskUpdate(ITaskUpdateSummary taskSummary);

        /// <summary>
        /// Called when a progress update occurs.
        /// </summary>
        /// <param name="progressDetails">the progress details</param>
        void OnProgressUpdate(IProgressUpdateSummary progressDetails);

        /// <summary>
        /// Called to display a message box.
        /// </summary>
        /// <param name="title">the title</param>
        /// <param name="message">the message</param>
        /// <param name="type">the type</param>
        /// <returns>the result of prompting the user</returns>
        uint OnDisplayMessageBox(string title, string message, uint type);

        /// <summary>
        /// Called when a file overwrite prompt is needed.
        /// </summary>
        /// <param name="currentFile">the current file</param>
        /// <param name="newFile">the new file</param>
        /// <returns>the result of prompting the user</returns>
        LoaderClientEventPromptResult OnFileOverwritePrompt(IMediaCardFileInformation currentFile, IMediaCardFileInformation newFile);
    }
}
