/*
 * Checks how FolderWatcherChangeEventArgs classifies file system events, and how a watcher hands
 * events to a change queue. The first test wires a Watcher so that its FileSystemWatcher's Created
 * event feeds the Queue. It then writes a file and waits up to ten seconds for NotifyOfChange. The
 * second test builds event args directly from a rename and from an error. The nested WatchedFolder
 * names its parent through System.IO, and Queue drains its items into notifications one by one.
 */
using System;
using System.IO;
using System.Threading;
using CalneVio.Tests.Services;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.Filesystem
{
    public class FolderWatcherEventTests
    {
        [Fact]
        public void FileWrittenIntoTheWatchedFolderComesOutOfTheQueueAsACreate()
        {
            // The watched folder sits one level inside a fresh temp folder, so the cleanup below
            // deletes that parent with everything in it.
            string folder = Path.Combine(TempFolderFileSystem.CreateFolder(), "watched");
            Directory.CreateDirectory(folder);
            FolderWatcherChangeEventArgs change = null;
            var raised = new ManualResetEventSlim();
            using (var queue = new Queue())
            using (var watcher = new Watcher(new WatchedFolder(folder), queue))
            {
                queue.NotifyOfChange += (s, e) => { change = e; raised.Set(); };
                File.WriteAllText(Path.Combine(folder, "song.mp3"), "x");
                // The handler keeps the args and sets the event, so a false result here means no
                // create was delivered within the timeout.
                Assert.True(raised.Wait(10000));
            }
            Directory.Delete(Path.GetDirectoryName(folder), true);

            Assert.Equal(EventSenderType.FileOrFolderCreate, change.SenderChangeType);
            Assert.Equal(Path.Combine(folder, "song.mp3"), change.NewFullPath.OriginalPath);
        }

        [Fact]
        public void RenameOfTheWatchedFolderAndErrorsAreToldApart()
        {
            var folder = Path.GetTempPath();
            var rename = new RenamedEventArgs(WatcherChangeTypes.Renamed, folder, "new", "old");

            // The third argument, true, classifies the rename as one of the watched folder itself;
            // without it the same args count as a file or folder rename.
            var watched = new FolderWatcherChangeEventArgs(rename, null, true);
            Assert.Equal(EventSenderType.WatchedFolderRename, watched.SenderChangeType);
            // The old full path is the directory joined with the old name, "old".
            Assert.Equal(Path.Combine(folder, "old"), watched.OldFullPath.OriginalPath);
            Assert.Equal(EventSenderType.FileOrFolderRename, new FolderWatcherChangeEventArgs(rename, null).SenderChangeType);

            var error = new FolderWatcherChangeEventArgs(new ErrorEventArgs(new IOException()), null);
            Assert.Equal(EventSenderType.WatcherError, error.SenderChangeType);
            // An error event carries no path, so NewFullPath stays null.
            Assert.Null(error.NewFullPath);
        }

        /// <summary>
        /// FullPath.Parent asks the path operations, which resolve the path through kernel32's GetFullPathName
        /// (a static call no file system override reaches); here System.IO names the parent.
        /// </summary>
        private class WatchedFolder : FolderPath, IFolderPath
        {
            public WatchedFolder(string path) : base(path) { }

            /// <summary>
            /// Because the class lists IFolderPath again, this explicit member takes over
            /// IFullPath.Parent for calls made through the interface.
            /// </summary>
            IFolderPath IFullPath.Parent
            {
                get { return new FolderPath(Path.GetDirectoryName(OriginalPath)); }
            }
        }

        /// <summary>Wired like the media source's watcher: file events go through the queue.</summary>
        private class Watcher : FolderWatcher<FolderWatcherChangeEventArgs>
        {
            /// <summary>
            /// These three events are declared only to satisfy the abstract base; nothing here
            /// raises them.
            /// </summary>
            public override event EventHandler<FolderWatcherChangeEventArgs> NotifyOfWatcherError;
            public override event EventHandler<FolderWatcherChangeEventArgs> NotifyWatchedFolderRenamed;
            public override event EventHandler<FolderWatcherChangeEventArgs> NotifyWatchedFolderDeleted;

            public Watcher(IFolderPath folder, Queue queue) : base(folder, queue)
            {
                // The override ignores its includeSubdirectories argument, so false has no effect.
                InitializeWatchers(false);
            }

            protected override void InitializeWatchers(bool includeSubdirectories)
            {
                // Only Created is hooked, so changes, deletes and renames in the folder never
                // reach the queue.
                _fileWatcher.Created += _queue.QueueChangeDeleteCreate;
                Start();
            }

            protected override void OnWatchedFolderRenamed(object sender, RenamedEventArgs args) { }
            protected override void OnWatchedFolderDeleted(object sender, FileSystemEventArgs args) { }
            protected override void OnWatcherError(object sender, ErrorEventArgs args) { }
        }

        private class Queue : FolderWatcherChangeEventQueue<FolderWatcherChangeEventArgs>
        {
            public Queue() : base(null, false, 50) { }

            protected override void FilterThenSendNotifications()
            {
                FileSystemEventArgs args;
                // The loop drains until GetNextQueueAsArrayItem returns null, sending one
                // notification per queued event.
                while ((args = GetNextQueueAsArrayItem()) != null)
                    SendNotification(new FolderWatcherChangeEventArgs(args, _folderOwner));
            }
        }
    }
}
