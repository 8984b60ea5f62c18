/*
 * Runs one synchronization on a SynchEngine and turns the engine's callbacks into progress
 * updates, collected messages and user decisions. A caller subscribes the operation to an engine,
 * calls Execute, which blocks until the sync ends, and then unsubscribes. The engine stored by
 * SubscribeToEvents is what the confirmation and conflict handlers use to cancel. Progress
 * callbacks write into the shared SyncProgressViewModel, and warnings and errors accumulate in
 * Errors. Dialogs are marshalled to the application dispatcher with a synchronous Invoke, so the
 * raising callback waits until the user has answered.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using CalneVio.Common.ViewModel;
using CalneVio.DataSync.Organizer.Model;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class PimSyncSynchronizeOperation : IPimSyncOperation
    {
        /// <summary>
        /// Conflict policy for each category. A category missing from this map falls back to
        /// ExcludeFromSynch in OnConflictResolution.
        /// </summary>
        private readonly Dictionary<PiCategory, TorroraResolutionOptions> _conflictResolution;
        private readonly IDeviceViewModel _deviceVM;
        private readonly IDeviceViewModel _desktopVM;
        private readonly bool _showConfirmation;
        /// <summary>
        /// Set by SubscribeToEvents and cleared by UnsubscribeFromEvents. The dialog handlers call
        /// CancelSyncAsync on it, so it must be non-null while they can fire.
        /// </summary>
        private SynchEngine _engine;
        /// <summary>
        /// True after a device commit has started and false after a remote get has started. It
        /// decides which text a following Put start shows.
        /// </summary>
        private bool _lastGetWasLocal;

        public SyncProgressViewModel ProgressVM { get; private set; }
        public List<WarningOrError> Errors { get; private set; }
        public bool UnexpectedErrorOccurred { get; private set; }
        public bool WasAborted { get; private set; }

        public PimSyncSynchronizeOperation(IDeviceViewModel dvm, IDeviceViewModel desktopVM,
            SyncProgressViewModel progressVM, Dictionary<PiCategory, TorroraResolutionOptions> conflictResolution,
            bool showConfirmationDialog)
        {
            _deviceVM = dvm;
            _desktopVM = desktopVM;
            ProgressVM = progressVM;
            _conflictResolution = conflictResolution;
            Errors = new List<WarningOrError>();
            _showConfirmation = showConfirmationDialog;
        }

        private void OnProgressEvent(double progressPercentage)
        {
            ProgressVM.BaseProgress = progressPercentage;
        }

        private void OnProgressDescriptionUpdate(string operationText, string description)
        {
            ProgressVM.Operation = operationText;
        }

        /// <summary>
        /// Returns at once when no confirmation was requested, so the sync carries on without
        /// asking.
        /// </summary>
        private void OnSyncConfirmation(MidSyncStatus status)
        {
            if (!_showConfirmation)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var vm = new ConfirmationDialogViewModel(status, _engine, _deviceVM.DeviceName,
                    _desktopVM.DeviceName);

                vm.ViewSource = new View.ConfirmationDialog { DataContext = vm };

                // When the status has nothing to confirm, no dialog is shown and the sync is not
                // cancelled.
                if (!vm.HasContentToShow) return;

                var result = Common.Dialogs.MessageDialogBox.ShowContent(
                    Language.DeleteConfirmDialog_Title,
                    Language.DeleteConfirmDialog_Title, vm, MessageBoxImage.Exclamation,
                    new[]
                    {
                        new Common.Dialogs.DialogButton(Language.Continue,
                            ConfirmationDialogViewModel.DialogResultCode.Continue, false, false),
                        new Common.Dialogs.DialogButton(Language.Cancel,
                            ConfirmationDialogViewModel.DialogResultCode.Cancel, true, true)
                    }, 500, 600);

                // A null result is handled like Cancel: the sync is cancelled asynchronously, and
                // WasAborted is set so callers can read it after Execute returns.
                if (result == null || (ConfirmationDialogViewModel.DialogResultCode)result == ConfirmationDialogViewModel.DialogResultCode.Cancel)
                {
                    _engine.CancelSyncAsync();
                    WasAborted = true;
                }
            }));
        }

        /// <summary>
        /// Applies the stored policy to each conflict by its category. Conflicts whose policy is
        /// SynchManually are collected and shown together in one dialog. All other conflicts get
        /// their policy written into SelectedOrDefaultResolutionOption. Example: with category A
        /// mapped to SynchManually and category B missing from the map, the A conflict goes to the
        /// dialog, and the B conflict is set to ExcludeFromSynch after a warning is logged.
        /// </summary>
        private void OnConflictResolution(ConflictsDescriptor conflicts)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // A null descriptor, a null list or an empty list returns without touching the
                    // engine.
                    if (conflicts == null || conflicts.ConflictDescriptors == null ||
                        conflicts.ConflictDescriptors.Count == 0)
                    {
                        return;
                    }

                    var AdditionalChoicesInDialog = new List<ConflictDescriptor>();

                    foreach (var iterator in conflicts.ConflictDescriptors)
                    {
                        TorroraResolutionOptions option;
                        if (!_conflictResolution.TryGetValue(iterator.AssociatedPiCategory, out option))
                        {
                            LogService.Logger.WarnFormat(
                                "Failed to find conflict resolution for {0}, this is unexpected. using 'ExcludeFromSync' as default",
                                iterator.AssociatedPiCategory);
                            option = TorroraResolutionOptions.ExcludeFromSynch;
                        }

                        if (option == TorroraResolutionOptions.SynchManually)
                        {
                            AdditionalChoicesInDialog.Add(iterator);
                        }
                        else
                        {
                            iterator.SelectedOrDefaultResolutionOption = option;
                        }
                    }

                    if (AdditionalChoicesInDialog.Count > 0)
                    {
                        var conflictVM = new ConflictsDialogMainViewModel(AdditionalChoicesInDialog);
                        conflictVM.ViewSource = new View.ConflictDialogMain { DataContext = conflictVM };

                        var result =
                            Common.Dialogs.MessageDialogBox.ShowContent(Language.SynchConflictsWindowTitle,
                                Language.SynchConflictsWindowTitle,
                                conflictVM, MessageBoxImage.Exclamation,
                                new[]
                                {
                                    new Common.Dialogs.DialogButton(Language.Continue, MessageBoxResult.OK,
                                        MessageBoxResult.OK.ToString()),
                                    new Common.Dialogs.DialogButton(Language.Cancel, MessageBoxResult.Cancel,
                                        true, true, MessageBoxResult.Cancel.ToString())
                                }, 720, 600);

                        // Cancelling the conflict dialog, or getting null back from it, cancels
                        // the whole sync and not only the manual conflicts.
                        if (result == null || (MessageBoxResult) result == MessageBoxResult.Cancel)
                        {
                            _engine.CancelSyncAsync();
                            WasAborted = true;
                        }
                    }
                }
            ));
        }

        /// <summary>
        /// A callback with both header and message blank only sets UnexpectedErrorOccurred and adds
        /// nothing to Errors. Any other callback, even one with a single blank field, becomes an
        /// entry carrying its error flag.
        /// </summary>
        private void OnWarningOrError(string header, string errororwarningmessage, bool iserror)
        {
            if (String.IsNullOrWhiteSpace(header) && String.IsNullOrWhiteSpace(errororwarningmessage))
            {
                UnexpectedErrorOccurred = true;
                return;
            }

            Errors.Add(new WarningOrError
            {
                Header = header,
                Message = errororwarningmessage,
                IsError = iserror
            });
        }

        /// <summary>
        /// Also hooks the shared SyncSessionManager.Instance. The matching UnsubscribeFromEvents
        /// call is what detaches this operation from it again.
        /// </summary>
        public void SubscribeToEvents(SynchEngine engine)
        {
            engine.ProgressEvent += OnProgressEvent;
            engine.ProgressDescriptionUpdate += OnProgressDescriptionUpdate;
            engine.SyncConfirmation += OnSyncConfirmation;
            engine.ConflictResolution += OnConflictResolution;
            engine.ErrorsAndWarnings += OnWarningOrError;
            SyncSessionManager.Instance.ProgressUpdate += OnSyncSessionManagerProgressUpdate;
            _engine = engine;
        }

        /// <summary>
        /// Clears _engine before detaching the handlers. After this, the dialog handlers have no
        /// engine to cancel.
        /// </summary>
        public void UnsubscribeFromEvents(SynchEngine engine)
        {
            _engine = null;
            SyncSessionManager.Instance.ProgressUpdate -= OnSyncSessionManagerProgressUpdate;
            engine.ProgressEvent -= OnProgressEvent;
            engine.ProgressDescriptionUpdate -= OnProgressDescriptionUpdate;
            engine.SyncConfirmation -= OnSyncConfirmation;
            engine.ConflictResolution -= OnConflictResolution;
        }

        /// <summary>
        /// Start events set the session operation text. A Commit start shows the prepare text and
        /// marks the last get as local. A Get start marks it as remote. A Put start shows the
        /// prepare text after a local phase and the data-commit text after a remote get. End clears
        /// the text.
        /// </summary>
        private void OnSyncSessionManagerProgressUpdate(object sender, SyncProgressEventArgs e)
        {
            if (e.State == ProgressState.Start)
            {
                if (e.EventType == ProgressType.Commit)
                {
                    // The only time we'll ever receive a Commit Start event is on the device.  At this point,
                    // data has been completely updated so the apps need to commit and clean up.
                    ProgressVM.SyncSessionOperation = global::CalneVio.DataSync.Organizer.Resources.Language.PrepareAccountToastDescription;
                    _lastGetWasLocal = true;
                }
                else if (e.EventType == ProgressType.Get)
                {
                    // We are going to do a remote get, so the next commit will need to update the "commit" message.
                    _lastGetWasLocal = false;
                }
                else if (e.EventType == ProgressType.Put)
                {
                    if (_lastGetWasLocal)
                    {
                        // There have been no remote records changed, but we are updating local record stamps on desktop.
                        ProgressVM.SyncSessionOperation = global::CalneVio.DataSync.Organizer.Resources.Language.PrepareAccountToastDescription;
                    }
                    else
                    {
                        // We've just received remote updates, so we need to update local records.
                        ProgressVM.SyncSessionOperation = global::CalneVio.DataSync.Organizer.Resources.Language.DataCommitToastDescription;
                    }
                }
            }
            else if (e.State == ProgressState.End)
            {
                // No current operation
                ProgressVM.SyncSessionOperation = null;
            }

            // The progress is a fraction, not a percentage: 25 of 100 records gives 0.25. A
            // TotalRecords of zero gives NaN or infinity from the double division instead of
            // throwing.
            if (e.State == ProgressState.Start || e.State == ProgressState.Progress)
            {
                // Update the progress bar for the SyncSessionOperation
                ProgressVM.SyncSessionOperationProgress = ((double)e.CompletedRecords) / e.TotalRecords;
            }
        }

        /// <summary>
        /// Activates the profile, resets each configuration's sync-preview success flag to false
        /// for this run, and then blocks in StartSynch until the sync finishes.
        /// </summary>
        public void Execute(SynchEngineAccessToken syncEngineToken, SynchProfile profile, SynchEngine engine)
        {
            engine.SetActiveProfile(syncEngineToken, profile);

            foreach (var config in profile.GetAllConfigurations())
            {
                config.GetGallaViaSettingsData().SetSyncPreviewSucceeded(false);
            }

            // Start the synch, will block until done
            engine.StartSynch(syncEngineToken);
        }

        /// <summary>
        /// A plain record of one warning or error reported by the engine, built in
        /// OnWarningOrError.
        /// </summary>
        public class WarningOrError
        {
            public string Header;
            public string Message;
            public bool IsError;
        }
    }
}
