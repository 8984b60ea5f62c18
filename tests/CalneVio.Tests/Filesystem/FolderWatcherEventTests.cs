using System.IO;
using System.Threading;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.Filesystem
{
    /// <summary>
    /// FolderWatcher itself asks the Win32 file system (kernel32) for its watcher, which exists only on
    /// Windows; here a FileSystemWatcher of the same set-up reports a file the test writes, and the
    /// folder watcher's event args classify it.
    /// </summary>
    public class FolderWatcherEventTests
    {
        [Fact]
        public void CreatedFileBecomesAFileOrFolderCreateChange()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            FolderWatcherChangeEventArgs change = null;
            var raised = new ManualResetEventSlim();
            using (var watcher = new FileSystemWatcher(folder))
            {
                watcher.Created += (s, e) =>
                {
                    change = new FolderWatcherChangeEventArgs(e, null);
                    raised.Set();
                };
                watcher.EnableRaisingEvents = true;
                File.WriteAllText(Path.Combine(folder, "new.txt"), "x");
                Assert.True(raised.Wait(10000));
            }
            Directory.Delete(folder, true);

            Assert.Equal(EventSenderType.FileOrFolderCreate, change.SenderChangeType);
            Assert.Equal(Path.Combine(folder, "new.txt"), change.NewFullPath.OriginalPath);
            Assert.Same(change.NewFullPath, change.OldFullPath);
        }

        [Fact]
        public void RenameOfTheWatchedFolderAndErrorsAreToldApart()
        {
            var folder = Path.GetTempPath();
            var rename = new RenamedEventArgs(WatcherChangeTypes.Renamed, folder, "new", "old");

            var watched = new FolderWatcherChangeEventArgs(rename, null, true);
            Assert.Equal(EventSenderType.WatchedFolderRename, watched.SenderChangeType);
            Assert.Equal(Path.Combine(folder, "old"), watched.OldFullPath.OriginalPath);
            Assert.Equal(EventSenderType.FileOrFolderRename, new FolderWatcherChangeEventArgs(rename, null).SenderChangeType);

            var error = new FolderWatcherChangeEventArgs(new ErrorEventArgs(new IOException()), null);
            Assert.Equal(EventSenderType.WatcherError, error.SenderChangeType);
            Assert.Null(error.NewFullPath);
        }
    }
}
