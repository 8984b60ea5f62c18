using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner;

namespace CalneVio.Documents.DeleteEvents
{
    /// <summary>
    /// Provides a class that reports the progress of deleting files.
    /// </summary>
    public class DeleteFileProgressUpdater : DisposableBase
    {
        private DeleteFileEventManager _deleteFileEventManager;

        /// <summary>
        /// Constructor for the DeleteFileProgressUpdater.
        /// </summary>
        /// <param name="progressDataEventManager">The progress data event manager that is used to report progress.</param>
        public DeleteFileProgressUpdater(ProgressDataEventManager progressDataEventManager)
        {
            ProgressDataEventManager = progressDataEventManager;
        }

        /// <summary>
        /// Gets the ProgressDataEventManager.
        /// </summary>
        public ProgressDataEventManager ProgressDataEventManager { get; private set; }

        /// <summary>
        /// This method is called each time we receive progress event.
        /// </summary>
        /// <param name="sourcePath">Path of the file that is being deleted on the MBS.</param>
        /// <param name="totalProgressTicks">Total number of steps in the operation.</param>
        /// <param name="progressIncrement">Increment value that should be added to the progress bar.</param>
        /// <param name="operation">The operation being carried out when deleting the file.</param>
        public void DeleteFileStatusUpdated(
            string sourcePath,
            int totalProgressTicks,
            int progressIncrement,
            DeleteFileStatusEventArgs.Operation operation)
        {
            var args = new DeleteFileStatusEventArgs();

            // Only the file name part of the source path goes into the event, not the full path.
            IFilePath filePath = new FilePath(sourcePath);
            args.FileName = filePath.FileName;
            args.CurrentOperation = operation;
            args.TotalProgressTicks = totalProgressTicks;
            args.CurrentProgressIncrement = progressIncrement;

            // This needs RegisterDeleteFileEventManager to have run first; until then the event
            // manager field is unset.
            _deleteFileEventManager.RaiseDeleteFileStatusUpdated(args);
        }

        /// <summary>
        /// Used to register the event manager.
        /// </summary>
        /// <param name="eventManager">The delete file event manager to register.</param>
        public void RegisterDeleteFileEventManager(DeleteFileEventManager eventManager)
        {
            _deleteFileEventManager = eventManager;
        }
    }
}
