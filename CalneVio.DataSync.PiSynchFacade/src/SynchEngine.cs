/*
 * Wraps the SyncAPI library behind one static SynchEngine instance that owns a dedicated STA
 * thread running a WPF Dispatcher. Every SDK call is marshalled onto that thread through
 * EnqueueTaskSynchronous, which also starts the thread and the SDK engine on first use. StartSynch
 * copies the active profile's configurations onto SyncAPI contracts, starts the sync and blocks
 * until the end-of-sync callback fires. In between, SyncAPI callbacks feed progress, messages,
 * previews and conflicts out through this class's events, and each callback is answered through
 * its ReturnValue and completion handle. Organizer options are kept in step between the
 * configuration store and the SDK log settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;

using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.General;
using iAnywhere.SyncApi.SyncActions;

using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.DataSync.PiSynchFacade.Resources;
using CalneVio.Services.Configuration;
using CalneVio.Services.Logging;
using Language = CalneVio.DataSync.PiSynchFacade.Resources.Language;


#pragma warning disable 67

namespace CalneVio.DataSync.PiSynchFacade
{
    /// <summary>
    /// Instances come only from InitializeSynchEngine. Most work is routed through the static
    /// _engine rather than through this, and Dispose tears down that static instance whichever
    /// object it is called on.
    /// </summary>
    public class SynchEngine : IDisposable
    {

        #region Statics

        /// <summary>
        /// The instance returned by InitializeSynchEngine. StartSynch, InitiateSynchronization, the
        /// preview handlers and the settings reload all go through it.
        /// </summary>
        private static SynchEngine _engine = null;
        /// <summary>
        /// Guards the one-time start of the engine thread in EnqueueTaskSynchronous, so two first
        /// callers cannot create two threads.
        /// </summary>
        private static readonly Object _synchEngineLock = new Object();
        private static readonly Object iAnywhereEngineWaitLocker = new Object();
        /// <summary>
        /// Set by InitializeSynchEngine and cleared by UnInitializeSynchEngine. While it is false,
        /// VerifyInitialized throws, which blocks every engine-thread call and the log settings
        /// accessors.
        /// </summary>
        private static bool initialized = false;

        #endregion Statics

        #region Events

        /// <summary>
        /// Receives CompletedUnits / TotalUnits as a fraction. It is raised through BeginInvoke
        /// without a null check, and BeginInvoke accepts only a single-target delegate, so exactly
        /// one subscriber is expected before a sync starts.
        /// </summary>
        public event ProgressValueUpdateEventHandler ProgressEvent;
        /// <summary>
        /// Raised with the latest phase text and the latest detail text together; each status
        /// handler updates one of the pair and re-sends both.
        /// </summary>
        public event ProgressDescriptionUpdateEventHandler ProgressDescriptionUpdate;
        /// <summary>
        /// Raised with a MidSyncStatus during preview when confirmation applies. The preview answer
        /// is read after the handler returns, so a handler that calls CancelSyncAsync turns it into
        /// ReturnCancel.
        /// </summary>
        public event SyncConfirmationEventHandler SyncConfirmation;
        /// <summary>
        /// Target of both ShowErrorOrWarning overloads; the header is null for the two-argument
        /// form.
        /// </summary>
        public event ErrorsAndWarningsEventHandler ErrorsAndWarnings;
        /// <summary>
        /// Raised only for the NotifyAlways conflict option. The descriptor's references are
        /// released right after the handler returns, so resolution has to finish inside the
        /// handler.
        /// </summary>
        public event ConflictResolutionEventHandler ConflictResolution;


        #endregion Events

        #region Event-handling

        /// <summary>
        /// Hooks only Error's property changes, which are logged. It is paired with
        /// UnsubscribeFromSyncApiEvents in UnInitializeSynchObject and in the failed-start path of
        /// InitializeSynchObject.
        /// </summary>
        private void SubscribeToSyncApiEvents()
        {
            // Error
            if (SyncAPI.Error != null)
            {
                SyncAPI.Error.PropertyChanged += new PropertyChangedEventHandler(LastErrorChangedEventHandler);
            }
        }

        /// <summary>
        /// Removal works with a new delegate instance because delegates compare equal by target and
        /// method.
        /// </summary>
        private void UnsubscribeFromSyncApiEvents()
        {
            // Error
            if (SyncAPI.Error != null)
            {
                SyncAPI.Error.PropertyChanged -= new PropertyChangedEventHandler(LastErrorChangedEventHandler);
            }
        }

        /// <summary>
        /// Subscribed once when InitializeSynchObject succeeds and kept until
        /// UnInitializeSynchObject. The sync-related handlers, by contrast, are attached by
        /// StartSynch for each run.
        /// </summary>
        private void SubscribeToNonSyncRelatedEngineEvents()
        {
            // MessageBeginEvent (not SyncRelated because might be called during profile init as well
            SyncAPI.SyncEvents.BeginMessageEvent += new EventHandler<BeginMessageEventArgs>(OnBeginMessageEvent);

            // Subscribe to interaction event.
            SyncAPI.SyncEvents.BeginInteractionEvent += BeginInteractionEventHandler;
        }

        /// <summary>
        /// Attached by StartSynch on the engine thread before each run and detached after the
        /// end-of-sync signal, so these handlers only see callbacks of a sync this class started.
        /// </summary>
        private void SubscribeToSyncRelatedEngineEvents()
        {
            // SyncBegin
            SyncAPI.SyncEvents.BeginFullSyncEvent += new EventHandler<BeginFullSyncEventArgs>(OnBeginFullSyncEvent);

            // SyncEnd
            SyncAPI.SyncEvents.EndSyncEvent += new EventHandler<EndSyncEventArgs>(OnSyncEndedEvent);

            // Progress
            SyncAPI.SyncEvents.ProgressBarEvent += new EventHandler<ProgressBarEventArgs>(OnProgressBarEvent);

            // Status
            SyncAPI.SyncEvents.SyncPhaseStatusEvent += new EventHandler<StatusEventArgs>(OnSyncPhaseStatusEvent);
            SyncAPI.SyncEvents.EngineDetailStatusEvent += new EventHandler<StatusEventArgs>(OnEngineDetailStatusEvent);

            // Preview
            SyncAPI.SyncEvents.BeginPreviewEvent += new EventHandler<BeginPreviewEventArgs>(OnBeginPreviewEvent);
            SyncAPI.SyncEvents.BeginConflictEvent += new EventHandler<BeginConflictEventArgs>(OnBeginConflictEvent);
        }

        /// <summary>
        /// Mirror of SubscribeToSyncRelatedEngineEvents. StartSynch calls it after the wait ends,
        /// so the direction rewrite that follows runs with no sync handlers attached.
        /// </summary>
        private void UnsubscribeFromSyncRelatedSyncEngineEvents()
        {
            // SyncBegin
            SyncAPI.SyncEvents.BeginFullSyncEvent -= new EventHandler<BeginFullSyncEventArgs>(OnBeginFullSyncEvent);

            // SyncEnd
            SyncAPI.SyncEvents.EndSyncEvent -= new EventHandler<EndSyncEventArgs>(OnSyncEndedEvent);

            // Progress
            SyncAPI.SyncEvents.ProgressBarEvent -= new EventHandler<ProgressBarEventArgs>(OnProgressBarEvent);

            // Status
            SyncAPI.SyncEvents.SyncPhaseStatusEvent -= new EventHandler<StatusEventArgs>(OnSyncPhaseStatusEvent);
            SyncAPI.SyncEvents.EngineDetailStatusEvent -= new EventHandler<StatusEventArgs>(OnEngineDetailStatusEvent);

            // Preview
            SyncAPI.SyncEvents.BeginPreviewEvent -= new EventHandler<BeginPreviewEventArgs>(OnBeginPreviewEvent);
            SyncAPI.SyncEvents.BeginConflictEvent -= new EventHandler<BeginConflictEventArgs>(OnBeginConflictEvent);
        }

        /// <summary>
        /// Called only from UnInitializeSynchObject, before the SDK engine is shut down.
        /// </summary>
        private void UnsubscribeFromNonSyncRelatedSyncEngineEvents()
        {
            // MessageBeginEvent
            SyncAPI.SyncEvents.BeginMessageEvent -= new EventHandler<BeginMessageEventArgs>(OnBeginMessageEvent);

            // Subscribe to interaction event.
            SyncAPI.SyncEvents.BeginInteractionEvent -= BeginInteractionEventHandler;
        }

        #endregion Event-handling

        #region Branches

        /// <summary>
        /// Runs one full sync and returns only after it ends. It needs an active profile from
        /// InitializeProfile. It must not be called on the engine thread, because WaitOne would
        /// block the dispatcher that has to run the queued StartSync call.
        /// </summary>
        public void StartSynch()
        {

            // With nothing selected, the user is warned and no SyncAPI work is queued at all.
            if(!_activeSynchProfile.IsAnyPimSelectedForSync())
            {
                ShowErrorOrWarning(Language.SyncProfile_SelectDataToSync, false);
                LogService.Logger.Debug("Synch cancelled as no configution was selected.");
                return;
            }
            // Clears any cancel left from an earlier run; every callback handler answers ReturnOK
            // or ReturnCancel from this field.
            _response = UserResponse.ContinueSynch;

            // Subscribe to Sync specific events
            _engine.EnqueueTaskSynchronous(delegate { SubscribeToSyncRelatedEngineEvents(); });

            // Initiate Sync
            if (syncInProgress == null)
            {
                // Manual reset, so the signal from OnSyncEndedEvent stays set until the next run
                // resets it. It is created once and reused.
                syncInProgress = new EventWaitHandle(false, EventResetMode.ManualReset);
            }
            syncInProgress.Reset();

            // Returns immediately; contract setup and StartSync run later on the engine thread.
            InitiateSynchronization();

            // No timeout applies. Only OnSyncEndedEvent sets the handle, whatever the sync result.
            syncInProgress.WaitOne();

            _engine.EnqueueTaskSynchronous(new Action(() => UnsubscribeFromSyncRelatedSyncEngineEvents()));
            // _syncSuccessful is true only when OnSyncEndedEvent saw SyncError.OK;
            // InitiateSynchronization clears it before each start.
            if(  _syncSuccessful)
            {
                _engine.EnqueueTaskSynchronous(new Action(() =>
                {
                    ICollection<SynchConfigurationBase> configurations = _activeSynchProfile.GetAllConfigurationObjects();
                    foreach (SynchConfigurationBase profile in configurations)
                    {
                        if (profile.Selected)
                        {
                            // After a successful run, ReplaceAllFromGallaVia becomes FromGallaVia
                            // and ReplaceAllToGallaVia becomes ToGallaVia. The next
                            // InitiateSynchronization therefore sets FullSync to false for that
                            // contract. Other directions and unselected configurations are left as
                            // they are.
                            if (profile.Direction == SynchDirection.ReplaceAllFromGallaVia ||
                                profile.Direction == SynchDirection.ReplaceAllToGallaVia)
                            {
                                // BeginConfiguration opens an edit that ApplyChanges completes;
                                // the outcome of TrySetDirection is not checked.
                                profile.BeginConfiguration();
                                if (profile.Direction == SynchDirection.ReplaceAllFromGallaVia)
                                {
                                    profile.TrySetDirection(SynchDirection.FromGallaVia);
                                }
                                else if (profile.Direction == SynchDirection.ReplaceAllToGallaVia)
                                {
                                    profile.TrySetDirection(SynchDirection.ToGallaVia);
                                }
                                profile.ApplyChanges();
                            }
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Returns at once. The contract setup and StartSync run on the engine thread, queued
        /// through a BackgroundWorker. A contract whose category matches no configuration is
        /// deselected.
        /// </summary>
        private void InitiateSynchronization()
        {
            _engine.EnqueueTaskAsynchronous(new Action(() =>
            {
                ICollection<SynchConfigurationBase> configurations =
                _activeSynchProfile.GetAllConfigurationObjects();
                // Walks the contracts by index on the engine thread. Each contract is matched to
                // the configuration whose Component has the same integer value as the contract's
                // SyncAppType.
                for (int i=0; i < SyncAPI.ActiveProfile.ContractCount; i++)
                {
                    Contract contract =SyncAPI.ActiveProfile.GetContract(i);

                    SynchConfigurationBase config = configurations.FirstOrDefault(
                        x => (int)x.Component == (int)contract.SyncAppType);

                    // IsDeviceAvailableForSyncingPiCategory is invoked without a null check, so it
                    // has to be assigned before any contract has a matching configuration.
                    if (config != null && IsDeviceAvailableForSyncingPiCategory(config.Component))
                    {
                        // The contract takes the configuration's own selection only when the
                        // device can sync that category; otherwise the else branch forces it off.
                        contract.Selected = config.Selected;
                        // FullSync is touched only when writable. The two ReplaceAll directions
                        // request it and every other direction clears it, so a flag left from an
                        // earlier run does not carry over.
                        if (contract.FullSyncPropertyWritable)
                        {
                            if (config.Direction == SynchDirection.ReplaceAllFromGallaVia ||
                                config.Direction == SynchDirection.ReplaceAllToGallaVia)
                            {
                                contract.FullSync = true;
                            }
                            else
                            {
                                contract.FullSync = false;
                            }
                        }
                    }
                    else
                    {
                        contract.Selected = false;
                    }
                    // A matched configuration saves through its own implementation, even when the
                    // device check forced the contract off. An unmatched contract is saved and
                    // refreshed directly.
                    if (config != null)
                    {
                        config.SaveContractImplementation(contract);
                    }
                    else
                    {
                        contract.Save();
                        contract.Refresh();
                    }
                }

                // Per-run state is cleared right before StartSync on the engine thread, so the
                // status handlers start from empty text.
                _syncSuccessful = false;
                _operationText = String.Empty;
                _description = String.Empty;

                SyncAPI.Manager.StartSync(); 
            }));
                      
            
        }

        /// <summary>
        /// Created by StartSynch on first use and set by OnSyncEndedEvent to release the waiting
        /// StartSynch.
        /// </summary>
        private EventWaitHandle syncInProgress;
        /// <summary>
        /// Written by OnSyncEndedEvent and read by StartSynch after the wait.
        /// </summary>
        private bool _syncSuccessful;
        /// <summary>
        /// Latest phase text and latest detail text, kept so that each ProgressDescriptionUpdate
        /// carries both.
        /// </summary>
        private string _operationText;
        private string _description;

        #endregion Branches

        /// <summary>
        /// Calls CancelSync on the caller's thread, not through the engine dispatcher. It then
        /// records the cancel, so later callbacks answer ReturnCancel and stop forwarding status
        /// and progress.
        /// </summary>
        public void CancelSyncAsync()
        {
            LogService.Logger.WarnFormat("Cancel sync operation");

            SyncAPI.Manager.CancelSync();
            _response = UserResponse.CancelSynch;
        }

        /// <summary>
        /// Unlike CancelSyncAsync, this runs CancelSync on the engine thread and waits for it. It
        /// discards the result code and leaves _response unchanged, so callback handlers still
        /// answer as if the sync were continuing.
        /// </summary>
        public void CancelSyncSynchronously()
        {
            _engine.EnqueueTaskSynchronous(new Action(() =>
            {
                // Cancel
                int resultCode = SyncAPI.Manager.CancelSync();
            }));
        }

        #region Interaction event

        /// <summary>
        /// InteractionEvent is invoked when Translator wants to notify client of UI interaction requirements.
        /// </summary>
        public event EventHandler<SyncTranslatorInteractionEventArgs> SyncTranslatorInteractionEvent;

        /// <summary>
        /// Forwards the translator's request together with the SyncObject; completing it is left to
        /// the subscriber. When raising the event throws, which includes the case of no subscriber,
        /// this handler answers ReturnError and sets the completion handle itself.
        /// </summary>
        private void BeginInteractionEventHandler(object source, BeginInteractionEventArgs eventArgs)
        {
            try
            {
                SyncTranslatorInteractionEvent(this,
                    new SyncTranslatorInteractionEventArgs(_syncObject_, eventArgs));
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat(
                    "Unexpected exception caught in handling translator interaction event. {0}", e);
                eventArgs.ReturnValue = SyncEventReturn.ReturnError;
                eventArgs.InteractionCompleteEvent.Set();
            }
        }

        #endregion

        #region SyncApi Event-handling

        /// <summary>
        /// Only logs, and only a non-zero Code or a non-empty Description; other property changes
        /// and resets to zero or empty are ignored.
        /// </summary>
        private void LastErrorChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "Code") && SyncAPI.Error.Code != 0)
            {
                LogService.Logger.DebugFormat("SyncApi.Error event - code: {0}", SyncAPI.Error.Code);
            }
            else if ((e.PropertyName == "Description") && !String.IsNullOrEmpty(SyncAPI.Error.Description))
            {
                LogService.Logger.DebugFormat("SyncApi.Error event - description: {0}", SyncAPI.Error.Description);
            }
        }

        /// <summary>
        /// Chooses the overwrite option for a full sync from the configuration that matches the
        /// contract's category, then answers and signals FullSyncCompleteEvent within the same
        /// call.
        /// </summary>
        private void OnBeginFullSyncEvent(object source, BeginFullSyncEventArgs beginFullSyncEventArgs_)
        {
            LogService.Logger.DebugFormat(
                "OnConfirmFullSync : profile = {0}, contract = {1}, SyncAppType = {2}, {3} - {4}, OverwriteOption = {5}",
                beginFullSyncEventArgs_.ProfileId,
                beginFullSyncEventArgs_.ContractId,
                beginFullSyncEventArgs_.SyncApplicationTypeName,
                beginFullSyncEventArgs_.DefaultTranslatorDisplayName,
                beginFullSyncEventArgs_.OtherTranslatorDisplayName,
                Enum.GetName(typeof (FullSyncOverwriteOption),
                             beginFullSyncEventArgs_.OverwriteSelection));

            var configs = _activeSynchProfile.GetAllConfigurations();
            Contract contract = iAnywhere.SyncApi.SyncAPI.ActiveProfile.GetContractById(beginFullSyncEventArgs_.ContractId);
            // First throws InvalidOperationException when no configuration matches the contract's
            // category.
            var config = configs.First(
                x => x.Component == PiCategoryHelper.GetPiCategory(contract.SyncAppType));
            if (config != null)
            {
                // Directions other than the two ReplaceAll ones and TwoWay leave
                // OverwriteSelection as the SyncAPI set it.
                if (config.Direction == SynchDirection.ReplaceAllFromGallaVia)
                {
                    beginFullSyncEventArgs_.OverwriteSelection = FullSyncOverwriteOption.DesktopSyncApplicationRecords;
                }
                else if (config.Direction == SynchDirection.ReplaceAllToGallaVia)
                {
                    beginFullSyncEventArgs_.OverwriteSelection = FullSyncOverwriteOption.DeviceSyncApplicationRecords;
                }
                else if (config.Direction == SynchDirection.TwoWay)
                {
                    // user selected two way resync
                    beginFullSyncEventArgs_.OverwriteSelection = FullSyncOverwriteOption.NoOverwrite;

                }
            }
            // A cancel recorded earlier in the run turns the answer into ReturnCancel.
            beginFullSyncEventArgs_.ReturnValue = (_response == UserResponse.ContinueSynch
                                                       ? SyncEventReturn.ReturnOK
                                                       : SyncEventReturn.ReturnCancel);
            beginFullSyncEventArgs_.FullSyncCompleteEvent.Set();
        }

        /// <summary>
        /// Shows SyncAPI messages to the user as warnings while the run is not cancelled.
        /// MessageCompleteEvent is set after the try block, so the waiting side gets an answer even
        /// when the ErrorsAndWarnings handler throws.
        /// </summary>
        private void OnBeginMessageEvent(object source, BeginMessageEventArgs messageEventArgs)
        {
            LogService.Logger.DebugFormat("MessageBeginEventHandler - MessageId: {0}, Message: \"{1}\"",
                                    messageEventArgs.MessageId, messageEventArgs.Message);

            // Check Message ID
            try
            {
                if (_response != UserResponse.CancelSynch)
                {
                    ShowErrorOrWarning(messageEventArgs.Message, false);
                    messageEventArgs.ReturnValue = SyncEventReturn.ReturnOK;

                }
                else
                {
                    messageEventArgs.ReturnValue = SyncEventReturn.ReturnCancel;
                }
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("Unexpected exception caught in handling sycn message event. {0}", e);
                messageEventArgs.ReturnValue = SyncEventReturn.ReturnError;
            }

            messageEventArgs.MessageCompleteEvent.Set();
        }

        /// <summary>
        /// Phase text replaces _operationText and is sent with the current detail text. Nothing is
        /// forwarded after a cancel or for null arguments.
        /// </summary>
        private void OnSyncPhaseStatusEvent(object source, StatusEventArgs statusEventArgs)
        {
            if (statusEventArgs != null && _response != UserResponse.CancelSynch)
            {
                LogService.Logger.DebugFormat("OnSyncPhaseStatusEvent: ID={0}; Message = {1}", statusEventArgs.MessageId, statusEventArgs.Message);
                
                _operationText = statusEventArgs.Message;
                ProgressDescriptionUpdate(_operationText, _description);
            }
        }

        /// <summary>
        /// Detail text replaces _description and is sent with the current phase text, under the
        /// same cancel and null rules as the phase handler.
        /// </summary>
        private void OnEngineDetailStatusEvent(object source, StatusEventArgs statusEventArgs)
        {
            if (statusEventArgs != null && _response != UserResponse.CancelSynch)
            {
                LogService.Logger.DebugFormat("OnEngineDetailStatusEvent: ID={0}; Message = {1}", statusEventArgs.MessageId, statusEventArgs.Message);
                
                _description = statusEventArgs.Message;
                ProgressDescriptionUpdate(_operationText, _description);
            }
        }

        /// <summary>
        /// Sends CompletedUnits / TotalUnits; for example, 45 of 60 units gives 0.75. Negative
        /// counts and any update after a cancel are dropped. The value is posted asynchronously, so
        /// the callback does not wait on the subscriber.
        /// </summary>
        private void OnProgressBarEvent(object source, ProgressBarEventArgs progressBarEventArgs)
        {
            LogService.Logger.DebugFormat("OnProgressBarEvent : CompletedUnits={0}; TotalUnits={1}",
                                    progressBarEventArgs.CompletedUnits, progressBarEventArgs.TotalUnits);


            if (_response != UserResponse.CancelSynch && progressBarEventArgs.TotalUnits >= 0 &&
                progressBarEventArgs.CompletedUnits >= 0)
            {
                ProgressEvent.BeginInvoke((double)progressBarEventArgs.CompletedUnits / (double)progressBarEventArgs.TotalUnits, null, null);
            }
        }

        /// <summary>
        /// Hands the conflict work to EnqueueTaskAsynchronous and returns at once. The answer
        /// reaches the SyncAPI only when HandleConflictEvent sets SyncPreviewCompleteEvent. The
        /// catch covers only failures to queue the work.
        /// </summary>
        private void OnBeginConflictEvent(object sender, BeginConflictEventArgs beginConflictEventArgs_)
        {
            try
            {
                Action handleConflictEventDelegate = delegate { HandleConflictEvent(beginConflictEventArgs_); };
                EnqueueTaskAsynchronous(handleConflictEventDelegate);
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("Unexpected exception caught in handling conflict event. {0}", e);
                beginConflictEventArgs_.ReturnValue = SyncEventReturn.ReturnError;
                beginConflictEventArgs_.SyncPreviewCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Runs on the engine thread. A conflict callback whose contracts hold no conflicts is
        /// answered ReturnError. Otherwise OnConflictInSynchPreview resolves the conflicts, and the
        /// final answer follows _response, which a failed resolution has switched to CancelSynch.
        /// </summary>
        private void HandleConflictEvent(BeginConflictEventArgs beginConflictEventArgs_)
        {
            LogService.Logger.DebugFormat("OnShowSynchPreview : Handling Conflicts callback");

            if (null == beginConflictEventArgs_)
            {
                LogService.Logger.DebugFormat("OnBeginConflictEvent : Argument null");
                beginConflictEventArgs_.ReturnValue = SyncEventReturn.ReturnError;
                beginConflictEventArgs_.SyncPreviewCompleteEvent.Set();
                return;
            }

            try
            {
                if (beginConflictEventArgs_.SyncPreviewContracts.Any(x => x.Conflicts.Count > 0))
                {
                    OnConflictInSynchPreview(beginConflictEventArgs_);
                }
                else
                {
                    LogService.Logger.Error("OnShowSynchPreview : Contains no conflicts\n");
                    beginConflictEventArgs_.ReturnValue = SyncEventReturn.ReturnError; //return error!!!
                    beginConflictEventArgs_.SyncPreviewCompleteEvent.Set();
                    return;
                }
            }
            catch (System.Exception ex)
            {
                LogService.Logger.Error("OnShowSynchPreview : EXCEPTION not caught: \n", ex);
                throw; //do not continue with sync!!!
            }
            // Overwrites the value OnConflictInSynchPreview set, using the same rule, and then
            // signals.
            beginConflictEventArgs_.ReturnValue = (_response == UserResponse.ContinueSynch
                                                       ? SyncEventReturn.ReturnOK
                                                       : SyncEventReturn.ReturnCancel);
            beginConflictEventArgs_.SyncPreviewCompleteEvent.Set();
        }

        /// <summary>
        /// Same hand-off as OnBeginConflictEvent, applied to the preview callback.
        /// </summary>
        private void OnBeginPreviewEvent(object sender, BeginPreviewEventArgs beginPreviewEventArgs_)
        {
            try
            {
                Action handlePreviewEventDelegate = delegate { HandlePreviewEvent(beginPreviewEventArgs_); };
                EnqueueTaskAsynchronous(handlePreviewEventDelegate);
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("Unexpected exception caught in handling conflict event. {0}", e);
                beginPreviewEventArgs_.ReturnValue = SyncEventReturn.ReturnError;
                beginPreviewEventArgs_.SyncPreviewCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Runs on the engine thread. A preview is expected to be conflict-free, so any contract
        /// with conflicts makes the answer ReturnError. Otherwise OnConfirmationInSynchPreview may
        /// ask the user, and the answer follows _response afterwards.
        /// </summary>
        private void HandlePreviewEvent(BeginPreviewEventArgs beginPreviewEventArgs_)
        {
            LogService.Logger.DebugFormat("OnShowSynchPreview : Handling Sync Confirmation callback");

            if (null == beginPreviewEventArgs_)
            {
                LogService.Logger.DebugFormat("OnShowSynchPreview : Argument null");
                beginPreviewEventArgs_.ReturnValue = SyncEventReturn.ReturnError;
                beginPreviewEventArgs_.SyncPreviewCompleteEvent.Set();
                return;
            }

            try
            {
                if (beginPreviewEventArgs_.SyncPreviewContracts.Any(x => x.Conflicts.Count > 0))
                {
                    LogService.Logger.Error("OnShowSynchPreview : Contains conflicts! \n");
                    beginPreviewEventArgs_.ReturnValue = SyncEventReturn.ReturnError; //return error!!!
                    beginPreviewEventArgs_.SyncPreviewCompleteEvent.Set();
                    return;
                }

                OnConfirmationInSynchPreview(beginPreviewEventArgs_);
            }
            catch (System.Exception ex)
            {
                LogService.Logger.Error("OnShowSynchPreview : EXCEPTION not caught: \n", ex);
                throw; //do not continue with sync!!!
            }

            beginPreviewEventArgs_.ReturnValue = (_response == UserResponse.ContinueSynch
                                                      ? SyncEventReturn.ReturnOK
                                                      : SyncEventReturn.ReturnCancel);
            beginPreviewEventArgs_.SyncPreviewCompleteEvent.Set();
        }

        /// <summary>
        /// Maps the end result and then always sets syncInProgress, which is what lets StartSynch
        /// return.
        /// </summary>
        private void OnSyncEndedEvent(object source, EndSyncEventArgs endSyncEventArgs)
        {
            switch (endSyncEventArgs.SyncResult)
            {
                case SyncError.OK:
                    _syncSuccessful = true;
                    break;

                // A real user cancel also ends the run with _syncSuccessful still false, but shows
                // nothing; the message appears only when _response holds no cancel.
                case SyncError.UnknownCancelTransactionFailed:
                    // TransactionException with message "AdminDB.SyncCancel transaction returned rollback" is thrown when user presses cancel (even before preview).
                    if (_response != UserResponse.CancelSynch)
                    {
                        LogService.Logger.ErrorFormat("SyncAPI reported user cancel, although user did not cancel! ID={0}; Desc={1}",
                                                endSyncEventArgs.SyncResult, endSyncEventArgs.SyncResultErrorDescription);
                        ShowErrorOrWarning(Language.API_Error_Unknown, true);
                    }
                    break;

                // Any other result is shown through ShowSyncFailureReason and leaves
                // _syncSuccessful false.
                default:
                    ShowSyncFailureReason(endSyncEventArgs);
                    break;
            }

            syncInProgress.Set();
        }

        
        #endregion SyncApi Event-handling

        #region Preview handling

        /// <summary>
        /// Applies the configured ConflictHandlingOption to every conflict in one pass, or for
        /// NotifyAlways hands the whole set to ConflictResolution. Any failure, including building
        /// the descriptor or an unknown option, cancels the sync through CancelSyncAsync instead of
        /// throwing.
        /// </summary>
        private void OnConflictInSynchPreview(BeginConflictEventArgs beginConflictEventArgs_)
        {
            LogService.Logger.DebugFormat("OnShowSynchPreview : Conflicts callback");

            bool descriptorValid = false;
            ConflictsDescriptor conflictsDescriptor = null;

            try
            {
                // When construction throws, descriptorValid stays false, so the switch is skipped
                // and only the cancel remains.
                conflictsDescriptor = new ConflictsDescriptor(beginConflictEventArgs_, _engine);
                descriptorValid = true;
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("OnShowSynchPreview : EXCEPTION at " +
                                                        " new ConflictsDescriptor: \n", ex);
                CancelSyncAsync();
            }

            try
            {
                if (descriptorValid)
                {
                    // Each fixed option sets the same resolution on all descriptors. For example,
                    // PimWins maps every conflict to DesktopWins and NoSync maps every conflict to
                    // ExcludeFromSync.
                    switch (_engine.ConflictHandlingOption)
                    {
                        case CalneVio.DataSync.PiSynchFacade.ConflictHandlingOption.DeviceWins:
                            LogService.Logger.DebugFormat("ConflictHandlingOption.DeviceWins was pre selected. All {0} conflicts resolved accordingly", conflictsDescriptor.ConflictDescriptors.Count);
                            foreach (ConflictDescriptor conflicts in conflictsDescriptor.ConflictDescriptors)
                            {
                                conflicts.SelectedOrDefaultResolutionOption = TorroraResolutionOptions.DeviceWins;
                            }
                            break;

                        case CalneVio.DataSync.PiSynchFacade.ConflictHandlingOption.Duplicate:
                            LogService.Logger.DebugFormat("ConflictHandlingOption.Duplicate was pre selected. All {0} conflicts resolved accordingly", conflictsDescriptor.ConflictDescriptors.Count);
                            foreach (ConflictDescriptor conflicts in conflictsDescriptor.ConflictDescriptors)
                            {
                                conflicts.SelectedOrDefaultResolutionOption = TorroraResolutionOptions.CopyBoth;
                            }
                           
                            break;

                        case CalneVio.DataSync.PiSynchFacade.ConflictHandlingOption.NoSync:
                            LogService.Logger.DebugFormat("ConflictHandlingOption.NoSync was pre selected. All {0} conflicts resolved accordingly", conflictsDescriptor.ConflictDescriptors.Count);
                            foreach (ConflictDescriptor conflicts in conflictsDescriptor.ConflictDescriptors)
                            {
                                conflicts.SelectedOrDefaultResolutionOption = TorroraResolutionOptions.ExcludeFromSync;
                            }
                            break;

                        case CalneVio.DataSync.PiSynchFacade.ConflictHandlingOption.NotifyAlways:
                            LogService.Logger.DebugFormat("ConflictHandlingOption.NotifyAlways was pre selected. All {0} conflicts resolved accordingly", conflictsDescriptor.ConflictDescriptors.Count);
                            // The UI has to resolve the conflicts inside this call, because the
                            // descriptor is released in finally right after it returns.
                            ConflictResolution(conflictsDescriptor); //Open Conflict Resolve Screen
                            break;

                        case CalneVio.DataSync.PiSynchFacade.ConflictHandlingOption.PimWins:
                            LogService.Logger.DebugFormat("ConflictHandlingOption.PimWins was pre selected. All {0} conflicts resolved accordingly", conflictsDescriptor.ConflictDescriptors.Count);
                            foreach (ConflictDescriptor conflicts in conflictsDescriptor.ConflictDescriptors)
                            {
                                conflicts.SelectedOrDefaultResolutionOption = TorroraResolutionOptions.DesktopWins;
                            }
                            break;

                        default:
                            // An unlisted option lands in the catch below and cancels the sync.
                            throw new NotSupportedException();
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Error("OnShowSynchPreview : EXCEPTION at conflict resolution: \n", ex);
                CancelSyncAsync();
            }
            finally
            {
                // Released on every path, including after a failed resolution.
                if (conflictsDescriptor != null)
                {
                    conflictsDescriptor.ReleaseReferences();
                }
                conflictsDescriptor = null;
            }

            // HandleConflictEvent sets the same value again before it signals.
            if (UserResponse.ContinueSynch == _response)
                beginConflictEventArgs_.ReturnValue = SyncEventReturn.ReturnOK;
            else
                beginConflictEventArgs_.ReturnValue = SyncEventReturn.ReturnCancel;
        }

        /// <summary>
        /// Decides whether the user sees a confirmation. ConfirmationOption.None skips it,
        /// DeletionOnly shows it only when the preview deletes something, and any other option
        /// shows it whenever the summary has entries. The answer is read from _response after the
        /// handler, so a cancel made from the confirmation UI reaches the SyncAPI.
        /// </summary>
        private void OnConfirmationInSynchPreview(BeginPreviewEventArgs beginPreviewEventArgs_)
        {
            LogService.Logger.DebugFormat("OnShowSynchPreview : Sync Preview callback");

            if ( ConfirmationOption.None != _engine.ConfirmationOption && UserResponse.ContinueSynch == _response)
            {
                MidSyncStatus status = null;
                try
                {
                    // A failed MidSyncStatus build leaves status null, which skips the
                    // confirmation but lets the sync continue.
                    status = new MidSyncStatus(beginPreviewEventArgs_, _engine);
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("Error thrown trying to create Sync Confirmation Preview: /n", e);
                }

                // With DeletionOnly, DeletedInDesktop 0 and DeletedInDevice 2 sum to 2, so the
                // window shows; with both at 0 it is skipped. _response is checked again because a
                // cancel can arrive while the status is being built.
                if (_response == UserResponse.ContinueSynch && status != null && status.Summary != null && status.Summary.Count != 0 &&
                    (ConfirmationOption.DeletionOnly != _engine.ConfirmationOption || 0 < (status.DeletedInDesktop + status.DeletedInDevice)))
                {
                    try
                    {
                        // An exception from the confirmation handler is only logged and does not
                        // cancel the sync.
                        SyncConfirmation(status);
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.Error("Error thrown trying to display MidSyncStatus: /n", e);
                    }
                }
            }
            else if (ConfirmationOption.None != _engine.ConfirmationOption)
            {
                LogService.Logger.DebugFormat("User has cancelled sync");
            }
            else
            {
                LogService.Logger.DebugFormat("Skipping confirmation  window as ConfirmationOption.None was preselected");
            }


            if (UserResponse.ContinueSynch == _response)
                beginPreviewEventArgs_.ReturnValue = SyncEventReturn.ReturnOK;
            else
                beginPreviewEventArgs_.ReturnValue = SyncEventReturn.ReturnCancel;
        }

        #endregion Preview handling

        #region Sync and Error Messages

        /// <summary>
        /// Raises ErrorsAndWarnings with no header and without a null check, so a subscriber has to
        /// exist before any warning or failure is reported.
        /// </summary>
        public void ShowErrorOrWarning(String errorOrWarningMessage,  bool isError)
        {
            ErrorsAndWarnings(null, errorOrWarningMessage, isError);
        }

        public void ShowErrorOrWarning(String header, String errorOrWarningMessage, bool isError)
        {
            ErrorsAndWarnings(header, errorOrWarningMessage, isError);
        }

        /// <summary>
        /// Picks the text shown for a failed sync. It uses a localized resource named "API_Error_"
        /// plus the SyncError name, with the SyncAPI description put into its {0} when both exist;
        /// otherwise the description alone, and otherwise API_Error_Unknown. For a result named Foo
        /// the key is API_Error_Foo. If that text is "Failed: {0}" and the description is "disk
        /// full", the user sees "Failed: disk full".
        /// </summary>
        internal void ShowSyncFailureReason(EndSyncEventArgs endSyncEventArgs)
        {
            String errorMessage;
            try
            {
                String tmpErrorMessage = "API_Error_" + endSyncEventArgs.SyncResult.ToString();
                // GetString returns null for a missing key, which falls through to the description
                // below. Exceptions from the lookup are logged and treated the same way.
                errorMessage = Language.ResourceManager.GetString(tmpErrorMessage, Language.Culture);
            }
            catch (Exception tmpEx)
            {
                LogService.Logger.ErrorFormat("Exception caught during attempt to get custom text for sync result error ID {0}. Exception {1}",
                    endSyncEventArgs.SyncResult, tmpEx);
                errorMessage = null;
            }

            // use the originally reported message if no localized sync error message is defined
            string oldErrorMessage;
            // Formatting is tried only when the text has a {0} placeholder and there is a
            // description to insert.
            if (!String.IsNullOrEmpty(errorMessage)
                && !String.IsNullOrEmpty(endSyncEventArgs.SyncResultErrorDescription)
                && errorMessage.Contains("{0}"))
            {
                // Put the text received from the Sync API into the localized message

                oldErrorMessage = errorMessage;

                try
                {
                    errorMessage = String.Format(errorMessage, endSyncEventArgs.SyncResultErrorDescription);
                }
                catch (FormatException)
                {
                    // Unlikely, just default to the original unparsed message
                    errorMessage = oldErrorMessage;
                }
            }

            if (String.IsNullOrEmpty(errorMessage))
            {
                if (!String.IsNullOrEmpty(endSyncEventArgs.SyncResultErrorDescription))
                {
                    errorMessage = endSyncEventArgs.SyncResultErrorDescription;
                }
                else
                {
                    // if we got here, it means no error message was provided in .resx file and Api_Error_Event
                    // was not called. There's not much we can say, display a generic message
                    errorMessage = Language.API_Error_Unknown;
                }
            }

            ShowErrorOrWarning(errorMessage, true);
        }

        /// <summary>
        /// Uses the same fallback chain as ShowSyncFailureReason, but keyed by the numeric
        /// SyncAPI.Error.Code, and without formatting the description into the text; code 12, for
        /// example, looks up API_Error_12. When no error is set, nothing is shown and the case is
        /// only logged.
        /// </summary>
        internal void ShowLastSyncApiError()
        {
            if (SyncAPI.Error != null && SyncAPI.Error.Code != 0)
            {
                string userFriendlyMessage;
                try
                {
                    string temp = "API_Error_" + SyncAPI.Error.Code.ToString();
                    userFriendlyMessage = Language.ResourceManager.GetString(temp, Language.Culture);
                }
                catch (Exception tmpEx)
                {
                    LogService.Logger.ErrorFormat("Exception caught during attempt to get custom text for sync API error {0}. Exception {1}",
                        SyncAPI.Error.Code, tmpEx);
                    userFriendlyMessage = null;
                }

                if (String.IsNullOrEmpty(userFriendlyMessage))
                {
                    if (!String.IsNullOrEmpty(SyncAPI.Error.Description))
                    {
                        userFriendlyMessage = SyncAPI.Error.Description;
                    }
                    else
                    {
                        // if we got here, it means no error message was provided in .resx file and Api_Error_Event
                        // was not called. There's not much we can say, display a generic message
                        userFriendlyMessage = Language.API_Error_Unknown;
                    }
                }

                ShowErrorOrWarning(userFriendlyMessage, true);
            }
            else
            {
                LogService.Logger.Error("SyncApi.Error is not defined or has no error code set");
            }
        }

        #endregion Sync and Error Messages

        #region Util functions
        /// <summary>
        /// Root passed to the constructor; the configuration and SDK folders below are derived from
        /// it.
        /// </summary>
        private string _dataFolderPath;
        /// <summary>
        /// Set by SetDataFolderPath to the Log subfolder of the SDK data folder; SyncLogFilePath
        /// and SyncSummaryFilePath are built on it.
        /// </summary>
        private string _syncLogFolderPath;

        /// <summary>
        /// Holds one subfolder per device pin; InitializeProfile and Reset combine it with the pin.
        /// </summary>
        internal String SyncConfigFolderPath
        {
            get { return Path.Combine(_dataFolderPath, Constants.TorroraConfigSubFolderPath); }
        }

        /// <summary>
        /// Given to the SDK through the registry in SetDataFolderPath, and deleted as a whole when
        /// engine start fails in InitializeSynchObject.
        /// </summary>
        internal string SdkDataFolderPath
        {
            get { return Path.Combine(_dataFolderPath, Constants.SyncSdkConfigSubFolderPath); }
        }

        public string SyncLogFilePath
        {
            get { return Path.Combine(_syncLogFolderPath, "SyncLog.html"); }
        }

        public string SyncSummaryFilePath
        {
            get { return Path.Combine(_syncLogFolderPath, "SyncSummary.xml"); }
        }
        #endregion Util functions

        #region Sync setup settings
        /// <summary>
        /// Each setting has a changed flag, and WriteOrganizerOptions persists only the flagged
        /// ones. Setting ConfirmationOption or ConflictHandlingOption changes memory only, while
        /// LogLevel and LogRetentionDays also write through to the SDK engine.
        /// </summary>
        private ConfirmationOption _confirmationOption;
        private ConflictHandlingOption _conflictHandlingOption;
        private bool _confirmationOptionChanged;
        private bool _conflictHandlingOptionChanged;
        private int _logRetentionDays;
        private SynchLogLevel _logLevel;
        private bool _logLevelChanged;
        private bool _logRetentionDaysChanged;

        public ConfirmationOption ConfirmationOption { get { return _confirmationOption; } set { _confirmationOption = value; _confirmationOptionChanged = true;  } }
        public ConflictHandlingOption ConflictHandlingOption { get { return _conflictHandlingOption; } set { _conflictHandlingOption = value; _conflictHandlingOptionChanged = true;  } }
        /// <summary>
        /// The setters drop the bool result, so when the SDK rejects a value the property keeps its
        /// old value.
        /// </summary>
        public int LogRetentionDays { get { return _logRetentionDays; } set { SetLogRetentionDays(value); } }
        public SynchLogLevel LogLevel { get { return _logLevel; } set { SetLogLevel(value); } }

        /// <summary>
        /// Pushes the level to the SDK log on the engine thread only when it differs from the
        /// engine's current level, then saves user preferences. It reads the level back, and
        /// updates the field and its changed flag only when the read-back matches. Requires
        /// InitializeSynchEngine.
        /// </summary>
        private bool SetLogLevel(SynchLogLevel synchLogLevel)
        {
            VerifyInitialized();

            // Get Current Settings
            SynchLogLevel currentValue = GetLogLevel();

            // we know the result because nothing to do
            bool result = false;

            if (currentValue != synchLogLevel)
            {
                // need to set the iAnywhere logging settings
                LogService.Logger.Debug("Resetting the Log Level... Resetting IAnywhere...");
                EnqueueTaskSynchronous(delegate
                {

                    // Get manager object.
                    var manager = SyncObject.Instance.GetPreferencesManager();

                    // Retrieve Log pointer.
                    SyncLog log = SyncObject.Instance.SyncLog;

                    // Set log Level
                    result = log.SetLogLevel((int)synchLogLevel);

                    // Save the changes
                    manager.Save(PreferenceScope.User);
                });
            }

            // re-read the value from IAnywhere to make sure that we know the real value
            result = (GetLogLevel() == synchLogLevel);

            if (result)
            {
                _logLevel = synchLogLevel;
                _logLevelChanged = true;
            }
            return result;
        }

        /// <summary>
        /// Reads the SDK log level on the engine thread. A failed read throws
        /// InvalidProgramException, as does a value below 4 that is not a SynchLogLevel member. A
        /// non-member value of 4 or more is reported as Complete.
        /// </summary>
        private SynchLogLevel GetLogLevel()
        {
            VerifyInitialized();

            int currentLogLevel = 0;
            // Read from registry
            bool result = false;
            this.EnqueueTaskSynchronous(
                new Action(() =>
                    {
                        // Retrieve Log pointer.
                        var log = SyncObject.Instance.SyncLog;

                        // Set log Level
                        result = log.GetLogLevel(ref currentLogLevel);
                    }));

            if (!result || (!Enum.IsDefined(typeof(SynchLogLevel), currentLogLevel) && currentLogLevel < 4))
            {
                throw new InvalidProgramException();
            }
            else if (!Enum.IsDefined(typeof(SynchLogLevel), currentLogLevel)) // test if the value is one of the previously existing, but now unsuported "levels"
            {
                return SynchLogLevel.Complete;
            }
            else
            {
                return (SynchLogLevel)currentLogLevel;
            }
        }

        /// <summary>
        /// Reads the days-to-keep-logs value on the engine thread; a failed read throws
        /// InvalidProgramException instead of returning 0.
        /// </summary>
        private int GetLogRetentionDays()
        {
            VerifyInitialized();

            // Read from registry
            int numDays = 0;
            bool result = false;
            this.EnqueueTaskSynchronous(new Action(() =>
            {
                // Retrieve Log pointer.
                var log = SyncObject.Instance.SyncLog;

                result = log.GetSaveLogsNumberOfDays(ref numDays);
            }));
            if (!result)
            {
                throw new InvalidProgramException();
            }

            return numDays;
        }

        /// <summary>
        /// Writes the retention days and saves user preferences, updating the field only on
        /// success. Log saving is then switched on whatever the result.
        /// </summary>
        private bool SetLogRetentionDays(int numberOfDays)
        {
            VerifyInitialized();

            // Set Value
            bool result = false;
            this.EnqueueTaskSynchronous(
                    new Action(
                        () =>
                            {
                                // Get manager object.
                                var manager = SyncObject.Instance.GetPreferencesManager();

                                // Retrieve Log pointer.
                                var log = SyncObject.Instance.SyncLog;

                                // Set Save logs.
                                result = log.SetSaveLogsNumberOfDays(numberOfDays);

                                // Save the changes
                                manager.Save(PreferenceScope.User);
                            }));

            if (result)
            {
                _logRetentionDays = numberOfDays;
                _logRetentionDaysChanged = true;
            }

            // Enable logging
            this.EnqueueTaskSynchronous(
                new Action(
                    () =>
                    {
                        var log = SyncObject.Instance.SyncLog;
                        log.SetSaveLogs(true);
                    }));

            return result;
        }

        /// <summary>
        /// Same as ReLoadConfiguration(true); EnqueueTaskSynchronous calls it once, right after the
        /// engine starts.
        /// </summary>
        public void ReLoadConfiguration()
        {
            ReLoadConfiguration(true);
        }

        /// <summary>
        /// Loads OrganizerOptions from the configuration store into the fields. When
        /// forceSynchronizeConfigAndEngine is true, stored log settings are pushed into the SDK
        /// engine; when it is false, the engine's retention days win over the stored ones. Missing
        /// settings get defaults (NotifyAlways, Any, and, when forcing, FullWithoutPrivateData and
        /// 7 days) and are marked changed; the closing WriteOrganizerOptions persists everything
        /// marked. The log reads need the engine thread.
        /// </summary>
        public void ReLoadConfiguration(bool forceSynchronizeConfigAndEngine)
        {
            // Check for Chameleon
            var chameleonKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Example Vendor\\GallaVia Desktop\\Device Characteristics", false);
            // isChameleon is true when the local-machine key exists and has an InternalUrl value;
            // it overrides any stored log level with Complete at the end.
            bool isChameleon = chameleonKey != null && chameleonKey.GetValue("InternalUrl", null) != null;

            //Get torrora configuration
            ConfigurationManager configurationManager;
            ConfigurationService configurationService;
            ConfigurationManagerFactory.GetLoadedConfigurationService(new FolderPath(_engine.SyncConfigFolderPath), out configurationService, out configurationManager);

            //Obtain from the torrora configuration the organizer settings
            ConfigurationSection organizerOptionsSection = configurationManager.MachineConfiguration.GetSection("OrganizerOptions");
            if (organizerOptionsSection != null)
            {
                ConfigurationSetting setting = organizerOptionsSection.GetSetting("ConflictHandlingOption");
                if (setting != null)
                {
                    try
                    {
                        // An unparsable value throws ArgumentException, which is swallowed,
                        // leaving the field at its previous value and unflagged.
                        _conflictHandlingOption = (ConflictHandlingOption)Enum.Parse(typeof(ConflictHandlingOption), setting.GetValue<string>(""));
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                else
                { // Missing, save default.
                    _conflictHandlingOption = CalneVio.DataSync.PiSynchFacade.ConflictHandlingOption.NotifyAlways;
                    _conflictHandlingOptionChanged = true;
                }
                setting = organizerOptionsSection.GetSetting("ConfirmationOption");
                if (setting != null)
                {
                    try
                    {
                        _confirmationOption = (ConfirmationOption)Enum.Parse(typeof(ConfirmationOption), setting.GetValue<string>(""));
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                else
                { // Missing, save default.
                    _confirmationOption = CalneVio.DataSync.PiSynchFacade.ConfirmationOption.Any;
                    _confirmationOptionChanged = true;
                }

                setting = organizerOptionsSection.GetSetting("LogLevel");
                // A stored level is honoured only when isChameleon is false. When isChameleon is
                // true and forcing is on, the else branch first sets FullWithoutPrivateData, which
                // the isChameleon block below then raises to Complete.
                if (setting != null && !isChameleon)
                {
                    try
                    {
                        _logLevel = (SynchLogLevel)Enum.Parse(typeof(SynchLogLevel), setting.GetValue<string>(""));
                        // The level is read again after SetLogLevel, so the field holds what the
                        // engine actually reports.
                        if (forceSynchronizeConfigAndEngine && LogLevel != GetLogLevel())
                        {
                            SetLogLevel(_logLevel);
                            _logLevel = GetLogLevel();
                            _logLevelChanged = true;
                        }
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                else if (forceSynchronizeConfigAndEngine)
                {
                    if (GetLogLevel() != SynchLogLevel.FullWithoutPrivateData)
                    {
                        SetLogLevel(SynchLogLevel.FullWithoutPrivateData);
                        _logLevelChanged = true;
                    }
                    _logLevel = GetLogLevel();
                }


                setting = organizerOptionsSection.GetSetting("LogRetentionDays");
                if (setting != null)
                {
                    try
                    {
                        _logRetentionDays = setting.GetValue<int>(0);
                        // Forcing makes the stored value win and pushes it to the engine; without
                        // forcing, a differing engine value replaces the stored one. For example,
                        // stored 10 and engine 7 gives the engine 10 when forcing, and a field of
                        // 7 when not. Either way a difference marks the setting changed.
                        if (forceSynchronizeConfigAndEngine)
                        {
                            if (LogRetentionDays != GetLogRetentionDays())
                            {
                                SetLogRetentionDays(LogRetentionDays);
                                _logRetentionDays = GetLogRetentionDays();
                                _logRetentionDaysChanged = true;
                            }
                        }
                        else if (LogRetentionDays != GetLogRetentionDays())
                        {
                            _logRetentionDays = GetLogRetentionDays();
                            _logRetentionDaysChanged = true;
                        }
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                else
                {
                    // For a missing setting, forcing writes the default of 7 days to the engine,
                    // and the field then takes whatever the engine reports.
                    if (forceSynchronizeConfigAndEngine)
                    {
                        SetLogRetentionDays(7);
                    }
                    _logRetentionDays = GetLogRetentionDays();
                    _logRetentionDaysChanged = true;
                }
            }
            else
            {// Missing, load defaults
                // A missing section flags all four settings, so WriteOrganizerOptions recreates
                // it. The log level keeps its current field value and is not pushed to the engine
                // here.
                _confirmationOption = CalneVio.DataSync.PiSynchFacade.ConfirmationOption.Any;
                _conflictHandlingOption = CalneVio.DataSync.PiSynchFacade.ConflictHandlingOption.NotifyAlways;
                _logRetentionDays = 7;

                _confirmationOptionChanged = true;
                _conflictHandlingOptionChanged = true;
                _logLevelChanged = true;
                _logRetentionDaysChanged = true;
            }

            //Save light settings to iAnywhere
            if (isChameleon) // Always on for chameleon
            {
                // Runs whether or not the section existed, so with isChameleon the engine always
                // ends at Complete.
                if (GetLogLevel() != SynchLogLevel.Complete)
                {
                    SetLogLevel(SynchLogLevel.Complete);
                    _logLevelChanged = true;
                }
                _logLevel = GetLogLevel();
            }

            WriteOrganizerOptions();
        }

        /// <summary>
        /// Writes only the flagged settings into OrganizerOptions, creating the section and each
        /// setting (with "Default" as the initial value) when absent. Each setting is committed on
        /// its own, then the manager is committed and the service saved. With no flag set, nothing
        /// is loaded or written.
        /// </summary>
        public void WriteOrganizerOptions()
        {
            if (_confirmationOptionChanged || _conflictHandlingOptionChanged || _logLevelChanged ||
                _logRetentionDaysChanged)
            {
                ConfigurationManager configurationManager;
                ConfigurationService configurationService;
                ConfigurationManagerFactory.GetLoadedConfigurationService(new FolderPath(_engine.SyncConfigFolderPath), out configurationService, out configurationManager);

                ConfigurationSection organizerOptionsSection = configurationManager.LoadOrCreateConfigurationSection(configurationManager.MachineConfiguration, "OrganizerOptions");
                ConfigurationSetting organizerSetting;
                if (_conflictHandlingOptionChanged)
                {
                    organizerSetting = configurationManager.LoadOrCreateConfigurationSetting<string>(organizerOptionsSection, "ConflictHandlingOption", "Default");
                    organizerSetting.SetValue(ConflictHandlingOption);
                    organizerSetting.Commit();
                }
                if(_confirmationOptionChanged)
                {
                    organizerSetting = configurationManager.LoadOrCreateConfigurationSetting<string>(organizerOptionsSection, "ConfirmationOption", "Default");
                    organizerSetting.SetValue(ConfirmationOption);
                    organizerSetting.Commit();
                }
                if (_logRetentionDaysChanged)
                {
                    organizerSetting = configurationManager.LoadOrCreateConfigurationSetting<string>(organizerOptionsSection, "LogRetentionDays", "Default");
                    organizerSetting.SetValue(_logRetentionDays);
                    organizerSetting.Commit();
                }
                if (_logLevelChanged)
                {
                    organizerSetting = configurationManager.LoadOrCreateConfigurationSetting<string>(organizerOptionsSection, "LogLevel", "Default");
                    organizerSetting.SetValue(_logLevel);
                    organizerSetting.Commit();
                }
                configurationManager.Commit();
                configurationService.SaveConfiguration();
            }
        }
        #endregion Sync setup settings

        #region Engine thread and Sync Object

        /// <summary>
        /// The SDK object in use. Null means the engine is not started or its start failed, and
        /// EnqueueTaskSynchronous uses this to decide whether to start the thread.
        /// </summary>
        private SyncObject _syncObject_;
        /// <summary>
        /// Thread owning the Dispatcher on which every SyncAPI call runs; null until the first
        /// EnqueueTaskSynchronous and again after Quit.
        /// </summary>
        private Thread _engineThread;

        private Thread _EngineThread { get { return _engineThread; } }



        /// <summary>
        /// Shared between a caller that may cancel and the handlers on the engine thread;
        /// StartSynch resets it to ContinueSynch at the start of each run.
        /// </summary>
        private UserResponse _response = UserResponse.ContinueSynch;
        EventWaitHandle workerThreadEvent = new AutoResetEvent(false);
        private readonly object workerThreadLocker = new object();
        private Queue<Action> tasks = new Queue<Action>();

        #endregion Engine thread and Sync Object



        private enum UserResponse
        {
            ContinueSynch = 1, //!< \brief The user wants to continue the synchronization.
            CancelSynch = 2, //!< \brief The user wants to cancel the synchronization.
        };

        #region Initialize and uninitialize

        /// <summary>
        /// Does not start the engine thread; that happens on the first EnqueueTaskSynchronous. A
        /// failed registry setup is only logged, and the configuration folder is created
        /// regardless.
        /// </summary>
        private SynchEngine(string dataFolderPath)
        {
            // Initialize data directory
            if(!SetDataFolderPath(dataFolderPath))
            {
                LogService.Logger.ErrorFormat("Failed to set user data path to \"{0}\"", dataFolderPath);
            }

            FolderPath sdkConfigFolder = new FolderPath(SyncConfigFolderPath);
            sdkConfigFolder.EnsureExists();
        }

        /// <summary>
        /// Shuts the engine down only if the engine is initialized and this object is still the
        /// registered static instance, so the finalizer of a replaced instance leaves the current
        /// one alone.
        /// </summary>
        ~SynchEngine()
        {
            if (initialized && _engine == this)
                Quit();
        }

        /// <summary>
        /// Uninitializes the SDK object on the engine thread and waits for it, then stops that
        /// thread's Dispatcher, which ends Dispatcher.Run and lets the thread finish. The static
        /// instance is cleared even when no thread was started.
        /// </summary>
        private void Quit()
        {
            if (this._engineThread != null)
            {
                EnqueueTaskSynchronous(delegate { UnInitializeSynchObject(); });
                Dispatcher.FromThread(_EngineThread).InvokeShutdown();
                _engineThread = null;
            }
            _engine = null;
        }


        /// <summary>
        /// Creates a new engine and makes it the static instance. From here on, Language strings
        /// follow the calling thread's UI culture. No SDK work starts yet.
        /// </summary>
        public static SynchEngine InitializeSynchEngine(string configFilePath)
        {
            Language.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            _engine = new SynchEngine(configFilePath);
            initialized = true;
            return _engine;
        }

        /// <summary>
        /// Takes back an access token (SynchEngineAccessToken.Dispose). This engine grants no tokens of its own, so
        /// no holder is kept to clear; the release is logged.
        /// </summary>
        public void ReleaseAccessToken(SynchEngineAccessToken token)
        {
            LogService.Logger.Debug("Sync engine access token released");
        }

        /// <summary>
        /// Quits the static instance, whichever object this is reached through, and clears
        /// initialized so that later engine calls throw.
        /// </summary>
        public static void UnInitializeSynchEngine()
        {
            if (initialized)
            {
                _engine.Quit();
            }
            initialized = false;
        }

        /// <summary>
        /// Disposing any instance tears down the static one.
        /// </summary>
        public void Dispose()
        {
            UnInitializeSynchEngine();
        }


        /// <summary>
        /// Stores the data root, derives the log folder, and registers the SDK data folder under
        /// the current user's OEM key. The update runs when the stored UserDataPath is missing,
        /// differs ignoring case, or the folder is absent. It creates the folder and sets
        /// UserDataPath to the SDK default path, except when a stored path exists and the folder is
        /// still missing. UserDataPath_Mod always receives the actual SDK folder. Any failure is
        /// logged and returns false.
        /// </summary>
        private bool SetDataFolderPath(string dataFolderPath)
        {
            _dataFolderPath = dataFolderPath;
            _syncLogFolderPath = Path.Combine(SdkDataFolderPath, "Log");

            try
            {
                String registryKeyPath = "SOFTWARE\\Extended Systems\\XCPCSync.OEM\\" + Constants.SyncSdkOemId;
                var registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKeyPath, true);
                if (registryKey == null)
                {
                    registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryKeyPath);
                }

                if (registryKey != null)
                {

                    var currentUserDataFolderPath = registryKey.GetValue("UserDataPath") as string;
                    // A stored path that matches SdkDataFolderPath except for letter case, with
                    // the folder present, needs no write. A missing folder on its own forces the
                    // update.
                    if (currentUserDataFolderPath == null || String.Compare(currentUserDataFolderPath, SdkDataFolderPath, true) != 0 || !Directory.Exists(SdkDataFolderPath))
                    {
                        // Add modified value and create directory if needed
                        try
                        {
                            if (!Directory.Exists(SdkDataFolderPath))
                            {
                                Directory.CreateDirectory(SdkDataFolderPath);
                            }
                        }
                        catch (System.Exception excep)
                        {
                            LogService.Logger.ErrorFormat("Failed to create data folder path: \"{0}\"", SdkDataFolderPath);
                            LogService.Logger.Error(excep);
                            return false;
                        }

                        if ((currentUserDataFolderPath != null) && !Directory.Exists(SdkDataFolderPath))
                        {
                            if ((!Constants.SyncSdkDefaultUserDataFolderPath.Contains(currentUserDataFolderPath)) && 
                                (!currentUserDataFolderPath.Contains(Constants.SyncSdkDefaultUserDataFolderPath)))
                            {
                                LogService.Logger.WarnFormat("Default sync sdk user data path is not expected: \"{0}\"", currentUserDataFolderPath);
                            }
                        }
                        else
                        {
                            registryKey.SetValue("UserDataPath", Constants.SyncSdkDefaultUserDataFolderPath);
                        }
                        registryKey.SetValue("UserDataPath_Mod", SdkDataFolderPath);
                    }
                }
                else
                {
                    LogService.Logger.ErrorFormat("Failed access to SyncSDK OEM registry key: \"{0}\"", registryKeyPath);
                    return false;
                }
            }
            catch (System.Exception excep)
            {
                LogService.Logger.ErrorFormat("Failed to set data folder path to: \"{0}\"", dataFolderPath);
                LogService.Logger.Error(excep);
                return false;
            }

            return true;
        }

        private bool SetLogFolderPath(string logFolderPath)
        {
            if (SyncObject.Instance == null)
            {
                return false;
            }
            // Set log path
            String currentLogFolderPath = null;
            if (!SyncObject.Instance.SyncLog.GetLogPath(ref currentLogFolderPath))
                currentLogFolderPath = null;
            if (String.IsNullOrEmpty(currentLogFolderPath) || String.Compare(currentLogFolderPath, logFolderPath, true) != 0)
            {
                // Engine must be reinitialized
                if (!SyncObject.Instance.SyncLog.SetLogPath(CalneVio.Common.Constants.ConstantFolders.LogFileLocation.ToString()))
                {
                    LogService.Logger.ErrorFormat("Failed to set sync log location to \"{0}\"",
                        CalneVio.Common.Constants.ConstantFolders.LogFileLocation.ToString());
                    return false;
                }
                // Reinitialize
                if (!UninitializeSdkSyncEngine() || !InitializeSdkSyncEngine())
                {
                    LogService.Logger.ErrorFormat("Failed to re-initialize sync engine");
                    return false;
                }
                currentLogFolderPath = logFolderPath;
            }

            _syncLogFolderPath = currentLogFolderPath;
            return true;
        }

        /// <summary>
        /// Starts the SDK engine with the configured language and a new, never-shown Form as owner.
        /// A non-zero code is logged and reported as false.
        /// </summary>
        private bool InitializeSdkSyncEngine()
        {
            if (SyncObject.Instance == null)
            {
                return false;
            }

            System.Windows.Forms.Form owner = new System.Windows.Forms.Form();

            int callResult = SyncObject.Instance.InitializeEngine(Constants.LanguageId, owner);
            if (callResult != 0)
            {
                LogService.Logger.ErrorFormat("SyncObject.InitializeEngine failed. Error: {0}", callResult);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always clears _syncObject_, even when the call throws. A thrown exception leaves
        /// callResult null, which counts as failure just like a non-zero code.
        /// </summary>
        private bool UninitializeSdkSyncEngine()
        {
            if (SyncObject.Instance == null)
            {
                return false;
            }

            int? callResult = null;
            try
            {
                callResult = _syncObject_.UnInitializeEngine();
            }
            catch (System.Exception exception)
            {
                LogService.Logger.Error("Exception thrown when trying to uninitialize Sync Engine", exception);
            }
            finally
            {
                _syncObject_ = null;
            }

            if (!callResult.HasValue || callResult.Value != 0)
            {
                LogService.Logger.ErrorFormat("SyncObject.UnInitializeEngine. Error: {0}", callResult);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on the engine thread before its Dispatcher loop starts. On SDK start failure it
        /// makes one recovery attempt: delete the SDK data folder, reset every device-pin
        /// configuration folder, then start again. Success leaves _syncObject_ set and the non-sync
        /// handlers attached. Failure leaves _syncObject_ null, which the thread's creator reads as
        /// the failure signal.
        /// </summary>
        private bool InitializeSynchObject()
        {
            LogService.Logger.DebugFormat("iAnywhere Engine starting up");

            try
            {
                SubscribeToSyncApiEvents();

                _syncObject_ = SyncObject.Instance;

                // Initialize Sync
                if (!InitializeSdkSyncEngine())
                {
                    // Remove Sync Profile and create new ones
                    bool needToRecreateProfiles = false;
                    if (Directory.Exists(SdkDataFolderPath))
                    {
                        // Try to resolve the issue
                        LogService.Logger.Warn("Sync engine initialization failed. Apply workaround by removing sync config files.");

                        // The user is told before any folders are deleted.
                        ShowErrorOrWarning(Language.EngineInitFailedErrorHeadline, Language.EngineInitFailedErrorDescription, true);

                        // Remove all configuration files used by the sync engine (TORRORA configuration files will be left intact)
                        _syncObject_ = null;
                        LogService.Logger.WarnFormat("Deleting folder \"{0}\"", SdkDataFolderPath);
                        var sdkConfigFolderToDelete = new FolderPath(SdkDataFolderPath);
                        if (sdkConfigFolderToDelete.TryDelete(FolderDeleteOptions.AllFilesAndFolders))
                        {
                            needToRecreateProfiles = true;

                            // Reset all sync profiles
                            var syncConfigFolderPath = new FolderPath(SyncConfigFolderPath);
                            // The ???????? pattern only preselects names; the check below keeps
                            // 8-character hex names. For example, "0a1b2c3d" passes, while
                            // "0a1b2c3g" is rejected at 'g'. ToLower lets uppercase hex pass too.
                            foreach(var configFolder in syncConfigFolderPath.GetChildFolders("????????"))
                            {
                                // Look for *possible* 8-character device pin
                                bool isDevicePin = false;
                                var folderName = configFolder.FolderName.ToLower();
                                if (folderName.Length == 8)
                                {
                                    isDevicePin = true;
                                    foreach (var ch in folderName.ToCharArray())
                                    {
                                        if (((ch < '0') || (ch > '9')) && ((ch < 'a') || (ch > 'f')))
                                        {
                                            isDevicePin = false;
                                            break;
                                        }
                                    }
                                }

                                if (isDevicePin)
                                {
                                    LogService.Logger.WarnFormat("Resetting configuration under \"{0}\"", configFolder.ToString());
                                    // A folder is cleared only after its configuration service is
                                    // removed. One failure stops the restart even if other folders
                                    // reset, because the loop never sets needToRecreateProfiles
                                    // back to true.
                                    if(ConfigurationManagerFactory.RemoveConfigurationService(configFolder))
                                    {
                                        configFolder.TryDeleteChildren(FolderDeleteOptions.AllFilesAndFolders);
                                        configFolder.EnsureExists();
                                    }
                                    else
                                    {
                                        LogService.Logger.ErrorFormat("Failed to reset configuration under \"{0}\"", configFolder.ToString());
                                        needToRecreateProfiles = false;
                                    }
                                }
                            }

                            if (needToRecreateProfiles)
                            {
                                _syncObject_ = SyncObject.Instance;
                                // The retry's result decides the outcome; a second failure returns
                                // false below.
                                needToRecreateProfiles = InitializeSdkSyncEngine();
                            }
                        }
                        else
                        {
                            LogService.Logger.ErrorFormat("Failed to delete \"{0}\"", SdkDataFolderPath);
                        }
                    }

                    // Reached with false both when recovery failed and when there was no SDK
                    // folder to delete.
                    if (!needToRecreateProfiles)
                    {
                        UnsubscribeFromSyncApiEvents();
                        _syncObject_ = null;
                        return false;
                    }
                }

                // Only reached once the SDK engine is running.
                SubscribeToNonSyncRelatedEngineEvents();
                
            }
            catch (Exception e)
            {
                LogService.Logger.Error(e);
                _syncObject_ = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverse of InitializeSynchObject; Quit runs it on the engine thread.
        /// </summary>
        private void UnInitializeSynchObject()
        {
            LogService.Logger.DebugFormat("iAnywhere Engine closing");

            UnsubscribeFromNonSyncRelatedSyncEngineEvents();
            UninitializeSdkSyncEngine();
            UnsubscribeFromSyncApiEvents();
            return;
        }


        /// <summary>
        /// Blocks the caller until InitializeSynchObject has run on the new thread; its outcome is
        /// read afterwards through _syncObject_.
        /// </summary>
        private Thread InitializeEngineThread()
        {
            VerifyInitialized();
            EventWaitHandle workQueueStarted = new EventWaitHandle(false, EventResetMode.ManualReset);
            Thread engineThread = StartEngineWorkQueue(workQueueStarted);

            //Wait for the iAnywhere engine to start on its own thread.
            workQueueStarted.WaitOne();
            return engineThread;
        }

        /// <summary>
        /// Creates the STA background thread that owns the engine's Dispatcher. Both queued steps
        /// are waited on from the dispatcher's own thread, which runs them in order before
        /// Dispatcher.Run starts the loop, so the start signal is given only after the SDK init
        /// attempt. As a background thread, it does not keep the process alive.
        /// </summary>
        private Thread StartEngineWorkQueue(EventWaitHandle workQueueStarted)
        {
            Thread result = new Thread(delegate(object param)
            {
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                if (null != dispatcher)
                {
                    // Initialize the engine on its own thread.
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(delegate(object state) { InitializeSynchObject(); }), null).Wait();
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(delegate(object state) { workQueueStarted.Set(); }), null).Wait();
                }
                Dispatcher.Run();
            });
            result.Name = "iAnywhere Engine Thread";
            result.IsBackground = true;

            result.SetApartmentState(ApartmentState.STA); //Needed for data sync
            result.Start();
            return result;
        }
        #endregion Initialize and uninitialize


        #region Task execution

        /// <summary>
        /// Nested delegate that hides System.Action inside this class, so every new Action(...)
        /// here creates this type.
        /// </summary>
        public delegate void Action();

        /// <summary>
        /// Fire-and-forget form, with no callback and a 24-hour wait.
        /// </summary>
        internal void EnqueueTaskAsynchronous(Action action)
        {
            EnqueueTaskAsynchronous(action, null, new TimeSpan(24,0,0));
        }

        public delegate void OnCompletion(bool timedOut);

        private delegate void ResetWork();

        /// <summary>
        /// Runs EnqueueTaskSynchronous on a BackgroundWorker thread, so the caller returns at once
        /// while that thread waits for the engine. onCompletion then receives whether the wait
        /// timed out. The lazy engine start can also happen on that worker thread.
        /// </summary>
        internal void EnqueueTaskAsynchronous(Action action, OnCompletion onCompletion, TimeSpan timeOut)
        {
            var worker = new BackgroundWorker();
            bool timedOut = false;
            worker.DoWork += delegate(object sender, DoWorkEventArgs args)
            {
                timedOut = EnqueueTaskSynchronous(action, timeOut);
            };
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs args)
            {
                if(null != onCompletion)
                {
                    onCompletion(timedOut);
                }
            };
            worker.RunWorkerAsync();
        }

        internal bool EnqueueTaskSynchronous(Action action)
        {
            return EnqueueTaskSynchronous(action, new TimeSpan(24, 0, 0));
        }

        /// <summary>
        /// Runs action on the engine thread and returns true only when the wait timed out. The
        /// first call starts the thread and the SDK engine under _synchEngineLock and loads the
        /// configuration. If that start fails, the thread is shut down and false is returned
        /// without running the action, and a later call tries again. Otherwise the action is queued
        /// at Normal priority and waited on for up to timeOut.
        /// </summary>
        internal bool EnqueueTaskSynchronous(Action action, TimeSpan timeOut /* 24 hours by default, to ensure it can complete */ )
        {
            VerifyInitialized();
            if (null == _engineThread)
            {
                VerifyInitialized();
                if (null == _syncObject_)
                {
                    lock (_synchEngineLock)
                    {
                        if (null == _syncObject_)
                        {
                            // Initialize Engine
                            _engineThread = InitializeEngineThread();

                            // InitializeSynchObject signals failure only by leaving _syncObject_
                            // null.
                            if (null == _syncObject_)
                            {
                                // Failed to initialize
                                Dispatcher.FromThread(_engineThread).InvokeShutdown();
                                _engineThread = null;
                            }
                            else
                            {
                                // initial load
                                ReLoadConfiguration();
                            }
                        }
                    }
                }
                if (_engineThread == null)
                {
                    return false;
                } 
            } 

            bool timedOut = false;
            Dispatcher engineDispatcher = Dispatcher.FromThread(this._engineThread);
            // On the engine thread itself the action runs inline, so the call never queues work
            // and then waits on its own thread. Exceptions are logged and propagate to the caller.
            if (engineDispatcher.CheckAccess())
            {
                try
                {
                    action();
                }
                catch (System.Exception e)
                {
                    LogService.Logger.Error(e);
                    throw;
                }
            }
            else
            {

                DispatcherOperation op = Dispatcher.FromThread(this._engineThread).BeginInvoke(
                    DispatcherPriority.Normal,
                    new System.Threading.SendOrPostCallback(delegate(object state)
                        {
                            try
                            {
                                action();
                            }
                            catch (System.Exception e)
                            {
                                LogService.Logger.Error(e);
                                throw;
                            }
                        }),
                    null);
                // A timed-out operation is not aborted and can still run later.
                op.Wait(timeOut);
                // Any status other than Completed counts as timed out, including Aborted after a
                // dispatcher shutdown.
                if (op.Status != DispatcherOperationStatus.Completed)
                {
                    timedOut = true;
                }
            }
            return timedOut;
        }

        #endregion Task execution


        #region Profiles

        /// <summary>
        /// Set by InitializeProfile; StartSynch and the full-sync and contract handlers need it to
        /// be set.
        /// </summary>
        private SynchProfile _activeSynchProfile;
        private FolderPath _activeProfileConfigPath;
        /// <summary>
        /// The name of the pin folder, which equals the devicePin passed to InitializeProfile.
        /// </summary>
        internal string activeProfileName;

        /// <summary>
        /// Drops the current profile, ensures the pin's configuration folder exists, and loads or
        /// creates the SDK profile for that device. The returned object becomes the active profile
        /// used by StartSynch.
        /// </summary>
        public SynchProfile InitializeProfile(string devicePin, string gallaViaAppsVersion, ushort? coreApplicationVersion)
        {
            string profileConfigFolderPath = Path.Combine(SyncConfigFolderPath, devicePin);

            UninitializeCurrentProfile();

            _activeProfileConfigPath = new FolderPath(profileConfigFolderPath);
            _activeProfileConfigPath.EnsureExists();
            activeProfileName = _activeProfileConfigPath.FolderName;
            _activeSynchProfile = SynchProfile.LoadOrCreateNewIanywhereProfileConfiguration(_activeProfileConfigPath, this, SyncObject.Instance, devicePin, gallaViaAppsVersion, coreApplicationVersion);
            return _activeSynchProfile;
        }

        private void UninitializeCurrentProfile()
        {
            _activeSynchProfile = null;
        }

        /// <summary>
        /// Removes a device's configuration. The configuration service is dropped first, and if
        /// that fails nothing else is touched. The SDK profile is then deleted and the folder
        /// renamed to path-ticks-guid, so a later profile starts from an empty folder. The result
        /// is the AND of the steps: a failed move after a successful delete still returns false.
        /// </summary>
        public Boolean Reset(string DevicePin)
        {
            string profileConfigFolderPath = Path.Combine(SyncConfigFolderPath, DevicePin);
            FolderPath folderPath = new FolderPath(profileConfigFolderPath);

            // Remove Config Service
            if (!ConfigurationManagerFactory.RemoveConfigurationService(folderPath))
            {
                return false;
            }

            bool result = true;

            // The active device's profile is deleted by the SDK's active profile name; its empty
            // folder is recreated at once and the active profile cleared. Any other device's
            // profile is deleted by its folder name.
            if(_activeProfileConfigPath != null && _activeProfileConfigPath.Equals(folderPath))
            {
                // Delete Profile
                int resultTest = _syncObject_.DeleteProfile(SyncAPI.ActiveProfile.Name);
                result &= resultTest == 0;

                //Move Configuration files
                result &= _activeProfileConfigPath.TryMove(new FolderPath(_activeProfileConfigPath.ToString() + "-" + DateTime.Now.Ticks + "-" + Guid.NewGuid()));

                _activeProfileConfigPath.EnsureExists();

                UninitializeCurrentProfile();
                return result;
            }

            // Delete Profile
            string profileName = folderPath.FolderName;
            int deleteResult = SyncObject.Instance.DeleteProfile(profileName);

            result &= deleteResult == 0;

            //Move Configuration files
            result &= folderPath.TryMove(new FolderPath(folderPath.ToString() + "-" + DateTime.Now.Ticks + "-" + Guid.NewGuid()));

            return result;
        }

        #endregion Profiles

        #region Util functions

        /// <summary>
        /// Throws ArgumentException before InitializeSynchEngine has run or after
        /// UnInitializeSynchEngine.
        /// </summary>
        static void VerifyInitialized()
        {
            if (!initialized)
            {
                throw new ArgumentException("Please initialize the Engine before progrssing and store the returned token");
            }
        }

        #endregion Util functions

        #region Delegate definitions

        /// <summary>
        /// Receives CompletedUnits divided by TotalUnits, a fraction despite the parameter name;
        /// for example, 45 of 60 gives 0.75.
        /// </summary>
        public delegate void ProgressValueUpdateEventHandler(double progressPercentage);

        public delegate void ProgressDescriptionUpdateEventHandler(String operationText, String description);

        public delegate void SyncConfirmationEventHandler(MidSyncStatus status);

        public delegate void ErrorsAndWarningsEventHandler(String header, String errorOrWarningMessage, bool isError);

        public delegate void ConflictResolutionEventHandler(ConflictsDescriptor Conflicts);

        #endregion Delegate definitions

        /// <summary>
        /// Asked once per matched contract in InitiateSynchronization; returning false deselects
        /// that category for the run.
        /// </summary>
        public delegate bool IsDbAvailableForSync(PiCategory category);
        /// <summary>
        /// Public field set by the host. It has no default and is invoked without a null check.
        /// </summary>
        public IsDbAvailableForSync IsDeviceAvailableForSyncingPiCategory;
    }
}
#pragma warning restore 67
