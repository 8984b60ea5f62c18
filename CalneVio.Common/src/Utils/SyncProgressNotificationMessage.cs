/*
 * A sync-progress notification for one target device, holding SyncProgressDetail sections keyed by
 * notification id and media source. Messages for equal devices merge through AbsorbFrom, which
 * merges matching sections and appends the rest. PrepareForDisplay must run before showing: it
 * rebuilds each section header from its id and current item count, removes sections the user
 * should not see, and sets WasCancelled. Headers use TargetDeviceName and the
 * ContentTypeNameProvider, reached through each section's Parent.
 */
using System;
using System.Linq;
using CalneVio.Common.Resources;
using Torrora.Common.Utilities.Notification;
using System.Collections.Generic;

namespace CalneVio.Common.Utils
{
    public class SyncProgressNotificationMessage : DetailedNotificationMessage
    {
        /// <summary>
        /// The setter replaces null with a NullContentTypeNameProvider, so headers never call
        /// through a null provider.
        /// </summary>
        private IContentTypeNameProvider _contentTypeNameProvider = new NullContentTypeNameProvider();

        public Guid SyncBlockIdentifier { get; set; }

        public object TargetDevice { get; set; }

        public string TargetDeviceName { get; set; }

        /// <summary>
        /// To translate device content type constants to the correct translated language name. For example, the 
        /// Contants Device interface defines a _CONTENT_TYPE_VIDEO type, but for displaying in progress windows, it
        /// should be translataed to VIDEOS, for instance.
        /// </summary>
        public IContentTypeNameProvider ContentTypeNameProvider
        {
            get
            {
                return _contentTypeNameProvider;
            }
            set
            {
                _contentTypeNameProvider = value ?? new NullContentTypeNameProvider();
            }
        }

        /// <summary>
        /// Stays false until PrepareForDisplay computes it from the current sections.
        /// </summary>
        public bool WasCancelled { get; private set; }
       
        public SyncProgressDetail AddDetailSection(string header, IEnumerable<string> details, object mediaSource, NotificationId detailId)
        {
            // Setting Parent here is what lets the section's header code reach the device name and
            // name provider.
            var newDetail = new SyncProgressDetail(header, details, mediaSource)
            {
                DetailId = detailId,
                Parent =  this
            };

            AddDetailSection(newDetail);

            return newDetail;
        }

        public bool CanAbsorbFrom(DetailedNotificationMessage secondMessage)
        {
            var message = secondMessage as SyncProgressNotificationMessage;
            // Merging needs both messages to be sync-progress messages for equal target devices. A
            // null TargetDevice on this message never matches.
            return (message != null) && (TargetDevice != null) && TargetDevice.Equals(message.TargetDevice);
        }

        public void AbsorbFrom(DetailedNotificationMessage secondMessage)
        {
            if (!CanAbsorbFrom(secondMessage))
                return;

            // Keeps the lower of the two Severity values.
            Severity = (Severity <= secondMessage.Severity) ? Severity : secondMessage.Severity;

            // Text comes from the message with the strictly greater MessageWeight; on a tie this
            // message keeps its own.
            if (secondMessage.MessageWeight > MessageWeight)
            {
                Summary = secondMessage.Summary;
                Title = secondMessage.Title;
                Message = secondMessage.Message;
            }

            // Unmatched sections are added only after the loop, so each incoming section is
            // matched only against sections this message already had, not against other incoming
            // ones.
            var newSections = new List<SyncProgressDetail>();
            // Every section of the second message must be a SyncProgressDetail, or Cast throws
            // InvalidCastException.
            foreach (var newSection in secondMessage.DetailSections.Cast<SyncProgressDetail>())
            {
                var existingSection = DetailSections.OfType<SyncProgressDetail>().FirstOrDefault(existingSection1 => existingSection1.CanAbsorbFrom(newSection));
                if (existingSection != null)
                {
                    existingSection.AbsorbFrom(newSection);
                }
                else
                {
                    newSections.Add(newSection);
                }
            }

            foreach (var section in newSections)
            {
                AddDetailSection(section);
            }
        }

        public void PrepareForDisplay()
        {
            ResetAllHeaders();
            ScrubUnwantedMessages();
            UpdateWasCancelled();
        }

        private void UpdateWasCancelled()
        {
            WasCancelled = DetailSections.OfType<SyncProgressDetail>().Any(item => item.DetailId == NotificationId.DestinationContentSynchronizationCancelled);
        }

        private void ScrubUnwantedMessages()
        {
            var hasCancelledSync = DetailSections.OfType<SyncProgressDetail>().Any(item => item.DetailId == NotificationId.DestinationContentExportCancelled);
            
            if (hasCancelledSync)
            {
                //- Synchronization cancellation has affect of cancelling any items that were already copied, so remove
                //  those successful synchronization items.
                ScrubUserInitiatedFileAlreadySyncedMessages();
            }
            else
            {
                //- In case it was not a cancelled case, just scrub all the files already in sync messages.
                ScrubMessagesById(NotificationId.DestinationContentAlreadySynchronized);
            }

            // Export-cancelled sections are removed in both branches, after having chosen the
            // branch above.
            ScrubMessagesById(NotificationId.DestinationContentExportCancelled);
        }

        private void ScrubMessagesById(NotificationId notificationType)
        {
            var sections = DetailSections.OfType<SyncProgressDetail>();
            // The matches are copied with ToList first, so removing sections does not disturb a
            // lazy query over the same collection.
            var updateCopySections = sections.Where(item => item.DetailId == notificationType).ToList();

            foreach(var section in updateCopySections)
            {
                RemoveDetailSection(section);
            }
        }

        private void ScrubUserInitiatedFileAlreadySyncedMessages()
        {
            var sections = DetailSections.OfType<SyncProgressDetail>();
            // Each distinct media source is handled once.
            var mediaSources = sections.Select(item => item.MediaSource).Distinct().ToList();
            foreach (var source in mediaSources)
            {
                // A source's already-synchronized section is removed only when that source also
                // has some other section. Example: source A with an export-updated section and an
                // already-synchronized section loses the latter; source B with only an
                // already-synchronized section keeps it.
                var containsMessages = sections.Any
                    (
                        item => (item.MediaSource.Equals(source) && (!item.DetailId.Equals(NotificationId.DestinationContentAlreadySynchronized))) &&
                                (!item.DetailId.Equals(NotificationId.DestinationContentExportCancelled))
                    );

                if (containsMessages)
                {
                    SyncProgressDetail removedMessage = null;
                    // Scans every section and keeps the last already-synchronized one for this
                    // source; that one is removed.
                    foreach (var copySection in sections)
                    {
                        var removingSection = copySection.MediaSource.Equals(source) && copySection.DetailId.Equals(NotificationId.DestinationContentAlreadySynchronized);
                        if (removingSection)
                            removedMessage = copySection;
                    }
                    RemoveDetailSection(removedMessage);
                }
            }
        }

        private void ResetAllHeaders()
        {
            foreach (var detail in DetailSections.OfType<SyncProgressDetail>())
            {
                detail.ResetHeader();
            }
        }

        /// <summary>
        /// One detail section of a sync message; its DetailId and MediaSource decide which sections
        /// it merges with and which header format it gets.
        /// </summary>
        public class SyncProgressDetail : NotificationDetail
        {
            public object MediaSource { get; set; }

            public NotificationId DetailId { set; get; }

            public SyncProgressNotificationMessage Parent { set; get; }

            /// <summary>
            /// Export-updated and synchronization-cancelled sections merge across media sources;
            /// every other id merges only with a section from an equal source.
            /// </summary>
            private bool IsSplitByMediaType
            {
                get
                {
                    switch (DetailId)
                    {
                    case NotificationId.DestinationContentExportUpdated:
                    case NotificationId.DestinationContentSynchronizationCancelled:
                        {
                            return false;
                        }
                    default:
                        {
                            break;
                        }
                    }
                    return true;
                }
            }

            /// <summary>
            /// Internal, so outside code creates sections through AddDetailSection, which also sets
            /// DetailId and Parent.
            /// </summary>
            internal SyncProgressDetail(string header, IEnumerable<string> details, object mediaSource)
                : base(header, details)
            {
                MediaSource = mediaSource;
            }

            public override bool ShowFileDetails
            {
                get
                {
                    // Only already-synchronized sections report false.
                    return DetailId != NotificationId.DestinationContentAlreadySynchronized;
                }
            }

            public bool CanAbsorbFrom(NotificationDetail detail)
            {
                var syncDetail = detail as SyncProgressDetail;

                // Merging needs the same DetailId, plus an equal MediaSource unless the id is one
                // that is not split by media type.
                return (syncDetail != null) && (syncDetail.DetailId == DetailId) && (MediaSource.Equals(syncDetail.MediaSource) || !IsSplitByMediaType);
            }

            public bool AbsorbFrom(NotificationDetail detail)
            {
                if (!CanAbsorbFrom(detail)) 
                    return false;

                // Both lists are combined into a new list, sorted case-insensitively by current
                // culture, and duplicates are kept. Example: {"b","C"} absorbing {"a","b"} gives
                // {"a","b","b","C"}.
                var newDetails = new List<string>(Details);
                newDetails.AddRange(detail.Details);
                newDetails.Sort(StringComparer.CurrentCultureIgnoreCase);

                Details = newDetails;

                return true;
            }

            public void ResetHeader()
            {
                // The count is taken after any merging. Ids without a format return null here, so
                // the existing header is kept.
                var newHeader = GetHeader(DetailId, Details.Count());
                if(!String.IsNullOrWhiteSpace(newHeader))
                {
                    Header = newHeader;
                }
            }

            /// <summary>
            /// Picks a localized format for each id and fills it. The argument order differs by id
            /// (device name, uppercase content-type name, item count), so each format must take
            /// exactly these arguments. FileNotFound returns its text unformatted. Parent must be
            /// set.
            /// </summary>
            private string GetHeader(NotificationId notificationType, int itemCount)
            {
                string header;
                switch (notificationType)
                {
                    case NotificationId.DestinationContentExportUpdated:
                    {
                        header = Language.___NotificationHeaderFinishedCopying;
                        return String.Format(header, Parent.TargetDeviceName, itemCount);
                    }
                    case NotificationId.DestinationContentAlreadySynchronized:
                    {
                        header = Language.___NotificationHeaderFilesAlreadyExist;
                        return String.Format(header, GetUpperCase(), Parent.TargetDeviceName, itemCount);
                    }
                    case NotificationId.DestinationContentExportInterrupted:
                    {
                        header = Language.___NotificationHeaderFileSyncInterrupted;
                        return String.Format(header, GetUpperCase(), itemCount);
                    }
                    case NotificationId.SourceContentUnavailable:
                    {
                        header = Language.___NotificationHeaderRemovableDestinationUnavailable;
                        return String.Format(header, GetUpperCase(), itemCount);
                    }
                    case NotificationId.FileNotFound:
                    {
                        return Language.___FNT_FileNotFound;
                    }
                    case NotificationId.DestinationContentSecurityViolation:
                    {
                        header = Language.___NotificationHeaderDRM;
                        return String.Format(header, GetUpperCase(), Parent.TargetDeviceName, itemCount);
                    }
                    case NotificationId.DestinationContentSynchronizationCancelled:
                    {
                        header = Language.___NotificationHeaderSyncCancelled;
                        return String.Format(header, Parent.TargetDeviceName, itemCount);
                    }
                    case NotificationId.FilePathTooLong:
                    {
                        header = Language.___NotificationHeaderFilePathTooLong;
                        return String.Format(header, GetUpperCase(), Parent.TargetDeviceName, itemCount);
                    }
                }
                // Any other id gives null, which ResetHeader treats as keep the current header.
                return null;
            }

            private string GetLowerCase()
            {
                return Parent.ContentTypeNameProvider.GetLowerCase(MediaSource);
            }

            private string GetUpperCase()
            {
                return Parent.ContentTypeNameProvider.GetUpperCase(MediaSource);
            }
        }
    }
}
