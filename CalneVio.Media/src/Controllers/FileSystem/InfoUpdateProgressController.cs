/*
 * Shows the file-info update progress of a sync service of type T on a progress view model. The
 * constructor resolves the service and subscribes to its FileItemInfoUpdated event. Each event
 * sets the bar's maximum and value and a percentage text. Initialize resets the view and enables
 * cancel, Cancel disables cancel and records the request, and Dispose unsubscribes.
 */
using CalneVio.Common.ViewModel;
using Torrora.Media.FileSystem;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers.FileSystem
{
    /// <summary>
    /// Reports the progress of file item info updates.
    /// </summary>
    public sealed class InfoUpdateProgressController<T> : ProgressController where T : class, IFsdsSyncService
    {
        private IFsdsSyncService _service;

        public InfoUpdateProgressController(ProgressViewModel viewModel) : base(viewModel)
        {
            this._service = Api.GetService<T>();
            SubscribeToEvents();
        }

        internal bool IsCancelled { get; set; }

        public void Initialize()
        {
            // Clear sets CancelEnabled to false, so it has to be queued before the next step; both
            // go through InvokeHandler in this order, which leaves cancel enabled.
            Clear();
            InvokeHandler(delegate
            {
                ViewModel.CancelEnabled = true;
            });
        }

        internal override void Cancel()
        {
            InvokeHandler(delegate
            {
                ViewModel.CancelEnabled = false;
            });
            // Only the flag is set; the service itself is not asked to stop here.
            IsCancelled = true;
        }

        private void OnInfoProgress(object sender, FileItemInfoUpdatedEventArgs e)
        {
            string description = GetDescription(e);
            InvokeHandler(delegate
            {
                ViewModel.ProgressMaxValue = e.FileInfoStatus.TotalOperations;
                ViewModel.ProgressValue = e.FileInfoStatus.CompletedOperations;
                ViewModel.Description = description;
            });
        }

        private string GetDescription(FileItemInfoUpdatedEventArgs e)
        {
            // Doubles keep the division from being integer division: 3 of 8 operations gives 37.5,
            // which the cast truncates to 37. A total of zero leaves 0% instead of dividing by
            // zero.
            double completedOperations = e.FileInfoStatus.CompletedOperations;
            double totalOperations = e.FileInfoStatus.TotalOperations;
            int percentComplete = 0;
            if (totalOperations > 0)
            {
                percentComplete = (int)(completedOperations / totalOperations * 100);
            }
            return string.Format(CalneVio.Common.Resources.Language.PercentComplete, percentComplete);
        }

        private void Clear()
        {
            InvokeHandler(delegate
            {
                ViewModel.Description = string.Empty;
                ViewModel.CancelEnabled = false;
                ViewModel.ProgressValue = 0;
                ViewModel.ProgressMaxValue = 0;
            });
        }

        private void SubscribeToEvents()
        {
            this._service.FileItemInfoUpdated += OnInfoProgress;
        }

        private void UnsubscribeFromEvents()
        {
            this._service.FileItemInfoUpdated -= OnInfoProgress;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
                // The service reference is dropped only after unsubscribing, because
                // UnsubscribeFromEvents needs it.
                this._service = null;
            }
            base.Dispose(isDisposing);
        }
    }
}
