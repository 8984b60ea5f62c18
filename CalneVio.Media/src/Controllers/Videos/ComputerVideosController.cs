/*
 * Controller for the computer-side video library. It adds video bitrate changes, a transcoding
 * toggle and a file-info discovery step before sync. When transcoding is on and the selected
 * items' file info is incomplete, it builds a task that speeds up discovery and polls once a
 * second until discovery is done or cancelled. The task then refreshes the destination provider
 * and blocks on an auto-reset wait handle until RefreshComplete or RefreshFailed arrives. Sync
 * enlistment queues the task at low priority. WaitForAllSyncInformation runs it at high priority
 * in a modal progress window. Bitrate and transcoding changes mark the sync service as unusable
 * while they take effect.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using CalneVio.Common;
using CalneVio.Common.Extensions;
using CalneVio.Common.Resources;
using CalneVio.Common.View;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Videos;
using CalneVio.Services.Tasks;
using Torrora.Media.Device;
using Torrora.Media.Sync;
using Task = CalneVio.Services.Tasks.Task;

#pragma warning disable 612
namespace CalneVio.Media.Controllers.Videos
{
    public sealed class ComputerVideosController : ComputerFsdsController<VideoSyncService>
    {
        #region Private Fields

        /// <summary>
        /// The handle is auto-reset, so each Set releases one WaitOne and then resets.
        /// OnRebuildAssignedPathsComplete signals it.
        /// </summary>
        private readonly EventWaitHandle _waitForDestinationRefresh;
        private readonly ComputerVideosViewModel _viewModel;

        #endregion

        #region Constructors

        internal ComputerVideosController(ComputerVideosViewModel viewModel)
            : base(viewModel)
        {
            _viewModel = viewModel;

            _waitForDestinationRefresh = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// An unchanged bitrate does nothing. Otherwise the set command runs before the apply
        /// command, so the applied options hold the new bitrate.
        /// </summary>
        public void SetVideoBitrate(int bitrate)
        {
            if (Service.VideoBitrate != bitrate)
            {
                var mediaOptionsViewModel = MediaSyncApplication.Application.MediaOptionsViewModel;
                _viewModel.IsSyncServiceUsable = false;
                mediaOptionsViewModel.SetVideoBitrateCommand.Execute(bitrate);
                mediaOptionsViewModel.ApplyCommand.Execute(null);
            }
        }

        public void ToggleVideoTranscoding()
        {
            // When transcoding is on, turning it off may need the user's confirmation. When it is
            // off, turning it on needs no prompt.
            if (((FsdsSyncService)Service).IsOptimizationOn)
            {
                var disable = false;

                var transcodeDisableHelper = new TranscodeDisableHelper(Api);
                // A stored choice to skip the warning turns transcoding off without prompting.
                if (!transcodeDisableHelper.DontShowTranscodeDisabledWarning())
                {
                    var result = transcodeDisableHelper.WarnIfTranscodingDisabled();

                    if (result == MessageBoxResult.Yes)
                    {
                        disable = true;
                    }
                    else
                    {
                        _viewModel.IsOptimizationOn = true; // Don't disable transcoding
                    }
                }
                else
                {
                    disable = true;
                }

                if (disable)
                {
                    SetVideoTranscodingOnOff(false);
                }
            }
            else
            {
                SetVideoTranscodingOnOff(true);
            }
        }

        private void SetVideoTranscodingOnOff(bool enableTranscoding)
        {
            // Without a selected device nothing changes, and IsSyncServiceUsable is left as it
            // was.
            var device = Api.SelectedDevice;

            if (device == null)
            {
                return;
            }

            _viewModel.IsSyncServiceUsable = false;
            ((FsdsSyncService)Service).IsOptimizationOn = enableTranscoding;

            var mediaSource = Api.GetService<IMusicService>().GetCurrentMusicSource();
            // The current drive is passed as both drive arguments. Only the source data source is
            // updated, with destination, mounts and destination provider refreshes off.
            var args = new RefreshControllerArgs(device.CurrentDrive, device.CurrentDrive,
                                                 mediaSource, refreshDestination: false, refreshMounts: false,
                                                 updateSourceDataSource: true, isSyncing: false,
                                                 refreshDestinationProviderAlso: false);
            Api.RefreshControllers(args);
        }

        /// <summary>
        /// A low-priority discovery task is added only when the service has items to sync and
        /// discovery is still needed.
        /// </summary>
        protected override void HandleSyncEnlistment(List<TaskViewModel> tasks)
        {
            if (Service.HasItemsForSync)
            {
                var viewModel = GetTaskViewModelForFileInfoDiscovery(TaskPriority.Low);

                if (viewModel != null)
                {
                    tasks.Add(viewModel);
                }
            }
        }

        protected override bool WaitForAllSyncInformation(bool includingSyncLoop)
        {
            var prepareForSyncComplete = true;

            var fileInfoUpdateTask = GetTaskViewModelForFileInfoDiscovery(TaskPriority.High);
            if (fileInfoUpdateTask != null)
            {
                var taskView = new TaskProgressView(new List<TaskViewModel> {fileInfoUpdateTask},
                                                    Language.___PreparingForVideoSync, true);
                var result = taskView.ShowModalWindow();
                // A null dialog result counts as not prepared, like false. Then && skips the base
                // check entirely.
                prepareForSyncComplete = result.HasValue && (bool)result;
            }

            return prepareForSyncComplete && base.WaitForAllSyncInformation(includingSyncLoop);
        }

        /// <summary>
        /// Whichever of completion or failure arrives first releases the waiting task. The handler
        /// then detaches itself from both events so that a later refresh does not signal again.
        /// </summary>
        private void OnRebuildAssignedPathsComplete(object sender, EventArgs e)
        {
            _waitForDestinationRefresh.Set();
            Service.RefreshComplete -= OnRebuildAssignedPathsComplete;
            Service.RefreshFailed -= OnRebuildAssignedPathsComplete;
        }

        /// <summary>
        /// Returns null when transcoding is off, when there is no status, or when the selected
        /// items' file info is already complete.
        /// </summary>
        private TaskViewModel GetTaskViewModelForFileInfoDiscovery(TaskPriority taskPriority)
        {
            TaskViewModel viewModel = null;
            if (!((FsdsSyncService)Service).IsOptimizationOn)
            {
                return null;
            }
            var status = Service.GetFileInfoStatusForSelectedItems();

            // The lambda captures status and reassigns it while polling, so the loop condition
            // always sees the latest status.
            if (status != null && !status.AreInfoOperationsComplete)
            {
                var progressViewModel = new ProgressViewModel<InfoUpdateProgressController<VideoSyncService>>();
                progressViewModel.Controller.Initialize();

                var task = new Task(Language.___DiscoveringNewVideos);
                task.AddOperation(() =>
                {
                    Service.ExpediteFileInfoStatusForItems();
                    // Cancelling through the progress controller ends the polling and also skips
                    // the destination refresh below.
                    while (!progressViewModel.Controller.IsCancelled && !status.AreInfoOperationsComplete) //wait until the fileinfo thread has completed it's job for the SelectedItems..
                    {
                        Thread.Sleep(1000);
                        status = Service.GetFileInfoStatusForSelectedItems();
                    }

                    if (!progressViewModel.Controller.IsCancelled)
                    {
                        // The handlers are attached before the refresh starts, so a completion
                        // raised during RefreshDestinationProvider is not missed. The auto-reset
                        // handle stays set until WaitOne.
                        Service.RefreshComplete += OnRebuildAssignedPathsComplete;
                        Service.RefreshFailed += OnRebuildAssignedPathsComplete;
                        Service.RefreshDestinationProvider();
                        // This blocks the task's thread with no timeout until one of the two
                        // events fires.
                        _waitForDestinationRefresh.WaitOne();
                    }
                });

                viewModel = new TaskViewModel(task, progressViewModel) { Priority = taskPriority };
            }

            return viewModel;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The VideoDestinationChanging subscription is added on top of the base ones, and
        /// UnsubscribeFromEvents removes it.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            Api.VideoDestinationChanging += OnDestinationChanging;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            Api.VideoDestinationChanging -= OnDestinationChanging;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // The wait handle is closed before base disposal. It is closed only when
                // isDisposing is true.
                _waitForDestinationRefresh.Close();
            }

            base.Dispose(isDisposing);
        }

        #endregion
    }
}
#pragma warning restore 612
