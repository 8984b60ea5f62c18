namespace CalneVio.Common.Utils
{
    using System;
    using System.Collections.Generic;
    using Torrora.Common.Utilities.Notification;
    using CalneVio.Common.Resources;

    /// <summary>
    /// Merges per-device sync completion messages and forwards one summary to Notifier once every
    /// sync block started for that device has completed.
    /// </summary>
    public class SyncNotificationAggregator : INotifier
    {
        private readonly Dictionary<object, List<Guid>> _syncsPendingCompletion = new Dictionary<object, List<Guid>>();
        private readonly Dictionary<object, SyncProgressNotificationMessage> _syncCompleteMessages = new Dictionary<object, SyncProgressNotificationMessage>();

        /// <summary>
        /// Must be set before the last completion for a device arrives, because the summary is sent
        /// through it.
        /// </summary>
        public INotifier Notifier
        {
            get;
            set;
        }

        public void HandleSyncProgressMessage(SyncProgressNotificationMessage syncMessage)
        {
            // SyncStart messages have the reserved id of 10.. they require significantly different
            // treatment.
            if (syncMessage.Id == NotificationId.SyncStart)
            {
                HandleSyncStartMessage(syncMessage);
                return;
            }
            HandleSyncCompleteMessage(syncMessage);
        }

        private void HandleSyncCompleteMessage(SyncProgressNotificationMessage syncMessage)
        {
            // Update the _syncsPendingCompletion dictionary. Will return true if
            // this message represents the completion of the sync associated with a device target.
            bool allSyncsAreComplete = UpdatePendingSyncList(syncMessage);

            // Update the overall sync progress messages.
            // This can be called independently of whether or not the overall sync has completed.
            SyncProgressNotificationMessage overallMessage = UpdateSyncMessage(syncMessage);
            
            // Have all the sub sync's concluded?
            if (allSyncsAreComplete)
            {
                // We're done, wipe out our collection...
                _syncCompleteMessages.Remove(syncMessage.TargetDevice);
                
                // Format and send it on its way.
                GenerateSyncCompleteMessage(overallMessage);
            }
        }

        private void GenerateSyncCompleteMessage(SyncProgressNotificationMessage overallMessage)
        {
            // Cull crap sections etc.
            overallMessage.PrepareForDisplay();

            // Convert the simple status message we have into a detailed one
            DetailedNotificationMessage detailedOverallMessage = new DetailedNotificationMessage
            {
                Id = NotificationId.SyncProgress,
                Title = overallMessage.Title,
                Summary = overallMessage.WasCancelled ? Language.___ProgressCancelledLabel : overallMessage.Summary,
                Severity = overallMessage.Severity,
                Target = overallMessage.Target
            };

            // Add all of the internal detail sections 
            // which construct when taken together an overal message.
            foreach (DetailedNotificationMessage.NotificationDetail detail in overallMessage.DetailSections)
            {
                detailedOverallMessage.AddDetailSection(detail);
            }

            // Send across the wire...
            if (detailedOverallMessage.ContainsDetailMessage)
            {
                Notifier.Notify(detailedOverallMessage);
            }
        }

        private SyncProgressNotificationMessage UpdateSyncMessage(SyncProgressNotificationMessage syncMessage)
        {
            SyncProgressNotificationMessage overallSyncMessage;
            object device = syncMessage.TargetDevice;

            if (_syncCompleteMessages.ContainsKey(device))
            {
                overallSyncMessage = _syncCompleteMessages[device];
                overallSyncMessage.AbsorbFrom(syncMessage);
            }
            else
            {
                overallSyncMessage = syncMessage;
                // The first message for a device becomes the accumulator, so later AbsorbFrom
                // calls change that same message object.
                _syncCompleteMessages[device] = syncMessage;
            }
            return overallSyncMessage;
        }

        private bool UpdatePendingSyncList(SyncProgressNotificationMessage syncMessage)
        {
            // Work out if all the syncs for this device have finished or not.
            object device = syncMessage.TargetDevice;
            bool allSyncsAreComplete = false;

            if (_syncsPendingCompletion.ContainsKey(device))
            {
                List<Guid> syncs = _syncsPendingCompletion[device];
                // A completion for a block that was never registered removes nothing, so the count
                // only drops for known blocks.
                syncs.Remove(syncMessage.SyncBlockIdentifier);
                if (syncs.Count == 0)
                {
                    allSyncsAreComplete = true;
                    _syncsPendingCompletion.Remove(device);
                }
            }
            else
            {
                // This is the case where all syncs for a target completed in the space
                // of a single second and we would therefore still record the additional sync
                // message and send it on its way.
                allSyncsAreComplete = true;
            }

            return allSyncsAreComplete;
        }

        private void HandleSyncStartMessage(SyncProgressNotificationMessage syncMessage)
        {
            if (!_syncsPendingCompletion.ContainsKey(syncMessage.TargetDevice))
            {
                // Several starts per device build up a list. Duplicate ids are kept, and each one
                // needs its own completion.
                _syncsPendingCompletion[syncMessage.TargetDevice] = new List<Guid>();
            }
            _syncsPendingCompletion[syncMessage.TargetDevice].Add(syncMessage.SyncBlockIdentifier);
        }

        #region INotifier Members

        /// <summary>
        /// A message that is not a SyncProgressNotificationMessage becomes null and throws when its
        /// Id is read. The handle returned is always null.
        /// </summary>
        public NotificationHandle Notify(INotificationMessage message)
        {
            HandleSyncProgressMessage(message as SyncProgressNotificationMessage);
            return null;
        }

        #endregion
    }
}
