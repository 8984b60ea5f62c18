/*
 * Tests that SyncNotificationAggregator holds back sync-block completions until every block
 * started for a device has completed, then sends one summary per device to its Notifier.
 * CapturingNotifier records what reaches that notifier. Start and Complete build the start and
 * completion messages for a device and a block identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalneVio.Common.Utils;
using Torrora.Common.Utilities.Notification;
using Xunit;

namespace CalneVio.Tests.Common
{
    public class SyncNotificationAggregatorTests
    {
        private class CapturingNotifier : INotifier
        {
            /// <summary>
            /// Filled in call order, so index 0 is the first summary sent.
            /// </summary>
            public readonly List<DetailedNotificationMessage> Messages = new List<DetailedNotificationMessage>();

            public NotificationHandle Notify(INotificationMessage message)
            {
                // The cast throws if anything other than a DetailedNotificationMessage is
                // forwarded, and that fails the test.
                Messages.Add((DetailedNotificationMessage)message);
                return null;
            }
        }

        private static SyncProgressNotificationMessage Start(string device, Guid block)
        {
            return new SyncProgressNotificationMessage { Id = NotificationId.SyncStart, TargetDevice = device, SyncBlockIdentifier = block };
        }

        private static SyncProgressNotificationMessage Complete(string device, Guid block, params string[] files)
        {
            var message = new SyncProgressNotificationMessage
            {
                Id = NotificationId.SyncBlockComplete,
                TargetDevice = device,
                TargetDeviceName = "Phone " + device,
                SyncBlockIdentifier = block,
                Title = "Sync complete"
            };
            // Each completion carries one detail section that lists its files.
            message.AddDetailSection("copied", files, "Music", NotificationId.DestinationContentExportUpdated);
            return message;
        }

        [Fact]
        public void MergesTheBlocksOfEachDeviceIntoOneSummaryWhenTheLastBlockCompletes()
        {
            var notifier = new CapturingNotifier();
            var aggregator = new SyncNotificationAggregator { Notifier = notifier };
            Guid a1 = Guid.NewGuid(), a2 = Guid.NewGuid(), b1 = Guid.NewGuid();

            aggregator.Notify(Start("A", a1));
            aggregator.Notify(Start("A", a2));
            aggregator.Notify(Start("B", b1));
            // A's first block completes, but A still has a2 open, so nothing is sent yet.
            aggregator.Notify(Complete("A", a1, "b.mp3"));
            Assert.Empty(notifier.Messages);

            // B had a single block, so this completion alone sends B's summary, which becomes
            // message 0.
            aggregator.Notify(Complete("B", b1, "x.mp3"));
            // A's last block completes, so A's summary is sent second. It has one section that
            // lists a.mp3 before b.mp3, even though b.mp3 arrived first. Its header must contain
            // the device name and the digit 2.
            aggregator.Notify(Complete("A", a2, "a.mp3"));

            Assert.Equal(2, notifier.Messages.Count);
            DetailedNotificationMessage summary = notifier.Messages[1];
            Assert.Equal(NotificationId.SyncProgress, summary.Id);
            var section = Assert.Single(summary.DetailSections);
            Assert.Equal(new[] { "a.mp3", "b.mp3" }, section.Details.ToArray());
            Assert.Contains("Phone A", section.Header);
            Assert.Contains("2", section.Header);
            Assert.Equal(new[] { "x.mp3" }, notifier.Messages[0].DetailSections.Single().Details.ToArray());
        }
    }
}
