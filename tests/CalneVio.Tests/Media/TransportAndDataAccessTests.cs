using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalneVio.Tests.Services;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities.Notification;
using Torrora.Media.DataAccess;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Music;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;
using Xunit;

namespace CalneVio.Tests.Media
{
    public class TransportAndDataAccessTests
    {
        private class CollectingNotifier : INotifier
        {
            public readonly List<INotificationMessage> Messages = new List<INotificationMessage>();

            public NotificationHandle Notify(INotificationMessage message)
            {
                Messages.Add(message);
                return new NotificationHandle(null);
            }
        }

        [Fact]
        public void NotificationCommandPassesItsMessageOnAndKeepsHighPriorityOnCancel()
        {
            var notifier = new CollectingNotifier();
            var message = new MediaItemNotificationMessage { Id = NotificationId.FileNotFound, Severity = NotificationSeverity.HighPriority };
            var command = new NotificationCommand(new MusicTrack(), new DataTransportConnectionManager())
            {
                Notification = message,
                Notifier = notifier,
                Target = "device",
                Description = "Copying",
            };

            Assert.True(command.Execute().IsStatusOk());
            Assert.Same(message, notifier.Messages.Single());
            Assert.Equal("device", message.Target);

            command.Cancel(this);
            Assert.Single(notifier.Messages);
            Assert.Equal(DataTransportStatus.StatusMessage.TransferCancelled, command.Execute().Message);

            message.Severity = NotificationSeverity.Warning;
            command.Cancel(this);
            Assert.Equal(2, notifier.Messages.Count);
        }

        [Fact]
        public void TruncateCommandEmptiesTheFile()
        {
            string path = Path.Combine(TempFolderFileSystem.CreateFolder(), "deleted.txt");
            File.WriteAllText(path, "track 1");

            var status = new TruncateCommand(new FileLocation(new FilePath(path)), null, new DataTransportConnectionManager()).Execute();

            Assert.Equal(DataTransportStatus.StatusMessage.Ok, status.Message);
            Assert.Equal(0, new FileInfo(path).Length);
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void DocumentSessionStoreKeepsTypedRows()
        {
            var store = DataAccessFactory.GetDataAccess<MediaSessionInfo>(InfoType.DocsSession, Path.Combine(Path.GetTempPath(), "docs.dat"));
            store.Create();
            store.AddDataObject(new MediaSessionInfo(42, @"C:\Users\A\Documents", true, false));

            var row = store.GetDataObjects(DataAccessPolicy.GuaranteePerformance).Single();
            Assert.Equal(42, row.MediaId);
            Assert.Equal(@"C:\Users\A\Documents", row.FolderPath);
            Assert.True(row.IncludeSubfolders);
            Assert.False(row.IsShared);
        }
    }
}
