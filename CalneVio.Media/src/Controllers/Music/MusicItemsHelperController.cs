/*
 * Connects the music helper view model to the music service and to the shared task-waiting helper,
 * and turns service events into view state and dialogs. The constructor subscribes to all events
 * and registers an enlistment command with the shared Sync All command, and Dispose undoes each
 * subscription. A sync starts in Sync, or through the autofill task added by HandleSyncEnlistment.
 * Its result arrives through OnSyncCompleted and is shown as a completion or overflow dialog.
 * Confirming an overflow starts Sync again with the overflow marked as confirmed. The last
 * completion dialog is kept in _dialog so that a device disconnect can close it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using CalneVio.Common.Commands;
using CalneVio.Common.Events;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Commands;
using CalneVio.Media.Controllers.Common;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Music;
using Torrora.Media.CommandRunner;
using Torrora.Media.Device;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncProviders;

namespace CalneVio.Media.Controllers.Music
{
    public class MusicItemsHelperController : ControllerBase
    {
        /// <summary>
        /// Holds the most recent sync-complete dialog so OnDeviceDisconnected can close it; it
        /// stays null until a normal sync finishes with status Done.
        /// </summary>
        private DesktopMessageBoxViewModel _dialog;
        private readonly TaskWaitingStateHelper _taskWaitingStateHelper;
        /// <summary>
        /// Registered with MediaSyncCommands.EnlistSyncAllCommand while this controller is
        /// subscribed; it receives the task list that a Sync All builds.
        /// </summary>
        private readonly DelegateCommand<List<TaskViewModel>> _syncEnlistmentCommand;

        public MusicItemsHelperController(MusicItemsHelperViewModel viewModel, TaskWaitingStateHelper taskWaitingHelper)
            : base(viewModel)
        {
            // The command is created before SubscribeToEvents runs, because that method registers
            // it.
            _syncEnlistmentCommand = new DelegateCommand<List<TaskViewModel>>(HandleSyncEnlistment);

            ViewModel = viewModel;
            Service = Api.GetService<MusicService>();
            _taskWaitingStateHelper = taskWaitingHelper;

            SubscribeToEvents();
        }

        private MusicItemsHelperViewModel ViewModel { get; set; }

        protected IMusicService Service { get; set; }

        /// <summary>
        /// Closes the open completion dialog when the device goes away. Nothing happens if no
        /// dialog was shown, if it is already disposed, or if it has no CloseNow handler.
        /// </summary>
        private void OnDeviceDisconnected(object sender, EventArgs eventArgs)
        {
            if (_dialog != null)
            {
                if (_dialog.IsDisposed)
                {
                    return;
                }

                if (_dialog.CloseNow != null)
                {
                    InvokeHandler(() => _dialog.CloseNow(this, null));
                    _dialog.Dispose();
                }
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTrackStatus();
        }

        /// <summary>
        /// A successful refresh clears any earlier load error and re-enables the content.
        /// InvalidateRequerySuggested makes WPF ask each command's CanExecute again, so buttons
        /// disabled during the error become usable.
        /// </summary>
        private void OnServiceRefreshed(object sender, EventArgs eventArgs)
        {
            UpdateTrackStatus();

            InvokeHandler(() =>
            {
                ViewModel.MusicViewModel.IsContentEnabled = true;
                ViewModel.IsServiceLoadError = false;
                ViewModel.IsSyncServiceUsable = true;
                ViewModel.ServiceUnavailableReason = string.Empty;

                CommandManager.InvalidateRequerySuggested();
            });

            UpdateAutofill();
        }

        /// <summary>
        /// Only DatabaseUnavailable and AllStoragesUnavailable produce a message. Any other reason
        /// leaves the view as it was.
        /// </summary>
        private void OnServiceRefreshFailed(object sender, ServiceRefreshFailedEventArgs args)
        {
            string errorMessage = null;

            switch (args.Reason)
            {
                case ServiceRefreshFailedReason.DatabaseUnavailable:
                    errorMessage = Language.___ServiceUnavailableContentStore;
                    break;
                case ServiceRefreshFailedReason.AllStoragesUnavailable:
                    errorMessage = Language.___ServiceUnavailableNoEmmcOrSdCard;
                    break;
            }

            if (errorMessage != null)
            {
                InvokeHandler(
                    () =>
                    {
                        // Leaves the waiting state first, so a failed refresh does not leave the
                        // task-in-progress flag set.
                        EnableViewNormalState(this, null);
                        ViewModel.ServiceUnavailableReason = errorMessage;
                        ViewModel.IsServiceLoadError = true;
                        ViewModel.IsSyncServiceUsable = false;
                    });
            }
        }

        private void OnAllMusicSelectionFinished(object source, EventArgs args)
        {
            InvokeHandler(() => ViewModel.IsSyncServiceUsable = true);
        }

        private void UpdateAutofill()
        {
            InvokeHandler(() => ViewModel.IsAutofillSelected = Service.IsMusicAutofillSelected);
        }

        /// <summary>
        /// The service flag is always updated. The device setting is written only when a device and
        /// its current drive exist, and SaveSettingsIfChanged persists it.
        /// </summary>
        public void OnAutofillSelectionChanged(bool isAutofillChecked)
        {
            Service.IsMusicAutofillSelected = isAutofillChecked;

            var selectedDevice = Api.SelectedDevice;
            if (selectedDevice == null)
            {
                return;
            }

            var currentDrive = selectedDevice.CurrentDrive;
            if (currentDrive == null)
            {
                return;
            }

            currentDrive.Settings.Autofill = isAutofillChecked;

            selectedDevice.SaveSettingsIfChanged();
        }

        /// <summary>
        /// If the service reports nothing to sync, a warning is shown and no sync starts. Otherwise
        /// the sync runs through ActionWithProgressCommand on the shared progress model, with
        /// cancel enabled. isOverflowConfirmed is true only when the sync is started again from an
        /// overflow confirmation.
        /// </summary>
        internal void Sync(bool isAutofillSelected, bool isOverflowConfirmed)
        {
            if (Service.WarnIfNothingToSync)
            {
                var dialog = new DesktopMessageBoxViewModel
                {
                    MessageText = Language.SynchronizationWarningsLabel,
                    ExplanationText = Language.___NoMediaSelected,
                    Image = "/CalneVio.Media;Component/Resources/Warning.png"
                };

                dialog.SetDialogStyle(DialogStyle.OkOnly);
                Notifier.RaiseDesktopMessageBoxAsync(dialog, null);
                return;
            }

            ViewModel.ProgressModel.CancelEnabled = true;

            var command = new ActionWithProgressCommand(() => Service.ExecuteSync(new SyncInfo(isAutofillSelected, isOverflowConfirmed)), ViewModel.ProgressModel, Language.___SyncMusic, Language.ProgressDisconnectLabel);
            command.Execute(null);
        }

        /// <summary>
        /// OK on the overflow dialog starts the sync again with the current autofill choice and the
        /// overflow confirmed. Cancel does nothing.
        /// </summary>
        private void HandleOverflowDialogResult(MessageBoxResult result)
        {
            if (result == MessageBoxResult.OK)
            {
                Sync(ViewModel.IsAutofillSelected, true);
            }
        }

        /// <summary>
        /// Builds the text from the result. For example, Count 3 uses the "finished with errors"
        /// title, formats 3 into the explanation and attaches a not-transferred list. If album art
        /// import also failed, a blank line and the album-art text are added after it.
        /// </summary>
        private void HandleSyncCompleteOk(SyncResult e, string messageText)
        {
            _dialog = new DesktopMessageBoxViewModel();
            var explanation = Language.___MusicSyncCompletedSuccessfully;
            var frust = e.Count;
            if (frust > 0)
            {
                messageText = Language.___MusicSyncFinishedWithErrors;
                explanation = string.Format(Language.___MusicCouldNotBeTransfered, frust);
                var model = new FilesNotTransferredViewModel(e);
                model.AddLink(Language.___ViewUnsynchronizedMusic);
                _dialog.ExplanationContent = model;
            }

            if (e.AlbumArtImportFailure)
            {
                messageText = Language.___MusicSyncFinishedWithErrors;
                if (!string.IsNullOrEmpty(explanation))
                {
                    explanation += "\n\n";
                }

                explanation = explanation + Language.___AlbumArtImportUnknownError + "\n" + Language.___AlbumProgressBusyLabel;
            }

            _dialog.MessageText = messageText;
            _dialog.ExplanationText = explanation;
            _dialog.Image = "/CalneVio.Common;Component/Resources/Checkmark_Frame_32x32.png";
            _dialog.SetDialogStyle(DialogStyle.OkOnly);

            Notifier.RaiseDesktopMessageBoxAsync(_dialog, null);
        }

        private void OnSyncCompleted(object sender, SyncResult e)
        {
            InvokeHandler(() => HandlerSyncResult(e));
        }

        /// <summary>
        /// Only results of a normal sync are shown here. SyncResultHandler gets the first chance,
        /// and when TryProcess returns true nothing more is shown. Statuses other than Done and
        /// Overflow produce no dialog.
        /// </summary>
        private void HandlerSyncResult(SyncResult e)
        {
            if (e.SyncMode != SyncMode.NormalSync)
            {
                return;
            }

            var iterator = new SyncResultHandler();

            if (iterator.TryProcess(e, Notifier, Api))
            {
                return;
            }

            string messageText = Language.___ProgressCompleteLabel;
            switch (e.Status)
            {
                case SyncResultStatus.Done:
                    HandleSyncCompleteOk(e, messageText);
                    break;
                case SyncResultStatus.Overflow:
                    // In AllContent mode the user can only acknowledge the overflow. In other
                    // modes the dialog offers Cancel and routes OK to HandleOverflowDialogResult.
                    var messageBoxButtons = Service.MusicSelectionMode == MusicSelectionMode.AllContent ? MessageBoxButton.OK : MessageBoxButton.OKCancel;
                    var dialog = new DesktopMessageBoxViewModel(messageBoxButtons);
                    // The dialog is disposed at the end of the block only in AllContent mode,
                    // after the blocking RaiseDesktopMessageBox returns. The async dialog stays
                    // undisposed because its callback may still run; a using on null does nothing.
                    using (Service.MusicSelectionMode == MusicSelectionMode.AllContent ? dialog : null)
                    {
                        dialog.MessageText = Language.SynchronizationWarningsLabel;
                        dialog.ExplanationText = SyncResultHandler.GetOverflowMessage(e.SyncMediaSource, Service.MusicSelectionMode);
                        dialog.Image = "/CalneVio.Media;Component/Resources/Warning.png";
                        dialog.SetDialogStyle(DialogStyle.OkOnly);

                        if (Service.MusicSelectionMode == MusicSelectionMode.AllContent)
                        {
                            Notifier.RaiseDesktopMessageBox(dialog);
                        }
                        else
                        {
                            Notifier.RaiseDesktopMessageBoxAsync(dialog, HandleOverflowDialogResult);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Runs when Sync All gathers tasks. It adds a low-priority autofill sync task, but only
        /// while autofill is selected.
        /// </summary>
        private void HandleSyncEnlistment(List<TaskViewModel> tasks)
        {
            if (Service.IsMusicAutofillSelected)
            {
                var task = Service.GetSyncTask(Language.___AutofillSyncAllLabel, new SyncInfo(isAutofill: true));
                var autofillSyncAll = new TaskViewModel(task, ViewModel.ProgressModel) {Priority = TaskPriority.Low};
                tasks.Add(autofillSyncAll);
            }
        }

        internal void EnableViewWaitingState(object source, EventArgs args)
        {
            InvokeHandler(() =>
            {
                ViewModel.MemoryModel.IsTaskInProgress = true;
                ViewModel.IsSyncServiceUsable = false;
            });
        }

        internal void EnableViewNormalState(object source, EventArgs args)
        {
            InvokeHandler(() =>
            {
                ViewModel.MemoryModel.IsTaskInProgress = false;
                ViewModel.RequeryCommandProperties();
            });
        }

        /// <summary>
        /// The value returned by the view model's ResetRefreshClicked decides whether unsupported
        /// tracks are included in the status update.
        /// </summary>
        private void UpdateTrackStatus()
        {
            var includeUnsupportedTracks = ViewModel.ResetRefreshClicked();
            Service.UpdateTrackStatus(includeUnsupportedTracks);
        }

        private void SubscribeToEvents()
        {
            _taskWaitingStateHelper.EnableNormalState += EnableViewNormalState;
            _taskWaitingStateHelper.EnableWaitingState += EnableViewWaitingState;
            Service.SyncCompleted += OnSyncCompleted;
            Service.RefreshComplete += OnServiceRefreshed;
            Service.RefreshFailed += OnServiceRefreshFailed;
            Service.SelectionChanged += OnSelectionChanged;
            Service.AllMusicSelectionFinished += OnAllMusicSelectionFinished;
            Api.DeviceDisconnected += OnDeviceDisconnected;
            MediaSyncCommands.EnlistSyncAllCommand.RegisterCommand(_syncEnlistmentCommand);
        }

        private void UnsubscribeFromEvents()
        {
            _taskWaitingStateHelper.EnableNormalState -= EnableViewNormalState;
            _taskWaitingStateHelper.EnableWaitingState -= EnableViewWaitingState;
            Service.SyncCompleted -= OnSyncCompleted;
            Service.RefreshComplete -= OnServiceRefreshed;
            Service.RefreshFailed -= OnServiceRefreshFailed;
            Service.SelectionChanged -= OnSelectionChanged;
            Service.AllMusicSelectionFinished -= OnAllMusicSelectionFinished;
            Api.DeviceDisconnected -= OnDeviceDisconnected;
            MediaSyncCommands.EnlistSyncAllCommand.UnregisterCommand(_syncEnlistmentCommand);
        }

        /// <summary>
        /// Unsubscribing only when disposing explicitly detaches the handlers from the service and
        /// from the shared command.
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
