/*
 * Turns translator interaction requests into modal settings dialogs on the UI thread.
 * HandleTranslatorInteraction posts work to the application dispatcher and routes it by the
 * requesting endpoint to a per-endpoint handler. Each handler picks headline and description text
 * from the requested interaction and builds that endpoint's settings view model.
 * ShowInteractionView wraps the view model in a TranslatorInteractionView owned by the active
 * window and calls Finish on the event args once that window closes. Other endpoints, and settings
 * of the wrong type, get no dialog, so Finish is not called for them here.
 */
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CalneVio.DataSync.Organizer.Resources;
using CalneVio.DataSync.Organizer.View;
using CalneVio.DataSync.Organizer.ViewModel;
using CalneVio.DataSync.PiSynchFacade;

namespace CalneVio.DataSync.Organizer.Model
{
    class TranslatorInteractionModel
    {
        internal void HandleTranslatorInteraction(object sender, SyncTranslatorInteractionEventArgs interactionEventArgs)
        {
            // BeginInvoke queues the work and returns at once, so the caller is not blocked, and
            // the WPF window is created on the dispatcher thread. The trailing null is the unused
            // callback state.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (SendOrPostCallback)
             delegate
             {
                 if (interactionEventArgs.RequestingEndpoint == Endpoint.LotusNotes)
                 {
                     HandleLotusNotesInteraction(interactionEventArgs);
                 }
                 else if (interactionEventArgs.RequestingEndpoint == Endpoint.WinNative)
                 {
                     HandleWinNativeAppInteraction(interactionEventArgs);
                 }
                 else if (interactionEventArgs.RequestingEndpoint == Endpoint.Groupwise)
                 {
                     HandleGroupWiseInteraction(interactionEventArgs);
                 }
             }, null);
        }

        /// <summary>
        /// Sets at most one flag for LotusNotesSettingViewModel: credentials for
        /// SettingRetrievalError, database location for DataSourceChangeRequest, and Notes
        /// installed for DataSplitRestoreRequest with NotesSetup. Any other combination keeps empty
        /// text and all flags false, yet still shows the dialog.
        /// </summary>
        internal void HandleLotusNotesInteraction(SyncTranslatorInteractionEventArgs interactionEventArgs)
        {
            string reason = "";
            string detailedReason = "";
            bool isCredentialRequested = false;
            bool isDbLocationRequested = false;
            bool isNotesInstalled = false;

            if (interactionEventArgs.RequestedInteraction == SyncTranslatorInteractionEventArgs.InteractionType.SettingRetrievalError)
            {
                // The endpoint display name fills the placeholder in both format strings.
                reason = string.Format(Language.TranslatorCredentialPromptHeadline, OrganizerModel.GetEndPointNames(Endpoint.LotusNotes));
                detailedReason = string.Format(Language.TranslatorCredentialPromptDescription, OrganizerModel.GetEndPointNames(Endpoint.LotusNotes));
                isCredentialRequested = true;
            }
            else if (interactionEventArgs.RequestedInteraction == SyncTranslatorInteractionEventArgs.InteractionType.DataSourceChangeRequest)
            {
                reason = Language.LotusNotesDbLocationPromptHeadline;
                detailedReason = Language.LotusNotesDbLocationPromptDescription;
                isDbLocationRequested = true;
            }
            else if (interactionEventArgs.RequestedInteraction == SyncTranslatorInteractionEventArgs.InteractionType.DataSplitRestoreRequest)
            {
                if (interactionEventArgs.RequestedSetting == SyncTranslatorInteractionEventArgs.SpecialSettingType.NotesSetup)
                {
                    reason = Language.LotusNotesIniFileLocationPromptHeadLine;
                    detailedReason = Language.LotusNotesIniFileLocationPromptDescription;
                    isNotesInstalled = true;
                }
            }

            // The as cast yields null for null settings or another settings type, and then no
            // dialog is shown.
            LotusNotesSettings translatorSettings = interactionEventArgs.TranslatorSettings as LotusNotesSettings;
            if (translatorSettings != null)
            {
                LotusNotesSettingViewModel viewModel = new LotusNotesSettingViewModel(translatorSettings, isNotesInstalled, isDbLocationRequested, isCredentialRequested);
                ShowInteractionView(interactionEventArgs, reason, detailedReason, viewModel);
            }
        }

        /// <summary>
        /// Only DataSourceChangeRequest gets prompt text, and any other interaction shows the same
        /// view model with an empty headline and description.
        /// </summary>
        void HandleWinNativeAppInteraction(SyncTranslatorInteractionEventArgs interactionEventArgs)
        {
            string reason = "";
            string detailedReason = "";

            if (interactionEventArgs.RequestedInteraction == SyncTranslatorInteractionEventArgs.InteractionType.DataSourceChangeRequest)
            {
                reason = Language.WinCalendarFileLocationPromptHeadline;
                detailedReason = Language.WinCalendarFileLocationPromptDescription;
            }

            WinNativeAppSettings serviceSettings = interactionEventArgs.TranslatorSettings as WinNativeAppSettings;
            if (serviceSettings != null)
            {
                WinNativeAppSettingViewModel viewModel = new WinNativeAppSettingViewModel(serviceSettings);
                ShowInteractionView(interactionEventArgs, reason, detailedReason, viewModel);
            }
        }

        /// <summary>
        /// Only SettingRetrievalError gets credential text. Other interaction types are logged as
        /// errors but still show the dialog with empty text when the settings are
        /// GroupWiseSettings.
        /// </summary>
        void HandleGroupWiseInteraction(SyncTranslatorInteractionEventArgs interactionEventArgs)
        {
            string reason = "";
            string detailedReason = "";

            if (interactionEventArgs.RequestedInteraction == SyncTranslatorInteractionEventArgs.InteractionType.SettingRetrievalError)
            {
                reason = string.Format(Language.TranslatorCredentialPromptHeadline, OrganizerModel.GetEndPointNames(Endpoint.Groupwise));
                detailedReason = string.Format(Language.TranslatorCredentialPromptDescription, OrganizerModel.GetEndPointNames(Endpoint.Groupwise));
            }
            else if (interactionEventArgs.RequestedInteraction == SyncTranslatorInteractionEventArgs.InteractionType.DataSourceChangeRequest)
            {
                LogService.Logger.Error("Were not expecting DataSourceChangeRequest for GW");
            }
            else
            {
                LogService.Logger.Error("Unexpected ineraction for GW");
            }

            GroupWiseSettings serviceSettings = interactionEventArgs.TranslatorSettings as GroupWiseSettings;
            if (serviceSettings != null)
            {
                GroupwiseSettingViewModel viewModel = new GroupwiseSettingViewModel(serviceSettings, false);
                ShowInteractionView(interactionEventArgs, reason, detailedReason, viewModel);
            }
        }

        void ShowInteractionView(SyncTranslatorInteractionEventArgs interactionEventArgs, string reason,
                                 string detailedReason, TranslatorSettingViewModel serviceSettingsViewModel)
        {
            string title = Language.TranslatorInteractionWindowTitle;
            TranslatorInteractionViewModel interactionViewModel =
                new TranslatorInteractionViewModel(title, reason, detailedReason, serviceSettingsViewModel);

            TranslatorInteractionView view = new TranslatorInteractionView(interactionViewModel);
            // The handler is attached before ShowDialog, so Finish runs whenever and however the
            // window is closed.
            view.Closed += (eventSender, eventArgs) =>
                                 {
                                     interactionEventArgs.Finish();
                                     LogService.Logger.Debug("Finish translator interaction");
                                 };
            // Owning the dialog keeps it above the active window. ShowDialog then blocks this
            // dispatcher callback until the dialog closes.
            view.Owner = SyncWindowUtility.GetActiveWindow();
            view.ShowDialog();
        }
    }
}
