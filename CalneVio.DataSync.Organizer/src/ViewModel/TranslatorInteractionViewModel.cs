/*
 * View model for a modal window in which a translator asks the user for settings. It carries
 * headline and description text along with an embedded TranslatorSettingViewModel. Its OK and
 * Cancel commands forward to that embedded model's ApplyCommand or CancelCommand, then raise
 * CompleteEvent so the hosting window can close. An exception thrown by the forwarded command or
 * by the event is logged and swallowed. If the forwarded command throws, CompleteEvent is never
 * raised.
 */
using System;

using CalneVio.Common;
using CalneVio.Common.ViewModel;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    /// <summary>
    /// The ViewModel for TranslatorInteractionView.  It is used when a modal window is required by a
    /// translator to interact with the user.
    /// </summary>
    internal class TranslatorInteractionViewModel : ViewModelBase
    {
        public CommandBase CancelCommand { get; private set; }
        public CommandBase OkCommand { get; private set; }
        public string InteractionHeadlineText { get; private set; }
        public string InteractionDescriptionText { get; private set; }

        /// <summary>
        /// The view model of the translator settings shown inside the interaction window.
        /// </summary>
        public TranslatorSettingViewModel ServiceSettingContentController
        {
            get
            {
                return _serviceSettingContentViewModel;
            }
            set
            {
                _serviceSettingContentViewModel = value;
                // Raises change notification so that a view already bound to this model swaps in
                // the new embedded settings content.
                OnPropertyChanged("ServiceSettingContentController");
            }
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        internal TranslatorInteractionViewModel
            (
                string displayName,
                string interactionReason,
                string interactionDetailedReason,
                TranslatorSettingViewModel serviceSettingContentController
            )
        {
            DisplayName = displayName;
            InteractionHeadlineText = interactionReason;
            InteractionDescriptionText = interactionDetailedReason;
            ServiceSettingContentController = serviceSettingContentController;
            OkCommand = new CommandBase(OnOk);
            // These are the only assignments of the commands; their setters are private.
            CancelCommand = new CommandBase(OnCancel);
        }


        private void OnOk(object arg)
        {
            try
            {
                bool validSelections = true;
                if (ServiceSettingContentController != null)
                {
                    // Apply runs before CompleteEvent, so the embedded model has written its
                    // settings before the host window is told to close.
                    ServiceSettingContentController.ApplyCommand.Execute(arg);
                }
                if (validSelections)
                {
                    // Completion is signalled through the event alone; neither OK nor Cancel
                    // returns a result, so the caller has to inspect the settings object
                    // afterwards.
                    CompleteEvent(this);
                }
            }
            catch (Exception e)
            {
                LogService.Logger.Error(e);
            }
        }

        private void OnCancel(object arg)
        {
            try
            {
                bool validSelections = true;
                if (ServiceSettingContentController != null)
                {
                    // The cancel is forwarded to the embedded settings model first, so whatever
                    // that model does on cancel happens before the window closes.
                    ServiceSettingContentController.CancelCommand.Execute(arg);
                }
                if (validSelections)
                {
                    // Cancel completes exactly like OK, so the host window closes either way.
                    CompleteEvent(this);
                }
            }
            catch (Exception e)
            {
                LogService.Logger.Error(e);
            }
        }


        #region Nested Types

        /// <summary>
        /// The signature matches the hosting view's Finish(object) handler.
        /// </summary>
        public delegate void CompleteEventHandler(object sender);

        #endregion Nested Types


        #region Implementation

        /// <summary>
        /// Backing field for ServiceSettingContentController; writing it directly skips the change
        /// notification.
        /// </summary>
        internal TranslatorSettingViewModel _serviceSettingContentViewModel;

        public event CompleteEventHandler CompleteEvent;

        #endregion Implementation
    } //EOC TranslatorInteractionViewModel
} // namespace
