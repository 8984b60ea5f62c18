/*
 * Mirrors one sync service's progress into a ProgressViewModel. The service of type T is resolved
 * from Api in the constructor. Its start, progress and complete events drive the bar, the
 * description and the cancel button. Cancel forwards a user-cancel request to the same service.
 * Progress events set the maximum and the text at once, but advance the bar gradually on a pool
 * thread.
 */
using System;
using System.Threading;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Common.Utilities.Strings;
using CalneVio.Common.Converters;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Converters;
using CalneVio.Services.Tasks;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Sync;
using Torrora.Media.Transport;

namespace CalneVio.Media.Controllers
{
    /// <summary>
    /// This class controls the sync progress.
    /// </summary>
    public sealed class SyncProgressController<T> : ProgressController
        where T : class, ISyncService
    {
        private ISyncService _service;

		public SyncProgressController(ProgressViewModel viewModel)
            : base(viewModel)
        {
            _service = Api.GetService<T>();
            DescriptionConverter = new FileSyncStatusDescriptionConverter();
			SubscribeToEvents();
        }

        internal override void Cancel()
        {
            _service.CancelSync(SyncCanceledReason.UserCanceled);
        }

        private FileSyncStatusDescriptionConverter DescriptionConverter { get; set; }

        #region Event Handling

        private void OnSyncProgress(object sender, FileSyncStatusEventArgs e)
        {
            InvokeHandler(() =>
                              {
                                  ViewModel.ProgressMaxValue = e.TotalProgressTicks;
                                  ViewModel.Description = DescriptionConverter.Convert(e, null, null, null) as string;
                                  ViewModel.Details = null;

                                  // Details are cleared first and refilled only for transcoding,
                                  // so transcoding text does not linger into later operations.
                                  if (e.CurrentOperation == FileSyncStatusEventArgs.Operation.Transcoding)
                                  {
                                      ViewModel.Details = GetTranscodingDescription(e);
                                  }
                              });

			// Each event starts its own pool task that adds 1 to ProgressValue
			// CurrentProgressIncrement times with a 10 ms gap, so an increment of 50 fills in over
			// about half a second. The tasks are not awaited, so those from close events can
			// overlap. Each change still goes through InvokeHandler.
			var task = new Task("syncProgressUpdateTask", LogManager.Logger);
			task.IsVerboseLoggingEnabled = false;
			task.AddOperation(new Operation(() =>
				{
					for (int i = 0; i < e.CurrentProgressIncrement; i++)
					{
						InvokeHandler(() => { ++ViewModel.ProgressValue; });
						Thread.Sleep(10);
					}
				}));
			task.RunOnThreadPool();
        }

        /// <summary>
        /// Clamps the reported percentage to 0-100 before formatting, so -5 becomes 0 and 130
        /// becomes 100. The remaining time is formatted through TimeRemainingConverter.
        /// </summary>
        private string GetTranscodingDescription(FileSyncStatusEventArgs args)
        {
            int progress = args.TranscodeProgress;
            if (progress < 0)
            {
                progress = 0;
            }
            else if (progress > 100)
            {
                progress = 100;
            }

            return string.Format(Language.___TranscodingDetailsFormat2, progress, new TimeRemainingConverter().Convert(args.TranscodeTimeRemaining, null, null, null));
        }

        /// <summary>
        /// Clear also turns cancel off, so the enabling call is made after it.
        /// </summary>
        private void OnSyncStarted(object sender, EventArgs e)
        {
            Clear();
            InvokeHandler(() => ViewModel.CancelEnabled = true);
        }

        private void OnSyncCompleted(object sender, SyncResult e)
        {
            Clear();
            InvokeHandler(() => ViewModel.CancelEnabled = false);
        }

        /// <summary>
        /// Resets the text, the cancel button and both progress values, leaving the bar empty until
        /// the next run's first progress event sets a maximum.
        /// </summary>
        private void Clear()
        {
            InvokeHandler(() =>
                             {
                                  ViewModel.Description = string.Empty;
                                  ViewModel.CancelEnabled = false;
                                  ViewModel.ProgressValue = 0;
                                  ViewModel.ProgressMaxValue = 0;
                              });
        }

        #endregion

        private void SubscribeToEvents()
        {
            _service.SyncStarted += OnSyncStarted;
            _service.SyncProgress += OnSyncProgress;
            _service.SyncCompleted += OnSyncCompleted;
        }

        private void UnsubscribeFromEvents()
        {
            _service.SyncStarted -= OnSyncStarted;
            _service.SyncProgress -= OnSyncProgress;
            _service.SyncCompleted -= OnSyncCompleted;
        }

        /// <summary>
        /// After this, _service is null, so Cancel must not be called on a disposed controller.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
                _service = null;
            }

            base.Dispose(isDisposing);
        }
    }
}
