/*
 * Deletes a list of files one at a time behind a progress display and moves the bar as each
 * deletion is reported. The public DeleteFiles sizes the bar at 100 ticks per file and runs
 * DeleteFilesCommand inside an ActionWithProgressCommand. The command's loop deletes each path and
 * reports it through DeleteFileProgressUpdater, and that report comes back to
 * HandleDeleteFilesProgress as an event from DeleteFileEventManager. Cancel also goes through the
 * manager: its event clears the shared _canDelete flag, which the loop checks before each file.
 * Both handlers are subscribed in the constructor and removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Controllers;
using CalneVio.Common.ViewModel;
using CalneVio.Documents.DeleteEvents;
using CalneVio.Documents.ViewModel;
using CalneVio.Services.Tasks;
using CalneVio.Common.Resources;
using System.Threading;

namespace CalneVio.Documents.Controllers
{
    public class DeleteProgressController : ProgressController
    {
        #region Fields

        private readonly DeleteFileProgressUpdater _deleteFileProgressUpdater;

        private readonly DeleteFileEventManager _deleteEventManager;

        private Task _deleteFilesUpdateTask;

        /// <summary>
        /// Checked before each file in the delete loop. It is reset to true at the start of every
        /// run and cleared only by the cancelled event, so cancelling skips files not yet started
        /// but does not stop the file being deleted.
        /// </summary>
        private bool _canDelete;

        #endregion

        #region Constructors

        public DeleteProgressController(
           DeleteFileProgressViewModel viewModel,
           DeleteFileProgressUpdater deleteFileProgressUpdater, 
           DeleteFileEventManager deleteEventManager)
            : base(viewModel)
        {
            _deleteFileProgressUpdater = deleteFileProgressUpdater;
            _deleteEventManager = deleteEventManager;
            _canDelete = true;
            CreateCommands();
            SubscribeToEvents();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Command to delete files in a new thread.
        /// </summary>
        public ICommand DeleteFilesCommand { get; private set; }
        #endregion

        #region Methods

        private void CreateCommands()
        {
            DeleteFilesCommand = new CommandBase(arg => DeleteFiles(arg as IList<IFullPath>));
        }

        public void DeleteFiles(IEnumerable<IFullPath> fullPaths)
        {
            var pathsToDelete = new List<IFullPath>(fullPaths);
            // Example: three paths give a maximum of 300, and the three per-file reports of 100
            // ticks each fill it exactly.
            ViewModel.ProgressMaxValue = fullPaths.Count() * 100;

            _deleteFileProgressUpdater.ProgressDataEventManager.TotalProgressTicks = pathsToDelete.Count() * 100;

            // The command receives the copied list, not the caller's sequence.
            var deletingCommand = new ActionWithProgressCommand(
               () => DeleteFilesCommand.Execute(pathsToDelete),
                ViewModel,
               Language.DeletingFiles,
               Language.ProgressDisconnectLabel);
            deletingCommand.Execute(null);
        }

        private void DeleteFiles(IList<IFullPath> fullPaths)
        {
            _canDelete = true;
            foreach (var fullPath in fullPaths)
            {
                if (_canDelete)
                {
                    CalneVio.Common.Commands.ApplicationCommands.DeleteFileCommand.Execute(fullPath);
                    // The report reaches this controller only if the updater was registered,
                    // through RegisterDeleteFileEventManager, with the same manager passed to the
                    // constructor.
                    _deleteFileProgressUpdater.DeleteFileStatusUpdated(fullPath.ToString(), fullPaths.Count() * 100, 100, DeleteFileStatusEventArgs.Operation.None);
                }
            }
        }

        /// <summary>
        /// This does not touch _canDelete directly; the raised event reaches
        /// HandleDeleteFilesCancelProgress through the subscription.
        /// </summary>
        public override void Cancel()
        {
            _deleteEventManager.RaiseDeleteFileCancelled(DeleteFileCancelledReason.CancelClicked);
        }

        private void HandleDeleteFilesCancelProgress(object sender, DeleteFileCancelledEventArgs e)
        {
            _canDelete = false;
        }

        private void HandleDeleteFilesProgress(object sender, DeleteFileStatusEventArgs e)
        {
            // Since the event handler may be raised by a thread outside the UI one, we need to invoke in the UI thread.
            InvokeHandler(new ThreadStart(() =>
            {
                ViewModel.ProgressMaxValue = e.TotalProgressTicks;
                ViewModel.Description = e.FileName;
            }));

            // Each report starts its own pool-thread task, and the field keeps only the latest
            // one. The task moves the bar one tick at a time with 10 ms between ticks, so an
            // increment of 100 animates over about one second.
            _deleteFilesUpdateTask = new Task("deleteFilesUpdateTask", LogManager.Logger);
            _deleteFilesUpdateTask.AddOperation(new Operation(() =>
             {
                 int j;
                 ThreadStart incrementProgress = null;
                 for (j = 0; j < e.CurrentProgressIncrement; j++)
                 {
                     if (incrementProgress == null)
                     {
                         // The delegate is created once and reused for every tick.
                         incrementProgress = () => ViewModel.ProgressValue += 1;
                     }

                     InvokeHandler(incrementProgress);
                     Thread.Sleep(10);
                 }
             })
             );
            _deleteFilesUpdateTask.RunOnThreadPool();
        }
        #endregion

        #region [ IDisposable ]

        private void SubscribeToEvents()
        {
            _deleteEventManager.DeleteFileStatusUpdated += HandleDeleteFilesProgress;
            _deleteEventManager.DeleteFileCancelled += HandleDeleteFilesCancelProgress;
        }

        /// <summary>
        /// Removing the handlers stops the manager from calling into this controller after
        /// disposal.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            _deleteEventManager.DeleteFileStatusUpdated -= HandleDeleteFilesProgress;
            _deleteEventManager.DeleteFileCancelled -= HandleDeleteFilesCancelProgress;
        }

        /// <summary>
        /// Disposes of resources.
        /// </summary>
        /// <param name="isDisposing">
        /// Value indicating whether the object should be disposed.
        /// </param>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }

            base.Dispose(isDisposing);
        }

        #endregion [ IDisposable ]
    }
}
