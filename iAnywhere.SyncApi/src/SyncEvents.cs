using System;
using System.ComponentModel;
using System.Resources;
using System.Threading;
using NorriRix;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Provides all SyncAPI events.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The SyncEvents class provides all of the events that are available in the SyncAPI.
    /// One of the SyncEvents functions is to serve as a UI - <see cref="iAnywhere.SyncApi"/> communication mechanism.
    /// For example, the SyncAPI invokes the <see cref="BeginConflictEvent"/> when a conflict needs to be resolved.
    /// The SyncAPI waits idle for the event to be handled before taking its next actions.
    /// Therefore, the subscriber (or handler) of this event is expected to complete handling the event promptly.
    /// </para>
    /// <para>
    /// The ManualResetEvent, which is passed to the handler in the object's
    /// TheEvent properties is a flag that must be set by the handler in the SyncEvents to return control to the
    /// SyncAPI to complete the sync operation (See the first example below).
    /// </para>
    /// <para>
    /// It is important that the handler <b>unsubscribe</b> when the sync
    /// ends. This flushes out the handler and activates a new handler during the next ActiveSync.
    /// (See the second example below).
    /// </para>
    /// <para>
    /// Calling GetNotification or DoNotification within a handler causes reentrancy problems and must not be done.
    /// </para>
    /// </remarks>
    /// <example>
    /// The following example demonstrates subscribing and unsubscribing to the BeginConflictEvent,
    /// and provides a simple way to complete the conflict with no changes (Ignore) and return to the sync engine.
    /// <code>
    /// SyncAPI.SyncEvents.BeginConflictEvent += new SyncAPI.ConflictEventHandler(BeginConflictEventHandlerSimple);
    ///
    /// public static void BeginConflictEventHandlerSimple(object sender, BeginConflictEventArgs beginConflictEventArgs)
    /// {
    ///     ManualResetEvent conflictCompleteEvent = beginConflictEventArgs.EventFlag;
    ///     beginConflictEventArgs.ReturnValue = SyncEventReturn.UserPicked;
    ///     beginConflictEventArgs.UserAction = SyncEventUserAction.Ignore;
    ///     conflictCompleteEvent.Set();
    /// }
    ///
    /// SyncAPI.SyncEvents.BeginConflictEvent -= new SyncAPI.ConflictEventHandler(BeginConflictEventHandler);
    /// </code>
    /// 
    /// This second example presents a more user-friendly mechanism to complete the conflict event and is more likely
    /// to resemble a block of code a developer implements in their application. 
    /// It also demonstrates placing the unsubscribe handler code in the EndSyncEvent handler, which is more appropriate than
    /// placing the unsubscribe event code just after the EndSync() method.
    /// 
    /// <code>
    /// public static void SyncWithDesktop()
    /// {
    /// SyncAPI.ReturnPackage returnPackage = new SyncAPI.ReturnPackage();
    /// try
    /// {
    /// SyncAPI.SyncEvents.BeginConflictEvent += new SyncAPI.ConflictEventHandler(BeginConflictEventHandler);
    /// SyncAPI.SyncEvents.EndSyncEvent += new EventHandler&lt;iAnywhere.SyncApi.EndSyncEventArgs&gt;(EndSyncEventHandler);
    ///
    /// // Other code as appropriate
    ///
    ///
    /// returnPackage = SyncAPI.Manager.BeginSyncWithDesktop(0);
    /// if (returnPackage.ReturnValue != SyncAPI.SyncEventReturn.Ok)
    /// throw new System.Exception(Convert.ToString(returnPackage.ReturnValue));
    ///
    /// returnPackage = SyncAPI.Manager.BeginPreview();
    /// if (returnPackage.ReturnValue != SyncAPI.SyncEventReturn.Ok)
    /// throw new System.Exception(Convert.ToString(returnPackage.ReturnValue));
    /// returnPackage = SyncAPI.Manager.BeginSyncExecute(true);
    /// if (returnPackage.ReturnValue != SyncAPI.SyncEventReturn.Ok)
    /// throw new System.Exception(Convert.ToString(returnPackage.ReturnValue));
    ///
    /// returnPackage = SyncAPI.Manager.EndSync();
    /// if (returnPackage.ReturnValue != SyncAPI.SyncEventReturn.Ok)
    /// throw new System.Exception(Convert.ToString(returnPackage.ReturnValue));
    /// }
    /// catch(Exception e)
    /// {
    /// Console.WriteLine(e.Message);
    /// ApplicationInterface.LogSyncDataInfo(1, "SyncAPITest.SyncService.SyncWithDesktop: returnPackage is " + Convert.ToString(returnPackage.ReturnValue));
    /// ApplicationInterface.LogSyncDataInfo(1, "SyncAPITest.SyncService.SyncWithDesktop: ErrorCode is " + Convert.ToString(returnPackage.ErrorCode));
    /// SyncAPI.SyncEvents.BeginConflictEvent -= new SyncAPI.ConflictEventHandler(BeginConflictEventHandler);
    /// SyncAPI.SyncEvents.EndSyncEvent -= new EventHandler&lt;iAnywhere.SyncApi.EndSyncEventArgs&gt;(EndSyncEventHandler);
    /// return;
    /// }
    /// }
    ///
    /// public static void BeginConflictEventHandler(object sender, BeginConflictEventArgs beginConflictEventArgs)
    /// {
    /// ApplicationInterface.ResolveConflictAction(ref beginConflictEventArgs);
    /// }
    ///
    /// public static void EndSyncEventHandler(object sender, EndSyncEventArgs endSyncEventArgs)
    /// {
    /// Console.WriteLine("Sync is over!");
    /// SyncAPI.SyncEvents.BeginConflictEvent -= new SyncAPI.ConflictEventHandler(BeginConflictEventHandler);
    /// SyncAPI.SyncEvents.EndSyncEvent -= new EventHandler&lt;iAnywhere.SyncApi.EndSyncEventArgs&gt;(EndSyncEventHandler);
    /// }
    ///
    /// public static void ResolveConflictAction(ref iAnywhere.SyncApi.SyncActions.BeginConflictEventArgs beginConflictEventArgs)
    /// {
    /// ManualResetEvent conflictEvent = beginConflictEventArgs.ConflictCompleteEvent;
    /// iAnywhere.SyncApi.SyncActions.IConflictActionProvider syncAction = beginConflictEventArgs.ConflictActionProvider;
    /// try
    /// {
    /// if (syncAction.IsSupported(iAnywhere.SyncApi.UserActionOption.Copy))
    /// syncAction.PerformAction(iAnywhere.SyncApi.UserActionOption.Copy);
    /// else if (syncAction.IsSupported(iAnywhere.SyncApi.UserActionOption.Merge))
    /// syncAction.PerformAction(iAnywhere.SyncApi.UserActionOption.Merge);
    /// else if (syncAction.IsSupported(iAnywhere.SyncApi.UserActionOption.Keep))
    /// syncAction.PerformAction(iAnywhere.SyncApi.UserActionOption.Keep);
    /// beginConflictEventArgs.ReturnValue = iAnywhere.SyncApi.SyncEventReturn.UserPicked;
    /// }
    /// catch (Exception exception)
    /// {
    /// Console.WriteLine("Exception caught: " + exception.Message);
    /// beginConflictEventArgs.ReturnValue = iAnywhere.SyncApi.SyncEventReturn.UserError;
    /// }
    /// finally
    /// {
    /// if (conflictEvent != null)
    /// conflictEvent.Set();
    /// }
    /// }
    ///
    /// </code>
    /// </example>
    public sealed class SyncEvents : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once in the static constructor and never replaced, so every caller of
        /// SyncEventsInstance sees the same subscriber lists.
        /// </summary>
        private static readonly SyncEvents _syncEventsSingletonInstance;
        /// <summary>
        /// Guards only OnPropertyChanged; the Raise methods never take this lock, so it does not
        /// order sync events against property notifications.
        /// </summary>
        private static readonly object _lock;

        /// <summary>
        /// The static constructor runs once per AppDomain before first use of the class, so both
        /// fields are set before any Raise method or OnPropertyChanged can run.
        /// </summary>
        static SyncEvents()
        {
            _syncEventsSingletonInstance = new SyncEvents();
            _lock = new object();
        }

        /// <summary>
        /// Private so no second instance can exist; events subscribed on any other object would
        /// never be raised by the sync engine.
        /// </summary>
        private SyncEvents()
        {
        }

        /// <summary>
        /// Returns a reference to the singleton instance of the SyncEvents class.
        /// </summary>
        public static SyncEvents SyncEventsInstance
        {
            get { return _syncEventsSingletonInstance; }
        }

        #region Event Handlers

        /// <summary>
        /// Declaration of a BeginConflictEvent subscriber.
        /// </summary>
        /// <param name="sender">The object that fired the event (always the SyncAPI).</param>
        /// <param name="beginConflictEventArgs">
        /// The object containing the BeginConflictEvent arguments. This object's ReturnValue property must be
        /// set to a <see cref="iAnywhere.SyncApi.SyncEventReturn"/> prior to exiting this event handler.</param>
        public event EventHandler<BeginConflictEventArgs> BeginConflictEvent;

        /// <summary>
        /// The engine waits on conflictCompleteEvent after this returns, so every path here must
        /// end with the flag set by the handler or by this method, or the sync stalls.
        /// </summary>
        internal void RaiseBeginConflictEvent(ManualResetEvent conflictCompleteEvent,
                                              ref iAnywhere.SyncApi.SyncActions.SyncPreview syncPreview,
                                              ref ReturnPackage returnPackage)
        {
            // Copying the delegate first means a handler that unsubscribes on another thread
            // between the null check and the call cannot cause a null invocation.
            EventHandler<BeginConflictEventArgs> localBeginConflictEvent = BeginConflictEvent;
            try
            {
                if (localBeginConflictEvent != null)
                {
                    // syncPreview and returnPackage are passed by ref so the handler's choice
                    // reaches the engine through the same returnPackage the caller holds.
                    var beginConflictEventArgs = new BeginConflictEventArgs(conflictCompleteEvent, ref syncPreview, ref returnPackage);
                    // The handler may set the flag later from another thread; this call does not
                    // wait for it, and returning without setting it leaves the engine blocked.
                    localBeginConflictEvent(this, beginConflictEventArgs);
                }
                else
                {
                    // Log level 2 is a warning; with no subscriber the conflict is not answered,
                    // so the flag is set here and the engine moves on with returnPackage left
                    // unchanged.
                    SyncObject.Instance.SyncLog.LogMessage(2, "RaiseBeginConflictEvent: Warning - Event cancelled - UI not subscribed to this event.");
                    conflictCompleteEvent.Set();
                }
            }
            catch (Exception exception)
            {
                // A throwing handler may never have set the flag, so the sync is aborted and the
                // flag set to release the waiting engine.
                SyncObject.Instance.SyncLog.LogMessage(1, "RaiseBeginConflictEvent: Error - unexpected exception caught.");
                SyncObject.Instance.SyncLog.LogMessage(1, exception.Message);
                // AbortSync rather than a user choice: a conflict half-handled by a failed handler
                // must not be taken as resolved.
                returnPackage.ReturnValue = SyncEventReturn.AbortSync;
                conflictCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Declaration of a BeginDeleteConfirmEvent subscriber.
        /// </summary>
        /// <param name="sender">The object that fired the event (always the SyncAPI).</param>
        /// <param name="beginDeleteConfirmEventArgs">The object containing the BeginDeleteConfirmEvent arguments. 
        /// The DeleteConfirmCompleteEvent property is a flag that must be set by the handler in the SyncEvents to return control to the
        /// SyncAPI to complete the sync operation. See the <see cref="SyncEvents"/> for details.</param>
        public event EventHandler<BeginDeleteConfirmEventArgs> BeginDeleteConfirmEvent;

        /// <summary>
        /// Same contract as RaiseBeginConflictEvent: every path must leave
        /// deleteConfirmCompleteEvent set or the engine waits forever.
        /// </summary>
        internal void RaiseBeginDeleteConfirmEvent(ManualResetEvent deleteConfirmCompleteEvent,
                                                   ref iAnywhere.SyncApi.SyncActions.SyncPreview syncPreview,
                                                   ref ReturnPackage returnPackage)
        {
            EventHandler<BeginDeleteConfirmEventArgs> localBeginDeleteConfirmEvent = BeginDeleteConfirmEvent;
            try
            {
                if (localBeginDeleteConfirmEvent != null)
                {
                    var beginDeleteConfirmEventArgs = new BeginDeleteConfirmEventArgs(deleteConfirmCompleteEvent, ref syncPreview, ref returnPackage);
                    localBeginDeleteConfirmEvent(this, beginDeleteConfirmEventArgs);
                }
                else
                {
                    // With no subscriber the delete confirmation gets no answer, and returnPackage
                    // keeps whatever value the caller put in it.
                    SyncObject.Instance.SyncLog.LogMessage(2, "RaiseBeginDeleteConfirmEvent: Warning - Event cancelled - UI not subscribed to this event.");
                    deleteConfirmCompleteEvent.Set();
                }
            }
            catch (Exception exception)
            {
                SyncObject.Instance.SyncLog.LogMessage(1, "RaiseBeginDeleteConfirmEvent: Error - unexpected exception caught.");
                SyncObject.Instance.SyncLog.LogMessage(1, exception.Message);
                // A throwing handler aborts the sync instead of letting deletes go ahead
                // unconfirmed.
                returnPackage.ReturnValue = SyncEventReturn.AbortSync;
                deleteConfirmCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Declaration of a BeginFullSyncEvent subscriber.
        /// </summary>
        /// <param name="sender">The object that fired the event (always the SyncAPI).</param>
        /// <param name="beginFullSyncEventArgs">The object containing the BeginFullSyncEvent arguments. 
        /// The BeginFullSyncEvent arguments define the direction the synchronization data flows during a full synchronization; they may or may not be identical to the selected Synchronization Mode properties.
        /// The return value and its associated parameters are stored in the FullSyncEventReturnPackage reference, which is passed in to this constructor. 
        /// See the <see cref="SyncEvents"/> help for details.</param>
        public event EventHandler<BeginFullSyncEventArgs> BeginFullSyncEvent;

        /// <summary>
        /// The counts and ids are only passed through to the args; the handler's answer goes back
        /// through returnPackage, a FullSyncEventReturnPackage rather than a ReturnPackage.
        /// </summary>
        internal void RaiseBeginFullSyncEvent(string syncApplicationTypeName, string defaultTranslatorDisplayName, string otherTranslatorDisplayName,
                                              int srcRecCount, int dstRecCount, int profileId, int contractId,
                                              ManualResetEvent fullSyncCompleteEvent, ref FullSyncEventReturnPackage returnPackage)
        {
            EventHandler<BeginFullSyncEventArgs> localBeginFullSyncEvent = BeginFullSyncEvent;
            try
            {
                if (localBeginFullSyncEvent != null)
                {
                    var beginFullSyncEventArgs = new BeginFullSyncEventArgs(syncApplicationTypeName,
                                                                            defaultTranslatorDisplayName,
                                                                            otherTranslatorDisplayName, srcRecCount,
                                                                            dstRecCount, profileId, contractId,
                                                                            fullSyncCompleteEvent, ref returnPackage);
                    localBeginFullSyncEvent(this, beginFullSyncEventArgs);
                }
                else
                {
                    SyncObject.Instance.SyncLog.LogMessage(2, "RaiseBeginFullSyncEvent: Warning - Event cancelled - UI not subscribed to this event.");
                    // No subscriber means no full-sync decision; the flag is set so the engine
                    // continues with returnPackage as given.
                    fullSyncCompleteEvent.Set();
                }
            }
            catch (Exception exception)
            {
                SyncObject.Instance.SyncLog.LogMessage(1, "RaiseBeginFullSyncEvent: Error - unexpected exception caught.");
                SyncObject.Instance.SyncLog.LogMessage(1, exception.Message);
                // On a handler exception the full sync is aborted and the flag set, matching the
                // other blocking events.
                returnPackage.ReturnValue = SyncEventReturn.AbortSync;
                fullSyncCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Declaration of a BeginEvalResultsEvent subscriber.
        /// </summary>
        /// <param name="sender">The object that fired the event (always the SyncAPI).</param>
        /// <param name="EventArgs">Not currently used; always an empty object.</param>
        public event EventHandler<EventArgs> BeginEvalResultsEvent;

        /// <summary>
        /// Declaration of a BeginInteractionEvent subscriber.
        /// </summary>
        /// <param name="sender">The object that fired the event (always the SyncAPI).</param>
        /// <param name="beginInteractionEventArgs">
        /// The object containing the BeginInteractionEvent arguments. This object's return value is set to a
        /// <see cref="iAnywhere.SyncApi.SyncEventReturn"/>
        /// prior to exiting this event handler. The ConflictCompleteEvent property is a flag that must be set by the
        /// handler in the SyncEvents to return control to the SyncAPI to complete the sync operation. 
        /// User-defined fields (which are passed to the assembly via the invoke method) are accessed via the the
        /// InvokeAssemblyInteractionInfo object. See the <see cref="SyncEvents"/> help for additional details.
        /// </param>
        public event EventHandler<BeginInteractionEventArgs> BeginInteractionEvent;

        /// <summary>
        /// The answer travels in invokeAssemblyInteractionInfo, which carries its own ReturnValue,
        /// so no separate ReturnPackage is taken.
        /// </summary>
        internal void RaiseBeginInteractionEvent(string moduleId, string classId,
                                                 ManualResetEvent beginInteractionCompleteEvent,
                                                 ref InvokeAssemblyInteractionInfo invokeAssemblyInteractionInfo)
        {
            EventHandler<BeginInteractionEventArgs> localBeginInteractionEvent = BeginInteractionEvent;
            try
            {
                if (localBeginInteractionEvent != null)
                {
                    var beginInteractionEventArgs = new BeginInteractionEventArgs(moduleId, classId,
                                                                                  beginInteractionCompleteEvent,
                                                                                  ref invokeAssemblyInteractionInfo);
                    localBeginInteractionEvent(this, beginInteractionEventArgs);
                }
                else
                {
                    SyncObject.Instance.SyncLog.LogMessage(2, "RaiseBeginInteractionEvent: Warning - Event cancelled - UI not subscribed to this event.");
                    beginInteractionCompleteEvent.Set();
                }
            }
            catch (Exception exception)
            {
                SyncObject.Instance.SyncLog.LogMessage(1, "RaiseBeginInteractionEvent: Error - unexpected exception caught.");
                SyncObject.Instance.SyncLog.LogMessage(1, exception.Message);
                // The abort is written into the interaction info, since that is the only result
                // object this event has.
                invokeAssemblyInteractionInfo.ReturnValue = SyncEventReturn.AbortSync;
                beginInteractionCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Declaration of a BeginMessageEvent subscriber.
        /// </summary>
        /// <param name="sender">The object that fired the event (always the SyncAPI).</param>
        /// <param name="beginMessageEventArgs">
        /// The object containing the BeginMessageEvent arguments. This object's return value is set to a
        /// <see cref="iAnywhere.SyncApi.SyncEventReturn"/>
        /// prior to exiting this event handler. The MessageCompleteEvent property is a flag that must be set by the
        /// handler in the SyncEvents to return control to the SyncAPI to complete the sync operation. 
        /// See the <see cref="SyncEvents"/>/help for details.
        /// </param>
        public event EventHandler<BeginMessageEventArgs> BeginMessageEvent;

        /// <summary>
        /// Blocking like the other Begin events: the engine waits on beginMessageCompleteEvent
        /// until a handler or this method sets it.
        /// </summary>
        internal void RaiseBeginMessageEvent(int messageId, string message,
                                             ManualResetEvent beginMessageCompleteEvent,
                                             ref ReturnPackage returnPackage)
        {
            EventHandler<BeginMessageEventArgs> localBeginMessageEvent = BeginMessageEvent;
            try
            {
                if (localBeginMessageEvent != null)
                {
                    var beginMessageEventArgs = new BeginMessageEventArgs(messageId, message, beginMessageCompleteEvent, ref returnPackage);
                    localBeginMessageEvent(this, beginMessageEventArgs);
                }
                else
                {
                    SyncObject.Instance.SyncLog.LogMessage(2, "RaiseBeginMessageEvent: Warning - Event cancelled - UI not subscribed to this event.");
                    beginMessageCompleteEvent.Set();
                }
            }
            catch (Exception exception)
            {
                SyncObject.Instance.SyncLog.LogMessage(1, "RaiseBeginMessageEvent: Error - unexpected exception caught.");
                SyncObject.Instance.SyncLog.LogMessage(1, exception.Message);
                returnPackage.ReturnValue = SyncEventReturn.AbortSync;
                beginMessageCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Declaration of a BeginPreviewEvent subscriber.
        /// </summary>
        /// <param name="sender">The object that fired the event (always the SyncAPI).</param>
        /// <param name="beginPreviewEventArgs">
        /// The object containing the BeginPreviewEvent arguments. This object's return value is set to a
        /// <see cref="iAnywhere.SyncApi.SyncEventReturn"/>
        /// prior to exiting this event handler. The PreviewCompleteEvent property is a flag that must be set by the
        /// handler in the SyncEvents to return control to the SyncAPI to complete the sync operation.
        /// </param>
        public event EventHandler<BeginPreviewEventArgs> BeginPreviewEvent;

        /// <summary>
        /// The preview is blocking too; every path ends with syncPreviewCompleteEvent set, by the
        /// handler or by this method.
        /// </summary>
        internal void RaiseBeginPreviewEvent(ManualResetEvent syncPreviewCompleteEvent,
                                             ref iAnywhere.SyncApi.SyncActions.SyncPreview syncPreview,
                                             ref ReturnPackage returnPackage)
        {
            EventHandler<BeginPreviewEventArgs> localBeginPreviewEvent = BeginPreviewEvent;
            try
            {
                if (localBeginPreviewEvent != null)
                {
                    var beginPreviewEventArgs = new BeginPreviewEventArgs(syncPreviewCompleteEvent, ref syncPreview, ref returnPackage);
                    localBeginPreviewEvent(this, beginPreviewEventArgs);
                }
                else
                {
                    SyncObject.Instance.SyncLog.LogMessage(2, "RaiseBeginPreviewEvent: Warning - Event cancelled - UI not subscribed to this event.");
                    syncPreviewCompleteEvent.Set();
                }
            }
            catch (Exception exception)
            {
                SyncObject.Instance.SyncLog.LogMessage(1, "RaiseBeginPreviewEvent: Error - unexpected exception caught.");
                SyncObject.Instance.SyncLog.LogMessage(1, exception.Message);
                returnPackage.ReturnValue = SyncEventReturn.AbortSync;
                syncPreviewCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Declaration of a SyncPhaseStatusEvent subscriber.
        /// </summary>
        /// <param name="sender">The object that fired the event (always the SyncAPI).</param>
        /// <param name="statusEventArgs">The object containing the status text. </param>
        public event EventHandler<StatusEventArgs> SyncPhaseStatusEvent;

        /// <summary>
        /// Status events are fire-and-forget: no flag and no return value, so a missing subscriber
        /// is silently skipped and an exception is only logged.
        /// </summary>
        internal void RaiseSyncPhaseStatusEvent(int messageId, string message)
        {
            EventHandler<StatusEventArgs> localSyncPhaseStatusEvent = SyncPhaseStatusEvent;
            try
            {
                if (localSyncPhaseStatusEvent != null)
                {
                    var statusEventArgs = new StatusEventArgs(messageId, message);
                    localSyncPhaseStatusEvent(this, statusEventArgs);
                }
            }
            catch (Exception exception)
            {
                SyncObject.Instance.SyncLog.LogMessage(1, "RaiseSyncPhaseStatusEvent: Error - unexpected exception caught.");
                SyncObject.Instance.SyncLog.LogMessage(1, exception.Message);
            }
        }

        /// <summary>
        /// Declaration of an EngineDetailStatusEvent subscriber.
        /// </summary>
        /// <param name="sender">The object that fired the event (always the SyncAPI).</param>
        /// <param name="statusEventArgs">The object containing the status text. </param>
        public event EventHandler<StatusEventArgs> EngineDetailStatusEvent;

        /// <summary>
        /// Same fire-and-forget pattern as RaiseSyncPhaseStatusEvent; the engine does not wait on
        /// it.
        /// </summary>
        internal void RaiseEngineDetailStatusEvent(int messageId, string message)
        {
            EventHandler<StatusEventArgs> localEngineDetailStatusEvent = EngineDetailStatusEvent;
            try
            {
                if (localEngineDetailStatusEvent != null)
                {
                    var statusEventArgs = new StatusEventArgs(messageId, message);
                    localEngineDetailStatusEvent(this, statusEventArgs);
                }
            }
            catch (Exception exception)
            {
                SyncObject.Instance.SyncLog.LogMessage(1, "RaiseEngineDetailStatusEvent: Error - unexpected exception caught.");
                SyncObject.Instance.SyncLog.LogMessage(1, exception.Message);
            }
        }

        /// <summary>
        /// Declaration of a TransDetailStatusEvent subscriber.
        /// </summary>
        /// <param name="sender">The object that fired the event (always the SyncAPI).</param>
        /// <param name="statusEventArgs">The object containing the status text. </param>
        public event EventHandler<StatusEventArgs> TransDetailStatusEvent;

        /// <summary>
        /// Same fire-and-forget pattern as RaiseSyncPhaseStatusEvent; handler errors are logged and
        /// the sync continues.
        /// </summary>
        internal void RaiseTransDetailStatusEvent(int messageId, string message)
        {
            EventHandler<StatusEventArgs> localTransDetailStatusEvent = TransDetailStatusEvent;
            try
            {
                if (localTransDetailStatusEvent != null)
                {
                    var statusEventArgs = new StatusEventArgs(messageId, message);
                    localTransDetailStatusEvent(this, statusEventArgs);
                }
            }
            catch (Exception exception)
            {
                SyncObject.Instance.SyncLog.LogMessage(1, "RaiseTransDetailStatusEvent: Error - unexpected exception caught.");
                SyncObject.Instance.SyncLog.LogMessage(1, exception.Message);
            }
        }

        /// <summary>
        /// Declaration of a ProgressBarEvent subscriber.
        /// </summary>
        /// <param name="sender">The object that fired the event (always the SyncAPI).</param>
        /// <param name="progressBarEventArgs">
        /// The object containing the progress event arguments. 
        /// </param>
        public event EventHandler<ProgressBarEventArgs> ProgressBarEvent;

        /// <summary>
        /// The two counts go through unchecked; a handler that works out a ratio must handle
        /// totalUnits of zero itself.
        /// </summary>
        internal void RaiseProgressBarEvent(int totalUnits, int completedUnits)
        {
            EventHandler<ProgressBarEventArgs> localProgressBarEvent = ProgressBarEvent;
            try
            {
                if (localProgressBarEvent != null)
                {
                    var progressBarEventArgs = new ProgressBarEventArgs(totalUnits, completedUnits);
                    localProgressBarEvent(this, progressBarEventArgs);
                }
            }
            catch (Exception exception)
            {
                SyncObject.Instance.SyncLog.LogMessage(1, "RaiseProgressBarEvent: Error - unexpected exception caught.");
                SyncObject.Instance.SyncLog.LogMessage(1, exception.Message);
            }
        }

        /// <summary>
        /// Declaration of an EndSyncEvent subscriber.
        /// </summary>
        /// <param name="sender">The object that fired the event (always the SyncAPI).</param>
        /// <param name="endSyncEventArgs">The object containing the event handler arguments. </param>
        public event EventHandler<EndSyncEventArgs> EndSyncEvent;

        /// <summary>
        /// The copy is taken before the Manager flags are cleared, so a handler that unsubscribes
        /// during the call still receives this one.
        /// </summary>
        internal void RaiseEndSyncEvent(int errorID, string errorDetail)
        {
            EventHandler<EndSyncEventArgs> localEndSyncEvent = EndSyncEvent;
            
            // Both flags are cleared before the handler runs, so a handler that starts a new sync
            // from EndSyncEvent does not find the previous one still in progress.
            SyncAPI.Manager._cancelRequested = false;
            SyncAPI.Manager.SyncInProgress = false;
            try
            {
                if (localEndSyncEvent != null)
                {
                    var endSyncEventArgs = new EndSyncEventArgs(errorID, errorDetail);
                    localEndSyncEvent(this, endSyncEventArgs);
                }
            }
            catch (Exception exception)
            {
                SyncObject.Instance.SyncLog.LogMessage(1, "RaiseEndSyncEvent: Error - unexpected exception caught.");
                SyncObject.Instance.SyncLog.LogMessage(1, exception.Message);
            }
            // Free the dispatcher handle
            SyncObject.Instance._asyncDispatcher = null;
        }

        #endregion
        #region Data Binding Event Handlers

        /// <summary>
        /// Declaration of a PropertyChanged subscriber.
        /// </summary>
        /// <remarks>
        /// The PropertyChanged event handler provides a mechanism for the 
        /// user interface to bind user-defined properties to the sync object properties.
        /// </remarks>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event that notifies listeners of property changes.
        /// </summary>
        /// <param name="propertyName">The property that will have a new value.</param>
        public void OnPropertyChanged(string propertyName)
        {
            // Holding the lock during the callback serialises notifications, but a handler that
            // waits on another thread calling OnPropertyChanged will deadlock.
            lock (_lock)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        #endregion
    }
}
