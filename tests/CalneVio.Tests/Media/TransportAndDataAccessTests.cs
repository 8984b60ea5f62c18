/*
 * Exercises transport commands and a data-access store. NotificationCommand passes its message to
 * an INotifier, TruncateCommand empties a file, CommandHelper's private space check is run against
 * free space the test counts down, and a typed store keeps document session rows.
 * TestVolumeFileSystem is registered with Win32FileSystemFactory under a unique root, so paths
 * beneath it resolve to a TestVolume whose free space the test controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
        /// <summary>
        /// Records each message handed to Notify so the test can count how often a command
        /// notified.
        /// </summary>
        private class CollectingNotifier : INotifier
        {
            public readonly List<INotificationMessage> Messages = new List<INotificationMessage>();

            public NotificationHandle Notify(INotificationMessage message)
            {
                Messages.Add(message);
                return new NotificationHandle(null);
            }
        }

        // A destination volume whose free space the test sets; the real one asks kernel32.
        private class TestVolume : IFileVolume
        {
            public long FreeBytes;
            public IFolderPath RootFolder { get { return null; } }
            public bool IsPartOfVolume(IFullPath path) { return true; }
            public bool IsFixed() { return false; }
            /// <summary>
            /// Total and the last figure are fixed, so only FreeBytes changes between calls.
            /// </summary>
            public IFileSystemDriveSpace GetDriveSpace(DriveRefreshPolicy driveRefreshPolicy) { return new DriveSpace(1L << 40, FreeBytes, 4096); }
            public ISystemDriveInfo GetDriveInfo(DriveRefreshPolicy driveRefreshPolicy) { return null; }
            public bool IsReady() { return true; }
            public bool IsCdRom() { return false; }
            public bool IsNetworkVolume() { return false; }
        }

        private class TestVolumeFileSystem : Win32FileSystem
        {
            public readonly TestVolume Volume = new TestVolume();
            /// <summary>
            /// Every path, whatever its text, maps to the one volume.
            /// </summary>
            public override IFileVolume GetPathVolume(string path) { return Volume; }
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
            // Execute also puts the command's Target onto the message before sending it.
            Assert.Equal("device", message.Target);

            // Cancelling while the message is HighPriority sends nothing more, and Execute
            // afterwards reports TransferCancelled.
            command.Cancel(this);
            Assert.Single(notifier.Messages);
            Assert.Equal(DataTransportStatus.StatusMessage.TransferCancelled, command.Execute().Message);

            message.Severity = NotificationSeverity.Warning;
            // Once the severity is Warning, Cancel sends the message again, raising the count to
            // two.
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
            // The file stays in place but is cut to zero length.
            Assert.Equal(0, new FileInfo(path).Length);
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void SpaceCheckCountsEveryFileCopiedSinceTheDriveWasRead()
        {
            // 500 MB free; four 150 MB files are copied one after the other, each taking its space.
            const long MB = 1048576L;
            var fileSystem = new TestVolumeFileSystem();
            // A new GUID folder keeps this registration apart from roots other tests register in
            // the same factory instance.
            string root = "/space-" + Guid.NewGuid().ToString("N") + "/";
            Win32FileSystemFactory.Instance.Register(fileSystem, root);
            fileSystem.Volume.FreeBytes = 500 * MB;
            var destination = new FileLocation(new FilePath(root + "track.mp3"));
            var helper = new CommandHelper();
            // IsSpaceAvailable is private, so it is found by reflection through its exact
            // four-parameter signature.
            MethodInfo isSpaceAvailable = typeof(CommandHelper).GetMethod("IsSpaceAvailable", BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(long), typeof(FileLocation), typeof(long), typeof(long) }, null);

            var answers = new List<bool>();
            for (int i = 0; i < 4; i++)
            {
                bool available = (bool)isSpaceAvailable.Invoke(helper, new object[] { 150 * MB, destination, 0L, 0L });
                answers.Add(available);
                if (available)
                    fileSystem.Volume.FreeBytes -= 150 * MB;
            }

            // Trace: with 500 MB free and 150 MB taken after each success, the checks see 500, 350
            // and 200 MB and pass, then 50 MB is too little and the fourth fails.
            Assert.Equal(new[] { true, true, true, false }, answers);
        }

        [Fact]
        public void DocumentSessionStoreKeepsTypedRows()
        {
            // The store file sits in the temp folder, and Create must run before the row is added.
            var store = DataAccessFactory.GetDataAccess<MediaSessionInfo>(InfoType.DocsSession, Path.Combine(Path.GetTempPath(), "docs.dat"));
            store.Create();
            store.AddDataObject(new MediaSessionInfo(42, @"C:\Users\A\Documents", true, false));

            // The one row read back holds all four constructor values in their typed properties.
            var row = store.GetDataObjects(DataAccessPolicy.GuaranteePerformance).Single();
            Assert.Equal(42, row.MediaId);
            Assert.Equal(@"C:\Users\A\Documents", row.FolderPath);
            Assert.True(row.IncludeSubfolders);
            Assert.False(row.IsShared);
        }
    }
}
