using System.Collections.Generic;
using System.Diagnostics;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.SoftwareLoading;

namespace CalneVio.SoftwareUpdates.Model
{
    /// <summary>
    /// Loader client callbacks of a software check or update: errors go into the caller's list, the
    /// cancel state and (between StartTrackingProgress and StopTrackingProgress) the loader's progress
    /// go to the progress view model.
    /// </summary>
    public class LoaderClientEventHandler : ILoaderClientEventHandler
    {
        private readonly ProgressViewModel _progress;
        private readonly List<string> _errors;
        private readonly Stopwatch _trackingTime = new Stopwatch();
        private bool _isTrackingProgress;

        public LoaderClientEventHandler(ProgressViewModel progress, List<string> errors)
        {
            _progress = progress;
            _errors = errors;
        }

        /// <summary>From now on the loader's progress and the time left are shown.</summary>
        public void StartTrackingProgress()
        {
            _trackingTime.Restart();
            _isTrackingProgress = true;
        }

        /// <summary>Stops showing the loader's progress and shows the given text instead.</summary>
        public void StopTrackingProgress(string details)
        {
            _isTrackingProgress = false;
            _trackingTime.Stop();
            _progress.EstimatedTimeToCompletion = 0;
            _progress.Details = details;
        }

        public void OnOperationBegin(string operationDescription)
        {
        }

        public void OnOperationEnd(string operationDescription)
        {
        }

        public void OnOperationError(string errorDescription)
        {
            LogService.Logger.ErrorFormat("LoaderClientEventHandler::OnOperationError: {0}", errorDescription);
            if (!string.IsNullOrEmpty(errorDescription))
            {
                _errors.Add(errorDescription);
            }
        }

        public void OnCancelStateChange(bool cancellable)
        {
            _progress.CancelEnabled = cancellable;
        }

        public void OnTaskUpdate(ITaskUpdateSummary taskSummary)
        {
        }

        public void OnProgressUpdate(IProgressUpdateSummary progressDetails)
        {
            if (!_isTrackingProgress || progressDetails == null || progressDetails.OverrallProgress == null)
            {
                return;
            }

            IProgressInfo overall = progressDetails.OverrallProgress;
            if (!string.IsNullOrEmpty(progressDetails.Description))
            {
                _progress.Details = progressDetails.Description;
            }
            _progress.ProgressMaxValue = overall.TotalSteps;
            _progress.ProgressValue = overall.CurrentStep;
            if (overall.TotalSteps > 0 && overall.CurrentStep > 0)
            {
                _progress.ProgressPercentage = 100.0 * overall.CurrentStep / overall.TotalSteps;
                // The time left is the time taken so far, spread over the steps still to go.
                _progress.EstimatedTimeToCompletion = _trackingTime.ElapsedMilliseconds * (overall.TotalSteps - overall.CurrentStep) / overall.CurrentStep / 1000;
            }
        }

        public uint OnDisplayMessageBox(string title, string message, uint type)
        {
            LogService.Logger.InfoFormat("LoaderClientEventHandler::OnDisplayMessageBox: {0}: {1}", title, message);
            return 0;
        }

        public LoaderClientEventPromptResult OnFileOverwritePrompt(IMediaCardFileInformation currentFile, IMediaCardFileInformation newFile)
        {
            return LoaderClientEventPromptResult.Cancel;
        }
    }
}
