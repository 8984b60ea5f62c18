/*
 * Receives the sync engine's COM event callbacks and relays each one to the host application's UI
 * thread. Both constructors subscribe the instance to the engine event interface on two
 * connection-point sources, `_fireMessageToUI` and `_statusWindow`. Every raise is routed by
 * `SyncObject.Instance._syncApiUserType`: WPF hosts go through the current WPF dispatcher,
 * unmanaged hosts through `_asyncDispatcher`, and Forms hosts through `parentForm.Invoke`.
 * Interactive callbacks hand a `ManualResetEvent` and a return package to the raised event, then
 * block the engine's calling thread on `WaitOne` until the event is set, and copy the answer back
 * into the engine's ref parameters. Status callbacks forward progress and changed status text, and
 * the hide-window callback sets or clears the API error before raising end-of-sync.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using iAnywhere.SyncApi.General;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Implements the engine's event sink interface, so the COM connection points call these public
    /// methods directly once `Advise` has registered the instance.
    /// </summary>
    internal class EngineEventListener : NorriRix._IRXCPCSyncEvents
    {
        private const string moduleNameFormat = "{0}.Interactions.dll";
        private const string wpfModuleNameFormat = "{0}.WPFInteractions.dll";
        /// <summary>
        /// Receives the connection point from each `FindConnectionPoint` call in the constructors;
        /// each call overwrites it, so after construction it holds the `_statusWindow` connection
        /// point.
        /// </summary>
        private readonly IConnectionPoint icp = null;
        /// <summary>
        /// Stays -1 until `Advise` writes a subscription cookie; like `icp`, it is overwritten by
        /// the second subscription in each constructor.
        /// </summary>
        private int cookie = -1;
        /// <summary>
        /// Created fresh for each conflict, preview or delete-confirm dialog from the engine's
        /// final-status object, and disposed once the UI has signalled completion.
        /// </summary>
        private iAnywhere.SyncApi.SyncActions.SyncStatus syncStatusObj;
        /// <summary>
        /// These three fields remember the last text raised for each status line. Their initial
        /// value only has to differ from real engine text, so that the first update for each line
        /// is raised.
        /// </summary>
        private String _previousSyncPhaseStatusMsg = "InitializationText";
        private String _previousEngineDetailStatusMsg = "InitializationText";
        private String _previousTransDetailStatusMsg = "InitializationText";
        /// <summary>
        /// The Forms route marshals every raise through this form's `Invoke`; it is set only by the
        /// constructor that takes a form and stays null after the parameterless one.
        /// </summary>
        private System.Windows.Forms.Form parentForm;

        /// <summary>
        /// Subscribes to both engine event sources and keeps the form for Forms-hosted callbacks.
        /// The casts to `IConnectionPointContainer` throw `InvalidCastException` if either source
        /// object is not a connection-point container.
        /// </summary>
        internal EngineEventListener(System.Windows.Forms.Form parentForm)
        {
            this.parentForm = parentForm;

            // The sink interface's GUID selects, within each container, the connection point whose
            // callbacks this class implements.
            Guid guid = typeof(NorriRix._IRXCPCSyncEvents).GUID;
            IConnectionPointContainer cpc;
            cpc = (IConnectionPointContainer)SyncObject.Instance._fireMessageToUI;
            cpc.FindConnectionPoint(ref guid, out icp);
            // From here on the engine calls the interface methods on this instance for events from
            // `_fireMessageToUI`; the returned cookie identifies the subscription at that source.
            icp.Advise(this, out cookie);

            // A second subscription with the same interface GUID lets the status window's
            // callbacks (show, update, hide) reach this same instance.
            cpc = (IConnectionPointContainer)SyncObject.Instance._statusWindow;
            cpc.FindConnectionPoint(ref guid, out icp);
            icp.Advise(this, out cookie);
        }

        /// <summary>
        /// Performs the same two subscriptions without a form. `parentForm` stays null, so only the
        /// WPF and unmanaged routes are usable from an instance built this way.
        /// </summary>
        internal EngineEventListener()
        {
            Guid guid = typeof(NorriRix._IRXCPCSyncEvents).GUID;
            IConnectionPointContainer cpc;
            cpc = (IConnectionPointContainer)SyncObject.Instance._fireMessageToUI;
            cpc.FindConnectionPoint(ref guid, out icp);
            icp.Advise(this, out cookie);

            cpc = (IConnectionPointContainer)SyncObject.Instance._statusWindow;
            cpc.FindConnectionPoint(ref guid, out icp);
            icp.Advise(this, out cookie);
        }

        ~EngineEventListener()
        {
        }

        #region NorriRix._IRXCPCSyncEvents Members

        #region Event Delegates

        /// <summary>
        /// Each delegate's parameter list matches one `SyncEvents.Raise...` method, so `Invoke` can
        /// bind the `invokeArgs` array to it element by element in declaration order.
        /// </summary>
        internal delegate void BeginMessageDelegate(int messageId, String message, System.Threading.ManualResetEvent messageCompleteEvent, ref ReturnPackage returnPackage);
        internal delegate void BeginFullSyncDelegate(String syncApplicationTypeName, String defaultTranslatorDisplayName, String otherTranslatorDisplayName, int srcRecCount, int dstRecCount, int profileId, int contractId, System.Threading.ManualResetEvent fullSyncCompleteEvent, ref FullSyncEventReturnPackage returnPackage);
        internal delegate void BeginInteractionDelegate(String moduleId, String classId, System.Threading.ManualResetEvent beginInteractionCompleteEvent, ref InvokeAssemblyInteractionInfo invokeAssemblyInteractionInfo);
        internal delegate void BeginConflictDelegate(System.Threading.ManualResetEvent conflictCompleteEvent, ref iAnywhere.SyncApi.SyncActions.SyncPreview syncPreview, ref ReturnPackage returnPackage);
        internal delegate void BeginDeleteConfirmDelegate(System.Threading.ManualResetEvent deleteConfirmCompleteEvent, ref iAnywhere.SyncApi.SyncActions.SyncPreview syncPreview, ref ReturnPackage returnPackage);
        internal delegate void BeginPreviewDelegate(System.Threading.ManualResetEvent syncPreviewCompleteEvent, ref iAnywhere.SyncApi.SyncActions.SyncPreview syncPreview, ref ReturnPackage returnPackage);
        internal delegate void EndSyncDelegate(int errorID, String errorDetail);
        internal delegate void SyncPhaseStatusDelegate(int messageId, String message);
        internal delegate void EngineDetailStatusDelegate(int messageId, String message);
        internal delegate void TransDetailStatusDelegate(int messageId, String message);
        internal delegate void ProgressBarDelegate(int totalUnits, int completeUnits);

        #endregion

        #region _IRXCPCSyncEvents interface


        /// <summary>
        /// Asks the host to show an engine message and returns the answer in both
        /// `pMsgInfo.ReturnValue` and `pRet`. Within a sync it raises `BeginMessage` and blocks
        /// until the completion event is set. `ContinueSync` is passed through; any other answer,
        /// `CancelSync` for example, is reported to the engine as `AbortSync`. Every exit path
        /// releases `pMsgInfo`.
        /// </summary>
        public void OnShowMsg(NorriRix.XCPCSyncMsgInfo pMsgInfo, ref int pRet, ref int pCheckBox)
        {
            // Outside a sync no event is raised at all: the engine is told to continue so it does
            // not stall. The diagnostic log line is written only when no cancel has been
            // requested.
            if (SyncAPI.Manager.SyncInProgress == false)
            {
                if (SyncAPI.Manager.CancelRequested == false)
                {
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Error: MessageEvents should not be attempted outside a sync. Fix the caller.");
                }

                pMsgInfo.ReturnValue = (int)iAnywhere.SyncApi.SyncEventReturn.ContinueSync;
                pRet = (int)iAnywhere.SyncApi.SyncEventReturn.ContinueSync;
                // This early exit still releases the engine object, as every other exit of this
                // method does.
                EngineObject.Release(pMsgInfo);
                return;
            }

            SyncEventReturn tmpReturn = SyncEventReturn.ContinueSync;
            ReturnPackage returnPackage = new ReturnPackage(ref tmpReturn);

            int messageId = pMsgInfo.MessageId;
            String message = pMsgInfo.Text;
            // The raw engine text goes through the error lookup, and the looked-up description
            // replaces it as the text shown to subscribers.
            iAnywhere.SyncApi.ErrorObject messageObject = SyncAPI.Error.GetErrorObject(message);
            message = messageObject._description;
            // Starts unsignalled; it travels with the raised event, and the wait further down
            // returns only once something on the receiving side calls `Set`.
            System.Threading.ManualResetEvent messageCompleteEvent = new System.Threading.ManualResetEvent(false);

            // `eventSubscribersArgs` only fills the log format strings. `invokeArgs` must keep the
            // exact order of `BeginMessageDelegate`'s parameters.
            object[] eventSubscribersArgs = new object[] { messageId, message };
            object[] invokeArgs = new object[] { messageId, message, messageCompleteEvent, returnPackage };
            SyncApiUserType postedUserType = SyncObject.Instance._syncApiUserType;
            switch (postedUserType)
            {
                case SyncApiUserType.CSharpWPF:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - WPF message event raised for messageId {0} {1}", eventSubscribersArgs);
                    // `Dispatcher.Invoke` runs the raise synchronously on the WPF UI thread. The
                    // user's answer may still arrive later, which is what the completion event is
                    // for.
                    WpfDispatcher().Invoke(
                        new BeginMessageDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginMessageEvent), invokeArgs);
                    break;
                case SyncApiUserType.Unmanaged:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - MFC message event raised for messageId {0} {1}", eventSubscribersArgs);
                    SyncObject.Instance._asyncDispatcher.Invoke(
                        new BeginMessageDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginMessageEvent), invokeArgs);
                    break;
                case SyncApiUserType.CSharpForms:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - Forms message event raised by messageId {0} {1}", eventSubscribersArgs);
                    // `Control.Invoke` runs the raise on the thread that owns `parentForm` and
                    // returns when the raise returns.
                    parentForm.Invoke(
                        new BeginMessageDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginMessageEvent), invokeArgs);
                    break;
                // An unrecognised host type cannot be marshalled to, so the engine is told to
                // abort without any event being raised.
                default:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelError, "OnShowMsg.Error Unexpected _syncApiUserType value! {0}", SyncObject.Instance._syncApiUserType);
                    pMsgInfo.ReturnValue = (int)iAnywhere.SyncApi.SyncEventReturn.AbortSync;
                    pRet = (int)iAnywhere.SyncApi.SyncEventReturn.AbortSync;
                    EngineObject.Release(pMsgInfo);
                    return;
            }

            // There is no timeout, so the engine's thread stays blocked here until the completion
            // event is set.
            messageCompleteEvent.WaitOne();

            // Only an explicit `ContinueSync` lets the sync go on; every other returned value
            // collapses to `AbortSync`.
            if (SyncEventReturn.ContinueSync == returnPackage.ReturnValue)
            {
                pMsgInfo.ReturnValue = (int)iAnywhere.SyncApi.SyncEventReturn.ContinueSync;
                pRet = (int)iAnywhere.SyncApi.SyncEventReturn.ContinueSync;
            }
            else
            {
                pMsgInfo.ReturnValue = (int)iAnywhere.SyncApi.SyncEventReturn.AbortSync;
                pRet = (int)iAnywhere.SyncApi.SyncEventReturn.AbortSync;
            }

            SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine working - message event complete for messageId {0} {1}", eventSubscribersArgs);
            EngineObject.Release(pMsgInfo);
        }

        /// <summary>
        /// Handles engine dialog requests selected by `DialogId`. `pRet` and `pOut` are preset to
        /// `ContinueSync` and 0, so unknown dialog IDs, and the missing-contract exit, answer
        /// "continue, overwrite option 0" without raising anything. Unlike the message and status
        /// handlers, this method does not release `xcpcDialogInfo`.
        /// </summary>
        public void OnShowDialog(NorriRix.XCPCSyncDialogInfo xcpcDialogInfo, ref int pRet, ref int pOut)
        {
            pRet = (int)SyncEventReturn.ContinueSync;
            pOut = 0;

            int dialogId = xcpcDialogInfo.DialogId;
            switch (dialogId)
            {
                case (int)SyncDialog.FullSyncEvent:
                    {
                        // Fire FullSyncEvent to let the user know that we will perform
                        // a full sync.  Optionally, the user can listen to this event;
                        // take this opportunity to punt to task manager, for example.

                        int defaultTranslatorRecCount = (int)xcpcDialogInfo.ParamOne;
                        // `ParamOne` and `ParamTwo` carry the record counts for the default and
                        // the other translator. They are passed on in that order as `srcRecCount`
                        // and `dstRecCount`.
                        int otherTranslatorRecCount = (int)xcpcDialogInfo.ParamTwo;

                        System.Threading.ManualResetEvent fullSyncCompleteEvent = new System.Threading.ManualResetEvent(false);
                        // The package starts from the values preset above, `ContinueSync` and
                        // overwrite option 0, which a handler can then change.
                        SyncEventReturn tmpReturn = (SyncEventReturn)pRet;
                        FullSyncOverwriteOption overwriteOption = (FullSyncOverwriteOption)pOut;
                        FullSyncEventReturnPackage returnPackage = new FullSyncEventReturnPackage(ref tmpReturn, ref overwriteOption);

                        // use the contractId which we've set in SynchronizeInternal as the parameter
                        // to AddSyncTask to look up the contract
                        // Translators can be used in user controller code to interrogate the type of contract
                        iAnywhere.SyncApi.Contracts.Contract contract = null;
                        // This is a linear scan with no break, so if two contracts share the
                        // engine's `ContractId`, the last one in profile order is used.
                        for (int index = 0; index < SyncAPI.ActiveProfile.ContractCount; ++index)
                        {
                            iAnywhere.SyncApi.Contracts.Contract tmpContract = SyncAPI.ActiveProfile.GetContract(index);
                            if (xcpcDialogInfo.ContractId == tmpContract.ContractId)
                            {
                                contract = tmpContract;
                            }
                        }

                        // With no matching contract, no event is raised and the engine receives
                        // the preset answers `ContinueSync` and 0.
                        if (contract == null)
                        {
                            SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "ERROR: FullSyncEvent contract not found");
                            return;
                        }

                        // Get the app type as a displayName because the syncApp for the default translator may be another Translator's type
                        // We need a string to use in a message could be null here in the case of contractTypeAdaptive
                        string syncAppTypeDisplayName = "Application Name";
                        // Any exception from the lookup is swallowed. Both an exception and a null
                        // app leave the placeholder name "Application Name" in place.
                        try
                        {
                            TranslatorApp syncApp = SyncObject.Instance.GetTranslator(contract.GetDefaultTransId()).GetAppFromId(contract.DefaultSyncAppId);
                            if (syncApp != null)
                            {
                                syncAppTypeDisplayName = syncApp.GetDisplayname();
                            }
                        } catch (Exception) {
                            // The most common exception here would come from contractTypeAdaptive because there is no syncapp involved
                            // Another exception condition is if the user set the contract syncAppId to a non-existent one
                            // In both cases go with the default application name
                        }
                        // These lookups sit outside the `try`, so a failure to resolve either
                        // translator propagates out of this callback to the engine's caller.
                        String defaultTranslator = SyncObject.Instance.GetTranslator(contract.GetDefaultTransId()).GetDisplayName();
                        String otherTranslator = SyncObject.Instance.GetTranslator(contract.GetOtherTransId()).GetDisplayName();

                        object[] eventSubscribersArgs = new object[] { xcpcDialogInfo.ContractId, defaultTranslatorRecCount, otherTranslatorRecCount };
                        // The order must match `BeginFullSyncDelegate`: app name, default and
                        // other translator names, the two record counts, profile ID, contract ID,
                        // completion event, and return package.
                        object[] invokeArgs = new object[] { syncAppTypeDisplayName, defaultTranslator, otherTranslator, defaultTranslatorRecCount, otherTranslatorRecCount, SyncAPI.ActiveProfile.Id, xcpcDialogInfo.ContractId, fullSyncCompleteEvent, returnPackage };
                        SyncApiUserType postedUserType = SyncObject.Instance._syncApiUserType;
                        switch (postedUserType)
                        {
                            case SyncApiUserType.CSharpWPF:
                                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - WPF interaction event raised for contract {0} record counts {1}, {2}", eventSubscribersArgs);
                                WpfDispatcher().Invoke(
                                    new BeginFullSyncDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginFullSyncEvent), invokeArgs);
                                break;
                            case SyncApiUserType.Unmanaged:
                                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - MFC interaction event raised for contract {0} record counts {1}, {2}", eventSubscribersArgs);
                                SyncObject.Instance._asyncDispatcher.Invoke(
                                    new BeginFullSyncDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginFullSyncEvent), invokeArgs);
                                break;
                            case SyncApiUserType.CSharpForms:
                                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - Forms interaction event raised for contract {0} record counts {1}, {2}", eventSubscribersArgs);
                                parentForm.Invoke(
                                    new BeginFullSyncDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginFullSyncEvent), invokeArgs);
                                break;
                            default:
                                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelError, "OnShowDialog.Error1 Unexpected _syncApiUserType value! {0}", SyncObject.Instance._syncApiUserType);
                                // An unknown host type answers `CancelSync`, with `pOut` left at
                                // 0.
                                pRet = (int)SyncEventReturn.CancelSync;
                                return;
                        }

                        // After the UI signals completion, the chosen overwrite option goes to
                        // `pOut` and the return value to `pRet`; both are read from the package
                        // that was passed to the handler.
                        fullSyncCompleteEvent.WaitOne();
                        pOut = (int)returnPackage.OverwriteSelection;
                        pRet = (int)returnPackage.ReturnValue;
                        SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine working - message event complete for BeginFullSyncEvent");
                        break;
                    }
                // These three dialogs share one path: a preview object is built from the engine's
                // final status and handed to the UI. The dialog ID then picks which of the
                // conflict, delete-confirm or preview events is raised.
                case (int)SyncDialog.BeginConflictEvent:
                case (int)SyncDialog.SyncPreviewEvent:
                case (int)SyncDialog.BeginDeleteConfirmEvent:
                    {
                        // `ParamOne` must hold the engine's final-status object. The cast throws
                        // if it does not, before any event is raised.
                        syncStatusObj = new iAnywhere.SyncApi.SyncActions.SyncStatus((NorriRix.IRFinalStatusEx)xcpcDialogInfo.ParamOne);
                        iAnywhere.SyncApi.SyncActions.SyncPreview preview = new iAnywhere.SyncApi.SyncActions.SyncPreview(syncStatusObj);

                        // `Initialize` runs before the preview is placed in `invokeArgs`, so
                        // handlers receive a populated preview.
                        preview.Initialize();

                        System.Threading.ManualResetEvent syncPreviewCompleteEvent = new System.Threading.ManualResetEvent(false);
                        SyncEventReturn tmpReturn = SyncEventReturn.ContinueSync;
                        ReturnPackage returnPackage = new ReturnPackage(ref tmpReturn);

                        // One argument array serves all three events, because the conflict,
                        // delete-confirm and preview delegates share the same parameter list.
                        object[] invokeArgs = new object[] { syncPreviewCompleteEvent, preview, returnPackage };
                        SyncApiUserType postedUserType = SyncObject.Instance._syncApiUserType;
                        switch (postedUserType)
                        {
                            case SyncApiUserType.CSharpWPF:
                                if ((int)SyncDialog.BeginConflictEvent == dialogId)
                                {
                                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - WPF interaction event raised for BeginConflict");
                                    WpfDispatcher().Invoke(
                                        new BeginConflictDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginConflictEvent), invokeArgs);
                                }
                                else if ((int)SyncDialog.BeginDeleteConfirmEvent == dialogId)
                                {
                                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - WPF interaction event raised for BeginDeleteConfirm");
                                    WpfDispatcher().Invoke(
                                        new BeginDeleteConfirmDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginDeleteConfirmEvent), invokeArgs);
                                }
                                else
                                {
                                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - WPF interaction event raised for BeginPreview");
                                    WpfDispatcher().Invoke(
                                        new BeginPreviewDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginPreviewEvent), invokeArgs);
                                }
                                break;
                            case SyncApiUserType.Unmanaged:
                                if ((int)SyncDialog.BeginConflictEvent == dialogId)
                                {
                                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - MFC interaction event raised for BeginConflict");
                                    SyncObject.Instance._asyncDispatcher.Invoke(
                                        new BeginConflictDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginConflictEvent), invokeArgs);
                                }
                                else if ((int)SyncDialog.BeginDeleteConfirmEvent == dialogId)
                                {
                                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - MFC interaction event raised for BeginDeleteConfirm");
                                    SyncObject.Instance._asyncDispatcher.Invoke(
                                        new BeginDeleteConfirmDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginDeleteConfirmEvent), invokeArgs);
                                }
                                else
                                {
                                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - MFC interaction event raised for BeginPreview");
                                    SyncObject.Instance._asyncDispatcher.Invoke(
                                        new BeginPreviewDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginPreviewEvent), invokeArgs);
                                }
                                break;
                            case SyncApiUserType.CSharpForms:
                                if ((int)SyncDialog.BeginConflictEvent == dialogId)
                                {
                                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - Forms interaction event raised for BeginConflict");
                                    parentForm.Invoke(
                                        new BeginConflictDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginConflictEvent), invokeArgs);
                                }
                                else if ((int)SyncDialog.BeginDeleteConfirmEvent == dialogId)
                                {
                                    parentForm.Invoke(
                                        new BeginDeleteConfirmDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginDeleteConfirmEvent), invokeArgs);
                                }
                                else
                                {
                                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - Forms interaction event raised for BeginPreview");
                                    parentForm.Invoke(
                                        new BeginPreviewDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginPreviewEvent), invokeArgs);
                                }
                                // Processes pending Windows messages on the calling thread's queue
                                // before this thread blocks on the wait below.
                                System.Windows.Forms.Application.DoEvents();
                                break;
                            default:
                                SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelError, "OnShowDialog.Error2 Unexpected _syncApiUserType value! {0}", SyncObject.Instance._syncApiUserType);
                                // An unknown host type answers `CancelSync` and returns at once.
                                pRet = (int)SyncEventReturn.CancelSync;
                                return;
                        }

                        // This blocks until the UI side signals, again with no timeout; `pRet`
                        // then takes whatever return value the handler left in the package.
                        syncPreviewCompleteEvent.WaitOne();

                        pRet = (int)returnPackage.ReturnValue;
                        SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine working - message event complete for SyncPreviewEvent");


                        // Disposal waits until after the completion signal, because until then the
                        // UI may still be reading the preview and the status object behind it.
                        preview.Dispose();
                        syncStatusObj.Dispose();
                        break;
                    }
                // Other dialog IDs are acknowledged with the preset `ContinueSync` and 0.
                default:
                    break;
            }
        }

        /// <summary>
        /// Wraps the engine's interaction info in a managed object and runs the private overload,
        /// which raises `BeginInteraction` and waits. It then copies back to the engine only the
        /// method parameters the handler filled in, and returns the result as an int. For example,
        /// if a handler set only `MethodParam2`, only that value overwrites the engine's copy.
        /// </summary>
        public void OnInvokeAssemblyInteraction(NorriRix.XCPCSyncInvokeAssemblyInteractionInfo xcpcInvokeAssemblyInteractionInfo, ref int ret)
        {
            InvokeAssemblyInteractionInfo invokeAssemblyInteractionInfo = new InvokeAssemblyInteractionInfo(xcpcInvokeAssemblyInteractionInfo);
            this.OnInvokeAssemblyInteraction(ref invokeAssemblyInteractionInfo);

            // `System.Reflection.Missing.Value` marks a parameter the handler left unset; those
            // parameters keep the engine's original value.
            if (false == invokeAssemblyInteractionInfo.MethodParam1.Equals(System.Reflection.Missing.Value))
            {
                xcpcInvokeAssemblyInteractionInfo.MethodParam1 = invokeAssemblyInteractionInfo.MethodParam1;
            }
            if (false == invokeAssemblyInteractionInfo.MethodParam2.Equals(System.Reflection.Missing.Value))
            {
                xcpcInvokeAssemblyInteractionInfo.MethodParam2 = invokeAssemblyInteractionInfo.MethodParam2;
            }
            if (false == invokeAssemblyInteractionInfo.MethodParam3.Equals(System.Reflection.Missing.Value))
            {
                xcpcInvokeAssemblyInteractionInfo.MethodParam3 = invokeAssemblyInteractionInfo.MethodParam3;
            }
            if (false == invokeAssemblyInteractionInfo.MethodParam4.Equals(System.Reflection.Missing.Value))
            {
                xcpcInvokeAssemblyInteractionInfo.MethodParam4 = invokeAssemblyInteractionInfo.MethodParam4;
            }

            ret = (int)invokeAssemblyInteractionInfo.ReturnValue;
        }

        /// <summary>
        /// Outside a sync it answers `AbortSync` without raising anything. Otherwise it raises
        /// `BeginInteraction` with the module and class IDs and the info object on the host's UI
        /// thread, then blocks until the completion event is set. The handler reports its result
        /// through the info object.
        /// </summary>
        private void OnInvokeAssemblyInteraction(ref InvokeAssemblyInteractionInfo invokeAssemblyInteractionInfo)
        {
            if (SyncAPI.Manager.SyncInProgress == false)
            {
                invokeAssemblyInteractionInfo.ReturnValue = iAnywhere.SyncApi.SyncEventReturn.AbortSync;
                return;
            }

            String moduleId = invokeAssemblyInteractionInfo.ModuleId;
            String classId = invokeAssemblyInteractionInfo.ClassId;
            String methodId = invokeAssemblyInteractionInfo.MethodId;

            // The handler receives this event together with the info object, and must set it once
            // the interaction has finished for the engine thread to continue.
            System.Threading.ManualResetEvent beginInteractionCompleteEvent = new System.Threading.ManualResetEvent(false);
            object[] eventSubscribersArgs = new object[] { moduleId, classId };
            object[] invokeArgs = new object[] { moduleId, classId, beginInteractionCompleteEvent, invokeAssemblyInteractionInfo };
            SyncApiUserType postedUserType = SyncObject.Instance._syncApiUserType;
            switch (postedUserType)
            {
                case SyncApiUserType.CSharpWPF:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - WPF BeginInteraction event raised by module {0} for {1}", eventSubscribersArgs);
                    WpfDispatcher().Invoke(
                        new BeginInteractionDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginInteractionEvent), invokeArgs);
                    break;
                case SyncApiUserType.Unmanaged:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - MFC BeginInteraction event raised by module {0} for {1}", eventSubscribersArgs);
                    SyncObject.Instance._asyncDispatcher.Invoke(
                        new BeginInteractionDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginInteractionEvent), invokeArgs);
                    break;
                case SyncApiUserType.CSharpForms:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - Forms BeginInteraction event raised by module {0} for {1}", eventSubscribersArgs);
                    parentForm.Invoke(
                        new BeginInteractionDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseBeginInteractionEvent), invokeArgs);
                    break;
                // An unknown host type returns `AbortSync` to the engine through the info object's
                // return value.
                default:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelError, "OnInvokeAssemblyInteraction.Error Unexpected _syncApiUserType value! {0}", SyncObject.Instance._syncApiUserType);
                    invokeAssemblyInteractionInfo.ReturnValue = iAnywhere.SyncApi.SyncEventReturn.AbortSync;
                    return;
            }

            // This waits with no timeout; the public overload reads the handler's results only
            // after this method returns.
            beginInteractionCompleteEvent.WaitOne();
            SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine working - UI handled interaction event completed for module {0} and class {1}", eventSubscribersArgs);
        }

        /// <summary>
        /// Acknowledges the request without raising any event, releasing the engine object straight
        /// away.
        /// </summary>
        public void OnShowStatusWnd(NorriRix.IRStatusWndInfo pStatusWndInfo)
        {
            EngineObject.Release(pStatusWndInfo);
            return;
        }

        /// <summary>
        /// Runs when the engine hides its status window at the end of a sync. It turns the final
        /// status into the API error state, raises `EndSync` with the resulting code and
        /// description, and releases the engine object.
        /// </summary>
        public void OnHideStatusWnd(NorriRix.IRStatusWndInfo pStatusWndInfo)
        {
            bool failed = false;
            // This is a bit test, so a state combining the `Error` flag with other flags still
            // counts as failed.
            if (((int)pStatusWndInfo.StatusWndState & (int)StatusWndState.Error) == (int)StatusWndState.Error)
            {
                failed = true;
            }

            if (failed == true)
            {
                // If an error occurred, then Streaming or the SQLA client will supply the errorList.
                // Otherwise, the engine will return errorList = "".
                String errorListField = "ErrorList";
                String startErrorListTag = "<" + errorListField + ">";
                // A failed sync is expected to carry an XML error list in `ErrorDesc`. Text
                // containing the `<ErrorList>` start tag is handed to the XML parser; any other
                // text becomes an `ERR_InvalidErrorListFormat` error, with the raw text appended
                // to the description.
                String xmlErrorList = ((NorriRix.IRFinalStatusEx)pStatusWndInfo.GetFinalStatusEx()).ErrorDesc;
                if (xmlErrorList.Contains(startErrorListTag))
                {
                    SyncAPI.Error.SetAPIErrorWithXmlString(xmlErrorList);
                }
                else
                {
                    String description = string.Format("OnHideStatusWnd error: Error cases must provide a valid xmlErrorList to the StatusWndInfo object prior to this call in all error cases.{0}", xmlErrorList);
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, description);
                    SyncAPI.Error.SetAPIErrorWithDescription(ErrorID.ERR_InvalidErrorListFormat, description);
                }
            }
            else
            {
                // Success clears any earlier error, so the code and description passed to
                // `EndSync` describe this run only.
                SyncAPI.Error.ClearError();
            }

            // The raise happens after the error state is settled, because it reads
            // `SyncAPI.Error.Code` and `Description` at this point.
            InvokeEndSyncDelegate(SyncAPI.Error.Code, SyncAPI.Error.Description);

            EngineObject.Release(pStatusWndInfo);
            return;
        }

        /// <summary>
        /// Engine status changes are ignored; the method returns without acting.
        /// </summary>
        public void OnSyncEngineStatusChanged(int newval)
        {
            return;
        }

        /// <summary>
        /// Forwards engine progress and status text to the host. A pending cancel request is
        /// answered first by marking the status info cancelled, and nothing is raised in that case.
        /// Progress is raised whenever its mask bit is set. Each of the three status lines is
        /// raised only when its text has changed. Every exit path releases the engine object.
        /// </summary>
        public void OnUpdateStatusWnd(NorriRix.IRStatusWndInfo pStatusWndInfo)
        {
            // The cancel check comes before any raise, so no progress or text reaches the UI once
            // a cancel has been requested.
            if (SyncAPI.Manager.CancelRequested == true)
            {
                pStatusWndInfo.Cancelled = (int)StatusWndCancel.Cancel;
                EngineObject.Release(pStatusWndInfo);
                return;
            }

            bool pauseRequested = false;

            // `StatusInfoMask` is a bit set: progress and text are checked independently, and a
            // single update can carry both.
            if ((pStatusWndInfo.StatusInfoMask & (int)StatusMask.Progress) == (int)StatusMask.Progress)
            {
                InvokeProgressDelegate(pStatusWndInfo.ProgressBarTotal, pStatusWndInfo.ProgressBarComplete);
            }

            if (pauseRequested == true)
            {
                pStatusWndInfo.Cancelled = (int)StatusWndCancel.Cancel;
                EngineObject.Release(pStatusWndInfo);
                return;
            }

            if ((pStatusWndInfo.StatusInfoMask & (int)StatusMask.Text) == (int)StatusMask.Text)
            {
                String tempBuf = "";
                String tempLine = "";

                for (int i = 0; i < pStatusWndInfo.TextLineCount; i++)
                {
                    tempLine = pStatusWndInfo.get_TextLineAt(i);
                    tempBuf += tempLine + "\r\n";
                }

                // Each line is raised with its own message ID from the status info: sync phase,
                // engine detail, or translator detail.
                int statusMessageId = pStatusWndInfo.SyncPhaseStatusMsgID;
                // Each of the three status lines is raised only when its text differs from the
                // last one sent, which keeps redundant UI marshalling down on frequent updates.
                // String.Compare orders null before any string, so a change to or from null counts as a change.
                if (String.Compare(_previousSyncPhaseStatusMsg, pStatusWndInfo.SyncPhaseStatusMsg) != 0)
                {
                    _previousSyncPhaseStatusMsg = pStatusWndInfo.SyncPhaseStatusMsg;
                    InvokeStatusDelegate(StatusText.Line1SyncPhase, statusMessageId, pStatusWndInfo.SyncPhaseStatusMsg);
                }

                statusMessageId = pStatusWndInfo.EngineDetailStatusMsgID;
                if (String.Compare(_previousEngineDetailStatusMsg, pStatusWndInfo.EngineDetailStatusMsg) != 0)
                {
                    _previousEngineDetailStatusMsg = pStatusWndInfo.EngineDetailStatusMsg;
                    InvokeStatusDelegate(StatusText.Line2EngineDetail, statusMessageId, pStatusWndInfo.EngineDetailStatusMsg);
                }

                statusMessageId = pStatusWndInfo.TransDetailStatusMsgID;
                if (String.Compare(_previousTransDetailStatusMsg, pStatusWndInfo.TransDetailStatusMsg) != 0)
                {
                    _previousTransDetailStatusMsg = pStatusWndInfo.TransDetailStatusMsg;
                    InvokeStatusDelegate(StatusText.Line3TransDetail, statusMessageId, pStatusWndInfo.TransDetailStatusMsg);
                }

                if (pauseRequested == true)
                {
                    pStatusWndInfo.Cancelled = (int)StatusWndCancel.Cancel;
                    EngineObject.Release(pStatusWndInfo);
                    return;
                }
            }

            EngineObject.Release(pStatusWndInfo);
            return;
        }

        internal void InvokeStatusDelegate(StatusText index, int statusMessageId, string statusMessage)
        {
            object[] invokeArgs = new object[] { statusMessageId, statusMessage };
            SyncApiUserType postedUserType = SyncObject.Instance._syncApiUserType;
            switch (postedUserType)
            {
                case SyncApiUserType.CSharpWPF:
                    switch (index)
                    {
                        case StatusText.Line1SyncPhase:
                            WpfDispatcher().Invoke(
                                new SyncPhaseStatusDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseSyncPhaseStatusEvent), invokeArgs);
                            break;
                        case StatusText.Line2EngineDetail:
                            WpfDispatcher().Invoke(
                                new EngineDetailStatusDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseEngineDetailStatusEvent), invokeArgs);
                            break;
                        case StatusText.Line3TransDetail:
                            WpfDispatcher().Invoke(
                                new TransDetailStatusDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseTransDetailStatusEvent), invokeArgs);
                            break;
                        default:
                            // This covers a `StatusText` value other than the three lines, which
                            // no status event exists for.
                            SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "This would be bad... {0} {1}", invokeArgs);
                            break;
                    }
                    break;
                case SyncApiUserType.Unmanaged:
                    switch (index)
                    {
                        case StatusText.Line1SyncPhase:
                            SyncObject.Instance._asyncDispatcher.Invoke(
                                new SyncPhaseStatusDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseSyncPhaseStatusEvent), invokeArgs);
                            break;
                        case StatusText.Line2EngineDetail:
                            SyncObject.Instance._asyncDispatcher.Invoke(
                                new EngineDetailStatusDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseEngineDetailStatusEvent), invokeArgs);
                            break;
                        case StatusText.Line3TransDetail:
                            SyncObject.Instance._asyncDispatcher.Invoke(
                                new TransDetailStatusDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseTransDetailStatusEvent), invokeArgs);
                            break;
                        default:
                            SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "This would be bad... {0} {1}", invokeArgs);
                            break;
                    }
                    break;
                case SyncApiUserType.CSharpForms:
                    switch (index)
                    {
                        case StatusText.Line1SyncPhase:
                            parentForm.Invoke(
                                new SyncPhaseStatusDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseSyncPhaseStatusEvent), invokeArgs);
                            break;
                        case StatusText.Line2EngineDetail:
                            parentForm.Invoke(
                                new EngineDetailStatusDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseEngineDetailStatusEvent), invokeArgs);
                            break;
                        case StatusText.Line3TransDetail:
                            parentForm.Invoke(
                                new TransDetailStatusDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseTransDetailStatusEvent), invokeArgs);
                            break;
                        default:
                            SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelUser, "This would be bad... {0} {1}", invokeArgs);
                            break;
                    }
                    // The Forms route pumps pending messages on the calling thread after the
                    // raise, as the progress route also does.
                    System.Windows.Forms.Application.DoEvents();
                    break;
                default:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelError, "InvokeStatusDelegate.Error Unexpected _syncApiUserType value! {0}", SyncObject.Instance._syncApiUserType);
                    return;
            }

            SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine working - message event complete for messageId {0} {1}", invokeArgs);
        }

        /// <summary>
        /// Passes the engine's counters through unchanged. For example, a total of 200 and 50
        /// complete are raised as (200, 50); no percentage is computed here. Raises are synchronous
        /// on the WPF and Forms routes, and the Forms route also pumps pending messages afterwards.
        /// </summary>
        private void InvokeProgressDelegate(int totalUnits, int completeUnits)
        {
            object[] invokeArgs = new object[] { totalUnits, completeUnits };
            SyncApiUserType postedUserType = SyncObject.Instance._syncApiUserType;
            switch (postedUserType)
            {
                case SyncApiUserType.CSharpWPF:
                    WpfDispatcher().Invoke(
                        new ProgressBarDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseProgressBarEvent), invokeArgs);
                    break;
                case SyncApiUserType.Unmanaged:
                    SyncObject.Instance._asyncDispatcher.Invoke(
                        new ProgressBarDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseProgressBarEvent), invokeArgs);
                    break;
                case SyncApiUserType.CSharpForms:
                    parentForm.Invoke(
                        new ProgressBarDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseProgressBarEvent), invokeArgs);
                    System.Windows.Forms.Application.DoEvents();
                    break;
                default:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelError, "InvokeProgressDelegate.Error Unexpected _syncApiUserType value! {0}", SyncObject.Instance._syncApiUserType);
                    return;
            }
        }
    
        /// <summary>
        /// Raises `EndSync` with the final error code and detail on the host's UI thread, then
        /// recycles the logs.
        /// </summary>
        private void InvokeEndSyncDelegate(int errorID, String errorDetail)
        {
            object[] invokeArgs = new object[] { errorID, errorDetail };
            SyncApiUserType postedUserType = SyncObject.Instance._syncApiUserType;
            switch (postedUserType)
            {
                case SyncApiUserType.CSharpWPF:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - WPF EndSync event raised");
                    WpfDispatcher().Invoke(
                        new EndSyncDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseEndSyncEvent), invokeArgs);
                    break;
                case SyncApiUserType.Unmanaged:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - MFC EndSync event raised");
                    SyncObject.Instance._asyncDispatcher.Invoke(
                        new EndSyncDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseEndSyncEvent), invokeArgs);
                    break;
                case SyncApiUserType.CSharpForms:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelFull, "Engine waiting for user input - Forms EndSync event raised");
                    parentForm.Invoke(
                        new EndSyncDelegate(iAnywhere.SyncApi.SyncAPI.SyncEvents.RaiseEndSyncEvent), invokeArgs);
                    break;
                default:
                    SyncObject.Instance.SyncLog.Log(SyncLog.SyncLogLevel.LogLevelError, "InvokeEndSyncDelegate.Error Unexpected _syncApiUserType value! {0}", SyncObject.Instance._syncApiUserType);
                    break;
            }

            // This line is reached for every host type, including the unknown one that raised
            // nothing, so the logs are recycled at the end of every sync.
            SyncObject.Instance.RecycleTheLogs();
        }

        /// <summary>
        /// Destruction of the status window needs no handling; the method returns at once.
        /// </summary>
        public void OnDestroyStatusWnd()
        {
            return;
        }

        /// <summary>
        /// The WPF application's dispatcher, reached through this method so that the other hosts
        /// never load WPF.
        /// </summary>
        private static System.Windows.Threading.Dispatcher WpfDispatcher()
        {
            // `Application.Current` is null when the process has no WPF `Application`, so this
            // line throws in that case; the WPF route depends on a running WPF application.
            return System.Windows.Application.Current.Dispatcher;
        }

        #endregion
        #endregion
    }
}
