using System.Threading;
using Torrora.Application.Logging;
using CalneVio.Common.Controllers;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using CalneVio.Common.ViewModel;
using CalneVio.Documents.Converter;
using CalneVio.Services.Tasks;
using Torrora.Media.Transport;
using System;

namespace CalneVio.Documents.Controllers
{
    /// <summary>
    /// Mirrors transfer status events onto a progress view model. Disposing it removes the event
    /// subscription.
    /// </summary>
    public sealed class CopyProgressController : ProgressController
    {
        private readonly SyncCommands _commandQueue;
        private readonly SyncEventManager _syncEventManager;
        private readonly FileSyncStatusDescriptionConverter _descriptionConverter;

        public CopyProgressController(ProgressViewModel viewModel, SyncCommands commandQueue, SyncEventManager syncEventManager)
            : base(viewModel)
        {
            _commandQueue = commandQueue;
            _syncEventManager = syncEventManager;
            _descriptionConverter = new FileSyncStatusDescriptionConverter();

            SubscribeToEvents();
        }

        public override void Cancel()
        {
            // Cancelling only flags the shared command queue. Progress events may still arrive
            // after this call.
            _commandQueue.SetSyncCancelled(SyncCanceledReason.Cancelled);
        }

        private void OnSyncProgress(Object sender, FileSyncStatusEventArgs e)
        {
            InvokeHandler(() =>
            {
                // The maximum is taken from each event, so it may change while a transfer is
                // running.
                ViewModel.ProgressMaxValue = e.TotalProgressTicks;
                ViewModel.Description = _descriptionConverter.Convert(e, null, null, null) as string;
            });

            //do an incremental update
            var task = new Task("syncProgressUpdateTask", LogManager.Logger);

            // The increments are applied on a thread pool task so that the throttling sleep does
            // not block the event source.
            task.AddOperation(() =>
            {
                int updateCount = 0;
                ThreadStart progressUpdateAction = null;

                // One dispatcher call per tick adds exactly CurrentProgressIncrement to
                // ProgressValue. Several events can run their tasks at once, so the order of
                // updates is not fixed.
                for (int i = 0; i < e.CurrentProgressIncrement; i++)
                {
                    //closure improvements, avoid creating the action for every loop iteration
                    if (progressUpdateAction == null)
                    {
                        progressUpdateAction = () => ViewModel.ProgressValue += 1;
                    }
                    InvokeHandler(progressUpdateAction);

                    //Allow window messages to be processed by the dispatcher plus give dispatcher time to update the UI for very quick transfers.               
                    //This increases the transfer time for very quick transfers but allows the UI to be updated to better reflect 
                    //the progress. This in turn changes the user experience downloading a very quick single file to more to reflect 
                    //a progress bar even thought the change is very quick. 
                    //If we do not do this the progress bar will immediately jump to 100%. For a single file transfer this results in
                    //the user experience going from a 'Starting' progress bar and a 'Successful' notification with no information about what occurred in between.
                    //
                    //This 'dragging' of the progress bar is much better than this.
                    if (updateCount == 5)
                    {
                        Thread.Sleep(1);
                        updateCount = 0;
                    }
                    else
                    {
                        updateCount++;
                    }
                }
            });

            task.RunOnThreadPool();
        }

        private void SubscribeToEvents()
        {
            _syncEventManager.TransferStatusUpdated += OnSyncProgress;
        }

        private void UnsubscribeFromEvents()
        {
            _syncEventManager.TransferStatusUpdated -= OnSyncProgress;
        }

        /// <summary>
        /// Unsubscribing must happen when disposing. Otherwise the event manager keeps this
        /// controller alive and keeps updating a view model that has been discarded.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
            }

            base.Dispose(isDisposing);
        }
    }
}
